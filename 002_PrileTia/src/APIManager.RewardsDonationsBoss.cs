/*
 * Turns server replies for leaderboards, battle rewards, disconnects, donations, live matches and
 * boss fights into DATASET dictionaries for the UI. Public entry points start a GameClientMgr
 * request and pass a completion handler plus a caller value, which comes back as the handler's
 * third argument. That value is either the UI's Action<DATASET> or a DATASET holding it under
 * "callback", so each handler must cast it the same way its entry point passed it. Most handlers
 * put a "comparebool" success flag, and often a "message", into the DATASET they hand back. The
 * disconnect path keeps a shared retry counter across reconnect attempts.
 */
using UnityEngine;
using System.Collections;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Result;
using System.Collections.Generic;
using System;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using jsonDATASET = System.Collections.Generic.Dictionary<string,System.Collections.Generic.List<System.Collections.Generic.Dictionary<string,object>>>;

public partial class APIManager : MonoBehaviour {

	#region Leaderboard
	/// <summary>
	/// Expects the caller value as a DATASET with "callback" and "leaderboardkeys"; if either is
	/// absent, the callback stays null or the key array stays empty. The entries are cached before
	/// the result is checked, using three keys or two keys; any other key count caches nothing.
	/// </summary>
	static void _doneGetLeaderboard(ServerResult result, object obj, object _callbackParam=null)
	{
		Action<DATASET> callback = null;
		int [] leaderboardkeys = new int[0];

		if(_callbackParam != null && _callbackParam is DATASET)
		{
			DATASET p = (DATASET)_callbackParam;
			if(p.ContainsKey("callback")) callback=(Action<DATASET>)p["callback"];
			if(p.ContainsKey("leaderboardkeys")) leaderboardkeys=(int[])p["leaderboardkeys"];
		}

		DATASET callbackInfo = new DATASET();
		
		// Direct cast: obj must be a List<LeaderboardEntry> or null, otherwise this throws before
		// the result is examined.
		List<LeaderboardEntry> resultObj= (List<LeaderboardEntry>) obj;

		if (leaderboardkeys.Length == 3)
			LeaderboardManager.CacheLeaderboard (leaderboardkeys [0], leaderboardkeys [1], leaderboardkeys [2], resultObj);
		else if (leaderboardkeys.Length == 2)
			LeaderboardManager.CacheLeaderboard (leaderboardkeys [0], leaderboardkeys [1], resultObj);
		
		switch (result){
		case ServerResult.SUCESS:
			callbackInfo.Add("comparebool",true);
			{
				List<DATASET> ds = new List<DATASET>();
				if(null!=resultObj)
				{
					for(int i=0; i<resultObj.Count; i++)
					{
					
						DATASET t = new DATASET();
						
						// "index" is the 1-based position in the server list, while "rank" comes
						// from the entry itself, so the two can differ.
						t.Add("index",i+1);

						// rank 
						if(resultObj[i].Rank >= int.MaxValue)
							t.Add("rank","> 1000");
						else
							t.Add("rank",resultObj[i].Rank);

						t.Add("UID",resultObj[i].UId.ToString());
						t.Add("nickname",resultObj[i].Name);
						t.Add("win",resultObj[i].Win);
						t.Add("loss",resultObj[i].Loss);
						t.Add("netwin", resultObj[i].NetWin);
						
						// A positive change gets an explicit sign and other values keep their own:
						// 3 becomes "+3", -2 stays "-2", 0 stays "0".
						int value = resultObj[i].RankChange;
						string RankChange = (value > 0) ? "+" + value.ToString() : value.ToString();
						t.Add("rankchange", RankChange);
						
						// A portrait with no repo row or no "sprite" column just leaves "sprite"
						// out; "portraitid" is added either way.
						List<DATASET>portraitDataList = RepoManager.GetRepoData (RepoManager.Instance.PortraitRepoID, resultObj[i].PortraitId);
						if(portraitDataList.Count > 0 && portraitDataList[0].ContainsKey("sprite")) t.Add("sprite",portraitDataList[0]["sprite"]);
						t.Add("portraitid",resultObj[i].PortraitId);			
						
						ds.Add(t);
					}
				}

				callbackInfo.Add("list",ds);
			}
			break;
		default:
			callbackInfo.Add("comparebool",false);
			break;
		}
		
		// The message is added on success and on failure, after the result-specific keys.
		callbackInfo.Add("message", TranslateResultCodeToString(Instance.API_Get_Leaderboard,result));
		
		UIRaiseEvent.RaiseEventByID(Instance.EventID_WorldLeaderboardLoaded);
		// Target is null when the delegate is bound to a static method, so such a callback is not
		// invoked here; only instance-method callbacks receive the result.
		if(callback!=null && callback.Target!=null)	callback.Invoke(callbackInfo);
	}

