/*
 * Fetches the rank of the clan with ClanId from the leaderboard web service. It sends the optional
 * faction, room, month, year and season filters, the required RoomType and the manager's session
 * token under the name "GetClanRankRequest". The leaderboard client calls GetClanRankResult on a
 * reply or the base ErrorCallback on failure. The result is reported as the server's Result code
 * with an integer rank.
 */
using PrileTia.Nornelia.Net.Leaderboard;
using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetClanRankOperation : BaseOperation
    {
        public GetClanRankOperation(ServerManager parent) : base(parent) { }

        public int ClanId { get; set; }

        public Faction? Faction { get; set; }

        public int? RoomId { get; set; }

        public int RoomType { get; set; }

        public int? Month { get; set; }

        public int? Year { get; set; }

        public int? SeasonId { get; set; }

        public string Token { get; set; }

        public override void Request()
        {
            Logger.Debug("GetClanRankOperation::Request");
            GetClanRankRequest r = new GetClanRankRequest()
            {
                ClanId = this.ClanId,
                Faction = this.Faction,
                RoomId = this.RoomId,
                RoomType = this.RoomType,
                Month = this.Month,
                Year = this.Year,
                SeasonId = this.SeasonId,
                Token = this.Manager.Token
            };

            Manager.LeaderboardClient.QueueRequest<GetClanRankRequest, GetClanRankResponse>("GetClanRankRequest", r, GetClanRankResult, ErrorCallback);
        }

        private void GetClanRankResult(GenericWebResponse response)
        {
            GetClanRankResponse r = response.Object as GetClanRankResponse;

            // The rank stays 0 unless the result is Success. For example, a failed lookup reports
            // its error code with a value of 0.
            int value = 0;
            if (r.Result == ServerResult.Success)
            {
                value = r.Rank;
            }

            Response(r.Result, value);
        }
    }
}
