/*
 * Turns UI team actions into team server requests, local membership checks and team chat. Actions
 * with text input read a List<string> from the dataset's "input" entry and validate it. They then
 * either report a failure or call an APIManager method with _onDeferredCallback as its completion
 * handler. Most other request methods pass the incoming DATASET straight through. Local queries
 * read GameClientMgr's cached member info and publish a DATASET by setting OutputParameter before
 * running UIEventDelegate.Execute(CmdDelegateList), so the delegates see the new output. Failures
 * carry "comparebool" false and a "message", which is either "fail" or a LanguageManager string
 * looked up by id. Team chat uses a room named "teamchat" plus the active team's id.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Result;
using System;
using System.Collections.Generic;
using UnityEngine;


public class UIActionTeamCommand : UICommands
{
    public UIActionTeamCommand()
    {
    }

    /// <summary>
    /// Input layout: [0] team name, [1] join mode, [2..4] logo foreground, background and frame.
    /// For example, ["Alpha","1","4","2","7"] sends mode 1 and logo 4/2/7, while ["Alpha"] sends
    /// OPEN and a default TeamLogo. A parm that is not a DATASET sends and publishes nothing.
    /// </summary>
    public void CreateTeam(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET dataset = (DATASET)parm;

            List<string> list = new List<string>();
            if (dataset.ContainsKey("input") && dataset["input"] is List<string>)
            {
                list = (List<string>)dataset["input"];
            }

            // Shared failure dataset for the three checks below. Each check sets "message" and
            // publishes through OutputParameter, not through the deferred callback.
            DATASET error = new DATASET();
            error.Add("comparebool", false);
            error.Add("message", "fail");

            if (list.Count < 1)
            {
                OutputParameter = error;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }
            // Length counts UTF-16 code units. For the message, '#' and a one-element list holding
            // the limit are passed as arguments to LanguageManager.GetString. The maximum is
            // checked only once the minimum passes, so a name reports at most one length failure.
            if (list[0].Length < ConfigManager.MinTeamnameLength)
            {
                List<string> extractedTextList = new List<string>();
                extractedTextList.Add(ConfigManager.MinTeamnameLength.ToString());

                error["message"] = LanguageManager.GetString(561, new object[]
				{
					'#', extractedTextList
				});
                OutputParameter = error;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }
            if (list[0].Length > ConfigManager.MaxTeamnameLength)
            {
                List<string> extractedTextList2 = new List<string>();
                extractedTextList2.Add(ConfigManager.MaxTeamnameLength.ToString());

                error["message"] = LanguageManager.GetString(562, new object[]
				{
					'#', extractedTextList2
				});
                OutputParameter = error;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }

            // 新建战队
            TeamMode teammode = TeamMode.OPEN;

            if (list.Count >= 2)
            {
                // A failed parse leaves requiremode at 0, which passes the 0–2 check and is cast
                // as is. Only numbers outside 0–2, such as 3 or -1, keep OPEN.
                int requiremode;
                Int32.TryParse(list[1], out requiremode);

                if (requiremode >= 0 && requiremode <= 2)
                {
                    teammode = (TeamMode)requiremode;
                }
            }

            TeamLogo logo = new TeamLogo();

            // Logo parts are read only when all three are present, so two to four entries leave
            // the default logo. Each unparsable part becomes 0.
            if (list.Count >= 5)
            {
                int foreground;
                Int32.TryParse(list[2], out foreground);

                int background;
                Int32.TryParse(list[3], out background);

                int frame;
                Int32.TryParse(list[4], out frame);

                logo.Foreground = foreground;
                logo.Background = background;
                logo.Frame = frame;
            }
            APIManager.CreateTeam(new DATASET() { { "teamname", list[0] }, { "teammode", teammode }, { "teamlogo", logo }
            }, _onDeferredCallback);
        }
    }


    /// <summary>
    /// comparebool is true only when cached member info exists and its Status is ACTIVE. The result
    /// is published immediately through OutputParameter.
    /// </summary>
    public void IsActiveInTeam()
    {
        DATASET dataset = new DATASET();
        dataset.Add("comparebool", GameClientMgr.GetMyTeamMemberInfo() != null && GameClientMgr.GetMyTeamMemberInfo().Status == TeamMemberStatus.ACTIVE);
        OutputParameter = dataset;
        UIEventDelegate.Execute(CmdDelegateList);
    }

    /// <summary>
    /// Looser than IsActiveInTeam: any status except INACTIVE, INVITED, REQUEST and DISBAND counts,
    /// ACTIVE included. The key is "inteam", not "comparebool".
    /// </summary>
    public void isInTeam(object parm)
    {
        DATASET dataset = new DATASET();
        dataset.Add("inteam", GameClientMgr.GetMyTeamMemberInfo() != null && GameClientMgr.GetMyTeamMemberInfo().Status != TeamMemberStatus.INACTIVE && GameClientMgr.GetMyTeamMemberInfo().Status != TeamMemberStatus.INVITED && GameClientMgr.GetMyTeamMemberInfo().Status != TeamMemberStatus.REQUEST && GameClientMgr.GetMyTeamMemberInfo().Status != TeamMemberStatus.DISBAND);
        OutputParameter = dataset;
        UIEventDelegate.Execute(CmdDelegateList);
    }


    /// <summary>
    /// Cases: a parm that is not a DATASET gives an empty dataset. A missing "teamid" on either
    /// side gives comparebool false only. Different ids give false with comparestatus 0. Equal ids
    /// give true plus my memberstatus and memberrole. Both ids pass through Convert.ToInt32, so the
    /// int 5 and the string "5" match. Not being logged in leaves myInfo empty, hence false.
    /// </summary>
    public void CompareViewingTeamInfoWithMyTeamInfo(object parm)
    {
        DATASET dataset = new DATASET();
        if (parm != null && (parm is DATASET))
        {
            DATASET data = (DATASET)parm;
            DATASET myInfo = new DATASET();
            _getMyTeamMemberInfo(ref myInfo);

            dataset.Add("comparebool", false);

            if (myInfo.ContainsKey("teamid") && data.ContainsKey("teamid"))
            {
                dataset.Add("comparestatus", 0);

                if (Convert.ToInt32(data["teamid"]) == Convert.ToInt32(myInfo["teamid"]))
                {
                    dataset["comparebool"] = true;
                    dataset["comparestatus"] = myInfo["memberstatus"];
                    dataset.Add("comparerole", myInfo["memberrole"]);
                }
            }

        }

        OutputParameter = dataset;
        UIEventDelegate.Execute(CmdDelegateList);
    }
    public void GetMyTeamMemberInfo()
    {
        DATASET dataset = new DATASET();
        _getMyTeamMemberInfo(ref dataset);

        OutputParameter = dataset;
        UIEventDelegate.Execute(CmdDelegateList);
    }
    /// <summary>
    /// Adds nothing when the player is not logged in or has no member info, so callers see that
    /// case as a missing "teamid" key. Role and status are stored as ints.
    /// </summary>
    private void _getMyTeamMemberInfo(ref DATASET result)
    {
        if (GameClientMgr.IsLogin(true))
        {
            var info = GameClientMgr.GetMyTeamMemberInfo();
            if (info != null)
            {
                result.Add("teamid", info.TeamID);
                result.Add("UID", info.MemberID);
                result.Add("memberrole", (int)info.Role);
                result.Add("memberstatus", (int)info.Status);
            }
        }
    }

    public void RefreshMyTeamMemberInfo(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.GetMyTeamMemberInfo(parsed, _onDeferredCallback);
        }
    }

    public void GetTeamInfo(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.GetTeamInfo(parsed, _onDeferredCallback);
        }
    }

    /// <summary>
    /// This API takes its completion handler inside the dataset under "callback". Any existing
    /// callback is replaced with _onDeferredCallback, and the caller's dataset is changed in place.
    /// </summary>
    public void GetPlayerTeamMemberInfo(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            if (!parsed.ContainsKey("callback"))
            {
                parsed.Add("callback", new Action<DATASET>(_onDeferredCallback));
            }
            else
            {
                parsed["callback"] = new Action<DATASET>(_onDeferredCallback);
            }
            APIManager.GetPlayerTeamMemberInfo(parsed);
        }
    }


    /// <summary>
    /// Same data as _getMyTeamMemberInfo but under viewer… keys. It publishes only when logged in
    /// with member info; otherwise no delegate runs.
    /// </summary>
    public void GetViewerTeamMemberInfo()
    {
        if (GameClientMgr.IsLogin(true))
        {
            var info = GameClientMgr.GetMyTeamMemberInfo();
            if (info != null)
            {
                DATASET d = new DATASET();
                d.Add("viewerteamid", info.TeamID);
                d.Add("viewerID", info.MemberID);
                d.Add("viewerrole", (int)info.Role);
                d.Add("viewerstatus", (int)info.Status);

                OutputParameter = d;
                UIEventDelegate.Execute(CmdDelegateList);
            }
        }
    }

    /// <summary>
    /// Needs at least three input entries, read as foreground, background and frame; an unparsable
    /// entry becomes 0. Fewer entries report the string for id 124 through the deferred callback,
    /// whereas CreateTeam publishes its failures via OutputParameter.
    /// </summary>
    public void ChangeTeamLogo(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET data = (DATASET)parm;

            List<string> list = new List<string>();
            if (data.ContainsKey("input") && data["input"] is List<string>)
            {
                list = (List<string>)data["input"];
            }
            if (list.Count < 3)
            {
                _onDeferredCallback(_createFailValidationDataset(124));
                return;
            }


            int foreground;
            Int32.TryParse(list[0], out foreground);

            int background;
            Int32.TryParse(list[1], out background);

            int frame;
            Int32.TryParse(list[2], out frame);
            TeamLogo logo = new TeamLogo();

            logo.Foreground = foreground;
            logo.Background = background;
            logo.Frame = frame;

            var d = new DATASET();
            d.Add("foreground", logo.Foreground);
            d.Add("background", logo.Background);
            d.Add("frame", logo.Frame);

            // The request sends d, which carries the parsed logo.
            APIManager.ChangeTeamLogo(d, _onDeferredCallback);

        }
    }
    public void ChangeJoinMethod(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET data = (DATASET)parm;

            List<string> list = new List<string>();
            if (data.ContainsKey("input") && data["input"] is List<string>)
            {
                list = (List<string>)data["input"];
            }

            if (list.Count < 1)
            {
                _onDeferredCallback(_createFailValidationDataset(124));
                return;
            }
            DATASET d = new DATASET();
            int mode = 0;
            // When list[0] is not an integer, the "mode" key is left out, but the request is still
            // sent with the empty dataset.
            if (Int32.TryParse(list[0], out mode))
            {
                d.Add("mode", mode);
            }
            APIManager.ChangeJoinTeamMethod(d, _onDeferredCallback);

        }
    }
    /// <summary>
    /// parm is ignored; the request carries only the callback.
    /// </summary>
    public void DisbandTeam(object parm)
    {
        APIManager.DisbandTeam(_onDeferredCallback);
    }

    public void LeaveTeam(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.LeaveTeam(parsed, _onDeferredCallback);
        }
    }

    public void JoinTeam(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.JoinTeam(parsed, _onDeferredCallback);
        }
    }

    public void InviteToTeam(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.TeamInvite(parsed, _onDeferredCallback);
        }
    }

    public void AcceptJoinRequest(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.TeamAcceptJoinRequest(parsed, _onDeferredCallback);
        }
    }

    public void RejectJoinRequest(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.TeamRejectJoinRequest(parsed, _onDeferredCallback);
        }
    }

    public void TeamPromoteLeader(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.TeamPromoteLeader(parsed, _onDeferredCallback);
        }
    }

    public void TeamKick(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.TeamKick(parsed, _onDeferredCallback);
        }
    }

    /// <summary>
    /// Only the minimum length is enforced here. A keyword longer than MaxTeamnameLength is still
    /// sent.
    /// </summary>
    public void TeamSearch(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET data = (DATASET)parm;

            List<string> list = new List<string>();
            if (data.ContainsKey("input") && data["input"] is List<string>)
            {
                list = (List<string>)data["input"];
            }

            // 检查条件
            if (list.Count < 1)
            {
                _onDeferredCallback(_createFailValidationDataset(124));
                return;
            }
            string str = list[0];
            // The null/empty test matters because the input list may hold a null string, and
            // reading Length on it would throw.
            if (string.IsNullOrEmpty(str) || str.Length < ConfigManager.MinTeamnameLength)
            {
                var inserted = new List<string>();
                inserted.Add(ConfigManager.MinTeamnameLength.ToString());
                _onDeferredCallback(_createFailValidationDataset(132, new object[] { '#', inserted }));
                return;
            }

            APIManager.TeamSearch(new DATASET() { { "keyword", str } }, _onDeferredCallback);
        }
    }

    public void GetRecommendedTeamList(object parm)
    {
        APIManager.GetRecommendedTeamList(_onDeferredCallback);
    }

    public void GetTeamPendingList(object parm)
    {
        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.GetTeamPendingList(parsed, _onDeferredCallback);
        }
    }

    public void GetTeamRank(object parm)
    {

        if (parm != null && (parm is DATASET))
        {
            DATASET parsed = (DATASET)parm;
            APIManager.GetTeamRank(parsed, _onDeferredCallback);
        }
    }

    /// <summary>
    /// Returns -1 when not logged in, without member info, or with any status but ACTIVE.
    /// _getMyTeamChatRoomName treats -1 as "no team chat".
    /// </summary>
    private int _getMyTeamId()
    {
        if (GameClientMgr.IsLogin(true))
        {
            var info = GameClientMgr.GetMyTeamMemberInfo();
            if (info != null && info.Status == TeamMemberStatus.ACTIVE)
            {
                return info.TeamID;
            }
        }
        return -1;
    }

    /// <summary>
    /// Team id 42 gives "teamchat42".
    /// </summary>
    private string _teamIDToTeamChatRoomName(int teamID)
    {
        return "teamchat" + teamID.ToString();
    }

    private string _getMyTeamChatRoomName()
    {
        var teamid = _getMyTeamId();
        if (teamid != -1)
        {
            return _teamIDToTeamChatRoomName(teamid);
        }
        return null;
    }


    #region Team Chat
    /// <summary>
    /// Does nothing unless the player is an active team member. The join result arrives in
    /// JoinTeamChatCallback.
    /// </summary>
    public void JoinTeamChat(object parm)
    {
        var name = _getMyTeamChatRoomName();
        if (name != null)
        {
            GameClientMgr.JoinRoom(name, JoinTeamChatCallback, null);
        }
    }

    /// <summary>
    /// Only failure is reported, so nothing reaches the UI when the join succeeds.
    /// </summary>
    private void JoinTeamChatCallback(ServerResult result, object o, object parm)
    {
        if (result == ServerResult.FAIL)
        {
            DATASET error = new DATASET();
            error.Add("comparebool", false);
            error.Add("message", "fail");
            _onDeferredCallback(error);
        }
    }

    public void ExitTeamChat(object parm)
    {
        var name = _getMyTeamChatRoomName();
        if (name != null)
        {
            GameClientMgr.ExitRoom(name, ExitTeamChatCallback, null);
        }
    }

    private void ExitTeamChatCallback(ServerResult result, object o, object parm)
    {

    }

    /// <summary>
    /// Does nothing without an active team or a DATASET parm. A DATASET whose first input entry is
    /// missing or empty reports "fail" instead of sending.
    /// </summary>
    public void SendTeamChatMessage(object parm)
    {
        var name = _getMyTeamChatRoomName();
        if (name != null && parm != null && parm is DATASET)
        {
            var d = parm as DATASET;

            string msg = null;
            if (d.ContainsKey("input") && d["input"] is List<string>)
            {
                var list = (List<string>)d["input"];
                if (list.Count > 0 && !string.IsNullOrEmpty(list[0]))
                {
                    msg = list[0];
                }
            }


            if (msg != null)
            {
                GameClientMgr.SendRoomMessage(name, msg, SendTeamChatMessageCallback, null);
            }
            else
            {
                DATASET error = new DATASET();
                error.Add("comparebool", false);
                error.Add("message", "fail");
                _onDeferredCallback(error);
            }

        }
    }

    /// <summary>
    /// comparebool is true only for ServerResult.SUCCESS; any other result reports false.
    /// </summary>
    private void SendTeamChatMessageCallback(ServerResult result, object o, object parm)
    {
        DATASET d = new DATASET();
        d.Add("comparebool", result == ServerResult.SUCCESS);
        _onDeferredCallback(d);
    }

    /// <summary>
    /// Builds one DATASET per log entry and hands _onDeferredCallback a dataset whose "list" holds
    /// them. The list is empty when there is no active team or no log for the room.
    /// </summary>
    public void GetTeamChatRoomLog()
    {
        List<DATASET> list = new List<DATASET>();
        var name = _getMyTeamChatRoomName();

        if (name != null)
        {
            if (GameClientMgr.serverMgr.RoomLog.ContainsKey(name))
            {
                ChatInfo chatInfo = GameClientMgr.serverMgr.RoomLog[name];

                List<ChatLogEntry> chatLog = chatInfo.ChatLog;

                if (chatLog != null)
                {

                    // Declared outside the loop, but both branches set all three on every pass, so
                    // nothing carries over from the previous message.
                    string nickname = String.Empty;
                    // A teammate missing from the friend list is shown with portrait 0.
                    int portrait = 0;
                    bool isMyself = false;

                    for (int i = 0; i < chatLog.Count; i++)
                    {
                        DATASET msg = new DATASET();

                        var myBattleTag = GameClientMgr.GetMyProfileInfo().BattleTag;

                        // Drops the room name plus one following character from the sender. For
                        // room "teamchat42", Substring(11) keeps the rest, which is compared with
                        // the player's battle tag.
                        var msgOwner = chatLog[i].Sender.Substring(name.Length + 1);  //the part after teamchat

                        if (msgOwner == myBattleTag)
                        {
                            // the message is from me.
                            isMyself = true;
                            nickname = LanguageManager.GetString(APIManager.Instance.MSGID_Me);
                            portrait = GameClientMgr.GetMyProfileInfo().Portrait;
                        }
                        else
                        {
                            // the message is from my teammate.
                            isMyself = false;
                            nickname = msgOwner;
                            portrait = 0;
                            var d = GameClientMgr.GetFriendList();

                            // Linear search of the friend list by battle tag for each message. A
                            // teammate who is not found keeps the raw tag as nickname.
                            foreach (ProfileInfo f in d.Values)
                            {
                                if (f.BattleTag == msgOwner)
                                {
                                    nickname = f.Nickname;
                                    portrait = f.Portrait;
                                    break;
                                }
                            }
                        }

                        // "sprite" is added only when the first repo row has one, so consumers
                        // must allow it to be absent.
                        var portraitSpriteRepo = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, portrait);

                        if (portraitSpriteRepo.Count > 0 && portraitSpriteRepo[0].ContainsKey("sprite"))
                        {
                            msg.Add("sprite", portraitSpriteRepo[0]["sprite"]);
                        }

                        msg.Add("nickname", nickname);
                        msg.Add("chatmsg", chatLog[i].Message);
                        msg.Add("timestamp", chatLog[i].TimeStamp);
                        msg.Add("ismyself", isMyself);


                        list.Add(msg);
                    }
                }

            }
        }

        DATASET listDataset = new DATASET();
        listDataset.Add("list", list);
        _onDeferredCallback(listDataset);
    }

    #endregion

    #region Private functions

    /// <summary>
    /// Failure shape for the deferred-callback paths: comparebool false plus the LanguageManager
    /// text for id, with parm passed through as that lookup's arguments.
    /// </summary>
    private DATASET _createFailValidationDataset(int id, object parm = null)
    {
        return new DATASET() { { "comparebool", false }, { "message", LanguageManager.GetString(id, parm) } };
    }
    #endregion
}
