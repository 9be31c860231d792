/*
 * Starts normal matchmaking over the Photon client and finishes once a match-found event arrives.
 * Request subscribes two handlers to the client's shared response and event callbacks, then queues
 * the request with the room type, deck and session token. The response handler acts only on
 * failure. In that case it ends the operation early and detaches both handlers. On success it
 * detaches only itself and leaves the event handler waiting. The event handler finishes the
 * operation with the match event payload, or with the raw event when the result is not SUCCESS.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class FindMatchMakingOperation : BaseOperation
    {
        public FindMatchMakingOperation(ServerManager parent)
            : base(parent)
        {
        }

        public int RoomTypeId { get; set; }
        public Deck Deck { get; set; }

        public override void Request()
        {
            Logger.Debug("FindMatchMakingOperation::Request");
            // Both handlers are attached before the request is queued, so they are already in
            // place when the reply or event is dispatched.
            Manager.PhotonClient.OnEventCallback += this.FindMatchEventResult;
            Manager.PhotonClient.OnResponseCallback += this.FindMatchResponseResult;
            Manager.PhotonClient.QueueRequest<FindMatchRequest, FindMatchResponse>(
                Photon.Enum.ClientRequestCode.FindMatchMaking_Normal,
                new FindMatchRequest()
                    {
                        RoomTypeId = this.RoomTypeId,
                        Deck = this.Deck
                                   },
                Manager.Token
                );
        }

        private void FindMatchResponseResult(ServerResult result, object param)
        {
            var photonResponse = param as PhotonResponse;
            // Every pending operation shares these callbacks. Replies with another code are
            // ignored, and the handler stays attached for its own reply.
            if (photonResponse.ResponseCode == Photon.Enum.ClientResponseCode.FindMatchMaking_Normal)
            {
                Manager.PhotonClient.OnResponseCallback -= this.FindMatchResponseResult;
                // A successful reply reports nothing here; the operation keeps waiting for the
                // match event.
                if (result != ServerResult.SUCCESS)
                {
                    Manager.PhotonClient.OnEventCallback -= this.FindMatchEventResult;
                    Response(result, param);
                }
            }
        }

        private void FindMatchEventResult(ServerResult result, object param)
        {
            var photonEvent = param as PhotonEvent;
            if (photonEvent.EventCode == Photon.Enum.ClientEventCode.Event_FindMatchMaking_Normal)
            {
                Manager.PhotonClient.OnEventCallback -= this.FindMatchEventResult;
                if (result == ServerResult.SUCCESS)
                {
                    // On success the payload is the FindMatchEvent naming the opponent, and that
                    // event becomes the operation's result.
                    var evt = photonEvent.Payload as FindMatchEvent;
                    Logger.DebugFormat("FindMatchMakingOperation::FindMatchEventResult::Opponent={0}", evt.OpponentId);
                    Response(result, evt);
                }
                else
                {
                    Response(result, param);
                }
            }
        }
    }
}
