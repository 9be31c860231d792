/*
 * Fetches the clan leaderboard from the leaderboard web service. The optional faction, room,
 * month, year and season filters are sent with the required RoomType and the manager's session
 * token under the name "GetClanLeaderboardRequest". The leaderboard client calls
 * GetClanLeaderboardResult on a reply or the base ErrorCallback on failure. The result step
 * reports the server's Result code. The entry list goes with it only on success.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Leaderboard;
using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetClanLeaderboardOperation : BaseOperation
    {
        public GetClanLeaderboardOperation(ServerManager parent) : base(parent) { }

        public Faction? Faction { get; set; }

        public int? RoomId { get; set; }

        public int RoomType { get; set; }

        public int? Month { get; set; }

        public int? Year { get; set; }

        public int? SeasonId { get; set; }

        public string Token { get; set; }

        public override void Request()
        {
            Logger.Debug("GetClanLeaderboardOperation::Request");
            // The nullable filters are copied as they are, so any filter the caller leaves unset
            // goes out as null.
            GetClanLeaderboardRequest r = new GetClanLeaderboardRequest()
            {
                Faction = this.Faction,
                RoomId = this.RoomId,
                RoomType = this.RoomType,
                Month = this.Month,
                Year = this.Year,
                SeasonId = this.SeasonId,
                Token = this.Manager.Token,
            };

            Manager.LeaderboardClient.QueueRequest<GetClanLeaderboardRequest, GetClanLeaderboardResponse>("GetClanLeaderboardRequest", r, GetClanLeaderboardResult, ErrorCallback);
        }

        /// <summary>
        /// When the result is not Success, the list stays null even if the response carries one.
        /// The caller therefore gets entries only on Success.
        /// </summary>
        private void GetClanLeaderboardResult(GenericWebResponse response)
        {
            GetClanLeaderboardResponse r = response.Object as GetClanLeaderboardResponse;
            List<ClanLeaderboardEntry> result = null;
            if (r.Result == ServerResult.Success)
            {
                result = r.Leaderboard;
            }
            Response(r.Result, result);
        }

    }
}
