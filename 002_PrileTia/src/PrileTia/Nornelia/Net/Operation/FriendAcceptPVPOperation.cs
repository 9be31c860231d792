/*
 * Joins a targeted match against a known opponent by queuing a FindTargetMatchMaking request over
 * Photon with the room type, deck and opponent id. It uses the same two-stage pattern as normal
 * matchmaking. A response handler ends the operation only when the reply fails, and an event
 * handler ends it when the match event arrives. Both handlers sit on the Photon client's shared
 * callbacks, and each removes itself once it sees the code it waits for.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using ClientEventCode = PrileTia.Nornelia.Net.Photon.Enum.ClientEventCode;

namespace PrileTia.Nornelia.Net.Operation
{
    public class FriendAcceptPVPOperation : BaseOperation
    {
        public FriendAcceptPVPOperation(ServerManager server)
            :base(server)
        {
            
        }
        /// <summary>
        /// Id of the player to be matched with; it is sent as OpponentId in the request.
        /// </summary>
        public long OpponentId { get; set; }

        public int RoomTypeId { get; set; }
        public Deck Deck { get; set; }

        public override void Request()
        {
            Logger.Debug("FriendInvitePVPOperation::Request");
            Manager.PhotonClient.OnResponseCallback += this.FindTargetMatchResponseResult;
            Manager.PhotonClient.OnEventCallback += this.FindTargetMatchEventResult;

            Manager.PhotonClient.QueueRequest<FindTargetMatchRequest, FindTargetMatchResponse>(
                ClientRequestCode.FindTargetMatchMaking,
                new FindTargetMatchRequest()
                    {
                        RoomTypeId = this.RoomTypeId,
                        Deck = this.Deck,
                        OpponentId = this.OpponentId
                                   },
                Manager.Token
                );
        }


        private void FindTargetMatchResponseResult(ServerResult result, object param)
        {
            var photonResponse = param as PhotonResponse;
            // The reply is recognised by the FindMatchMaking_Normal response code, not by a code
            // tied to the targeted request. A reply with any other code leaves this handler
            // attached.
            if (photonResponse.ResponseCode == ClientResponseCode.FindMatchMaking_Normal)
            {
                Manager.PhotonClient.OnResponseCallback -= this.FindTargetMatchResponseResult;
                // A failed reply also detaches the event handler, so a later event with the match
                // code cannot finish the operation a second time.
                if (result != ServerResult.SUCCESS)
                {
                    Manager.PhotonClient.OnEventCallback -= this.FindTargetMatchEventResult;
                    Response(result, param);
                }
            }
        }

        private void FindTargetMatchEventResult(ServerResult result, object param)
        {
            var photonEvent = param as PhotonEvent;
            // This checks the same event code as normal matchmaking, so the handler reacts to the
            // first event with that code, whichever request it came from.
            if (photonEvent.EventCode == ClientEventCode.Event_FindMatchMaking_Normal)
            {
                Manager.PhotonClient.OnEventCallback -= this.FindTargetMatchEventResult;
                if (result == ServerResult.SUCCESS)
                {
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
