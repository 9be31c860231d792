/*
 * Wraps Google Play Games sign-in, server auth code retrieval, achievements and friend loading.
 * Each asynchronous outcome is reported to the caller as a DATASET whose "comparebool" entry holds
 * success. State lives in static fields: Initialised marks that the platform has been activated,
 * ServerAuthCode caches the code from the last successful request, and friendIDList holds the last
 * loaded friends. AuthenticateUser activates the platform once, then either reports success at
 * once when a code is cached or signs the local user in and requests a code. SignOut clears the
 * cache so the next call goes through sign-in again. Friend loading needs the live singleton set
 * in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class GPGSManager : MonoBehaviour
{
    private static GPGSManager _instance;

    public static GPGSManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Default builder settings, used for the single platform initialisation in AuthenticateUser.
    /// </summary>
    private static readonly PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();

    public static bool Initialised = false;
    public static bool IsInitialised
    {
        get
        {
            return Initialised;
        }
    }

    public static bool DoneInit = false;

    /// <summary>
    /// These accessors return empty strings until AuthenticateUser has activated the platform,
    /// whatever the sign-in state.
    /// </summary>
    public static string UserId
    {
        get
        {
            return IsInitialised ? Social.localUser.id : string.Empty;
        }
    }

    public static string Username
    {
        get
        {
            return IsInitialised ? Social.localUser.userName : string.Empty;
        }
    }

    private static string ServerAuthCode = string.Empty;
    public static string AuthCode
    {
        get
        {
            return IsInitialised ? ServerAuthCode : string.Empty;
        }
    }







    // Unity game object call Awake functions before Start
    void Awake()
    {
        // A later instance leaves the singleton unchanged, so LoadFriends keeps using the first
        // one.
        if (Instance != null)
        {
            return;
        }
      
        DontDestroyOnLoad(this);
        _instance = this;
    }

    void OnEnable()
    {
        AppLoader.AppLoadedEvent += _onAppLoaded;
    }

    void OnDisable()
    {
        AppLoader.AppLoadedEvent -= _onAppLoaded;
    }

    void _onAppLoaded()
    {
    }






    
    public static void Init(System.Action<DATASET> defferedCallback)
    {
        // DoneInit is set before authentication starts, so HasDoneInit reports true even if
        // sign-in later fails.
        DoneInit = true;

        AuthenticateUser(defferedCallback);
    }

    public static bool HasDoneInit()
    {
        return DoneInit;
    }

    public static void AuthenticateUser(System.Action<DATASET> callback)
    {
        DATASET result = new DATASET();

        if (Initialised == false)
        {
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
            Initialised = true;
        }

        if (Initialised == false)
        {
            result.Add("comparebool", false);
            if (callback != null)
            {
                callback(result);
            }
            return;
        }

        // A cached auth code short-circuits to success without contacting the service.
        if (string.IsNullOrEmpty(AuthCode))
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    Debug.Log("GPGS Authentication Success");
                    Debug.Log("--------------GPGS ID: " + Social.localUser.id);
                    Debug.Log("--------------GPGS USERNAME: " + Social.localUser.userName);

                    // Success is reported only after the auth code request completes, through the
                    // result set that GetAuthCode builds itself.
                    GetAuthCode(callback);
                }
                else
                {
                    Debug.Log("GPGS Authentication Failed");
                    result.Add("comparebool", success);
                    if (callback != null)
                    {
                        callback(result);
                    }
                }
            });
        }
        else
        {
            result.Add("comparebool", true);
            if (callback != null)
            {
                callback(result);
            }
        }
    }

    public static void GetAuthCode(System.Action<DATASET> callback)
    {
        DATASET result = new DATASET();

        PlayGamesPlatform.Instance.GetServerAuthCode((CommonStatusCodes authStatus, string code) => 
        { 
            if (authStatus == CommonStatusCodes.Success)
            {
                // The cached code is replaced only on success. A failed request keeps any earlier
                // code but still reports false.
                ServerAuthCode = code;
            }

            result.Add("comparebool", authStatus == CommonStatusCodes.Success);
            if (callback != null)
            {
                callback(result);
            }
            return;
        });
    }

    public static void SignOut()
    {
        Debug.Log("GPGS SIGN OUT");
        ServerAuthCode = string.Empty;

        PlayGamesPlatform.Instance.SignOut();
    }

    public static void UnlockAchievement(string id, float progress = 100)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }
        
        Debug.Log("REPORT PROGRESS: " + id);
        // Progress is clamped to 0–100, so 150 reports 100 and -5 reports 0. The default of 100
        // reports the achievement as complete.
        Social.ReportProgress(id, Mathf.Clamp(progress, 0.0f, 100.0f), (bool success) =>
        {
            Debug.Log("DONE REPORT PROGRESS [" + id + "]: " + success);
        });
    }

    public static void ShowAchievement()
    {
        Social.ShowAchievementsUI();
    }






    
    public static List<DATASET> friendIDList = new List<DATASET>();
    public static void LoadFriends(System.Action<DATASET> callback)
    {
        // Instance must already have been set by Awake; otherwise this call dereferences null.
        Instance.DoLoadFriends(callback);
    }

    public void DoLoadFriends(System.Action<DATASET> callback)
    {
        DATASET result = new DATASET();

        Debug.Log("Attempt to load friends");
        Social.localUser.LoadFriends((bool ok) =>
        {
            Debug.Log("Friends loaded : " + ok);

            result.Add("comparebool", ok);
            if (ok)
            {
                Debug.Log("num friends: " + Social.localUser.friends.Length);
                // The static list is cleared and refilled only when loading succeeds. The result
                // holds a reference to that same list, so a later load changes what earlier
                // callers received; on failure the old list is kept but left out of the result.
                friendIDList.Clear();
                for (int i = 0; i < Social.localUser.friends.Length; i++)
                {
                    Debug.Log("FRIEND [" + Social.localUser.friends[i].isFriend + "] : " + Social.localUser.friends[i].id + " : " + Social.localUser.friends[i].userName);
                    
                    DATASET pair = new DATASET();
                    pair.Add("id", Social.localUser.friends[i].id);
                    pair.Add("username", Social.localUser.friends[i].userName);
                    friendIDList.Add(pair);
                }

                result.Add("friendidlist", friendIDList);
            }

            if (callback != null)
            {
                callback(result);
            }
        });
    }
}