	/// <summary>
	/// Unlike the world handler, the caller value here is the Action&lt;DATASET&gt; itself, not a
	/// DATASET wrapping it.
	/// </summary>
	static void _doneGetLeaderboard_Friend(ServerResult result, object obj, object _callbackParam=null)
	{
		Action<DATASET> callback = null;
		if(_callbackParam != null) callback=(Action<DATASET>)_callbackParam;
		
		DATASET callbackInfo = new DATASET();
		
		List<LeaderboardEntry> resultObj= (List<LeaderboardEntry>) obj;

		LeaderboardManager.CacheFriendLeaderboard (resultObj);

		// Sorts in place by server rank using CompareRank, so the "rank" written below is the
		// position after sorting, not the server value.
		if (resultObj != null) resultObj.Sort(CompareRank);

		switch (result){
		case ServerResult.SUCESS:
			callbackInfo.Add("comparebool",true);
			{
				List<DATASET> ds = new List<DATASET>();
				if(null!=resultObj)
				{
					for(int i=0; i<resultObj.Count; i++)
					{					
						DATASET t = new DATASET();
						
						t.Add("index", i + 1);
						t.Add("rank",i+1);
						t.Add("UID", resultObj[i].UId.ToString());

						// Nickname comes from the friend list, or from the player's own profile
						// when the entry is the player; any other UId gets no "nickname" key.
						if(GameClientMgr.GetFriendList().ContainsKey(resultObj[i].UId))
							t.Add("nickname", GameClientMgr.GetFriendList()[resultObj[i].UId].BattleTag);
						else if(resultObj[i].UId == GameClientMgr.GetMyUserInfo().UId)
							t.Add("nickname", GameClientMgr.GetMyProfileInfo().BattleTag);

						t.Add("win", resultObj[i].Win);
						t.Add("loss", resultObj[i].Loss);
						t.Add("netwin", resultObj[i].NetWin);
						
						int value = resultObj[i].RankChange;
						string RankChange = (value > 0) ? "+" + value.ToString() : value.ToString();
						t.Add("rankchange", RankChange);
						
						List<DATASET>portraitDataList = RepoManager.GetRepoData (RepoManager.Instance.PortraitRepoID, resultObj[i].PortraitId);
						if(portraitDataList.Count > 0 && portraitDataList[0].ContainsKey("sprite")) t.Add("sprite",portraitDataList[0]["sprite"]);
						t.Add("portraitid",resultObj[i].PortraitId);					
					
						ds.Add(t);
					}
				}
				
				callbackInfo.Add("list",ds);
			}
			break;
		default:
			callbackInfo.Add("comparebool",false);
			break;
		}
		
		// Uses the same API id and raises the same loaded event as the world leaderboard handler.
		callbackInfo.Add("message", TranslateResultCodeToString(Instance.API_Get_Leaderboard,result));
		
		UIRaiseEvent.RaiseEventByID(Instance.EventID_WorldLeaderboardLoaded);
		
		if(callback!=null && callback.Target!=null)	callback.Invoke(callbackInfo);
	}

	/// <summary>
	/// Ascending order by Rank: rank 1 sorts before rank 5, and equal ranks compare as 0.
	/// </summary>
	static public int CompareRank(LeaderboardEntry x, LeaderboardEntry y)
	{
		if (x.Rank > y.Rank)
			return 1;
		else if (x.Rank < y.Rank)
			return -1;
		else
			return 0;
	}

	#endregion

	#region Battle Reward

	/// <summary>
	/// Only logs the incoming battle reward; it builds no DATASET and calls no callback.
	/// </summary>
	static void _onBattleReward(ServerResult result, object obj, object _callbackParam=null)
	{
		Debug.Log("INCOMING BATTLEREWARD... DO SOMETHING?");
	}

	/// <summary>
	/// The UI callback travels as the request's caller value and is cast back to
	/// Action&lt;DATASET&gt; in _doneSpinReward.
	/// </summary>
	public static void SpinForReward(Action<DATASET> defferedCallback) {
		GameClientMgr.SpinBattleReward(_doneSpinReward, defferedCallback);
	}

	public static void AddBattleReward(Action<DATASET> defferedCallback) {
		Debug.Log("AddBattleReward");
		GameClientMgr.AddBattleReward(_doneAddBattleReward, defferedCallback);
	}

