using UnityEngine;
using System;
using System.IO;
using System.Collections;

public static class ConfigManager 
{
    /// <summary>
    /// Server folder path name where the chat history kept, this folder will be created on client inside Application.persistentDataPath
    /// </summary>
    public static string FriendHistoryFolder;

    public static int GAME_LANGUAGE = 0;
    public static int BUILD_VERSION = 0;
    /// <summary>
    /// Initial loading client version
    /// </summary>
    public static string CLIENT_VERSION = String.Empty;
    public static bool IS_RELEASE = false;
    /// <summary>
    /// 0 - default
    /// </summary>
    public static Int32 GAME_SERVER_ID = 0;
    public static int MinUsernameLength = 3;
    public static int MaxUsernameLength = 30;
    public static int MinPasswordLength = 6;
    public static int MaxPasswordLength = 15;
    public static int MinTeamnameLength = 3;
    public static int MaxTeamnameLength = 30;
    public static int MinClannameLength = 3;
    public static int MaxClannameLength = 30;

    public static bool LOAD_FROM_BUNDLE = true;
    public static bool ENABLE_TUTORIAL = true;
    //keep original value
    public static bool ENABLE_TUTORIAL_ORI = true;
    public static bool IGNORE_BUNDLE_CRC = true;
    public static Int32 MIN_LEVEL_TO_PVP = 0;
    public static string VID_FILE_EXTENSION = ".ogg";
    public static int MAX_DECK_PER_FACTION = 3;
    public static int DEFAULT_LOG_ROOM_ID = 13;

    private static bool Loaded_Server_ID = false;

    public static string DEFAULT_BUTTON_CLICK_SOUND = "CoinStar";
    private static float _global_vol = 1.0f;
    private static float _music_vol = 1.0f;
    private static float _sfx_vol = 1.0f;
    public static bool ENABLE_FX = true;
    public static bool ENABLE_ANNOUNCER_VOICE = true;

    
    public static string SUPPORT_URL = "http://www.game.example";
    public static string SURVEY_URL = "http://goo.gl/forms/yFolMdGpkF";
    public static string SUPPORT_EMAIL = "support@game.example";
    public static string MAT_ADVERTISERID = "YOUR_MAT_ADVERTISER_ID";
    public static string MAT_CONVERSIONKEY = "YOUR_MAT_CONVERSION_KEY";

    /// <summary>
    /// This regular expression can be used to check if a string is an e-mail address or not. The accepted
    /// format is based on RFC 5322 and RFC 2781 and looks confusing but it works. For example: info@google
    /// is false and someone((comment))@example.com is true. Don't use subdomain-literals (i.e. [10.0.0.1]).
    /// </summary>
    public static string EMAIL_REGEX = @"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,24}))$";

    public static Int64 CUSTOMER_SUPPORT_CHAT_ID = 123;

    public static Int32 MAX_PVE_LOSE_COUNT = 0;
    /// <summary>
    /// in bytes
    /// </summary>
    public static long MAX_CACHE_SPACE = 1000000000; // 1GB
    public static long MIN_SPACE_REQUIRED = 700000000; // 700MB
    /// <summary>
    /// maximum 50 entries per chat
    /// </summary>
    public static int MaxFriendHistoryChat = 50;

    public static string GAME_BUNDLE_VERSION = "NorneLia_BundleVersion";
    /// <summary>
    /// used to save login information: email, pwd, token
    /// </summary>
    public static bool SAVE_LOGIN_INFO = true;
    public static Int32 MAX_GLOBALCHAT_MSG = 50;

    public static string[] UPDATE_URL =
    {
        "http://play.google.com/store/apps/details?id=com.PrileTia.NorneLia",
        "http://cn.game.example/cnautodownload"
    };
    public static string[] ANDROID_RATE_US_URL =
    {
        "market://details?id=com.PrileTia.NorneLia",
        string.Empty
    };

    public static string IOS_7_RATE_US_URL = "itms-apps://itunes.apple.com/app/827711305";
    public static string IOS_RATE_US_URL = "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=827711305";

    public static bool READ_LOCAL_BUNDLE = false;
    
    public static string[] MAIN_URL =
    {
        "http://cdn.game.example/",
        "http://mirror.game.example/"
    };
    public static string[] S3URL =
    {
        "http://s3-ap-southeast-1.amazonaws.com/norneliasg/AssetBundles/Android/",
        "http://mirror.game.example/AssetBundles/Android/"
    };
    public static string[] S3VersionFileUrl =
    {
        "http://s3-ap-southeast-1.amazonaws.com/norneliasg/PcPatch/versions.txt",
        "http://mirror.game.example/PcPatch/versions.txt"
    };

   
    public delegate void LocalizationHandler();
    public static event LocalizationHandler LanguageChange;
    public static event LocalizationHandler GameServerChange;

    public static string ASSET_BUNDLE_URL;
    public static string VID_URL;
    public static string[] CONFIG_URL;
    public static string SERVER_STATE_URL;
	public static string ASSET_BUNDLE_LIST;
    public static string VID_VERSION_LIST;

