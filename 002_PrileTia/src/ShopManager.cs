/*
 * Static shop helper that checks whether heroes, portraits, skins and in-app bundles can be
 * bought, and starts buy or unlock requests through GameClientMgr. Each request passes a private
 * completion handler together with the caller's Action<DATASET> as the untyped parm. When the
 * server answers, the handler casts parm back, fills a DATASET with a "comparebool" success flag
 * and a translated "message", calls the caller, and then calls UIManager.ShowLoading(false, ...).
 * The public pricing handlers follow the same pattern, and on success they also store the returned
 * price list in GameDataRepo, which CanBuyItem and IsItemLimitedEdition later read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Net.Result;

public static class ShopManager
{
	#region PUBLIC_FUNCTIONS

	//################################################
	#region API Call Back
	public static void DoneGetLatestHeroPricing(ServerResult result, object obj, object parm)
	{
		// parm carries the caller's callback. A null parm means nobody is notified, and a non-null
		// parm of any other type throws InvalidCastException at the cast.
		System.Action<DATASET> callback = null;
		if (parm != null) {
			callback = (System.Action <DATASET>)parm;
		}

		DATASET _dataset = new DATASET();
		
		// The cast runs before the result is checked, so obj must be a List<HeroPriceInfo> or null
		// even on failure. A null obj casts to a null list.
		List<HeroPriceInfo> prices = (List<HeroPriceInfo>)obj;
		switch (result) {
			case ServerResult.Succeed:
				// Only ServerResult.Succeed sets the flag true and updates the hero price list.
				// Every other result takes the default branch and leaves the stored prices
				// unchanged.
				_dataset.Add("comparebool", true);
				GameDataRepo.UpdatePriceList_Hero(prices);
				break;
			default:
				_dataset.Add("comparebool", false);
				break;
		}

		// "message" is added on both paths, so callers can always read both keys.
		_dataset.Add("message", APIManager.TranslateResultCodeToString(APIManager.Instance.API_Hero_Pricing, result));
	
		if (callback != null) {
			callback(_dataset);
		}
	}
	
	/// <summary>
	/// Same flow as the hero pricing handler, but obj must be a List&lt;ItemPriceInfo&gt;, and
	/// success goes to the portrait price list.
	/// </summary>
	public static void DoneGetLatestPortraitPricing(ServerResult result, object obj, object parm)
	{
		System.Action<DATASET> callback = null;
		if (parm != null) {
			callback = (System.Action <DATASET>)parm;
		}
		
		DATASET _dataset = new DATASET();
		
		List<ItemPriceInfo> prices = (List<ItemPriceInfo>)obj;
		switch (result) {
			case ServerResult.Succeed:
				_dataset.Add("comparebool", true);
				GameDataRepo.UpdatePriceList_Portrait(prices);
				break;
			default:
				_dataset.Add("comparebool", false);
				break;
		}
		
		_dataset.Add("message", APIManager.TranslateResultCodeToString(APIManager.Instance.API_Portrait_Pricing, result));
		
		if (callback != null) {
			callback(_dataset);
		}
	}
	
	/// <summary>
	/// Same flow again for skin prices, with obj as a List&lt;ItemPriceInfo&gt; stored through
	/// UpdatePriceList_Skin.
	/// </summary>
	public static void DoneGetLatestHeroSkinPricing(ServerResult result, object obj, object parm)
	{
		System.Action<DATASET> callback = null;
		if (parm != null) {
			callback = (System.Action <DATASET>)parm;
		}
		
		DATASET _dataset = new DATASET();
		
		List<ItemPriceInfo> prices = (List<ItemPriceInfo>)obj;
		switch (result) {
			case ServerResult.Succeed:
				_dataset.Add("comparebool", true);
				GameDataRepo.UpdatePriceList_Skin(prices);
				break;
			default:
				_dataset.Add("comparebool", false);
				break;
		}
		
		_dataset.Add("message", APIManager.TranslateResultCodeToString(APIManager.Instance.API_Skin_Pricing, result));
		
		if (callback != null) {
			callback(_dataset);
		}
	}

	/// <summary>
	/// Maps the server-side ItemType to the local ITEM_TYPE. Any value outside the five listed
	/// cases yields NONE, and INAPP is never produced here.
	/// </summary>
	public static ITEM_TYPE ConvertTo_ITEM_TYPE(ItemType itemType)
	{
		switch (itemType) {
			case ItemType.Hero :
				return ITEM_TYPE.HERO;
			case ItemType.Skin :
				return ITEM_TYPE.SKIN;
			case ItemType.Portrait :
				return ITEM_TYPE.PORTRAIT;
			case ItemType.Gold :
				return ITEM_TYPE.GOLD;
			case ItemType.Crystals :
				return ITEM_TYPE.CRYSTALS;
		}

		return ITEM_TYPE.NONE;
	}
	#endregion
	//################################################

	#region Unlock
	public static void UnlockItem(int id, ITEM_TYPE type, System.Action<DATASET> defferedCallback)
	{
		// Only HERO issues a request. SKIN, PORTRAIT and any other type do nothing, so
		// defferedCallback is never invoked for them.
		switch (type) {
			case ITEM_TYPE.HERO :
				GameClientMgr.UnlockHero(id, false, new GameClientMgrCallback(_doneUnlockItem), defferedCallback);
				// Called right after the request is sent rather than in _doneUnlockItem, so it
				// runs whatever the server later answers.
				APIManager.ViewedUnlockedHero(id);
				break;
			case ITEM_TYPE.SKIN :
				break;
			case ITEM_TYPE.PORTRAIT :
				break;
		}
	}

	public static void UnlockNow(int id, ITEM_TYPE type, System.Action<DATASET> defferedCallback)
	{
		switch (type) {
			case ITEM_TYPE.HERO :
				// Differs from UnlockItem only in passing true as the second argument and in not
				// calling ViewedUnlockedHero.
				GameClientMgr.UnlockHero(id, true, new GameClientMgrCallback(_doneUnlockItem), defferedCallback);
				break;
			case ITEM_TYPE.SKIN :
				break;
			case ITEM_TYPE.PORTRAIT :
				break;
		}
	}
	#endregion
	//-----------------------------------------

	#region Buy Process
	public static void BuyItem(int id, ITEM_TYPE type, System.Action<DATASET> defferedCallback)
	{
		// Placeholder value that each buying branch overwrites.
		ItemType itemType = ItemType.Hero;
		Debug.Log("Request to buy : " + type + " : " + id);
		// NONE returns without any request or callback.
		if (type == ITEM_TYPE.NONE) {
			return;
		}

		switch (type) {
			case ITEM_TYPE.HERO :
				itemType = ItemType.Hero;
				// Turned on before the request and turned off in _doneBuyItem after the caller's
				// callback runs.
				UIManager.ShowLoading(true, false, string.Empty);
				GameClientMgr.BuyItem(itemType, id, new GameClientMgrCallback(_doneBuyItem), defferedCallback);
				break;
			case ITEM_TYPE.PORTRAIT :
				itemType = ItemType.Portrait;
				UIManager.ShowLoading(true, false, string.Empty);
				GameClientMgr.BuyItem(itemType, id, new GameClientMgrCallback(_doneBuyItem), defferedCallback);
				break;
			case ITEM_TYPE.SKIN :
				itemType = ItemType.Skin;
				UIManager.ShowLoading(true, false, string.Empty);
				GameClientMgr.BuyItem(itemType, id, new GameClientMgrCallback(_doneBuyItem), defferedCallback);
				break;
			case ITEM_TYPE.INAPP :
				// The IAP path shows no loading state here, yet _doneBuyIAP still calls
				// ShowLoading(false).
				GameClientMgr.BuyIAP(id, new GameClientMgrCallback(_doneBuyIAP), defferedCallback);
				break;
		}
	}
	
	public static bool CanBuyItem(int id, ITEM_TYPE type, ref string msg)
	{
		if (type == ITEM_TYPE.NONE) {
			return false;
		}
		
		List<string> param = new List<string>();
		string tempParam = string.Empty;
		DATATABLE _data = null;
		
		switch (type) {
		case ITEM_TYPE.HERO :
			// The hero's name is looked up only to build param.
			_data = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, id, string.Empty);
			if (_data != null) {
				tempParam = _data.GetValue("name");
			}
			param.Add(tempParam);
			
			// A hero that is already collected, or not yet unlocked, cannot be bought.
			if (GameClientMgr.IsHeroCollected(id)) {
				return false;
			}
			
			if (!GameClientMgr.IsHeroUnlocked(id)) {
				return false;
			}

			// A limited-edition hero counts as sold out once UnitAvailables reaches 0 or below.
			// Heroes missing from the shop info skip this check.
			if (GameDataRepo.Repo_HeroShopInfo.ContainsKey(id) 
			    && GameDataRepo.Repo_HeroShopInfo[id].IsLimitedEdition
			    && GameDataRepo.Repo_HeroShopInfo[id].UnitAvailables <= 0) {
				return false;
			}
			
			if (_data.ContainsKey("isupgrade") && _data.ContainsKey("upgradeid")) {
				int _upgradeID = Convert.ToInt32(_data["upgradeid"]);
				bool _isUpgrade = Convert.ToBoolean(_data["isupgrade"]);
				
				if (_isUpgrade) {
					// "heroupgrades" is a comma-separated hero id list, and every hero listed
					// before this id must be both collected and unlocked. Example: with "3,7,9"
					// and id 7, only hero 3 is checked, because the loop breaks at 7 and never
					// reaches 9. If id is absent from the list, every entry is checked.
					List<DATASET> _upgradeData = RepoManager.GetRepoData(RepoManager.Instance.HeroUpgradeRepoID, _upgradeID);
					if (_upgradeData != null && _upgradeData.Count > 0) {
						if (_upgradeData[0].ContainsKey("heroupgrades")) {
							string heroToUnlock = (string)_upgradeData[0]["heroupgrades"];
							string[] heroIDs = heroToUnlock.Split(new char[]{','});
							
							int _tempHeroID = 0;
							for (int a=0; a<heroIDs.Length; a++) {
								_tempHeroID = Convert.ToInt32(heroIDs[a]);
								if (_tempHeroID == id) {
									break;
								}
								if (!GameClientMgr.IsHeroCollected(_tempHeroID)) {
									return false;
								}
								
								if (!GameClientMgr.IsHeroUnlocked(_tempHeroID)) {
									return false;
								}
							}
						}
					}
				}
			}
			break;
		case ITEM_TYPE.PORTRAIT :
			_data = RepoManager.GetRepoDataTable(RepoManager.Instance.PortraitRepoID, id, string.Empty);
			if (_data != null) {
				tempParam = _data.GetValue("name");
			}
			param.Add(tempParam);
			
			// msg is set before the collected check, so it is filled whether the method returns
			// true or false.
			msg = LanguageManager.GetString(2, new object[]{'#', param});
			
			if (GameClientMgr.IsPortraitCollected(id)) {
				return false;
			}
			break;
		case ITEM_TYPE.SKIN :
			// A skin is buyable only if it is not owned, has a repo row with "heroid", and its
			// hero is collected.
			if (GameClientMgr.IsHeroSkinCollected(id)) {
				return false;
			}

			List<DATASET> _datas = RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, id);
			if (_datas.Count <= 0) {
				return false;
			}
			
			if (!_datas[0].ContainsKey("heroid")) {
				return false;
			}
			
			int heroID = Convert.ToInt32(_datas[0]["heroid"]);
			// IsItemCollected overwrites msg with the hero's message.
			if (!IsItemCollected(heroID, ITEM_TYPE.HERO, ref msg)) {
				return false;
			}
			break;
		case ITEM_TYPE.INAPP :
			List<DATASET> _iapData = RepoManager.GetRepoData(RepoManager.Instance.IAPRepoID, id);
			if (_iapData == null || _iapData.Count <= 0) {
				return false;
			}

			// One-time bundles are refused once their "iap_id" appears in InAppBundlePurchased. A
			// row lacking either key is treated as buyable.
			if (_iapData[0].ContainsKey("onetimebuy") && _iapData[0].ContainsKey("iap_id")) {
				if (Convert.ToBoolean(_iapData[0]["onetimebuy"])) {
					GameInfo _game = GameClientMgr.GetMyGameInfo();
					if (_game.InAppBundlePurchased.ContainsKey((string)_iapData[0]["iap_id"])) {
						return false;
					}
				}
			}
			break;
		}
		
		// Reached by every type whose checks all pass.
		return true;
	}
	#endregion
	//#####################################

	#region ItemCheck
	public static bool IsItemCollected(int id, ITEM_TYPE type, ref string msg)
	{
		if (type == ITEM_TYPE.NONE) {
			// NONE sets msg from string 1 and reports not collected.
			msg = LanguageManager.GetString(1, null);
			return false;
		}
		
		List<string> param = new List<string>();
		string tempParam = string.Empty;
		DATATABLE _data = null;
		
		switch (type) {
		case ITEM_TYPE.HERO :
			_data = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, id, string.Empty);
			if (_data != null) {
				tempParam = _data.GetValue("name");
			}
			param.Add(tempParam);
			
			// msg is set before the ownership checks, so hero callers get it for both answers.
			msg = LanguageManager.GetString(2, new object[]{'#', param});
			
			if (GameClientMgr.IsHeroCollected(id)) {
				return true;
			}
			
			// When GameManager.SkipHeroCheck() returns true, a hero that is not owned still
			// reports as collected.
			if (GameManager.SkipHeroCheck()) {
				return true;
			}
			break;
		case ITEM_TYPE.PORTRAIT :
			if (GameClientMgr.IsPortraitCollected(id)) {
				return true;
			}
			break;
		case ITEM_TYPE.SKIN :
			return GameClientMgr.IsHeroSkinCollected(id);
		case ITEM_TYPE.INAPP :
			// In-app items never count as collected, so CanBuyItem's IAP path relies only on the
			// one-time-buy check.
			return false;
		}
		
		return false;
	}

	/// <summary>
	/// Only heroes can be locked. Portraits, skins and in-app items always report unlocked, and
	/// NONE reports false with msg from string 1.
	/// </summary>
	public static bool IsItemUnlocked(int id, ITEM_TYPE type, ref string msg)
	{
		if (type == ITEM_TYPE.NONE) {
			msg = LanguageManager.GetString(1, null);
			return false;
		}
		
		List<string> param = new List<string>();
		string tempParam = string.Empty;
		DATATABLE _data = null;
		
		switch (type) {
		case ITEM_TYPE.HERO :
			_data = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, id, string.Empty);
			if (_data != null) {
				tempParam = _data.GetValue("name");
			}
			param.Add(tempParam);
			
			msg = LanguageManager.GetString(2, new object[]{'#', param});
			
			if (GameClientMgr.IsHeroUnlocked(id)) {
				return true;
			}
			break;
		case ITEM_TYPE.PORTRAIT :
			return true;
		case ITEM_TYPE.SKIN :
			return true;
		case ITEM_TYPE.INAPP :
			return true;
		}
		
		// Reached by a hero that is not unlocked, or by a type with no case.
		return false;
	}

	/// <summary>
	/// Portraits, skins and in-app items report true unconditionally. A hero reports true only when
	/// its shop info exists and is marked limited edition.
	/// </summary>
	public static bool IsItemLimitedEdition(int id, ITEM_TYPE type, ref string msg)
	{
		if (type == ITEM_TYPE.NONE) {
			msg = LanguageManager.GetString(1, null);
			return false;
		}
		
		List<string> param = new List<string>();
		string tempParam = string.Empty;
		DATATABLE _data = null;
		
		switch (type) {
		case ITEM_TYPE.HERO :
			_data = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, id, string.Empty);
			if (_data != null) {
				tempParam = _data.GetValue("name");
			}
			param.Add(tempParam);
			
			msg = LanguageManager.GetString(2, new object[]{'#', param});
			
			if (GameDataRepo.Repo_HeroShopInfo.ContainsKey(id) && GameDataRepo.Repo_HeroShopInfo[id].IsLimitedEdition) {
				return true;
			}
			break;
		case ITEM_TYPE.PORTRAIT :
			return true;
		case ITEM_TYPE.SKIN :
			return true;
		case ITEM_TYPE.INAPP :
			return true;
		}
		
		return false;
	}
	#endregion

	#endregion

	#region PRIVATE_FUNCTIONS

	/// <summary>
	/// Completion handler for both UnlockItem and UnlockNow. obj is ignored, and the caller's
	/// callback runs before the loading state is turned off.
	/// </summary>
	private static void _doneUnlockItem(ServerResult result, object obj, object parm)
	{
		System.Action<DATASET> callback = null;
		if (parm != null) {
			callback = (System.Action <DATASET>)parm;
		}
		
		DATASET _dataset = new DATASET();
		
		switch (result) {
		case ServerResult.Succeed:
			_dataset.Add("comparebool", true);
			break;
		default:
			_dataset.Add("comparebool", false);
			break;
		}
		
		_dataset.Add("message", APIManager.TranslateResultCodeToString(APIManager.Instance.API_Item_Unlock, result));
		
		if (callback != null) {
			callback(_dataset);
		}
		
		UIManager.ShowLoading(false, false, string.Empty);
	}

	/// <summary>
	/// Completion handler for hero, portrait and skin purchases, built the same way as
	/// _doneUnlockItem but with the buy-item message table.
	/// </summary>
	private static void _doneBuyItem(ServerResult result, object obj, object parm)
	{
		System.Action<DATASET> callback = null;
		if (parm != null) {
			callback = (System.Action <DATASET>)parm;
		}
		
		DATASET _dataset = new DATASET();
		
		switch (result) {
		case ServerResult.Succeed:
			_dataset.Add("comparebool", true);
			break;
		default:
			_dataset.Add("comparebool", false);
			break;
		}
		
		_dataset.Add("message", APIManager.TranslateResultCodeToString(APIManager.Instance.API_Buy_Item, result));
		
		if (callback != null) {
			callback(_dataset);
		}
		
		UIManager.ShowLoading(false, false, string.Empty);
	}

	private static void _doneBuyIAP(ServerResult result, object obj, object parm)
	{
		System.Action<DATASET> callback = null;
		if (parm != null) {
			callback = (System.Action <DATASET>)parm;
		}
		
		DATASET _dataset = new DATASET();

		// The IAP progress event is raised with a null payload before the result is examined, so
		// it fires for success and failure alike.
		UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_IAPPurchaseProgress, null);
		switch (result) {
		case ServerResult.Succeed:
			_dataset.Add("comparebool", true);
			break;
		default:
			_dataset.Add("comparebool", false);
			break;
		}
		
		// The message comes from the IAP result table, separate from the one used for ordinary
		// item purchases.
		_dataset.Add("message", APIManager.TranslateResultCodeToString(APIManager.Instance.API_Buy_IAP, result));
		
		if (callback != null) {
			callback(_dataset);
		}
		
		UIManager.ShowLoading(false, false, string.Empty);
	}
	#endregion
}