	/// <summary>
	/// Completion of AddBattleReward; a "message" is added only when the call fails.
	/// </summary>
	static void _doneAddBattleReward(ServerResult result, object obj, object _callbackParam=null)
	{
		Debug.Log("_doneAddBattleReward: " + result);
		
		Action<DATASET> callback = null;
		if(_callbackParam != null) callback=(Action<DATASET>)_callbackParam;
	
		DATASET callbackInfo = new DATASET();		
		
		switch (result){
		case ServerResult.SUCESS:
			callbackInfo.Add("comparebool",true);	
			break;
		default:
			callbackInfo.Add("comparebool",false);
			callbackInfo.Add("message", TranslateResultCodeToString(Instance.API_Add_BattleReward,result));
			break;
		}


		// Leaves the game server whatever the result, and before the UI callback runs.
		ClientBattleManager.Instance.LeaveGameServer ();	
	
		if(callback!=null) callback.Invoke(callbackInfo);
	}


	/// <summary>
	/// Builds the spin result: a successful call still reports comparebool false when the response
	/// or its PrizeWon is null.
	/// </summary>
	static void _doneSpinReward(ServerResult result, object obj, object _callbackParam=null)
	{
		Action<DATASET> callback = null;
		if(_callbackParam != null) callback=(Action<DATASET>)_callbackParam;
		
		DATASET callbackInfo = new DATASET();

		switch (result) {
			case ServerResult.SUCESS:
					if(obj != null) {
						SpinBattleRewardResponse response = (SpinBattleRewardResponse) obj;
						if(response.PrizeWon != null) {
							callbackInfo.Add("comparebool", true);

							int id = response.PrizeWon.itemID;
							// A tablesheet of 0 means no repo lookup; only HERO and SKIN set a
							// repo id below.
							int tablesheet = 0;
							string key = "path";

							Debug.Log ("reward id: " + id + " : " + response.PrizeWon.rewardItemType + " : " + response.PrizeWon.rewardAmount);
							callbackInfo.Add ("id", id);
							callbackInfo.Add ("rewardid", id);
							callbackInfo.Add ("rewardamount", response.PrizeWon.rewardAmount); 
							callbackInfo.Add ("isspinreward", true);

							switch (response.PrizeWon.rewardItemType) {
								// Currency prizes get their message from a language string plus
								// the amount, e.g. GOLD with amount 500 gives string 110 followed
								// by " : 500".
								case BattleRewardType.CRYSTAL:
									callbackInfo.Add ("type", (int)ITEM_TYPE.CRYSTALS);
									callbackInfo.Add ("message", LanguageManager.GetString (111) + " : " + response.PrizeWon.rewardAmount);
									break;
								case BattleRewardType.GOLD:
									callbackInfo.Add ("type", (int)ITEM_TYPE.GOLD);
									callbackInfo.Add ("message", LanguageManager.GetString (110) + " : " + response.PrizeWon.rewardAmount);
									break;
								// Heroes and skins take their art path from the "path_hi" column
								// of their own repo; any reward type not listed gets no "type"
								// key.
								case BattleRewardType.HERO:
									callbackInfo.Add ("type", (int)ITEM_TYPE.HERO);
									tablesheet = RepoManager.Instance.HeroRepoID;
									key = "path_hi";
									break;
								case BattleRewardType.SKIN:
									callbackInfo.Add ("type", (int)ITEM_TYPE.SKIN);
									tablesheet = RepoManager.Instance.SkinRepoID;
									key = "path_hi";
									break;		
							}
	
							// For heroes and skins the message is the localised "name" from the
							// repo row; if that column is missing, no message is added.
							if(tablesheet > 0) {
								List<DATASET>data = RepoManager.GetRepoData(tablesheet, id);
								if(data!= null && data.Count > 0) {
									if(data[0].ContainsKey(key)) callbackInfo.Add(key, data[0][key]);
									if(data[0].ContainsKey("bundle")) callbackInfo.Add("bundle", data[0]["bundle"]);
									if(data[0].ContainsKey("name")) callbackInfo.Add("message", LanguageManager.ExtractFromLanguage ( data[0].GetTableList("name") ));
								}
							}						
						} else {
							Debug.Log("prize won is null");
							callbackInfo.Add("comparebool", false);		
						}
					} else {
						Debug.Log("no reward info");
						callbackInfo.Add("comparebool", false);				
					}		
				break;
			default:
				callbackInfo.Add("comparebool",false);
				callbackInfo.Add("message", TranslateResultCodeToString(Instance.API_SpinReward,result));
				break;
		}

		if(callback!=null) callback.Invoke(callbackInfo);
	}

