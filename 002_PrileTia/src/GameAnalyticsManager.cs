/*
 * Forwards the game's own analytics hub, AnalyticsManager, to the GameAnalytics SDK. Awake keeps
 * the first instance across scene loads. In Start, only that instance subscribes to the setup
 * event. When setup fires, it writes the client version into the SDK build list and subscribes
 * every other handler. Each handler then turns its arguments (enum names, colon-joined ids) into
 * one SDK call: a design, resource, progression, business or error event, a user id, or a custom
 * dimension.
 */
using GameAnalyticsSDK;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.IAP;
using UnityEngine;

public class GameAnalyticsManager : MonoBehaviour
{
    public GameAnalyticsManager() { }

    /// <summary>
    /// Holds the first instance to reach Awake; Start compares against it to decide whether to
    /// subscribe.
    /// </summary>
    private static GameAnalyticsManager _instance;

    public static GameAnalyticsManager Instance
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        // A later copy returns here without replacing the instance, so its Start exits at the
        // identity check.
        if (Instance != null)
        {
            return;
        }
        DontDestroyOnLoad(this);
        _instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Keeps event subscriptions to the one retained instance, so each hub event reaches a
        // single set of handlers.
        if (_instance != this) return;
        AnalyticsManager.Instance.OnSetGameSetup += OnSetGameSetup;
    }

    /// <summary>
    /// Every += below adds a subscription, so calling this more than once would make each handler
    /// run once per call.
    /// </summary>
    public void OnSetGameSetup()
    {
        // Gives every entry of the SDK build list the same client version string.
        for (int i = 0; i < GameAnalytics.SettingsGA.Build.Count; i++)
        {
            GameAnalytics.SettingsGA.Build[i] = ConfigManager.GetClientVersion();
        }

        AnalyticsManager.Instance.OnSetClientVersion += OnSetClientVersion;
        AnalyticsManager.Instance.OnErrorEvent += OnErrorEvent;

        AnalyticsManager.Instance.OnSetAccountType += OnSetAccountType;
        AnalyticsManager.Instance.OnSetCustomUserID += OnSetCustomUserID;
        AnalyticsManager.Instance.OnSetFacebookUserID += OnSetFacebookUserID;
        AnalyticsManager.Instance.OnSetGTokenUserID += OnSetGTokenUserID;
        AnalyticsManager.Instance.OnSetGooglePlayGamesUserID += OnSetGooglePlayGamesUserID;

        AnalyticsManager.Instance.OnSendEvent += OnSendEvent;
        AnalyticsManager.Instance.OnSendEventWithValue += OnSendEventWithValue;

        AnalyticsManager.Instance.OnSetServerID += OnSetServerID;
        AnalyticsManager.Instance.OnRegisterAcc += OnRegisterAcc;
        AnalyticsManager.Instance.OnUpgradeAcc += OnUpgradeAcc;

        AnalyticsManager.Instance.OnSpendRes += OnSpendRes;
        AnalyticsManager.Instance.OnGainRes += OnGainRes;
        AnalyticsManager.Instance.OnGainRes_IAP += OnGainRes_IAP;

        AnalyticsManager.Instance.OnBattleStart += OnBattleStart;
        AnalyticsManager.Instance.OnBattleEnd += OnBattleEnd;

        AnalyticsManager.Instance.OnInAppPurchase += OnInAppPurchase;

        AnalyticsManager.Instance.OnUIViewStart += OnUIViewStart;
        AnalyticsManager.Instance.OnUIViewEnd += OnUIViewEnd;
    }

    public void OnSetClientVersion()
    {
        for (int i = 0; i < GameAnalytics.SettingsGA.Build.Count; i++)
        {
            GameAnalytics.SettingsGA.Build[i] = ConfigManager.GetClientVersion();
        }
    }

    public void OnErrorEvent(string message)
    {
        // Every forwarded message is reported at Error severity.
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, message);
    }

    #region Set User ID

    public void OnSetCustomUserID(string UID)
    {
        GameAnalytics.SetCustomId(UID);
    }

    public void OnSetAccountType(string accounttype)
    {
        // The dimension is set to null first, then to the new account type.
        GameAnalytics.SetCustomDimension01(null);
        GameAnalytics.SetCustomDimension01(accounttype);
    }

    public void OnSetFacebookUserID(string UID)
    {
        GameAnalytics.SetFacebookId(UID);
        // The second custom dimension takes a preset value from the SDK settings. Index 1 is used
        // for Facebook, 0 for GToken and 2 for Google Play Games, so the list needs at least three
        // entries or indexing throws.
        GameAnalytics.SetCustomDimension02(GameAnalytics.SettingsGA.CustomDimensions02[1]);
    }

    public void OnSetGTokenUserID(string UID)
    {
        GameAnalytics.SetCustomDimension02(GameAnalytics.SettingsGA.CustomDimensions02[0]);
    }

    public void OnSetGooglePlayGamesUserID(string UID)
    {
        GameAnalytics.SetCustomDimension02(GameAnalytics.SettingsGA.CustomDimensions02[2]);
    }

    #endregion

    #region SendEvent

    public void OnSendEvent(string eventname, string eventvalue)
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent(eventname);
    }

    public void OnSendEventWithValue(string eventname, float eventvalue)
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent(eventname, eventvalue);
    }

    #endregion

    #region Modules

    private void OnSetServerID(AnalyticsManager.AM_GAME_SERVER gameServerId)
    {
        // The design event id is "SERVER:" followed by the enum member name.
        GameAnalytics.NewDesignEvent("SERVER:" + gameServerId.ToString());
    }

    public void OnRegisterAcc(AnalyticsManager.AM_ACCMETHOD method)
    {
        GameAnalytics.NewDesignEvent("ACCOUNT:" + method.ToString());
    }

    public void OnUpgradeAcc()
    {
        GameAnalytics.NewDesignEvent("ACCOUNT:UPGRADE");
    }

    public void OnGainRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
    {
        // Gains are Source flows and spends are Sink flows. The currency and item type are sent as
        // their enum names.
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, currencytype.ToString(), amount, itemtype.ToString(), itemid);
    }

    public void OnGainRes_IAP(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, IAPType iaptype)
    {
        // For purchases, the IAPType name goes where an item id would otherwise go.
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, currencytype.ToString(), amount, itemtype.ToString(), iaptype.ToString());
    }

    public void OnSpendRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, currencytype.ToString(), amount, itemtype.ToString(), itemid);
    }

    public void OnBattleStart(GAMETYPE gametype, GAMEFACTION faction, Deck deck, string stageId)
    {
        // Game type, faction and stage id become the three progression tiers.
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, gametype.ToString(), faction.ToString(), stageId);
        for (int i = 0; i < deck.SelectedHeroes.Count; i++)
        {
            string heroal_id_eng = AnalyticsManager.GetEnglishNameForItemType(AnalyticsManager.AM_ITEMTYPE.HERO, deck.SelectedHeroes[i], GAMEFACTION.NONE);
            // Sends one design event per selected hero, for example "F_HERO:G:Name" for faction F
            // and game type G. A deck with no heroes sends only the progression start.
            GameAnalyticsSDK.Events.GA_Design.NewEvent(faction.ToString() + "_HERO:" + gametype.ToString() + ":" + heroal_id_eng);
        }
    }

    public void OnBattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, string stageId)
    {
        // The int cast truncates the duration, so 93.8 becomes 93.
        GameAnalytics.NewProgressionEvent(isCompleted ? GAProgressionStatus.Complete : GAProgressionStatus.Fail,
            gametype.ToString(), faction.ToString(), stageId, (int)matchduration);
    }

    public void OnInAppPurchase(float amount, IAPType iaptype, string name, string sku, string orderId, IAPPlatforms iapPlatform)
    {
        // The amount is sent in cents, so 2.5 becomes 250; the cast drops any fractional cent. The
        // currency is always USD, the item type is IAP, the item id is the IAPType name, and the
        // cart is "iapwindow".
        GameAnalytics.NewBusinessEvent(AnalyticsManager.AM_CURRENCY.USD.ToString(), (int)(amount * 100f),
            AnalyticsManager.AM_ITEMTYPE.IAP.ToString(), iaptype.ToString(), "iapwindow");
    }

    public void OnUIViewStart(string uitype, string uiname)
    {

    }

    public void OnUIViewEnd(string uitype, string uiname, float viewduration)
    {
        // A closed view becomes a valued design event "UI_View:type:name" that carries the view
        // duration.
        OnSendEventWithValue("UI_View:" + uitype + ":" + uiname, viewduration);
    }

    #endregion
}
