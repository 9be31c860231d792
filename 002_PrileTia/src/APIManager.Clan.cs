/*
 * Turns clan, leaderboard, chat-status and profile requests from the UI into GameClientMgr calls,
 * and turns the server replies into DATASET dictionaries for UI callbacks. Each operation is a
 * pair of methods. The entry method reads its arguments, usually shows a non-modal loading
 * indicator, and passes a _done handler along with the caller's Action<DATASET> as an opaque
 * parameter. The handler casts that parameter back, hides the indicator, fills "comparebool" and
 * usually a translated "message", and invokes the callback. Several handlers, and every incoming
 * push event, first refresh through GetMyClanMemberInfo, which then hands the prepared DATASET to
 * the final callback.
 */
using UnityEngine;
using System.Collections;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Photon.Dto;
using System;
using PrileTia.Nornelia.UserType;
using System.Collections.Generic;

public partial class APIManager : MonoBehaviour
{
    #region Get World Leaderboard

    /// <summary>
    /// Coroutine entry for the clan leaderboard. Every filter is optional: a missing key leaves
    /// roomtype at 0 and the other filters null, and they go to GameClientMgr unchanged. It ends on
    /// its first step; the result arrives later through _doneGetClanLeaderboard.
    /// </summary>
    IEnumerator _getClanLeaderboard(DATASET input)
    {
        System.Action<DATASET> callback = null;
        int roomtype = 0;
        int? roomid = null;
        Faction? faction = null;
        int? month = null;
        int? year = null;
        int? seasonid = null;

        if (input.ContainsKey("roomtype"))
        {
            roomtype = Convert.ToInt32(input["roomtype"]);
        }
        if (input.ContainsKey("roomid"))
        {
            roomid = Convert.ToInt32(input["roomid"]);
        }
        if (input.ContainsKey("faction"))
        {
            // The integer is cast straight to Faction, so a number with no matching enum member
            // still produces a Faction value.
            faction = (Faction) Convert.ToInt32(input["faction"]);
        }
        if (input.ContainsKey("month"))
        {
            month = Convert.ToInt32(input["month"]);
        }
        if (input.ContainsKey("year"))
        {
            year = Convert.ToInt32(input["year"]);
        }
        if (input.ContainsKey("seasonid"))
        {
            seasonid = Convert.ToInt32(input["seasonid"]);
        }

        if (input.ContainsKey("callback"))
        {
            // A null entry stays null. A value that is not an Action<DATASET> throws
            // InvalidCastException here, before any request is sent.
            callback = (System.Action<DATASET>)input["callback"];
        }

        // The callback rides along as the opaque parameter and comes back as _callbackParam in the
        // handler.
        GameClientMgr.GetClanLeaderboard(roomtype, roomid, faction, month, year, seasonid, _doneGetClanLeaderboard, callback);
        yield break;
    }

