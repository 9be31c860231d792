/*
 * Declines a pending PvP match. It tells the opponent over chat and asks the game server to drop
 * the match, then reports once the server confirms with a PvpReject event. Request sends the chat
 * notice and then attaches two handlers, one for the direct response and one for server events.
 * After that it queues the request. A failed response ends the operation at once. A successful
 * response only detaches the response handler and leaves the event handler to deliver the outcome.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;

namespace PrileTia.Nornelia.Net.Operation
{
    public class DeclineMatchOperation : BaseOperation
    {
        public DeclineMatchOperation(ServerManager parent) : base(parent)
        {
        }
        public string GameServerHost {get;set;}
        public long MatchId { get; set; }

        public long OpponentId { get; set; }
        public string Name { get; set; }

        public override void Request()
        {
            Logger.Debug("DeclineMatchOperation::Request");

            DeclineMatchRequest r = new DeclineMatchRequest();
            // The chat notice goes out before the request is queued, so the opponent is told even
            // if the server later rejects the request.
            Manager.ChatClient.SendSpecialMessage_Online(OpponentId, "PvpMatch_Reject", this.Name);

            r.GameServerHost = this.GameServerHost;
            r.MatchId = this.MatchId;

            // The event handler is attached alongside the response handler because success is
            // reported from the PvpReject event, not from the response.
            Manager.PhotonClient.OnEventCallback += DeclineMatchEventResult;
            Manager.PhotonClient.OnResponseCallback += DeclineMatchResult;
            Manager.PhotonClient.QueueRequest<DeclineMatchRequest, DeclineMatchResponse>((byte)ClientRequestCode.DeclineMatch, r, this.Manager.Token);

        }

        private void DeclineMatchResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if (response.ResponseCode == ClientResponseCode.DeclineMatch)
            {
                Manager.PhotonClient.OnResponseCallback -= DeclineMatchResult;

                // On failure both handlers are detached and the whole PhotonResponse, not its
                // payload, is passed to Response. On success nothing is reported here.
                if (result != ServerResult.Success)
                {
                    Manager.PhotonClient.OnEventCallback -= DeclineMatchEventResult;
                    Response(result, param);
                }

            }
        }

        /// <summary>
        /// This handler sees every Photon event while it is attached and reacts only to PvpReject.
        /// It detaches on that event. It then reports the PvpRejectEvent payload on success, or the
        /// whole PhotonEvent on any other result.
        /// </summary>
        private void DeclineMatchEventResult(ServerResult result, object param)
        {
            PhotonEvent evt = (param as PhotonEvent);

            if (evt.EventCode == ClientEventCode.PvpReject)
            {
                Manager.PhotonClient.OnEventCallback -= DeclineMatchEventResult;
                if (result == ServerResult.Success)
                {
                    PvpRejectEvent r = evt.Payload as PvpRejectEvent;
                    Logger.DebugFormat("DeclineMatchOperation::DeclineMatchEventResult::MatchId={0}", r);
                    Response(result, r);

                }
                else
                {
                    Response(result, param);
                }
            }
        }

    }
}
