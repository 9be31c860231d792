/*
 * Reports a boss fight's action, boss ID, damage, duration in seconds and faction to the Photon
 * server. Request subscribes to the client's shared response event before queuing the message. The
 * handler ignores replies with other response codes and detaches when the BossFight reply arrives.
 * Unlike the plain pass-through operations, it picks the payload according to the outcome.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;
using System;

namespace PrileTia.Nornelia.Net.Operation
{
    public class BossFightOperation : BaseOperation
    {
        public BossFightOperation(ServerManager parent) : base(parent)
        {
        }

        public int Action { get; set; }
        /// <summary>
        /// Current Boss's ID.
        /// </summary>
        public int BossId { get; set; }

        /// <summary>
        /// Damage dealt to the Boss.
        /// </summary>
        public int Damage { get; set; }

        /// <summary>
        /// The time (in second) that the Boss fight took.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Current faction of the user.
        /// </summary>
        public Faction Faction { get; set; }

        override public void Request()
        {
            Logger.Debug("BossFightOperation::Request");
            Manager.PhotonClient.OnResponseCallback += BossFightOperationResult;
            BossFightRequest req = new BossFightRequest
            {
                Action = Action,
                BossId = BossId,
                Damage = Damage,
                Duration = Duration,
                Faction = Faction
            };
            Manager.PhotonClient.QueueRequest<BossFightRequest, BossFightResponse>((byte)ClientMessageCode.BossFight, req, Manager.Token);
        }

        private void BossFightOperationResult(ServerResult result, object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            // Replies meant for other operations also pass through here and are left alone.
            if (resp.ResponseCode == ClientResponseCode.BossFight)
            {
                Manager.PhotonClient.OnResponseCallback -= BossFightOperationResult;
                Logger.DebugFormat("BossFightOperation::Response, Result={0}", result);
                BossFightResponse res = resp.Payload as BossFightResponse;
                // A success with a BossFightResponse payload hands on that typed response. Any
                // failure, or a success whose payload has another type, hands on the whole
                // PhotonResponse, so a consumer must check PayLoad's type before casting.
                if (result == ServerResult.Success && res != null)
                {
                    Response(result, res);
                }
                else
                {
                    Response(result, param);
                }
            }
        }
    }
}
