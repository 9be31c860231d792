/*
 * Routes gameplay, account, economy and UI telemetry from the rest of the game to whatever
 * handlers have been assigned to its delegate properties. Each public reporting method checks its
 * delegate and forwards the arguments unchanged, so with no handler assigned a call does nothing.
 * The helper methods turn numeric item, stage and room ids into English display names, taken from
 * RepoManager data or built from a faction and stage number, before forwarding. A single instance,
 * kept across scene loads, is reached through Instance. Init runs one frame after Start to fire
 * the setup handler and report the configured server.
 */
using UnityEngine;

using System.Collections;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.IAP;
using System.Collections.Generic;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first AnalyticsManager to run Awake. Instance returns null until then.
    /// </summary>
    private static AnalyticsManager _instance;

    public static AnalyticsManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public enum AM_ACCMETHOD
    {
        GUEST,
        NORNELIA,
        FACEBOOK,
        GTOKEN,
        GOOGLEPLAYGAMES
    }

    /// <summary>
    /// SetServerID casts a raw int to this enum, so the declaration order defines the ids: 0 is
    /// AWS_SG and 1 is QCLOUD_GZ.
    /// </summary>
    public enum AM_GAME_SERVER
    {
        AWS_SG,
        QCLOUD_GZ
    }

    /// <summary>
    /// The item type decides how GetEnglishNameForItemType builds a name. PVE uses the stage index,
    /// DONATION gets no name at all, and the rest are looked up in a RepoManager table.
    /// </summary>
    public enum AM_ITEMTYPE
    {
        IAP,
        PORTRAIT,
        SKIN,
        HERO,
        DONATION,
        PVE,
        PVP,
        BOSS
    }

    public enum AM_CURRENCY
    {
        GOLD,
        GEM,
        USD
    }

    #region DELEGATES
    public delegate void AM_Callback();
    public AM_Callback OnSetGameSetup { get; set; }
    public AM_Callback OnSetClientVersion { get; set; }

    public delegate void AM_Callback_UID(string UID);
    public AM_Callback_UID OnErrorEvent { get; set; }
    public AM_Callback_UID OnSetAccountType { get; set; }
    public AM_Callback_UID OnSetCustomUserID { get; set; }
    public AM_Callback_UID OnSetFacebookUserID { get; set; }
    public AM_Callback_UID OnSetGTokenUserID { get; set; }
    public AM_Callback_UID OnSetGooglePlayGamesUserID { get; set; }

    public delegate void AM_Callback_Event(string eventname, string eventvalue);
    public AM_Callback_Event OnSendEvent { get; set; }

    public delegate void AM_Callback_Event_Value(string eventname, float eventvalue);
    public AM_Callback_Event_Value OnSendEventWithValue { get; set; }

    public AM_Callback_UID OnGoalStepEvent { get; set; }

    public delegate void AM_Callback_ServerID(AM_GAME_SERVER gameServerId);
    public AM_Callback_ServerID OnSetServerID { get; set; }

    public delegate void AM_Callback_Method(AM_ACCMETHOD method);
    public AM_Callback_Method OnRegisterAcc { get; set; }

    public AM_Callback OnUpgradeAcc { get; set; }

    public delegate void AM_Callback_SpendRes(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, string itemid);
    public AM_Callback_SpendRes OnSpendRes { get; set; }

    public delegate void AM_Callback_GainRes(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, string itemid);
    public AM_Callback_GainRes OnGainRes { get; set; }

    public delegate void AM_Callback_GainRes_Match(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, GAMETYPE gametype);
    public AM_Callback_GainRes_Match OnGainRes_Match { get; set; }

    public delegate void AM_Callback_GainRes_IAP(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, IAPType iaptype);
    public AM_Callback_GainRes_IAP OnGainRes_IAP { get; set; }

    public delegate void AM_Callback_BattleStart(GAMETYPE gametype, GAMEFACTION faction, Deck deck, string stageId);
    public AM_Callback_BattleStart OnBattleStart { get; set; }

    public delegate void AM_Callback_BattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, string stageId);
    public AM_Callback_BattleEnd OnBattleEnd { get; set; }

    public delegate void AM_Callback_InAppPurchase(float amount, IAPType iaptype, string name, string sku, string orderId, IAPPlatforms iapPlatform);
    public AM_Callback_InAppPurchase OnInAppPurchase { get; set; }

    public delegate void AM_Callback_UIViewStart(string uitype, string uiname);
    public AM_Callback_UIViewStart OnUIViewStart { get; set; }

    public delegate void AM_Callback_UIViewEnd(string uitype, string uiname, float viewduration);
    public AM_Callback_UIViewEnd OnUIViewEnd { get; set; }
    #endregion DELEGATES

    #region LIFE CYCLE
    void Awake()
    {
        // Later instances leave the singleton unchanged and skip DontDestroyOnLoad, so the first
        // one keeps receiving every call made through Instance.
        if (Instance != null)
        {
            return;
        }

        DontDestroyOnLoad(this);
        _instance = this;
    }

    void Start ()
    {
        StartCoroutine(DelayInit());
    }

    /// <summary>
    /// Yielding one frame lets other components assign handlers in their own Awake or Start before
    /// Init fires OnSetGameSetup and OnSetServerID.
    /// </summary>
    private IEnumerator DelayInit()
    {
        yield return null;
        
        Init();
    }
    #endregion LIFE CYCLE

    #region CORE FUNCTIONS
    public void Init()
    {
        if (OnSetGameSetup != null)
            OnSetGameSetup();

        // Runs after OnSetGameSetup, so the server id is reported only once the setup handler has
        // run.
        SetServerID(ConfigManager.GetServerID(int.MaxValue));
    }

    public void SetGameSetup()
    {
    }

    public void SetClientVersion()
    {
        if (OnSetClientVersion != null)
            OnSetClientVersion();
    }

    public void ErrorEvent(string message)
    {
        if (OnErrorEvent != null)
            OnErrorEvent(message);
    }

    /// <summary>
    /// The string overload goes to OnSendEvent and the float overload to OnSendEventWithValue. The
    /// argument type alone decides which handler hears the event.
    /// </summary>
    public void SendEvent(string eventname, string eventvalue)
    {
        if (OnSendEvent != null)
            OnSendEvent(eventname, eventvalue);
    }

    public void SendEvent(string eventname, float eventvalue)
    {
        if (OnSendEventWithValue != null)
            OnSendEventWithValue(eventname, eventvalue);
    }

    public void SendGoalStepEvent(string goalName)
    {
        if (OnGoalStepEvent != null)
            OnGoalStepEvent(goalName);
    }

    public void SetCustomUserID(string UID)
    {
        if (OnSetCustomUserID != null)
            OnSetCustomUserID(UID);
    }

    public void SetFacebookUserID(string UID)
    {
        if (OnSetFacebookUserID != null)
            OnSetFacebookUserID(UID);
    }

    public void SetGTokenUserID(string UID)
    {
        if (OnSetGTokenUserID != null)
            OnSetGTokenUserID(UID);
    }

    public void SetGooglePlayGamesUserID(string UID)
    {
        if (OnSetGooglePlayGamesUserID != null)
            OnSetGooglePlayGamesUserID(UID);
    }

    /// <summary>
    /// There is no range check: an id other than 0 or 1 reaches the handler as an unnamed
    /// AM_GAME_SERVER value.
    /// </summary>
    public void SetServerID(int gameServerId)
    {
        if (OnSetServerID != null)
            OnSetServerID((AM_GAME_SERVER)gameServerId);
    }

    public void SetAccountType(string accounttype)
    {
        if (OnSetAccountType != null)
            OnSetAccountType(accounttype);
    }

    public void RegisterAcc(AM_ACCMETHOD method)
    {
        if (OnRegisterAcc != null)
            OnRegisterAcc(method);
    }

    public void UpgradeAcc()
    {
        if (OnUpgradeAcc != null)
            OnUpgradeAcc();
    }

    public void SpendRes(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, string itemid)
    {
        if (OnSpendRes != null)
            OnSpendRes(currencytype, amount, itemtype, itemid);
    }

    public void GainRes(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, string itemid)
    {
        if (OnGainRes != null)
            OnGainRes(currencytype, amount, itemtype, itemid);
    }

    /// <summary>
    /// This overload is chosen over the string one when the last argument is an IAPType, and it
    /// feeds OnGainRes_IAP instead of OnGainRes.
    /// </summary>
    public void GainRes(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, IAPType iaptype)
    {
        if (OnGainRes_IAP != null)
            OnGainRes_IAP(currencytype, amount, itemtype, iaptype);
    }

    public void BattleStart(GAMETYPE gametype, GAMEFACTION faction, Deck deck, string stageId)
    {
        if (OnBattleStart != null)
            OnBattleStart(gametype, faction, deck, stageId);
    }

    public void BattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, string stageId)
    {
        if (OnBattleEnd != null)
            OnBattleEnd(isCompleted, gametype, faction, matchduration, stageId);
    }

    public void InAppPurchase(float amount, IAPType iaptype, string name, string sku, string orderId, IAPPlatforms iapPlatform)
    {
        if (OnInAppPurchase != null)
            OnInAppPurchase(amount, iaptype, name, sku, orderId, iapPlatform);
    }

    public void UIViewStart(string uitype, string uiname)
    {
        if (OnUIViewStart != null)
            OnUIViewStart(uitype, uiname);
    }

    public void UIViewEnd(string uitype, string uiname, float viewduration)
    {
        if (OnUIViewEnd != null)
            OnUIViewEnd(uitype, uiname, viewduration);
    }

    //HELPERS
    public void SpendResourceHelper(AM_ITEMTYPE itemType, int itemId, int goldCost, int gemCost)
    {
        // Nothing is reported when the item has no English name, for example DONATION or an id
        // with no repo row. Gold and gem are sent as separate events, and only for positive costs.
        // With goldCost 100 and gemCost 0 there is one GOLD event of 100; with both at 0 there is
        // none.
        string itemName = GetEnglishNameForItemType(itemType, itemId);
        if (string.IsNullOrEmpty(itemName) == false)
        {
            if (goldCost > 0)
            {
                SpendRes(AM_CURRENCY.GOLD, goldCost, itemType, itemName);
            }
            if (gemCost > 0)
            {
                SpendRes(AM_CURRENCY.GEM, gemCost, itemType, itemName);
            }
        }
    }

    public void GainResourceHelper(AM_CURRENCY currencyType, int currencyAmount, AM_ITEMTYPE itemType, int itemId, GAMEFACTION faction = GAMEFACTION.NONE)
    {
        // Unlike the spend helper, this reports even when the name lookup returns an empty string.
        // The faction only affects PVE names.
        string itemName = GetEnglishNameForItemType(itemType, itemId, faction);
        GainRes(currencyType, currencyAmount, itemType, itemName);
    }

    public void BattleStartHelper(GAMETYPE gameType, GAMEFACTION faction, Deck deck, int id)
    {
        // Stage names use the same lookup as items. A LOCAL game becomes a PVE label of faction
        // and padded stage number; other modes use a PVP room or boss name found by id.
        AM_ITEMTYPE stageType = GameTypeToItemType(gameType);

        string stageName = GetEnglishNameForItemType(stageType, id, faction);

        BattleStart(gameType, faction, deck, stageName);
    }

    public void BattleEndHelper(bool isCompleted, GAMETYPE gameType, GAMEFACTION faction, float matchDuration, int id)
    {
        AM_ITEMTYPE stageType = GameTypeToItemType(gameType);

        string stageName = GetEnglishNameForItemType(stageType, id, faction);

        BattleEnd(isCompleted, gameType, faction, matchDuration, stageName);
    }

    public static string GetEnglishNameForItemType(AM_ITEMTYPE itemType, int itemId, GAMEFACTION faction = GAMEFACTION.NONE)
    {
        string result = string.Empty;

        // PVE names come from the stage's zero-based index plus one, left-padded to three digits.
        // Index 4 gives the faction name followed by "_005", and index 119 gives "_120".
        if (itemType == AM_ITEMTYPE.PVE)
        {
            int stageNum = GameManager.GetStageIndexByID(itemId, faction) + 1;
            result = faction.ToString() + "_" + stageNum.ToString().PadLeft(3,'0');
        }
        else
        {
            // A value of -1 means no repo applies. DONATION and any unlisted type keep it, and the
            // method returns an empty string for them.
            int repoEnum = -1;
            string nameColumn = "name";

            switch (itemType)
            {
                case AM_ITEMTYPE.IAP:
                    repoEnum = RepoManager.Instance.IAPRepoID;
                    break;
                case AM_ITEMTYPE.PORTRAIT:
                    repoEnum = RepoManager.Instance.PortraitRepoID;
                    break;
                case AM_ITEMTYPE.SKIN:
                    repoEnum = RepoManager.Instance.SkinRepoID;
                    break;
                case AM_ITEMTYPE.HERO:
                    repoEnum = RepoManager.Instance.HeroRepoID;
                    break;
                case AM_ITEMTYPE.PVP:
                    repoEnum = RepoManager.Instance.PVPRoomRepoID;
                    break;
                case AM_ITEMTYPE.BOSS:
                    repoEnum = RepoManager.Instance.BossRepoID;
                    // Boss rows hold their display name under "bossname" rather than "name".
                    nameColumn = "bossname";
                    break;
            }

            if (repoEnum != -1)
            {
                result = GetEnglishNameFromRepo(repoEnum, itemId, nameColumn);
            }
        }

        return result;
    }

    public static AM_ITEMTYPE GameTypeToItemType(GAMETYPE gameType)
    {
        // FPVP shares the PVP repo, and any game type not listed here also falls back to PVP.
        switch (gameType)
        {
            case GAMETYPE.LOCAL:
                return AM_ITEMTYPE.PVE;
            case GAMETYPE.PVP:
            case GAMETYPE.FPVP:
                return AM_ITEMTYPE.PVP;
            case GAMETYPE.BOSS:
                return AM_ITEMTYPE.BOSS;
            default:
                return AM_ITEMTYPE.PVP;
        }
    }
    #endregion

    #region UTIL FUNCTIONS
    private static string GetEnglishNameFromRepo(int repoId, int itemId, string itemNameKey = "name")
    {
        string result = string.Empty;

        // Only the first matching row is used. With no rows, or a null list, the result stays
        // empty.
        List<DATASET> matchingRepoData = RepoManager.GetRepoData(repoId, itemId);
        if (matchingRepoData != null && matchingRepoData.Count > 0)
        {
            DATASET itemInfo = matchingRepoData[0];
            result = LanguageManager.ExtractFromEnglishLanguage(itemInfo.GetTableList(itemNameKey));
            // A 70-character name is cut to its first 64 characters; names of 64 or fewer pass
            // through unchanged.
            if (result.Length > 64)
            {
                result = result.Substring(0, 64);
            }
        }

        return result;
    }

    public static string GetGameTypeString(GAMETYPE gameType)
    {
        // LOCAL is reported as "PVE"; every other game type uses its enum name.
        return gameType == GAMETYPE.LOCAL ? "PVE" : gameType.ToString();
    }
    #endregion
}
