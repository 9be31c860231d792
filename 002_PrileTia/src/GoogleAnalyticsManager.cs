/*
 * Forwards game analytics events raised by AnalyticsManager to the Google Analytics V4 plugin. The
 * singleton subscribes to OnSetGameSetup in Start, and only when that event fires does it
 * subscribe to the other AnalyticsManager events. Each handler either stores a value in a
 * custom-dimension dictionary or turns its arguments into a screen, event, timing, item,
 * transaction or exception hit through one of the _log...Internal methods. Every hit first
 * receives all pending custom dimensions, and then the dictionary is emptied, so a dimension value
 * goes only with the next hit sent after it was set. No hit is sent while the plugin reference is
 * null.
 */
using PrileTia.Nornelia;
using IAP = PrileTia.Nornelia.IAP;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GoogleAnalyticsManager : MonoBehaviour 
{
    /// <summary>
    /// Static reference to the plugin singleton, taken in Start and set to null in OnDestroy; every
    /// _log...Internal method checks it and drops the hit when it is null.
    /// </summary>
    private static GoogleAnalyticsV4 _gaInstance = null;
    private static GoogleAnalyticsManager _instance = null;
    public static GoogleAnalyticsManager Instance 
    {
        get { return _instance; }
    }

    /// <summary>
    /// Splits event data strings of the form CATEGORY:ACTION:LABEL in _sendEventHelper.
    /// </summary>
    private readonly char[] EVENT_SEPARATORS = new char[] { ':' };
    /// <summary>
    /// Custom dimension indices, used as keys in _customDimensions and passed unchanged to
    /// SetCustomDimension.
    /// </summary>
    private static readonly int CUSTOM_DIMENSION_ACCOUNT_TYPE = 1;
    private static readonly int CUSTOM_DIMENSION_LOGIN_TYPE = 2;
    private static readonly int CUSTOM_DIMENSION_HARDWARE_DETAILS = 3;
    private static readonly int CUSTOM_DIMENSION_GAME_SERVER = 4;
    /// <summary>
    /// Pending dimension values keyed by index. The handlers write them, and _setCustomDimensions
    /// reads them and then clears them each time a hit is built. If the same index is set twice
    /// before a hit, only the last value is kept.
    /// </summary>
    private Dictionary<int, string> _customDimensions = new Dictionary<int, string>();
    /// <summary>
    /// Prefix for screen names logged by OnGoalStepEvent; the field is public, so a value set on
    /// the component in the inspector replaces this default.
    /// </summary>
    public string GoalStepEventPrefix = "GOAL_";
    
    #region MonoBehaviour Methods
    /// <summary>
    /// The first instance to wake becomes the persistent singleton. Later copies return early
    /// without being destroyed, and Start then ignores them because _instance points to a different
    /// object.
    /// </summary>
    void Awake()
    {
        if (Instance != null)
        {
            return;
        }

        DontDestroyOnLoad(this);
        _instance = this;
    }
	
    // Use this for initialization
	void Start () 
    {
        // Only the singleton subscribes; without this check every copy would add its own handlers
        // and each event would be logged once per copy.
        if (_instance != this) return;
        // AnalyticsManager.Instance must already exist here. The remaining handlers are attached
        // only after game setup is announced.
        AnalyticsManager.Instance.OnSetGameSetup += OnSetGameSetup;
        _gaInstance = GoogleAnalyticsV4.instance;

        // Get HardwareDetails
        StringBuilder sb = new StringBuilder();
        // Builds a hardware summary such as "CPU: <processor>, RAM: <megabytes>, GPU: <device>,
        // SM: <shader level>". Because the dictionary is cleared after every hit, this summary is
        // attached only to the first hit sent after Start.
        sb.Append("CPU: ");
        sb.Append(SystemInfo.processorType);
        sb.Append(", RAM: ");
        sb.Append(SystemInfo.systemMemorySize);
        sb.Append(", GPU: ");
        sb.Append(SystemInfo.graphicsDeviceName);
        sb.Append(", SM: ");
        sb.Append(SystemInfo.graphicsShaderLevel);
        _customDimensions[CUSTOM_DIMENSION_HARDWARE_DETAILS] = sb.ToString();
	}

    /// <summary>
    /// OnDestroy this instance.
    /// </summary>
    void OnDestroy()
    {
        // The field is static, so after this every later hit is skipped until another Start
        // assigns it again.
        _gaInstance = null;
    }
    #endregion
    
    #region Delegate Mapping
    /// <summary>
    /// Attaches the remaining handlers. If this event fired more than once, each handler would be
    /// added again and every hit would be sent that many times.
    /// </summary>
    private void OnSetGameSetup()
    {
        AnalyticsManager.Instance.OnSetClientVersion += OnSetClientVersion;
        AnalyticsManager.Instance.OnErrorEvent += OnErrorEvent;
        AnalyticsManager.Instance.OnSetAccountType += OnSetAccountType;
        AnalyticsManager.Instance.OnSetCustomUserID += OnSetCustomUserID;
        AnalyticsManager.Instance.OnSetFacebookUserID += OnSetFacebookUserID;
        AnalyticsManager.Instance.OnSetGTokenUserID += OnSetGTokenUserID;
        AnalyticsManager.Instance.OnSetGooglePlayGamesUserID += OnSetGooglePlayGamesUserID;
        AnalyticsManager.Instance.OnSendEvent += OnSendEvent;
        AnalyticsManager.Instance.OnSendEventWithValue += OnSendEventWithValue;
        AnalyticsManager.Instance.OnGoalStepEvent += OnGoalStepEvent;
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

    private void OnSetClientVersion()
    {
    }

    private void OnErrorEvent(string message)
    {
        // Error messages are reported as fatal exception hits.
        _logExceptionInternal(message, true);
    }

    private void OnSetCustomUserID(string UID)
    {
        // The custom user ID goes to the plugin directly as the user ID override, not into a
        // dimension.
        _gaInstance.SetUserIDOverride(UID);
    }

    private void OnSetAccountType(string accountType)
    {
        _customDimensions[CUSTOM_DIMENSION_ACCOUNT_TYPE] = accountType;
    }

    private void OnSetFacebookUserID(string UID)
    {
        // Only the name of the login provider is recorded; the UID argument is not sent by this
        // handler or the two that follow.
        _customDimensions[CUSTOM_DIMENSION_LOGIN_TYPE] = "Facebook";
    }

    private void OnSetGTokenUserID(string UID)
    {
        _customDimensions[CUSTOM_DIMENSION_LOGIN_TYPE] = "GToken";
    }

    private void OnSetGooglePlayGamesUserID(string UID)
    {
        _customDimensions[CUSTOM_DIMENSION_LOGIN_TYPE] = "GooglePlayGames";
    }

    private void OnSendEvent(string eventName, string eventValue)
    {
        // The text becomes the numeric event value only if it parses as a whole long. "12" gives
        // 12, while "1.5" or an empty string leave it null, so no value is sent.
        long? longEventValue = null;
        long tempLongEventValue = 0;
        if (long.TryParse(eventValue, out tempLongEventValue))
        {
            longEventValue = tempLongEventValue;
        }

        _sendEventHelper(eventName, longEventValue);
    }

    private void OnGoalStepEvent(string goalName)
    {
        _logScreenInternal(GoalStepEventPrefix + goalName);
    }

    private void OnSendEventWithValue(string eventName, float eventValue)
    {
        // The cast to long truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2.
        _sendEventHelper(eventName, (long)eventValue);
    }

    /// <summary>
    /// Log a non screen Event. This method uses an Event data string that should have this format:
    /// [CATEGORY]:[ACTION]:[LABEL] 
    /// Where [CATEGORY] and [ACTION] are required and [LABEL] is optional.
    /// </summary>
    /// <param name="eventDataString">A string that has the format of [CATEGORY]:[ACTION]:[LABEL]</param>
    /// <param name="eventValue">Set to NULL if event does not support a numeric value.</param>
    private void _sendEventHelper(string eventDataString, long? eventValue = null)
    {
        // Split into category, action, and label
        string[] eventDataArr = eventDataString.Split(EVENT_SEPARATORS, 3);
        // Splitting with a limit of 3 keeps any further colons inside the label: "A:B:C:D" gives
        // category A, action B and label "C:D". A string with no colon gives one element, which
        // becomes the category.
        string category = eventDataArr[0];
        string action = eventDataArr.Length >= 2 ? eventDataArr[1] : string.Empty;
        string label = eventDataArr.Length >= 3 ? eventDataArr[2] : string.Empty;

        // A category-only string is also logged as a goal-step screen before the event itself is
        // built.
        if (action == string.Empty)
        {
            OnGoalStepEvent(category);
            // Install events use the GPU name as the action and the device identifier as the
            // label.
            if (category == "GAME INSTALL")
            {
                action = SystemInfo.graphicsDeviceName;
                label = SystemInfo.deviceUniqueIdentifier;
            }
            else if (category.StartsWith("TUTDONE_") || category.StartsWith("TUTSKIP_"))
            {
                // A tutorial marker such as "TUTDONE_5" splits into category "TUTDONE" and action
                // "5"; any parts after a second underscore are dropped.
                string[] tutDoneArr = category.Split('_');
                if (tutDoneArr.Length > 1)
                {
                    category = tutDoneArr[0];
                    action = tutDoneArr[1];
                }
            }
            else
            {
                // Any other category-only event gets a single space as its action, so the action
                // is never empty.
                action = " ";
            }
        }

        _logEventInternal(category, action, label, eventValue);
    }

    private void OnSetServerID(AnalyticsManager.AM_GAME_SERVER gameServerId)
    {
        // The enum name is stored and goes out with the next hit only.
        _customDimensions[CUSTOM_DIMENSION_GAME_SERVER] = gameServerId.ToString(); ;
    }

    private void OnRegisterAcc(AnalyticsManager.AM_ACCMETHOD method)
    {
        // Null label and value leave those fields unset in the hit.
        _logEventInternal("Account", method.ToString(), null);
    }

    private void OnUpgradeAcc()
    {
        _logEventInternal("Account", "Upgrade", null);
    }

    private void OnGainRes(AnalyticsManager.AM_CURRENCY currencyType, int amount, AnalyticsManager.AM_ITEMTYPE itemType, string itemId)
    {
        // Gains map item type to category, currency to action, item id to label and amount to
        // value; OnSpendRes builds the same layout.
        _logEventInternal(itemType.ToString(), currencyType.ToString(), itemId, amount);
    }

    private void OnGainRes_IAP(AnalyticsManager.AM_CURRENCY currencyType, int amount, AnalyticsManager.AM_ITEMTYPE itemType, PrileTia.Nornelia.Domain.Enum.IAPType iapType)
    {
        _logEventInternal(itemType.ToString(), currencyType.ToString(), iapType.ToString(), amount);
    }

    private void OnSpendRes(AnalyticsManager.AM_CURRENCY currencyType, int amount, AnalyticsManager.AM_ITEMTYPE itemType, string itemId)
    {
        _logEventInternal(itemType.ToString(), currencyType.ToString(), itemId, amount);
    }

    private void OnBattleStart(GAMETYPE gameType, GAMEFACTION faction, PrileTia.Nornelia.Domain.Deck deck, string stageId)
    {
        // Sends one start event, then one event per selected hero. Each hero event has a category
        // such as "<faction>_HERO", the game type as its action and the hero's English name as its
        // label.
        string gameTypeString = AnalyticsManager.GetGameTypeString(gameType);
        _logEventInternal(gameTypeString, "Start", stageId);

        for (int i = 0; i < deck.SelectedHeroes.Count; i++)
        {
            string heroName = AnalyticsManager.GetEnglishNameForItemType(AnalyticsManager.AM_ITEMTYPE.HERO, deck.SelectedHeroes[i]);
            _logEventInternal(faction + "_HERO", gameTypeString, heroName);
        }
    }

    private void OnBattleEnd(bool isCompleted, GAMETYPE gameType, GAMEFACTION faction, float matchDuration, string stageId)
    {
        string gameTypeString = AnalyticsManager.GetGameTypeString(gameType);
        string action = isCompleted ? "Complete" : "Fail";

        _logEventInternal(gameTypeString, action, stageId);
        // The duration in seconds is converted to whole milliseconds: 12.3456 s becomes 12345 ms.
        // The timing name is the stage id and the label is the outcome.
        _logTimingInternal(gameTypeString, stageId, action, (long)(matchDuration * 1000));
    }

    private void OnInAppPurchase(float amount, PrileTia.Nornelia.Domain.Enum.IAPType iapType, string name, string sku, string orderId, IAP.IAPPlatforms iapPlatform)
    {
        // A purchase is sent as one item hit and one transaction hit that share the order id, both
        // in USD.
        _logItemInternal(orderId, name, iapType.ToString(), sku, AnalyticsManager.AM_CURRENCY.USD.ToString(), amount);
        // Revenue is the full amount and tax is set to 30% of it, so 4.99 gives a tax of 1.497.
        // Shipping is zero and the platform name is used as the affiliation.
        _logTransactionInternal(orderId, iapPlatform.ToString(), amount, amount * 0.3, 0, AnalyticsManager.AM_CURRENCY.USD.ToString());
    }

    private void OnUIViewStart(string uiType, string uiName)
    {
        _logScreenInternal(uiName);
    }

    private void OnUIViewEnd(string uiType, string uiName, float viewDuration)
    {
        // The end of a view is logged as a timing hit under "UIView", named after the screen and
        // without a label; uiType is not sent.
        _logTimingInternal("UIView", uiName, null, (long)(viewDuration * 1000));
    }
    #endregion
    
    #region Google Analytics Internal Methods
    /// <summary>
    /// Every _log...Internal method follows the same pattern: it skips the hit if the plugin
    /// reference is null, fills only the non-null fields, attaches and clears the pending
    /// dimensions, then passes the builder to the matching plugin log call.
    /// </summary>
    private void _logScreenInternal(string uiName)
    {
        if (_gaInstance != null)
        {
            AppViewHitBuilder builder = new AppViewHitBuilder()
                                            .SetScreenName(uiName);

            // Custom Dimensions
            _setCustomDimensions(builder);
            _gaInstance.LogScreen(builder);
        }
    }

    private void _logEventInternal(string category, string action, string label, long? value = null)
    {
        if (_gaInstance != null)
        {
            EventHitBuilder builder = new EventHitBuilder();
            if (category != null)
            {
                builder.SetEventCategory(category);
            }
            if (action != null)
            {
                builder.SetEventAction(action);
            }
            if (label != null)
            {
                builder.SetEventLabel(label);
            }
            if (value != null)
            {
                builder.SetEventValue(value.Value);
            }

            // Custom Dimensions
            _setCustomDimensions(builder);
            _gaInstance.LogEvent(builder);
        }
    }

    private void _logTimingInternal(string category, string name, string label, long intervalMilliseconds)
    {
        if (_gaInstance != null)
        {
            TimingHitBuilder builder = new TimingHitBuilder();
            if (category != null)
            {
                builder.SetTimingCategory(category);
            }
            if (name != null)
            {
                builder.SetTimingName(name);
            }
            if (label != null)
            {
                builder.SetTimingLabel(label);
            }
            // The interval is always set, so a zero duration is still sent as 0.
            builder.SetTimingInterval(intervalMilliseconds);

            // Custom Dimensions
            _setCustomDimensions(builder);
            _gaInstance.LogTiming(builder);
        }
    }

    private void _logItemInternal(string orderId, string name, string category, string sku, string currencyCode, double price, long quantity = 1)
    {
        if (_gaInstance != null)
        {
            ItemHitBuilder builder = new ItemHitBuilder();
            if (orderId != null)
            {
                builder.SetTransactionID(orderId);
            }
            if (name != null)
            {
                builder.SetName(name);
            }
            if (category != null)
            {
                builder.SetCategory(category);
            }
            if (sku != null)
            {
                builder.SetSKU(sku);
            }
            if (currencyCode != null)
            {
                builder.SetCurrencyCode(currencyCode);
            }
            // Price and quantity are always set; quantity defaults to one.
            builder.SetPrice(price);
            builder.SetQuantity(quantity);

            // Custom Dimensions
            _setCustomDimensions(builder);
            _gaInstance.LogItem(builder);
        }
    }

    private void _logTransactionInternal(string transactionID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        if (_gaInstance != null)
        {
            TransactionHitBuilder builder = new TransactionHitBuilder();
            if (transactionID != null)
            {
                builder.SetTransactionID(transactionID);
            }
            if (affiliation != null)
            {
                builder.SetAffiliation(affiliation);
            }
            if (currencyCode != null)
            {
                builder.SetCurrencyCode(currencyCode);
            }
            builder.SetRevenue(revenue);
            builder.SetTax(tax);
            builder.SetShipping(shipping);

            // Custom Dimensions
            _setCustomDimensions(builder);
            _gaInstance.LogTransaction(builder);
        }
    }

    private void _logExceptionInternal(string description, bool isFatal)
    {
        if (_gaInstance != null)
        {
            ExceptionHitBuilder builder = new ExceptionHitBuilder()
                                            .SetExceptionDescription(description)
                                            .SetFatal(isFatal);

            // Custom Dimensions
            _setCustomDimensions(builder);
            _gaInstance.LogException(builder);
        }
    }

    /// <summary>
    /// Generic over HitBuilder&lt;T&gt; so every hit type can share it. Because the values are
    /// cleared afterwards, each dimension is sent only once: if the account type is set and two
    /// events follow, only the first event carries it. When the plugin reference is null no builder
    /// is made, so pending values stay until a hit is actually sent.
    /// </summary>
    private void _setCustomDimensions<T>(HitBuilder<T> hitBuilder)
    {
        foreach (KeyValuePair<int, string> keyValuePair in _customDimensions)
        {
            hitBuilder.SetCustomDimension(keyValuePair.Key, keyValuePair.Value);
        }
        _customDimensions.Clear();
    }
    #endregion
}
