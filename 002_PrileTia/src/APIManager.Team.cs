/*
 * Turns team and leaderboard requests made through GameClientMgr into DATASET-based calls for UI
 * code, and turns their replies back into DATASETs. Most public methods read optional keys from an
 * input DATASET, show a loading indicator and send the request with a private _done handler,
 * passing the caller's callback as the opaque parameter. The handler hides the indicator, builds a
 * DATASET holding "comparebool", "message" and any converted data, and invokes the callback. On
 * success, create, disband, leave and join chain into GetMyTeamMemberInfo, so their callback fires
 * only after a follow-up member-info request completes. Two shared converters flatten team and
 * member objects, looking up portrait sprites through RepoManager.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using PrileTia.Nornelia;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

public partial class APIManager : MonoBehaviour {

    /// <summary>
    /// Handles the reply to a boss leaderboard request. _callbackParam may be a DATASET carrying
    /// "callback" and "leaderboardkeys"; anything else leaves both at their defaults, an empty key
    /// array and no callback.
    /// </summary>
    private static void GetBossLeaderboardCallback(ServerResult result, object obj, object _callbackParam = null) {
        Action<DATASET> callback = null;
        // Starts empty rather than null so the Length check below works when no keys were
        // supplied.
        int[] leaderboardkeys = new int[0];
        if (_callbackParam != null && _callbackParam is DATASET) {
            DATASET _myDataset = (DATASET)_callbackParam;
            if (_myDataset.ContainsKey("callback")) {
                callback = ((Action<DATASET>)_myDataset["callback"]);
            }
            if (_myDataset.ContainsKey("leaderboardkeys")) {
                leaderboardkeys = ((int[])_myDataset["leaderboardkeys"]);
            }
        }

        DATASET dataset = new DATASET();
        List<BossLeaderboardEntry> entries = (List<BossLeaderboardEntry>)obj;

        // Entries are cached only when exactly one key was requested, and before the result is
        // checked, so the cache receives whatever obj held for any result.
        if(leaderboardkeys.Length == 1 ) {
            LeaderboardManager.CacheBossLeaderboard(leaderboardkeys[0], entries);
        }

        // Only OPERATION_OK produces a "list"; every other result gives comparebool false and no
        // list key, so consumers must check comparebool before reading "list".
        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);

                List<DATASET> list = new List<DATASET>();
                if(entries != null) {
                    for (int i = 0; i < entries.Count; i++) {
                        DATASET newList = new DATASET();
                        // "index" is the 1-based row position in the returned order, independent
                        // of the server-reported rank.
                        newList.Add("index", i + 1);

                        // A rank at int.MaxValue is shown as the display string "> 1000" instead
                        // of a number, so "rank" may hold either an int or a string.
                        if(entries[i].Rank >= int.MaxValue) {
                            newList.Add("rank", "> 1000");
                        } else {
                            newList.Add("rank", entries[i].Rank);
                        }
                        
                        newList.Add("UID", entries[i].UId.ToString());
                        newList.Add("nickname", entries[i].Name);
                        newList.Add("damage", entries[i].Damaged);
                        newList.Add("totalMatch", entries[i].TotalMatch);

                        int chng = entries[i].RankChange;
                        // Positive changes get an explicit plus sign and others keep their own
                        // sign: 3 becomes "+3", -2 stays "-2", and 0 is "0".
                        string rchng = (chng > 0) ? "+" + chng.ToString() : chng.ToString();
                        newList.Add("rankchange", rchng);

                        // The portrait id is looked up in the portrait repository; "sprite" and
                        // "portraitid" are added only when the first returned row has a sprite, so
                        // either key may be missing.
                        List<DATASET> spritedatasets = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, entries[i].PortraitId);
                        if (spritedatasets.Count > 0 && spritedatasets[0].ContainsKey("sprite")) {
                            newList.Add("sprite", spritedatasets[0]["sprite"]);
                            newList.Add("portraitid", entries[i].PortraitId);
                        }
                        newList.Add("netwin", entries[i].PortraitId);

                        // Splits a duration in seconds into zero-padded minutes and seconds: 125
                        // gives 2 minutes and 5 seconds, formatted as "02:05". Minutes are not
                        // capped, so 6000 seconds gives "100:00".
                        int duration = entries[i].Duration;
                        int duration_mins = duration / 60;
                        int duration_secs = duration - duration_mins * 60;
                        newList.Add("duration", ((duration_mins < 10) ? "0" : "") + duration_mins + ":" + ((duration_secs < 10) ? "0" : "") + duration_secs);

                        list.Add(newList);
                    }
                }
                dataset.Add("list", list);

                break;

            // Something else bad happened that I haven't identified
            default:
                dataset.Add("comparebool", false);
                break;
        }

        // The message is always added, whatever the result, translated against the boss
        // leaderboard API's code table.
        dataset.Add("message", TranslateResultCodeToString(Instance.API_Get_Boss_Leaderboard, result));
        // Delegate.Target is null for delegates bound to static methods, so such callbacks are not
        // invoked here; only instance-method callbacks receive the dataset.
        if (callback != null && callback.Target != null)
            callback(dataset);
    }

    /// <summary>
    /// Reads the team name, mode and logo from input, each falling back to a default when the key
    /// is absent. "teammode" must hold a boxed int because it is unboxed with a direct cast, and
    /// "teamlogo" must hold a TeamLogo.
    /// </summary>
    public static void CreateTeam(DATASET input, Action<DATASET> defferedCallback) {
        string teamname = string.Empty;
        TeamMode teammode = TeamMode.TEAM_NOT_LOCKED;
        TeamLogo teamlogo = new TeamLogo();

        if (input.ContainsKey("teamname")) {
            teamname = (string)input["teamname"];
        }

        if (input.ContainsKey("teammode")) {
            teammode = (TeamMode)((int)input["teammode"]);
        }

        if (input.ContainsKey("teamlogo")) {
            teamlogo = (TeamLogo)input["teamlogo"];
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        // The caller's callback travels as the request's opaque parameter and comes back as parm
        // in _doneCreateTeam.
        GameClientMgr.CreateTeam(teamname, teammode, teamlogo, _doneCreateTeam, defferedCallback);
    }

    /// <summary>
    /// Completes team creation. On success the dataset is not returned at once but passed to
    /// GetMyTeamMemberInfo, which shows the loading indicator again and calls back with this same
    /// dataset after the member-info request finishes.
    /// </summary>
    private static void _doneCreateTeam(ServerResult result, object o, object parm) {
        Debug.Log("_doneCreateTeam" + result);
        Action<DATASET> deferredCallback = null;
        if (parm != null)
            deferredCallback = (Action<DATASET>)parm;

        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();

        // The message is added before branching so both the immediate failure callback and the
        // chained success path carry it.
        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);

                GetMyTeamMemberInfo(dataset, deferredCallback);
                break;

            default:
                dataset.Add("comparebool", false);
                if (deferredCallback != null)
                    deferredCallback(dataset);
                break;
        }
    }

    /// <summary>
    /// Requests one team's details. A missing "teamid" sends 0; Convert.ToInt32 accepts any
    /// convertible numeric or string value.
    /// </summary>
    public static void GetTeamInfo(DATASET input, Action<DATASET> deferredCallback) {
        int teamid = 0;

        if (input.ContainsKey("teamid")) {
            teamid = Convert.ToInt32(input["teamid"]);
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(149));
        GameClientMgr.GetTeamInfo(teamid, _doneGetTeamInfo, deferredCallback);
    }

    /// <summary>
    /// Builds the team-info reply. Success with a null obj still reports comparebool false, so a
    /// true result always comes with the converted team fields and "list".
    /// </summary>
    private static void _doneGetTeamInfo(ServerResult result, object obj, object parm) {
        Action<DATASET> deferredCallback = null;
        if(parm != null)
            deferredCallback = (Action<DATASET>)parm;

        UIManager.ShowLoading(false, false, string.Empty);

        DATASET dataset = new DATASET();

        switch (result) {
            case ServerResult.OPERATION_OK:
                if(obj != null) {
                    TeamInfo teamInfo = (TeamInfo)obj;
                    Debug.Log("_doneGetTeamInfo Success");

                    // The converter writes its keys straight into this dataset, so team fields sit
                    // at top level beside comparebool and message.
                    _ConvertTeamInfoToDATASET(ref teamInfo, ref dataset);

                    dataset.Add("comparebool", true);
                } else {
                    dataset.Add("comparebool", false);
                }

                break;

            default:
                dataset.Add("comparebool", false);
                break;
        }

        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        if(deferredCallback != null)
            deferredCallback(dataset);
    }

    /// <summary>
    /// Flattens a TeamInfo into teamDataset using indexer assignment, so existing keys are
    /// overwritten rather than duplicated; the search and recommended-list handlers reuse it for
    /// each team. The enum Mode is stored as its int value.
    /// </summary>
    private static void _ConvertTeamInfoToDATASET(ref TeamInfo teamInfo, ref DATASET teamDataset) {
        teamDataset["teamid"] = teamInfo.ID;
        teamDataset["name"] = teamInfo.Name;
        teamDataset["membercount"] = teamInfo.MemCount;
        teamDataset["maxmembercount"] = teamInfo.MaxMemCount;
        teamDataset["netwin"] = teamInfo.NetWin;
        teamDataset["lose"] = teamInfo.Lose;
        teamDataset["win"] = teamInfo.Win;
        teamDataset["leaderid"] = teamInfo.LeaderID;
        teamDataset["leadername"] = teamInfo.LeaderBattleTag;
        teamDataset["mode"] = (int)teamInfo.Mode;

        List<TeamMemberInfo> teamMembers = teamInfo.TeamMembers;
        List<DATASET> list = new List<DATASET>();
        // A null member list yields an empty "list" rather than no key, so readers can always
        // iterate it.
        if(teamMembers != null) {
            for (int i = 0; i < teamMembers.Count; i++) {
                DATASET newList = new DATASET();

                newList.Add("index", i + 1);
                // "rank" here is just the 1-based position in the server's member order, the same
                // value as "index".
                newList.Add("rank", i + 1);
                newList.Add("UID", teamMembers[i].MemberID);
                newList.Add("battletag", teamMembers[i].BattleTag);
                newList.Add("memberstatus", (int)teamMembers[i].Status);
                newList.Add("memberrole", (int)teamMembers[i].Role);
                newList.Add("userlose", teamMembers[i].Lose);
                newList.Add("userwin", teamMembers[i].Win);
                newList.Add("usernetwin", teamMembers[i].NetWin);
                newList.Add("teamid", teamMembers[i].TeamID);

                // "portrait" is added only when the repository returns a row carrying a sprite, so
                // UI code must handle its absence.
                List<DATASET> spriteDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, teamMembers[i].Portrait);
                if (spriteDataset.Count > 0 && spriteDataset[0].ContainsKey("sprite")) {
                    newList.Add("portrait", spriteDataset[0]["sprite"]);
                }

                list.Add(newList);
            }
        }
        teamDataset["list"] = list;
    }

    /// <summary>
    /// Looks up another player's team membership; the whole input DATASET is passed on as the
    /// callback parameter, so its "popupid" or "callback" key decides where the result goes.
    /// </summary>
    public static void GetPlayerTeamMemberInfo(DATASET input) {
        long uid = 0;

        if (input.ContainsKey("UID")) {
            uid = Convert.ToInt64(input["UID"]);
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetUserInfo(uid, GameClientMgr.CallbackType.CBT_GET_USER_TEAMMEMBERINFO, _doneGetPlayerTeamMemberInfo, input);
    }

    /// <summary>
    /// Only OPERATION_OK is handled; any other result just hides the loading indicator, and no
    /// popup or callback is triggered.
    /// </summary>
    private static void _doneGetPlayerTeamMemberInfo(ServerResult result, object obj, object parm = null) {
        
        switch (result) {
            case ServerResult.OPERATION_OK:
                TeamMemberInfo teamMemberInfo = (TeamMemberInfo)obj;
                Debug.Log("_doneGetPlayerTeamMemberInfo Success");

                // parm is cast without a check, so this path expects the DATASET that
                // GetPlayerTeamMemberInfo passed in.
                DATASET passedParm = (DATASET)parm;
                DATASET callbackDataset = new DATASET();

                // A null member object means the player is in no team; "isinteam" records that and
                // no member fields are added.
                if(teamMemberInfo != null) {
                    callbackDataset.Add("isinteam", true);
                    _ConvertTeamMemberInfoToDATASET(ref teamMemberInfo, ref callbackDataset);
                }else {
                    callbackDataset.Add("isinteam", false);
                }

                // A "popupid" takes precedence: the popup receives the original input DATASET, not
                // callbackDataset, and any "callback" key is then ignored. The id is parsed from
                // its string form, so it may be stored as any type whose ToString is an integer.
                int popupid = 0;
                if (passedParm.ContainsKey("popupid")) {
                    popupid = int.Parse(passedParm["popupid"].ToString());
                    UIActionManager.ShowPopup(popupid, passedParm);                    
                } else if (parm != null && parm is DATASET && passedParm.ContainsKey("callback")) {
                    Action<DATASET> callback = null;
                    callback = (Action<DATASET>)passedParm["callback"];
                    if (callback != null)
                        callback(callbackDataset);
                }                

                break;
        }

        // The loading indicator is hidden after the popup or callback runs, and on every result.
        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Packs the caller's dataset and callback into one DATASET so both survive the round trip
    /// through the request's single opaque parameter.
    /// </summary>
    public static void GetMyTeamMemberInfo(DATASET input, Action<DATASET> deferredCallback) {
        DATASET deferredData = new DATASET();
        deferredData.Add("input", input);
        deferredData.Add("callback", deferredCallback);

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetMyTeamMemberInfo(_doneGetMyTeamMemberInfo, deferredData);
    }

    /// <summary>
    /// The member-info reply object and the result code are not read; once the request completes,
    /// the stored input dataset is handed unchanged to the stored callback, and it is skipped only
    /// when either part is missing or of the wrong type.
    /// </summary>
    private static void _doneGetMyTeamMemberInfo(ServerResult result, object o, object parm) {
        UIManager.ShowLoading(false, false, string.Empty);

        if (parm != null && parm is DATASET) {
            DATASET deferredData = (DATASET)parm;
            if(deferredData.ContainsKey("input") && deferredData.ContainsKey("callback")) {
                object input = deferredData["input"];
                object callback = deferredData["callback"];

                if(input != null && input is DATASET && callback != null && callback is Action<DATASET>) {
                    DATASET dataset = (DATASET)input;
                    Action<DATASET> deferredCallback = (Action<DATASET>)callback;
                    deferredCallback(dataset);
                }
            }
        }
    }

    /// <summary>
    /// Writes member fields into teamMemberDataset by indexer, overwriting any existing keys, and
    /// converts the join date to a local short date string.
    /// </summary>
    private static void _ConvertTeamMemberInfoToDATASET(ref TeamMemberInfo memberInfo, ref DATASET teamMemberDataset) {
        teamMemberDataset["battletag"] = memberInfo.BattleTag;
        teamMemberDataset["teamid"] = memberInfo.TeamID;
        teamMemberDataset["nickname"] = memberInfo.Nickname;
        teamMemberDataset["UID"] = memberInfo.MemberID;
        teamMemberDataset["memberrole"] = (int)memberInfo.Role;
        teamMemberDataset["memberstatus"] = (int)memberInfo.Status;
        teamMemberDataset["netwin"] = memberInfo.NetWin;
        teamMemberDataset["lose"] = memberInfo.Lose;
        teamMemberDataset["win"] = memberInfo.Win;
        teamMemberDataset["datejoined"] = Helper.ConvertToLocalTime(memberInfo.DateJoined).ToShortDateString();

        // "dateleft" is written only when a leave date exists, so its absence means the member has
        // not left.
        if(memberInfo.DateLeft != null) {
            teamMemberDataset["dateleft"] = Helper.ConvertToLocalTime(memberInfo.DateLeft.Value).ToShortDateString();
        }

        List<DATASET> spriteDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, memberInfo.Portrait);
        if (spriteDataset.Count > 0 && spriteDataset[0].ContainsKey("sprite")) {
            teamMemberDataset["portrait"] = spriteDataset[0]["sprite"];
        }

        // Team summary fields go into a nested "teaminfobase" DATASET when present. Here "mode"
        // keeps the enum value itself, whereas _ConvertTeamInfoToDATASET stores the mode as an
        // int.
        if(memberInfo.TeamInfoBase != null) {
            DATASET teamInfoBase = new DATASET();
            teamInfoBase.Add("teamid", memberInfo.TeamInfoBase.ID);
            teamInfoBase.Add("battletag", memberInfo.TeamInfoBase.LeaderBattleTag);
            teamInfoBase.Add("leaderid", memberInfo.TeamInfoBase.LeaderID);
            teamInfoBase.Add("logo", memberInfo.TeamInfoBase.Logo);
            teamInfoBase.Add("lose", memberInfo.TeamInfoBase.Lose);
            teamInfoBase.Add("maxmembercount", memberInfo.TeamInfoBase.MaxMemCount);
            teamInfoBase.Add("membercount", memberInfo.TeamInfoBase.MemCount);
            teamInfoBase.Add("mode", memberInfo.TeamInfoBase.Mode);
            teamInfoBase.Add("name", memberInfo.TeamInfoBase.Name);
            teamInfoBase.Add("netwin", memberInfo.TeamInfoBase.NetWin);
            teamInfoBase.Add("win", memberInfo.TeamInfoBase.Win);

            teamMemberDataset.Add("teaminfobase", teamInfoBase);
        }
    }

    /// <summary>
    /// Each logo part defaults to -1 when its key is absent; the request is sent only when all
    /// three are zero or greater.
    /// </summary>
    public static void ChangeTeamLogo(DATASET input, Action<DATASET> deferredCallback) {
        int background = -1;

        if (input.ContainsKey("background")) {
            background = Convert.ToInt32(input["background"]);
        }

        int foreground = -1;

        if (input.ContainsKey("foreground")) {
            foreground = Convert.ToInt32(input["foreground"]);
        }

        int frame = -1;
        if (input.ContainsKey("frame")) {
            frame = Convert.ToInt32(input["frame"]);
        }

        // When any part is missing or negative, nothing is sent, no loading indicator appears and
        // deferredCallback is never called, so callers get no reply at all.
        if(background >= 0 && foreground >=0 && frame >= 0) {
            UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
            GameClientMgr.TeamChangeLogo(new TeamLogo() { Background = background, Foreground = foreground, Frame = frame }, _doneChangeTeamLogo, deferredCallback);
        }
    }

    /// <summary>
    /// Reports only success or failure with a translated message; the reply object is not read.
    /// </summary>
    private static void _doneChangeTeamLogo(ServerResult result, object o, object parm) {
        Action<DATASET> deferredCallback = null;
        if (parm != null)
            deferredCallback = (Action<DATASET>)parm;

        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();

        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);
                break;

            default:
                dataset.Add("comparebool", false);
                break;
        }

        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        if (deferredCallback != null)
            deferredCallback(dataset);
    }

    /// <summary>
    /// Unlike CreateTeam, the mode is read with Convert.ToInt32, so any numeric value or numeric
    /// string is accepted; a missing "mode" sends TEAM_NOT_LOCKED.
    /// </summary>
    public static void ChangeJoinTeamMethod(DATASET input, Action<DATASET> defferedCallback) {
        TeamMode teammode = TeamMode.TEAM_NOT_LOCKED;

        if (input.ContainsKey("mode")) {
            teammode = (TeamMode)Convert.ToInt32(input["mode"]);
        }
        Debug.Log("CHANGEJOIMETHOD: mode " + teammode);

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamChangeJoinMethod(teammode, _doneChangeJoinTeamMethod, defferedCallback);
    }

    /// <summary>
    /// Same reply shape as _doneChangeTeamLogo: comparebool plus a team-system message and no data.
    /// </summary>
    private static void _doneChangeJoinTeamMethod(ServerResult result, object o, object parm) {
        Action<DATASET> deferredCallback = null;
        if (parm != null)
            deferredCallback = (Action<DATASET>)parm;

        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();

        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);
                break;

            default:
                dataset.Add("comparebool", false);
                break;
        }

        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        if (deferredCallback != null)
            deferredCallback(dataset);
    }

    /// <summary>
    /// Takes no input; the callback fires either on failure or, on success, after
    /// GetMyTeamMemberInfo completes.
    /// </summary>
    public static void DisbandTeam(Action<DATASET> defferedCallback) {
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamDisband(_doneDisbandTeam, defferedCallback);
    }

    /// <summary>
    /// On success the dataset, already carrying the message, is forwarded through
    /// GetMyTeamMemberInfo before reaching the callback.
    /// </summary>
    private static void _doneDisbandTeam(ServerResult result, object o, object parm) {
        Debug.Log("_doneDisbandTeam: " + result);
        Action<DATASET> deferredCallback = null;
        if (parm != null)
            deferredCallback = (Action<DATASET>)parm;

        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();

        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);

                GetMyTeamMemberInfo(dataset, deferredCallback);
                break;

            default:
                dataset.Add("comparebool", false);
                if (deferredCallback != null)
                    deferredCallback(dataset);
                break;
        }
    }

    /// <summary>
    /// The loading indicator is shown before the input is read; a missing "teamid" sends 0.
    /// </summary>
    public static void LeaveTeam(DATASET input, Action<DATASET> defferedCallback) {
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));

        int teamid = 0;
        if (input.ContainsKey("teamid")) {
            teamid = Convert.ToInt32(input["teamid"]);
        }

        GameClientMgr.TeamLeave(teamid, _doneLeaveTeam, defferedCallback);
    }

    /// <summary>
    /// Follows the same pattern as _doneDisbandTeam: failure calls back at once, and success calls
    /// back after the member-info request.
    /// </summary>
    private static void _doneLeaveTeam(ServerResult result, object o, object parm) {
        Action<DATASET> deferredCallback = null;
        if (parm != null)
            deferredCallback = (Action<DATASET>)parm;

        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();

        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);

                GetMyTeamMemberInfo(dataset, deferredCallback);
                break;

            default:
                dataset.Add("comparebool", false);
                if (deferredCallback != null)
                    deferredCallback(dataset);
                break;
        }
    }

    /// <summary>
    /// Sends a join request for "teamid", or 0 when the key is absent.
    /// </summary>
    public static void JoinTeam(DATASET input, Action<DATASET> defferedCallback) {
        int teamid = 0;

        if (input.ContainsKey("teamid")) {
            teamid = Convert.ToInt32(input["teamid"]);
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.JoinTeam(teamid, _doneJoinTeam, defferedCallback);
    }

    /// <summary>
    /// On success the member-info request runs first, so the callback's dataset arrives only once
    /// that round trip ends.
    /// </summary>
    private static void _doneJoinTeam(ServerResult result, object o, object parm) {
        Debug.Log("_doneJoinTeam: " + result);
        Action<DATASET> deferredCallback = null;
        if (parm != null)
            deferredCallback = (Action<DATASET>)parm;

        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();

        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);

                GetMyTeamMemberInfo(dataset, deferredCallback);
                break;

            default:
                dataset.Add("comparebool", false);
                if (deferredCallback != null)
                    deferredCallback(dataset);
                break;
        }
    }

    /// <summary>
    /// The "UID" value is converted to int and sent as the TeamInvite argument; a missing key sends
    /// 0.
    /// </summary>
    public static void TeamInvite(DATASET Input, Action<DATASET> deferredCallback) {
        int teamid = 0;

        if (Input.ContainsKey("UID")) {
            teamid = Convert.ToInt32(Input["UID"]);
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamInvite(teamid, _doneTeamInvite, deferredCallback);
    }

    /// <summary>
    /// The callback parameter is cast without a null check; a null parm yields a null delegate,
    /// which is then skipped.
    /// </summary>
    private static void _doneTeamInvite(ServerResult result, object obj, object _callbackParam = null) {
        UIManager.ShowLoading(false, false, string.Empty);

        DATASET dataset = new DATASET();
        Action<DATASET> callback = (Action<DATASET>)_callbackParam;

        Debug.Log("_doneTeamInvite :" + result);
        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);
                break;
            default:
                dataset.Add("comparebool", false);
                break;
        }

        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        if (callback != null)
            callback(dataset);
    }

    /// <summary>
    /// A missing "keyword" searches with an empty string.
    /// </summary>
    public static void TeamSearch(DATASET input, Action<DATASET> deferredCallback) {
        string keyword = string.Empty;
        if (input.ContainsKey("keyword")) {
            keyword = (string)input["keyword"];
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(147));
        GameClientMgr.TeamSearch(keyword, _doneTeamSearch, deferredCallback);
    }

    /// <summary>
    /// The response is cast and its TeamList read before the result is checked, so this code
    /// expects obj to be a SearchTeamResponse on every result.
    /// </summary>
    private static void _doneTeamSearch(ServerResult result, object obj, object parm = null) {
        Action<DATASET> deferredCallback = null;
        if (parm != null)
            deferredCallback = (Action<DATASET>)parm;

        DATASET dataset = new DATASET();
        SearchTeamResponse response = (SearchTeamResponse)obj;
        List<TeamInfo> list_raw = response.TeamList;

        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);
                List<DATASET> list = new List<DATASET>();

                // Each team goes through the shared converter, so search rows carry the same keys
                // as a GetTeamInfo reply, including each team's member "list".
                for (int i = 0; i < list_raw.Count; i++) {
                    TeamInfo teamInfo = list_raw[i];
                    DATASET newList = new DATASET();

                    _ConvertTeamInfoToDATASET(ref teamInfo, ref newList);

                    list.Add(newList);
                }
                dataset.Add("list", list);
                break;

            default:
                dataset.Add("comparebool", false);
                break;
        }

        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        if (deferredCallback != null)
            deferredCallback(dataset);

        // Unlike most handlers here, the indicator is hidden after the callback runs.
        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Starts the coroutine by name with input as its single argument. Its body runs up to yield
    /// break inside StartCoroutine, so the request is sent before the loading indicator is shown on
    /// the next line.
    /// </summary>
    public static void GetTeamLeaderboard(DATASET input) {
        Instance.StartCoroutine("_getTeamLeaderboard", input);
        UIManager.ShowLoading(true, false, string.Empty);
    }

    /// <summary>
    /// Reads the room, optional month, year and season, and the callback from input; month, year
    /// and season stay null when absent.
    /// </summary>
    private IEnumerator _getTeamLeaderboard(DATASET input) {
        Action<DATASET> callback = null;
        int roomid = 0;
        int? month = null;
        int? year = null;
        int? seasonid = null;

        if (input.ContainsKey("roomid")) {
            roomid = Convert.ToInt32(input["roomid"]);
        }
        if (input.ContainsKey("month")) {
            month = Convert.ToInt32(input["month"]);
        }
        if (input.ContainsKey("year")) {
            year = Convert.ToInt32(input["year"]);
        }
        if (input.ContainsKey("seasonid")) {
            seasonid = Convert.ToInt32(input["seasonid"]);
        }
        if (input.ContainsKey("callback")) {
            callback = (Action<DATASET>)input["callback"];
        }

        GameClientMgr.GetTeamLeaderboard(roomid, month, year, seasonid, _doneGetTeamLeaderboard, callback);
        yield break;
    }

    private static void _doneGetTeamLeaderboard(ServerResult result, object obj, object _callbackParam = null) {
        Action<DATASET> callback = null;
        if (_callbackParam != null) {
            callback = (Action<DATASET>)_callbackParam;
        }

        DATASET dataset = new DATASET();
        List<TeamLeaderboardEntry> data = (List<TeamLeaderboardEntry>)obj;

        Debug.Log("_doneGetTeamLeaderboard" + result);

        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);

                List<DATASET> list = new List<DATASET>();

                if (data != null) {
                    for (int i = 0; i < data.Count; i++) {
                        DATASET newList = new DATASET();
                        newList.Add("index", i + 1);
                        // Same display rule as the boss leaderboard: a rank at int.MaxValue
                        // becomes the string "> 1000".
                        if(data[i].Rank >= int.MaxValue) {
                            newList.Add("rank", "> 1000");
                        } else {
                            newList.Add("rank", data[i].Rank);
                        }
                        // Team ids are stored as strings here, whereas _ConvertTeamInfoToDATASET
                        // stores "teamid" as the raw value.
                        newList.Add("teamid", data[i].ID.ToString());
                        newList.Add("name", data[i].Name);
                        newList.Add("win", data[i].Win);
                        newList.Add("loss", data[i].Lose);
                        newList.Add("netwin", data[i].NetWin);
                        newList.Add("membercount", data[i].MemberCount);

                        int chng = data[i].RankChange;
                        // Same sign formatting as the boss leaderboard: 4 becomes "+4", and 0 or
                        // negatives keep their own form.
                        string rchng = (chng > 0) ? "+" + chng.ToString() : chng.ToString();
                        newList.Add("rankchange", rchng);
                        newList.Add("leaderid", data[i].LeaderID);
                        newList.Add("leadername", data[i].LeaderName);

                        newList.Add("level", data[i].Level);
                        newList.Add("maxmembercount", data[i].MaxMemCount);
                        newList.Add("mode", (int)data[i].Mode);

                        list.Add(newList);
                    }
                }

                dataset.Add("list", list);
                break;

            // Something else bad happened that I haven't identified
            default:
                dataset.Add("comparebool", false);
                break;
        }

        // The message is translated against the general leaderboard code table, not the
        // team-system one.
        dataset.Add("message", TranslateResultCodeToString(Instance.API_Get_Leaderboard, result));
        // As in the boss leaderboard handler, callbacks whose Target is null, those bound to
        // static methods, are not invoked.
        if (callback != null && callback.Target != null)
            callback(dataset);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Takes no input; the result rows use the shared team converter's keys.
    /// </summary>
    public static void GetRecommendedTeamList(Action<DATASET> deferredCallback) {
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetRecommendedTeamList(_doneGetRecommendedTeamList, deferredCallback);
    }

    private static void _doneGetRecommendedTeamList(ServerResult result, object obj, object _callbackParam = null) {
        Action<DATASET> callback = null;
        if (_callbackParam != null) {
            callback = (Action<DATASET>)_callbackParam;
        }

        DATASET dataset = new DATASET();
        List<TeamInfo> data = (List<TeamInfo>)obj;

        Debug.Log("_doneGetRecommendedTeamList" + result);

        switch (result) {
            case ServerResult.OPERATION_OK:
                dataset.Add("comparebool", true);

                List<DATASET> list = new List<DATASET>();

                // A null obj on success still yields an empty "list".
                if (data != null) {
                    for (int i = 0; i < data.Count; i++) {
                        TeamInfo teamInfo = data[i];
                        DATASET newList = new DATASET();

                        _ConvertTeamInfoToDATASET(ref teamInfo, ref newList);

                        list.Add(newList);
                    }
                }

                dataset.Add("list", list);
                break;

            // Something else bad happened that I haven't identified
            default:
                dataset.Add("comparebool", false);
                break;
        }

        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        // Static-method callbacks, whose Target is null, are skipped here as well.
        if (callback != null && callback.Target != null)
            callback(dataset);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// The loading indicator is shown before "UID" is read; a missing key sends 0, converted to
    /// int.
    /// </summary>
    public static void GetTeamPendingList(DATASET dataset, Action<DATASET> deferredCallback) {
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));

        int uid = 0;
        if (dataset.ContainsKey("UID")) {
            uid = Convert.ToInt32(dataset["UID"]);
        }

        GameClientMgr.GetTeamPendingList(uid, _doneGetTeamPendingList, deferredCallback);
    }
}
