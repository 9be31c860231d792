/*
 * Handles server replies and server-pushed events for friends, search, chat, hero unlocks and
 * friend PVP, and turns each into UI work. Each handler takes a ServerResult, a payload object and
 * an optional parameter, which is usually cast to the caller's Action<DATASET>. Most handlers
 * build a DATASET holding "comparebool" and a translated "message", raise UI events on success,
 * and then pass the DATASET to the callback. Friend lookups chain through
 * GameClientMgr.GetUserInfo: the profile fetch leads to the history fetch, and one DATASET is
 * carried through as the parameter until its "popupid" or "callback" entry is used. The static
 * _newUnlockedHeroList is a queue of hero ids that are still waiting for their unlock popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Result;


public partial class APIManager : MonoBehaviour {

	/// <summary>
	/// Completes a user search. On RESULT_OK each ProfileInfo in obj becomes a DATASET row under
	/// "list"; on any other result only "comparebool" false is set. The loading indicator is hidden
	/// only after the callback has run.
	/// </summary>
	static void _doneSearchForUser(ServerResult result, System.Object obj, System.Object parm = null)
	{
		// parm carries the caller's Action<DATASET>. When it is null, no callback runs but the
		// loading indicator is still hidden.
		Action<DATASET> callback = null;
		if (parm != null)
		{
			callback = (Action<DATASET>)parm;
		}

		DATASET returnRes = new DATASET();

		List<ProfileInfo> playerList = (List<ProfileInfo>)obj;

		switch (result)
		{
		case ServerResult.RESULT_OK:
			returnRes.Add("comparebool", true);

			List<DATASET> list = new List<DATASET>();
			for (int i = 0; i < playerList.Count; ++i)
			{
				DATASET ItemData = new DATASET();
				// UId is stored as its string form, so readers of the row get text rather than a
				// number.
				ItemData.Add("UID", playerList[i].UId.ToString());
				ItemData.Add("nickname", playerList[i].Nickname);

				// Only the first matching portrait row is used. If there is no row, or the row has
				// no "sprite" key, the item simply has no sprite entry.
				List<DATASET> portraitRepo = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, playerList[i].Portrait);
				if (portraitRepo.Count > 0)
				{
					if (portraitRepo[0].ContainsKey("sprite"))
					{
						ItemData.Add("sprite", portraitRepo[0]["sprite"]);
					}
				}
				ItemData.Add("battletag", playerList[i].BattleTag);
				ItemData.Add("avatarid", playerList[i].AvatarId);
				list.Add(ItemData);
			}
			returnRes.Add("list", list);
			break;
		default:
			returnRes.Add("comparebool", false);
			break;
		}

		// The message is added on both branches, translated from the result code for the search
		// API.
		returnRes.Add("message", TranslateResultCodeToString(Instance.API_Search_User, result));
		if (callback != null)
		{
			callback(returnRes);
		}

		UIManager.ShowLoading(false, false, string.Empty);
	}

	/// <summary>
	/// Completes a friend accept. The loading indicator is hidden first, before any event or
	/// callback runs. On success the friend-list refresh event is raised before the callback
	/// receives the result.
	/// </summary>
	static void _doneAcceptFriend(ServerResult result, System.Object obj, System.Object parm = null)
	{
		UIManager.ShowLoading(false, false, string.Empty);

		Action<DATASET> callback = null;
		if (parm != null)
		{
			callback = (Action<DATASET>)parm;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			returnRes.Add("comparebool", true);

			// refresh to get correct friend list
			UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendList, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			break;
		}

		returnRes.Add("message", TranslateResultCodeToString(Instance.API_Accept_Friend, result));
		if (callback != null)
		{
			callback(returnRes);
		}
	}

	/// <summary>
	/// Completes an add-friend request. Unlike the accept and delete handlers, the DATASET is built
	/// only when a callback was supplied, and no friend-list refresh is raised on success. The
	/// loading indicator is hidden at the end whether or not a callback exists.
	/// </summary>
	static void _doneAddFriend(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		if (_callback != null)
		{
			DATASET returnRes = new DATASET();

			switch (result)
			{
			case ServerResult.RESULT_OK:
				returnRes.Add("comparebool", true);
				break;
			default:
				returnRes.Add("comparebool", false);
				break;
			}

			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Add_Friend, result));
			_callback(returnRes);
		}

		UIManager.ShowLoading(false, false, string.Empty);
	}

	/// <summary>
	/// Same shape as _doneAcceptFriend: loading is hidden first, the refresh event is raised on
	/// success, then the callback gets "comparebool" and the translated delete-friend message.
	/// </summary>
	static void _doneDeleteFriend(ServerResult result, System.Object obj, System.Object parm = null)
	{
		UIManager.ShowLoading(false, false, string.Empty);

		Action<DATASET> callback = null;
		if (parm != null)
		{
			callback = (Action<DATASET>)parm;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			returnRes.Add("comparebool", true);

			// refresh to get correct friend list
			UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendList, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			break;
		}

		returnRes.Add("message", TranslateResultCodeToString(Instance.API_Delete_Friend, result));
		if (callback != null)
		{
			callback(returnRes);
		}
	}

	public static void UpdateUnlockProgress()
	{
		GameClientMgr.UpdateUnlockProgress();
	}

	/// <summary>
	/// Removes a hero id from the pending unlock queue and then asks for the next popup. Example:
	/// with pending [5, 9], viewing 5 leaves [9], and the popup for 9 is shown.
	/// </summary>
	public static void ViewedUnlockedHero(int id)
	{
		Debug.Log("viewed hero "+id);
		if (_newUnlockedHeroList.Contains(id))
		{
			_newUnlockedHeroList.Remove(id);
		}

		ShowNewUnlockedHero();
	}

	/// <summary>
	/// Returns the live list, not a copy, so a caller that changes it changes the pending queue
	/// itself.
	/// </summary>
	public static List<int> GetNewUnlockedHeroList()
	{
		return _newUnlockedHeroList;
	}

	/// <summary>
	/// Shows the unlock popup for the first pending hero only; later ids wait until
	/// ViewedUnlockedHero removes the head. Nothing happens until GameDataRepo reports that the
	/// hero shop info has been updated.
	/// </summary>
	public static void ShowNewUnlockedHero()
	{
		if (!GameDataRepo.UpdatedHeroShopInfo)
		{
			return;
		}
		if (_newUnlockedHeroList.Count > 0)
		{
			// The id is not removed here, so it stays at the head of the queue until
			// ViewedUnlockedHero is called for it.
			_showHeroUnlock(_newUnlockedHeroList[0], null);
		}
	}

	/// <summary>
	/// Queues hero ids the server reports as unlocked. Each id is added once, and only if the hero
	/// repository has a table for it. The popup is shown only when the queue grew, no InGameManager
	/// instance exists and no popup is visible; otherwise the ids wait for a later
	/// ShowNewUnlockedHero call.
	/// </summary>
	static void _onHeroUnlock(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();
		List<int> newIDs = (List<int>)obj;
		switch (result)
		{
		case ServerResult.RESULT_OK:
			// oldCount shows whether any id was actually queued, because duplicates and ids
			// without repository data leave the count unchanged. Example: queue [3] and ids [3,
			// 7], with 7 in the repo, gives count 2, so the popup check runs.
			int oldCount = _newUnlockedHeroList.Count;
			DATATABLE table = null;
			for (int i = 0;i<newIDs.Count;++i)
			{
				table = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, newIDs[i], string.Empty);
				if (!_newUnlockedHeroList.Contains(newIDs[i]) && table != null)
				{
					_newUnlockedHeroList.Add(newIDs[i]);
				}
			}
			if (oldCount != _newUnlockedHeroList.Count && InGameManager.Instance == null && !UIPopup.PopupVisible)
			{
				ShowNewUnlockedHero();
			}
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Unlock_Hero, result));
			break;
		}

		// On success the callback receives an empty DATASET, with neither "comparebool" nor
		// "message".
		if (_callback != null)
		{
			_callback(returnRes);
		}

		UIManager.ShowLoading(false, false, string.Empty);
	}

	/// <summary>
	/// Builds popup data from the hero's first repository row, or from an empty DATASET when the
	/// repository has none. The popup is shown with the caller's callback, which is null when
	/// called from ShowNewUnlockedHero.
	/// </summary>
	static void _showHeroUnlock(int id, Action<DATASET> callback)
	{
		List<DATASET> repoData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, id);
		DATASET ds = null;
		if (repoData.Count > 0)
		{
			ds = repoData[0];
		}
		if (ds == null)
		{
			ds = new DATASET();
		}
		// The flag and message are written into the DATASET taken from the lookup, so the popup
		// gets the hero's repository fields plus these two keys.
		ds["comparebool"] = true;
		ds["message"] = LanguageManager.GetString(Instance.MSGID_Success, null);
		UIActionManager.ShowPopup(Instance.UnlockPopupID, ds, callback);
	}

	/// <summary>
	/// On success this handler only raises the profile-updated event, and the callback gets an
	/// empty DATASET. On failure the callback gets "comparebool" false and the update-account
	/// message. The handlers after it, through _onUpdatedClanMemberInfo, follow this pattern and
	/// differ only in the event they raise.
	/// </summary>
	static void _onUpdatedPlayerProfile(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerProfile, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Raises the player-info event; failures use the API_Update_Account message as well.
	/// </summary>
	static void _onUpdatedPlayerInfo(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerInfo, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Raises the player-history event on success; failures report through the update-account
	/// message.
	/// </summary>
	static void _onUpdatedPlayerHistory(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerHistory, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Raises the game-info event on success; the failure reporting is unchanged.
	/// </summary>
	static void _onUpdatedPlayerGameInfo(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerGameInfo, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Raises the user-info event on success.
	/// </summary>
	static void _onUpdatedPlayerUserInfo(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerUserInfo, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Raises the team-member event on success.
	/// </summary>
	static void _onUpdatedTeamMemberInfo(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedTeamMemberInfo, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Raises the clan-member event on success.
	/// </summary>
	static void _onUpdatedClanMemberInfo(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedClanMemberInfo, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Handles an incoming chat message. The UI is refreshed only when the sender is in the friend
	/// list or equals the customer-support UID, which is read from the localized strings and parsed
	/// as a long. If that string does not parse, only friends cause a refresh. A general event and
	/// one targeted at the sender's UID are both raised.
	/// </summary>
	static void _onChatMessage(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			// If obj is null, sender stays 0, and the refresh happens only if 0 is a friend key or
			// equals the support UID.
			long sender = 0;
			if (obj != null)
			{
				// Sender is text on ChatLogEntry; long.Parse throws FormatException if it is not
				// numeric.
				sender = long.Parse((obj as ChatLogEntry).Sender);
			}

			long customerServiceUID = 0;
			if (GameClientMgr.GetFriendList().ContainsKey(sender) || (long.TryParse(LanguageManager.GetString(Instance.MSGID_CustSupportId, null), out customerServiceUID) && sender == customerServiceUID))
			{
				UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshChatMsg, null);
				UIRaiseEventByUID.RaiseEventByUID(Instance.EventID_RefreshChatMsg, sender, null);
			}
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Chat_Message, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Room messages refresh on every success. The targeted event is raised with UID 0 instead of a
	/// sender id.
	/// </summary>
	static void _onRoomMessage(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshRoomMsg, null);
			UIRaiseEventByUID.RaiseEventByUID(Instance.EventID_RefreshRoomMsg, 0, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Chat_Message, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Handles a friend's status change. When the cached friend is now OFFLINE, a running friend
	/// PVP against them is cancelled and the series record with them is reset. Refresh events are
	/// raised afterwards, the targeted one with the friend's UID, or 0 if obj was null.
	/// </summary>
	static void _onFriendStatusChanged(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			long UID = 0;
			if (obj != null)
			{
				UID = long.Parse(obj.ToString());

				if (GameClientMgr.GetFriendList().ContainsKey(UID))
				{
					if (GameClientMgr.GetFriendList()[UID].Status == UserStatus.OFFLINE)
					{
						// The cancel fires only for an FPVP game against this exact opponent; an
						// opponent UID of 0 is excluded explicitly.
						if (GameManager.GameType == GAMETYPE.FPVP && GameManager.GetOpponentUId() != 0 && GameManager.GetOpponentUId() == UID)
						{
							_onFriendPvpCancel(ServerResult.RESULT_OK, null, null);
						}

						// The reset runs for any friend who goes offline. _onFriendPvpResetSeries
						// parses the boxed UID back from its string form and decides itself
						// whether the current series ends.
						_onFriendPvpResetSeries(ServerResult.RESULT_OK, UID, null);
					}
				}
			}

			UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendStatus, null);
			UIRaiseEventByUID.RaiseEventByUID(Instance.EventID_RefreshFriendStatus, UID, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			returnRes.Add("message", TranslateResultCodeToString(Instance.API_Friend_Status, result));
			break;
		}

		if (_callback != null)
		{
			_callback(returnRes);
		}
	}

	/// <summary>
	/// Handles an incoming friend request. It is acted on only while the server flag is set;
	/// otherwise it is logged and dropped. On success the DATASET built here (UID, accept prompt,
	/// popup id) goes through the profile and history fetches until _onGetFriendHistoryRecord shows
	/// the popup.
	/// </summary>
	static void _onFriendRequest(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Debug.Log ("Friend Req: " + result.ToString());
		if (obj != null)
		{
			Debug.Log (obj.GetType());
		}

		if (UISetFlag.CheckFlag(Instance.FlagID_Server))
		{
			Debug.Log ("FRIEND REQ!");
			switch (result)
			{
			case ServerResult.RESULT_OK:
				DATASET returnRes = new DATASET();
				// obj must have a ToString that parses as a long UID.
				long UID = long.Parse(obj.ToString());
				returnRes.Add("UID", UID);
				returnRes.Add("message", LanguageManager.GetString(Instance.MSGID_Accept) );
				returnRes.Add("popupid", Instance.FriendRequestPopupID);
				GameClientMgr.GetUserInfo(UID, GameClientMgr.CallbackType.CBT_GET_USER_PROFILE, new GameClientMgrCallback(_onGetFriendProfileInfoAndHistRec), returnRes);
				break;
			default:
				break;
			}
		}
		else
		{
			Debug.Log ("IGNORE FRIEND REQ!");
		}
	}

	/// <summary>
	/// First step of the two-fetch chain. It caches the fetched profile, merges it into the DATASET
	/// from parm, and then requests the history with that same DATASET. A non-OK result ends the
	/// chain with no popup. Loading is hidden here even though the history request is still
	/// pending.
	/// </summary>
	static void _onGetFriendProfileInfoAndHistRec(ServerResult result, System.Object obj, System.Object parm = null)
	{
		switch (result)
		{
		case ServerResult.RESULT_OK:
			ProfileInfo ret_profile = (ProfileInfo)obj;
			Debug.Log ("_onGetFriendProfileInfoAndHistRec Success");
			DATASET returnRes = (DATASET)parm;

			long UIDToSet = 0;
			// A DATASET without "UID" falls back to 0, so the profile is cached under UID 0.
			if (returnRes.ContainsKey("UID"))
			{
				UIDToSet = Convert.ToInt64(returnRes["UID"]);
			}

			GameClientMgr.UpdateFriendProfile(UIDToSet, ref ret_profile);
			_ConvertProfileInfoToDATASET(ret_profile, ref returnRes);

			GameClientMgr.GetUserInfo(UIDToSet, GameClientMgr.CallbackType.CBT_GET_USER_HISTORY, new GameClientMgrCallback(_onGetFriendHistoryRecord), returnRes);
			break;
		}

		UIManager.ShowLoading(false, false, string.Empty);
	}

	/// <summary>
	/// Single-fetch variant. After the profile is merged, a "popupid" entry shows that popup;
	/// otherwise a "callback" entry holding an Action&lt;DATASET&gt; receives the merged DATASET.
	/// The popup wins when both keys are present.
	/// </summary>
	static void _onGetFriendProfileInfo(ServerResult result, System.Object obj, System.Object parm = null)
	{
		switch (result)
		{
		case ServerResult.RESULT_OK:
			ProfileInfo ret_profile = (ProfileInfo)obj;
			Debug.Log ("_onGetFriendProfileInfo Success");
			DATASET returnRes = (DATASET)parm;

			long UIDToSet = 0;
			if (returnRes.ContainsKey("UID"))
			{
				UIDToSet = Convert.ToInt64(returnRes["UID"]);
			}

			GameClientMgr.UpdateFriendProfile(UIDToSet, ref ret_profile);
			_ConvertProfileInfoToDATASET(ret_profile, ref returnRes);

			int retID = 0;
			if (returnRes.ContainsKey("popupid"))
			{
				// popupid is parsed from its ToString text, so it may be stored as an int or as a
				// string.
				retID = int.Parse(returnRes["popupid"].ToString());
				UIActionManager.ShowPopup(retID, returnRes, null);
			}
			else if (parm != null && parm is DATASET && returnRes.ContainsKey("callback"))
			{
				Action<DATASET> _callback = null;
				_callback = (Action<DATASET>)returnRes["callback"];
				if (_callback != null)
				{
					_callback(returnRes);
				}
			}
			break;
		}

		UIManager.ShowLoading(false, false, string.Empty);
	}

	/// <summary>
	/// Last step of both friend chains. It merges the history into the DATASET, then shows the
	/// "popupid" popup or, if that key is absent, calls the "callback" entry. rootDS is the same
	/// object as returnRes, so the callback sees both profile and history fields.
	/// </summary>
	static void _onGetFriendHistoryRecord(ServerResult result, System.Object obj, System.Object parm = null)
	{
		switch (result)
		{
		case ServerResult.RESULT_OK:
			HistoryRecord ret_rec = (HistoryRecord)obj;
			Debug.Log ("_onGetFriendHistoryRecord Success");
			DATASET returnRes = (DATASET)parm;

			_ConvertHistoryRecToDATASET(ref ret_rec, ref returnRes);

			int retID = 0;
			if (returnRes.ContainsKey("popupid"))
			{
				retID = int.Parse(returnRes["popupid"].ToString());
				UIActionManager.ShowPopup(retID, returnRes, null);
			}
			else if (parm != null && parm is DATASET)
			{
				DATASET rootDS = (DATASET)parm;
				if (rootDS.ContainsKey("callback"))
				{
					Action<DATASET> _callback = null;
					_callback = (Action<DATASET>)rootDS["callback"];
					if (_callback != null)
					{
						_callback(rootDS);
					}
				}
			}
			break;
		}

		UIManager.ShowLoading(false, false, string.Empty);
	}

	/// <summary>
	/// Raises the cancelled event, stops the friend match search, then shows a notification. The
	/// popup's callback returns to the main scene only while the player is still logged in.
	/// _onFriendStatusChanged also calls this directly, with a null payload.
	/// </summary>
	static void _onFriendPvpCancel(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Debug.LogWarning("Received friend PVP cancel");

		UIRaiseEvent.RaiseEventByID(Instance.EventID_FriendPvpCancelled, null);
		GameManager.CancelFindFriendMatch();

		DATASET returnRes = new DATASET();
		returnRes["message"] = LanguageManager.GetString(421, null);

		UIActionManager.ShowPopup(Instance.NotificationPopupID, returnRes,
			(DATASET ds) => {
			if (IsLoggedIn(true))
			{	// back to main screen
				UIManager.LoadSceneAsync(Instance.MainSceneName, Instance.GameMainPageID);
			}
			}
		);
	}

	/// <summary>
	/// Handles a friend PVP invitation. If the player is in a game or already matching, the request
	/// is rejected at once. For a cached friend, the cached profile fills the DATASET and only the
	/// history is fetched; an unknown sender gets both fetches.
	/// </summary>
	static void _onFriendPvpRequest(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Debug.Log ("Friend Req: " + result.ToString());
		if (obj != null)
		{
			Debug.Log (obj.GetType());
		}

		switch (result)
		{
		case ServerResult.RESULT_OK:
			if (InGameManager.Instance != null || GameManager.IsFindingMatch)
			{
				ServerManager.Instance.FriendPvpReject(((FriendPvpRequest)obj).UId);
			}
			else
			{
				DATASET returnRes = new DATASET();
				long UID = ((FriendPvpRequest)obj).UId;
				returnRes.Add("UID", UID);
				returnRes.Add("RoomID", ((FriendPvpRequest)obj).RoomTypeId);
				returnRes.Add("message", LanguageManager.GetString(Instance.MSGID_Accept) + obj.ToString() + "?" );
				returnRes.Add("popupid", Instance.FriendPvpRequestPopupID);

				if (GameClientMgr.GetFriendList().ContainsKey(UID))
				{
					// Auto-accept needs an ongoing series with this same friend and an opponent
					// UID greater than the local UID. Example: local 100 and opponent 250 accepts
					// with no popup; with local 250 and opponent 100, the check fails and the
					// popup path runs.
					if (GameManager.IsInFPVPSeries() && GameManager.GetOpponentUId() == UID && GameManager.GetOpponentUId() > PlayerManager.UID)
					{
						Debug.Log("Already in series, Auto Accept FPVP");
						GameManager.SetGameType(GAMETYPE.FPVP);
						GameManager.SetFriendPvpRequestReceiverBool(true);
						GameClientMgr.FriendPvpAccept(GameManager.GetOpponentUId(), GameManager.GetSelectedStageID());
						UIRaiseEvent.RaiseEventByID(Instance.EventID_AutoAcceptFPVPSeries, null);
						// break leaves the switch, so no popup data is filled and no fetch is
						// made.
						break;
					}

					returnRes.Add("nickname", GameClientMgr.GetFriendList()[UID].Nickname);
					returnRes.Add("battletag", GameClientMgr.GetFriendList()[UID].BattleTag);
					returnRes.Add("portraitid", GameClientMgr.GetFriendList()[UID].Portrait);

					List<DATASET> portraitRepo = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, GameClientMgr.GetFriendList()[UID].Portrait);
					if (portraitRepo.Count > 0)
					{
						if (portraitRepo[0].ContainsKey("sprite"))
						{
							returnRes.Add("sprite", portraitRepo[0]["sprite"]);
						}
					}

					GameClientMgr.GetUserInfo(UID, GameClientMgr.CallbackType.CBT_GET_USER_HISTORY, new GameClientMgrCallback(_onGetFriendHistoryRecord), returnRes);
				}
				else
				{
					GameClientMgr.GetUserInfo(UID, GameClientMgr.CallbackType.CBT_GET_USER_PROFILE, new GameClientMgrCallback(_onGetFriendProfileInfoAndHistRec), returnRes);
				}
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Clears the stored FPVP win/loss record for the UID in obj. If that UID is the current series
	/// opponent, the series also ends: the search is cancelled, the series flag, game type and
	/// stage are reset, then the series-ended flag is set and its event raised. A null obj does
	/// nothing.
	/// </summary>
	static void _onFriendPvpResetSeries(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		if (obj != null)
		{
			long UID = long.Parse(obj.ToString());

			GameManager.ResetFPVPWinLose(UID);

			if (GameManager.IsInFPVPSeries() && GameManager.GetOpponentUId() != 0 && GameManager.GetOpponentUId() == UID)
			{
				GameManager.CancelFindFriendMatch();
				GameManager.SetInFPVPSeriesFalse();
				GameManager.SetGameType(GAMETYPE.NONE);
				GameManager.SetSelectedStage(0);

				UISetFlag.SetFlag(Instance.FlagID_FPVPSeriesEnded, true);
				UIRaiseEvent.RaiseEventByID(Instance.EventID_ReceivedFPVPSeriesEnd, null);
			}
		}
	}

	/// <summary>
	/// The nickname is read from the cached friend list before the result is checked, and is empty
	/// when the UID is not cached or its entry is null. Failures are only logged, and no callback
	/// runs.
	/// </summary>
	static void _onFriendReqResponseAccept(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		long UID = long.Parse(obj.ToString());
		string strNickname = string.Empty;
		if (GameClientMgr.GetFriendList().ContainsKey(UID) && GameClientMgr.GetFriendList()[UID] != null)
		{
			strNickname = GameClientMgr.GetFriendList()[UID].Nickname;
		}

		switch (result)
		{
		case ServerResult.RESULT_OK:
			Debug.Log ("_onFriendRequestAccept Success");
			DATASET returnRes = new DATASET();
			returnRes.Add("comparebool", true);
			returnRes.Add("message", strNickname + LanguageManager.GetString(Instance.MSGID_FriendAccept));

			UIActionManager.ShowPopup(Instance.FriendResponsePopupID, returnRes, _callback);
			UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendList, null);

			break;
		default:
			Debug.Log ("Friend Req Response: " + result.ToString());
			break;
		}
	}

	/// <summary>
	/// The message starts with obj's text as it is, not a cached nickname. Failures are only
	/// logged.
	/// </summary>
	static void _onFriendReqResponseReject(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		switch (result)
		{
		case ServerResult.RESULT_OK:
			Debug.Log ("_onFriendRequestReject Success");
			DATASET returnRes = new DATASET();
			returnRes.Add("comparebool", true);
			returnRes.Add("message", obj.ToString() + LanguageManager.GetString(Instance.MSGID_FriendReject) );
			UIActionManager.ShowPopup(Instance.FriendResponsePopupID, returnRes, _callback);
			break;
		default:
			Debug.Log ("Friend Req Response: " + result.ToString());
			break;
		}
	}

	/// <summary>
	/// On success this refreshes the friend list. The callback runs only if its Target is non-null,
	/// so a callback bound to a static method is skipped.
	/// </summary>
	static void _onFriendReqRemoval(ServerResult result, System.Object obj, System.Object _callbackParam = null)
	{
		Action<DATASET> _callback = null;
		if (_callbackParam != null)
		{
			_callback = (Action<DATASET>)_callbackParam;
		}

		DATASET returnRes = new DATASET();

		switch (result)
		{
		case ServerResult.RESULT_OK:
			returnRes.Add("comparebool", true);

			// refresh to get correct friend list
			UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendList, null);
			break;
		default:
			returnRes.Add("comparebool", false);
			Debug.Log ("Friend Req Removal: " + result.ToString());
			break;
		}

		if (_callback != null && _callback.Target != null)
		{
			_callback(returnRes);
		}
	}

}
