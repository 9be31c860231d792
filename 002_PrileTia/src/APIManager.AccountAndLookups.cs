/*
 * Static entry points that UI code calls with a DATASET of lowercase string keys for account
 * changes, lookups, leaderboards, PvP rooms and friend checks. Most requests read their inputs
 * from the dataset, check them locally, show a loading indicator and call GameClientMgr with a
 * completion handler. The caller's callback is passed along as the opaque parm, and the handler
 * turns the ServerResult into "comparebool" and "message" keys before invoking it. Conversion
 * helpers flatten ProfileInfo, RoomEntry and the stored donation into DATASET keys. The
 * search-style checks at the end skip the server and return their DATASET directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;
using UnityEngine;

public partial class APIManager : MonoBehaviour
{
    #region APIs to update data (Put)

    /// <summary>
    /// Reads "password", "newemail" and "callback"; a missing key leaves an empty string or a null
    /// callback. Each value must already be of the cast type, or the cast throws. An empty password
    /// is reported before an empty email, so when both are empty only the password message is sent.
    /// </summary>
    public static void ChangeEmail(DATASET input)
    {
        Action<DATASET> callback = null;
        string password = string.Empty;
        string newEmail = string.Empty;
        if (input.ContainsKey("password"))
        {
            password = (string)input["password"];
        }

        if (input.ContainsKey("newemail"))
        {
            newEmail = (string)input["newemail"];
        }

        if (input.ContainsKey("callback"))
        {
            callback = (Action<DATASET>)input["callback"];
        }

        DATASET callbackParm = new DATASET();
        // Local check failures report comparebool false with a localized message and return before
        // any request is made. With no callback they end silently.
        if (string.IsNullOrEmpty(password))
        {
            callbackParm.Add("comparebool", false);
            callbackParm.Add("message", LanguageManager.GetString(Instance.MSGID_PasswordEmtpy));
            if (callback != null)
            {
                callback(callbackParm);
            }

            return;
        }

        if (string.IsNullOrEmpty(newEmail))
        {
            callbackParm.Add("comparebool", false);
            callbackParm.Add("message", LanguageManager.GetString(Instance.MSGID_NewEmailEmpty));
            if (callback != null)
            {
                callback(callbackParm);
            }

            return;
        }

        // The loading indicator is opened only after both checks pass, so the early returns never
        // leave it showing.
        UIManager.ShowLoading(true, false, LanguageManager.GetString(143));
        // The caller's callback goes in as the last argument and reaches the completion handler as
        // its parm.
        GameClientMgr.ChangeEmail(password, newEmail, _doneChangeEmail, callback);
    }

    /// <summary>
    /// Only "callback" is read; there are no local checks before the request is sent.
    /// </summary>
    public static void VerifyEmail(DATASET input)
    {
        Debug.Log("Attempt to verify EMAIL");
        Action<DATASET> callback = null;
        if (input.ContainsKey("callback"))
        {
            callback = (Action<DATASET>)input["callback"];
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(144));
        GameClientMgr.VerifyEmail(_doneVerifyEmail, callback);
    }

    /// <summary>
    /// Checks run in a fixed order: old password empty, new password empty, then new password
    /// against its confirmation. The first failure is the only one reported.
    /// </summary>
    public static void ChangePassword(DATASET input)
    {
        Action<DATASET> callback = null;
        string oldPass = string.Empty;
        string newPass = string.Empty;
        string newPass1 = string.Empty;
        if (input.ContainsKey("oldpass"))
        {
            oldPass = (string)input["oldpass"];
        }

        if (input.ContainsKey("newpass"))
        {
            newPass = (string)input["newpass"];
        }

        if (input.ContainsKey("newpass1"))
        {
            newPass1 = (string)input["newpass1"];
        }

        if (input.ContainsKey("callback"))
        {
            callback = (Action<DATASET>)input["callback"];
        }

        DATASET callbackParm = new DATASET();
        if (string.IsNullOrEmpty(oldPass))
        {
            callbackParm.Add("comparebool", false);
            callbackParm.Add("message", LanguageManager.GetString(Instance.MSGID_OldPasswordEmpty));
            if (callback != null)
            {
                callback(callbackParm);
            }

            return;
        }

        if (string.IsNullOrEmpty(newPass))
        {
            callbackParm.Add("comparebool", false);
            callbackParm.Add("message", LanguageManager.GetString(Instance.MSGID_NewPasswordEmpty));
            if (callback != null)
            {
                callback(callbackParm);
            }

            return;
        }

        // string.Compare returns 0 only for matching text, and the comparison is case-sensitive.
        // For example, "abc" against "abc" passes, while "abc" against "abC" reports a mismatch. A
        // missing "newpass1" key leaves an empty string, so any non-empty new password then fails
        // here.
        if (string.Compare(newPass, newPass1) != 0)
        {
            callbackParm.Add("comparebool", false);
            callbackParm.Add("message", LanguageManager.GetString(Instance.MSGID_NewPasswordMismatch));
            if (callback != null)
            {
                callback(callbackParm);
            }

            return;
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(145));
        // Only the old and new passwords go to the server; the confirmation is used only by the
        // local check.
        GameClientMgr.ChangePassword(oldPass, newPass, _doneChangePassword, callback);
    }

    /// <summary>
    /// Unlike the methods above, the callback arrives as a separate argument, not through the
    /// dataset. The new name is sent without a local check, so an absent key sends an empty string.
    /// No loading indicator is shown.
    /// </summary>
    public static void ChangeNickName(DATASET input, Action<DATASET> callback)
    {
        string newName = string.Empty;
        if (input.ContainsKey("newname"))
        {
            newName = (string)input["newname"];
        }

        GameClientMgr.ChangeNickname(newName, _doneChangeNickName, callback);
    }

    /// <summary>
    /// parm is the callback handed to GameClientMgr.ChangeNickname, cast back to its delegate type.
    /// SUCCESS maps to comparebool true and any other result to false. The message is always
    /// translated from the result, including on success.
    /// </summary>
    private static void _doneChangeNickName(ServerResult result, object obj, object parm = null)
    {
        Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (Action<DATASET>)parm;
        }

        DATASET callbackParm = new DATASET();

        switch (result)
        {
            case ServerResult.SUCCESS:
                callbackParm.Add("comparebool", true);
                break;

            default:
                callbackParm.Add("comparebool", false);
                break;
        }

        callbackParm.Add("message", TranslateResultCodeToString(Instance.API_Change_Nickname, result));

        if (callback != null)
        {
            callback(callbackParm);
        }
    }

    /// <summary>
    /// Only the "id" key is needed. Its value goes through ToString and int.Parse, so a boxed int
    /// or a numeric string both work, while non-numeric text throws FormatException. Without "id"
    /// nothing happens and the deferred callback is never invoked.
    /// </summary>
    public static void ChangePortrait(DATASET data, Action<DATASET> defferedCallback)
    {
        Debug.Log("ChangePortrait");
        if (data.ContainsKey("id"))
        {
            int id = int.Parse(data["id"].ToString());
            Debug.Log("ChangePortrait: " + id);
            UIManager.ShowLoading(true, false, LanguageManager.GetString(146));
            GameClientMgr.ChangePortrait(id, _doneChangePortrait, defferedCallback);
        }
    }

    /// <summary>
    /// Handles the same result-to-"comparebool"/"message" mapping as the nickname handler. The
    /// loading indicator opened by ChangePortrait is hidden only after the callback returns, so the
    /// callback runs while it is still visible.
    /// </summary>
    private static void _doneChangePortrait(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (Action<DATASET>)parm;
        }

        DATASET callbackParm = new DATASET();

        switch (result)
        {
            case ServerResult.SUCCESS:
                callbackParm.Add("comparebool", true);
                break;

            default:
                callbackParm.Add("comparebool", false);
                break;
        }

        callbackParm.Add("message", TranslateResultCodeToString(Instance.API_Change_Portrait, result));

        if (callback != null)
        {
            callback(callbackParm);
        }

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// The username is sent as given, empty if the key is absent. The loading text uses the same
    /// string id as ChangePassword.
    /// </summary>
    public static void ResetPassword(DATASET input, Action<DATASET> callback)
    {
        string username = string.Empty;
        if (input.ContainsKey("username"))
        {
            username = (string)input["username"];
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(145));
        GameClientMgr.ResetPassword(username, _doneResetPassword, callback);
    }

    /// <summary>
    /// parm carries the callback from ResetPassword. The handler hides the loading indicator after
    /// reporting the result, the same way the portrait handler does.
    /// </summary>
    private static void _doneResetPassword(ServerResult result, object obj, object parm = null)
    {
        Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (Action<DATASET>)parm;
        }

        DATASET callbackParm = new DATASET();

        switch (result)
        {
            case ServerResult.SUCCESS:
                callbackParm.Add("comparebool", true);
                break;

            default:
                callbackParm.Add("comparebool", false);
                break;
        }

        callbackParm.Add("message", TranslateResultCodeToString(Instance.API_Reset_Password, result));

        if (callback != null)
        {
            callback(callbackParm);
        }

        UIManager.ShowLoading(false, false, string.Empty);
    }

    #endregion

    #region APIs to get data (Get)

    /// <summary>
    /// The keyword is sent without a local check, so an absent key searches for an empty string.
    /// </summary>
    public static void SearchForUser(DATASET input)
    {
        Action<DATASET> callback = null;
        string keyword = string.Empty;
        if (input.ContainsKey("keyword"))
        {
            keyword = (string)input["keyword"];
        }

        if (input.ContainsKey("callback"))
        {
            callback = (Action<DATASET>)input["callback"];
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(147));
        GameClientMgr.SearchUser(keyword, _doneSearchForUser, callback);
    }

    /// <summary>
    /// Reads "chatmsg", "callback" and "UID". UID stays 0 when its key is absent and is parsed from
    /// its string form, so a non-numeric value throws.
    /// </summary>
    public static void SendChatMessage(DATASET input)
    {
        Action<DATASET> callback = null;
        long UID = 0;
        string chatMessage = string.Empty;
        if (input.ContainsKey("chatmsg"))
        {
            chatMessage = (string)input["chatmsg"];
        }

        if (input.ContainsKey("callback"))
        {
            callback = (Action<DATASET>)input["callback"];
        }

        if (input.ContainsKey("UID"))
        {
            UID = long.Parse(input["UID"].ToString());
        }

        DATASET callbackParm = new DATASET();
        // An empty message is treated as nothing to send: the callback gets comparebool true and
        // no request is made. Local check failures elsewhere in this class report false instead.
        if (string.IsNullOrEmpty(chatMessage))
        {
            callbackParm.Add("comparebool", true);
            if (callback != null)
            {
                callback(callbackParm);
            }

            return;
        }

        GameClientMgr.SendChatMessage(UID, chatMessage, _doneSendChatMsg, callback);
    }

    /// <summary>
    /// The whole input dataset is passed as parm, so the handler can write room fields into it and
    /// reuse its "id", "popupid" and "callback" keys.
    /// </summary>
    public static void GetPvpRoomsData(DATASET input)
    {
        GameClientMgr.GetPvpRooms(_doneGetPvpRoomsData, input);
    }

    /// <summary>
    /// On SUCCESS, obj is the room list. It is stored in GameManager first because
    /// ProcessPVPRoomInfo looks rooms up from that stored list. On any other result, no popup or
    /// callback fires; only the loading indicator is hidden.
    /// </summary>
    private static void _doneGetPvpRoomsData(ServerResult result, object obj, object parm = null)
    {
        switch (result)
        {
            case ServerResult.SUCCESS:
                DATASET data = (DATASET)parm;

                List<RoomEntry> roomEntryList = (List<RoomEntry>)obj;
                GameManager.SetPVPRoomEntryList(roomEntryList);

                ProcessPVPRoomInfo(data);

                break;
        }

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Looks up the room by "id", which defaults to 0, in the list cached by GameManager. If found,
    /// its fields are written into the same dataset the caller passed, changing it in place.
    /// </summary>
    public static void ProcessPVPRoomInfo(DATASET data)
    {
        int roomID = 0;
        if (data.ContainsKey("id"))
        {
            roomID = Convert.ToInt32(data["id"]);
        }

        RoomEntry roomEntryIn = GameManager.GetPVPRoomEntry(roomID);
        if (roomEntryIn != null)
        {
            _ConvertRoomInfoToDATASET(ref roomEntryIn, ref data);
        }

        // "popupid" takes priority: when present, the dataset opens that popup and the "callback"
        // key is never invoked.
        if (data.ContainsKey("popupid"))
        {
            int popupID = int.Parse(data["popupid"].ToString());
            UIActionManager.ShowPopup(popupID, data, null);
        }
        else if (data != null && data.ContainsKey("callback"))
        {
            Action<DATASET> callback = null;
            callback = (Action<DATASET>)data["callback"];
            if (callback != null)
            {
                callback(data);
            }
        }
    }

    /// <summary>
    /// Converts every cached room entry into its own new DATASET. The result is stored under
    /// "list", replacing any earlier value, and the whole dataset goes to the callback. An empty
    /// cache yields an empty list.
    /// </summary>
    public static void ProcessPVPRoomInfoList(DATASET data)
    {
        List<RoomEntry> roomEntryIn = GameManager.GetPVPRoomEntryList();
        List<DATASET> roomInfoListOut = new List<DATASET>();
        for (int i = 0; i < roomEntryIn.Count; i++)
        {
            RoomEntry roomEntry = roomEntryIn[i];
            DATASET roomInfo = new DATASET();
            _ConvertRoomInfoToDATASET(ref roomEntry, ref roomInfo);
            roomInfoListOut.Add(roomInfo);
        }

        data["list"] = roomInfoListOut;
        if (data != null && data.ContainsKey("callback"))
        {
            Action<DATASET> callback = null;
            callback = (Action<DATASET>)data["callback"];
            if (callback != null)
            {
                callback(data);
            }
        }
    }

    /// <summary>
    /// Sends the same room request as GetPvpRoomsData, but its handler builds the full room list
    /// instead of a single room.
    /// </summary>
    public static void GetAllServerPvpRoomsData(DATASET input)
    {
        GameClientMgr.GetPvpRooms(_doneGetAllServerPvpRoomsData, input);
    }

    /// <summary>
    /// Stores the fetched list before ProcessPVPRoomInfoList reads it back. On failure, only the
    /// loading indicator is hidden.
    /// </summary>
    private static void _doneGetAllServerPvpRoomsData(ServerResult result, object obj, object parm = null)
    {
        switch (result)
        {
            case ServerResult.SUCCESS:
                DATASET data = (DATASET)parm;
                List<RoomEntry> roomEntryList = (List<RoomEntry>)obj;
                GameManager.SetPVPRoomEntryList(roomEntryList);

                ProcessPVPRoomInfoList(data);
                break;
        }

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Runs _getLeaderboard as a coroutine started by name on the singleton. The coroutine has no
    /// yield before its yield break, so all its work runs during the StartCoroutine call.
    /// </summary>
    public static void GetLeaderboard(DATASET input)
    {
        Instance.StartCoroutine("_getLeaderboard", input);
    }

    /// <summary>
    /// roomid, month, year and seasonid are nullable, so an absent key reaches the server request
    /// as null. The cache lookup, however, uses only room type and room id, with a missing room id
    /// counted as 0. For example, roomtype 3 with no roomid is checked in the cache as (3, 0) but
    /// requested with a null room id.
    /// </summary>
    IEnumerator _getLeaderboard(DATASET input)
    {
        Action<DATASET> callback = null;
        int roomType = 0;
        if (input.ContainsKey("roomtype"))
        {
            roomType = Convert.ToInt32(input["roomtype"]);
        }

        int? roomId = null;
        if (input.ContainsKey("roomid"))
        {
            roomId = Convert.ToInt32(input["roomid"]);
        }

        int? month = null;
        if (input.ContainsKey("month"))
        {
            month = Convert.ToInt32(input["month"]);
        }

        int? year = null;
        if (input.ContainsKey("year"))
        {
            year = Convert.ToInt32(input["year"]);
        }

        int? seasonId = null;
        if (input.ContainsKey("seasonid"))
        {
            seasonId = Convert.ToInt32(input["seasonid"]);
        }

        if (input.ContainsKey("callback"))
        {
            callback = (Action<DATASET>)input["callback"];
        }

        DATASET callbackParm = new DATASET();
        // The callback and the cache key pair are packed into one dataset, so the completion
        // handler receives both through its single parm.
        callbackParm.Add("callback", callback);
        callbackParm.Add("leaderboardkeys", new int[] { roomType, roomId.HasValue ? roomId.Value : 0 });
        if (LeaderboardManager.IsCached(roomType, roomId.HasValue ? roomId.Value : 0))
        {
            // A cache hit calls the same handler directly with SUCCESS, so the caller gets the
            // same callback shape whether the data came from the cache or the server.
            _doneGetLeaderboard(ServerResult.SUCCESS, LeaderboardManager.GetLeaderboard(roomType, roomId.HasValue ? roomId.Value : 0), callbackParm);
        }
        else
        {
            GameClientMgr.GetLeaderboard(roomType, roomId, month, year, seasonId, _doneGetLeaderboard, callbackParm);
        }

        yield break;
    }

    /// <summary>
    /// Month and year default to the current ones from UIActionDate when their keys are absent. The
    /// cache key is month, year and room type in that order. The optional room id is passed only to
    /// the server request.
    /// </summary>
    public static void GetLeaderboard_Month(DATASET input)
    {
        Action<DATASET> callback = null;
        int year = UIActionDate.GetCurrentYear();
        if (input.ContainsKey("year"))
        {
            year = Convert.ToInt32(input["year"]);
        }

        int month = UIActionDate.GetCurrentMonth();
        if (input.ContainsKey("month"))
        {
            month = Convert.ToInt32(input["month"]);
        }

        int roomTypeId = 0;
        if (input.ContainsKey("roomtype"))
        {
            roomTypeId = Convert.ToInt32(input["roomtype"]);
        }

        int? roomId = null;
        if (input.ContainsKey("roomid"))
        {
            roomId = Convert.ToInt32(input["roomid"]);
        }

        if (input.ContainsKey("callback"))
        {
            callback = (Action<DATASET>)input["callback"];
        }

        DATASET callbackParm = new DATASET();
        callbackParm.Add("callback", callback);
        callbackParm.Add("leaderboardkeys", new int[] { month, year, roomTypeId });
        Debug.Log("Get leaderboard: " + month + " : " + year + " : " + roomTypeId);
        if (LeaderboardManager.IsCached(month, year, roomTypeId))
        {
            _doneGetLeaderboard(ServerResult.SUCCESS, LeaderboardManager.GetLeaderboard(month, year, roomTypeId), callbackParm);
        }
        else
        {
            GameClientMgr.GetLeaderboard_Month(month, year, roomTypeId, roomId, _doneGetLeaderboard, callbackParm);
        }
    }

    /// <summary>
    /// Here the callback itself is the parm, not wrapped in a dataset, for both the cached path and
    /// the server path.
    /// </summary>
    public static void GetLeaderboard_Friend(DATASET input)
    {
        Action<DATASET> callback = null;
        if (input.ContainsKey("callback"))
        {
            callback = (Action<DATASET>)input["callback"];
        }

        if (LeaderboardManager.IsFriendCached())
        {
            _doneGetLeaderboard_Friend(ServerResult.SUCCESS, LeaderboardManager.GetFriendLeaderboard(), callback);
        }
        else
        {
            GameClientMgr.GetLeaderboard_Friend(_doneGetLeaderboard_Friend, callback);
        }
    }

    /// <summary>
    /// A UID of 0, including a missing key, makes no request. Instead, the input gets the sprite of
    /// portrait repo entry 0 and placeholder string 204 as both nickname and battletag. The input
    /// itself is then passed synchronously to its callback, if any.
    /// </summary>
    public static void GetPlayerProfileInfo(DATASET input)
    {
        long UID = 0;
        if (input.ContainsKey("UID"))
        {
            UID = Convert.ToInt64(input["UID"]);
        }

        Action<DATASET> callback = null;
        if (UID == 0)
        {
            List<DATASET> portraitList = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, 0);
            if (portraitList.Count > 0)
            {
                if (portraitList[0].ContainsKey("sprite"))
                {
                    input.Add("sprite", portraitList[0]["sprite"]);
                }
            }

            input.Add("nickname", LanguageManager.GetString(204));
            input.Add("battletag", LanguageManager.GetString(204));

            if (input.ContainsKey("callback"))
            {
                callback = (Action<DATASET>)input["callback"];
                callback(input);
            }
        }
        else
        {
            UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
            // For a real UID, the input dataset rides along as parm so the profile handler can
            // fill it and find its callback.
            GameClientMgr.GetUserInfo(UID, GameClientMgr.CallbackType.CBT_GET_USER_PROFILE, _onGetFriendProfileInfo, input);
        }
    }

    /// <summary>
    /// There is no UID 0 shortcut here; the history request is sent for whatever UID was read,
    /// including 0.
    /// </summary>
    public static void GetPlayerHistoryRec(DATASET input)
    {
        long UID = 0;
        if (input.ContainsKey("UID"))
        {
            UID = Convert.ToInt64(input["UID"]);
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetUserInfo(UID, GameClientMgr.CallbackType.CBT_GET_USER_HISTORY, _onGetFriendHistoryRecord, input);
    }

    #endregion

    #region Functional APIs

    public static void OnLanguageChanged()
    {
        ServerManager.Instance.SendChangeLanguageRequest();
    }

    public static void FlushFriendEvents()
    {
        GameClientMgr.FlushFriendEvents();
    }
    #endregion

    #region Data conversion APIs

    /// <summary>
    /// Copies the non-null profiles out of the friend dictionary, then sorts online friends before
    /// everyone else and by Nickname within each group. For example, nicknames "b" online, "a"
    /// offline and "c" online come out as b, c, a. Each entry then gets UID and a new-message flag,
    /// followed by the profile fields.
    /// </summary>
    public static List<DATASET> GetMyFriends()
    {
        List<DATASET> result = new List<DATASET>();
        List<ProfileInfo> friendList = new List<ProfileInfo>();
        Dictionary<long, ProfileInfo> tempFriendList = GameClientMgr.GetFriendList();
        foreach (KeyValuePair<long, ProfileInfo> entry in tempFriendList)
        {
            if (entry.Value != null)
            {
                friendList.Add(entry.Value);
            }
        }

        // List.Sort is not stable, but ties here are only equal nicknames with the same online
        // state.
        friendList.Sort(delegate (ProfileInfo a, ProfileInfo b)
            {
                if (a.Status == UserStatus.ONLINE && b.Status != UserStatus.ONLINE)
                {
                    return -1;
                }
                else if (b.Status == UserStatus.ONLINE && a.Status != UserStatus.ONLINE)
                {
                    return 1;
                }

                return a.Nickname.CompareTo(b.Nickname);
            });

        for (int i = 0; i < friendList.Count; i++)
        {
            DATASET friendDataset = new DATASET();
            if (friendList[i] != null)
            {
                friendDataset.Add("UID", friendList[i].UId);
                friendDataset.Add("newmessage", GameClientMgr.IsNewChatMsg(friendList[i].UId));
                _ConvertProfileInfoToDATASET(friendList[i], ref friendDataset);
                result.Add(friendDataset);
            }
        }

        return result;
    }

    /// <summary>
    /// Writes through the indexer, so existing keys are overwritten. The sprite is set only when
    /// the portrait repo has an entry for the profile's Portrait id with a "sprite" key; otherwise
    /// any sprite already in the dataset is kept.
    /// </summary>
    static void _ConvertProfileInfoToDATASET(ProfileInfo profileInfo, ref DATASET friendDataset)
    {
        List<DATASET> portraitList = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, profileInfo.Portrait);
            if (portraitList.Count > 0)
            {
                if (portraitList[0].ContainsKey("sprite"))
                {
                    friendDataset["sprite"] = portraitList[0]["sprite"];
                }
            }

        friendDataset["nickname"] = profileInfo.Nickname;
        friendDataset["battletag"] = profileInfo.BattleTag;
        friendDataset["online"] = profileInfo.Status == UserStatus.ONLINE;
        friendDataset["portraitid"] = profileInfo.Portrait;
    }

    /// <summary>
    /// Copies only the two faction levels from the history record into the dataset.
    /// </summary>
    static void _ConvertHistoryRecToDATASET(ref HistoryRecord historyRec, ref DATASET friendDataset)
    {
        friendDataset["heavenlevel"] = historyRec.HeavenLevel;
        friendDataset["helllevel"] = historyRec.HellLevel;
    }

    /// <summary>
    /// Flattens a room entry into display keys. The shown player count is inflated by a random
    /// amount between the repo's min_inflate and max_inflate for this room type, and both bounds
    /// stay 0 when the repo row or keys are missing. For example, 10 real players with bounds 5 and
    /// 20 show somewhere from 15 up to about 30, with the exact edges decided by
    /// GetRandomIntStatic.
    /// </summary>
    static void _ConvertRoomInfoToDATASET(ref RoomEntry roomInfo, ref DATASET roomInfoDataset)
    {
        roomInfoDataset["playercount"] = roomInfo.PlayerCount;
        int minInflate = 0;
        int maxInflate = 0;
        DATATABLE pvpRoomRepoDT = null;

        pvpRoomRepoDT = RepoManager.GetRepoDataTable(RepoManager.Instance.PVPRoomRepoID, roomInfo.RoomTypeId);
        if (pvpRoomRepoDT != null)
        {
            if (pvpRoomRepoDT.ContainsKey("min_inflate"))
            {
                minInflate = Convert.ToInt32(pvpRoomRepoDT.GetValue("min_inflate"));
            }

            if (pvpRoomRepoDT.ContainsKey("max_inflate"))
            {
                maxInflate = Convert.ToInt32(pvpRoomRepoDT.GetValue("max_inflate"));
            }
        }

        roomInfoDataset["inflateplayercount"] = roomInfo.PlayerCount + UIActionRandom.GetRandomIntStatic(minInflate, maxInflate, true, false);
        roomInfoDataset["skipherocheck"] = roomInfo.SkipHeroCheck;
        // The close time is the open time plus OpenDuration minutes. While that close time is
        // still ahead of server time, the room counts as open: it gets the closing status text,
        // comparebool true and a countdown to close.
        DateTime openTime = roomInfo.OpenTime.ToUniversalTime();
        DateTime closeTime = openTime.AddMinutes(roomInfo.OpenDuration);
        TimeSpan timeRemaining = TimeSpan.Zero;
        if (closeTime > GameClientMgr.GetServerTime())
        {
            roomInfoDataset["roomstatus"] = LanguageManager.GetString(Instance.MSGID_RoomClosing);
            roomInfoDataset["comparebool"] = true;
            timeRemaining = _CalculateRemainingTime(closeTime);
        }
        else
        {
            // Otherwise, the next opening replaces openTime and closeTime when it exists, and the
            // timer counts down to it. Without a next opening, the timer counts to the past open
            // time and goes negative. For example, a room opened 90 minutes ago with no next
            // opening gives about -5400 seconds.
            if (roomInfo.NextOpenTime != null)
            {
                openTime = Convert.ToDateTime(roomInfo.NextOpenTime);
                openTime = openTime.ToUniversalTime();
                closeTime = openTime.AddMinutes(roomInfo.NextOpenDuration);
                roomInfoDataset["nextopentime"] = roomInfo.NextOpenTime;
            }

            timeRemaining = _CalculateRemainingTime(openTime);
            roomInfoDataset["roomstatus"] = LanguageManager.GetString(Instance.MSGID_RoomOpening);
            roomInfoDataset["comparebool"] = false;
        }

        roomInfoDataset["timerlength"] = timeRemaining.TotalSeconds;
        roomInfoDataset["opentime"] = openTime.ToShortTimeString();
        roomInfoDataset["closetime"] = closeTime.ToShortTimeString();
        roomInfoDataset["localopentime"] = Helper.ConvertToLocalTime(openTime).ToShortTimeString();
        roomInfoDataset["localclosetime"] = Helper.ConvertToLocalTime(closeTime).ToShortTimeString();
        roomInfoDataset["bossid"] = roomInfo.BossId;
        roomInfoDataset["currencytype"] = (int)roomInfo.CurrencyType;
        roomInfoDataset["descid"] = roomInfo.DescId;
        roomInfoDataset["enddate"] = roomInfo.EndDate;
        roomInfoDataset["entrancefee"] = roomInfo.EntranceFee;
        roomInfoDataset["haschest"] = roomInfo.HasChest;
        // LevelLimit index 0 is the minimum and index 1 the maximum, so the array needs at least
        // two elements.
        roomInfoDataset["levellimitmin"] = roomInfo.LevelLimit[0];
        roomInfoDataset["levellimitmax"] = roomInfo.LevelLimit[1];
        roomInfoDataset["loserexp"] = roomInfo.LoserExp;
        roomInfoDataset["mapname"] = roomInfo.MapName;
        roomInfoDataset["nextopenduration"] = roomInfo.NextOpenDuration;
        roomInfoDataset["openduration"] = roomInfo.OpenDuration;
        // This replaces the formatted "opentime" string set above, so the final value under that
        // key is the raw OpenTime of the current opening.
        roomInfoDataset["opentime"] = roomInfo.OpenTime;
        roomInfoDataset["roomstatusserver"] = (int)roomInfo.RoomStatus;
        roomInfoDataset["roomtype"] = (int)roomInfo.RoomType;
        roomInfoDataset["roomtypeid"] = roomInfo.RoomTypeId;
        roomInfoDataset["startdate"] = roomInfo.StartDate;
        roomInfoDataset["winnerexp"] = roomInfo.WinnerExp;
        roomInfoDataset["winnerreward"] = roomInfo.WinnerReward;
    }

    /// <summary>
    /// Reads the shared StoredActiveDonation and writes nothing when it is null. percentage uses
    /// float division; for example, 250 of 1000 gives 0.25. An ExpectedAmount of 0 yields infinity
    /// or NaN instead of throwing.
    /// </summary>
    static void _ConvertDonationInfoToDATASET(ref DATASET donationInfoDataset)
    {
        if (StoredActiveDonation != null)
        {
            TimeSpan timeRemaining = TimeSpan.Zero;
            donationInfoDataset["id"] = StoredActiveDonation.Id;
            donationInfoDataset["expectedAmount"] = StoredActiveDonation.ExpectedAmount;
            donationInfoDataset["currentAmount"] = StoredActiveDonation.CurrentAmount;
            donationInfoDataset["percentage"] = (float)StoredActiveDonation.CurrentAmount / StoredActiveDonation.ExpectedAmount;
            donationInfoDataset["status"] = (int)StoredActiveDonation.Status;
            donationInfoDataset["currency"] = StoredActiveDonation.Currency;
            donationInfoDataset["rewardType"] = StoredActiveDonation.RewardType;
            // Only a REACHED donation adds a "x2" modifier, under a key chosen by reward type.
            // Other reward types add no modifier key.
            if (StoredActiveDonation.Status == DonationRewardStatus.REACHED)
            {
                switch (StoredActiveDonation.RewardType)
                {
                    case RewardType.EXP:
                        donationInfoDataset["pvp_expmodifer"] = "x2";
                        break;
                    case RewardType.GEMS:
                        donationInfoDataset["pvp_gemmodifer"] = "x2";
                        break;
                    case RewardType.GOLD:
                        donationInfoDataset["pvp_goldmodifer"] = "x2";
                        break;
                }
            }

            // The countdown target depends on status: ENABLED counts to EndTime, ACTIVE to
            // ActiveTime, and REACHED to ActiveTime plus Duration hours. For example, with
            // ActiveTime 10:00, a Duration of 2 and server time 11:30, the timer is 1800 seconds.
            // A missing time or any other status leaves the timer at 0.
            if (StoredActiveDonation.Status == DonationRewardStatus.ENABLED)
            {
                if (StoredActiveDonation.EndTime != null)
                {
                    timeRemaining = _CalculateRemainingTime(StoredActiveDonation.EndTime.Value.ToUniversalTime());
                }
            }
            else if (StoredActiveDonation.Status == DonationRewardStatus.ACTIVE)
            {
                if (StoredActiveDonation.ActiveTime != null)
                {
                    timeRemaining = _CalculateRemainingTime(StoredActiveDonation.ActiveTime.Value.ToUniversalTime());
                }
            }
            else if (StoredActiveDonation.Status == DonationRewardStatus.REACHED)
            {
                if (StoredActiveDonation.ActiveTime != null)
                {
                    DateTime endTime = StoredActiveDonation.ActiveTime.Value.AddHours(StoredActiveDonation.Duration);
                    timeRemaining = _CalculateRemainingTime(endTime.ToUniversalTime());
                }
            }

            donationInfoDataset["timerlength"] = timeRemaining.TotalSeconds;
        }
    }
    #endregion

    /// <summary>
    /// Subtracts the server time, converted to UTC, from dueTime. The result turns negative once
    /// the due time has passed, and callers pass due times already in UTC.
    /// </summary>
    public static TimeSpan _CalculateRemainingTime(DateTime dueTime)
    {
        return dueTime.Subtract(GameClientMgr.GetServerTime().ToUniversalTime());
    }

    /// <summary>
    /// Builds one DATASET per saved deck, keyed by deck name. Faction display data comes only from
    /// the first selected hero's repo row. A deck with no heroes, or whose first hero has no repo
    /// row, carries just its name.
    /// </summary>
    public static List<DATASET> GetSavedDeck()
    {
        List<DATASET> result = new List<DATASET>();
        Dictionary<string, Deck> heroesDeck = GameClientMgr.GetMyGameInfo().HeroesDeck;
        foreach (KeyValuePair<string, Deck> entry in heroesDeck)
        {
            DATASET deck = new DATASET();
            deck.Add("name", entry.Key);
            if (entry.Value.SelectedHeroes.Count > 0)
            {
                List<DATASET> heroData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, entry.Value.SelectedHeroes[0]);
                if (heroData.Count > 0)
                {
                    if (heroData[0].ContainsKey("factionname"))
                    {
                        deck.Add("faction", LanguageManager.ExtractFromLanguage(heroData[0].GetTableList("factionname")));
                    }

                    if (heroData[0].ContainsKey("faction"))
                    {
                        deck.Add("factiontype", Convert.ToInt32(heroData[0]["faction"]));
                    }
                }
            }

            result.Add(deck);
        }

        return result;
    }

    /// <summary>
    /// Returns hero repo rows only for an existing deck whose faction is HEAVEN or HELL and matches
    /// the player's current faction; otherwise the list is empty. Heroes missing from the repo are
    /// skipped, so the list can be shorter than the deck.
    /// </summary>
    public static List<DATASET> GetSavedDeckByName(string deckName)
    {
        List<DATASET> result = new List<DATASET>();
        Dictionary<string, Deck> heroesDeck = GameClientMgr.GetMyGameInfo().HeroesDeck;
        if (heroesDeck.ContainsKey(deckName))
        {
            GAMEFACTION faction = GAMEFACTION.NONE;
            switch (heroesDeck[deckName].Faction)
            {
                case Faction.HEAVEN:
                    faction = GAMEFACTION.HEAVEN;
                    break;
                case Faction.HELL:
                    faction = GAMEFACTION.HELL;
                    break;
            }

            if (faction != GAMEFACTION.NONE && faction == PlayerManager.Faction)
            {
                for (int i = 0; i < heroesDeck[deckName].SelectedHeroes.Count; i++)
                {
                    List<DATASET> heroData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, heroesDeck[deckName].SelectedHeroes[i]);
                    if (heroData.Count > 0)
                    {
                        result.Add(heroData[0]);
                    }
                }
            }
        }

        return result;
    }

    #region Search APIs

    /// <summary>
    /// Returns its result instead of calling a callback. "UID" is copied into the result only when
    /// the input had one. Without it, comparebool is false.
    /// </summary>
    public static DATASET UserIsMyself(DATASET input)
    {
        DATASET callbackParm = new DATASET();

        long UID = 0;
        bool result = false;
        if (input.ContainsKey("UID"))
        {
            UID = long.Parse(input["UID"].ToString());
            result = UID == GameClientMgr.GetMyUserInfo().UId;
            callbackParm.Add("UID", UID);
        }

        callbackParm.Add("comparebool", result);
        return callbackParm;
    }

    /// <summary>
    /// True only when the parsed UID is a key in the friend dictionary; a missing "UID" key gives
    /// false.
    /// </summary>
    public static DATASET UserIsFriend(DATASET input)
    {
        DATASET callbackParm = new DATASET();

        long UID = 0;
        bool result = false;
        if (input.ContainsKey("UID"))
        {
            UID = long.Parse(input["UID"].ToString());
            result = GameClientMgr.GetFriendList().ContainsKey(UID);
        }

        callbackParm.Add("comparebool", result);
        return callbackParm;
    }

    /// <summary>
    /// False both for non-friends and for friends whose status is anything other than ONLINE.
    /// </summary>
    public static DATASET CheckFriendOnline(DATASET input)
    {
        DATASET callbackParm = new DATASET();

        long UID = 0;
        bool result = false;
        if (input.ContainsKey("UID"))
        {
            UID = long.Parse(input["UID"].ToString());
            if (GameClientMgr.GetFriendList().ContainsKey(UID))
            {
                result = GameClientMgr.GetFriendList()[UID].Status == UserStatus.ONLINE;
            }
        }

        callbackParm.Add("comparebool", result);
        return callbackParm;
    }

    /// <summary>
    /// Asks GameClientMgr whether unread chat from this UID exists; a missing "UID" key gives false
    /// without asking.
    /// </summary>
    public static DATASET CheckNewMsgFromUser(DATASET input)
    {
        DATASET callbackParm = new DATASET();

        long UID = 0;
        bool result = false;
        if (input.ContainsKey("UID"))
        {
            UID = long.Parse(input["UID"].ToString());
            result = GameClientMgr.IsNewChatMsg(UID);
        }

        callbackParm.Add("comparebool", result);
        return callbackParm;
    }

    /// <summary>
    /// Uses the IsNewChatMsg overload with no argument.
    /// </summary>
    public static DATASET CheckNewMsg()
    {
        return new DATASET{
            { "comparebool", GameClientMgr.IsNewChatMsg() }
        };
    }

    /// <summary>
    /// Checks the global chat room by the name held on the singleton instance.
    /// </summary>
    public static DATASET CheckNewMsgFromGlobalChatRoom()
    {
        return new DATASET { { "comparebool", GameClientMgr.IsNewChatMsg(Instance.GlobalChatRoomName) } };
    }
    #endregion
}
