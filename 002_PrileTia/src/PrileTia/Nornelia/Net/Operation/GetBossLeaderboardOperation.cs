/*
 * Fetches one boss's leaderboard through the web leaderboard client and reports the list of
 * entries. Request queues a named request with the boss id and session token. Results go to the
 * handler here, and errors go to the base ErrorCallback.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Web;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetBossLeaderboardOperation : BaseOperation
    {
        public GetBossLeaderboardOperation(ServerManager parent)
            : base(parent)
        {
        }

        public int BossId { get; set; }

        public override void Request()
        {
            Logger.Debug("GetBossLeaderboardOperation::Request");

            var req = new GetBossLeaderboardRequest { BossId = BossId, Token = Manager.Token };
            Manager.LeaderboardClient.QueueRequest<GetBossLeaderboardRequest, GetBossLeaderboardResponse>(
                "GetBossLeaderboardRequest", req, this.GetBossLeaderboardOperationResult, this.ErrorCallback);
        }

        private void GetBossLeaderboardOperationResult(GenericWebResponse response)
        {
            var resp = response.Object as GetBossLeaderboardResponse;
            // The payload stays null unless the server reports SUCCESS, so every failure result
            // reaches the caller with a null payload.
            List<BossLeaderboardEntry> payload = null;
            if (resp.Result == Net.Result.ServerResult.SUCCESS)
            {
                payload = resp.Leaderboard;
            }
            Response(resp.Result, payload);
        }

    }
}