    /// <summary>
    /// Builds one DATASET per leaderboard entry and puts them under "list" on success. It then
    /// raises the leaderboard-loaded UI event and calls the callback.
    /// </summary>
    static void _doneGetClanLeaderboard(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
            callback = (System.Action<DATASET>)_callbackParam;

        DATASET output = new DATASET();

        // A null list on success still yields "comparebool" true and an empty "list".
        List<ClanLeaderboardEntry> list = (List<ClanLeaderboardEntry>)obj;

        Debug.Log("DoneGetClanLeaderBoard" + result);

        // Hides the loading indicator for both success and failure.
        UIManager.ShowLoading(false);


        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    List<DATASET> compare = new List<DATASET>();

                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; ++i)
                        {
                            DATASET data = new DATASET();
                            // "index" is the 1-based position in the order the server returned,
                            // independent of "rank"; the third entry gets index 3.
                            data.Add("index", i + 1);
                            // Since an int cannot exceed int.MaxValue, this matches only a rank of
                            // exactly int.MaxValue. That rank is stored as the string "> 1000", so
                            // consumers of "rank" must accept either a string or an int.
                            if (list[i].Rank >= int.MaxValue)
                            {
                                data.Add("rank", "> 1000");
                            }
                            else
                            {
                                data.Add("rank", list[i].Rank);
                            }
							// The clan ID is stored as a string, while "leaderid" keeps the type
							// of LeaderID.
							data.Add("clanid", list[i].ID.ToString());
                            data.Add("name", list[i].Name);
                            data.Add("win", list[i].Win);
                            data.Add("loss", list[i].Lose);
                            data.Add("netwin", list[i].NetWin);
                            data.Add("membercount", list[i].MemCount);
                            int RankChange = list[i].RankChange;
                            // Only positive changes get an explicit sign: 3 becomes "+3", -2 stays
                            // "-2", and 0 stays "0".
                            string rankChangeString = RankChange > 0 ?  "+" + RankChange.ToString() : RankChange.ToString();
                            data.Add("rankchange", rankChangeString);
                            data.Add("leaderid", list[i].LeaderID);
                            data.Add("leadername", list[i].LeaderBattleTag);
                            data.Add("gold", list[i].Gold);
                            data.Add("gem", list[i].Gem);
                            data.Add("level", list[i].Level);
                            data.Add("maxmembercount", list[i].MaxMemCount);
                            data.Add("mode", (int) list[i].Mode);
                            // Logo parts are looked up in the logo repository by ID. Each key is
                            // added only when the lookup returns at least one row containing
                            // "sprite", so "logobg", "logofg" and "logoframe" may be absent.
                            var resLogoBg = RepoManager.GetRepoData(RepoManager.Instance.LogoRepoID, list[i].Logo.Background);
                            if (resLogoBg.Count > 0 && resLogoBg[0].ContainsKey("sprite"))
                            {
                                data.Add("logobg", resLogoBg[0]["sprite"]);
                            }
                            var resLogoFg = RepoManager.GetRepoData(RepoManager.Instance.LogoRepoID, list[i].Logo.Foreground);
                            if (resLogoFg.Count > 0 && resLogoFg[0].ContainsKey("sprite"))
                            {
                                data.Add("logofg", resLogoFg[0]["sprite"]);
                            }
                            var resLogoFrame = RepoManager.GetRepoData(RepoManager.Instance.LogoRepoID, list[i].Logo.Background);
                            if (resLogoFrame.Count > 0 && resLogoFrame[0].ContainsKey("sprite"))
                            {
                                data.Add("logoframe", resLogoFrame[0]["sprite"]);
                            }
                            compare.Add(data);
                        }
                    }

                    output.Add("list", compare);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    break;
                }
        }

        // The message is translated in the leaderboard API context for both outcomes.
        output.Add("message", TranslateResultCodeToString(Instance.API_Get_Leaderboard, result));

        // The loaded event fires on success and failure alike, before the callback runs.
        UIRaiseEvent.RaiseEventByID(Instance.EventID_WorldLeaderboardLoaded);

        // A delegate bound to a static method has a null Target, so such a callback is never
        // called here.
        if (callback != null && callback.Target != null)
        {
            callback(output);
        }
    }

    #endregion

    /// <summary>
    /// Sends the request without showing a loading indicator, although the handler hides one when
    /// the reply arrives.
    /// </summary>
    public static void GetClanPendingList(long UId, System.Action<DATASET> defferedCallback)
    {
        GameClientMgr.GetClanPendingList(UId, _doneGetClanPendingList, defferedCallback);
    }

    /// <summary>
    /// On success, converts each pending member into a DATASET under "list"; on failure only
    /// "comparebool" false and "message" are set.
    /// </summary>
    static void _doneGetClanPendingList(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
            callback = (System.Action<DATASET>)_callbackParam;

        DATASET output = new DATASET();

        List<ClanMemberInfo> list = (List<ClanMemberInfo>)obj;

        Debug.Log("_doneGetClanPendingList" + result);

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    List<DATASET> compare = new List<DATASET>();

                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; ++i)
                        {
                            ClanMemberInfo info = list[i];

                            DATASET data = new DATASET();

                            // Each element is copied into a local first because a list indexer
                            // result cannot be passed by ref.
                            _ConvertClanMemberInfoToDATASET(ref info, ref data);

                            compare.Add(data);
                        }
                    }

                    output.Add("list", compare);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    break;
                }
        }

        output.Add("message", TranslateResultCodeToString(Instance.API_General, result));

        // The indicator is hidden after the output is complete and before the callback runs.
        UIManager.ShowLoading(false);

        // Callbacks bound to static methods (null Target) are not invoked.
        if (callback != null && callback.Target != null)
        {
            callback(output);
        }
    }

    /// <summary>
    /// Input must contain "UID" and "clanid", because both are read without a ContainsKey check.
    /// Both values are converted to int.
    /// </summary>
    public static void AcceptJoinRequest(DATASET Input, System.Action<DATASET> defferedCallback)
    {
        int UID = Convert.ToInt32(Input["UID"]);
        int clanId = Convert.ToInt32(Input["clanid"]);

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.AcceptJoinRequest(UID, clanId, _doneAcceptJoinRequest, defferedCallback);
    }

    static void _doneAcceptJoinRequest(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("_doneAcceptJoinRequest: " + result);
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
            callback = (System.Action<DATASET>)_callbackParam;

        UIManager.ShowLoading(false);


        DATASET output = new DATASET();

        // The message is computed before branching, so it is present on both paths.
        output.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    // On success the callback is not called directly. The output becomes the
                    // "input" of GetMyClanMemberInfo, which shows the indicator again and later
                    // passes this same output to the callback.
                    GetMyClanMemberInfo(output, callback);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    // On failure the callback is called immediately, with only a null check.
                    if (callback != null)
                    {
                        callback(output);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Same inputs as AcceptJoinRequest: "UID" and "clanid" are required.
    /// </summary>
    public static void RejectJoinRequest(DATASET Input, System.Action<DATASET> defferedCallback)
    {
        int UID = Convert.ToInt32( Input["UID"]);
        int clanId = Convert.ToInt32(Input["clanid"]);

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.RejectJoinRequest(UID, clanId, _doneRejectJoinRequest, defferedCallback);
    }

    /// <summary>
    /// Calls back directly on success and failure, with no member-info refresh afterwards.
    /// </summary>
    static void _doneRejectJoinRequest(ServerResult result, object obj, object _callbackParam = null)
    {
        DATASET output = new DATASET();

        // A null parameter casts to a null delegate, and the null check below then skips the
        // callback.
        System.Action<DATASET> callback = (System.Action<DATASET>)_callbackParam;

        UIManager.ShowLoading(false);

        Debug.Log("RejectJoinRequest :" + result);

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    break;
                }
        }

        output.Add("message", TranslateResultCodeToString(Instance.API_General, result));

        if (callback != null)
        {
            callback(output);
        }
    }

    /// <summary>
    /// Only "UID" is read, and it is required.
    /// </summary>
    public static void ClanPromoteLeader(DATASET Input, System.Action<DATASET> defferedCallback)
    {
        int UID = Convert.ToInt32(Input["UID"]);

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.ClanPromoteLeader(UID, _doneClanPromoteLeader, defferedCallback);
    }

    /// <summary>
    /// On success it refreshes through GetMyClanMemberInfo before calling back; on failure it calls
    /// back at once.
    /// </summary>
    static void _doneClanPromoteLeader(ServerResult result, object obj, object parm = null)
    {
        Debug.Log("_doneClanPromoteLeader: " + result);
        System.Action<DATASET> callback = null;
        if (parm != null)
            callback = (System.Action<DATASET>)parm;

        UIManager.ShowLoading(false);

        DATASET output = new DATASET();

        output.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    GetMyClanMemberInfo(output, callback);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    if (callback != null)
                    {
                        callback(output);
                    }
                    break;
                }
        }
    }
    /// <summary>
    /// Only "UID" is read, and it is required.
    /// </summary>
    public static void ClanPromote(DATASET Input, System.Action<DATASET> defferedCallback)
    {
        int UID = Convert.ToInt32(Input["UID"]);

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.ClanPromote(UID, _doneClanPromote, defferedCallback);
    }

    /// <summary>
    /// Follows the same success-refresh and failure-direct pattern as _doneClanPromoteLeader.
    /// </summary>
    static void _doneClanPromote(ServerResult result, object obj, object parm = null)
    {
        Debug.Log("_doneClanPromote: " + result);
        System.Action<DATASET> callback = null;
        if (parm != null)
            callback = (System.Action<DATASET>)parm;

        UIManager.ShowLoading(false);

        DATASET output = new DATASET();

        output.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    GetMyClanMemberInfo(output, callback);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    if (callback != null)
                    {
                        callback(output);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Only "UID" is read, and it is required.
    /// </summary>
    public static void ClanDemote(DATASET Input, System.Action<DATASET> defferedCallback)
    {
        int UID = Convert.ToInt32(Input["UID"]);

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.ClanDemote(UID, _doneClanDemote, defferedCallback);
    }

    /// <summary>
    /// Unlike promotion, a successful demotion calls back directly with no refresh, and the message
    /// uses the general API context.
    /// </summary>
    static void _doneClanDemote(ServerResult result, object obj, object _callbackParam = null)
    {
        DATASET output = new DATASET();

        System.Action<DATASET> callback = (System.Action<DATASET>)_callbackParam;

        Debug.Log("_doneClanDemote :" + result);

        UIManager.ShowLoading(false);


        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    break;
                }
        }

        output.Add("message", TranslateResultCodeToString(Instance.API_General, result));

        if (callback != null)
        {
            callback(output);
        }
    }

    /// <summary>
    /// Only "UID" is read, and it is required.
    /// </summary>
    public static void ClanKick(DATASET Input, System.Action<DATASET> defferedCallback)
    {
        int UID = Convert.ToInt32(Input["UID"]);

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.ClanKick(UID, _doneClanKick, defferedCallback);
    }

    /// <summary>
    /// On success the member-info refresh runs before the callback; on failure the callback runs
    /// directly.
    /// </summary>
    static void _doneClanKick(ServerResult result, object obj, object parm = null)
    {
        Debug.Log("_doneClanPromote: " + result);
        System.Action<DATASET> callback = null;
        if (parm != null)
            callback = (System.Action<DATASET>)parm;

        UIManager.ShowLoading(false);

        DATASET output = new DATASET();

        output.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    GetMyClanMemberInfo(output, callback);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    if (callback != null)
                    {
                        callback(output);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// The callback comes from Input["callback"] rather than from a separate parameter. "amount",
    /// "currency" and "callback" are all required, and the currency integer is cast to CurrencyType
    /// without a range check.
    /// </summary>
    public static void ClanExchange(DATASET Input)
    {
        int amount = Convert.ToInt32(Input["amount"]);
        PrileTia.Nornelia.CurrencyType currency = (PrileTia.Nornelia.CurrencyType)Convert.ToInt32(Input["currency"]);
        System.Action<DATASET> callback = (System.Action<DATASET>)Input["callback"];

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.ClanExchange(currency, amount, _doneClanExchange, callback);
    }

    /// <summary>
    /// Reports only success or failure plus the translated message; no data from obj is copied into
    /// the output.
    /// </summary>
    static void _doneClanExchange(ServerResult result, object obj, object _callbackParam = null)
    {
        DATASET output = new DATASET();
        System.Action<DATASET> callback = (System.Action<DATASET>)_callbackParam;

        Debug.Log("_doneClanExchange :" + result);

        UIManager.ShowLoading(false);


        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    break;
                }
        }

        output.Add("message", TranslateResultCodeToString(Instance.API_General, result));

        if (callback != null)
        {
            callback(output);
        }
    }

    /// <summary>
    /// A missing "keyword" sends an empty string to the search.
    /// </summary>
    public static void ClanSearch(DATASET input, System.Action<DATASET> deferredCallback)
    {
        // Search keyword
        string keyword = string.Empty;
        if (input.ContainsKey("keyword"))
        {
            keyword = (string)input["keyword"];
        }

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(147));

        GameClientMgr.ClanSearch(keyword, _doneClanSearch, deferredCallback);
    }

    /// <summary>
    /// Converts each found clan into a DATASET under "list".
    /// </summary>
    static void _doneClanSearch(ServerResult result, object obj, object parm = null)
    {
        System.Action<DATASET> callback = null;
        if (parm != null)
            callback = (System.Action<DATASET>)parm;

        DATASET output = new DATASET();

        SearchClanResponse searchResp = (SearchClanResponse)obj;
        List<ClanInfo> clanList = searchResp.ClanList;

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);

                    List<DATASET> compare = new List<DATASET>();

                    for (int i = 0; i < clanList.Count; ++i)
                    {
                        ClanInfo info = clanList[i];

                        DATASET data = new DATASET();

                        // The element is copied into a local so it can be passed by ref.
                        _ConvertClanInfoToDATASET(ref info, ref data);

                        compare.Add(data);
                    }

                    output.Add("list", compare);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    break;
                }
        }
        output.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        // Here the loading indicator is turned off only after the callback returns, the reverse of
        // most handlers in this class.
        if (callback != null)
        {
            callback(output);
        }

        UIManager.ShowLoading(false);
    }

    /// <summary>
    /// Takes no filters; all selection is left to the server call.
    /// </summary>
    public static void GetRecommendedCLanList(System.Action<DATASET> deferredCallback)
    {
        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.GetRecommendedClanList(_doneGetRecommendedClanList, deferredCallback);
    }

    /// <summary>
    /// Mirrors _doneClanSearch, except that obj is the list itself and a null list gives an empty
    /// "list". The callback must have a non-null Target, and the indicator is hidden after it runs.
    /// </summary>
    static void _doneGetRecommendedClanList(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
            callback = (System.Action<DATASET>)_callbackParam;

        DATASET output = new DATASET();

        List<ClanInfo> clanList = (List<ClanInfo>)obj;

        Debug.Log("_doneGetRecommendedClanList" + result);

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    List<DATASET> compare = new List<DATASET>();

                    if (clanList != null)
                    {
                        for (int i = 0; i < clanList.Count; ++i)
                        {
                            ClanInfo info = clanList[i];

                            DATASET data = new DATASET();

                            _ConvertClanInfoToDATASET(ref info, ref data);

                            compare.Add(data);
                        }
                    }

                    output.Add("list", compare);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    break;
                }
        }

        output.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));

        if (callback != null && callback.Target != null)
        {
            callback(output);
        }

        UIManager.ShowLoading(false);
    }

    /// <summary>
    /// Packs the caller's DATASET and callback into a context DATASET, which travels as the opaque
    /// parameter so that the handler can hand the same DATASET back later. The member-info reply
    /// itself is never merged into that DATASET.
    /// </summary>
    public static void GetMyClanMemberInfo(DATASET input, System.Action<DATASET> deferredCallback)
    {
        DATASET context = new DATASET();

        context.Add("input", input);
        context.Add("callback", deferredCallback);
        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(149));

        GameClientMgr.GetMyClanMemberInfo(_doneGetMyClanMemberInfo, context);
    }

    /// <summary>
    /// Ignores both result and o. The callback gets the original input whether the request
    /// succeeded or failed.
    /// </summary>
    static void _doneGetMyClanMemberInfo(ServerResult result, object o, object parm)
    {
        UIManager.ShowLoading(false);

        if (parm != null && parm is DATASET)
        {
            DATASET context = (DATASET)parm;

            // If either key is missing, or a value has the wrong type, nothing is called and the
            // caller's callback is silently dropped.
            if (context.ContainsKey("input") && context.ContainsKey("callback"))
            {
                object input = context["input"];
                object callback = context["callback"];

                if (input != null && input is DATASET && callback != null && callback is System.Action<DATASET>)
                {
                    DATASET inputDataset = (DATASET)input;
                    System.Action<DATASET> callbackDataset = (System.Action<DATASET>)callback;
                    // The input DATASET is returned unchanged. For example, after a successful
                    // kick the callback receives the DATASET holding "message" and "comparebool"
                    // true.
                    callbackDataset(inputDataset);
                }
            }
            
        }
    }

    /// <summary>
    /// A missing "UID" leaves it at 0, and the invite is still sent with that value.
    /// </summary>
    public static void ClanInvite(DATASET Input, System.Action<DATASET> deferredCallback)
    {
        int UID = 0;
            
        if (Input.ContainsKey("UID"))
        {
            UID = Convert.ToInt32(Input["UID"]);
        }

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.ClanInvite(UID , _doneClanInvite, deferredCallback);
    }

    /// <summary>
    /// Reports success or failure plus a message from the general API context; obj is not read.
    /// </summary>
    static void _doneClanInvite(ServerResult result, object obj, object _callbackParam = null)
    {
        UIManager.ShowLoading(false);

        DATASET output = new DATASET();
        System.Action<DATASET> callback = (System.Action<DATASET>) _callbackParam;
        

        Debug.Log("_doneClanInvite :" + result);

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    output.Add("comparebool", true);
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    break;
                }
        }

        output.Add("message", TranslateResultCodeToString(Instance.API_General, result));

        if (callback != null)
        {
            callback(output);
        }
    }

    #region Clan

    /// <summary>
    /// Takes its filters as direct parameters rather than through a DATASET, and passes them
    /// unchanged to GameClientMgr.
    /// </summary>
    public static void GetClanRank(int roomtype, int? roomid, int? month, int? year, int? seasonid, System.Action<DATASET> deferredCallback)
    {
        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));

        GameClientMgr.GetClanRank(roomtype, roomid, month, year, seasonid, _doneGetClanRank, deferredCallback);

    }

    /// <summary>
    /// On success, adds the rank converted from o to an int; "rank" is absent on failure.
    /// </summary>
    static void _doneGetClanRank(ServerResult result, object o, object parm)
    {
        System.Action<DATASET> callback = null;
        if (parm != null)
            callback = (System.Action<DATASET>)parm;

        UIManager.ShowLoading(false);

        DATASET output = new DATASET();
        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    int Rank = Convert.ToInt32(o);
                    output.Add("rank", Rank);
                    output.Add("comparebool", true);
                    break;
                }
            default:
                output.Add("comparebool", false);
                break;
        }
        Debug.Log("_doneGetClanRank: " + result);

        output.Add("message", TranslateResultCodeToString(Instance.API_General, result));

        if (callback != null)
        {
            callback(output);
        }
    }

    #endregion

    #region Event Callback

    /// <summary>
    /// Each push handler ignores result and _callbackParam. It forwards the payload with its own
    /// event ID and message ID pair to _onIncomingClanEvent.
    /// </summary>
    static void _onIncomingClanJoinAccept(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("_onIncomingClanJoinAccept");
        _onIncomingClanEvent(obj, Instance.EventID_ClanJoinAccepted, Instance.MSGID_ClanJoinAccepted);
    }

    static void _onIncomingClanJoinReject(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("_onIncomingClanJoinReject");
        _onIncomingClanEvent(obj, Instance.EventID_TeamJoinRejected, Instance.MSGID_ClanJoinRejected);
    }

    static void _onIncomingClanKick(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("_onIncomingCLanKick");
        _onIncomingClanEvent(obj, Instance.EventID_ClanKicked, Instance.MSGID_ClanKicked);
        // The cached team info is cleared after _onIncomingClanEvent returns. This happens even
        // when the server flag check skipped the refresh.
        ServerManager.Instance.MyTeamInfoCached = null;
    }

    static void _onIncomingClanDisband(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("_onIncomingClanDisband + message : ");
        _onIncomingClanEvent(obj, Instance.EventID_CLanDisbanded, Instance.MSGID_ClanDisbanded);
    }

    static void _onIncomingClanPromote(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("_onIncomingClanPromote");
        _onIncomingClanEvent(obj, Instance.EventID_ClanPromoted, Instance.MSGID_ClanPromoted);
    }

    static void _onIncomingClanDemote(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("_onIncomingClanDemote");
        _onIncomingClanEvent(obj, Instance.EventID_ClanDemoted, Instance.MSGID_ClanDemoted);
    }

    static void _onIncomingClanPromoteLeader(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("_onIncomingClanPromoteLeader");
        _onIncomingClanEvent(obj, Instance.EventID_ClanPromotedLeader, Instance.MSGID_ClanPromotedLeader);
    }

    static void _onIncomingClanInvite(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("_onIncomingCLanInvite  + message:" +Instance.MSGID_ClanInvited);
        _onIncomingClanEvent(obj, Instance.EventID_ClanInvited, Instance.MSGID_ClanInvited);
    }

    /// <summary>
    /// Does nothing unless the server flag is set. When it is set, the payload (which must be a
    /// string or null for the cast) is removed from ServerManager's pending team event messages,
    /// and a member-info refresh starts.
    /// </summary>
    static void _onIncomingClanEvent(object obj, int eventId, int messageId)
    {
        if (UISetFlag.CheckFlag(Instance.FlagID_Server))
        {
            ServerManager.Instance.TeamEventMessages.Remove((String)obj);
			// This DATASET, holding the event ID and the localized message, is what
			// GetMyClanMemberInfo later passes back to _onIncomingClanEventCallback.
			GetMyClanMemberInfo(new DATASET(){{"event", eventId},{"message",LanguageManager.GetString(messageId)}} , _onIncomingClanEventCallback);
        }
    }

	/// <summary>
	/// Runs after the member-info refresh. Invite events skip the popup and go straight to the
	/// dismissal handler; every other event shows the team event popup, whose dismissal calls the
	/// same handler.
	/// </summary>
	static void _onIncomingClanEventCallback(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            int eventId = 0;
            DATASET data = (DATASET)parm;
            if (data.ContainsKey("event"))
            {
                eventId = Convert.ToInt32(data["event"]);
            }

            if(Instance.EventID_ClanInvited == eventId)
            {
                _onIncomingCLanEventPopupDismissed(data);
            }
            else
            {
                UIActionManager.ShowPopup(Instance.TeamEventPopupID, data, _onIncomingCLanEventPopupDismissed);   
            }

            // The UI event is raised right after the popup is requested, not when it is dismissed.
            // It reads data["event"] directly, which the DATASET built in _onIncomingClanEvent
            // always contains.
            UIRaiseEvent.RaiseEventByID((int)data["event"]);
        }
	}

	/// <summary>
	/// Ignores its argument; after each clan event it asks ServerManager to flush pending friend
	/// requests.
	/// </summary>
	static void _onIncomingCLanEventPopupDismissed(DATASET parm)
    {
        ServerManager.Instance.AttemptToFlushFriendReq();
    }

    #endregion

    /// <summary>
    /// No loading indicator is shown here, although the handler hides one.
    /// </summary>
    public static void GetGlobalChatStatus(System.Action<DATASET> defferedCallback)
    {
        GameClientMgr.GetGlobalChatStatus(_doneGetGlobalChatStatus, defferedCallback);
    }

    /// <summary>
    /// On success the output carries "datetime" and "status". A ban message and the violation list
    /// are added only when status is 1 and an end date exists. This handler never adds a translated
    /// result message.
    /// </summary>
    static void _doneGetGlobalChatStatus(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
            callback = (System.Action<DATASET>)_callbackParam;

        DATASET output = new DATASET();

        Debug.Log("_doneGetGlobalChatStatus" + result);

        switch (result)
        {
            case ServerResult.ResultOk:
                {
                    CanChatGlobalResponse response = obj as CanChatGlobalResponse;

                    output.Add("comparebool", true);
                    // "datetime" may be null, because EndDate is nullable.
                    output.Add("datetime", response.EndDate);
                    output.Add("status", response.Status);
                    if (response.Status == 1)
                    {
                        if (response.EndDate.HasValue)
                        {
                            // The remaining ban time is measured against UtcNow, so EndDate is
                            // treated as UTC; an end date already in the past gives a negative
                            // span.
                            TimeSpan? ts = response.EndDate - DateTime.UtcNow;
                            string endDate = Helper.TimeSpanToCustomString(ts.Value, LanguageManager.GetString(Instance.MSGID_Day));
                            output.Add("message", string.Format(LanguageManager.GetString(Instance.MSGID_GlobalChatBanned), endDate));

                            List<DATASET> list = new List<DATASET>();

                            int max = response.TotalViolationsForPermanent;
                            int violations = response.Violations;

                            // Builds one slot per violation up to the permanent-ban threshold,
                            // with the first Violations slots set to "generic" and the rest to
                            // "green1". With a threshold of 5 and 2 violations, the result is
                            // generic, generic, green1, green1, green1. More violations than the
                            // threshold marks every slot "generic", and a threshold of 0 or less
                            // gives an empty list.
                            for(int i=0;i<max;i++)
                            {
                                DATASET data = new DATASET();
                                data.Add("sprite", violations > 0 ? "generic" : "green1"); 
                                violations--;
                                list.Add(data);
                            }

                            output.Add("list", list);
                        }
                    }

                    
                    break;
                }
            default:
                {
                    output.Add("comparebool", false);
                    break;
                }
        }

        UIManager.ShowLoading(false);

        if (callback != null && callback.Target != null)
        {
            callback(output);
        }
    }

    /// <summary>
    /// A missing "UID" leaves it at 0. The value is converted to long, and the request is tagged
    /// with the user-profile callback type.
    /// </summary>
    public static void GetPlayerProfile(DATASET input, System.Action<DATASET> defferedCallback)
    {
        long UID = 0;

        if (input.ContainsKey("UID"))
        {
            UID = Convert.ToInt64(input["UID"]);
        }

        UIManager.ShowLoading(true, isModal: false, preferredMessage: LanguageManager.GetString(148));
        GameClientMgr.GetUserInfo(UID, GameClientMgr.CallbackType.CBT_GET_USER_PROFILE, _doneGetPlayerProfile, defferedCallback);
    }
}