	#endregion

	#region Disconnect
	/// <summary>
	/// Handles connection-loss results. In battle it notifies and kicks; otherwise it shows a
	/// reconnect popup on the first attempt only and schedules a retry.
	/// </summary>
	static void _onDisconnect(ServerResult result, object obj, object _callbackParam=null)
	{
		Action<DATASET> callback = null;
		
		if(_callbackParam != null) callback=(Action<DATASET>)_callbackParam;
		
		DATASET callbackInfo = new DATASET();
		
		switch(result) {
		case ServerResult.DISCONNECTED:
		case ServerResult.DISCONNECTEDFROMCHAT:			
		case ServerResult.UNABLE_TO_CONNECTGAMESERVERPEER:
		case ServerResult.CONNECTGAMESERVERFAIL:			
		case ServerResult.UNABLE_TO_CONNECTCHATPEER:
		case ServerResult.CONNECTCHATSERVERFAIL:			
			// A live ClientBattleManager means the player is in a battle, which is ended through
			// NotifyAndKick rather than reconnecting.
			if(ClientBattleManager.Instance != null){
				callbackInfo.Add("message", ServerManager.Instance.PhotonClient.OfflineReason);
				NotifyAndKick(callbackInfo);
			}else{	
				callbackInfo.Add("message", ServerManager.Instance.PhotonClient.OfflineReason + "\nReconnecting...");
				// The popup appears only while _retryCount is 0, so later retries reuse it instead
				// of opening another.
				if(_retryCount == 0) UIActionManager.ShowPopup(Instance.ReconnectPopupID, callbackInfo);
				RetryConnect(callbackInfo);
			}			
			break;
			
		case ServerResult.CLIENT_KICKED:
		{		
			callbackInfo.Add("message", ServerManager.Instance.PhotonClient.OfflineReason);
			NotifyAndKick(callbackInfo);
		}
			break;
		// Results not listed add no message, but the events below and the callback still fire.
		default:
			break;
		}

		// Both UI events are raised for every result, including ones the switch ignores.
		UIRaiseEvent.RaiseEventByID(Instance.EventID_FriendListMoveOut);
		UIRaiseEvent.RaiseEventByID(Instance.EventID_Disconnect);

		if(callback!=null) callback.Invoke(callbackInfo);
	}

	static void _onChatError(ServerResult result, object obj, object _callbackParam=null)
	{
		UIRaiseEvent.RaiseEventByID(Instance.EventID_ChatError);
	}

	/// <summary>
	/// Shows a notification and does the cleanup only when the popup's delegate runs. Every caller
	/// in this file leaves kick false, so LogoutWithoutClearing is the path used here.
	/// </summary>
	public static void NotifyAndKick(DATASET dataset, bool kick = false) {
		UIRaiseEvent.RaiseEventByID(ServerManager.Instance.EventID_CloseDCDialog);
		
		UIActionManager.ShowPopup (Instance.NotificationPopupID, dataset, delegate(DATASET ds) {
			UISetFlag.SetFlag((int)DATAFLAG.REQUESTMATCH_WAITING, false, string.Empty);
			// The cancel request's completion is a no-op, so its result is ignored.
			GameClientMgr.FriendPvpCancel(GameManager.GetOpponentUId(), delegate(ServerResult a, object b, object c) { return; }, null);
	
			// AI and battle state are reset only while an in-game scene exists.
			if (InGameManager.Instance != null)
			{
				AIManager.Instance.CleanUp();
				ClientBattleManager.Instance.Reset(false);
			}
			
			GameManager.CancelFindFriendMatch();

			if (kick == true) {
					Logout (new DATASET ());
			} else {
					LogoutWithoutClearing (new DATASET ());
			}			
			// Whichever logout runs, the Main scene is always loaded afterwards.
			UIActionManager.LoadSceneAsync ("Main", Instance.MainPageID);
		});		
	}

	/// <summary>
	/// Gives up once _retryCount has reached 3 and replaces the message with the reconnect-failed
	/// text. Otherwise it counts the attempt and starts a delayed retry: counts 0, 1 and 2 each
	/// lead to a retry, and the fourth call kicks.
	/// </summary>
	private static void RetryConnect(DATASET callbackResult) {
		if(_retryCount == 3) {
			callbackResult["message"] = LanguageManager.GetString(Instance.MSGID_FailToReconnect);
			NotifyAndKick(callbackResult);
		} else {
			_retryCount++;
			Instance.StartCoroutine(Instance.RetryConnectCoroutine());
		}
	}
	
