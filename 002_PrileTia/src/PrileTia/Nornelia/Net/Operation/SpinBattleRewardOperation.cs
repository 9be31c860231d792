/*
 * Asks the game server over Photon to spin the battle reward; the request carries no fields beyond
 * the session token. The handler matches the spin-reward response code, detaches from the shared
 * event, and on any non-success result leaves the game server before reporting.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using UnityEngine;


namespace PrileTia.Nornelia.Net.Operation
{
    public class SpinBattleRewardOperation : BaseOperation
    {

        public SpinBattleRewardOperation(ServerManager server)
            : base(server)
        {
        }

        /** Request */

        public override void Request()
        {

            Logger.Debug("SpinBattleRewardOperation::Request ");
            SpinBattleRewardRequest request = new SpinBattleRewardRequest();

                 
            Manager.PhotonClient.OnResponseCallback += SpinBattleRewardResult;
            Manager.PhotonClient.QueueRequest<SpinBattleRewardRequest, SpinBattleRewardResponse>(ClientOpCode.SpinBattleReward, request, Manager.Token);

        }

        private void SpinBattleRewardResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            if (res.ResponseCode == ClientResponseCode.SpinBattleReward)
            {
                Manager.PhotonClient.OnResponseCallback -= SpinBattleRewardResult;

                // The leave goes through the ServerManager singleton, not Manager, and happens
                // before Response, so the caller's callback runs only after the leave call has
                // returned.
                if (result != ServerResult.Success)
                {
                    ServerManager.Instance.LeaveGameServer();
                }

                Response(result, res.Payload);
            }
        }
    }

}
