/*
 * Turns UI requests for team and clan actions into GameClientMgr server calls, and turns the
 * replies into DATASET dictionaries for UI callbacks. Each public entry reads optional keys from
 * its input DATASET, falling back to 0 or an empty string. It shows the loading overlay and passes
 * a private _done handler to GameClientMgr, with the caller's callback as an opaque parameter. The
 * handler hides the overlay and builds a result with "comparebool" and a translated "message". It
 * then either calls the callback or, after some successful actions, passes the result and callback
 * on to GetMyTeamMemberInfo or GetMyClanMemberInfo for a refresh. Incoming team events go through
 * one shared path that updates ServerManager state, refreshes team info and then shows a popup and
 * raises a UI event.
 */
using UnityEngine;
using System.Collections.Generic;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;

public partial class APIManager : MonoBehaviour {
	#region Team API
	/// <summary>
	/// Completes the pending-list request. Each TeamMemberInfo in obj is converted with
	/// _ConvertTeamMemberInfoToDATASET into a list stored under "list". A null list still gives an
	/// empty "list" on success.
	/// </summary>
	private static void _doneGetTeamPendingList(ServerResult result, object obj, object _callbackParam = null) {
		System.Action<DATASET> Callback = null;
		if (_callbackParam != null) {
			// The callback comes back from GameClientMgr as the untyped parameter, so it is cast
			// back here; a null parameter leaves no callback to call.
			Callback = (System.Action<DATASET>)_callbackParam;
		}
		
		DATASET resultDataset = new DATASET();
		List<TeamMemberInfo> players = (List<TeamMemberInfo>)obj;
		Debug.Log("_doneGetTeamPendingList" + result);
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			
			// Example: three pending members give a "list" of three DATASETs, in the order the
			// server returned them.
			List<DATASET> myPlayers = new List<DATASET>();
			if (players != null) {
				for (int i = 0; i < players.Count; i++) {
					TeamMemberInfo p = players[i];
					DATASET current = new DATASET();
					_ConvertTeamMemberInfoToDATASET(ref p, ref current);
					myPlayers.Add(current);
				}
			}
			
			resultDataset.Add("list", myPlayers);
			break;
		default:
			resultDataset.Add("comparebool", false);
			break;
		}
		
		// Added after the switch, so success and failure results both carry a message from the
		// team-system table.
		resultDataset.Add("message", TranslateResultCodeToString(APIManager.Instance.API_TEAM_SYSTEM, result));
		
		UIManager.ShowLoading(false, false, string.Empty);
		
