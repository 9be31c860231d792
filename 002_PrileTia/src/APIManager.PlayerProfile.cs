/*
 * Requests a player's match history or team membership from the game server through GameClientMgr
 * and turns each reply into a DATASET for the caller. Each public request shows a loading
 * indicator and passes the caller's Action<DATASET> to GetUserInfo as an opaque callback
 * parameter. The matching _done handler receives that action back, converts the reply only on
 * SUCCESS, invokes the action and then hides the indicator. The profile handler follows the same
 * pattern for ProfileInfo replies.
 */
using System;

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;

using UnityEngine;


public partial class APIManager : MonoBehaviour
{
    /// <summary>
    /// The object parameter carries the caller's Action&lt;DATASET&gt;. On any result other than
    /// SUCCESS the action is never invoked, so callers get no failure notice through it.
    /// </summary>
    private static void _doneGetPlayerProfile(ServerResult result, object obj, object _callbackParam = null) {
        if (_callbackParam == null)
            return;

        switch (result) {
        case ServerResult.SUCCESS:
        {
            Debug.Log("_doneGetPlayerProfile" + result);
            ProfileInfo myinfo = (ProfileInfo)obj;
            
            DATASET data = new DATASET();
            _ConvertProfileInfoToDATASET(myinfo, ref data);

            Action<DATASET> callback = (Action<DATASET>) _callbackParam;
            // Delegate.Target is null for delegates bound to static methods, so such callbacks are
            // skipped. Only instance-method or closure targets receive the data.
            if (callback != null && callback.Target != null)
                callback(data);
            break;
        }
        default:
            break;
        }
        UIManager.ShowLoading(false);
    }



    public static void GetPlayerHistory(DATASET input, Action<DATASET> defferedCallback) {
        long uid = 0;
        // A missing "UID" key leaves uid at 0. Convert.ToInt64 throws if the stored value cannot
        // be converted to a long.
        if (input.ContainsKey("UID")) {
            uid = Convert.ToInt64(input["UID"]);
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetUserInfo(uid, GameClientMgr.CallbackType.CBT_GET_USER_HISTORY, _doneGetPlayerHistory, defferedCallback);
    }
    private static void _doneGetPlayerHistory(ServerResult result, object obj, object _callbackParam = null) {
        if (_callbackParam == null)
            return;

        switch (result) {
        case ServerResult.SUCCESS:
        {
            Debug.Log("_doneGetPlayerHistory" + result);
            HistoryRecord histRec = (HistoryRecord)obj;

            DATASET data = new DATASET();
            _ConvertHistoryRecToDATASET(ref histRec, ref data);

            Action<DATASET> callback = (Action<DATASET>) _callbackParam;
            if (callback != null && callback.Target != null)
                callback(data);
            break;
        }
        default:
            break;
        }
        UIManager.ShowLoading(false);
    }


    public static void GetPlayerTeam(DATASET input, Action<DATASET> defferedCallback) {
        long uid = 0;
        if (input.ContainsKey("UID")) {
            uid = Convert.ToInt64(input["UID"]);
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetUserInfo(uid, GameClientMgr.CallbackType.CBT_GET_USER_TEAMMEMBERINFO, _doneGetPlayerTeam, defferedCallback);
    }
    private static void _doneGetPlayerTeam(ServerResult result, object obj, object _callbackParam = null) {
        if (_callbackParam == null)
            return;

        switch (result) {
        case ServerResult.SUCCESS:
            {
                TeamMemberInfo teamInfo = (TeamMemberInfo)obj;
                Debug.Log("_doneGetPlayerTeam " + result);
                DATASET data = new DATASET();
                // A null reply is treated as the player having no team. The conversion is skipped
                // and isinteam is false, so the callback still receives a DATASET holding only
                // that flag.
                if (teamInfo != null)
                    _ConvertTeamMemberInfoToDATASET(ref teamInfo, ref data);
                data.Add("isinteam", teamInfo != null? true : false);

                Action<DATASET> callback = (Action<DATASET>) _callbackParam;
                if (callback != null && callback.Target != null)
                    callback(data);
                break;
            }
        default:
            break;
        }
        UIManager.ShowLoading(false);
    }
}
