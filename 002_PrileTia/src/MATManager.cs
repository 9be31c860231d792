/*
 * Passes AnalyticsManager events on to the MATSDK binding. The singleton waits for OnSetGameSetup,
 * then initializes the SDK with the advertiser id and conversion key from ConfigManager, measures
 * a session and subscribes its handlers. Only the handlers for the custom and Facebook user ids,
 * generic events, purchases and the end of UI views call the SDK; the others are subscribed but
 * empty. A session is measured again each time the application resumes from pause.
 */
using PrileTia.Nornelia;
using IAP = PrileTia.Nornelia.IAP;
using UnityEngine;

public class MATManager : MonoBehaviour 
{
    private static MATManager _instance = null;
    public static MATManager Instance 
    {
        get { return _instance; }
    }
    
    #region MonoBehaviour Methods
    void Awake()
    {
        // A second instance destroys this component, not its GameObject, and returns, so only the
        // first instance stays registered.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }

        DontDestroyOnLoad(this);
        _instance = this;
    }

    void Start () 
    {
        if (_instance != this)
            return;
        AnalyticsManager.Instance.OnSetGameSetup += OnSetGameSetup;
    }
    
    void OnApplicationPause(bool pauseStatus)
    {
        // A false pauseStatus means the application has resumed, so each return to the foreground
        // is measured as a session.
        if(!pauseStatus)
            MATSDK.MATBinding.MeasureSession();
    }

    #endregion

    #region Delegate Mapping
    public void OnSetGameSetup()
    {
        // Handlers are subscribed only after Init, so none of them can call the SDK before it is
        // initialized.
        MATSDK.MATBinding.Init(ConfigManager.MAT_ADVERTISERID, ConfigManager.MAT_CONVERSIONKEY);
        Debug.Log("MAT" + ConfigManager.MAT_ADVERTISERID);
        MATSDK.MATBinding.MeasureSession();
        AnalyticsManager.Instance.OnSetClientVersion += OnSetClientVersion;
        AnalyticsManager.Instance.OnErrorEvent += OnErrorEvent;
        AnalyticsManager.Instance.OnSetAccountType += OnSetAccountType;
        AnalyticsManager.Instance.OnSetCustomUserID += OnSetCustomUserID;
        AnalyticsManager.Instance.OnSetFacebookUserID += OnSetFacebookUserID;
        AnalyticsManager.Instance.OnSetGTokenUserID += OnSetGTokenUserID;
        AnalyticsManager.Instance.OnSetGooglePlayGamesUserID += OnSetGooglePlayGamesUserID;
        AnalyticsManager.Instance.OnSendEvent += OnSendEvent;
        AnalyticsManager.Instance.OnSendEventWithValue += OnSendEventWithValue;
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
    }

    public void OnErrorEvent(string message)
    {
    }

    public void OnSetCustomUserID(string UID)
    {
        MATSDK.MATBinding.SetUserId(UID);
    }

    public void OnSetAccountType(string accounttype)
    {
    }

    public void OnSetFacebookUserID(string UID)
    {
        MATSDK.MATBinding.SetFacebookUserId(UID);
    }

    public void OnSetGTokenUserID(string UID)
    {
    }

    public void OnSetGooglePlayGamesUserID(string UID)
    {
    }

    public void OnSendEvent(string eventname, string eventvalue)
    {
        // The event value is sent as text in attribute1, unparsed.
        MATSDK.MATBinding.MeasureEvent(new MATSDK.MATEvent(eventname){attribute1 = eventvalue});
    }

    public void OnSendEventWithValue(string eventname, float eventvalue)
    {
        // The float goes through its default ToString, so 2.5 becomes "2.5"; the decimal mark
        // follows the current culture.
        MATSDK.MATBinding.MeasureEvent(new MATSDK.MATEvent(eventname){attribute1 = eventvalue.ToString()});
    }

    public void OnRegisterAcc(AnalyticsManager.AM_ACCMETHOD method)
    {
    }

    public void OnUpgradeAcc()
    {
    }

    public void OnGainRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
    {
    }

    public void OnGainRes_IAP(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, PrileTia.Nornelia.Domain.Enum.IAPType iaptype)
    {
    }

    public void OnSpendRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
    {
    }

    public void OnBattleStart(GAMETYPE gametype, GAMEFACTION faction, PrileTia.Nornelia.Domain.Deck deck, string stageId)
    {
    }

    public void OnBattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, string stageId)
    {
    }

    public void OnInAppPurchase(float amount, PrileTia.Nornelia.Domain.Enum.IAPType iaptype, string name, string sku, string orderId, IAP.IAPPlatforms iapPlatform)
    {
        // A purchase is reported as a "PURCHASE" event with the amount as revenue in USD and the
        // IAP type as content type; the order id, SKU and platform are not sent.
        MATSDK.MATBinding.MeasureEvent(new MATSDK.MATEvent("PURCHASE"){currencyCode = AnalyticsManager.AM_CURRENCY.USD.ToString(), contentType = iaptype.ToString(), revenue = (double)amount});
    }

    public void OnUIViewStart(string uitype, string uiname)
    {
    }

    public void OnUIViewEnd(string uitype, string uiname, float viewduration)
    {
        // Builds a name such as "UI_View:<type>:<name>" and sends the duration in seconds as
        // attribute1 through OnSendEventWithValue.
        OnSendEventWithValue("UI_View:"+uitype+":"+uiname, viewduration);
    }

    #endregion
}