	/// <summary>
	/// Waits 10 seconds, drops the Photon connection and the game server, then logs into the chat
	/// server again.
	/// </summary>
	IEnumerator RetryConnectCoroutine() {
		yield return new WaitForSeconds(10);
		Debug.LogWarning("RetryConnectCoroutine " + _retryCount);
		ServerManager.Instance.PhotonClient.Disconnect();
		ServerManager.Instance.LeaveGameServer();
		// No caller value is passed, so loginChatServerCallback finds nothing to notify for this
		// retry.
		GameClientMgr.LoginChatServer(loginChatServerCallback);

	}

	public static void ConnectToChatServer(DATASET data) {
		GameClientMgr.LoginChatServer(loginChatServerCallback, data);
	}
	
	/// <summary>
	/// Acts only when the caller value is a DATASET holding "callback", and reports just
	/// comparebool.
	/// </summary>
	static void loginChatServerCallback(ServerResult result, object o, object callbackParam) {
		if(callbackParam != null) {
			DATASET c = (DATASET)callbackParam; 
			if(c.ContainsKey("callback")) {
				DATASET t = new DATASET();
				t.Add("comparebool", result == ServerResult.SUCESS ? true: false);
				Action<DATASET> callback = (Action<DATASET>)c["callback"];
				if(callback != null) callback.Invoke(t);
			}
		}
	}
	#endregion

	#region Donation
	/// <summary>
	/// Fills a fresh DATASET from the stored donation state through _ConvertDonationInfoToDATASET.
	/// </summary>
	public static DATASET GetDonationInfo() {
		DATASET d = new DATASET();

		_ConvertDonationInfoToDATASET(ref d);
	
		return d;
	}

	/// <summary>
	/// Shows the loading indicator; GetDonationRewardListCallback hides it on every result.
	/// </summary>
	public static void GetDonationRewardList(DATASET data) {
		UIManager.ShowLoading(true, false, string.Empty);
		GameClientMgr.GetDonationRewardList(GetDonationRewardListCallback, data);
	}
	
	public static void GetDonationSummary(int id, object callbackParam) {
		GameClientMgr.GetDonationSummary(id, GetDonationSummaryCallback, callbackParam);
	}	

	/// <summary>
	/// Set from the reward-list reply: the first donation that is active, completed or rewarded.
	/// </summary>
	public static DonationReward StoredActiveDonation { get; private set; }
	public static long LastActiveDonationId { get; private set; }
	/// <summary>
	/// Only ever set to true in this file, when any listed donation is ACTIVE.
	/// </summary>
	public static bool CanDonate { get; private set; }

	/// <summary>
	/// On success, stores the first active, completed or rewarded donation and fills the caller's
	/// DATASET with it. It also records the player's own amount for that donation, then sets
	/// "hasactivedonation" and invokes "callback" with the same DATASET. On failure the callback is
	/// not called.
	/// </summary>
	static void GetDonationRewardListCallback(ServerResult result, object o, object parm) {
		if(result == ServerResult.SUCESS) {
			GetDonationRewardListResponse res = (GetDonationRewardListResponse) o;
			DATASET callbackResult = (DATASET) parm;

			bool hasActiveDonation = false;
			foreach (DonationReward item in res.DonationRewards)
			{
				if(item.Status == DonationRewardStatus.ACTIVE ||
				   item.Status == DonationRewardStatus.COMPLETED ||
					item.Status == DonationRewardStatus.REWARDED){
					StoredActiveDonation = item;

					if(parm != null && parm is DATASET) {
						_ConvertDonationInfoToDATASET(ref callbackResult);

						if(res.MyDonations.ContainsKey(item.Id)) {
							PlayerManager.MyDonationAmount = res.MyDonations[item.Id];
						}
					}
					
					hasActiveDonation = true;
					LastActiveDonationId = item.Id;
					// Stops at the first matching donation, so later matches never replace it.
					break;
				}
 			}

			// Scans the whole list separately, so CanDonate reflects any ACTIVE entry, not only
			// the stored one.
			foreach (DonationReward item in res.DonationRewards)
			{
				if(item.Status == DonationRewardStatus.ACTIVE){
					CanDonate = true;
				}
 			}
 	
			// With no matching donation the id falls back to the last listed entry: for ids 4, 7,
			// 9 it becomes 9.
			if(!hasActiveDonation && res.DonationRewards.Count > 0) {
				LastActiveDonationId = res.DonationRewards[res.DonationRewards.Count - 1].Id;	
			}
			
			callbackResult["hasactivedonation"] = hasActiveDonation;
			if(callbackResult.ContainsKey("callback")) {
				Action<DATASET> callback = (Action<DATASET>) callbackResult["callback"];
				if(callback != null) callback.Invoke(callbackResult);
			}
		}		
		UIManager.ShowLoading(false, false, string.Empty);
	}
	
