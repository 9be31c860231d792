/*
 * A Unity component that runs one Photon client connection for the game. Start creates the peer
 * and registers custom wire types, Connect opens a connection, and Update pumps the peer at a
 * fixed interval whenever the client is not offline. Requests go out through QueueRequest as a
 * parameter dictionary that carries a JSON payload. Incoming responses and events are turned back
 * into objects by looking up their code in one of two code-to-type maps, then passed to
 * OnResponseCallback or OnEventCallback. Status changes drive clientState: only
 * EncryptionEstablished marks the client connected, and the listed failure statuses mark it
 * offline, set OfflineReason and fire OnDisconnectCallback.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Util;
using UnityEngine;

namespace PrileTia.Nornelia.Net.Photon
{
    using PrileTia.Nornelia.Net.Photon.Dto;
    using PrileTia.Nornelia.Net.Photon.Enum;
    using PrileTia.Nornelia.Net.Result;
    /// <summary>
    /// The peer reports back through the IPhotonPeerListener methods in the region below; they run
    /// inside clientPeer.Service(), which this class calls only from Update.
    /// </summary>
    public class PhotonClient : MonoBehaviour, IPhotonPeerListener
    {
        public string[] ServerAddress;
        public string[] DevServerAddress;

        /// <summary>
        /// Read only in Start when the peer is built, so changing it later has no effect on the
        /// existing peer.
        /// </summary>
        public ConnectionProtocol Protocol = ConnectionProtocol.Udp;
        /// <summary>
        /// Appended to the host in Connect, so a host "h" becomes the address "h:5055".
        /// </summary>
        public int ServerPort = 5055;
        /// <summary>
        /// Minimum gap in milliseconds between Service calls in Update; at 100 the peer is pumped
        /// at most about ten times a second, whatever the frame rate.
        /// </summary>
        public int SendIntervalMs = 100;
        /// <summary>
        /// Copied onto the peer once in Start; later changes are not applied.
        /// </summary>
        public int DisconnectTimeout = 10000;
        /// <summary>
        /// Gates every message DebugReturn logs, including the status line that OnStatusChanged
        /// writes through it.
        /// </summary>
        public bool DebugOutputToConsole = true;

        public delegate void MessageCallbackFunc(byte command, Dictionary<byte, object> param);
        public delegate void StatusCallbackFunc(int Result);

        /// <summary>
        /// Null until Start runs; Connect, RoundTripTime and CurrentServerAddress use it without a
        /// null check, while Disconnect and OnApplicationQuit check first.
        /// </summary>
        private NormalPeer clientPeer;

        /// <summary>
        /// Cleared by Start and Connect and set by the failure statuses in OnStatusChanged; a plain
        /// Disconnect status leaves the previous text in place.
        /// </summary>
        public string OfflineReason { get; private set; }

        /// <summary>
        /// OFFLINE after Start, CONNECTING after Connect, and CONNECTED only once encryption is
        /// established.
        /// </summary>
        private PhotonClientState clientState;

        /// <summary>
        /// Connect and disconnect callbacks are invoked with a ServerResult and a null payload; the
        /// response and event callbacks receive a PhotonResponse or PhotonEvent.
        /// </summary>
        public ServerCallback OnConnectCallback { get; set; }
        public ServerCallback OnDisconnectCallback { get; set; }
        public ServerCallback OnResponseCallback { get; set; }
        public ServerCallback OnEventCallback { get; set; }

        /// <summary>
        /// Earliest Environment.TickCount value, in milliseconds, after which Update may service
        /// the peer again.
        /// </summary>
        private int NextSendTickCount = Environment.TickCount;
        /// <summary>
        /// Reset to 1 on every EncryptionEstablished status, so message ids restart with each
        /// connection.
        /// </summary>
        private int MessageId { get; set; }
        /// <summary>
        /// Returns the current id and then increments it: with MessageId at 1, the first request
        /// gets 1 and the next gets 2.
        /// </summary>
        private int NextMessageId
        {
            get { return MessageId++; }
        }

        /// <summary>
        /// Gives the class that each response's JSON payload is deserialized into;
        /// OnOperationResponse indexes it directly, so a response code missing here throws
        /// KeyNotFoundException unless the response is flagged as a raw string.
        /// </summary>
        private Dictionary<ClientResponseCode, Type> RespondCodeToTypeMap =
            new Dictionary<ClientResponseCode, Type>()
            {
                {ClientResponseCode.TUTORIAL_STATE, typeof(BaseResponseMsg)},
                {ClientResponseCode.REGISTER, typeof(RegisterResponse)},
                {ClientResponseCode.UNREGISTER, typeof(UnregisterResponse)},
                {ClientResponseCode.FIND_MATCH, typeof(FindMatchResponse)},
                {ClientResponseCode.GAME_INFO, typeof(GameInfoResponse)},
                {ClientResponseCode.PLAYER_INFO, typeof(PlayerInfoResponse)},
                {ClientResponseCode.HISTORY_RECORD, typeof(HistoryRecordResponse)},
                {ClientResponseCode.PROFILE_INFO, typeof(ProfileInfoResponse)},

                //request from DB
                {ClientResponseCode.LATEST_HERO_GOLD_PRICE, typeof(GetLatestPriceHeroResponse)},
                {ClientResponseCode.LATEST_HERO_WOOD_PRICE, typeof(GetLatestPriceItemResponse)},

                {ClientResponseCode.UNLOCK_HERO_CONDITION, typeof(UnlockHeroConditionResponse)},
                {ClientResponseCode.UNLOCK_HERO, typeof(UnlockHeroResponse)},
                {ClientResponseCode.SAVE_COMPLETED_PVE_LEVEL, typeof(SaveCompletedPVELevelResponse)},
                {ClientResponseCode.BUY_HERO, typeof(BuyHeroResponse)},
                {ClientResponseCode.BUT_HERO_SKIN, typeof(BuyHeroSkinResponse)},
                {ClientResponseCode.BUY_PORTRAIT, typeof(BuyPortraitResponse)},
                {ClientResponseCode.GIFT_ITEM, typeof(GiftItemResponse)},
                {ClientResponseCode.RECEIVE_GIFT, typeof(ReceiveGiftResponse)},
                {ClientResponseCode.UPDATE_WISHLIST, typeof(UpdateWishlistResponse)},
                {ClientResponseCode.GET_PVP_ROOM, typeof(GetPVPRoomsResponse)},
                {ClientResponseCode.DECLINE_MATCH, typeof(DeclineMatchResponse)},
                {ClientResponseCode.CHANGE_AVATAR_PORTRAIT, typeof(ChangeAvatarResponse)},
                {ClientResponseCode.CHANGE_HERO_SKIN, typeof(ChangeHeroSkinResponse)},
                {ClientResponseCode.CHANGE_USER_PORTRAIT, typeof(ChangeUserPortraitResponse)},
                {ClientResponseCode.REMOVE_HEROES_DECK, typeof(RemoveHeroesDeckResponse)},
                {ClientResponseCode.OVERWRITE_HEROES_DECK, typeof(OverwriteHeroesDeckResponse)},
                {ClientResponseCode.ADD_BATTLE_REWARD, typeof(AddBattleRewardResponse)},
                {ClientResponseCode.SPIN_BATTLE_REWARD, typeof(SpinBattleRewardResponse)},

                //gameServer response message
                {ClientResponseCode.BATTLE_REGISTER, typeof(ClientGameRegisterResponse)},
                {ClientResponseCode.BATTLE_READY_ON_CLIENT, typeof(BattleReadyResponseMsg)},
                {ClientResponseCode.BATTLE_SPAWN_ON_CLIENT, typeof(BattleSpawnResponseMsg)},
                {ClientResponseCode.BATTLE_QUIT_ON_CLIENT, typeof(BattleQuitResponseMsg)},
                {ClientResponseCode.FIND_TARGET_MATCH, typeof(FindTargetMatchResponse)},
                {ClientResponseCode.ACCEPT_MATCH, typeof(AcceptMatchResponse)},
                {ClientResponseCode.TUTORIAL_COMPLETED, typeof(CompleteTutorialResponse)},
                {ClientResponseCode.GET_DONATION_REWARD_LIST, typeof(GetDonationRewardListResponse)},
                {ClientResponseCode.SEND_DONATION, typeof(SendDonationResponse)},
                {ClientResponseCode.GET_DONATION_SUMMARY, typeof(GetDonationSummaryResponse)},
                {ClientResponseCode.GET_MATCH_LIST, typeof(GetMatchListResponse)},
                {ClientResponseCode.BATTLE_SYNC_ON_CLIENT, typeof(BattleSyncRespondMsg)},
                {ClientResponseCode.LOG_PVE, typeof(LogPVEResponse)},
                {ClientResponseCode.CHANGE_LANGUAGE, typeof(ChangeLanguageResponse)},
                {ClientResponseCode.CUSTOM_ACTION, typeof(CustomActionResponse)},
                {ClientResponseCode.BOSS_FIGHT, typeof(BossFightResponse)},
                {ClientResponseCode.CHANGE_NICK_NAME, typeof(ChangeNickNameResponse)},
                {ClientResponseCode.CREATE_TEAM, typeof(CreateTeamResponse)},
                {ClientResponseCode.DISBAND_TEAM, typeof(DisbandTeamResponse)},
                {ClientResponseCode.UPDATE_TEAM_SETTING, typeof(UpdateTeamSettingResponse)},
                {ClientResponseCode.TEAM_MEMBER, typeof(TeamMemberResponse)},
                {ClientResponseCode.GET_TEAM_INFO, typeof(GetTeamInfoResponse)},
                {ClientResponseCode.GET_TEAM_MEMBER_INFO, typeof(GetTeamMemberInfoResponse)},
                {ClientResponseCode.GET_TEAM_LIST, typeof(GetTeamListResponse)},
                {ClientResponseCode.GET_TEAM_PENDING_LIST, typeof(GetTeamPendingListResponse)},
                {ClientResponseCode.SEARCH_TEAM, typeof(SearchTeamResponse)},
                {ClientResponseCode.GET_RECOMMENDED_TEAM_LIST, typeof(GetRecommendedTeamListResponse)},

                {ClientResponseCode.CREATE_CLAN, typeof(CreateClanResponse)},
                {ClientResponseCode.DISBAND_CLAN, typeof(DisbandClanResponse)},
                {ClientResponseCode.CLAN_MEMBER_MOD, typeof(ClanMemberModResponse)},
                {ClientResponseCode.CHANGE_CLAN_SETTING, typeof(ChangeClanSettingResponse)},
                {ClientResponseCode.GET_CLAN_INFO, typeof(GetClanInfoResponse)},
                {ClientResponseCode.GET_CLAN_MEMBER_INFO, typeof(GetClanMemberInfoResponse)},
                {ClientResponseCode.GET_CLAN_LIST, typeof(GetClanListResponse)},
                {ClientResponseCode.GET_CLAN_PENDING_LIST, typeof(GetClanPendingListResponse)},
                {ClientResponseCode.EXCHANGE_CLAN_MEMBER_POINTS, typeof(ExchangeClanMemberPointsResponse)},
                {ClientResponseCode.SEARCH_CLAN, typeof(SearchClanResponse)},
                {ClientResponseCode.GET_RECOMMENDED_CLAN_LIST, typeof(GetRecommendedClanListResponse)},
                {ClientResponseCode.CAN_CHAT_GLOBAL, typeof(CanChatGlobalResponse)},
            };

        /// <summary>
        /// Same role for server events; END_GAME and TEAM_INVITED both use the plain BaseEventMsg.
        /// A missing event code throws KeyNotFoundException in OnEvent unless the event is flagged
        /// as a raw string.
        /// </summary>
        private Dictionary<ClientEventCode, Type> EventCodeToTypeMap =
            new Dictionary<ClientEventCode, Type>()
            {
                {ClientEventCode.FIND_MATCH,typeof(FindMatchEvent)},
                {ClientEventCode.BATTLE_READY_ON_CLIENT, typeof(BattleReadyEventMsg)},
                {ClientEventCode.BATTLE_START_ON_CLIENT, typeof(BattleStartEventMsg)},
                {ClientEventCode.BATTLE_HERO_SPAWNED_SUCCEED, typeof(BattleHeroSpawnedSucceedEventMsg)},
                {ClientEventCode.BATTLE_HERO_SPAWNED_FAILED, typeof(BattleHeroSpawnedFailedEventMsg)},
                {ClientEventCode.BATTLE_END_ON_CLIENT, typeof(BattleEndEventMsg)},
                {ClientEventCode.BATTLE_MATCH_UPDATED, typeof(BattleMatchUpdateEventMsg)},
                {ClientEventCode.BATTLE_HERO_UPDATED, typeof(BattleHeroUpdateEventMsg)},
                {ClientEventCode.BATTLE_PROJECTILE_SPAWNED, typeof(BattleProjectileSpawnEventMsg)},
                {ClientEventCode.BATTLE_PROJECTILE_UPDATED, typeof(BattleProjectileUpdateEventMsg)},
                {ClientEventCode.BATTLE_PROJECTILE_HIT, typeof(BattleProjectileHitEventMsg)},
                {ClientEventCode.BATTLE_OBJECT_REMOVED, typeof(BattleObjectRemovedEventMsg)},
                {ClientEventCode.BATTLE_EFFECT_APPLIED, typeof(BattleEffectAppliedEventMsg)},
                {ClientEventCode.BATTLE_EFFECT_REMOVED, typeof(BattleEffectRemoveEventMsg)},
                {ClientEventCode.IAP_SUCCESS, typeof(IAPSuccessEvent)},
                {ClientEventCode.INVALIDATE_USER_DATA, typeof(InvalidateUserDataEvent)},
                {ClientEventCode.BATTLE_HERO_STATE_CHANGED, typeof(BattleHeroStateChangeEventMsg)},
                {ClientEventCode.PVP_ACCEPTED, typeof(PvpAcceptEvent)},
                {ClientEventCode.PVP_REJECTED, typeof(PvpRejectEvent)},
                {ClientEventCode.BATTLE_TRAP_UPDATED, typeof(BattleTrapUpdateEventMsg)},
                {ClientEventCode.BATTLE_TRAP_SPAWNED, typeof(BattleTrapSpawnEventMsg)},
                {ClientEventCode.BATTLE_HERO_HIT, typeof(BattleHeroHitEventMsg)},
                {ClientEventCode.BATTLE_PAUSED, typeof(BattlePauseEventMsg)},
                {ClientEventCode.BATTLE_ARTIFACT_HIT, typeof(BattleArtifactHitEventMsg)},
                {ClientEventCode.END_GAME, typeof(BaseEventMsg)},
                {ClientEventCode.TEAM_INVITED, typeof(BaseEventMsg)},
                {ClientEventCode.BATTLE_HERO_PLAYER_INDEX_CHANGED, typeof(BattleHeroPlayerIndexChangedMsg)},
            };

        /// <summary>
        /// Reads straight from the peer, so this needs Start to have run.
        /// </summary>
        public int RoundTripTime
        {
            get { return clientPeer.RoundTripTime; }
        }

        public string CurrentServerAddress
        {
            get { return clientPeer.ServerAddress; }
        }

        /// <summary>
        /// Unity calls this once before the first Update; the peer is created here, so Connect must
        /// not be called earlier.
        /// </summary>
        public void Start()
        {
            clientState = PhotonClientState.OFFLINE;
            // Passes this object as the listener, so the peer's callbacks land in the methods of
            // this class.
            clientPeer = new NormalPeer(this, this.Protocol);
            clientPeer.DisconnectTimeout = DisconnectTimeout;
            OfflineReason = string.Empty;

            //register type and method
            PhotonPeer.RegisterType(typeof(BattleHeroSpawnSucceedEventArgs), 1,
                BattleHeroSpawnSucceedEventArgs.Serialize,
                BattleHeroSpawnSucceedEventArgs.Deserialize);
            // Each custom type is paired with a byte code and its own serialize and deserialize
            // methods. The code names the type on the wire, so every code must stay unique and
            // must map to the same type on the server. RegisterType is static on PhotonPeer, so
            // these registrations apply process-wide rather than to this peer alone.
            PhotonPeer.RegisterType(typeof(BattleHeroUpdateEventArgs), 2, BattleHeroUpdateEventArgs.Serialize,
                BattleHeroUpdateEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleHeroStateChangeEventArgs), 3, BattleHeroStateChangeEventArgs.Serialize,
                BattleHeroStateChangeEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleHeroHitEventArgs), 4, BattleHeroHitEventArgs.Serialize,
                BattleHeroHitEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleArtifactHitEventArgs), 5, BattleArtifactHitEventArgs.Serialize,
                BattleArtifactHitEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleMatchUpdateEventArgs), 6, BattleMatchUpdateEventArgs.Serialize,
                BattleMatchUpdateEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleProjectileSpawnedEventArgs), 7,
                BattleProjectileSpawnedEventArgs.Serialize,
                BattleProjectileSpawnedEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleProjectileUpdateEventArgs), 8, BattleProjectileUpdateEventArgs.Serialize,
                BattleProjectileUpdateEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleTrapSpawnedEventArgs), 9, BattleTrapSpawnedEventArgs.Serialize,
                BattleTrapSpawnedEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleTrapUpdateEventArgs), 10, BattleTrapUpdateEventArgs.Serialize,
                BattleTrapUpdateEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleEffectAppliedEventArgs), 11, BattleEffectAppliedEventArgs.Serialize,
                BattleEffectAppliedEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleEffectRemovedEventArgs), 12, BattleEffectRemovedEventArgs.Serialize,
                BattleEffectRemovedEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleObjectRemovedEventArgs), 13, BattleObjectRemovedEventArgs.Serialize,
                BattleObjectRemovedEventArgs.Deserialize);
            PhotonPeer.RegisterType(typeof(BattleProjectileHitEventArgs), 14, BattleProjectileHitEventArgs.Serialize,
                BattleProjectileHitEventArgs.Deserialize);

            //Reqeust to DB server
            PhotonPeer.RegisterType(typeof(GetLatestPriceHeroResponse), 101, GetLatestPriceHeroResponse.Serialize,
                GetLatestPriceHeroResponse.Deserialize);
            // Both price response types are also listed in RespondCodeToTypeMap, where responses
            // that arrive as JSON are deserialized into them.
            PhotonPeer.RegisterType(typeof(GetLatestPriceItemResponse), 102, GetLatestPriceItemResponse.Serialize,
                GetLatestPriceItemResponse.Deserialize);
        }

        /// <summary>
        /// The peer is serviced only when the interval has passed and the client is not offline.
        /// Servicing while CONNECTING is what lets the Connect and EncryptionEstablished statuses
        /// arrive at all.
        /// </summary>
        public void Update()
        {
            if (Environment.TickCount > NextSendTickCount)
            {
                if (clientState != PhotonClientState.OFFLINE)
                {
                    // Sends queued outgoing data and dispatches incoming data; OnEvent,
                    // OnOperationResponse and OnStatusChanged run synchronously inside this call.
                    clientPeer.Service();
                    // The next slot is measured from after Service, so with 100 ms and Service
                    // finishing at tick 5000, the next call waits until the tick passes 5100.
                    NextSendTickCount = Environment.TickCount + SendIntervalMs;
                }
            }
        }

        /// <summary>
        /// Unity calls this on exit; the null check covers quitting before Start has created the
        /// peer.
        /// </summary>
        public void OnApplicationQuit()
        {
            Logger.Debug("PhotonClient::OnApplicationQuit()");
            if (clientPeer != null) // for case when application was not running
                clientPeer.Disconnect();
        }

        /// <summary>
        /// Opens a connection to host:ServerPort; a null application name is sent as an empty
        /// string. The client counts as connected only after OnStatusChanged sees Connect and then
        /// EncryptionEstablished.
        /// </summary>
        public void Connect(string host, string application)
        {
            OfflineReason = string.Empty;
            string address = String.Format("{0}:{1}", host, ServerPort);
            string app = application ?? String.Empty;

            clientPeer.Connect(address, app);
            // State is set after the call; the status callbacks can only arrive later through
            // Service in Update, so they cannot be overwritten by this line.
            clientState = PhotonClientState.CONNECTING;
        }

        public object ConvertResponse(string jsonType, string jsonString)
        {
            // All four converters hand the work to Utilities.DeserializeClass; OnEvent and
            // OnOperationResponse use the overloads that take a Type.
            return Utilities.DeserializeClass(jsonType, jsonString);
        }
        public object ConvertResponse(Type jsonType, string jsonString)
        {
            return Utilities.DeserializeClass(jsonType, jsonString);
        }

        public object ConvertEvent(string jsonType, string jsonString)
        {
            return Utilities.DeserializeClass(jsonType, jsonString);
        }
        public object ConvertEvent(Type jsonType, string jsonString)
        {
            return Utilities.DeserializeClass(jsonType, jsonString);
        }

        public void QueueRequest<Request, Response>(ClientRequestCode command, Request payload, string token)
        {
            // Casts the enum to the byte operation code that the peer sends.
            QueueRequest<Request, Response>((byte)command, payload, token);
        }

        /// <summary>
        /// Builds the request parameters: a fresh message id, the payload's full type name from
        /// Type.ToString(), the payload serialized to JSON, the token or an empty string, and the
        /// current UTC time in sortable "s" form without a zone suffix. Nothing here checks
        /// clientState before sending.
        /// </summary>
        public void QueueRequest<Request, Response>(byte command, Request payload, string token)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            Type RequestType = typeof(Request);
            // Every call advances the id, so two requests queued back to back get consecutive ids.
            parameters.Add((byte)ClientParams.MESSAGE_ID, NextMessageId);
            parameters.Add((byte)ClientParams.PAYLOAD_TYPE, RequestType.ToString());
            parameters.Add((byte)ClientParams.PAYLOAD, JsonConvert.SerializeObject(payload));
            parameters.Add((byte)ClientParams.TOKEN, token ?? string.Empty);
            parameters.Add((byte)ClientParams.SERVER_TIME, DateTime.UtcNow.ToString("s"));

            clientPeer.SendRequest(command, parameters, true, true);
        }

        /// <summary>
        /// clientState is not changed here. It becomes OFFLINE only when OnStatusChanged reports a
        /// disconnect status, so Update keeps servicing the peer until that status arrives.
        /// </summary>
        public void Disconnect()
        {
            if (clientPeer != null)
            {
                clientPeer.Disconnect();
            }
        }

        /// <summary>
        /// While CONNECTING, both IsOffline and IsConnected are false.
        /// </summary>
        public bool IsOffline
        {
            get { return clientState == PhotonClientState.OFFLINE; }
        }
        public bool IsConnected
        {
            get { return clientState == PhotonClientState.CONNECTED; }
        }

        #region IPhotonPeerListener implementation

        /// <summary>
        /// Only ERROR, WARNING and INFO levels are logged, INFO at debug level; any other level is
        /// dropped.
        /// </summary>
        public void DebugReturn(DebugLevel level, string message)
        {
            if (DebugOutputToConsole)
            {
                switch (level)
                {
                    case DebugLevel.ERROR:
                        Logger.Error(message);
                        break;
                    case DebugLevel.WARNING:
                        Logger.Warn(message);
                        break;
                    case DebugLevel.INFO:
                        Logger.Debug(message);
                        break;
                }
            }
        }

        /// <summary>
        /// When the IS_STRING parameter is present and equal to 1, the payload is passed on exactly
        /// as received. Otherwise it is read as a JSON string and deserialized into the class
        /// mapped to the event code. The flag must be a boxed int, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public void OnEvent(EventData photonEvent)
        {
            object payload = null;

            //string については特殊処理なので、その場合はDeserializeを行わない
            if (photonEvent.Parameters.ContainsKey((byte)PhotonParams.IS_STRING)
               && (int)photonEvent.Parameters[(byte)PhotonParams.IS_STRING] == 1)
            {
                payload = photonEvent.Parameters[(byte)PhotonParams.PAYLOAD];
            }
            else
            {
                // If the payload is not a string, the as cast yields null and that null is handed
                // to the deserializer.
                payload = ConvertEvent(EventCodeToTypeMap[(ClientEventCode)photonEvent.Code], photonEvent.Parameters[(byte)PhotonParams.PAYLOAD] as string);
            }

            // Events always reach the callback as ServerResult.Success; any failure is carried
            // inside the payload.
            if (OnEventCallback != null)
            {
                OnEventCallback(ServerResult.Success, new PhotonEvent
                {
                    EventCode = (ClientEventCode)photonEvent.Code,
                    Payload = payload,
                });
            }
        }


        /// <summary>
        /// Mirrors OnEvent for operation responses, except that the server's return code is passed
        /// through as the result.
        /// </summary>
        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            object payload = null;
            //string については特殊処理なので、その場合はDeserializeを行わない
            if (operationResponse.Parameters.ContainsKey((byte)PhotonParams.IS_STRING)
                && (int)operationResponse.Parameters[(byte)PhotonParams.IS_STRING] == 1)
            {
                payload = operationResponse.Parameters[(byte)PhotonParams.PAYLOAD];
            }
            else
            {
                payload = ConvertResponse(RespondCodeToTypeMap[(ClientResponseCode)operationResponse.OperationCode], operationResponse.Parameters[(byte)PhotonParams.PAYLOAD] as string);
            }

            if (OnResponseCallback != null)
            {
                // The raw ReturnCode is cast to ServerResult, so the server's result values must
                // line up with that enum.
                OnResponseCallback((ServerResult)operationResponse.ReturnCode, new PhotonResponse
                {
                    ResponseCode = (ClientResponseCode)operationResponse.OperationCode,
                    Payload = payload,
                });
            }
        }

        /// <summary>
        /// Statuses not listed in the switch change neither the state nor the callbacks.
        /// </summary>
        public virtual void OnStatusChanged(StatusCode statusCode)
        {
            // Logged through DebugReturn, so it appears only when DebugOutputToConsole is on.
            DebugReturn(DebugLevel.WARNING, string.Format("OnStatusChanged: {0}", statusCode.ToString()));
            switch (statusCode)
            {
                // This is the only path to CONNECTED. Message ids restart at 1 here before
                // OnConnectCallback runs, so requests queued from the callback start at 1.
                case StatusCode.EncryptionEstablished:
                    clientState = PhotonClientState.CONNECTED;
                    MessageId = 1;
                    if (OnConnectCallback != null)
                    {
                        OnConnectCallback(ServerResult.Success, null);
                    }
                    break;
                // A transport-level connect alone is not treated as connected; encryption is
                // requested and the state stays CONNECTING until EncryptionEstablished.
                case StatusCode.Connect:
                    clientPeer.EstablishEncryption();
                    break;

                // A plain disconnect does not set OfflineReason, so it keeps whatever text it held
                // before.
                case StatusCode.Disconnect:
                    clientState = PhotonClientState.OFFLINE;
                    if (OnDisconnectCallback != null)
                    {
                        OnDisconnectCallback(ServerResult.PhotonDisconnect, null);
                    }
                    break;

                case StatusCode.ExceptionOnConnect:
                    clientState = PhotonClientState.OFFLINE;
                    OfflineReason = "Connection failed.";
                    if (OnDisconnectCallback != null)
                    {
                        OnDisconnectCallback(ServerResult.PhotonExceptionOnConnect, null);
                    }
                    break;
                case StatusCode.SecurityExceptionOnConnect:
                    clientState = PhotonClientState.OFFLINE;
                    OfflineReason = "Security Exception on connect.";
                    if (OnDisconnectCallback != null)
                    {
                        OnDisconnectCallback(ServerResult.PhotonSecurityExceptionOnConnect, null);
                    }
                    break;
                case StatusCode.Exception:
                    OfflineReason = "Communication terminated by Exception.";
                    clientState = PhotonClientState.OFFLINE;
                    if (OnDisconnectCallback != null)
                    {
                        OnDisconnectCallback(ServerResult.PhotonException, null);
                    }
                    break;
                case StatusCode.TimeoutDisconnect:
                    clientState = PhotonClientState.OFFLINE;
                    OfflineReason = "Disconnect due to timeout.";
                    if (OnDisconnectCallback != null)
                    {
                        OnDisconnectCallback(ServerResult.PhotonTimeout, null);
                    }
                    break;
                // This status is reported as PhotonDisconnectByClientLogic; callers branching on
                // ServerResult should go by this mapping.
                case StatusCode.DisconnectByServer:
                    clientState = PhotonClientState.OFFLINE;
                    OfflineReason = "Disconnected";
                    if (OnDisconnectCallback != null)
                    {
                        OnDisconnectCallback(ServerResult.PhotonDisconnectByClientLogic, null);
                    }
                    break;
                case StatusCode.DisconnectByServerLogic:
                    clientState = PhotonClientState.OFFLINE;
                    OfflineReason = "Disconnect by server.\nThe server disconnected this client for some reason.";
                    if (OnDisconnectCallback != null)
                    {
                        OnDisconnectCallback(ServerResult.PhotonDisconnectByServer, null);
                    }
                    break;
                // The user-limit case is reported as PhotonDisconnectByServerLogic.
                case StatusCode.DisconnectByServerUserLimit:
                    clientState = PhotonClientState.OFFLINE;
                    OfflineReason = "Server reached it's user limit.";
                    if (OnDisconnectCallback != null)
                    {
                        OnDisconnectCallback(ServerResult.PhotonDisconnectByServerLogic, null);
                    }
                    break;
                // Reported with the same PhotonTimeout result as TimeoutDisconnect, so callbacks
                // can tell the two apart only through OfflineReason.
                case StatusCode.ExceptionOnReceive:
                    clientState = PhotonClientState.OFFLINE;
                    OfflineReason = "Disconnect due to timeout.\nPlease check network connection.";
                    if (OnDisconnectCallback != null)
                    {
                        OnDisconnectCallback(ServerResult.PhotonTimeout, null);
                    }
                    break;
            }
        }

        #endregion

    }
}
