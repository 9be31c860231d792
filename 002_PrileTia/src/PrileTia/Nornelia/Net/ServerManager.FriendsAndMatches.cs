/*
 * Handles the friend and match side of the server connection: friend chat and rooms, the friend
 * list and friend requests, friend PvP invites, battle rewards, matchmaking, custom messages, PvE
 * logging, leaderboards and moving between the game server and the lobby. Chat-level actions call
 * ChatClient directly when ChatServerOnline is true and otherwise report ServerOffline to the
 * matching callback. The remaining requests build an operation, attach a private result handler
 * and call Request; the handler detaches itself and forwards the result and PayLoad to a public
 * callback. Incoming chat events update the shared dictionaries FriendList, PendingAdd,
 * FriendRequest, ChatLog, RoomLog and FriendPvpRequest before forwarding. _tempFriendPvpOpponentId
 * holds the one friend PvP partner in progress, with 0 meaning none. Presence events for users who
 * are not yet usable friends are held in PendingPresenceEventDic and replayed by
 * ClearPendingPresenceEvent.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;

using PrileTia.Nornelia;
using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Net.Photon.Dto;
using System.Linq;

namespace PrileTia.Nornelia.Net{
    public partial class ServerManager:MonoBehaviour {

        #region Friend Chat

        /// <summary>
        /// Joins a chat room under the player's BattleTag. When the chat server is offline, the
        /// failure goes straight to OnJoinRoomCallback with a null payload instead of through
        /// DoQueueCallback.
        /// </summary>
        public void JoinRoom(string roomName, bool disableHistory = true) {
            if (ChatServerOnline) {
                ChatClient.JoinRoom(roomName, ProfileInfo.BattleTag, disableHistory);
            }
            else {
                // Error handle
                if (OnJoinRoomCallback != null) {
                    // This offline report runs synchronously inside the caller. Listeners must be
                    // subscribed before JoinRoom is called to see it.
                    OnJoinRoomCallback(ServerResult.ServerOffline, null);
                }
            }
        }
        
        /// <summary>
        /// Mirror of JoinRoom for leaving a room, using the same BattleTag and the same synchronous
        /// offline report.
        /// </summary>
        public void ExitRoom(string roomName) {
            if (ChatServerOnline) {
                ChatClient.ExitRoom(roomName, ProfileInfo.BattleTag);
            }
            else {
                // Error handle
                if (OnExitRoomCallback != null) {
                    OnExitRoomCallback(ServerResult.ServerOffline, null);
                }
            }
        }

        /// <summary>
        /// delayAddFriend records the id in DelayedFriendAdd at most once, because of the Contains
        /// check. IsPendingAdd stores a null placeholder in PendingAdd. When the other side
        /// accepts, OnIncomingFriendReqAccept moves that value into FriendList, so FriendList
        /// entries can be null until filled in. FriendReqAccept calls this with both flags false.
        /// </summary>
        public void AddFriend(long UserId, bool delayAddFriend, bool IsPendingAdd = true){
            if (ChatServerOnline) {
                if (delayAddFriend && !DelayedFriendAdd.Contains(UserId)) {
                    DelayedFriendAdd.Add(UserId);
                }
                if (IsPendingAdd){
                    // The null value only marks the user as pending, with no profile data yet.
                    // Indexer assignment means a repeated add overwrites the entry instead of
                    // throwing.
                    PendingAdd[UserId] = null;
                }
                AddFriendOperation operation = new AddFriendOperation(this);
                operation.UId = UserId;
                // AddFriendResult detaches this handler again, so each operation object delivers
                // its result once.
                operation.Callback += AddFriendResult;
                operation.Request();
            }
            else {
                // Error handle
                if (OnAddFriendCallback != null) {
                    OnAddFriendCallback(ServerResult.ServerOffline, null);
                }
            }
        }
        /// <summary>
        /// The same result and operation object go to both listeners. Subscribers to
        /// OnFriendReqAcceptCallback therefore also see the outcome of ordinary AddFriend calls,
        /// not only accepts.
        /// </summary>
        private void AddFriendResult(ServerResult result, object obj) {
            BaseOperation operation = obj as BaseOperation;
            operation.Callback -= AddFriendResult;
            this.DoQueueCallback(OnAddFriendCallback, result, obj);
            this.DoQueueCallback(OnFriendReqAcceptCallback, result, obj); //Friend req should be accepted after add
        }
        /// <summary>
        /// Ids found in neither FriendList nor PendingAdd get IsNotFriend and no messages are sent.
        /// Otherwise the peer is told with a "FriendReq_Remove" special message, the chat client
        /// drops the friend, and both local maps are cleared. The callback payload is the user id,
        /// not an operation.
        /// </summary>
        public void RemoveFriend(long userId) {
            if (ChatServerOnline) {
                Logger.DebugFormat("Server::RemoveFriend");
                if (!FriendList.ContainsKey(userId) && !PendingAdd.ContainsKey(userId)) {
                    this.DoQueueCallback(OnRemoveFriendCallback, ServerResult.IsNotFriend, userId);
                    return;
                }
                ChatClient.SendSpecialMessage_Offline(userId, "FriendReq_Remove", string.Empty);
                ChatClient.RemoveFriend(userId);
                // Both maps are cleared, because the id may be a confirmed friend or only a
                // pending add.
                FriendList.Remove(userId);
                PendingAdd.Remove(userId);
                this.DoQueueCallback(OnRemoveFriendCallback, ServerResult.Success, userId);
            }
            else {
                // Error handle
                if (OnRemoveFriendCallback != null) {
                    OnRemoveFriendCallback(ServerResult.ServerOffline, userId);
                }
            }
        }
        /// <summary>
        /// Accepts on the chat client, then registers the friend through AddFriend without delay
        /// and without a PendingAdd placeholder. The result reaches OnFriendReqAcceptCallback
        /// through AddFriendResult.
        /// </summary>
        public void FriendReqAccept(long userId){
            if (ChatServerOnline) {
                ChatClient.FriendReqAccept( userId );
                AddFriend( userId, false, false );

                // FriendRequest holds ids as strings, so the long id is converted before removal.
                FriendRequest.Remove( userId.ToString() );

            }
            else {
                // Error handle
                if (OnFriendReqAcceptCallback != null) {
                    OnFriendReqAcceptCallback(ServerResult.ServerOffline, null);
                }
            }
        }
        /// <summary>
        /// Tells the requester with a "FriendReq_Reject" special message before rejecting on the
        /// chat client, then drops the stored request string. No success callback is raised here.
        /// </summary>
        public void FriendReqReject(long userId) {
            if (ChatServerOnline) {
                ChatClient.SendSpecialMessage_Offline(userId, "FriendReq_Reject", string.Empty);
                ChatClient.FriendReqReject( userId );

                FriendRequest.Remove( userId.ToString() );
            }
            else {
                // Error handle
                if (OnFriendReqRejectCallback != null) {
                    OnFriendReqRejectCallback(ServerResult.ServerOffline, null);
                }
            }
        }

        /// <summary>
        /// Chat errors are forwarded synchronously, not through DoQueueCallback.
        /// </summary>
        private void OnChatErrorCallback(ServerResult result, object obj){
            if(OnChatServerErrorCallback != null){
                OnChatServerErrorCallback(result, obj);
            }

        }
        /// <summary>
        /// Expects obj to be a ChatLogEntry. The UI command handler sees it first, then it is
        /// appended to the per-sender history, which is created on first contact. Only one entry is
        /// added per call, so removing one oldest entry keeps the list at MAX_CHATMSG. For example,
        /// with a limit of 50, the 51st message makes the count 51, index 0 is dropped, and 50
        /// remain.
        /// </summary>
        private void OnIncomingChatMessage(ServerResult result, object obj){
            ChatLogEntry log = obj as ChatLogEntry;
            UIActionFriendChatCommands.OnIncomingChatMessage(log);

            if (!ChatLog.ContainsKey(log.Sender)) {
                ChatLog[log.Sender] = new ChatInfo();
            }
            ChatLog[log.Sender].ChatLog.Add(log);
            if (ChatLog[log.Sender].ChatLog.Count > MAX_CHATMSG){
                ChatLog[log.Sender].ChatLog.RemoveAt(0);
            }
            // NewMsg marks this sender's conversation as having unread messages.
            ChatLog[log.Sender].NewMsg = true;

            DoQueueCallback(OnIncomingChatMessageCallback, result, obj);

        }
        /// <summary>
        /// Room messages carry the room and sender packed into Sender.
        /// </summary>
        private void OnIncomingRoomMessage(ServerResult result, object obj){
            ChatLogEntry log = obj as ChatLogEntry;
            // log.Sender: [roomId]@[roomType]@[senderId]
            // roomId = GlobalChat, room#
            string[] nameList = log.Sender.Split(new char[] { '@', '/' } );
            // A Sender with fewer than three parts is dropped without storing it or raising a
            // callback.
            if(nameList.Length < 3) { return; }
            string roomId = nameList[0];
            string senderId = nameList[2];
            // The entry is rewritten in place as "room/sender", so listeners of
            // OnIncomingRoomMessageCallback get the rewritten Sender.
            log.Sender = roomId + "/" + senderId; //nameList[2] is senderId
            // Create Room in local storage
            if (!RoomLog.ContainsKey(roomId)) {
                RoomLog[roomId] = new ChatInfo();
            }

            // Only the global chat room is trimmed here, and the check runs before the new entry
            // is appended. A list already over MAX_GLOBALCHAT_MSG loses its oldest entry first.
            if(roomId == APIManager.Instance.GlobalChatRoomName) {
                List<ChatLogEntry> chatRoomLog = RoomLog[roomId].ChatLog;
                if(chatRoomLog.Count > ConfigManager.MAX_GLOBALCHAT_MSG) {
                    chatRoomLog.RemoveAt(0);
                }
            }
            
            RoomLog[roomId].ChatLog.Add(log);
            RoomLog[roomId].NewMsg = true;


            DoQueueCallback(OnIncomingRoomMessageCallback, result, obj);
        }
        /// <summary>
        /// Acts only when the user is in PendingAdd, meaning this client sent the request; other
        /// accepts are ignored without a callback. The PendingAdd value, which may still be null,
        /// moves into FriendList. Then any presence event held for that user is replayed, now that
        /// the user is found in FriendList.
        /// </summary>
        private void OnIncomingFriendReqAccept(ServerResult result, object obj){
            Logger.Debug("Server::OnIncomingFriendReqAccept");
            long userId = long.Parse(obj.ToString());
            if (PendingAdd.ContainsKey(userId)) {
                FriendList[userId] = PendingAdd[userId];
                PendingAdd.Remove(userId);

                ChatClient.FriendReqAccept(userId); // Mobile client need to accept as well

                // Remove pending friend req
                FriendRequest.Remove( userId.ToString() );
                ClearPendingPresenceEvent( userId );

                DoQueueCallback(OnIncomingFriendReqAcceptCallback, result, obj);
            }
        }
        /// <summary>
        /// Acts only for ids in PendingAdd. The nickname is read before the entry is removed, and
        /// that nickname, not the id, is the payload given to OnIncomingFriendReqRejectCallback.
        /// </summary>
        private void OnIncomingFriendReqReject(ServerResult result, object obj){
            Logger.Debug("Server::OnIncomingFriendReqReject");
            long userId = long.Parse(obj.ToString());
            if (PendingAdd.ContainsKey(userId)) {
                string nickName = PendingAdd[userId].Nickname;
                FriendList.Remove(userId);
                PendingAdd.Remove(userId);
                ChatClient.RemoveFriend(userId);

                DoQueueCallback( OnIncomingFriendReqRejectCallback, result, nickName );
            }
        }
        /// <summary>
        /// A request from someone already in FriendList or PendingAdd is accepted automatically,
        /// any stored request string is cleared, and no callback is raised. New requests are stored
        /// once as strings; a repeated request from the same id is ignored.
        /// </summary>
        private void OnIncomingFriendRequest(ServerResult result, object obj){
            long userId = long.Parse(obj.ToString());
            Logger.Debug("Server::OnIncomingFriendRequest");
            if(FriendList.ContainsKey(userId) || PendingAdd.ContainsKey(userId)){
                ChatClient.FriendReqAccept(userId); //Auto accept both incoming and outcoming
                if (FriendRequest.Contains(userId.ToString())){
                    FriendRequest.Remove(userId.ToString());
                }
                return;
            }

            if(!FriendRequest.Contains(obj.ToString())){
                FriendRequest.Add(obj.ToString());

                DoQueueCallback(OnIncomingFriendRequestCallback, result, obj);
            }
        }
        /// <summary>
        /// An incoming FB add is treated as a request to accept at once. It goes through
        /// FriendReqAccept and therefore AddFriend, so it reports through the accept and add
        /// callbacks.
        /// </summary>
        private void OnIncomingFriendFBAdd(ServerResult result, object obj) {
            long userId = long.Parse(obj.ToString());
            Logger.Debug("Server::OnIncomingFriendFBAdd " + userId);
            // Need to accept another person's request
            FriendReqAccept(userId);
        }
        /// <summary>
        /// The peer removed this user. The id is dropped from both local maps and from the chat
        /// client, and the raw obj is forwarded as the payload.
        /// </summary>
        private void OnIncomingFriendRemove(ServerResult result, object obj){
            FriendList.Remove(long.Parse(obj.ToString()));
            PendingAdd.Remove(long.Parse(obj.ToString()));

            ChatClient.RemoveFriend(long.Parse(obj.ToString()));
            DoQueueCallback(OnIncomingFriendRemoveCallback,result, obj);            
        }
        /// <summary>
        /// Wish and gift events are only forwarded, with no local state change.
        /// </summary>
        private void OnIncomingFriendWish(ServerResult result, object obj) {
            DoQueueCallback(OnIncomingFriendWishCallback, result, obj);
        }
        private void OnIncomingFriendGift(ServerResult result, object obj) {
            DoQueueCallback(OnIncomingFriendGiftCallback, result, obj);
        }

        /// <summary>
        /// Ids that do not parse are ignored. A friend whose FriendList entry is filled becomes
        /// Online and is reported. A friend whose entry is still a null placeholder has the event
        /// held. Any other id except the player's own is also held, in case a request is pending.
        /// </summary>
        private void OnIncomingFriendOnline(ServerResult result, object obj) {
            long userId;
            if (Int64.TryParse(obj.ToString(), out userId)) {
                if (FriendList.ContainsKey(userId)) {// Check Pending Friend Req
                    if (FriendList[userId] != null) { // Add friend call back is done
                        FriendList[userId].Status = UserStatus.Online;
                        DoQueueCallback(OnIncomingFriendOnlineCallback, result, obj);
                    }
                    else { // Add friend not done yet, add callback to pending presence event
                        // The dictionary keeps one event per user, so only the latest presence
                        // change is replayed. For example, online followed by offline before the
                        // add completes replays only offline.
                        PendingPresenceEventDic[userId] = new ServerCallbackInfo{ Callback = OnIncomingFriendOnline, Result = result, Params = obj };
                    }
                }
                else if (userId != UserInfo.UId) { //Not Friend yet: self, friendReq pending
                    PendingPresenceEventDic[userId] = new ServerCallbackInfo{ Callback = OnIncomingFriendOnline, Result = result, Params = obj };
                }
            }
        }
        /// <summary>
        /// Same three-way handling as OnIncomingFriendOnline, setting Offline and holding events
        /// under the same per-user key. An offline event therefore replaces a held online event.
        /// </summary>
        private void OnIncomingFriendOffline(ServerResult result, object obj) {
            long userId;
            if (Int64.TryParse(obj.ToString(), out userId)) {
                if (FriendList.ContainsKey(userId)) {
                    if (FriendList[userId] != null) { // Add friend call back is done
                        FriendList[userId].Status = UserStatus.Offline;
                        DoQueueCallback(OnIncomingFriendOfflineCallback, result, obj);
                    }
                    else { // Add friend not done yet, add callback to pending presence event
                        PendingPresenceEventDic[userId] = new ServerCallbackInfo{ Callback = OnIncomingFriendOffline, Result = result, Params = obj };
                    }
                }
                else if (userId != UserInfo.UId) { //Not Friend yet: self, friendReq pending
                    PendingPresenceEventDic[userId] = new ServerCallbackInfo{ Callback = OnIncomingFriendOffline, Result = result, Params = obj };
                }
            }
        }


        #endregion // Friend Chat

        #region FPVP

        /// <summary>
        /// Unlike the friend-chat result handlers, this forwards operation.PayLoad rather than the
        /// operation itself.
        /// </summary>
        private void FriendPvpInviteResult(ServerResult result, object param){
            BaseOperation operation = param as BaseOperation;
            operation.Callback -= FriendPvpInviteResult;

            DoQueueCallback(OnFriendPvpInviteCallback, result, operation.PayLoad);
        }


        /// <summary>
        /// An invite is sent only to a friend who is in FriendList and marked Online. Otherwise the
        /// AlreadyExceedMaxNumberOfRequests result is reported with a null payload.
        /// </summary>
        public void FriendPvpInvite(long userId, int roomTypeId, Deck sGetSelectedDeck) {
            if (ChatServerOnline) {
                if (FriendList.ContainsKey(userId) && FriendList[userId].Status == UserStatus.Online){
                    FriendInvitePVPOperation operation = new FriendInvitePVPOperation(this);
                    operation.RoomTypeId = roomTypeId;
                    operation.OpponentId = userId;
                    operation.Deck = sGetSelectedDeck;
                    operation.Callback += FriendPvpInviteResult;
                    operation.Request();
                    // Recording the invited friend makes OnIncomingFriendPvpInvite reject invites
                    // from anyone else while this one is outstanding.
                    _tempFriendPvpOpponentId = userId;
                }
                else{
                    DoQueueCallback(OnFriendPvpInviteCallback, ServerResult.AlreadyExceedMaxNumberOfRequests, null);
                }
            }
            else {
                // Error handle
                if (OnFriendPvpInviteCallback != null) {
                    OnFriendPvpInviteCallback(ServerResult.ServerOffline, null);
                }
            }
        }

        /// <summary>
        /// Does nothing when no friend PvP partner is tracked. The "FriendPvp_Cancel" message goes
        /// out only while online, but tracking is cleared in both cases, and only when userId is
        /// the tracked partner.
        /// </summary>
        public void FriendPvpCancel(long userId){
            if (_tempFriendPvpOpponentId == 0) {
                return;
            }
            if (ChatServerOnline) {
                ChatClient.SendSpecialMessage_Online(userId, "FriendPvp_Cancel", string.Empty);
            }
            else {
                // Error handle
                if (OnFriendPvpCancelCallback != null) {
                    OnFriendPvpCancelCallback(ServerResult.ServerOffline, null);
                }
            }

            if (userId == _tempFriendPvpOpponentId) { //No longer waiting for reply
                _tempFriendPvpOpponentId = 0;
            }
        }

        /// <summary>
        /// Accepting needs an invite stored in FriendPvpRequest, which is present only if
        /// OnIncomingFriendPvpInvite stored it and no cancel or reject removed it. A missing invite
        /// reports FriendPvpCanceled. roomTypeId is only logged here.
        /// </summary>
        public void FriendPvpAccept(long userId, int roomTypeId)
        {
            if (ChatServerOnline) {
                if (FriendPvpRequest.ContainsKey(userId))
                {
                    FriendPvpRequest.Remove(userId);
                    ChatClient.SendSpecialMessage_Online(userId, "FriendPvp_Accept", string.Empty);
                    Logger.Debug("Server::FriendPvpAccept: " + userId + " " + roomTypeId);

                    // The accepted sender becomes the tracked partner that JoinFriendPvpMatch will
                    // use as the opponent.
                    _tempFriendPvpOpponentId = userId;
                }
                else{
                    if (OnFriendPvpAcceptCallback != null) {
                        OnFriendPvpAcceptCallback(ServerResult.FriendPvpCanceled, null);
                    }
                }
            }
            else {
                // Error handle
                if (OnFriendPvpAcceptCallback != null) {
                    OnFriendPvpAcceptCallback(ServerResult.ServerOffline, null);
                }
            }
        }

        /// <summary>
        /// Friend PvP joins report on OnFindMatchMakingCallback, the same callback as ordinary
        /// matchmaking, so one listener handles both ways into a match.
        /// </summary>
        private void JoinFriendPvpResult(ServerResult result, object obj){
            BaseOperation operation = obj as BaseOperation;
            operation.Callback -= JoinFriendPvpResult;

            DoQueueCallback(OnFindMatchMakingCallback, result, operation.PayLoad);
        }
        
        /// <summary>
        /// The opponent is taken from _tempFriendPvpOpponentId, so this must follow an invite or
        /// accept that set it. selectedStageId is sent as the room type, and no online check is
        /// made.
        /// </summary>
        public void JoinFriendPvpMatch(int selectedStageId, Deck selectedDeck){
            JoinFriendPvpOperation operation = new JoinFriendPvpOperation(this);
            operation.OpponentId = _tempFriendPvpOpponentId;
            operation.Deck = selectedDeck;
            operation.RoomTypeId = selectedStageId;
            operation.Callback += JoinFriendPvpResult;
            operation.Request();           
        }

        /// <summary>
        /// Returns early when no partner is tracked. When OnIncomingFriendPvpInvite rejects a
        /// second inviter, the tracked partner is nonzero and differs from userId, so the reject
        /// goes out and the partner stays tracked.
        /// </summary>
        public void FriendPvpReject(long userId){
            Debug.Log( "Reject FPVP: " + _tempFriendPvpOpponentId );
            if ( _tempFriendPvpOpponentId == 0 ) { return; }
            if (userId == _tempFriendPvpOpponentId) { //No longer waiting
                _tempFriendPvpOpponentId = 0;
            }
            if (ChatServerOnline) {
                if (FriendPvpRequest.ContainsKey(userId)){
                    FriendPvpRequest.Remove(userId);
                }
                // The reject message is sent while online even if no invite from this user was
                // stored.
                ChatClient.SendSpecialMessage_Online(userId, "FriendPvp_Reject", string.Empty);
            }
            else {
                // Error handle
                if (OnFriendPvpRejectCallback != null) {
                    OnFriendPvpRejectCallback(ServerResult.ServerOffline, null);
                }
            }
        }

        /// <summary>
        /// Clears partner tracking unconditionally, tells the partner only when online, and sets
        /// the series-ended flag to false whether or not the chat server is reachable.
        /// </summary>
        public void ResetFriendPVPSeries( long userId ) {
            _tempFriendPvpOpponentId = 0;
            if (ChatServerOnline) {
                ChatClient.SendSpecialMessage_Online(userId, "FriendPVP_ResetSeries", string.Empty);
            }
            UISetFlag.SetFlag( APIManager.Instance.FlagID_FPVPSeriesEnded, false, string.Empty );
        }

        /// <summary>
        /// Invites are refused in two cases: the player is in a friend PvP series against someone
        /// else, or the player is waiting on another friend's reply. For example, while waiting on
        /// user 42, an invite from user 7 is rejected and 42 stays tracked. An accepted invite
        /// makes the sender the tracked partner, stores the request and acknowledges it with
        /// "FriendPvp_Receive".
        /// </summary>
        private void OnIncomingFriendPvpInvite(ServerResult result, object obj){
            FriendPvpRequest req = obj as FriendPvpRequest;
            Debug.Log("received friend PVP request");
            if ( GameManager.IsInFPVPSeries() &&
                 GameManager.GetOpponentUId() != 0 &&
                req.UId != GameManager.GetOpponentUId())
            {
                Debug.Log("In FPVP series, reject");
                FriendPvpReject(req.UId);
                return;
            }

            if (_tempFriendPvpOpponentId != 0 && req.UId != _tempFriendPvpOpponentId) {
                Debug.Log( "Waiting for FPVP reply, reject" );
                FriendPvpReject(req.UId);
                return;
            }
            _tempFriendPvpOpponentId = req.UId;
            FriendPvpRequest[req.UId] = req;
            ChatClient.SendSpecialMessage_Online(req.UId, "FriendPvp_Receive", string.Empty);

            DoQueueCallback(OnIncomingFriendPvpInviteCallback, result, obj);
        }
        /// <summary>
        /// Drops the stored invite. The callback fires only if a partner was tracked, and tracking
        /// is cleared whichever user cancelled.
        /// </summary>
        private void OnIncomingFriendPvpCancel(ServerResult result, object obj){
            FriendPvpRequest req = obj as FriendPvpRequest;
            if (FriendPvpRequest.ContainsKey(req.UId)) {
                FriendPvpRequest.Remove(req.UId);
            }

            if (_tempFriendPvpOpponentId != 0) {
                _tempFriendPvpOpponentId = 0;
                DoQueueCallback(OnIncomingFriendPvpCancelCallback, result, obj);
            }
        }
        /// <summary>
        /// The tracked partner is left in place here, so JoinFriendPvpMatch can use it after the
        /// peer accepts.
        /// </summary>
        private void OnIncomingFriendPvpAccept(ServerResult result, object obj){
            DoQueueCallback(OnIncomingFriendPvpAcceptCallback, result, obj);
        }
        /// <summary>
        /// Clears partner tracking unconditionally, drops the stored invite and always raises the
        /// callback.
        /// </summary>
        private void OnIncomingFriendPvpReject(ServerResult result,object obj){
            _tempFriendPvpOpponentId = 0;
            FriendPvpRequest req = obj as FriendPvpRequest;
            if (FriendPvpRequest.ContainsKey(req.UId)) {
                FriendPvpRequest.Remove(req.UId);
            }
            DoQueueCallback(OnIncomingFriendPvpRejectCallback, result, obj);
        }
        private void OnIncomingFriendPVPResetSeries(ServerResult result,object obj ){
            DoQueueCallback(OnIncomingFriendPvpResetSeriesCallback, result, obj);
        }

        /// <summary>
        /// Replays a held presence event with its saved result and params. The entry is removed
        /// before the callback runs. If the replayed handler holds the event again, as happens
        /// while the FriendList entry is still null, its new entry survives.
        /// </summary>
        public void ClearPendingPresenceEvent( long userId ) {
            Logger.Debug( "ClearPendingPresenceEvent " + userId );
            if ( PendingPresenceEventDic.ContainsKey( userId ) ) {
                Logger.Debug( "ClearPendingPresenceEvent::Clearing" );
                ServerCallbackInfo info = PendingPresenceEventDic[userId];
                PendingPresenceEventDic.Remove( userId );
                info.Callback( info.Result, info.Params );
            }
        }

        #endregion //FPVP

        #region Battle Reward

        /// <summary>
        /// Forwarded synchronously, not through DoQueueCallback.
        /// </summary>
        private void OnIncomingBattleReward(ServerResult result, object obj) {
            if(OnIncomingBattleRewardCallback !=null) {
                OnIncomingBattleRewardCallback(result, obj);
            }
        }

        public void AddBattleReward()
        {
            AddBattleRewardOperation operation = new AddBattleRewardOperation(this);
            operation.Callback += AddBattleRewardResult;
            operation.Request();
        }
        /// <summary>
        /// Reports a null payload, while SpinBattleRewardResult forwards the operation's PayLoad.
        /// </summary>
        private void AddBattleRewardResult(ServerResult result, object obj){
            Logger.DebugFormat("AddBattleRewardResult: {0}", result);
            BaseOperation operation = obj as BaseOperation;
            operation.Callback -= AddBattleRewardResult;
            if (OnAddBattleRewardCallback != null){
                OnAddBattleRewardCallback(result, null);
            }
        }

        public void SpinBattleReward()
        {
            SpinBattleRewardOperation operation = new SpinBattleRewardOperation(this);
            operation.Callback += SpinBattleRewardResult;
            operation.Request();
        }

        private void SpinBattleRewardResult(ServerResult result, object obj)
        {
            Logger.DebugFormat("SpinBattleRewardResult: {0}", result);
            BaseOperation operation = obj as BaseOperation;
            operation.Callback -= SpinBattleRewardResult;
            if (OnSpinBattleRewardCallback != null)
            {
                OnSpinBattleRewardCallback(result, operation.PayLoad);
            }
        }

        #endregion
        #region Matchmaking

        /// <summary>
        /// Queues the player for a match of the given room type with the chosen deck. The result
        /// goes to OnFindMatchMakingCallback, the same callback that JoinFriendPvpResult uses.
        /// </summary>
        public void FindMatchMaking(int roomType, Deck deck)
        {
            FindMatchMakingOperation operation = new FindMatchMakingOperation(this);
            operation.RoomTypeId = roomType;
            operation.Deck = deck;
            operation.Callback += FindMatchMakingResult;
            operation.Request();
        }
        private void FindMatchMakingResult(ServerResult result, object param)
        {
            BaseOperation operation = param as BaseOperation;
            operation.Callback -= FindMatchMakingResult;
            if (OnFindMatchMakingCallback != null)
            {
                OnFindMatchMakingCallback(result, operation.PayLoad);
            }
        }
        public void LeaveMatchMaking()
        {
            LeaveMatchMakingOperation operation = new LeaveMatchMakingOperation(this);
            operation.Callback += LeaveMatchMakingResult;
            operation.Request();
        }
        private void LeaveMatchMakingResult(ServerResult result, object payload)
        {
            BaseOperation operation = payload as BaseOperation;
            operation.Callback -= LeaveMatchMakingResult;
            if (OnLeaveMatchMakingCallback != null)
            {
                OnLeaveMatchMakingCallback(result, operation.PayLoad);
            }
        }



        /// <summary>
        /// Only logs; it neither changes state nor raises a callback.
        /// </summary>
        private void OnConnectionCallback(ServerResult result, object param)
        {
            Logger.Debug("Connect");
        }

        #endregion


        #region CustomMessage

        /// <summary>
        /// Sends a free-form type and data pair unchanged. The reply's PayLoad goes to
        /// OnCustomMessageCallback.
        /// </summary>
        public void CustomMessage(string type, string data)
        {
            CustomActionOperation operation = new CustomActionOperation(this);
            operation.Callback += CustomMessageResult;
            operation.Type = type;
            operation.Data = data;
            operation.Request();
        }
        private void CustomMessageResult(ServerResult result, object param)
        {
            BaseOperation operation = param as BaseOperation;
            operation.Callback -= CustomMessageResult;
            if (OnCustomMessageCallback != null)
            {
                OnCustomMessageCallback(result, operation.PayLoad);
            }
        }

        #endregion




        #region Logging API.

        /// <summary>
        /// Reports a finished PvE battle with its result, stage id and duration. The server reply's
        /// PayLoad goes to OnLogPVECallback.
        /// </summary>
        public void LogPVE(BattleResult result, int stageID, int duration)
        {
            LogPVEOperation operation = new LogPVEOperation(this);
            operation.Callback += LogPVEResult;
            operation.Result = result;
            operation.StageId = stageID;
            operation.Duration = duration;
            operation.Request();
        }
        private void LogPVEResult(ServerResult result, object param)
        {
            BaseOperation operation = param as BaseOperation;
            operation.Callback -= LogPVEResult;
            if (OnLogPVECallback != null)
            {
                OnLogPVECallback(result, operation.PayLoad);
            }
        }

        #endregion

        #region Leaderboard
         

        /// <summary>
        /// Get the leaderboard. When a faction is given, the result goes to the world leaderboard callback.
        /// </summary>
        /// <param name="roomType">Type of the room.</param>
        /// <param name="roomId">Optional. The id of the room.</param>
        /// <param name="month">Optional. The month</param>
        /// <param name="year">Optional. The year.</param>
        /// <param name="seasonId">Optional. The season id.</param>
        /// <param name="faction">Optional. The faction.</param>
        public void GetLeaderboard(int roomType, int? roomId = null, int? month = null, int? year = null, int? seasonId = null, Faction? faction = null) {
            GetLeaderboardOperation operation = new GetLeaderboardOperation(this);

            // A faction selects the world leaderboard and its callback. Without one, the result
            // goes to OnGetLeaderboardCallback. Null optional filters are passed to the operation
            // unchanged.
            if (faction != null){
                operation.Faction = faction.Value;
                operation.Callback += GetLeaderboardWorldResult;
            }
            else{
                operation.Callback += GetLeaderboardResult;
            }

            operation.RoomType = roomType;
            operation.RoomId = roomId;
            operation.Month = month;
            operation.Year = year;
            operation.SeasonId = seasonId;
            operation.Request();
        }
        private void GetLeaderboardResult(ServerResult result, object param){
            BaseOperation operation = param as BaseOperation;
            operation.Callback -= GetLeaderboardResult;
            if (OnGetLeaderboardCallback != null){
                OnGetLeaderboardCallback(result, operation.PayLoad);
            }
        }

        private void GetLeaderboardWorldResult(ServerResult result, object param){
            BaseOperation operation = param as BaseOperation;
            operation.Callback -= GetLeaderboardWorldResult;
            if (OnGetLeaderboardWorldCallback != null){
                OnGetLeaderboardWorldCallback(result, operation.PayLoad);
            }
        }

        /// <summary>
        /// Argument order differs from GetLeaderboard: month and year come first. No faction is
        /// passed, so the result arrives through GetLeaderboardResult on OnGetLeaderboardCallback.
        /// </summary>
        public void GetLeaderboard_Month(int month, int year, int roomType, int? roomId)
        {
            this.GetLeaderboard(roomType, roomId, month, year);
        }
        private void GetLeaderboardMonth_Result(ServerResult result, object param)
        {
            BaseOperation operation = param as BaseOperation;
            operation.Callback -= GetLeaderboardMonth_Result;
            if (OnGetLeaderboardMonthCallback != null)
            {
                OnGetLeaderboardMonthCallback(result, operation.PayLoad);
            }
        }

        /// <summary>
        /// Takes no filters and reports through OnGetFriendLeaderboardCallback.
        /// </summary>
        public void GetLeaderboard_Friend()
        {
            GetFriendLeaderboardOperation operation = new GetFriendLeaderboardOperation(this);
            operation.Callback += GetFriendLeaderboardResult;
            operation.Request();
        }
        private void GetFriendLeaderboardResult(ServerResult result, object param)
        {
            BaseOperation operation = param as BaseOperation;
            operation.Callback -= GetFriendLeaderboardResult;
            if (OnGetFriendLeaderboardCallback != null)
            {
                OnGetFriendLeaderboardCallback(result, operation.PayLoad);
            }
        }

        #endregion

        #region Game Operation
        /// <summary>
        /// Moves to the game server at host for the given match. SwitchToGameServerResult handles
        /// the reply.
        /// </summary>
        public void ConnectToMatch(string host, long matchId)
        {
            JoinGameOperation o = new JoinGameOperation(this);
            o.GameServerHost = host;
            o.MatchId = matchId;
            o.Callback += SwitchToGameServerResult;
            o.Request();
        }

        /// <summary>
        /// Leaving the game server is done by joining the lobby again.
        /// </summary>
        public void LeaveGameServer() {
            JoinLobbyOperation o = new JoinLobbyOperation(this);
            o.Callback += LeaveGameServerCallback;
            o.Request();
        }

        /// <summary>
        /// Runs whatever the result is: it raises the left-game-server event, closes the disconnect
        /// dialog and sets FlagID_Server back to true.
        /// </summary>
        private void LeaveGameServerCallback(ServerResult result, object payload) {
            BaseOperation b = payload as BaseOperation;
            b.Callback -= LeaveGameServerCallback;

            UIRaiseEvent.RaiseEventByID( LeftGameServerEventID, null );
            UIRaiseEvent.RaiseEventByID( EventID_CloseDCDialog, null );

            UISetFlag.SetFlag( FlagID_Server, true, string.Empty );
        }


        /// <summary>
        /// Only Success is handled; other results raise no callback here. The reply's
        /// PhotonResponse carries a ClientGameRegisterResponse, whose PlayerIndex is stored before
        /// listeners run. FlagID_Server is set to false, the opposite of LeaveGameServerCallback.
        /// </summary>
        private void SwitchToGameServerResult(ServerResult result, object param){
            Logger.Debug("SwitchToGameServerResult" + result.ToString());
            JoinGameOperation o = param as JoinGameOperation;
            o.Callback -= SwitchToGameServerResult;

            if (result == ServerResult.Success) {
                PhotonResponse res = o.PayLoad as PhotonResponse;
                // RemotePlayerIndex is set before OnConnectToMatchCallback runs, so listeners can
                // read it at once.
                ClientBattleManager.RemotePlayerIndex = ( res.Payload as ClientGameRegisterResponse ).PlayerIndex;
                UISetFlag.SetFlag( FlagID_Server, false, string.Empty );
                if (OnConnectToMatchCallback != null) {
                    OnConnectToMatchCallback(result, res.Payload);
                }else{
                    Debug.LogError( "OnConnectToMatchCallback" );
                }
            }
        }

        /// <summary>
        /// Sends acceptance of the match with the given id.
        /// </summary>
        public void AcceptMatch(long matchId)
        {
            AcceptMatchOperation o = new AcceptMatchOperation(this);
            o.MatchId = matchId;
            o.Request();
        }
        /// <summary>
        /// Detaches itself and forwards the operation's PayLoad to OnAcceptMatchCallback, following
        /// the same pattern as the other result handlers.
        /// </summary>
        private void AcceptMatchResult(ServerResult result, object param){
            Logger.Debug("AcceptMatchResult" + result);
            BaseOperation o = param as BaseOperation;
            o.Callback -= AcceptMatchResult;
            if (OnAcceptMatchCallback != null) {
                OnAcceptMatchCallback(result, o.PayLoad);
            }
        }



        #endregion
    }
}
