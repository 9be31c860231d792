/*
 * Drives Google Play Games actions for the UI: login, unbind, achievements, friend logging and
 * state checks. Login and unbind pass GPGSProvider.Instance to GameClientMgr with a private
 * callback. That callback converts the ServerResult into a DATASET carrying "comparebool" and a
 * "message" from APIManager.TranslateResultCodeToString, hands it to _onDeferredCallback and hides
 * the loading overlay. Achievement requests go to GPGSManager, and the requested ids are also kept
 * in a static list that AchievementUnlocked answers from. The check methods reply at once with a
 * "comparebool" DATASET read from GPGSManager or ServerManager.
 */
using UnityEngine;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.External.GPGSExternal;
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Net.Result;


public class UIActionGPGSCommand : UIActionThirdPartyCommand
{
    /// <summary>
    /// Keys passed to TranslateResultCodeToString so login and unbind results each get their own
    /// message text.
    /// </summary>
    public int API_GPGS_Login = 43;
    public int API_GPGS_Unbind = 44;

    public UIActionGPGSCommand() : base()
    {

    }

    /// <summary>
    /// Static, so every instance shares it for the life of the process; it records only the ids
    /// this code asked to unlock, not what the Play Games service reports, and it starts empty on
    /// each run.
    /// </summary>
    private static List<string> unlockedAchievements = new List<string>();

    public override void Login()
    {
        UIManager.ShowLoading(true, false, String.Empty);
        GameClientMgr.LoginUsingExternal(GPGSProvider.Instance, null, new GameClientMgrCallback(_onGPGSLogin));
    }
    public override void Register()
    {

    }
    /// <summary>
    /// Bind, Register and Invite do nothing in this command.
    /// </summary>
    public override void Bind()
    {
    }
    public override void UnBind()
    {
        Debug.LogWarning("Unbind");
        UIManager.ShowLoading(true, false, string.Empty);
        // Unbinds with empty credentials; UnBind_NotCompletedAcc sends user-entered ones through
        // the same call and callback.
        GameClientMgr.UnbindExternal(string.Empty, string.Empty, GPGSProvider.Instance, null, new GameClientMgrCallback(_onGPGSUnbind));
    }
    public void Invite()
    {
    }

    public void LoadFriends()
    {
        // LoadFriendsCallback only logs the result; nothing is passed on to the UI.
        GPGSManager.LoadFriends(LoadFriendsCallback);
    }

    public void AchievementUnlocked(object parm)
    {
        // Stays false for a non-DATASET argument, a missing key or an empty id, so the caller
        // still gets a reply.
        bool output = false;

        if (parm != null && parm is DATASET)
        {
            DATASET paramDict = (DATASET)parm;
            string achievementToken = "";

            if (paramDict.ContainsKey("achievementid"))
            {
                // A direct cast, so the "achievementid" value must be a string or null.
                achievementToken = (string)paramDict["achievementid"];
            }

            if (!string.IsNullOrEmpty(achievementToken))
            {
                // Answers from the local list only, so an id unlocked in an earlier run reports
                // false until UnlockAchievement is called for it again.
                output = unlockedAchievements.Contains(achievementToken);
            }
        }

        DATASET outDataset = new DATASET();
        outDataset.Add("comparebool", output);
        _onDeferredCallback(outDataset);
    }

