/*
 * Drives Facebook account actions for the UI: login, bind, unbind, friend lookups and login-state
 * checks. Each request shows the loading overlay and passes FacebookProvider.Instance to a
 * GameClientMgr call, together with one of the private _onFB callbacks. Those callbacks turn the
 * ServerResult into a DATASET with a "comparebool" flag and a "message" text. The text comes from
 * APIManager.TranslateResultCodeToString, keyed by the matching API_ field; the callback passes
 * the DATASET to _onDeferredCallback and hides the overlay. The state checks build the same
 * "comparebool" DATASET at once from the Facebook SDK and the stored user info, while friend
 * listing subscribes to a server event that removes itself on first delivery.
 */
using UnityEngine;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.External.FacebookExternal;
using System.Collections.Generic;
using PrileTia.Nornelia.Net.Result;
using Facebook.Unity;

public class UIActionFBCommand : UIActionThirdPartyCommand
{
    /// <summary>
    /// Result-code keys passed to APIManager.TranslateResultCodeToString with the ServerResult, so
    /// each operation's callback picks its message text through its own key; as public instance
    /// fields they can differ per instance.
    /// </summary>
    public int API_ADD_FBFriend = 34;
    public int API_FB_Login = 35;
    public int API_FB_Bind = 36;
    public int API_FB_Unbind = 37;

