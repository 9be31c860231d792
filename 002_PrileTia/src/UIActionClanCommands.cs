/*
 * Routes clan UI commands either to local state read from GameClientMgr or to network calls
 * through APIManager. Synchronous queries build a DATASET, assign it to OutputParameter and only
 * then run UIEventDelegate.Execute(CmdDelegateList). Network commands instead hand
 * _onDeferredCallback to APIManager and get their answer later. Most commands that take a
 * parameter act only when it is a DATASET and otherwise do nothing. Text input arrives as a
 * List<string> under input, and a validation failure is reported as comparebool false plus a
 * message, with no request sent. Clan chat uses a room name derived from the member's active clan
 * ID.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Domain.Enum;

public class UIActionClanCommands : UICommands
{
    /// <summary>
    /// Set by CreateClanFaction from the value under ClanFactionKey; it stays 0 until that command
    /// runs.
    /// </summary>
    public int ClanFaction = 0;
    /// <summary>
    /// Set by CreateClanLogo from the value under ClanLogoKey; it stays 0 until that command runs.
    /// </summary>
    public int ClanLogo = 0;

    /// <summary>
    /// Keys that CreateClanFaction and CreateClanLogo look up in their incoming DATASET; both
    /// default to the same key name.
    /// </summary>
    public string ClanFactionKey = "id";
    public string ClanLogoKey ="id";

    /// <summary>
    /// Localized string ID passed to LanguageManager.GetString to build the message CreateClan
    /// reports when its input fails validation.
    /// </summary>
    public int FailToCreateClanMessageId = 857;

// Name: IsInClan
// Input Parameter:
// Output Parameter:
// Need Network Communication:
    public void isInClan(System.Object parm)
    {
        // Unlike IsActiveInClan, any status outside the four excluded ones counts as in a clan,
        // not only ACTIVE.
        DATASET result = new DATASET();
        // The clan member info must exist and its status must not be None, NOT_MEMBER, UNKNOWN or
        // DELETED to count as in a clan.
        result.Add("inclan", GameClientMgr.GetMyClanMemberInfo() != null && GameClientMgr.GetMyClanMemberInfo().Status != ClanMemberStatus.None && GameClientMgr.GetMyClanMemberInfo().Status != ClanMemberStatus.NOT_MEMBER && GameClientMgr.GetMyClanMemberInfo().Status != ClanMemberStatus.UNKNOWN && GameClientMgr.GetMyClanMemberInfo().Status != ClanMemberStatus.DELETED);
        OutputParameter = result;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    // Name: IsActiveInClan
// Input Parameter:
// Output Parameter:
// Need Network Communication:
    public void IsActiveInClan()
    {
        DATASET result = new DATASET();
        // Stricter than isInClan: only an ACTIVE status gives true, and the result is reported
        // under comparebool rather than inclan.
        result.Add("comparebool", GameClientMgr.GetMyClanMemberInfo() != null && GameClientMgr.GetMyClanMemberInfo().Status == ClanMemberStatus.ACTIVE);
        OutputParameter = result;

        UIEventDelegate.Execute(CmdDelegateList);
    }

// GetMyClanMemberInfo
// Input Parameter:
// Output Parameter:
    public void GetMyClanMemberInfo()
    {
        DATASET result = new DATASET();
        // Fills result in place; when the player is not logged in or has no member info, the
        // delegates still run, with an empty DATASET.
        this._getMyClanMemberInfo(ref result);

        OutputParameter = result;
        UIEventDelegate.Execute(CmdDelegateList);
    }

    /// <summary>
    /// Copies the local member record into result and, when present, its clan summary. Nothing is
    /// added when not logged in or when no member info exists, so callers must treat every key as
    /// optional. Enum fields are stored as their int values.
    /// </summary>
    private void _getMyClanMemberInfo(ref DATASET result)
    {
        if (GameClientMgr.IsLogin())
        {
            ClanMemberInfo memberInfo = GameClientMgr.GetMyClanMemberInfo();
            if (memberInfo != null)
            {
                result.Add("clanid", memberInfo.ClanID);
                result.Add("UID", memberInfo.MemberID);
                result.Add("memberrole", (int)memberInfo.Role);
                result.Add("memberstatus", (int)memberInfo.Status);
                result.Add("memberpoint", memberInfo.Point);

                if (memberInfo.ClanInfoBase != null)
                {
                    result.Add("leaderbattletag", memberInfo.ClanInfoBase.LeaderBattleTag);
                    result.Add("leaderid", memberInfo.ClanInfoBase.LeaderID);
                    result.Add("lose", memberInfo.ClanInfoBase.Lose);
                    result.Add("maxmembercount", memberInfo.ClanInfoBase.MaxMemCount);
                    result.Add("membercount", memberInfo.ClanInfoBase.MemCount);
                    result.Add("mode", memberInfo.ClanInfoBase.Mode);
                    result.Add("name", memberInfo.ClanInfoBase.Name);
                    result.Add("netwin", memberInfo.ClanInfoBase.NetWin);
                    result.Add("win", memberInfo.ClanInfoBase.Win);
                    result.Add("slogan", memberInfo.ClanInfoBase.Slogan);
                    result.Add("minjoinlevel", memberInfo.ClanInfoBase.MinJoinLevel);
                    result.Add("faction", (int)memberInfo.ClanInfoBase.Faction);
                    // Logo layers are held as repository IDs. Each one is resolved through the
                    // logo repository, and only the first match's sprite is used. If there is no
                    // entry or no sprite key, logobg or logofg is left out rather than set.
                    List<DATASET> resDataLogoBG = RepoManager.GetRepoData(RepoManager.Instance.LogoRepoID, memberInfo.ClanInfoBase.Logo.Background);
                    if (resDataLogoBG.Count > 0 && resDataLogoBG[0].ContainsKey("sprite"))
                    {
                        result.Add("logobg", resDataLogoBG[0]["sprite"]);
                    }
                    List<DATASET> resDataLogoFG = RepoManager.GetRepoData(RepoManager.Instance.LogoRepoID, memberInfo.ClanInfoBase.Logo.Foreground);
                    if (resDataLogoFG.Count > 0 && resDataLogoFG[0].ContainsKey("sprite"))
                    {
                        result.Add("logofg", resDataLogoFG[0]["sprite"]);
                    }
                }
            }
        }
    }

    // Name: GetPlayerClanInfo
// Input Parameter: {accountid}
// Output Parameter: {teaminfo}
// Need Network Communication: true
    public void GetPlayerClanInfo(System.Object parm)
    {
        // The DATASET is forwarded unchanged and the answer arrives later through
        // _onDeferredCallback; a non-DATASET parm sends nothing and reports nothing.
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            APIManager.GetPlayerClanInfo(datas, _onDeferredCallback);
        }
    }

// Name: GetPlayerClanMemberInfo
// Input Parameter: {teamid}
// Output Parameter: {list}
// Need Network Communication: true
    public void GetPlayerClanMemberInfo(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            // This API takes its callback inside the DATASET under callback rather than as an
            // argument, so the caller's DATASET is changed and keeps that entry afterwards.
            datas["callback"] = new Action<DATASET>(_onDeferredCallback);
            APIManager.GetPlayerClanMemberInfo(datas);
        }
    }

// Name: GetViewerClanMemberInfo
// Input Parameter: {}
// Output Parameter: {viewerclanid, viewerID, viewerrole, viewerstatus}
// Need Network Communication:
    public void GetViewerClanMemberInfo()
    {
        // Gives the same member fields as GetMyClanMemberInfo, but under viewer-prefixed keys.
        // Unlike that method, the delegates do not run at all when the player is not logged in or
        // has no member info.
        if (GameClientMgr.IsLogin())
        {
            DATASET result = new DATASET();
            ClanMemberInfo memberInfo = GameClientMgr.GetMyClanMemberInfo();
            if (memberInfo != null)
            {
                result.Add("viewerclanid", memberInfo.ClanID);
                result.Add("viewerID", memberInfo.MemberID);
                result.Add("viewerrole", (int)memberInfo.Role);
                result.Add("viewerstatus", (int)memberInfo.Status);

                OutputParameter = result;
                UIEventDelegate.Execute(CmdDelegateList);
            }
        }
    }



// Name: ChangeClanLogo
// Input Parameter: {}
// Output Parameter: {}
// Need Network Communication: true
    public void ChangeClanLogo(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            APIManager.ChangeClanLogo(datas, _onDeferredCallback);
        }
    }

// Name: ChangeClanName
// Input Parameter: {}
// Output Parameter: {}
// Need Network Communication: true
    public void ChangeClanName(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            // Starts empty, so a missing or wrongly typed input falls through to the failure
            // branch below.
            List<string> inputResult = new List<string>();
            if (datas.ContainsKey("input") && datas["input"] is List<string>)
            {
                inputResult = (List<string>)datas["input"];
            }

            // Failure result built in advance; it is only used when no name was entered.
            DATASET result = new DATASET();
            result.Add("comparebool", false);
            result.Add("message", "fail");
            if (inputResult.Count < 1)
            {
                OutputParameter = result;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }

            // Only the first input string is sent, under name. Any further entries are ignored,
            // and unlike CreateClan no length check is made here.
            APIManager.ChangeClanName(new DATASET { { "name", inputResult[0] } }, _onDeferredCallback);
        }
    }

// Name: ChangeClanSlogan
// Input Parameter: {}
// Output Parameter: {}
// Need Network Communication: true
    public void ChangeClanSlogan(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            List<string> inputResult = new List<string>();
            if (datas.ContainsKey("input") && datas["input"] is List<string>)
            {
                inputResult = (List<string>)datas["input"];
            }
            DATASET result = new DATASET();
            result.Add("comparebool", false);
            result.Add("message", "fail");
            // An empty list fails here, but an empty first string is still sent as the slogan.
            if (inputResult.Count < 1)
            {
                OutputParameter = result;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }
            APIManager.ChangeClanSlogan(new DATASET { { "slogan", inputResult[0] } }, _onDeferredCallback);
        }
    }

// Name: ChangeJoinMethod
// Input Parameter: {}
// Output Parameter: {}
// Need Network Communication: true
    public void ChangeJoinMethod(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            List<string> inputResult = new List<string>();
            if (datas.ContainsKey("input") && datas["input"] is List<string>)
            {
                inputResult = (List<string>)datas["input"];
            }

            DATASET result = new DATASET();
            result.Add("comparebool", false);
            result.Add("message", "fail");
            // Needs three entries: [0] the minimum join level, [1] the slogan and [2] the mode.
            // With fewer, failure is reported and no request is sent.
            if (inputResult.Count < 3)
            {
                OutputParameter = result;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }

            // Only fields with usable input are added. For example, input ["", "Hi", "1"] with
            // minjoinlevel 5 in the DATASET sends minjoinlevel 5, slogan Hi and mode 1, plus the
            // logo.
            DATASET joinMethod = new DATASET();
            // min join level
            if (inputResult[0].Length > 0)
            {
                joinMethod.Add("minjoinlevel", inputResult[0]);
            }
            else if (datas.ContainsKey("minjoinlevel"))
            {
                // Empty text falls back to the value already held in the DATASET; when neither is
                // present, minjoinlevel is left out.
                joinMethod.Add("minjoinlevel", datas["minjoinlevel"]);
            }

            // slogan
            if (inputResult[1] != null && inputResult[1] != string.Empty)
            {
                joinMethod.Add("slogan", inputResult[1]);
            }

            // mode
            if (inputResult[2] != null)
            {
                // Unlike the slogan, an empty mode string is still sent; only null is skipped.
                joinMethod.Add("mode", inputResult[2]);
            }

            // The logo is always sent. A layer ID missing from the DATASET keeps the ClanLogo
            // default for that layer.
            ClanLogo logo = new ClanLogo();
            if (datas.ContainsKey("logobgid"))
            {
                logo.Background = Convert.ToInt32(datas["logobgid"]);
            }
            if (datas.ContainsKey("logofgid"))
            {
                logo.Foreground = Convert.ToInt32(datas["logofgid"]);
            }

            joinMethod.Add("logo", logo);
            APIManager.ChangeJoinMethod(joinMethod, _onDeferredCallback);
        }
    }

// Name: CreateClanLogo
// Input Parameter: {}
// Output Parameter: {}
// Need Network Communication: false
    public void CreateClanLogo(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            // Stores the chosen value on this instance with no request and no output; a missing
            // key leaves the previous value in place.
            if (datas.ContainsKey(ClanLogoKey))
            {
                ClanLogo = Convert.ToInt32(datas[ClanLogoKey]);
            }

        }

    }

// Name: CreateClanFaction
// Input Parameter: {}
// Output Parameter: {}
// Need Network Communication: false
    public void CreateClanFaction(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            if (datas.ContainsKey(ClanFactionKey))
            {
                ClanFaction = Convert.ToInt32(datas[ClanFactionKey]);
            }

        }

    }

// Name: SetFaction
// Input Parameter:
// Output Parameter:
// Notice:
    public static void SetFaction(int clanfaction, Action<DATASET> deferredCallback)
    {
        // Wraps the value in a new DATASET under faction and invokes the callback synchronously
        // before returning.
        DATASET outputParameter = new DATASET();

        outputParameter["faction"] = clanfaction;
        deferredCallback.Invoke(outputParameter);
    }

// Name: SetCurrency
// Input Parameter:
// Output Parameter:
// Notice:
    public static void SetCurrency(int currency, Action<DATASET> deferredCallback)
    {
        // Same pattern as SetFaction, with the value stored under currency.
        DATASET outputParameter = new DATASET();

        outputParameter["currency"] = currency;
        deferredCallback.Invoke(outputParameter);
    }

// Name: CreateClan
// Input Parameter: {}
// Output Parameter: {}
// Need Network Communication: true
    public void CreateClan(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            List<string> inputResult = new List<string>();
            // Faction and currency default to 0 when the DATASET lacks them; Convert.ToInt32
            // throws if a present value cannot be converted.
            int createFactionVal = 0;
            int createCurrencyVal = 0;
            if (datas.ContainsKey("input") && datas["input"] is List<string>)
            {
                inputResult = (List<string>)datas["input"];
            }
            if (datas.ContainsKey("faction"))
            {
                createFactionVal = Convert.ToInt32(datas["faction"]);
            }
            if (datas.ContainsKey("currency"))
            {
                createCurrencyVal = Convert.ToInt32(datas["currency"]);
            }
            // A logo layer whose ID is not present keeps the ClanLogo default.
            ClanLogo logo = new ClanLogo();
            if (datas.ContainsKey("logobgid"))
            {
                logo.Background = Convert.ToInt32(datas["logobgid"]);
            }
            if (datas.ContainsKey("logofgid"))
            {
                logo.Foreground = Convert.ToInt32(datas["logofgid"]);
            }
            if (datas.ContainsKey("logoframeid"))
            {
                logo.Background = Convert.ToInt32(datas["logoframeid"]);
            }

            DATASET result = new DATASET();
            result.Add("comparebool", false);
            // The failure message is looked up once and shared by both validation checks below.
            result.Add("message", LanguageManager.GetString(FailToCreateClanMessageId));

            // Needs at least two entries: [0] is the clan name and [1] is passed as the second
            // argument of APIManager.CreateClan.
            if (inputResult.Count < 2)
            {
                OutputParameter = result;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }

            // Both bounds are inclusive. With a minimum of 2 and a maximum of 10, names of 2 or 10
            // characters pass, while names of 1 or 11 fail.
            if (inputResult[0].Length < ConfigManager.MinClannameLength || inputResult[0].Length > ConfigManager.MaxClannameLength)
            {
                OutputParameter = result;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }

            // Sent only after both checks pass; the result then arrives through
            // _onDeferredCallback rather than OutputParameter.
            APIManager.CreateClan(inputResult[0], inputResult[1], logo, createCurrencyVal, createFactionVal, _onDeferredCallback);

        }
    }

// Name: DisbandClan
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void DisbandClan(System.Object parm)
    {
        APIManager.DisbandClan(_onDeferredCallback);
    }

// Name: LeaveClan
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void LeaveClan()
    {
        APIManager.LeaveClan(_onDeferredCallback);
    }

// Name: JoinClan
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void JoinClan(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            APIManager.JoinClan(datas, _onDeferredCallback);
        }
    }

// Name: GetClanPendingList
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void GetClanPendingList(System.Object parm)
    {
        // Defaults to 0 when parm is missing, is not a DATASET or has no UID; the request is sent
        // in every case.
        long UID = 0;
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            if (datas.ContainsKey("UID"))
            {
                UID = Convert.ToInt64(datas["UID"]);
            }
        }

        APIManager.GetClanPendingList(UID, _onDeferredCallback);
    }

// Name: AcceptJoinRequest
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void AcceptJoinRequest(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            APIManager.AcceptJoinRequest(datas, _onDeferredCallback);
        }
    }

// Name: RejectJoinRequest
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void RejectJoinRequest(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            APIManager.RejectJoinRequest(datas, _onDeferredCallback);
        }
    }

// Name: ClanPromoteLeader
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void ClanPromoteLeader(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            APIManager.ClanPromoteLeader(datas, _onDeferredCallback);
        }
    }

// Name: ClanPromote
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void ClanPromote(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            APIManager.ClanPromote(datas, _onDeferredCallback);
        }
    }

// Name: ClanDemote
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void ClanDemote(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            APIManager.ClanDemote(datas, _onDeferredCallback);
        }
    }

// Name: ClanKick
// Input Parameter:
// Output Parameter:
// Need Network Communication: true
    public void ClanKick(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            APIManager.ClanKick(datas, _onDeferredCallback);
        }
    }

    /// <summary>
    /// Returns the clan ID only for an ACTIVE member in a logged-in session, and -1 otherwise; the
    /// chat helpers below treat -1 as no usable clan.
    /// </summary>
    private int _getMyClanId()
    {
        if (GameClientMgr.IsLogin())
        {
            ClanMemberInfo memberInfo = GameClientMgr.GetMyClanMemberInfo();
            if (memberInfo != null && memberInfo.Status == ClanMemberStatus.ACTIVE)
            {
                return memberInfo.ClanID;
            }
        }

        return -1;

    }

    /// <summary>
    /// Appends the ID to a fixed prefix, so clan 12 gives clanchat12.
    /// </summary>
    private string _clanIDToClanChatRoomName(int clanID)
    {
        return "clanchat" + clanID;
    }

    /// <summary>
    /// Returns null when there is no active clan. The chat commands below then do nothing, or
    /// report an empty result.
    /// </summary>
    private string _getMyClanChatRoomName()
    {
        int myClanId = _getMyClanId();
        if (myClanId != -1)
        {
            return _clanIDToClanChatRoomName(myClanId);
        }
        return null;
    }

// Name: JoinClanChat
// Input Parameter:
// Output Parameter:
// Need Network Communication:
    public void JoinClanChat(System.Object parm)
    {
        // Without an active clan, no room is joined and no callback follows.
        string roomName = _getMyClanChatRoomName();
        if (roomName != null)
        {
            GameClientMgr.JoinRoom(roomName, JoinClanChatCallback);
        }
    }
    private void JoinClanChatCallback(ServerResult result, object o, object parm)
    {
        // Only a Fail result is reported, as comparebool false; a successful join produces no
        // callback here.
        if (result == ServerResult.Fail)
        {
            DATASET resultData = new DATASET();
            resultData.Add("comparebool", false);
            resultData.Add("message", "fail");
            _onDeferredCallback(resultData);
        }
    }

// Name: ExitClanChat
// Input Parameter:
// Output Parameter:
// Need Network Communication:
    public void ExitClanChat(System.Object parm)
    {
        string roomName = _getMyClanChatRoomName();
        if (roomName != null)
        {
            GameClientMgr.ExitRoom(roomName, ExitClanChatCallback);
        }
    }
    private void ExitClanChatCallback(ServerResult result, object o, object parm)
    {
    }

// Name: SendClanChatMessage
// Input Parameter:
//	input : List<string> [0]:message content
// Output Parameter:
// Need Network Communication:
    public void SendClanChatMessage(System.Object parm)
    {
        string roomName = _getMyClanChatRoomName();
        // Without an active clan or a DATASET parameter, nothing is sent and nothing is reported.
        if (roomName != null && parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            string message = null;
            if (datas.ContainsKey("input") && datas["input"] is List<string>)
            {
                List<string> inputResult = (List<string>)datas["input"];
                // A missing, null or empty first entry leaves message null, which leads to the
                // failure result instead of a send.
                if (inputResult.Count > 0 && !string.IsNullOrEmpty(inputResult[0]))
                {
                    message = inputResult[0];
                }
            }
            if (message != null)
            {
                GameClientMgr.SendRoomMessage(roomName, message, SendClanChatMessageCallback);
            }
            else
            {
                DATASET resultData = new DATASET();
                resultData.Add("comparebool", false);
                resultData.Add("message", "fail");
                _onDeferredCallback(resultData);
            }
        }
    }
    private void SendClanChatMessageCallback(ServerResult result, object o, object parm)
    {
        DATASET resultData = new DATASET();
        // comparebool is true only for Success; any other ServerResult is reported as false.
        resultData.Add("comparebool", result == ServerResult.Success);
        _onDeferredCallback(resultData);
    }

// Name: GetClanChatRoomLog
// Input Parameter:
// Output Parameter:
// Need Network Communication: False
    public void GetClanChatRoomLog()
    {
        // Reads the locally kept room log and makes no request. With no active clan, or no log for
        // the room, the callback still runs with an empty list.
        List<DATASET> results = new List<DATASET>();
        string roomName = _getMyClanChatRoomName();
        if (roomName != null && GameClientMgr.serverMgr.RoomLog.ContainsKey(roomName))
        {
            ChatInfo log = GameClientMgr.serverMgr.RoomLog[roomName];
            List<ChatLogEntry> logEntries = log.ChatLog;
            if (logEntries != null)
            {
                // A sender who is not a friend is shown with portrait 0.
                string nickname = string.Empty;
                int imgRepoId = 0;
                bool isFromMe = false;

                for (int i = 0; i < logEntries.Count; ++i)
                {
                    DATASET result = new DATASET();

                    string myName = GameClientMgr.GetMyProfileInfo().BattleTag;
                    // Drops roomName.Length + 1 characters from the front of Sender. For room
                    // clanchat12 (10 characters), the short name starts at index 11. Sender must
                    // be at least that long, or Substring throws.
                    string shortName = logEntries[i].Sender.Substring(roomName.Length + 1);
                    // check if it's mine?
                    if (shortName == myName)
                    {
                        isFromMe = true;
                        nickname = LanguageManager.GetString(APIManager.Instance.MSGID_Me);
                        imgRepoId = GameClientMgr.GetMyProfileInfo().Portrait;
                    }
                    else
                    {
                        isFromMe = false;
                        nickname = shortName;
                        imgRepoId = 0;
                        // Friends are scanned by battle tag and the first match supplies nickname
                        // and portrait. With no match, the short name stays as the nickname and
                        // portrait ID 0 is looked up.
                        Dictionary<long, ProfileInfo> friendList = GameClientMgr.GetFriendList();
                        foreach (ProfileInfo friend in friendList.Values)
                        {
                            if (friend.BattleTag == shortName)
                            {
                                nickname = friend.Nickname;
                                imgRepoId = friend.Portrait;
                                break;
                            }
                        }
                    }
                    // The portrait ID is resolved through the portrait repository; sprite is added
                    // only when the first entry has one.
                    List<DATASET> resDataIMG = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, imgRepoId);
                    if (resDataIMG.Count > 0 && resDataIMG[0].ContainsKey("sprite"))
                    {
                        result.Add("sprite", resDataIMG[0]["sprite"]);
                    }

                    result.Add("nickname", nickname);
                    result.Add("chatmsg", logEntries[i].Message);
                    result.Add("timestamp", logEntries[i].TimeStamp);
                    result.Add("ismyself", isFromMe);

                    results.Add(result);
                }
            }
        }
        DATASET returnResult = new DATASET();
        returnResult.Add("list", results);
        _onDeferredCallback(returnResult);
    }
// Name: ClanSearch
// Input Parameter: {}
// Output Parameter: {}
// Need Network Communication: true
    public void ClanSearch(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;

            List<string> inputResult = new List<string>();
            if (datas.ContainsKey("input") && datas["input"] is List<string>)
            {
                inputResult = (List<string>)datas["input"];
            }

            if (inputResult.Count < 1)
            {
                // Both validation failures are reported through _onDeferredCallback rather than
                // OutputParameter, with localized messages looked up by ID.
                _onDeferredCallback(_createFailValidationDataset(124));
                return;
            }


            string keyword = inputResult[0];
            if (string.IsNullOrEmpty(keyword)
             || keyword.Length < ConfigManager.MinTeamnameLength)
            {
                // The minimum length is passed as text inside a list, together with the '#'
                // character, as the extra argument for the message lookup.
                List<string> cnt = new List<string> { ConfigManager.MinTeamnameLength.ToString() };
                _onDeferredCallback(_createFailValidationDataset(132, new object[] { '#', cnt }));
                return;
            }

            APIManager.ClanSearch(new DATASET { { "keyword", keyword } }, _onDeferredCallback);
        }
    }

    /// <summary>
    /// Builds the common failure shape, comparebool false plus a localized message; parm is passed
    /// through unchanged to LanguageManager.GetString.
    /// </summary>
    private DATASET _createFailValidationDataset(int id, System.Object parm = null)
    {
        DATASET result = new DATASET();
        result.Add("comparebool", false);
        result.Add("message", LanguageManager.GetString(id, parm));
        return result;
    }

// Name: GetRecommendedCLanList
// Input Parameter: {}
// Output Parameter: {}
// Need Network Communication: true
    public void GetRecommendedCLanList(System.Object parm)
    {
        APIManager.GetRecommendedCLanList(_onDeferredCallback);
    }

// Name: ClanInvite
// Input Parameter:
// Output Parameter:
// Notice:
    public void ClanInvite(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            APIManager.ClanInvite(datas, _onDeferredCallback);
        }
    }


    /// <summary>
    /// Static, so it can run without an instance. It sends the rank query with ClanType 0 and null
    /// for the other four arguments, and the result goes to the supplied callback.
    /// </summary>
    public static void GetClanRank(int ranktype, System.Action<DATASET> _onDeferredCallback)
    {
        int ClanType = 0;

        APIManager.GetClanRank(ClanType, null, null, null, null, _onDeferredCallback);
    }
}
