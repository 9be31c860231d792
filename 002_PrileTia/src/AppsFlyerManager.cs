/*
 * Keeps one persistent instance that forwards the game's analytics events to the AppsFlyer SDK.
 * Awake keeps the first instance across scene loads and destroys any later one. Start subscribes
 * OnSetGameSetup to AnalyticsManager. Only when that event fires does the SDK get its key and app
 * id, record the launch, and have the remaining handlers subscribed. Each reporting handler builds
 * a dictionary of string values and sends it as a named rich event.
 */
using UnityEngine;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;


public class AppsFlyerManager : MonoBehaviour {
	
	/// <summary>
	/// Set by the first Awake; the public instance property reads it.
	/// </summary>
	private static AppsFlyerManager _instance;
	
	#region Public Variables
	
	/// <summary>
	/// Public fields, so Unity serializes them and they can be set on the component.
	/// </summary>
	public string DevKey = string.Empty;
	public string IOSAppID = string.Empty;
	public string AndroidAppID = string.Empty; 
	
	#endregion
	
	#region Public Properties
	public static AppsFlyerManager instance
	{
		get { return _instance; }
	}
	#endregion
	
	void Awake() 
	{
		// A second instance is removed and never registered.
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}

		// Keeps the manager across scene loads, so its subscriptions to AnalyticsManager stay in
		// place.
		DontDestroyOnLoad(this);
		_instance = this;
	}

	void Start()
	{
		// Only the registered instance subscribes to the setup event.
		if (_instance != this) return;
		AnalyticsManager.Instance.OnSetGameSetup += OnSetGameSetup;
	}

	public void OnSetGameSetup()
	{
		
		// The key and app id are set before the launch is tracked, and the other handlers are
		// subscribed only here, so events raised before game setup are not forwarded.
		AppsFlyer.setAppsFlyerKey (DevKey);
		AppsFlyer.setAppID (AndroidAppID);
		AppsFlyer.trackAppLaunch ();
		AnalyticsManager.Instance.OnSetClientVersion +=	OnSetClientVersion;
		AnalyticsManager.Instance.OnErrorEvent += OnErrorEvent;
		AnalyticsManager.Instance.OnSetAccountType += OnSetAccountType;
		AnalyticsManager.Instance.OnSetCustomUserID += OnSetCustomUserID;
		AnalyticsManager.Instance.OnSetFacebookUserID += OnSetFacebookUserID;
		AnalyticsManager.Instance.OnSetGTokenUserID += OnSetGTokenUserID;
		AnalyticsManager.Instance.OnSendEvent += OnSendEvent;
		
		AnalyticsManager.Instance.OnRegisterAcc +=  OnRegisterAcc;
		AnalyticsManager.Instance.OnUpgradeAcc +=  OnUpgradeAcc;
		AnalyticsManager.Instance.OnSpendRes +=  OnSpendRes;
		AnalyticsManager.Instance.OnGainRes +=  OnGainRes;
		AnalyticsManager.Instance.OnGainRes_IAP += OnGainRes_IAP;
		AnalyticsManager.Instance.OnBattleStart += OnBattleStart;
		AnalyticsManager.Instance.OnBattleEnd += OnBattleEnd;
		AnalyticsManager.Instance.OnInAppPurchase += OnInAppPurchase;
	}	
	
	
	public void OnSetClientVersion()
	{
		
	}
	
	public void OnErrorEvent(string message)
	{
	}
	
	public void OnSetCustomUserID(string UID)
	{
		Debug.Log("appsflyer " + "SetCustomUserID");

		// Passes the game's user id to AppsFlyer so later events can be tied to that user.
		AppsFlyer.setCustomerUserID (UID);
	}	
	
	public void OnSetAccountType(string accounttype)
	{
	}
	
	public void OnSetFacebookUserID(string UID)
	{	
	}	
	
	public void OnSetGTokenUserID(string UID)
	{	
	}
	
	
	public void OnSendEvent(string eventname, string eventvalue)
	{
		Debug.Log("appsflyer " + "OnSendEvent " + eventname);
		// The event name and value are sent unchanged.
		AppsFlyer.trackEvent(eventname, eventvalue);
	}
	
	public void OnRegisterAcc(AnalyticsManager.AM_ACCMETHOD method)
	{
		Debug.Log("appsflyer " + "OnRegisterAcc");

		Dictionary<string, string> valueList = new Dictionary<string, string>();

		// method.ToString() gives the name of the enum member.
		valueList.Add("REGISTRATION_METHOD", method.ToString());	
		AppsFlyer.trackRichEvent ("COMPLETE_REGISTRATION", valueList);
	}

	public void OnLoginAcc(AnalyticsManager.AM_ACCMETHOD method)
	{		
		Debug.Log("appsflyer " + "OnRegisterAcc");

		Dictionary<string, string> valueList = new Dictionary<string, string>();

		valueList.Add("LOGIN", method.ToString());	
		AppsFlyer.trackRichEvent ("LOGIN", valueList);
	}

	public void OnUpgradeAcc()
	{
		Debug.Log("appsflyer " + "OnUpgradeAcc");
		
	}

	public void OnGainRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
	{
		// Gains are sent under GAIN_CREDITS and spends under SPENT_CREDITS, each with the item id,
		// the item type, the amount and the currency type.
		Debug.Log("appsflyer " + "OnGainRes");
		Dictionary<string, string> valueList = new Dictionary<string, string>();
		
		valueList.Add("CONTENT_ID", itemid);	
		valueList.Add("CONTENT_TYPE", itemtype.ToString());
		valueList.Add("PRICE  ", amount.ToString());	
		valueList.Add("QUANTITY ", currencytype.ToString());

		AppsFlyer.trackRichEvent ("GAIN_CREDITS", valueList);
		
	}

	public void OnGainRes_IAP(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, IAPType iaptype)
	{
		Debug.Log("appsflyer " + "OnGainRes_IAP");
		Dictionary<string, string> valueList = new Dictionary<string, string>();

		valueList.Add("CONTENT_TYPE", itemtype.ToString());
		valueList.Add("QUANTITY  ", amount.ToString());	
		valueList.Add("CURRENCY ", currencytype.ToString());						

		AppsFlyer.trackRichEvent ("GAIN_CREDITS", valueList);
	}

	public void OnSpendRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
	{
		Debug.Log("appsflyer " + "OnSpendRes");
		Dictionary<string, string> valueList = new Dictionary<string, string>();

		valueList.Add("CONTENT_ID", itemid);	
		valueList.Add("CONTENT_TYPE", itemtype.ToString());			
		valueList.Add("PRICE", amount.ToString());	
		valueList.Add("CURRENCY", currencytype.ToString());
						
		AppsFlyer.trackRichEvent ("SPENT_CREDITS", valueList);
		
	}
	/// <summary>
	/// Sends one event named after the game type for the battle itself, then one more for each
	/// selected hero with the same level id, so a deck of 3 heroes produces 4 events.
	/// </summary>
	public void OnBattleStart(GAMETYPE gametype, GAMEFACTION faction, Deck deck, string id)
	{
		Debug.Log("appsflyer " + "OnBattleStart");

		Dictionary<string, string> valueList = new Dictionary<string, string>();

		valueList.Add("CONTENT_TYPE", "BATTLE");
		valueList.Add("CONTENT_ID", faction.ToString());
		valueList.Add("LEVEL", id.ToString());
		// The start time comes from the server clock converted to UTC, not from the device clock.
		valueList.Add("EVENT_START", GameClientMgr.GetServerTime().ToUniversalTime().ToString());

		AppsFlyer.trackRichEvent (gametype.ToString(), valueList);

		for(int i =0; i<deck.SelectedHeroes.Count; i++)
		{
			Dictionary<string, string> valueList2 = new Dictionary<string, string>();
			valueList2.Add("CONTENT_TYPE ", "HERO");	
			valueList2.Add("CONTENT_ID", deck.SelectedHeroes[i].ToString());
			valueList2.Add("LEVEL", id.ToString());
			
			AppsFlyer.trackRichEvent (gametype.ToString(), valueList2);
		}
	}
	
	/// <summary>
	/// Sends the same battle keys as the start event, plus the end time and whether the match was
	/// completed.
	/// </summary>
	public void OnBattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, string id)
	{
		Debug.Log("appsflyer " + "OnBattleEnd");

		Dictionary<string, string> valueList = new Dictionary<string, string>();

		valueList.Add("CONTENT_TYPE", "BATTLE");
		valueList.Add("CONTENT_ID", faction.ToString());
		valueList.Add("LEVEL", id.ToString());
		valueList.Add("EVENT_END", GameClientMgr.GetServerTime().ToUniversalTime().ToString());
		valueList.Add("SUCCESS", isCompleted.ToString());
		
		AppsFlyer.trackRichEvent (gametype.ToString(), valueList);
	}
	public void OnInAppPurchase(float amount, IAPType iaptype, string name, string sku, string orderId, PrileTia.Nornelia.IAP.IAPPlatforms iapPlatform)
	{
		Debug.Log("appsflyer " + "OnInAppPurchase");

		Dictionary<string, string> valueList = new Dictionary<string, string>();
		
		// The currency is fixed to the USD member of AM_CURRENCY, and amount.ToString() follows
		// the current culture's number format.
		valueList.Add("CURRENCY", AnalyticsManager.AM_CURRENCY.USD.ToString());		
		valueList.Add("REVENUE", amount.ToString());
		valueList.Add("CONTENT_TYPE", iaptype.ToString());

		AppsFlyer.trackRichEvent ("PURCHASE", valueList);

	}	

}
