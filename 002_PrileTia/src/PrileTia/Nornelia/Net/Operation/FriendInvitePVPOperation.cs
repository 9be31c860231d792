/*
 * Invites a friend to a PvP match over chat and, once the friend accepts, starts a targeted match
 * through Photon. Request subscribes to the chat client's accept, reject and receive callbacks and
 * sends an invite message that carries the room type. A successful accept moves to the Photon
 * stage: response and event handlers are attached and a FindTargetMatchMaking request is queued
 * with the room type, deck and opponent. A reject ends the operation with FRIEND_PVP_REJECTED.
 * Otherwise the result comes from the match event or from a failed Photon reply, as in targeted
 * matchmaking.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using ClientEventCode = PrileTia.Nornelia.Net.Photon.Enum.ClientEventCode;

namespace PrileTia.Nornelia.Net.Operation
{
    public class FriendInvitePVPOperation : BaseOperation
    {
        public FriendInvitePVPOperation(ServerManager server)
            :base(server)
        {
            
        }
        /// <summary>
        /// The friend who receives the invite; the same id is the chat target and the match
        /// opponent.
        /// </summary>
        public long OpponentId { get; set; }

        public int RoomTypeId { get; set; }
        public Deck Deck { get; set; }

        public override void Request()
        {
            Logger.Debug("FriendInvitePVPOperation::Request: Room " + RoomTypeId + "OpponentId " + OpponentId);
            // All three chat handlers are attached before the invite is sent, so an answer that
            // comes at any point after sending finds them in place.
            Manager.ChatClient.OnIncomingFriendPvpAcceptCallback += FriendPvpAccept;
            Manager.ChatClient.OnIncomingFriendPvpRejectCallback += FriendPvpReject;
            Manager.ChatClient.OnIncomingFriendPvpReceiveCallback += FriendPvpReceive;

            // Only the room type travels in the invite. The deck stays local until the accept
            // arrives and the match request is built.
            Manager.ChatClient.SendSpecialMessage_Online(OpponentId, "FriendPvp_Invite", this.RoomTypeId.ToString());


        }

        private void FriendPvpAccept(ServerResult result, object payload)
        {
            Logger.Debug("FriendInvitePVPOperation::FriendPvpAccept::" + result);
            // Accept and reject are alternative outcomes, so both handlers are removed together;
            // the receive handler is left as it is.
            Manager.ChatClient.OnIncomingFriendPvpAcceptCallback -= FriendPvpAccept;
            Manager.ChatClient.OnIncomingFriendPvpRejectCallback -= FriendPvpReject;

            var request = payload as FriendPvpRequest;
            if (result == ServerResult.SUCCESS)
            {
                // The Photon stage starts only here, after the accept; Request itself queues
                // nothing on the Photon client.
                Manager.PhotonClient.OnResponseCallback += this.FindTargetMatchResponseResult;
                Manager.PhotonClient.OnEventCallback += this.FindTargetMatchEventResult;

                Manager.PhotonClient.QueueRequest<FindTargetMatchRequest, FindTargetMatchResponse>(
                    ClientRequestCode.FindTargetMatchMaking,
                    new FindTargetMatchRequest
                        {
                            RoomTypeId = this.RoomTypeId,
                            Deck = this.Deck,
                            OpponentId = this.OpponentId
                        },
                    Manager.Token
                    );
            }
            else
            {
                // A non-success accept ends the operation with that result and the chat request
                // as payload.
                Response(result, request);
            }

        }

        private void FriendPvpReject(ServerResult result, object payload)
        {
            Logger.Debug("FriendInvitePVPOperation::FriendPvpReject::" + result);
            Manager.ChatClient.OnIncomingFriendPvpAcceptCallback -= FriendPvpAccept;
            Manager.ChatClient.OnIncomingFriendPvpRejectCallback -= FriendPvpReject;
            // The null check skips the removal when no receive handler is attached at all.
            if (Manager.ChatClient.OnIncomingFriendPvpReceiveCallback != null)
            {
                Manager.ChatClient.OnIncomingFriendPvpReceiveCallback -= FriendPvpReceive;
            }
            var request = payload as FriendPvpRequest;
            // Whatever result the chat layer passed in, a reject is always reported as
            // FRIEND_PVP_REJECTED, with the chat request as payload.
            Response(ServerResult.FRIEND_PVP_REJECTED, request);
        }

        private void FriendPvpReceive(ServerResult result, object payload)
        {
            Logger.Debug("FriendInvitePVPOperation::FriendPvpReceive::" + result);
            // This only detaches itself and reports no result, so the operation keeps waiting for
            // an accept or a reject.
            Manager.ChatClient.OnIncomingFriendPvpReceiveCallback -= FriendPvpReceive;
        }

        private void FindTargetMatchResponseResult(ServerResult result, object param)
        {
            var photonResponse = param as PhotonResponse;
            // As in the accept operation, the reply is matched by the FindMatchMaking_Normal code.
            // On success this handler just detaches and leaves the event handler to finish.
            if (photonResponse.ResponseCode == ClientResponseCode.FindMatchMaking_Normal)
            {
                Manager.PhotonClient.OnResponseCallback -= this.FindTargetMatchResponseResult;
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
            if (photonEvent.EventCode == ClientEventCode.Event_FindMatchMaking_Normal)
            {
                // Detaching before reporting keeps a second match event from calling Response
                // again.
                Manager.PhotonClient.OnEventCallback -= this.FindTargetMatchEventResult;
                if (result == ServerResult.SUCCESS)
                {
                    var evt = photonEvent.Payload as FindMatchEvent;
                    Logger.DebugFormat("FriendInvitePVPOperation::FindTargetMatchEventResult::Opponent={0}", evt.OpponentId);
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
