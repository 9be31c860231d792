/*
 * Asks the leaderboard web service for the current season of a room type, optionally narrowed to
 * one room, and reports the season with the server's result.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetCurrentSeasonOperation : BaseOperation
    {
        public GetCurrentSeasonOperation(ServerManager parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Nullable; if it is left unset, the request carries a null room id.
        /// </summary>
        public int? RoomId { get; set; }

        public int RoomType { get; set; }

        public override void Request()
        {
            Logger.Debug("GetCurrentSeasonOperation::Request");

            var req = new GetCurrentSeasonRequest { RoomId = RoomId, RoomType = RoomType };
            Manager.LeaderboardClient.QueueRequest<GetCurrentSeasonRequest, GetCurrentSeasonResponse>(
                "GetCurrentSeasonRequest", req, this.GetCurrentSeasonResult, this.ErrorCallback);
        }

        private void GetCurrentSeasonResult(GenericWebResponse response)
        {
            var resp = response.Object as GetCurrentSeasonResponse;
            // The season is passed on whatever the result is, so on failure the caller gets
            // whatever the response holds in it.
            Response(resp.Result, resp.Season);
        }

    }
}
