/*
 * Fetches the seasons for a room type, optionally narrowed to one room id, through the leaderboard
 * web client. The result handler passes the response's Result and Seasons to Response without
 * checking for success, so Seasons is forwarded exactly as the server sent it.
 */
using System;

using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Web;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetSeasonsOperation : BaseOperation
		{
				public GetSeasonsOperation (ServerManager parent) : base (parent) {}
				
				public int? RoomId { get; set; }
				public int RoomType { get; set; }
				
				public override void Request ()
				{
						Logger.Debug ("GetSeasonsOperation::Request");
						var request = new GetSeasonsRequest () {
								RoomId = RoomId,
								RoomType = RoomType
						};
						Manager.LeaderboardClient.QueueRequest<GetSeasonsRequest, GetSeasonsResponse> ("GetSeasonsRequest",
				request,
				GetSeasonsResult,
				ErrorCallback);
				}
				
				private void GetSeasonsResult (GenericWebResponse response)
				{
						GetSeasonsResponse _response = response.Object as GetSeasonsResponse;
						Response (_response.Result, _response.Seasons);
				}
		}
}