	public static void SendDonation(int gems, int id, Action<DATASET> defferedCallback) {
		UIManager.ShowLoading(true, false, string.Empty);
		GameClientMgr.SendDonation(gems, id, SendDonationCallback, defferedCallback);
	}
	
	/// <summary>
	/// Hides the loading indicator first. The callback is then invoked for every result, so the
	/// caller value must be a non-null Action&lt;DATASET&gt;.
	/// </summary>
	static void SendDonationCallback(ServerResult result, object o, object callbackParam) { 
		UIManager.ShowLoading(false, false, string.Empty);
		
		DATASET d = new DATASET();		
		d.Add("comparebool", result == ServerResult.SUCESS);
		if(result == ServerResult.SUCESS) {
			d.Add("message", LanguageManager.GetString(Instance.MSGID_Success));
			SendDonationResponse r = (SendDonationResponse) o;
			// "reward" is the gold granted, present only on success.
			d.Add("reward", r.GoldReward);

		} else {
			d.Add("message", TranslateResultCodeToString(Instance.API_Donation, result));
		}
	
		Action<DATASET> callback = (Action<DATASET>) callbackParam;
		callback(d);		
	}
	
	/// <summary>
	/// Builds the donor list only on success with a DATASET caller value, and hands a new DATASET
	/// containing just "list" to its "callback".
	/// </summary>
	static void GetDonationSummaryCallback(ServerResult result, object o, object parm) {
		if(result == ServerResult.SUCESS && parm != null && parm is DATASET) {
	
			DATASET p = (DATASET) parm;
			GetDonationSummaryResponse r = (GetDonationSummaryResponse) o;
			
			// Sorts in place by amount, largest first: amounts 50, 200, 120 become 200, 120, 50
			// with indexes 1, 2, 3.
			r.DonationSummary.Sort(delegate(DonationLog a, DonationLog b){
				return b.Amount.CompareTo(a.Amount);
			});
			
			List<DATASET> list = new List<DATASET>();
			for(int i = 0; i < r.DonationSummary.Count; i++) {
				DonationLog item = r.DonationSummary[i];
				
				DATASET d = new DATASET {
					{"index", i + 1},
				    {"amount", item.Amount}, 
					{"UID", item.UId.ToString()},
					{"battletag", item.BattleTag},
					{"rank", item.Rank}
				};
			
				List<DATASET>portraitDataList = RepoManager.GetRepoData (RepoManager.Instance.PortraitRepoID, item.PortraitId);
				if(portraitDataList.Count > 0 && portraitDataList[0].ContainsKey("sprite")) d.Add("sprite",portraitDataList[0]["sprite"]);
				
				list.Add(d);
			}
		
			if(p.ContainsKey("callback")) {
				DATASET t = new DATASET();
				t.Add("list", list);
				
				Action<DATASET> callback = (Action<DATASET>)p["callback"];
				if(callback != null) callback.Invoke(t);
			}
		}
	}
	#endregion

	#region Live Matches
	public static void GetLiveMatches(int id, object callbackParam) {
		GameClientMgr.GetLiveMatches(id, GetLiveMatchesCallback, callbackParam);
	}

	/// <summary>
	/// Expects the caller value as a DATASET holding "callback"; writes "matchlist" into that same
	/// DATASET and passes it back. The callback runs whatever the result, and the list is empty
	/// when the response or its MatchList is null.
	/// </summary>
	static void GetLiveMatchesCallback(ServerResult result, object o, object parm)
	{
		DATASET p = (DATASET)parm;
		Action<DATASET> callback = p["callback"] as Action<DATASET>;

		GetMatchListResponse r = (GetMatchListResponse) o;
		List<DATASET> list = new List<DATASET>();
		if (r != null && r.MatchList != null)
		foreach (MatchInfo item in r.MatchList)
		{
			List<DATASET> playersList = new List<DATASET>();
			foreach (ProfileInfo profileItem in item.Players)
			{
				DATASET d = new DATASET{
					{"avatarid", profileItem.AvatarId},
					{"battletag", profileItem.BattleTag},
					{"nickname", profileItem.Nickname},
					{"UID", profileItem.UId}
				};
				List<DATASET>portraitDataList = RepoManager.GetRepoData (RepoManager.Instance.PortraitRepoID, profileItem.Portrait);
				if(portraitDataList.Count > 0 && portraitDataList[0].ContainsKey("sprite")) d.Add("sprite",portraitDataList[0]["sprite"]);
				
				playersList.Add(d);
			}
			
			DATASET d_item = new DATASET{
				{"matchid", item.MatchId},
				{"matchmode", item.MatchMode},
				{"server", item.GameServerIP}, 
				{"players", playersList}
			};
			list.Add(d_item);
		}
		p["matchlist"] = list;
		
		if(callback!=null) callback.Invoke(p);
	}
	#endregion