		// A delegate bound to a static method has a null Target, so only callbacks bound to an
		// instance are called here.
		if ((Callback != null) && (Callback.Target != null)) {
			Callback(resultDataset);
		}
	}
	#endregion
	
	#region Team List
	/// <summary>
	/// A missing "teamid" sends 0. The caller's callback travels through GameClientMgr untouched
	/// and comes back to _doneGetTeamRank.
	/// </summary>
	public static void GetTeamRank(DATASET input, System.Action<DATASET> deferredCallback) {
		int teamid = 0;
		if (input.ContainsKey("teamid")) { teamid = System.Convert.ToInt32(input["teamid"]); }
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(148, null));
		GameClientMgr.GetTeamRank(teamid, new GameClientMgrCallback(_doneGetTeamRank), deferredCallback);
	}
	
	/// <summary>
	/// The overlay is hidden before anything else, so it closes even if building the result fails.
	/// On success the raw reply is converted to an int and stored under "rank"; on failure there is
	/// no "rank" key.
	/// </summary>
	private static void _doneGetTeamRank(ServerResult result, object o, object parm) {
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;

		UIManager.ShowLoading(false, false, string.Empty);		
		
		DATASET resultDataset = new DATASET();
		switch (result) {
		case ServerResult.SR_SUCCESS:
			int rank = System.Convert.ToInt32(o);
			resultDataset.Add("rank", rank);
			resultDataset.Add("comparebool", true);
			break;
		default:
			resultDataset.Add("comparebool", false);
			break;
		}
		Debug.Log ("_doneGetTeamRank: " + result);
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
		
		if (Callback != null) {
			Callback(resultDataset);
		}
	}
	#endregion
	
	#region Team Actions
	/// <summary>
	/// "UID" and "teamid" are both optional and default to 0 before the approve call is sent.
	/// </summary>
	public static void TeamAcceptJoinRequest (DATASET Input, System.Action<DATASET> defferedCallback) {
		int UID = 0;
		int teamid = 0;
		if (Input.ContainsKey("UID")) { UID = System.Convert.ToInt32(Input["UID"]); }
		if (Input.ContainsKey("teamid")) { teamid = System.Convert.ToInt32(Input["teamid"]); }
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(148, null));
		GameClientMgr.TeamApprove(UID, teamid, new GameClientMgrCallback(_doneTeamAcceptJoinRequest), defferedCallback);
	}
	/// <summary>
	/// The message is added before the switch, so both outcomes carry it. On failure the callback
	/// gets the result directly. On success no callback is made here: the dataset and callback are
	/// passed to GetMyTeamMemberInfo, so that the team data is refreshed after the approval.
	/// </summary>
	private static void _doneTeamAcceptJoinRequest(ServerResult result, object obj, object _callbackParam = null) {
		UIManager.ShowLoading(false, false, string.Empty);
		
		DATASET resultDataset = new DATASET();
		// A direct cast; a null parameter simply gives a null callback, and the failure branch
		// checks for that.
		System.Action<DATASET> Callback = (System.Action<DATASET>)_callbackParam;
		Debug.Log("_doneTeamAcceptJoinRequest :" + result);
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
		switch (result) {
		case ServerResult.SR_SUCCESS:			
			GetMyTeamMemberInfo(resultDataset, Callback);
			resultDataset.Add("comparebool", true);
			break;
		default:
			resultDataset.Add("comparebool", false);
			if (Callback != null) {
				Callback(resultDataset);
			}
			break;
		}
	}
	
	/// <summary>
	/// Same optional inputs as the accept request, but the reply is handed straight back with no
	/// team refresh.
	/// </summary>
	public static void TeamRejectJoinRequest (DATASET Input, System.Action<DATASET> defferedCallback) {
		int UID = 0;
		int teamid = 0;
		if (Input.ContainsKey("UID")) { UID = System.Convert.ToInt32(Input["UID"]); }
		if (Input.ContainsKey("teamid")) { teamid = System.Convert.ToInt32(Input["teamid"]); }
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(148, null));
		GameClientMgr.TeamReject(UID, teamid, new GameClientMgrCallback(_doneTeamRejectJoinRequest), defferedCallback);
	}
	private static void _doneTeamRejectJoinRequest(ServerResult result, object obj, object _callbackParam = null) {
		UIManager.ShowLoading(false, false, string.Empty);
		
		DATASET resultDataset = new DATASET();
		System.Action<DATASET> Callback = (System.Action<DATASET>)_callbackParam;
		
		Debug.Log("_doneTeamRejectJoinRequest :" + result);
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			break;
		default:
			resultDataset.Add("comparebool", false);
			break;
		}
		
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
		if (Callback != null) {
			Callback(resultDataset);
		}
	}
	
	/// <summary>
	/// "UID" is read without a ContainsKey check, unlike the join handlers, so the caller must
	/// supply it.
	/// </summary>
	public static void TeamPromoteLeader (DATASET Input, System.Action<DATASET> defferedCallback) {
		int UID = System.Convert.ToInt32(Input["UID"]);
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(148, null));
		GameClientMgr.TeamPromoteLeader(UID, new GameClientMgrCallback(_doneTeamPromoteLeader), defferedCallback);
	}
	/// <summary>
	/// As with accepting a join request, success passes the result and callback on to
	/// GetMyTeamMemberInfo, and only failure calls the callback here.
	/// </summary>
	private static void _doneTeamPromoteLeader(ServerResult result, object obj, object _callbackParam = null) {
		UIManager.ShowLoading(false, false, string.Empty);
		
		DATASET resultDataset = new DATASET();
		System.Action<DATASET> Callback = (System.Action<DATASET>)_callbackParam;
		
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
		Debug.Log("_doneTeamPromoteLeader :" + result);
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			GetMyTeamMemberInfo(resultDataset, Callback);
			break;
		default:
			resultDataset.Add("comparebool", false);
			if (Callback != null) {
				Callback(resultDataset);
			}
			break;
		}
	}
	
	/// <summary>
	/// "UID" is required here as well. The reply to a kick is returned directly, with no team
	/// refresh.
	/// </summary>
	public static void TeamKick (DATASET Input, System.Action<DATASET> defferedCallback) {
		int UID = System.Convert.ToInt32(Input["UID"]);
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(148, null));
		GameClientMgr.TeamKick(UID, new GameClientMgrCallback(_doneTeamKick), defferedCallback);
	}
	private static void _doneTeamKick(ServerResult result, object obj, object _callbackParam = null) {
		UIManager.ShowLoading(false, false, string.Empty);
		
		DATASET resultDataset = new DATASET();
		System.Action<DATASET> Callback = (System.Action<DATASET>)_callbackParam;
		
		Debug.Log("_doneTeamKick :" + result);
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			break;
		default:
			resultDataset.Add("comparebool", false);
			break;
		}
		
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
		if (Callback != null) {
			Callback(resultDataset);
		}
	}
	#endregion
	
	#region Team Events
	/// <summary>
	/// Every incoming-event handler ignores the result code and callback parameter. It pairs its
	/// own event ID and message ID from the APIManager instance and passes them, with obj, to
	/// _onIncomingTeamEvent.
	/// </summary>
	private static void _onIncomingTeamJoinAccept(ServerResult result, object obj, object _callbackParam=null) {
		Debug.Log("_onIncomingTeamJoinAccept");
		_onIncomingTeamEvent(obj, Instance.EventID_TeamJoinAccepted, Instance.MSGID_TeamJoinAccepted);
	}
	private static void _onIncomingTeamJoinReject(ServerResult result, object obj, object _callbackParam = null) {
		Debug.Log("_onIncomingTeamJoinReject");
		_onIncomingTeamEvent(obj, Instance.EventID_TeamJoinRejected, Instance.MSGID_TeamJoinRejected);
	}
	private static void _onIncomingTeamKick(ServerResult result, object obj, object _callbackParam = null) {
		Debug.Log("_onIncomingTeamKick");
		_onIncomingTeamEvent(obj, Instance.EventID_TeamKicked, Instance.MSGID_TeamKicked);
		// Runs after the shared handler has started the team refresh, and drops the cached team
		// info for the kicked player.
		ServerManager.Instance.MyTeamInfoCached = null;
	}
	private static void _onIncomingTeamDisband(ServerResult result, object obj, object _callbackParam = null) {
		Debug.Log("_onIncomingTeamDisband");
		_onIncomingTeamEvent(obj, Instance.EventID_TeamDisbanded, Instance.MSGID_TeamDisbanded);
	}
	private static void _onIncomingTeamPromote(ServerResult result, object obj, object _callbackParam = null) {
		Debug.Log("_onIncomingTeamPromote");
		_onIncomingTeamEvent(obj, Instance.EventID_TeamPromoted, Instance.MSGID_TeamPromoted);
	}
	private static void _onIncomingTeamInvite(ServerResult result, object obj, object _callbackParam = null) {
		Debug.Log("_onIncomingTeamInvite");
		_onIncomingTeamEvent(obj, Instance.EventID_TeamInvited, Instance.MSGID_TeamInvited);
	}
	
	/// <summary>
	/// Does nothing unless the server flag is set. obj must be a string; it is used as the key
	/// removed from ServerManager's TeamEventMessages.
	/// </summary>
	private static void _onIncomingTeamEvent(object obj, int eventId, int messageId) {
		if (UISetFlag.CheckFlag(Instance.FlagID_Server) == false) { return; }
		
		ServerManager.Instance.TeamEventMessages.Remove((string)obj);
		// The dataset given to the refresh carries the event ID and its localized message.
		// _onIncomingTeamEventCallback later reads these to pick the popup and the UI event to
		// raise.
		GetMyTeamMemberInfo(
		    new DATASET() {
			    { "event", eventId },
			    { "message", LanguageManager.GetString(messageId, null) }},
		    _onIncomingTeamEventCallback);
	}
	
	/// <summary>
	/// Ignores a null or non-DATASET argument. A missing "event" key leaves eventID at 0 for the
	/// invite check.
	/// </summary>
	private static void _onIncomingTeamEventCallback(object parm) {
		if (parm == null) { return; }
		if (!(parm is DATASET)) { return; }
		
		int eventID = 0;
		DATASET data = (DATASET)parm;
		if (data.ContainsKey("event")) { eventID = System.Convert.ToInt32(data["event"]); }
		// Invites show no popup: the dismissal step runs at once. Every other event shows the team
		// event popup, and the dismissal step runs when the popup closes.
		if (Instance.EventID_TeamInvited == eventID) {
			_onIncomingTeamEventPopupDismissed(data);
		} else {
			UIActionManager.ShowPopup(Instance.TeamEventPopupID, data, _onIncomingTeamEventPopupDismissed);
		}
		
		// Raised for every event, invites included. It reads "event" straight from the dataset
		// instead of using the defaulted eventID.
		UIRaiseEvent.RaiseEventByID((int)data["event"], null);
	}
	
	/// <summary>
	/// The dataset is not used; closing or skipping a team popup only asks ServerManager to try
	/// flushing pending friend requests.
	/// </summary>
	private static void _onIncomingTeamEventPopupDismissed(DATASET parm) {
		ServerManager.Instance.AttemptToFlushFriendReq();
	}
	#endregion
	
	#region Clan API	
	/// <summary>
	/// Shows no overlay of its own, though the handler hides one. The input DATASET itself is the
	/// callback parameter, so any reply callback must be stored in it under "callback". A missing
	/// "UID" sends 0 as a long.
	/// </summary>
	public static void GetPlayerClanMemberInfo(DATASET input) {
		long uid = 0;
		if (input.ContainsKey("UID")) { uid = System.Convert.ToInt64(input["UID"]); }
		GameClientMgr.GetUserInfo (uid, GameClientMgr.CallbackType.CBT_GET_USER_CLANMEMBERINFO, new GameClientMgrCallback(_onGetPlayerClanMemberInfo), input);
	}

	/// <summary>
	/// The result has "isinclan" and "message" but no "comparebool". "isinclan" is true only when
	/// the call succeeds and returns a non-null ClanMemberInfo, whose fields are then merged into
	/// the same dataset.
	/// </summary>
	private static void _onGetPlayerClanMemberInfo(ServerResult result, object obj, object parm = null) {
		System.Action<DATASET> Callback = null;
		UIManager.ShowLoading(false, false, string.Empty);
		
		DATASET resultDataset = new DATASET();
		switch (result) {
		case ServerResult.SR_SUCCESS:
			ClanMemberInfo clanMemberInfo = (ClanMemberInfo)obj;
			Debug.Log("_onGetPlayerClanMemberInfo Success");

			// Set with the indexer rather than Add, so it can be overwritten on the next line
			// without a duplicate-key problem.
			resultDataset["isinclan"] = false;
			if (clanMemberInfo != null) {
				resultDataset["isinclan"] = true;
				_ConvertClanMemberInfoToDATASET(ref clanMemberInfo, ref resultDataset);
			}
			
			break;
		default:
			resultDataset["isinclan"] = false;
			break;
		}
		// The callback is fetched from the original input table, not from the parameter itself;
		// without a "callback" key the result is built and then dropped.
		if (parm != null && parm is DATASET) {
			DATASET table = (DATASET)parm;
			
			if (table.ContainsKey("callback")) {
				Callback = (System.Action<DATASET>)table["callback"];
			}
		}
		// Clan member lookups translate their codes with the general table, not the team-system
		// one.
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_General, result));
		if (Callback != null) {
			Callback(resultDataset);
		}
	}
	
	/// <summary>
	/// Writes member fields with the indexer, so they overwrite existing keys, and stores role and
	/// status as ints. The nested "claninfobase" dataset is added only when ClanInfoBase is
	/// non-null.
	/// </summary>
	private static void _ConvertClanMemberInfoToDATASET(ref ClanMemberInfo memberInfo, ref DATASET clanMemberDataset) {
		clanMemberDataset["battletag"] = memberInfo.BattleTag;
		clanMemberDataset["clanid"] = memberInfo.ClanID;		
		clanMemberDataset["UID"] = memberInfo.MemberID;
		clanMemberDataset["memberrole"] = (int)memberInfo.Role;
		clanMemberDataset["memberstatus"] = (int)memberInfo.Status;
		clanMemberDataset["name"] = memberInfo.Nickname;
		
		if (memberInfo.ClanInfoBase != null) {
			DATASET clanInfoBaseDataset = new DATASET();
			clanInfoBaseDataset.Add("clanid", memberInfo.ClanInfoBase.ID);
			clanInfoBaseDataset.Add("leaderbattletag", memberInfo.ClanInfoBase.LeaderBattleTag);
			clanInfoBaseDataset.Add("leaderid", memberInfo.ClanInfoBase.LeaderID);
			clanInfoBaseDataset.Add("logo", memberInfo.ClanInfoBase.Logo);
			clanInfoBaseDataset.Add("lose", memberInfo.ClanInfoBase.Lose);
			clanInfoBaseDataset.Add("maxmembercount", memberInfo.ClanInfoBase.MaxMemCount);
			clanInfoBaseDataset.Add("membercount", memberInfo.ClanInfoBase.MemCount);
			clanInfoBaseDataset.Add("mode", memberInfo.ClanInfoBase.Mode);
			clanInfoBaseDataset.Add("name", memberInfo.ClanInfoBase.Name);
			clanInfoBaseDataset.Add("netwin", memberInfo.ClanInfoBase.NetWin);
			clanInfoBaseDataset.Add("win", memberInfo.ClanInfoBase.Win);
			clanMemberDataset.Add("claninfobase", clanInfoBaseDataset);
		}
	}
	
	/// <summary>
	/// A missing "clanid" sends 0; this loading text uses string 149 rather than 148.
	/// </summary>
	public static void GetPlayerClanInfo(DATASET input, System.Action<DATASET> deferredCallback) {
		int clanid = 0;
		if (input.ContainsKey("clanid")) { clanid = System.Convert.ToInt32(input["clanid"]); }
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(149, null));
		GameClientMgr.GetClanInfo(clanid, new GameClientMgrCallback(_doneGetPlayerClanInfo), deferredCallback);
	}
		
	/// <summary>
	/// "comparebool" is true only when the call succeeds and returns a ClanInfo. A success with a
	/// null reply gives false while "message" still holds the success text.
	/// </summary>
	private static void _doneGetPlayerClanInfo(ServerResult result, object obj, object parm) {
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;

		UIManager.ShowLoading(false, false, string.Empty);

		DATASET resultDataset = new DATASET();
		switch (result) {
		case ServerResult.SR_SUCCESS:
			if (obj != null) {
				ClanInfo clanInfo = (ClanInfo)obj;
				Debug.Log("_doneGetPlayerClanInfo Success");
				
				_ConvertClanInfoToDATASET(ref clanInfo, ref resultDataset);
				
				resultDataset.Add("comparebool", true);
			}
			else {
				resultDataset.Add("comparebool", false);
			}
			break;
		default:
			resultDataset.Add("comparebool", false);
			break;
		}
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_General, result));
		if (Callback != null) {
			Callback(resultDataset);
		}
	}
	
	/// <summary>
	/// Writes the clan fields with the indexer, with faction and mode as ints and the leader's
	/// battle tag under "leadername". "list" is written only when ClanMembers is non-null.
	/// </summary>
	private static void _ConvertClanInfoToDATASET(ref ClanInfo clanInfo, ref DATASET clanDataset) {
		clanDataset["clanid"] = clanInfo.ID;
		clanDataset["name"] = clanInfo.Name;
		clanDataset["faction"] = (int)clanInfo.Faction;
		clanDataset["level"] = clanInfo.Level;
		clanDataset["slogan"] = clanInfo.Slogan;
		clanDataset["membercount"] = clanInfo.MemCount;
		clanDataset["mode"] = (int)clanInfo.Mode;
		clanDataset["minjoinlevel"] = clanInfo.MinJoinLevel;
		clanDataset["netwin"] = clanInfo.NetWin;
		clanDataset["lose"] = clanInfo.Lose;
		clanDataset["win"] = clanInfo.Win;
		clanDataset["leaderid"] = clanInfo.LeaderID;
		clanDataset["leadername"] = clanInfo.LeaderBattleTag;
		
		List<ClanMemberInfo> clanMemberInfo = clanInfo.ClanMembers;
		if (clanMemberInfo != null) {
			List<DATASET> dataset_Members = new List<DATASET>();
			for (int i = 0; i < clanMemberInfo.Count; i++) {
				DATASET temp = new DATASET();
				// Positions are 1-based: three members get "index" 1, 2 and 3.
				temp.Add("index", i+1);
				// "rank" holds the role's enum name as text, while "memberrole" holds the same
				// role as an int.
				temp.Add("rank", clanMemberInfo[i].Role.ToString());
				temp.Add("UID", clanMemberInfo[i].MemberID);
				temp.Add("battletag", clanMemberInfo[i].BattleTag);
				temp.Add("memberstatus", (int)clanMemberInfo[i].Status);
				temp.Add("memberrole", (int)clanMemberInfo[i].Role);
				temp.Add("userlose", clanMemberInfo[i].Lose);
				temp.Add("userwin", clanMemberInfo[i].Win);
				temp.Add("usernetwin", clanMemberInfo[i].NetWin);
				temp.Add("clanid", clanMemberInfo[i].ClanID);
				
				// The portrait ID is looked up in the portrait repository; "portrait" is set only
				// when the first match has a "sprite" key, otherwise the member has no portrait
				// entry.
				List<DATASET> portrait = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, clanMemberInfo[i].Portrait);
				if (portrait.Count > 0 && portrait[0].ContainsKey("sprite")) { temp.Add("portrait", portrait[0]["sprite"]); }
				
				dataset_Members.Add(temp);	
			}
			
			clanDataset["list"] = dataset_Members;
		}
	}
	
	/// <summary>
	/// Only the logo background is set from "id" (default 0); every other ClanLogo field stays at
	/// its default.
	/// </summary>
	public static void ChangeClanLogo(DATASET input, System.Action<DATASET> defferedCallback) {
		int logo = 0;
		if (input.ContainsKey("id")) { logo = System.Convert.ToInt32(input["id"]);  }
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(149, null));
		
		GameClientMgr.ChangeClanLogo(
		    new ClanLogo {
			    Background = logo
			}, new GameClientMgrCallback(_doneChangeClanLogo), defferedCallback);
	}
	
	/// <summary>
	/// Reports only success or failure with a general-table message; no clan refresh follows a logo
	/// change.
	/// </summary>
	private static void _doneChangeClanLogo(ServerResult result, object o, object parm) {
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;

		UIManager.ShowLoading(false, false, string.Empty);		
		
		DATASET resultDataset = new DATASET();
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			break;
		default:
			resultDataset.Add("comparebool", false);
			break;
		}

		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_General, result));
		if (Callback != null) {
			Callback(resultDataset);
		}
	}
	
	/// <summary>
	/// "name" is cast directly, so its value must be a string or null; a missing key sends an empty
	/// name.
	/// </summary>
	public static void ChangeClanName(DATASET input, System.Action<DATASET> defferedCallback) {
		string name = string.Empty;
		if (input.ContainsKey("name")) { name = (string)input["name"]; }
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(149, null));
		GameClientMgr.ChangeClanName(name, new GameClientMgrCallback(_doneChangeClanName), defferedCallback);
	}
	
	/// <summary>
	/// Same shape as the logo handler: the result goes straight to the callback with no refresh.
	/// </summary>
	private static void _doneChangeClanName(ServerResult result, object o, object parm) {
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;

		UIManager.ShowLoading(false, false, string.Empty);		
		
		DATASET resultDataset = new DATASET();
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			break;
		default:
			resultDataset.Add("comparebool", false);
			break;
		}

		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_General, result));
		if (Callback != null) {
			Callback(resultDataset);
		}
	}
	
	/// <summary>
	/// "slogan" is cast directly like the name; a missing key sends an empty slogan.
	/// </summary>
	public static void ChangeClanSlogan(DATASET input, System.Action<DATASET> defferedCallback) {
		string slogan = string.Empty;
		if (input.ContainsKey("slogan")) { slogan = (string)input["slogan"]; }
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(149, null));
		GameClientMgr.ChangeClanSlogan(slogan, new GameClientMgrCallback(_doneChangeClanSlogan), defferedCallback);
	}
	
	/// <summary>
	/// Same shape as the logo and name handlers.
	/// </summary>
	private static void _doneChangeClanSlogan(ServerResult result, object o, object parm) {
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;

		UIManager.ShowLoading(false, false, string.Empty);		
		
		DATASET resultDataset = new DATASET();
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			break;
		default:
			resultDataset.Add("comparebool", false);
			break;
		}

		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_General, result));
		if (Callback != null) {
			Callback(resultDataset);
		}
	}
	
	/// <summary>
	/// All four inputs are optional. The slogan is taken with ToString, so any value type is
	/// accepted, but "logo" must hold a ClanLogo. The server call takes the minimum join level,
	/// mode, logo and slogan in that order.
	/// </summary>
	public static void ChangeJoinMethod(DATASET input, System.Action<DATASET> defferedCallback) {
		string slogan = string.Empty;
		int mode = 0;
		int minjoinlevel = 0;
		ClanLogo logo = new ClanLogo();
		if (input.ContainsKey("slogan")) { slogan = input["slogan"].ToString(); }
		if (input.ContainsKey("mode")) { mode = System.Convert.ToInt32(input["mode"]); }
		if (input.ContainsKey("minjoinlevel")) { minjoinlevel = System.Convert.ToInt32(input["minjoinlevel"]); }
		if (input.ContainsKey("logo")) { logo = (ClanLogo)input["logo"]; }
		
		UIManager.ShowLoading(true, false, LanguageManager.GetString(149, null));
		GameClientMgr.ChangeJoinMethod(minjoinlevel, mode, logo, slogan, new GameClientMgrCallback(_doneChangeJoinMethod), defferedCallback);
	}
	
	/// <summary>
	/// On success the result and callback go to GetMyClanMemberInfo for a refresh; only failure
	/// calls the callback here.
	/// </summary>
	private static void _doneChangeJoinMethod(ServerResult result, object o, object parm) {
		Debug.Log("_doneChangeJoinMethod: " + result);
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;
		
		UIManager.ShowLoading(false, false, string.Empty);		
		
		DATASET resultDataset = new DATASET();
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_General, result));
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			GetMyClanMemberInfo(resultDataset, Callback);
			break;
		default:
			resultDataset.Add("comparebool", false);
			if (Callback != null) {
				Callback(resultDataset);
			}
			break;
		} 
		
	}
	
	/// <summary>
	/// faction arrives as an int and is cast to the Faction enum. Note that the server call takes
	/// it before currencyType, the reverse of this method's parameter order.
	/// </summary>
	public static void CreateClan(string clanName, string slogan, ClanLogo logo, int currencyType, int faction, System.Action<DATASET> defferedCallback) {
		UIManager.ShowLoading(true, false, LanguageManager.GetString(148, null));

		GameClientMgr.ClanCreate(clanName, slogan, logo, (Faction)faction, currencyType, new GameClientMgrCallback(_doneCreateClan), defferedCallback);
	}
	
	/// <summary>
	/// Translates with the team-system table, as the disband, leave and join handlers do. Success
	/// passes on to GetMyClanMemberInfo; failure calls back directly.
	/// </summary>
	private static void _doneCreateClan(ServerResult result, object o, object parm) {
		Debug.Log("_donecreateClan: " + result);
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;
		
		UIManager.ShowLoading(false, false, string.Empty);		
		
		DATASET resultDataset = new DATASET();
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			GetMyClanMemberInfo(resultDataset, Callback);
			break;
		default:
			resultDataset.Add("comparebool", false);
			if (Callback != null) {
				Callback(resultDataset);
			}
			break;
		} 	
	}
	
	/// <summary>
	/// Needs no input: the action applies to the current player's clan, and the callback travels
	/// through GameClientMgr.
	/// </summary>
	public static void DisbandClan(System.Action<DATASET> defferedCallback) {
		UIManager.ShowLoading(true, false, LanguageManager.GetString(148, null));
		
		GameClientMgr.ClanDisband(new GameClientMgrCallback(_doneDisbandClan), defferedCallback);
	}
	
	/// <summary>
	/// Same flow as creation: the message is set first, then success triggers the clan refresh and
	/// failure returns at once.
	/// </summary>
	private static void _doneDisbandClan(ServerResult result, object o, object parm) {
		Debug.Log("_doneDisbandClan: " + result);
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;
		
		UIManager.ShowLoading(false, false, string.Empty);		
		
		DATASET resultDataset = new DATASET();
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			GetMyClanMemberInfo(resultDataset, Callback);
			break;
		default:
			resultDataset.Add("comparebool", false);
			if (Callback != null) {
				Callback(resultDataset);
			}
			break;
		} 
		
	}
	
	/// <summary>
	/// Leaving takes no arguments beyond the callback.
	/// </summary>
	public static void LeaveClan(System.Action<DATASET> defferedCallback) {
		UIManager.ShowLoading(true, false, LanguageManager.GetString(148, null));
		
		GameClientMgr.ClanLeave(new GameClientMgrCallback(_doneLeaveClan), defferedCallback);
	}
	
	/// <summary>
	/// Success refreshes clan member info through GetMyClanMemberInfo, so the caller sees the
	/// player's state after leaving.
	/// </summary>
	private static void _doneLeaveClan(ServerResult result, object o, object parm) {
		Debug.Log("_doneleaveClan: " + result);
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;
		
		UIManager.ShowLoading(false, false, string.Empty);		
		
		DATASET resultDataset = new DATASET();
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			GetMyClanMemberInfo(resultDataset, Callback);
			break;
		default:
			resultDataset.Add("comparebool", false);
			if (Callback != null) {
				Callback(resultDataset);
			}
			break;
		} 
		
	}
	
	/// <summary>
	/// A missing "clanid" sends 0 as the clan to join.
	/// </summary>
	public static void JoinClan(DATASET input, System.Action<DATASET> defferedCallback) {
		int clanid = 0;
		if (input.ContainsKey("clanid")) { clanid = System.Convert.ToInt32(input["clanid"]); }
		UIManager.ShowLoading(true, false, LanguageManager.GetString(148, null));
		GameClientMgr.JoinClan(clanid, new GameClientMgrCallback(_doneJoinClan), defferedCallback);
	}
	
	/// <summary>
	/// Same pattern as leave and disband; the callback runs here only on failure.
	/// </summary>
	private static void _doneJoinClan(ServerResult result, object o, object parm) {
		Debug.Log("_doneJoinClan: " + result);
		System.Action<DATASET> Callback = null;
		if (parm != null) Callback = (System.Action<DATASET>)parm;
		
		UIManager.ShowLoading(false, false, string.Empty);		
		
		DATASET resultDataset = new DATASET();
		resultDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
		switch (result) {
		case ServerResult.SR_SUCCESS:
			resultDataset.Add("comparebool", true);
			GetMyClanMemberInfo(resultDataset, Callback);
			break;
		default:
			resultDataset.Add("comparebool", false);
			if (Callback != null) {
				Callback(resultDataset);
			}
			break;
		} 
		
	}
	#endregion
	
	#region Clan Ladderboard
	/// <summary>
	/// Shows the overlay with no text, then starts the coroutine by its string name on the
	/// singleton. Unity resolves that name at run time, so renaming _getClanLeaderboard breaks this
	/// call without a compile error. The input dataset is passed on unchanged.
	/// </summary>
	public static void GetClanLeaderboard(DATASET input) {
		UIManager.ShowLoading(true, false, string.Empty);
		APIManager.Instance.StartCoroutine("_getClanLeaderboard", input);
	}
	#endregion
}