    public static float GLOBAL_VOL
    {
        get
        {
            return _global_vol;
        }
        set { _global_vol = value; }
    }
    public static float MUSIC_VOL
    {
        get
        {
            return _music_vol;
        }
        set { _music_vol = value; }
    }
    public static float SFX_VOL
    {
        get
        {
            return _sfx_vol;
        }
        set { _sfx_vol = value; }
    }
    
    public static void Init() 
    {

        ASSET_BUNDLE_URL = MAIN_URL[GetServerID(MAIN_URL.Length - 1)] + "AssetBundles/Android/";
        VID_URL = MAIN_URL[GetServerID(MAIN_URL.Length - 1)] + "vid/";
        CONFIG_URL = new string[]
        {
            "http://cdn.game.example/AssetBundles/Android/",
            "http://mirror.game.example/AssetBundles/Android/"
        };
        VID_URL = MAIN_URL[GetServerID(MAIN_URL.Length - 1)] + "vid/";
        VID_VERSION_LIST = S3URL[GetServerID(S3URL.Length - 1)] + "nornelia_vid.txt";
        
        FriendHistoryFolder = Application.persistentDataPath + Path.DirectorySeparatorChar + "FriendHistoryChat";

#if !UNITY_WSA
        TextAsset input = Resources.Load("local.game.config") as TextAsset;
        if (input == null) return;

        SERVER_STATE_URL = S3URL[GetServerID(S3URL.Length - 1)] + "nornelia_server.txt";
        ASSET_BUNDLE_LIST = S3URL[GetServerID(S3URL.Length - 1)] + "nornelia_bundle.txt";
        InitConfig (input.text, true);
#endif
    }

    public static void InitConfig(string fileContents, bool isLocalInit = false)
    {
        if (string.IsNullOrEmpty(fileContents))
        {
            return;
        }
        Hashtable hash = new Hashtable();
        string[] keyMap = fileContents.Split(';');
        for (int i = 0; i < keyMap.Length; i++)
        {
            string[] map = keyMap[i].Split(new char[] { '=' }, 2);
            if (map.Length > 1)
            {
                hash[map[0].Trim()] = map[1].Trim();
            }
        }
        //local.game.config - only set once for local initialisation
        if (isLocalInit)
        {
            _setValue(hash, "CLIENT_VERSION", ref CLIENT_VERSION);
            _setValue(hash, "IS_RELEASE", ref IS_RELEASE);
            _setValue(hash, "BUILD_VERSION", ref BUILD_VERSION);
            _setValue(hash, "GAME_LANGUAGE", ref GAME_LANGUAGE);
            if (!IS_RELEASE)
                _setValue(hash, "LOAD_FROM_BUNDLE", ref LOAD_FROM_BUNDLE);
            LoadServerID();
        }

        if (hash.ContainsKey("MAIN_URL"))
        {
            _setValue(hash, "MAIN_URL", ref MAIN_URL[ GetServerID( MAIN_URL.Length - 1 )]);
            _reAssignedMainURL();
        }

        _setValue(hash, "CLIENT_VERSION", ref CLIENT_VERSION);
        _setValue(hash, "IGNORE_BUNDLE_CRC", ref IGNORE_BUNDLE_CRC);
        _setValue(hash, "ENABLE_TUTORIAL", ref ENABLE_TUTORIAL);
        _setValue(hash, "DEFAULT_BUTTON_CLICK_SOUND", ref DEFAULT_BUTTON_CLICK_SOUND);
        _setValue(hash, "MIN_LEVEL_TO_PVP", ref MIN_LEVEL_TO_PVP);
        _setValue(hash, "VID_FILE_EXTENSION", ref VID_FILE_EXTENSION);
        _setValue(hash, "MAX_DECK_PER_FACTION", ref MAX_DECK_PER_FACTION);
        _setValue(hash, "DEFAULT_LOG_ROOM_ID", ref DEFAULT_LOG_ROOM_ID);

        _setValue(hash, "MinUsernameLength", ref MinUsernameLength);
        _setValue(hash, "MaxUsernameLength", ref MaxUsernameLength);
        _setValue(hash, "MinPasswordLength", ref MinPasswordLength);
        _setValue(hash, "MaxPasswordLength", ref MaxPasswordLength);

        _setValue(hash, "ANDROID_RATE_US_URL", ref ANDROID_RATE_US_URL[GetServerID(ANDROID_RATE_US_URL.Length - 1)]);
        _setValue(hash, "IOS_7_RATE_US_URL", ref IOS_7_RATE_US_URL);
        _setValue(hash, "IOS_RATE_US_URL", ref IOS_RATE_US_URL);
        _setValue(hash, "SUPPORT_URL", ref SUPPORT_URL);
        _setValue(hash, "SUPPORT_EMAIL", ref SUPPORT_EMAIL);
        _setValue (hash, "SURVEY_URL", ref SURVEY_URL);
        _setValue (hash, "MAT_ADVERTISERID", ref MAT_ADVERTISERID);
        _setValue (hash, "MAT_CONVERSIONKEY", ref MAT_CONVERSIONKEY);

        _setValue(hash, "MAX_CACHE_SPACE", ref MAX_CACHE_SPACE);
        _setValue(hash, "MIN_SPACE_REQUIRED", ref MIN_SPACE_REQUIRED);
        _setValue(hash, "CUSTOMER_SUPPORT_CHAT_ID", ref CUSTOMER_SUPPORT_CHAT_ID);
        _setValue(hash, "MAX_PVE_LOSE_COUNT", ref MAX_PVE_LOSE_COUNT);
        _setValue(hash, "MAX_GLOBALCHAT_MSG", ref MAX_GLOBALCHAT_MSG);
        _setValue(hash, "EMAIL_REGEX", ref EMAIL_REGEX);
        //Original value is from local.game.config. These original value is dictated by client
        ENABLE_TUTORIAL_ORI = ENABLE_TUTORIAL;
    }