	#region Boss
	public static void GetBossList(Action<DATASET> deferredCallback) {
		GameClientMgr.GetBossList(GetBossListCallback, deferredCallback);
    }

	/// <summary>
	/// Converts every boss on success, passing the day's try count so each entry gets "todaytries".
	/// On failure, or with a null callback, nothing is called.
	/// </summary>
	static void GetBossListCallback(ServerResult result, object o, object parm) {
		if(result == ServerResult.SUCESS) {
			Action<DATASET> callback = (Action<DATASET>) parm;
			if(callback != null) {
				BossFightResponse c = (BossFightResponse) o;
				// UtcNow.Date is today's UTC midnight, so one day later is the next UTC midnight:
				// at 18:00 UTC on a day, this is 00:00 of the following day.
				DateTime tomorrow = DateTime.UtcNow.Date.AddDays(1);
				TimeSpan remainingTime = _CalculateRemainingTime(tomorrow);
				double resetTimerLength = remainingTime.TotalSeconds;

				List<DATASET> list = new List<DATASET>(); 

				for (int i = 0; i < c.BossList.Count; i++)
				{
					BossInfo bossInfo = c.BossList[i];
			
					DATASET d = new DATASET();
					
					ConvertBossInfoToDATASET(ref bossInfo, ref d, c.ToDayTries);
					
					list.Add(d);
				}
				
				DATASET t = new DATASET();
				t.Add("list", list);
				callback.Invoke(t);
			}
		}
	}