    public UIActionFBCommand() : base()
    {

    }
    protected override void _onEnable()
    {
        

    }
    protected override void _onDisable()
    {
       

    }
    public override void Login()
    {

        // The overlay stays up until _onFBLogin hides it, on success and failure alike.
        UIManager.ShowLoading(true, false, LanguageManager.GetString(139));
        GameClientMgr.LoginUsingExternal(FacebookProvider.Instance, null, new GameClientMgrCallback(_onFBLogin));
    }
    public override void Register()
    {

    }
    public override void Bind()
    {
        // A non-empty stored Facebook user id means the game account is already linked, so binding
        // again is skipped and the request becomes a plain Login.
        string userId = GameClientMgr.GetMyUserInfo().FbUserId;
        if (!string.IsNullOrEmpty(userId))
        {
            Debug.Log("Already binded to FB account, do login instead");
            Login();
            return;
        }

        UIManager.ShowLoading(true, false, string.Empty);
        GameClientMgr.BindExternal(FacebookProvider.Instance, null, new GameClientMgrCallback(_onFBBind));
    }
    public override void UnBind()
    {
        Debug.LogWarning("Unbind");
        UIManager.ShowLoading(true, false, string.Empty);
        // Empty username and password are sent here; UnBind_NotCompletedAcc supplies user-entered
        // credentials to the same call and shares _onFBUnbind.
        GameClientMgr.UnbindExternal(string.Empty,string.Empty,FacebookProvider.Instance, null, new GameClientMgrCallback(_onFBUnbind));
    }
    public void UnBind_NotCompletedAcc(object parm)
    {
        Debug.LogWarning("UnBind_NotCompletedAcc");
        // Anything other than a DATASET is ignored and no reply is sent back.
        if (parm != null && parm is DATASET)
        {
             Debug.LogWarning("UnBind_NotCompletedAcc1");
            DATASET paramDict = (DATASET)parm;
            // Expected order of "input" is username, password, password repeat; a missing or
            // wrongly typed entry leaves this empty list, which then fails the count check.
            List<string> inputList = new List<string>();
            if (paramDict.ContainsKey("input") && paramDict["input"] is List<string>)
            {
                inputList = (List<string>)paramDict["input"];
            }
            DATASET outPut = new DATASET();
            // Each failed check stores its DATASET in OutputParameter and runs CmdDelegateList
            // directly instead of _onDeferredCallback, then returns before any server call; checks
            // run in order, so only the first failure is reported.
            if (inputList.Count < 3)
            {
                outPut.Add("comparebool", false);
                outPut.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_Fail));
                OutputParameter = outPut;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }
            if (string.IsNullOrEmpty(inputList[0]))
            {
                outPut.Add("comparebool", false);
                outPut.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_UsernameEmpty));
                OutputParameter = outPut;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }
            if (string.IsNullOrEmpty(inputList[1]))
            {
                outPut.Add("comparebool", false);
                outPut.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_PasswordEmtpy));
                OutputParameter = outPut;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }

            // string.Compare here is culture-sensitive and case-sensitive, and any non-zero result
            // is a mismatch, e.g. "abc" against "ABC" stops here while "abc" against "abc" goes on
            // to the unbind call.
            if (string.Compare(inputList[1], inputList[2]) != 0)
            {
                outPut.Add("comparebool", false);
                outPut.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_PasswordMismatch));
                OutputParameter = outPut;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }

            UIManager.ShowLoading(true, false, string.Empty);
            GameClientMgr.UnbindExternal(inputList[0], inputList[1], FacebookProvider.Instance, null, new GameClientMgrCallback(_onFBUnbind));
        }
    }
    public void LoadPhoto(object parm)
    {
    }
    public void AddFbFriendInNornelia(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            Debug.Log("AddFbFriendInNornelia");
            DATASET paramDict = (DATASET)parm;
            if (paramDict.ContainsKey("fbid"))
            {
                Debug.Log("AddFbFriendInNornelia "+paramDict["fbid"].ToString());
                // The single id is wrapped into a one-element array for GetFbFriends; other keys
                // in the DATASET are ignored.
                GameClientMgr.GetFbFriends(new List<string> { paramDict["fbid"].ToString() }.ToArray(), true, new GameClientMgrCallback(_onAddFbFriendInNornelia));
            }
            
        }
    }

    private void _onAddFbFriendInNornelia(ServerResult result, object obj, object parm = null)
    {
        Debug.Log(result);
        DATASET outDataset = new DATASET();
        switch (result)
        {
            case ServerResult.Success:
                outDataset.Add("comparebool", true);
                break;
            default:
                outDataset.Add("comparebool", false);
                break;
        }
        outDataset.Add("message", APIManager.TranslateResultCodeToString(API_ADD_FBFriend, result));
        _onDeferredCallback(outDataset);
        UIManager.ShowLoading(false, false, string.Empty);
    }

    public void Invite()
    {

        FacebookProvider.Instance.Invite();

    }
    public void CheckIsFBLogin()
    {


        DATASET outDataset = new DATASET();
        // Reflects only the Facebook SDK session, not whether the game account is linked;
        // CheckIsAccBinded covers that.
        outDataset.Add("comparebool", FB.IsLoggedIn);
        _onDeferredCallback(outDataset);
    }


    public void CheckIsAccBinded()
    {
        DATASET outDataset = new DATASET();
        string userId = GameClientMgr.GetMyUserInfo().FbUserId;
        // True only when a Facebook id is stored, the SDK is logged in and the current token
        // belongs to that same id; the && order means CurrentAccessToken is read only once
        // FB.IsLoggedIn is true. E.g. stored "111" with a token for "222" gives false.
        var result = !string.IsNullOrEmpty(userId) && FB.IsLoggedIn && AccessToken.CurrentAccessToken.UserId == userId;
        outDataset.Add("comparebool", result);
        Debug.LogWarning("CheckIsAccBinded" + result + " [" + userId + "][" + FB.IsLoggedIn + "]" + (AccessToken.CurrentAccessToken != null ? "[" +AccessToken.CurrentAccessToken.UserId+"]":string.Empty));
        _onDeferredCallback(outDataset);
    }
    
    public void GetFbFriendsInNornelia()
    {
        // The handler is attached before the request is made and detaches itself in
        // _onFbFriendsInNorneliaCallback, so each call here gets at most one delivery.
        GameClientMgr.serverMgr.OnFbFriendsInNorneliaCallback += _onFbFriendsInNorneliaCallback;
        FacebookProvider.Instance.GetFbFriendsInNornelia();
    }
    private void _onFBLogin(ServerResult result, object obj, object parm = null)
    {
        Debug.Log(result);
        DATASET outDataset = new DATASET();
        switch (result)
        {
            case ServerResult.Success:
                outDataset.Add("comparebool", true);
                // Only a successful login calls PlayerManager.DoneLogin, and it does so before the
                // result reaches the UI.
                PlayerManager.DoneLogin();
            
                break;
            default:
                outDataset.Add("comparebool", false);
                break;
        }
        outDataset.Add("message", APIManager.TranslateResultCodeToString(API_FB_Login, result));
        _onDeferredCallback(outDataset);
        UIManager.ShowLoading(false, false, string.Empty);
    }
    private void _onFBBind(ServerResult result, object obj, object parm = null)
    {
        Debug.Log("_onFBBind" + result);
        DATASET outDataset = new DATASET();
        switch (result)
        {
            case ServerResult.Success:
                outDataset.Add("comparebool", true);
                // A successful bind raises the Facebook login-check event so listeners can refresh
                // their state.
                UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_FBCheckIsLogin, null);
                break;
            default:
                outDataset.Add("comparebool", false);
                break;
        }
        outDataset.Add("message", APIManager.TranslateResultCodeToString(API_FB_Bind, result));
        _onDeferredCallback(outDataset);
        UIManager.ShowLoading(false, false, string.Empty);
    }
    private void _onFBUnbind(ServerResult result, object obj, object parm = null)
    {
        Debug.Log("_onFBUnbind" + result);
        DATASET outDataset = new DATASET();
        switch (result)
        {
            case ServerResult.Success:
                outDataset.Add("comparebool", true);
                // On success the login-check event is raised first and the stored Facebook account
                // is cleared after it.
                UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_FBCheckIsLogin, null);
                GameClientMgr.ClearFacebookAcc();
                break;
            default:
                outDataset.Add("comparebool", false);
                break;
        }
        outDataset.Add("message", APIManager.TranslateResultCodeToString(API_FB_Unbind, result));
        _onDeferredCallback(outDataset);
        UIManager.ShowLoading(false, false, string.Empty);
    }
    private void _onFbFriendsInNorneliaCallback(ServerResult result, object obj)
    {
        // Unsubscribes before looking at the payload, so even an unusable reply ends the
        // subscription.
        GameClientMgr.serverMgr.OnFbFriendsInNorneliaCallback -= _onFbFriendsInNorneliaCallback;
        if (obj != null && obj is DATASET)
        {
            DATASET inDataset = (DATASET)obj;
            // The server's DATASET is forwarded as is, without the "comparebool" and "message"
            // entries the other callbacks build.
            _onDeferredCallback(inDataset);
            UIManager.ShowLoading(false, false, string.Empty);
        }
    }
}
