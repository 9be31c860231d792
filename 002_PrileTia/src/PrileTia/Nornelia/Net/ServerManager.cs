/*
 * Acts as the single Unity-side hub between the game and its backends: it holds the web, Photon
 * and chat clients, the signed-in session and player data, and one public ServerCallback slot for
 * each server result or pushed event that screens can listen to. Start wires the clients' and
 * PhotonDataManager's events to the private handlers here. Those handlers forward to the public
 * slots, sometimes followed by extra work such as a language request or an unlock-progress
 * refresh. Results that arrive off the main loop go through QueueCallback into a locked queue, and
 * the MessageThreadMain coroutine runs them each frame. The constructor only builds plain data
 * objects, and the queue does not exist until Start creates it, so nothing may be queued before
 * Start runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Util;
using PrileTia.Nornelia.Net.Chat;
using PrileTia.Nornelia.Net.Chat.Dto;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Domain;
using HeroInfo = PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.Net
{
    public partial class ServerManager : MonoBehaviour
    {
        /// <summary>
        /// Stays null until the very end of Start, after every client handler is wired and the pump
        /// coroutine is running, so code reading Instance never sees a half-initialised manager.
        /// </summary>
        public static ServerManager Instance { get; private set; }

        /// <summary>
        /// None of these client fields are assigned in this class, but Start dereferences every one
        /// of them, so each must already be set when Start runs.
        /// </summary>
        public WebClientJson WebClient;
        public WebClientJson LeaderboardClient;
        public PhotonClient PhotonClient;
        public PhotonDataManager DataManager { get; set; }
        public ChatClient ChatClient;

        public ServerTime ServerTime;

        /// <summary>
        /// Each of these properties holds a single delegate value. Assigning with = replaces
        /// whatever was there before, while += on the property combines handlers. Every forwarding
        /// handler checks for null first, so a result whose slot is empty is simply dropped.
        /// </summary>
        public ServerCallback OnDisconnectCallback { get; set; }
        public ServerCallback OnLoginCallback { get; set; }
        public ServerCallback OnLoginGTokenCallback { get; set; }
        public ServerCallback OnRegisterGTokenCallback { get; set; }
        public ServerCallback OnLoginExternalCallback { get; set; }
        public ServerCallback OnRegisterActualAccountCallback { get; set; }
        public ServerCallback OnRegisterExternalAccountCallback { get; set; }
        public ServerCallback OnRegisterGuestAccountCallback { get; set; }
        public ServerCallback OnRegisterGTokenAccountCallback { get; set; }
        public ServerCallback OnUpdateGuestAccountCallback { get; set; }
        public ServerCallback OnLoginChatServerCallback { get; set; }
        public ServerCallback OnChatServerErrorCallback { get; set; }
        public ServerCallback OnPlayerProfileUpdatedCallback { get; set; }
        public ServerCallback OnPlayerInfoUpdatedCallback { get; set; }
        public ServerCallback OnHistoryRecordUpdatedCallback { get; set; }
        public ServerCallback OnGameInfoUpdatedCallback { get; set; }
        public ServerCallback OnUserInfoUpdatedCallback { get; set; }
        public ServerCallback OnFriendListUpdatedCallback { get; set; }
        public ServerCallback OnTeamMemberInfoUpdateCallback { get; set; }
        public ServerCallback OnClanMemberInfoUpdatedCallback { get; set; }
        public ServerCallback OnResetPasswordCallback { get; set; }
        public ServerCallback OnChangeNicknameCallback { get; set; }
        public ServerCallback OnChangeEmailCallback { get; set; }
        public ServerCallback OnVerifyEmailCallback { get; set; }
        public ServerCallback OnChangePasswordCallback { get; set; }
        public ServerCallback OnChangePortraitCallback { get; set; }
        public ServerCallback OnChangeSkinCallback { get; set; }
        public ServerCallback OnChangeAvatarCallback { get; set; }
        public ServerCallback OnGetLatestPrice_HeroCallback { get; set; }
        public ServerCallback OnGetLatestPrice_PortraitCallback { get; set; }
        public ServerCallback OnGetLatestPrice_ItemCallback { get; set; }
        public ServerCallback OnBuyPortraitCallback { get; set; }
        public ServerCallback OnBuyHeroCallback { get; set; }
        public ServerCallback OnBuySkinCallback { get; set; }
        public ServerCallback OnBuyIAPCallback { get; set; }
        public ServerCallback OnAddToWishlistCallback { get; set; }
        public ServerCallback OnRemoveFromWishlistCallback { get; set; }
        public ServerCallback OnOverwriteDeckCallback { get; set; }
        public ServerCallback OnRemoveDeckCallback { get; set; }
        public ServerCallback OnIncomingUnlockHeroesCallback { get; set; }
        public ServerCallback OnUnlockHeroCallback { get; set; }
        public ServerCallback OnSearchUserCallback { get; set; }
        public ServerCallback OnGetPlayerProfileCallback { get; set; }
        public ServerCallback OnGetPlayerInfoCallback { get; set; }
        public ServerCallback OnGetHistoryRecordCallback { get; set; }
        public ServerCallback OnGetGameInfoCallback { get; set; }
        public ServerCallback OnGetPvpRoomsCallback { get; set; }
        public ServerCallback OnGetChatRoomsCallback { get; set; }
        public ServerCallback OnGiftItemCallback { get; set; }
        public ServerCallback OnReceiveGiftCallback { get; set; }
        public ServerCallback OnReceiveGiftByIdCallback { get; set; }
        public ServerCallback OnAddFriendCallback { get; set; }
        public ServerCallback OnGetFbFriendsCallback { get; set; }
        public ServerCallback OnRemoveFriendCallback { get; set; }
        public ServerCallback OnFriendReqAcceptCallback { get; set; }
        public ServerCallback OnFriendReqRejectCallback { get; set; }
		public ServerCallback OnIncomingFriendReqAcceptCallback { get; set; }
		public ServerCallback OnIncomingFriendReqRejectCallback { get; set; }
        public ServerCallback OnSendChatMessageCallback { get; set; }
        public ServerCallback OnSendRoomMessageCallback { get; set; }
        public ServerCallback OnIncomingChatMessageCallback { get; set; }
        public ServerCallback OnIncomingRoomMessageCallback { get; set; }
        public ServerCallback OnJoinRoomCallback { get; set; }
        public ServerCallback OnExitRoomCallback { get; set; }
		public ServerCallback OnIncomingFriendRequestCallback { get; set; }
		public ServerCallback OnIncomingFriendRemoveCallback { get; set; }
		public ServerCallback OnIncomingFriendWishCallback { get; set; }
		public ServerCallback OnIncomingFriendGiftCallback { get; set; }
		public ServerCallback OnIncomingFriendOnlineCallback { get; set; }
		public ServerCallback OnIncomingFriendOfflineCallback { get; set; }
		public ServerCallback OnFriendPvpInviteCallback { get; set; }
		public ServerCallback OnFriendPvpCancelCallback { get; set; }
		public ServerCallback OnFriendPvpAcceptCallback { get; set; }
		public ServerCallback OnFriendPvpRejectCallback { get; set; }
        public ServerCallback OnIncomingFriendPvpInviteCallback { get; set; }
		public ServerCallback OnIncomingFriendPvpCancelCallback { get; set; }
		public ServerCallback OnIncomingFriendPvpAcceptCallback { get; set; }
		public ServerCallback OnIncomingFriendPvpRejectCallback { get; set; }
        public ServerCallback OnIncomingFriendPvpResetSeriesCallback { get; set; }
        public ServerCallback OnIncomingPvpRejectCallback { get; set; }
        public ServerCallback OnPvpRejectCallback { get; set; }
        public ServerCallback OnPvpAcceptCallback { get; set; }

        public ServerCallback OnBindSocialAccountCallback { get; set; }
        public ServerCallback OnUnBindSocialAccountCallback { get; set; }
        public ServerCallback OnFbFriendsInNorneliaCallback { get; set; }
        public ServerCallback OnIncomingBattleRewardCallback { get; set; }
        public ServerCallback OnAddBattleRewardCallback { get; set; }
        public ServerCallback OnSpinBattleRewardCallback { get; set; }
        public ServerCallback OnFindMatchMakingCallback { get; set; }
        public ServerCallback OnLeaveMatchMakingCallback { get; set; }
        public ServerCallback OnConnectToMatchCallback { get; set; }
        public ServerCallback OnDeclineMatchCallback { get; set; }
        public ServerCallback OnAcceptMatchCallback { get; set; }
        public ServerCallback OnGetLeaderboardCallback { get; set; }
        public ServerCallback OnGetLeaderboardWorldCallback { get; set; }
        public ServerCallback OnGetLeaderboardMonthCallback { get; set; }
        public ServerCallback OnGetFriendLeaderboardCallback { get; set; }

        public ServerCallback OnCompletePVELevelCallback { get; set; }
        public ServerCallback OnLogPVECallback { get; set; }
        public ServerCallback OnCompleteTutorialLevelCallback { get; set; }
        public ServerCallback OnCustomMessageCallback { get; set; }
        public ServerCallback OnSpawnCallback { get; set; }
        public ServerCallback OnUpdateTeamInfoCallback { get; set; }
        public ServerCallback OnProjectileCreatedCallback { get; set; }
        public ServerCallback OnProjectileFlyingCallback { get; set; }
        public ServerCallback OnProjectileHitCallback { get; set; }
        public ServerCallback OnHeroDeadCallback { get; set; }
        public ServerCallback OnBattleStartCallback { get; set; }

        public ServerCallback OnGetDonationRewardListCallback { get; set; }
        public ServerCallback OnSendDonationCallback { get; set; }
        public ServerCallback OnGetDonationSummaryCallback { get; set; }

        public ServerCallback OnGTokenBindCallback { get; set; }
        public ServerCallback OnGetLiveMatches { get; set; }

        public ServerCallback OnGetBossListCallback { get; set; }
        public ServerCallback OnStartBossFightCallback { get; set; }
        public ServerCallback OnEndBossFightCallback { get; set; }
        public ServerCallback OnGetBossLeaderboardCallback { get; set; }

        public ServerCallback OnCreateTeamCallback { get; set; }
        public ServerCallback OnTeamJoinCallback { get; set; }
        public ServerCallback OnTeamApproveCallback { get; set; }
        public ServerCallback OnTeamInviteCallback { get; set; }
        public ServerCallback OnTeamRejectCallback { get; set; }
        public ServerCallback OnTeamKickCallback { get; set; }
        public ServerCallback OnGetTeamLeaderBoardCallback { get; set; }
        public ServerCallback OnGetRecommendedTeamListCallback { get; set; }
        public ServerCallback OnGetTeamInfoCallback { get; set; }
        public ServerCallback OnGetTeamMemberInfoCallback { get; set; }
        public ServerCallback OnGetMyTeamMemberInfoCallback { get; set; }
        public ServerCallback OnTeamDisbandCallback { get; set; }
        public ServerCallback OnTeamLeaveCallback  { get; set; }
        public ServerCallback OnTeamPromoteLeaderCallback  { get; set; }
        public ServerCallback OnTeamSearchCallback { get; set; }
        public ServerCallback OnTeamChangeLogoCallback { get; set; }
        public ServerCallback OnTeamChangeJoinMethodCallback { get; set; }
        public ServerCallback OnGetTeamRankCallback { get; set; }
        public ServerCallback OnGetTeamPendingListCallback { get; set; }

        public ServerCallback OnIncomingTeamJoinAcceptCallback { get; set; }
        public ServerCallback OnIncomingTeamJoinRejectCallback { get; set; }
        public ServerCallback OnIncomingTeamKickCallback { get; set; }
        public ServerCallback OnIncomingTeamDisbandCallback { get; set; }
        public ServerCallback OnIncomingTeamPromoteCallback { get; set; }
        public ServerCallback OnIncomingTeamInviteCallback { get; set; }

        public ServerCallback OnGetClanInfoCallback { get; set; }
        public ServerCallback OnGetClanMemberInfoCallback { get; set; }
        public ServerCallback OnChangeClanLogoCallback { get; set; }
        public ServerCallback OnChangeClanNameCallback { get; set; }
        public ServerCallback OnChangeClanSloganCallback { get; set; }
        public ServerCallback OnChangeJoinMethodCallback { get; set; }
        public ServerCallback OnClanCreateCallback { get; set; }
        public ServerCallback OnClanDisbandCallback { get; set; }
        public ServerCallback OnClanLeaveCallback { get; set; }
        public ServerCallback OnGetClanLeaderBoardCallback { get; set; }
        public ServerCallback OnJoinClanCallback { get; set; }
        public ServerCallback OnGetClanPendingListCallback { get; set; }
        public ServerCallback OnAcceptJoinRequest { get; set; }
        public ServerCallback OnRejectJoinRequest { get; set; }
        public ServerCallback OnClanPromote { get; set; }
        public ServerCallback OnClanPromoteLeader { get; set; } 
        public ServerCallback OnClanKick { get; set; }
        public ServerCallback OnClanExchange { get; set; }
        public ServerCallback OnClanDemote { get; set; }
        public ServerCallback OnClanSearch { get; set; }

        public ServerCallback OnGetRecommendedClanListCallback { get; set; }

        public ServerCallback OnGetMyClanMemberInfoCallback { get; set; }
        
        public ServerCallback OnClanInviteCallback { get; set; }
        public ServerCallback OnGetClanRankCallback { get; set; }

        public ServerCallback OnIncomingClanJoinAcceptCallback { get; set; }
        public ServerCallback OnIncomingClanJoinRejectCallback { get; set; }
        public ServerCallback OnIncomingClanKickCallback { get; set; }
        public ServerCallback OnIncomingClanDisbandCallback { get; set; }
        public ServerCallback OnIncomingClanPromoteCallback { get; set; }
        public ServerCallback OnIncomingClanInviteCallback { get; set; }
        public ServerCallback OnIncomingClanPromoteLeaderCallback { get; set; }
        public ServerCallback OnIncomingClanDemoteCallback { get; set; }

        public ServerCallback OnGetGlobalChatStatusCallback { get; set; }

        public long UId { get; set; }
        /// <summary>
        /// Reads and writes go straight through to UserInfo, so replacing UserInfo through its
        /// setter also changes what AccountType reports.
        /// </summary>
        public AccountType AccountType
        {
            get { return UserInfo.AccountType; }
            set { UserInfo.AccountType = value; }
        }
        public string Token { get; set; }
        public long MatchId { get; set; }

        public ProfileInfo ProfileInfo { get; set; }
        /// <summary>
        /// The constructor creates only DelayedFriendAdd among these collections, so the rest are
        /// null until something in the class assigns them.
        /// </summary>
        public Dictionary<long, ProfileInfo> FriendList { get; private set; }
        public Dictionary<long, ProfileInfo> PendingAdd { get; private set; }
        public Dictionary<string, ChatInfo> ChatLog { get; private set; }
        public Dictionary<string, ChatInfo> RoomLog { get; private set; }
        public List<long> DelayedFriendAdd { get; private set; } 
		public List<string> FriendRequest { get; private set; }
        public Dictionary<long, FriendPvpRequest> FriendPvpRequest { get; private set; }
        public List<string> TeamEventMessages { get; private set; }

        /// <summary>
        /// Created in the constructor and private, so only members of this class can reach the
        /// list.
        /// </summary>
        private List<BaseOperation> OperationsCache { get; set; }
        /// <summary>
        /// ReconnectToChatServer checks this to skip a login when the chat client already reports
        /// itself online.
        /// </summary>
        public bool ChatServerOnline { get { return ChatClient.ServerOnline; } }
        
        /// <summary>
        /// Keyed by a long id. Each entry holds the full ServerCallbackInfo (callback, result and
        /// params), so the entry can later be handed to QueueCallback unchanged.
        /// </summary>
        private Dictionary<long, ServerCallbackInfo> PendingPresenceEventDic { get; set; }
        private long _tempFriendPvpOpponentId;

        public PlayerInfo PlayerInfo { get; set; }
        public HistoryRecord HistoryRecord { get; set; }
        public GameInfo GameInfo { get; set; }
        public UserInfo UserInfo { get; set; }
        public TeamMemberInfo TeamMemberInfo { get; set; }
        public TeamInfo MyTeamInfoCached { get; set; }
        public ClanMemberInfo ClanMemberInfo { get; set; }
        public ClanInfo MyClanInfoCached { get; set; }

        public Dictionary<int, HeroInfo.HeroUnlockConditions> HeavenHeroesUnlockedInfo { get; set; }
        public Dictionary<int, HeroInfo.HeroUnlockConditions> HellHeroesUnlockedInfo { get; set; }

        public long RecentIAPOrderId { get; set; }

        /// <summary>
        /// This is an exact string comparison against "&lt;LobbyServerIp&gt;:&lt;ServerPort&gt;".
        /// The result is true only when the current address was built in exactly that host-and-port
        /// form, and any other spelling of the same host compares false.
        /// </summary>
        public bool IsInLobby { get { return PhotonClient.CurrentServerAddress == LobbyServerIp + ":" + PhotonClient.ServerPort; } }

        /// <summary>
        /// Filled in Start from PhotonClient.ServerAddress, so before Start it is null and
        /// IsInLobby compares against ":" plus the port.
        /// </summary>
        public string LobbyServerIp { get; set; }

        readonly int MAX_CHATMSG = 5;
        /// <summary>
        /// This and the other public non-readonly int fields are serialized by Unity, so the value
        /// stored on the scene object can differ from the initializer written here.
        /// </summary>
        public int EventID_CloseDCDialog = 59;

        /// <summary>
        /// Created in Start under QueueSemaphore. Any thread may add to it through QueueCallback,
        /// but only MessageThreadMain removes items.
        /// </summary>
        private Queue<ServerCallbackInfo> QueueCallbackInfo { get; set; }
        /// <summary>
        /// Controls whether the pump coroutine keeps looping. It is set and cleared only by
        /// StartMessagePumpThread and StopMessagePumpThread.
        /// </summary>
        private bool PumpMessages;

        public int EventID_ReloginNewLobby = 104;
        public int FlagID_Server = 13;
        public int LeftGameServerEventID = 111;
        public int SwitchServerMaxRetries = 3;

        /// <summary>
        /// A plain monitor object used with lock, not a counting semaphore. Every Enqueue and
        /// Dequeue on QueueCallbackInfo happens inside it.
        /// </summary>
        private object QueueSemaphore = new object();

        /// <summary>
        /// Builds the data holders the update handlers read, so ProfileInfo, UserInfo and the rest
        /// are non-null before Start. DataManager receives this instance, which lets it reach the
        /// manager. No Unity API and no client wiring happens here; all of that is in Start.
        /// </summary>
        public ServerManager()
        {
            DataManager = new PhotonDataManager(this);
            PlayerInfo = new PlayerInfo();
            HistoryRecord = new HistoryRecord();
            GameInfo = new GameInfo();
            ProfileInfo = new ProfileInfo();
            UserInfo = new UserInfo();

            PendingPresenceEventDic = new Dictionary<long, ServerCallbackInfo>();
            DelayedFriendAdd = new List<long>();

            OperationsCache = new List<BaseOperation>();
        }

        /// <summary>
        /// The order here matters. The queue comes first, so anything raised later during Start has
        /// somewhere to go. State is reset before clients are wired. DataManager is initialised
        /// only after its update events are subscribed. The pump starts next, and Instance is
        /// published last.
        /// </summary>
        public void Start()
        {
            lock (QueueSemaphore)
            {
                QueueCallbackInfo = new Queue<ServerCallbackInfo>();
            }

            // Keeps this object alive across scene loads, so the connections and cached session
            // data outlive any one scene.
            DontDestroyOnLoad(this);

            // Clears any earlier session state before the clients are hooked up.
            LogoutAccount();

            WebClient.OnMessage = Logger.Debug;
            LeaderboardClient.OnMessage = Logger.Debug;
            // The configured server id is clamped into the array's index range. For example, with
            // three addresses an id of 7 picks index 2 and an id of -1 picks index 0. The array
            // needs at least one entry.
            LobbyServerIp = PhotonClient.ServerAddress[ Mathf.Clamp( ConfigManager.GAME_SERVER_ID, 0, PhotonClient.ServerAddress.Length-1 )];
            GoPlaySDK.GoPlaySdk.Instance.UseLiveServer = true;
			GoPlaySDK.GoPlaySdk.Instance.TYPE_DEVICE = 0;

            // Paired with GameClientMgr.FreeMgr in OnDestroy.
            GameClientMgr.InitMgr(this);
            
            // Unity calls Start once per component instance, so each of these handlers is added
            // exactly once.
            PhotonClient.OnDisconnectCallback += OnDisconnect;
            PhotonClient.OnConnectCallback += OnConnectionCallback;
            PhotonClient.OnEventCallback += GlobalPhotonEventHandler;
            ChatClient.OnErrorCallBack += OnChatErrorCallback;
            ChatClient.OnIncomingChatMessageCallback += OnIncomingChatMessage;
            ChatClient.OnIncomingRoomMessageCallback += OnIncomingRoomMessage;
            ChatClient.OnGetChatRoomsCallback += GetChatRoomsResult;
            ChatClient.OnIncomingFriendRequestCallback += OnIncomingFriendRequest;
            ChatClient.OnIncomingFriendRemoveCallback += OnIncomingFriendRemove;
            ChatClient.OnIncomingFriendReqAcceptCallback += OnIncomingFriendReqAccept;
            ChatClient.OnIncomingFriendReqRejectCallback += OnIncomingFriendReqReject;
            ChatClient.OnIncomingFriendFBAddCallback += OnIncomingFriendFBAdd;
            ChatClient.OnIncomingFriendOnlineCallback += OnIncomingFriendOnline;
            ChatClient.OnIncomingFriendOfflineCallback += OnIncomingFriendOffline;
            ChatClient.OnIncomingFriendPvpInviteCallback += OnIncomingFriendPvpInvite;
            ChatClient.OnIncomingFriendPvpCancelCallback += OnIncomingFriendPvpCancel;
            ChatClient.OnIncomingFriendPvpAcceptCallback += OnIncomingFriendPvpAccept;
            ChatClient.OnIncomingFriendPvpRejectCallback += OnIncomingFriendPvpReject;
            ChatClient.OnIncomingFriendPvpResetSeriesCallback += OnIncomingFriendPVPResetSeries;
            ChatClient.OnIncomingTeamMessageCallback += OnIncomingTeamMessage;
            ChatClient.OnIncomingPvpRejectCallback += OnIncomingPvpRejectCallback;

			// These subscriptions must exist before DataManager.init below, so any update raised
			// during init reaches the handlers.
			DataManager.OnUserInfoUpdateCallback += OnUserInfoUpdated;
			DataManager.OnGameInfoUpdateCallback += OnGameInfoUpdated;
			DataManager.OnHistoryRecordUpdateCallback += OnHistoryRecordUpdated;
			DataManager.OnPlayerInfoUpdateCallback += OnPlayerInfoUpdated;
			DataManager.OnProfileInfoUpdateCallback += OnPlayerProfileUpdated;
            DataManager.OnTeamMemberInfoUpdateCallback += OnTeamMemberInfoUpdated;
            DataManager.OnClanMemberInfoUpdateCallback += OnClanMemberInfoUpdated;

            // Runs only after every DataManager update event above is subscribed.
            DataManager.init();

            // The queue must already exist at this point, because the coroutine reads
            // QueueCallbackInfo.Count immediately.
            StartMessagePumpThread();
            Instance = this;

			// Runs after Instance is assigned, so anything it does can already reach
			// ServerManager.Instance.
			IAPOperation.Init();
        }

        /// <summary>
        /// The payload is treated as a PhotonEvent only when the result is SUCCESS; any other
        /// result is just logged. The matched callbacks are invoked directly on the calling thread
        /// rather than through QueueCallback. Event codes without a case are ignored.
        /// </summary>
        private void GlobalPhotonEventHandler(ServerResult result, object payload)
        {
            if (result == ServerResult.SUCCESS)
            {
                // This is a direct cast, so a successful result must always carry a PhotonEvent
                // payload.
                var photonEvent = ((PhotonEvent)payload);
                switch (photonEvent.EventCode)
                {
                    case ClientEventCode.PVPStartEvent:
                        if (OnAcceptMatchCallback != null)
                        {
                            OnAcceptMatchCallback(result, payload);
                        }
                        break;
                    case ClientEventCode.PVPRejectEvent:
                        if (OnDeclineMatchCallback != null)
                        {
                            OnDeclineMatchCallback(result, payload);
                        }
                        break;
                    case ClientEventCode.ForceDisconnectEvent:
                        // The kick notice is built as a dataset whose "message" key holds the
                        // localized text looked up by APIManager's message id.
                        DATASET dataset = new DATASET();
                        string msg = LanguageManager.GetString(APIManager.Instance.MSGID_AccountUsedElsewhere);
                        dataset.Add("message", msg);
                        APIManager.NotifyAndKick(dataset, true);

                        break;
                    case ClientEventCode.LogoutEvent:
                        // The event id comes from the serialized EventID_ReloginNewLobby field, so
                        // the scene value decides which UI event is raised.
                        UIRaiseEvent.RaiseEventByID(EventID_ReloginNewLobby);
                        break;
                    default:
                        break;
                } 
            }
            else
            {
                Debug.LogError(result);
            }
        }

        /// <summary>
        /// A null callback is dropped without creating a queue entry. The delegate value is
        /// captured at call time, so reassigning the public property afterwards does not change an
        /// entry that is already queued.
        /// </summary>
        private void DoQueueCallback(ServerCallback callback, ServerResult result, object obj)
        {
            if (callback != null)
            {
                var callbackInfo = new ServerCallbackInfo
                {
                    Callback = callback,
                    Result = result,
                    Params = obj
                };
                QueueCallback(callbackInfo);
            }
        }

        /// <summary>
        /// This is the public entry point for adding work to the main-loop queue from any thread.
        /// The lock serialises it against the Dequeue in MessageThreadMain.
        /// </summary>
        public void QueueCallback(ServerCallbackInfo callbackInfo)
        {
            lock (QueueSemaphore)
            {
                QueueCallbackInfo.Enqueue(callbackInfo);
            }
        }

        /// <summary>
        /// The coroutine is not stopped here. It notices the cleared flag only after finishing its
        /// current drain and its end-of-frame wait, and then it exits.
        /// </summary>
        protected void StopMessagePumpThread()
        {
            if (PumpMessages)
            {
                PumpMessages = false;
            }
        }

        /// <summary>
        /// The flag check keeps a second pump coroutine from starting while one is still marked as
        /// running. The loop runs as a Unity coroutine on the main loop, not on a separate thread.
        /// </summary>
        protected void StartMessagePumpThread()
        {
            if (!PumpMessages)
            {
                PumpMessages = true;
                StartCoroutine(MessageThreadMain());
            }
        }

        /// <summary>
        /// Drains the callback queue on Unity's main loop, so server results raised on other
        /// threads reach the screens in arrival order. Count is read outside the lock; only this
        /// loop dequeues, so a nonzero count cannot drop to zero before the Dequeue below. A
        /// callback that throws is logged, and the loop goes on with the callbacks queued after
        /// it.
        /// </summary>
        IEnumerator MessageThreadMain()
        {
            do
            {
                // This is re-checked after every callback, so a callback that queues another
                // callback gets it run in the same drain rather than the next frame.
                while (QueueCallbackInfo.Count > 0)
                {
                    ServerCallbackInfo callbackInfo;
                    lock (QueueSemaphore)
                    {
                        callbackInfo = QueueCallbackInfo.Dequeue();
                    }
                    try
                    {
                        // The callback receives the Result and Params that were captured when the
                        // entry was queued.
                        callbackInfo.Callback(callbackInfo.Result, callbackInfo.Params);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                // Waits until the end of the current frame, after rendering. At most one drain
                // happens per frame, and nothing is left queued at the wait.
                yield return new WaitForEndOfFrame();
            } while (PumpMessages == true);

            // Reached only after PumpMessages is cleared. It yields one more frame before the
            // coroutine ends.
            yield return null;
        }

        /// <summary>
        /// Releases the GameClientMgr set up by InitMgr in Start.
        /// </summary>
        void OnDestroy()
        {
            GameClientMgr.FreeMgr();
        }

        /// <summary>
        /// The disconnect result and payload are passed through unchanged.
        /// </summary>
        private void OnDisconnect(ServerResult result, object obj)
        {
            if (OnDisconnectCallback != null)
            {
                OnDisconnectCallback(result, obj);
            }
        }

        /// <summary>
        /// Unlike OnDisconnect, this handler and the other update handlers below pass null instead
        /// of obj, so listeners must read the fresh data from this manager's properties.
        /// </summary>
        private void OnPlayerProfileUpdated(ServerResult result, object obj)
        {
			if (OnPlayerProfileUpdatedCallback != null) 
			{
                OnPlayerProfileUpdatedCallback(result, null);
			}

            // The check runs after listeners have seen the update. An empty or null profile
            // language triggers a request, which itself does nothing unless Photon is connected
            // and the language repo has an iso code.
            if (string.IsNullOrEmpty(ProfileInfo.Language))
            {
                SendChangeLanguageRequest();
            }
        }

		private void OnPlayerInfoUpdated(ServerResult result, object obj)
		{
			if (OnPlayerInfoUpdatedCallback != null) 
			{
                OnPlayerInfoUpdatedCallback(result, null);
			}
		}

		/// <summary>
		/// The unlock-progress refresh runs after listeners are notified. GameInfo updates trigger
		/// it too, so a change to either record recomputes progress.
		/// </summary>
		private void OnHistoryRecordUpdated(ServerResult result, object obj)
		{
			if (OnHistoryRecordUpdatedCallback != null) 
			{
                OnHistoryRecordUpdatedCallback(result, null);
			}

            UpdateUnlockProgress();
		}

		/// <summary>
		/// Shares the post-notification UpdateUnlockProgress call with history updates.
		/// </summary>
		private void OnGameInfoUpdated(ServerResult result, object obj)
		{
			if (OnGameInfoUpdatedCallback != null) 
			{
                OnGameInfoUpdatedCallback(result, null);
			}

            UpdateUnlockProgress();
		}

		private void OnUserInfoUpdated(ServerResult result, object obj)
		{
			if (OnUserInfoUpdatedCallback != null) 
			{
                OnUserInfoUpdatedCallback(result, null);
			}
		}

        private void OnTeamMemberInfoUpdated(ServerResult result, object obj)
        {
            if (OnTeamMemberInfoUpdateCallback != null)
            {
                OnTeamMemberInfoUpdateCallback(result, null);
            }
        }

        private void OnClanMemberInfoUpdated(ServerResult result, object obj)
        {
            if (OnClanMemberInfoUpdatedCallback != null)
            {
                OnClanMemberInfoUpdatedCallback(result, null);
            }
        }

        /// <summary>
        /// Sends a request to the server. Needs to be logged in first to avoid an error.
        /// Not involved in actually changing the language of app.
        /// Server callback simply saves the language to the Profile (server-side) so that
        /// the server can send a push notification in the correct language.
        /// </summary>
        public void SendChangeLanguageRequest()
        {
            // The method silently does nothing when not connected, when the repo has no rows for
            // the current GAME_LANGUAGE, or when the first row has no "isocode" key. Only that
            // first row is used.
            if (PhotonClient.IsConnected)
            {
                List<DATASET> dataset = RepoManager.GetRepoData(RepoManager.Instance.LanguageRepoID, ConfigManager.GAME_LANGUAGE);
                if (dataset != null && dataset.Count > 0 && dataset[0].ContainsKey("isocode"))
                {
                    var changeLanguageOp = new ChangeLanguageOperation(this);
                    changeLanguageOp.Language = (string)dataset[0]["isocode"];
                    // The handler is attached before Request, so it is already in place whenever
                    // the result arrives.
                    changeLanguageOp.Callback += ChangeLanguageResult;
                    changeLanguageOp.Request();
                }
            }
        }

        /// <summary>
        /// Removes this ChangeLanguageResult as a callback for this operation.
        /// Other scripts can still add their own callbacks and have them executed
        /// when the server sends the result back.
        /// </summary>
        private void ChangeLanguageResult(ServerResult result, object obj)
        {
            // This relies on the operation passing itself as obj, which lets the handler detach
            // from the exact instance it was attached to.
            var photonOp = obj as BaseOperation;
            photonOp.Callback -= ChangeLanguageResult;
        }

        /// <summary>
        /// Tries to reconnect to the chat server; if the attempt succeed, OnLoginChatServerCallback will be called
        /// </summary>
        public void ReconnectToChatServer()
        {
            // When chat is already online, the method returns without calling
            // OnLoginChatServerCallback, so a caller waiting on that callback gets no notification
            // in this case.
            if (ChatServerOnline)
            {
                return;
            }
            var loginChatOp = new LoginChatOperation(this);
            loginChatOp.Callback += ReconnectToChatServerResult;
            loginChatOp.Request();
        }

        /// <summary>
        /// The handler detaches itself from the finished operation, then forwards the result and
        /// the operation to OnLoginChatServerCallback, whether the login succeeded or failed.
        /// </summary>
        public void ReconnectToChatServerResult(ServerResult result, object obj)
        {
            var op = obj as BaseOperation;
            op.Callback -= ReconnectToChatServerResult;

            if (OnLoginChatServerCallback != null)
            {
                OnLoginChatServerCallback(result, obj);
            }
            return;
        }

        /// <summary>
        /// Logs out first, so data from any earlier session is cleared before the new credentials
        /// are sent. The outcome is handled by LoginActualAccountResult once the operation's result
        /// comes back.
        /// </summary>
        public void LoginActualAccount(string username, string password)
        {
            LogoutAccount();
            var loginOp = new LoginActualOperation(this);
            loginOp.Username = username;
            loginOp.Password = password;
            loginOp.Callback += LoginActualAccountResult;
            loginOp.Request();
        }
    }
}