	/// <summary>
	/// Writes into the dataset it is given through the indexer, so an existing key is overwritten.
	/// Optional keys (todaytries, endtime, killedtime, rewards) are only written when present, so
	/// reusing a dataset can leave values from an earlier boss.
	/// </summary>
	public static void ConvertBossInfoToDATASET(ref BossInfo bossInfo, ref DATASET bossInfoDataset, int? todayTries = null) {
		DateTime tomorrow = DateTime.UtcNow.Date.AddDays(1);
		TimeSpan remainingTime = _CalculateRemainingTime(tomorrow);
		double resetTimerLength = remainingTime.TotalSeconds;

		bossInfoDataset["bossid"] = bossInfo.BossId;
		bossInfoDataset["uid"] = bossInfo.UId;
		bossInfoDataset["health"] = bossInfo.Health;
		bossInfoDataset["curHealth"] = bossInfo.CurHealth;
		
		bossInfoDataset["entrancefee"] = bossInfo.EntranceFee;
		bossInfoDataset["currencytype"] = (int)bossInfo.CurrencyType;
		if(todayTries != null) bossInfoDataset["todaytries"] = todayTries.Value;
		bossInfoDataset["freetrycount"] = bossInfo.FreeTryCount;
		
		// "timerlength" is _CalculateRemainingTime for the next UTC midnight, in seconds.
		bossInfoDataset["timerlength"] = resetTimerLength;
		
		bossInfoDataset["begintime"] = bossInfo.BeginTime;
		bossInfoDataset["begintimelength"] = _CalculateRemainingTime(bossInfo.BeginTime).TotalSeconds;

		if(bossInfo.EndTime != null)
		{
			bossInfoDataset["endtime"] = bossInfo.EndTime.Value;
			bossInfoDataset["endtimelength"] = _CalculateRemainingTime(bossInfo.EndTime.Value).TotalSeconds;
		}
		
		if(bossInfo.KilledTime != null) 
		{
			bossInfoDataset["killedtime"] = bossInfo.KilledTime.Value;
			bossInfoDataset["killedtimelength"] = _CalculateRemainingTime(bossInfo.KilledTime.Value).TotalSeconds;
		}
		
		bossInfoDataset["killeruid"] = bossInfo.KillerUid.ToString();

		bossInfoDataset["status"] = (int)bossInfo.Status;
		bossInfoDataset["isalive"] = bossInfo.IsAlive;
		bossInfoDataset["baseexpreward"] = bossInfo.BaseExpReward;
		bossInfoDataset["expperdmgrewards"] = bossInfo.ExpPerDmgReward;
		bossInfoDataset["maxexpreward"] = bossInfo.MaxExpReward;
		bossInfoDataset["matchDuration"] = bossInfo.MatchDuration;

		List<BossReward> bossRewards = bossInfo.Rewards;
		if(bossRewards != null) {
			List<DATASET> rewardsList = new List<DATASET>();
				
			for (int j = 0; j < bossRewards.Count; j++)
			{
				DATASET rewardsDataset = new DATASET ();

				BossReward bossReward = bossRewards[j];

				rewardsDataset.Add ("rankstart", bossReward.RankStart);
				rewardsDataset.Add ("rankend", bossReward.RankEnd);
				rewardsDataset.Add ("senderid", bossReward.SenderId);

				List<DATASET> itemsRewardList = new List<DATASET>();

				// Each tier's prizes are listed as heroes, skins and portraits by id, then gems
				// and gold by amount, in that order.
				RewardInfo r = bossReward.Prizes;

				_addRewardItemListHelper(ref itemsRewardList, r.Hero, ITEM_TYPE.HERO);
				_addRewardItemListHelper(ref itemsRewardList, r.Skin, ITEM_TYPE.SKIN);
				_addRewardItemListHelper(ref itemsRewardList, r.Portrait, ITEM_TYPE.PORTRAIT);
				_addRewardItemHelper(ref itemsRewardList, r.Gem, ITEM_TYPE.CRYSTALS);
				_addRewardItemHelper(ref itemsRewardList, r.Gold, ITEM_TYPE.GOLD);

				rewardsDataset.Add ("prizes", itemsRewardList);
	
				rewardsList.Add(rewardsDataset);
			}
			
			bossInfoDataset["rewards"] = rewardsList;
		}

		List<DATASET> repoData = RepoManager.GetRepoData(RepoManager.Instance.BossRepoID, bossInfo.BossId);
			
		string bossname = string.Empty;
		if(repoData.Count > 0 && repoData[0].ContainsKey("bossname")){
			bossname = LanguageManager.ExtractFromLanguage(repoData[0].GetTableList("bossname"));
		}				
		// The name comes from the boss repo's localised "bossname", or an empty string when no row
		// or column exists.
		bossInfoDataset["name"] = bossname;
	}

	/// <summary>
	/// Adds one entry per id with quantity 0; a null list adds nothing.
	/// </summary>
	public static void _addRewardItemListHelper(ref List<DATASET> outputList, List<int> rewardList, ITEM_TYPE itemType) {
		if(rewardList != null){
			for (int i = 0; i < rewardList.Count; i++)
			{
				DATASET itemDataset = new DATASET();
				_ConvertGiftToDataset(ref itemDataset, itemType, rewardList[i], 0);
				outputList.Add(itemDataset);
			}
		}
	}

	/// <summary>
	/// Adds one entry with id 0 carrying the amount, and only when the amount is above 0.
	/// </summary>
	public static void _addRewardItemHelper(ref List<DATASET> outputList, int rewardItemQuantity, ITEM_TYPE itemType) {
		if(rewardItemQuantity > 0){
			DATASET itemDataset = new DATASET();
			_ConvertGiftToDataset(ref itemDataset, itemType, 0, rewardItemQuantity);
			outputList.Add(itemDataset);
		}
	}

	/// <summary>
	/// Packs the callback and a one-element key array holding the boss id into one DATASET, used
	/// for both the cached and the server path.
	/// </summary>
	public static void GetBossLeaderboard(int bossId, Action<DATASET> deferredCallback) {
		DATASET p = new DATASET();
		p.Add ("callback", deferredCallback);
		p.Add ("leaderboardkeys", new int[1]{bossId});

		// On a cache hit the callback handler runs at once with SUCESS and the cached list;
		// otherwise the request goes to the server.
		if (LeaderboardManager.IsBossCached (bossId))
		{
			GetBossLeaderboardCallback (ServerResult.SUCESS, LeaderboardManager.GetBossLeaderboard (bossId), p);
		}
		else
		{
			GameClientMgr.GetBossLeaderboard (bossId, GetBossLeaderboardCallback, p);
		}
	}

	#endregion
}
