/*
 * Fetches a leaderboard through the manager's leaderboard web client and reports it via Response.
 * Request builds a GetLeaderboardRequest from the filter properties and queues it, with
 * GetLeaderboardResult as the success handler and ErrorCallback for failures. On a Success result
 * the handler returns the bare leaderboard, except for the Severe_Winter faction, where it wraps
 * the leaderboard and the season start and end times in a DATASET.
 */
using System;

using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Web;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetLeaderboardOperation : BaseOperation
		{
				public GetLeaderboardOperation (ServerManager parent) : base (parent) {}
				
				public int? RoomId { get; set; }
				public int RoomType { get; set; }
				public int? Month { get; set; }
				public int? Year { get; set; }
				public int? SeasonId { get; set; }
				public string Token { get; set; }
				public UserType.Faction Faction { get; set; }
				
				public override void Request ()
				{
						Logger.Debug ("GetLeaderboardOperation::Request");
						// The request's token is taken from Manager.Token, not from this
						// operation's Token property.
						var request = new GetLeaderboardRequest () {
								RoomId = RoomId,
								RoomType = RoomType,
								Month = Month,
								Year = Year,
								SeasonId = SeasonId,
								Token = Manager.Token,
								Faction = Faction
						};
						Manager.LeaderboardClient.QueueRequest<GetLeaderboardRequest, GetLeaderboardResponse> ("GetLeaderboardRequest",
				request,
				GetLeaderboardResult,
				ErrorCallback);
				}
				
				private void GetLeaderboardResult (GenericWebResponse response)
				{
						GetLeaderboardResponse _response = response.Object as GetLeaderboardResponse;
						// Stays null unless the result is Success, so any failure is reported with
						// a null payload.
						object objRes = null;
						if (_response.Result == Result.ServerResult.Success) {
								if (Faction != UserType.Faction.Severe_Winter) {
										objRes = _response.Leaderboard;
								} else {						
										objRes = new DATASET () {
												{ "leaderboard", _response.Leaderboard },
												{ "begintime", _response.SeasonStartTime },
												{ "endtime", _response.SeasonEndTime }
										};
								}
						}
						Response (_response.Result, objRes);
				}
		}
}