    //due to server back-up, the url is now switching between servers
    static void _reAssignedMainURL()
    {
        ASSET_BUNDLE_URL = MAIN_URL[GetServerID(MAIN_URL.Length - 1)] + "AssetBundles/Android/";
        VID_URL = MAIN_URL[GetServerID(MAIN_URL.Length - 1)] + "vid/";
    }

    static void _setValue(Hashtable hash, string key, ref string output)
    {
        if (hash.ContainsKey(key))
        {
            output = hash[key] as String;
        }
    }
    static void _setValue(Hashtable hash, string key, ref bool output)
    {
        if (hash.ContainsKey(key))
        {
            string strValue = hash[key] as String;
            output = strValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        }
    }
    static void _setValue(Hashtable hash, string key, ref int output)
    {
        if (hash.ContainsKey(key))
        {
            output = Convert.ToInt32(hash[key]);
        }
    }
    static void _setValue(Hashtable hash, string key, ref long output)
    {
        if (hash.ContainsKey(key))
        {
            output = Convert.ToInt64(hash[key]);
        }
    }
    static void _setValue(Hashtable hash, string key, ref float output)
    {
        if (hash.ContainsKey(key))
        {
            output = Convert.ToSingle(hash[key]);
        }
    }
    static void _setValue(Hashtable hash, string key, ref PLATFORM_TYPE output)
    {
        if (hash.ContainsKey(key))
        {
            output = (PLATFORM_TYPE)Convert.ToInt32(hash[key]);
        }
    }
    public static void EnableFX(bool val)
    {
        if (ENABLE_FX == val) return;
        ENABLE_FX = val;
    }
    public static void EnableAnnouncerVoice(bool val)
    {
        if (ENABLE_ANNOUNCER_VOICE == val) return;
        ENABLE_ANNOUNCER_VOICE = val;
    }
    public static void EnableBot(bool val)
    { 
    }
    public static void SetGlobalVol(float val)
    {
        if (GLOBAL_VOL == val) return;
        GLOBAL_VOL = val;
    }
    public static void SetMusicVol(float val)
    {
        if (MUSIC_VOL == val) return;
        MUSIC_VOL = val;
    }
    public static void SetSFXVol(float val)
    {
        if (SFX_VOL == val) return;
        SFX_VOL = val;
    }

    public static void SetLanguage(int lan)
    {
        if (lan == GAME_LANGUAGE) return;
        GAME_LANGUAGE = lan;
        if (LanguageChange != null)
            LanguageChange();
    }

    public static void SetServerID(Int32 id)
    {
        GAME_SERVER_ID = id;
        PlayerPrefs.SetInt("Nornelia_Server_ID", id);
        _reAssignedMainURL();
        SERVER_STATE_URL = S3URL[GetServerID(S3URL.Length - 1)] + "nornelia_server.txt";
        ASSET_BUNDLE_LIST = S3URL[GetServerID(S3URL.Length - 1)] + "nornelia_bundle.txt";
        VID_VERSION_LIST = S3URL[GetServerID(S3URL.Length - 1)] + "nornelia_vid.txt";
        if (GameServerChange != null)
            GameServerChange();
    }
    public static Int32 GetServerID(Int32 max)
    {
        if (!Loaded_Server_ID)
            LoadServerID();
        return Mathf.Clamp(GAME_SERVER_ID, 0, max);
    }
    /// <summary>
    /// This used when requested to update state even before ConfigManager.Init
    /// </summary>
    public static void LoadServerID()
    {
        if (PlayerPrefs.HasKey("Nornelia_Server_ID"))
            GAME_SERVER_ID = PlayerPrefs.GetInt("Nornelia_Server_ID");
        Loaded_Server_ID = true;
    }

    public static string GetCloudStorageBaseURL()
    {
        return MAIN_URL[GetServerID(MAIN_URL.Length - 1)];
    }

    public static string GetAssetBundlesPlatformURL()
    {
        return S3URL[GetServerID(S3URL.Length - 1)];
    }

    public static string GetVersionLabel()
    {
        string tempString = string.Empty;
        tempString += GetClientVersion();
        return tempString;
    }

    public static string GetClientVersion()
    {
        return CLIENT_VERSION + ResourceManager.BundleVersion + "." + GAME_SERVER_ID;
    }
}