    public void UnlockAchievement(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET paramDict = (DATASET)parm;
            string achievementToken = "";
            // Defaults to 100 when no progress is given; a given value goes through
            // Convert.ToSingle, so numbers and numeric strings both work.
            float achievementProgress = 100.0f;

            if (paramDict.ContainsKey("achievementid"))
            {
                achievementToken = (string)paramDict["achievementid"];
            }

            if (paramDict.ContainsKey("achievementprogress"))
            {
                achievementProgress = Convert.ToSingle(paramDict["achievementprogress"]);
            }

            if (!string.IsNullOrEmpty(achievementToken))
            {
                // The id is recorded whatever the progress, so a call with progress 40 still makes
                // AchievementUnlocked return true; the Contains check keeps the list free of
                // duplicates.
                if (!unlockedAchievements.Contains(achievementToken))
                {
                    unlockedAchievements.Add(achievementToken);
                }

                GPGSManager.UnlockAchievement(achievementToken, achievementProgress);
            }
        }

    }

    public void ShowAchievement()
    {
        GPGSManager.ShowAchievement();
    }

    public void CheckIsGPGSLogin()
    {
        DATASET outDataset = new DATASET();
        Debug.Log("GPGS Auth Code: " + GPGSManager.AuthCode);
        // Any non-empty auth code counts as signed in.
        outDataset.Add("comparebool", !string.IsNullOrEmpty(GPGSManager.AuthCode));
        _onDeferredCallback(outDataset);
    }

    public void CheckIsBindedToGPGS()
    {
        DATASET outDataset = new DATASET();
        // Binding state comes from ServerManager, separately from the Play Games sign-in checked
        // above.
        outDataset.Add("comparebool", ServerManager.Instance.HasGPGSAccount);
        _onDeferredCallback(outDataset);
    }

    void LoadFriendsCallback(DATASET parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET parmDict = parm;
            if (parmDict.ContainsKey("comparebool"))
            {
                bool status = Convert.ToBoolean(parmDict["comparebool"]);
                if (status)
                {
                    if (parmDict.ContainsKey("friendidlist"))
                    {
                        // Each entry is expected to be a DATASET holding "id" and "username".
                        List<DATASET> friendIDList = (List<DATASET>)parmDict["friendidlist"];
                        Debug.Log("NUM FRIENDS: " + friendIDList.Count);
                        for (int i = 0; i < friendIDList.Count; ++i)
                        {
                            Debug.Log("FRIEND: " + friendIDList[i]["id"] + " : " + friendIDList[i]["username"]);
                        }
                    }
                }
                else
                {
                    Debug.Log("Failed to get friends");
                }
            }
        }
    }

    public void GetFriends()
    {
        // Logs the friend list already cached in GPGSManager, then runs CmdDelegateList without
        // setting OutputParameter.
        Debug.Log("NUM FRIENDS: " + GPGSManager.friendIDList.Count);
        for (int i = 0; i < GPGSManager.friendIDList.Count; ++i)
        {
            Debug.Log("FRIEND: " + GPGSManager.friendIDList[i]["id"] + " : " + GPGSManager.friendIDList[i]["username"]);
        }

        UIEventDelegate.Execute(CmdDelegateList);
    }

    public void UnBind_NotCompletedAcc(object parm)
    {
        Debug.LogWarning("UnBind_NotCompletedAcc");
        // Same validation as the Facebook version: a non-DATASET argument gets no reply, and
        // "input" must hold username, password and password repeat.
        if (parm != null && parm is DATASET)
        {
             Debug.LogWarning("UnBind_NotCompletedAcc1");
            DATASET paramDict = (DATASET)parm;
            List<string> inputList = new List<string>();
            if (paramDict.ContainsKey("input") && paramDict["input"] is List<string>)
            {
                inputList = (List<string>)paramDict["input"];
            }
            DATASET outPut = new DATASET();
            // Each failing check replies through OutputParameter and CmdDelegateList and returns
            // before any server call; the first failure in order is the one reported.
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

            // Culture-sensitive, case-sensitive comparison; e.g. "pw" and "Pw" count as a
            // mismatch.
            if (string.Compare(inputList[1], inputList[2]) != 0)
            {
                outPut.Add("comparebool", false);
                outPut.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_PasswordMismatch));
                OutputParameter = outPut;
                UIEventDelegate.Execute(CmdDelegateList);
                return;
            }

            UIManager.ShowLoading(true, false, string.Empty);
            GameClientMgr.UnbindExternal(inputList[0], inputList[1], GPGSProvider.Instance, null, new GameClientMgrCallback(_onGPGSUnbind));
        }
    }

    

    private void _onGPGSLogin(ServerResult result, object obj, object parm = null)
    {
        Debug.Log(result);
        DATASET outDataset = new DATASET();
        switch (result)
        {
            case ServerResult.Success:
                outDataset.Add("comparebool", true);
                // Only a successful login completes the player login through
                // PlayerManager.DoneLogin.
                PlayerManager.DoneLogin();
               
                break;
            default:
                outDataset.Add("comparebool", false);
                break;
        }
        outDataset.Add("message", APIManager.TranslateResultCodeToString(API_GPGS_Login, result));
        _onDeferredCallback(outDataset);
        UIManager.ShowLoading(false, false, string.Empty);
    }
    private void _onGPGSUnbind(ServerResult result, object obj, object parm = null)
    {
        Debug.Log("_onGPGSUnbind" + result);
        DATASET outDataset = new DATASET();
        switch (result)
        {
            case ServerResult.Success:
                outDataset.Add("comparebool", true);
                // Here the stored account is cleared before the login-check event is raised, the
                // reverse of the order in _onFBUnbind.
                GameClientMgr.ClearGPGSAcc();
                UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_GPGSCheckIsLogin, null);
                break;
            default:
                outDataset.Add("comparebool", false);
                break;
        }
        outDataset.Add("message", APIManager.TranslateResultCodeToString(API_GPGS_Unbind, result));
        // As in the other callbacks, the reply goes out before the overlay is hidden.
        _onDeferredCallback(outDataset);
        UIManager.ShowLoading(false, false, string.Empty);
    }
}
