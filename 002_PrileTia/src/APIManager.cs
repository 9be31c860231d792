/*
 * Acts as the game's static front door between UI code and the network client. When the app
 * finishes loading, it builds static lookup tables from repository data: one maps a server result
 * code to a localized message for each API context, and one maps announcement contexts to their
 * message templates. Login, registration, logout, chat-room and custom-message calls all check
 * their DATASET inputs and show a loading indicator before handing off to GameClientMgr. Each of
 * these calls reports back through a DATASET holding "comparebool" and, for the local checks, a
 * "message". Init must run before server pushes can reach the _on* handlers, and the translation
 * methods depend on _onAppLoaded having filled the static tables.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net;
using Newtonsoft.Json;
using GoPlaySDK;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;




public partial class APIManager : UnityEngine.MonoBehaviour
{
	#region variable
	/// <summary>
	/// Unity serializes public fields on a MonoBehaviour, so values set in the Inspector replace
	/// these initializers; every ID below is read through Instance, so only the registered
	/// instance's values count.
	/// </summary>
	public string 			MainSceneName 							= "Main";
	public string			GlobalChatRoomName						= "publicchatroom";

	public int 				FlagID_Server 							= 13;
	public int 				FlagID_FPVPSeriesEnded 					= 30;

	/// <summary>
	/// Event IDs for notifications raised when server pushes arrive; the numbers are arbitrary keys
	/// shared with the listeners.
	/// </summary>
	public int 				EventID_FriendListMoveOut 				= 5;
	public int 				EventID_FriendPvpCancelled 				= 85;
	public int 				EventID_Disconnect 						= 36;
	public int 				EventID_ChatError						= 163;
	public int 				EventID_Login 							= 9;
	public int 				EventID_RefreshFriendList 				= 21;
	public int 				EventID_RefreshChatMsg 					= 15;
	public int 				EventID_RefreshFriendStatus 			= 16;
	public int 				EventID_UpdatedPlayerProfile 			= 17;
	public int 				EventID_UpdatedPlayerInfo 				= 18;
	public int 				EventID_UpdatedPlayerHistory 			= 19;
	public int 				EventID_UpdatedPlayerGameInfo 			= 20;
	public int 				EventID_UpdatedPlayerUserInfo 			= 25;
	public int				EventID_UpdatedTeamMemberInfo			= 127;
	public int				EventID_UpdatedClanMemberInfo			= 146;
	public int 				EventID_IAPPurchaseProgress 			= 37;
	public int 				EventID_WorldLeaderboardLoaded 			= 43;
	public int				EventID_GPGSCheckIsLogin				= 164;
	public int				EventID_FBCheckIsLogin					= 78;
	public int				EventID_RefreshRoomMsg					= 79;
	public int				EventID_AutoAcceptFPVPSeries			= 112;
	public int				EventID_ReceivedFPVPSeriesEnd			= 115;
	public int				EventID_TeamJoinAccepted				= 135;
	public int				EventID_TeamJoinRejected				= 136;
	public int				EventID_TeamKicked						= 137;
	public int				EventID_TeamDisbanded					= 138;
	public int				EventID_TeamPromoted					= 139;
	public int				EventID_TeamInvited						= 140;
	public int 				EventID_ClanJoinAccepted				= 147;
	public int 				EventID_ClanJoinRejected				= 148;
	public int 				EventID_ClanKicked						= 149;
	public int 				EventID_CLanDisbanded					= 150;
	public int 				EventID_ClanPromoted					= 151;
	public int 				EventID_ClanInvited						= 152;
	public int 				EventID_ClanPromotedLeader				= 153;
	public int 				EventID_ClanDemoted						= 154;
	
	/// <summary>
	/// Popup and page IDs used to pick which UI panel to open.
	/// </summary>
	public int 				ReconnectPopupID 						= 38;
	public int 				NotificationPopupID 					= 1;
	public int 				FriendResponsePopupID 					= 5;
	public int 				FriendRequestPopupID 					= 23;
	public int 				FriendPvpRequestPopupID 				= 30;
	public int 				BossResponsePopupID 					= 70;
	public int 				UnlockPopupID 							= 17;
	public int 				IAPPopupID 								= 32;
	public int 				GiftPopupID 							= 37;
	public int				TeamEventPopupID						= 1;

	public int 				MainPageID 								= 1;
	public int 				GameMainPageID 							= 2;

	/// <summary>
	/// Context keys for ServerResultByContext; TranslateResultCodeToString falls back to
	/// API_General when a context has no entry for a code.
	/// </summary>
	public int 				API_General								= 1;
	public int 				API_Change_Nickname 					= 2;
	public int 				API_Change_Portrait 					= 3;
	public int 				API_Reset_Password 						= 4;
	public int 				API_Receive_Gift 						= 5;
	public int 				API_Save_Deck 							= 6;
	public int 				API_Remove_Deck 						= 7;
	public int 				API_Send_Chat							= 8;
	public int 				API_Change_Email						= 9;
	public int 				API_Change_Password						= 10;
	public int 				API_Login 								= 11;
	public int 				API_Register 							= 12;
	public int 				API_AutoLogin 							= 13;
	public int 				API_Guest_AutoLogin 					= 14;
	public int 				API_Guest_Register 						= 15;
	public int 				API_Search_User 						= 16;
	public int 				API_Accept_Friend 						= 17;
	public int 				API_Add_Friend 							= 18;
	public int 				API_Delete_Friend 						= 19;
	public int 				API_Unlock_Hero							= 20;
	public int 				API_Update_Account						= 21;
	public int 				API_Chat_Message						= 22;
	public int 				API_Friend_Status						= 23;
	public int 				API_Get_Leaderboard						= 24;
	public int 				API_Add_BattleReward					= 25;
	public int 				API_SpinReward							= 26;
	public int 				API_Hero_Pricing						= 28;
	public int 				API_Portrait_Pricing					= 29;
	public int 				API_Skin_Pricing						= 30;
	public int 				API_Item_Unlock							= 31;
	public int 				API_Buy_Item							= 32;
	public int 				API_Buy_IAP								= 33;	
	public int 				API_Donation							= 39;
	public int 				API_Verify_Email						= 40;
	public int 				API_Get_Boss_Leaderboard				= 41;
	public int 				API_TEAM_SYSTEM							= 42;
	
	/// <summary>
	/// String IDs passed to LanguageManager.GetString to fetch localized text.
	/// </summary>
	public int 				MSGID_PublicRoomname					= 96;
	public int 				MSGID_RoomOpening						= 120;
	public int 				MSGID_RoomClosing						= 121;
	public int				MSGID_Gold					    		= 110;
	public int				MSGID_Gem					    		= 111;
	public int				MSGID_HeavLevel				    		= 102;
	public int				MSGID_HellLevel				    		= 103;
	public int				MSGID_OfferingName				    	= 701;
	public int				MSGID_Me						    	= 599;
	public int				MSGID_CustSupportName					= 598;
	public int				MSGID_CustSupportId						= 597;
	public int				MSGID_CustSupportPortrait				= 596;
	public int				MSGID_FriendAccept						= 414;
	public int				MSGID_FriendReject						= 415;
	public int				MSGID_OldPasswordEmpty					= 355;
	public int				MSGID_NewPasswordEmpty					= 356;
	public int				MSGID_NewPasswordMismatch				= 357;						
	public int				MSGID_NewEmailEmpty						= 358;
	public int				MSGID_PasswordEmtpy						= 359;
	public int				MSGID_UsernameEmpty						= 360;
	public int				MSGID_PlayerNameEmtpy					= 361;
	public int				MSGID_ExceedDeckLimit					= 362;
	public int				MSGID_Success					    	= 363;
	public int				MSGID_Accept					    	= 364;
	public int				MSGID_FailToReconnect					= 365;
	public int				MSGID_Fail					    		= 366;					
	public int				MSGID_PasswordMismatch					= 367;
	public int				MSGID_OpponentReject					= 470;
	public int				MSGID_RejectedOpponent					= 471;
	public int				MSGID_AccountUsedElsewhere				= 476;
	public int				MSGID_TeamJoinAccepted					= 579;
	public int				MSGID_TeamJoinRejected					= 580;
	public int				MSGID_TeamKicked						= 581;
	public int				MSGID_TeamDisbanded						= 582;
	public int				MSGID_TeamPromoted						= 583;
	public int				MSGID_TeamInvited						= 590;
	public int 				MSGID_ClanJoinAccepted					= 842;
    public int 				MSGID_ClanJoinRejected					= 843;
    public int 				MSGID_ClanKicked						= 844;
    public int 				MSGID_ClanDisbanded						= 845;
    public int 				MSGID_ClanPromoted						= 846;
    public int 				MSGID_ClanInvited						= 847;
    public int 				MSGID_ClanPromotedLeader				= 853;
    public int 				MSGID_ClanDemoted						= 854;
	public int				MSGID_GlobalChatBanned					= 866;				
	public int				MSGID_AccountBanned						= 867;
	public int				MSGID_Day								= 739;
	
	
	private static List<int> 									_newUnlockedHeroList	= new List<int>();
	/// <summary>
	/// These two dictionaries are filled together and act as parallel lists: for a context key,
	/// position i of the ServerResult list and position i of the string-ID list describe the same
	/// repository row.
	/// </summary>
	private static Dictionary<int, List<ServerResult>> 			ServerResultByContext   = new Dictionary<int, List<ServerResult>>();
	private static Dictionary<int, List<int>> 					ServerResultStringIDByContext	= new Dictionary<int, List<int>>();
	/// <summary>
	/// Announcement context name, read from each dataset's "context" field, mapped to the whole
	/// dataset holding its "msgid", "order" and optional "duration" entries.
	/// </summary>
	private static Dictionary<string, DATASET> 					AnnouncementByContext	= new Dictionary<string, DATASET>();
	private static int 											_retryCount				= 0;
	#endregion
	
	
	
	#region properties
	/// <summary>
	/// Set once by the first Awake; static callers go through Instance to read the serialized ID
	/// fields.
	/// </summary>
	private static APIManager _instance;
	public static APIManager Instance { get { return _instance; } }
	#endregion
	
	
	
	#region Unity
	private void Awake()
	{
		// A later instance returns here, so it is neither registered nor kept across scene loads,
		// and the first instance stays the one that Instance returns.
		if (Instance != null)
		{
			return;
		}

		DontDestroyOnLoad(this);
		_instance = this;
	}
	
	private void OnEnable()
	{
		// Delegates compare equal when their target and method match, so the new delegate created
		// in OnDisable removes the one added here.
		AppLoader.AppLoadedEvent += new AppLoader.AppLoadedEventHandler(_onAppLoaded);
	}
	
	private void OnDisable()
	{
		AppLoader.AppLoadedEvent -= new AppLoader.AppLoadedEventHandler(_onAppLoaded);
	}
		
	#endregion
	
	

	#region public

	#region public - event handler
	/// <summary>
	/// Fills the static lookup tables once the app's repositories are loaded. Dictionary.Add throws
	/// on a repeated key, so context keys must be unique and this may run only once per process.
	/// For example, rows keyed 100, 101 and 102 with values SUCCESS, empty and some code X give
	/// codes [SUCCESS, X] and IDs [100, 102] for that context.
	/// </summary>
	private void _onAppLoaded()
	{
		List<DATASET> _serverResultHeader   = RepoManager.GetRepoData(RepoManager.Instance.ResultCodeRepoID);
		string _value;
		
		for (int i = 0; i < _serverResultHeader.Count; ++i)
		{
			// Both lists are created together so that they start aligned for every context, even
			// one with no rows.
			ServerResultByContext.Add(_serverResultHeader[i].Key, new List<ServerResult>());
			ServerResultStringIDByContext.Add(_serverResultHeader[i].Key, new List<int>());
			
			List<DATATABLE> serverResultCodeDatatable = _serverResultHeader[i].GetTableList("servercode");
			for (int j = 0; j < serverResultCodeDatatable.Count; ++j)
			{
				
				_value = serverResultCodeDatatable[j].GetValue("value");
				// Empty values are skipped in both lists at once, which keeps the indices aligned.
				if (string.IsNullOrEmpty(_value) == false)
				{
					// Enum.Parse throws ArgumentException if the text is not a ServerResult member
					// name, so each "value" cell must exactly match an enum member.
					ServerResultByContext[_serverResultHeader[i].Key].Add((ServerResult) Enum.Parse(typeof(ServerResult), _value));
					ServerResultStringIDByContext[_serverResultHeader[i].Key].Add(Convert.ToInt32(serverResultCodeDatatable[j].Key));
				}
			}
		}
		
		List<DATASET> announcementCodeHeader   = RepoManager.GetRepoData(RepoManager.Instance.AnnouncementCodeRepoID);
		
		for (int i = 0; i < announcementCodeHeader.Count; ++i)
		{
			// The announcement's "context" field is its string key; a repeated context makes Add
			// throw.
			AnnouncementByContext.Add(announcementCodeHeader[i]["context"].ToString(), announcementCodeHeader[i]);
		}
	}

	
	#endregion
	

	/// <summary>
	/// Returns the localized text for a result code in a given API context. It finds the code's
	/// position in the context's ServerResult list and uses the string ID at the same position. If
	/// the context has no entry, it tries API_General once, because that second call has context ==
	/// API_General and ends the recursion. If there is still no match, it returns the enum name.
	/// For example, an unlisted code under API_Login (11) is retried under context 1 and otherwise
	/// comes back as its name.
	/// </summary>
	public static string TranslateResultCodeToString(int context, ServerResult resultCode)
	{
		if (ServerResultByContext.ContainsKey(context) && ServerResultByContext[context].Contains(resultCode))
		{
			// IndexOf returns the first match, so if a code is listed twice in one context, the
			// first row's string wins.
			int index = ServerResultByContext[context].IndexOf(resultCode);
			int contextRepoID = ServerResultStringIDByContext[context][index];
			
			return LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.ResultStringRepoID, contextRepoID, "language"));
		}
		else if (context != Instance.API_General)
		{
			return TranslateResultCodeToString(Instance.API_General, resultCode);
		}
		
		return resultCode.ToString();
	}
	
	/// <summary>
	/// Fills announcementDataset with "context", "chatmsg" and "timerlength" for an incoming
	/// announcement. The dataset is only added to, never replaced, so it must not already hold
	/// these keys or Add throws.
	/// </summary>
	public static void TranslateAnnouncementCodeToString(ref DATASET announcementDataset, string message)
	{
		string messageFinal = string.Empty;
											
		// Text that does not look like a JSON object is shown as-is under the GENERAL context with
		// the default 10-unit timer.
		if (message.StartsWith("{") == false)
		{
			announcementDataset.Add("context", "GENERAL");
			announcementDataset.Add("chatmsg", message);
			announcementDataset.Add("timerlength", 10);
			
			return;
		}
		
		string[] arrayParam			= null;
		int messageID				= 0;
		
		
		// A JSON message must carry an "id" field, or the indexer fails; that id names the
		// announcement context.
		DATASET sentMessageDataset  = JsonConvert.DeserializeObject<DATASET>(message);
		string context				= sentMessageDataset["id"].ToString();
		
		announcementDataset.Add("context", context);
		
		DATASET parameters		= null;
		if (sentMessageDataset.ContainsKey("params"))
		{
			// "params" is turned back into text and parsed again, so it arrives here as a nested
			// JSON object or as a JSON string.
			parameters             = JsonConvert.DeserializeObject<DATASET>(sentMessageDataset["params"].ToString());
		}
		
		List<DATATABLE> messageIDList = null;
		if (AnnouncementByContext.ContainsKey(context))
		{
			messageIDList = AnnouncementByContext[context].GetTableList("msgid");
		}
		
		if (messageIDList != null)
		{
			// The int overload of Random.Range excludes its upper bound, so i ranges over
			// 0..Count-1 and one of the context's message variants is picked at random on each
			// call.
			int i			= UnityEngine.Random.Range(0, messageIDList.Count);
			messageID		= Convert.ToInt32(messageIDList[i].GetValue("id"));
			messageFinal	= LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.AnnouncementStringRepoID, messageID, "language"));
		
			List<DATATABLE> orderList = AnnouncementByContext[context].GetTableList("order");
			if (orderList != null)
			{
				// The order list holds the localized, comma-separated parameter names in the order
				// the template's '#' markers expect them; each name in arrayParam is then replaced
				// in place by its display text.
				arrayParam	= LanguageManager.ExtractFromLanguage(orderList).ToString().Split(',');
			}
		
			if (arrayParam != null && parameters != null)
			{
				for (int j = 0; j < arrayParam.Length; ++j)
				{
					// Parameter names with no value in params are left as the literal name, except
					// closeTime, which is derived below.
					if (parameters.ContainsKey(arrayParam[j]))
					{
						if (arrayParam[j].CompareTo("roomId") == 0)
						{
							int roomID = Convert.ToInt32(parameters["roomId"]);
							arrayParam[j] = LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.PVPRoomRepoID, roomID, "name"));
						}
						else if (arrayParam[j].CompareTo("stageId") == 0)
						{
							int stageID = Convert.ToInt32(parameters["stageId"]);
							
							int factionID = 0;
							DATATABLE stageInfo = RepoManager.GetRepoDataTable(RepoManager.Instance.LevelRepoID, stageID, string.Empty);
							if (stageInfo != null && stageInfo.Count > 0)
							{
								factionID = Convert.ToInt32(stageInfo.GetValue("faction"));
							}
							
							// Shows the level name followed by its 1-based position in its
							// faction: a faction cell of 0 (or a missing level row) means Heaven,
							// anything else Hell, and GetStageIndexByID returning 4 shows as "Name
							// 5".
							arrayParam[j] = LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.LevelRepoID, stageID, "name")) + " " + (GameManager.GetStageIndexByID(stageID, (factionID == 0) ? GAMEFACTION.Heaven : GAMEFACTION.Hell) + 1);
						}
						else if (arrayParam[j].CompareTo("heroId") == 0)
						{
							int heroID = Convert.ToInt32(parameters["heroId"]);
							arrayParam[j] = LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.HeroRepoID, heroID, "name"));
						}
						else if (arrayParam[j].CompareTo("donationId") == 0)
						{
							arrayParam[j] = LanguageManager.GetString(Instance.MSGID_OfferingName, null);
						}
						else if (arrayParam[j].CompareTo("currencyType") == 0)
						{
							int currencyType = Convert.ToInt32(parameters["currencyType"].ToString());
							// A currencyType of 0 shows the gem name; any other value shows gold.
							arrayParam[j] = (currencyType == 0 ? LanguageManager.GetString(Instance.MSGID_Gem, null) : LanguageManager.GetString(Instance.MSGID_Gold, null));
						}
						else if (arrayParam[j].CompareTo("faction") == 0)
						{
							int faction = Convert.ToInt32(parameters["faction"].ToString());
							// A faction of 0 picks the Heaven-level string; any other value picks
							// Hell.
							arrayParam[j] = (faction == 0 ? LanguageManager.GetString(Instance.MSGID_HeavLevel, null) : LanguageManager.GetString(Instance.MSGID_HellLevel, null));
						}
						else if (arrayParam[j].CompareTo("openTime") == 0)
						{
							// The server time is normalized to UTC before
							// Helper.ConvertToLocalTime formats it for the player; the open and
							// next-open times show only the time of day.
							DateTime openTime = Convert.ToDateTime(parameters["openTime"].ToString()).ToUniversalTime();
							arrayParam[j] = Helper.ConvertToLocalTime(openTime).ToShortTimeString();
						}
						else if (arrayParam[j].CompareTo("nextOpenTime") == 0)
						{
							DateTime nextOpenTime = Convert.ToDateTime(parameters["nextOpenTime"].ToString()).ToUniversalTime();
							arrayParam[j] = Helper.ConvertToLocalTime(nextOpenTime).ToShortTimeString();
						}
						else if (arrayParam[j].CompareTo("activeDate") == 0)
						{
							DateTime activeDate = Convert.ToDateTime(parameters["activeDate"].ToString()).ToUniversalTime();
							// The active date shows only the date part, not the time.
							arrayParam[j] = Helper.ConvertToLocalTime(activeDate).ToShortDateString();
						}
						else if (arrayParam[j].CompareTo("bossId") == 0)
						{
							int bossID = Convert.ToInt32(parameters["bossId"]);
							arrayParam[j] = LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.BossRepoID, bossID, "bossname"));
						}
						else
						{
							// Any other named parameter is substituted with its raw text.
							arrayParam[j] = parameters[arrayParam[j]].ToString();
						}
					}
					else if (arrayParam[j].CompareTo("closeTime") == 0 && parameters.ContainsKey("openTime") && parameters.ContainsKey("duration"))
					{
						DateTime closeTime = Convert.ToDateTime(parameters["openTime"].ToString()).ToUniversalTime();
						int duration = Convert.ToInt32(parameters["duration"]);
						closeTime = closeTime.AddMinutes(duration);
						arrayParam[j] = Helper.ConvertToLocalTime(closeTime).ToShortTimeString();
					}
				}
				
				List<string> finalParamList = new List<string>(arrayParam);
				if (finalParamList.Count > 0)
				{
					// The collected values are passed in order with '#' as the marker character,
					// so the order list must match the template's placeholder order.
					messageFinal = LanguageManager.ReplaceCharWithString(messageFinal, finalParamList, '#');
				}
			}
			
			if (AnnouncementByContext[context].ContainsKey("duration"))
			{
				// A repository "duration" for the context becomes the display time and keeps the
				// default below from being added.
				announcementDataset.Add("timerlength", AnnouncementByContext[context]["duration"]);
			}
		}
		else if (parameters != null)
		{
			foreach (KeyValuePair<string, object> pair in parameters)
			{
				if (pair.Key.CompareTo("message") == 0)
				{
					messageFinal = parameters["message"].ToString();
				}
				else
				{
					announcementDataset.Add(pair.Key, pair.Value);
				}
			}
		}
		
		
		// The default of 10 applies only when neither the repository nor the parameters supplied a
		// timer; with no template and no params, "chatmsg" ends up as an empty string.
		if (announcementDataset.ContainsKey("timerlength") == false)
		{
			announcementDataset.Add("timerlength", 10);
		}
		
		announcementDataset.Add("chatmsg", messageFinal);
	}
	
	
	
	
	#region public - api function
	#region 1 ---> app / user setup
	/// <summary>
	/// Registers the static handlers for every server push this class reacts to. Friend online and
	/// offline events share _onFriendStatusChanged. C# events keep duplicate handlers, so calling
	/// Init again adds a second OnLanguageChanged subscription.
	/// </summary>
	public static void Init()
	{
		Debug.Log("Init Listening to GameClientMgr Events");
		
		GameClientMgr.ListenToDisconnect							(_onDisconnect, null, false);
		GameClientMgr.ListenToChatServerError						(_onChatError, null, false);
		GameClientMgr.ListenToIncomingFriendRequest					(_onFriendRequest, null, false);
		GameClientMgr.ListenToIncomingFriendReqAccept				(_onFriendReqResponseAccept, null, false);
		GameClientMgr.ListenToIncomingFriendReqReject				(_onFriendReqResponseReject, null, false);
		GameClientMgr.ListenToIncomingFriendRemove					(_onFriendReqRemoval, null, false);
		GameClientMgr.ListenToIncomingChatMessage					(_onChatMessage, null, false);
		GameClientMgr.ListenToIncomingRoomMessage					(_onRoomMessage, null, false);
		GameClientMgr.ListenToIncomingUnlockHeroes					(_onHeroUnlock, null, false);
		GameClientMgr.ListenToIncomingFriendOnline					(_onFriendStatusChanged, null, false);
		GameClientMgr.ListenToIncomingFriendOffline					(_onFriendStatusChanged, null, false);
		GameClientMgr.ListenToPlayerStatsChange						(GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_PROFILE, _onUpdatedPlayerProfile, null, false);
		GameClientMgr.ListenToPlayerStatsChange						(GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_INFO, _onUpdatedPlayerInfo, null, false);
		GameClientMgr.ListenToPlayerStatsChange						(GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_HISTORY, _onUpdatedPlayerHistory, null, false);
		GameClientMgr.ListenToPlayerStatsChange						(GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_GAMEINFO, _onUpdatedPlayerGameInfo, null, false);
		GameClientMgr.ListenToPlayerStatsChange						(GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_USERINFO, _onUpdatedPlayerUserInfo, null, false);
		GameClientMgr.ListenToPlayerStatsChange						(GameClientMgr.CallbackType.CBT_UPDATED_TEAM_MEMBERINFO, _onUpdatedTeamMemberInfo, null, false);
		GameClientMgr.ListenToPlayerStatsChange						(GameClientMgr.CallbackType.CBT_UPDATED_CLANMEMBERINFO, _onUpdatedClanMemberInfo, null, false);
		GameClientMgr.ListenToIncomingFriendPvpInvite				(_onFriendPvpRequest, null, false);
		GameClientMgr.ListenToIncomingFriendPvpCancel				(_onFriendPvpCancel, null, false);
		GameClientMgr.ListenToIncomingFriendPvpResetSeries			(_onFriendPvpResetSeries, null, false);
		GameClientMgr.ListenToIncomingBattleReward					(_onBattleReward, null, false);
		GameClientMgr.ListenToIncomingTeamJoinAccept				(_onIncomingTeamJoinAccept, null, false);
		GameClientMgr.ListenToIncomingTeamJoinReject				(_onIncomingTeamJoinReject, null, false);
		GameClientMgr.ListenToIncomingTeamKick						(_onIncomingTeamKick, null, false);
		GameClientMgr.ListenToIncomingTeamDisband					(_onIncomingTeamDisband, null, false);
		GameClientMgr.ListenToIncomingTeamPromote					(_onIncomingTeamPromote, null, false);
		GameClientMgr.ListenToIncomingTeamInvite					(_onIncomingTeamInvite, null, false);
		GameClientMgr.ListenToIncomingClanJoinAccept				(_onIncomingClanJoinAccept, null, false);
		GameClientMgr.ListenToIncomingClanJoinReject				(_onIncomingClanJoinReject, null, false);
		GameClientMgr.ListenToIncomingClanKick						(_onIncomingClanKick, null, false);
		GameClientMgr.ListenToIncomingClanDisband					(_onIncomingClanDisband, null, false);
		GameClientMgr.ListenToIncomingClanPromote					(_onIncomingClanPromote, null, false);
		GameClientMgr.ListenToIncomingClanInvite					(_onIncomingClanInvite, null, false);
		GameClientMgr.ListenToIncomingClanPromoteLeader				(_onIncomingClanPromoteLeader, null, false);
		GameClientMgr.ListenToIncomingClanDemote					(_onIncomingClanDemote, null, false);

		ConfigManager.LanguageChange							 	+= OnLanguageChanged;
	}
	
	public static bool HasLoginInfo()
	{
		// GameClientMgr is queried twice here, once for the log line and once for the return
		// value; the same happens in IsLoggedIn.
		Debug.Log("has login info: "+ GameClientMgr.HasLoginInfo());
		return GameClientMgr.HasLoginInfo();
	}

	public static bool HasGuestLoginInfo()
	{
		return GameClientMgr.HasGuestLoginInfo();
	}
	
	public static bool IsLoggedInAsGuest()
	{
		return GameClientMgr.IsLoginAsGuest();
	}

	/// <summary>
	/// Guest sessions count as logged in only when includeGuestAcct is true.
	/// </summary>
	public static bool IsLoggedIn(bool includeGuestAcct = false)
	{
		Debug.Log("is logged in: "+ GameClientMgr.IsLogin(includeGuestAcct));
		return GameClientMgr.IsLogin(includeGuestAcct);
	}	

	/// <summary>
	/// The callback is passed alongside the completion handler, as in JoinChatRoom, where it comes
	/// back as the handler's last argument.
	/// </summary>
	public static void AutoLogin(System.Action<DATASET> defferedCallback)
	{
		UIManager.ShowLoading(true, false, LanguageManager.GetString(139));
		GameClientMgr.AutoLogin(_doneAutoLogin, defferedCallback);
	}

	public static void AutoLoginAsGuest(System.Action<DATASET> defferedCallback)
	{
		UIManager.ShowLoading(true, false, LanguageManager.GetString(139));
		GameClientMgr.AutoLoginAsGuest(_doneAutoLoginAsGuest, defferedCallback);
	}
	
	/// <summary>
	/// Reads "username", "password" and "callback" from input. A value of the wrong type makes the
	/// cast throw, and a missing key leaves an empty string or a null callback.
	/// </summary>
	public static void Login(DATASET input)
	{
		System.Action<DATASET>	callback	= null;
		
		string username = string.Empty;
		string password = string.Empty;
		
		if (input.ContainsKey("username"))
		{
			username = (string) input["username"];
		}
		if (input.ContainsKey("password"))
		{
			password = (string) input["password"];
		}
		if (input.ContainsKey("callback"))
		{
			callback = (System.Action<DATASET>) input["callback"];
		}
		
		DATASET output			= new DATASET();
		// Username is checked before password, so when both are empty only the username message is
		// reported; either failure returns "comparebool" false without any server call.
		if (string.IsNullOrEmpty(username))
		{
			output.Add("comparebool", false);
			output.Add("message", LanguageManager.GetString(Instance.MSGID_UsernameEmpty));
			if (callback != null)
			{
				callback(output);
			}
			return;
		}
		else if (string.IsNullOrEmpty(password))
		{
			output.Add("comparebool", false);
			output.Add("message", LanguageManager.GetString(Instance.MSGID_PasswordEmtpy));
			if (callback != null)
			{
				callback(output);
			}
			return;
		}
				
		// The loading indicator is shown only after local validation passes, so an early rejection
		// never turns it on.
		UIManager.ShowLoading(true, false, LanguageManager.GetString(139));
		
		
		GameClientMgr.Login(username, password, _doneLogin, callback);
	}
	
	/// <summary>
	/// Follows Login's steps for a token-based login, but the callback is a separate argument
	/// instead of an input entry.
	/// </summary>
	public static void LoginGToken(DATASET input, System.Action<DATASET> callback)
	{
		string username = string.Empty;
		string password = string.Empty;
		
		if (input.ContainsKey("username"))
		{
			username = (string) input["username"];
		}
		if (input.ContainsKey("password"))
		{
			password = (string) input["password"];
		}
		
		DATASET output			= new DATASET();
		if (string.IsNullOrEmpty(username))
		{
			output.Add("comparebool", false);
			output.Add("message", LanguageManager.GetString(Instance.MSGID_UsernameEmpty));
			if (callback != null)
			{
				callback(output);
			}
			return;
		}
		else if (string.IsNullOrEmpty(password))
		{
			output.Add("comparebool", false);
			output.Add("message", LanguageManager.GetString(Instance.MSGID_PasswordEmtpy));
			if (callback != null)
			{
				callback(output);
			}
			return;
		}
				
		UIManager.ShowLoading(true, false, LanguageManager.GetString(139));
		GameClientMgr.LoginUsingGToken(username, password, _doneLogin, callback);
	}
	
	/// <summary>
	/// Unlike Login, this does no local checks on username or password before calling the server.
	/// </summary>
	public static void Register(DATASET input)
	{
		System.Action<DATASET> callback	= null;
		string username					= string.Empty;
		string password					= string.Empty;
		string refererID				= string.Empty;
		string email					= string.Empty;
		string nickname					= string.Empty;
		
		if (input.ContainsKey("username"))
		{
			username = (string) input["username"];
		}
		if (input.ContainsKey("password"))
		{
			password = (string) input["password"];
		}
		if (input.ContainsKey("nickname"))
		{
			nickname = (string) input["nickname"];
		}
		if (input.ContainsKey("email"))
		{
			email = (string) input["email"];
		}
		if (input.ContainsKey("refererID"))
		{
			refererID = (string) input["refererID"];
		}
		if (input.ContainsKey("callback"))
		{
			callback = (System.Action<DATASET>) input["callback"];
		}
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(140));
		
		// A session that is logged in as a guest account is upgraded in place instead of creating
		// a new account; the nickname is not passed on that path.
		if (GameClientMgr.IsLogin(true) && GameClientMgr.GetMyUserInfo().AccountType == PrileTia.Nornelia.UserType.AccountType.Guest)
		{
			Debug.Log("Upgrade account");
			GameClientMgr.UpgradeGuestAcc(username, password, refererID, email, _doneRegister, callback);
		}
		else
		{
			GameClientMgr.Register(username, password, refererID, email, nickname, _doneRegister, callback);
		}
	}
	
	/// <summary>
	/// Guest registration needs only a nickname; an empty one is rejected locally with
	/// "comparebool" false before any server call.
	/// </summary>
	public static void RegisterAsGuest(DATASET input)
	{
		Debug.Log("RegisterAsGuest");
		System.Action<DATASET> callback = null;
		string nickname = string.Empty;
		
		if (input.ContainsKey("callback"))
		{
			callback = (System.Action<DATASET>) input["callback"];
		}
		if (input.ContainsKey("nickname"))
		{
			nickname = (string) input["nickname"];
		}
		
		if (string.IsNullOrEmpty(nickname))
		{
			DATASET output = new DATASET();
			output.Add("comparebool", false);
			output.Add("message", LanguageManager.GetString(Instance.MSGID_PlayerNameEmtpy));
			
			if (callback != null)
			{
				callback(output);
			}
			return;
		}
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(141));
		GameClientMgr.RegisterAsGuest(nickname, _doneRegisterAsGuest, callback);
	}
	
	/// <summary>
	/// Same input keys as Register, but it always creates a token-based account and completes
	/// through _doneRegisterGToken.
	/// </summary>
	public static void RegisterGTokenAccount(DATASET input)
	{
		System.Action<DATASET> callback	= null;
		string username					= string.Empty;
		string password					= string.Empty;
		string refererID				= string.Empty;
		string email					= string.Empty;
		string nickname					= string.Empty;
		
		if (input.ContainsKey("username"))
		{
			username = (string) input["username"];
		}
		if (input.ContainsKey("password"))
		{
			password = (string) input["password"];
		}
		if (input.ContainsKey("nickname"))
		{
			nickname = (string) input["nickname"];
		}
		if (input.ContainsKey("email"))
		{
			email = (string) input["email"];
		}
		if (input.ContainsKey("refererID"))
		{
			refererID = (string) input["refererID"];
		}
		if (input.ContainsKey("callback"))
		{
			callback  = (System.Action<DATASET>) input["callback"];
		}
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(140));
		GameClientMgr.RegisterGTokenAccount(username, password, refererID, email, nickname, _doneRegisterGToken, callback);
	}
	
	/// <summary>
	/// Unlike Register, this does not check that the current session is a guest before asking for
	/// the upgrade.
	/// </summary>
	public static void UpgradeGuestAccount(DATASET input)
	{
		System.Action<DATASET> callback	= null;
		string username					= string.Empty;
		string password					= string.Empty;
		string refererID				= string.Empty;
		string email					= string.Empty;
		
		if (input.ContainsKey("username"))
		{
			username = (string) input["username"];
		}
		if (input.ContainsKey("password"))
		{
			password = (string) input["password"];
		}
		if (input.ContainsKey("email"))
		{
			email = (string) input["email"];
		}
		if (input.ContainsKey("refererID"))
		{
			refererID = (string) input["refererID"];
		}
		if (input.ContainsKey("callback"))
		{
			callback = (System.Action<DATASET>) input["callback"];
		}
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(142));
		GameClientMgr.UpgradeGuestAcc(username, password, refererID, email, _doneRegister, callback);
	}
	
	/// <summary>
	/// Stored credentials are cleared before the session ends, and leaderboards are cleared after
	/// the caller's callback has already run.
	/// </summary>
	public static void Logout(DATASET input)
	{
		ClearLoginData();
		LogoutWithoutClearing(input);
		LeaderboardManager.ClearAllLeaderboard();
	}
	
	/// <summary>
	/// Ends the session and reports "comparebool" true every time, but leaves stored account data
	/// in place, unlike Logout.
	/// </summary>
	public static void LogoutWithoutClearing(DATASET input)
	{
		System.Action<DATASET> callback = null;
		if (input.ContainsKey	("callback"))
		{
			callback = (System.Action<DATASET>)input["callback"];
		}
		
		Debug.Log("logout");
		GameClientMgr.Logout();
		
		PlayerManager.DoneLogout();
		
		DATASET output = new DATASET();
		output.Add("comparebool", true);
		output.Add("message", LanguageManager.GetString(Instance.MSGID_Success));
		if (callback != null)
		{
			callback(output);
		}
	}
	
	
	/// <summary>
	/// Wipes saved data for all five account kinds: regular, guest, token, Facebook and Google
	/// Play.
	/// </summary>
	public static void ClearLoginData()
	{
		GameClientMgr.ClearActualAcc();
		GameClientMgr.ClearGuestAcc();
		GameClientMgr.ClearGTokenAcc();
		GameClientMgr.ClearFacebookAcc();
		GameClientMgr.ClearGPGSAcc();
	}
	
	
	public static void ConnectToLobby()
	{
		// Leaves the game server when the Photon client is offline or not in the lobby; when
		// already in the lobby, nothing happens.
		if (ServerManager.Instance.PhotonClient.IsOffline || !ServerManager.Instance.IsInLobby)
		{
			ServerManager.Instance.LeaveGameServer();
		}
	}
	
	
	public static void JoinChatRoom(string roomName, System.Action<DATASET> callback)
	{
		// When the chat server is offline, the callback gets "comparebool" false at once and the
		// server is never contacted.
		if (ServerManager.Instance.ChatServerOnline)
		{
			GameClientMgr.JoinRoom(roomName, JoinChatRoomCallback, callback);
		}
		else
		{
			DATASET output = new DATASET();
			output.Add("comparebool", false);
			if (callback != null)
			{
				callback(output);
			}
		}
	}
	
	/// <summary>
	/// parm is the callback that JoinChatRoom passed through GameClientMgr.JoinRoom; only SUCCESS
	/// counts as a successful join.
	/// </summary>
	private static void JoinChatRoomCallback(PrileTia.Nornelia.Net.Result.ServerResult result, object o, object parm)
	{
		System.Action<DATASET> callback = (System.Action<DATASET>) parm;
		if (callback != null)
		{
			DATASET output = new DATASET();
			output.Add("comparebool", result == ServerResult.SUCCESS);
			callback(output);
		}
	}
	
	/// <summary>
	/// Missing "customtype" or "customdata" keys are sent as empty strings; no completion handler
	/// is given, and callback goes in the argument that the other calls use for their deferred
	/// callback.
	/// </summary>
	public static void SendCustomMessage(DATASET input, System.Action<DATASET> callback)
	{
		string customType = string.Empty;
		string customData = string.Empty;
		
		if (input.ContainsKey("customtype"))
		{
			customType = (string) input["customtype"];
		}
		
		if (input.ContainsKey("customdata"))
		{
			customData = (string) input["customdata"];
		}
		
		GameClientMgr.CustomMessage(customType, customData, null, callback);
	}
	#endregion
	#endregion
	
	#endregion
}
