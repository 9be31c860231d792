/*
 * Serves the shop, hero and gift screens. Each public handler takes a DATASET whose Key is usually
 * an item or hero id and gathers records from RepoManager and tables from GameDataRepo,
 * GameClientMgr and PlayerManager. It then publishes a DATASET or a list as OutputParameter and
 * executes CmdDelegateList. Purchase and gift actions instead forward the request to ShopManager
 * or APIManager with _onDeferredCallback and set no output themselves. When parm is missing or not
 * a DATASET, most handlers still publish an empty result and run the delegates. The static ByID
 * helpers use no instance state and are reused by GetHeroStats and GetUnlockCondition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PrileTia.Nornelia;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using UserType = PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Domain.HeroInfo;

public class UIActionShopCommands : UICommands
{
    /// <summary>
    /// Item type passed to ShopManager by UnlockHero and UnlockNowHero; GetItemPrice and
    /// GetItemFaction read the type from the request DATASET instead.
    /// </summary>
    public ITEM_TYPE Type;

    /// <summary>
    /// If a GetItemPrice request contains an entry with this name, whatever its value,
    /// HeroTutorialPrice is returned as a crystal price.
    /// </summary>
    public string GetHeroTutorialPriceKey = "getherotutorialprice";
    public int HeroTutorialPrice = 2;
    
    /// <summary>
    /// UnlockHero goes through ShopManager.UnlockItem and UnlockNowHero through
    /// ShopManager.UnlockNow; both answer through _onDeferredCallback rather than through
    /// CmdDelegateList here.
    /// </summary>
    public void UnlockHero(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            ShopManager.UnlockItem(_data.Key, Type, _onDeferredCallback);
        }
    }
    
    public void UnlockNowHero(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            ShopManager.UnlockNow(_data.Key, Type, _onDeferredCallback);
        }
    }

    public void GetSkins(object parm)
    {
        List<DATASET> _skinList = new List<DATASET>();
        
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            // Whenever GetRepoData returns several records, this class only ever uses the first.
            List<DATASET> _datalist = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, _data.Key);
            if (_datalist.Count > 0)
            {
                List<DATATABLE> _dataTable = _datalist[0].GetTableList("skins");
                // The hero record is added only when it has at least one skin, so an empty output
                // means either no hero or no skins. Skin ids whose record is missing are skipped,
                // so the list can be shorter than the skins table plus one.
                if (_dataTable != null && _dataTable.Count > 0)
                {
                    _skinList.Add(_datalist[0]);
                    for (int i = 0; i < _dataTable.Count; i++)
                    {
                        List<DATASET> _skinData = RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, Convert.ToInt32(_dataTable[i].Key));
                        if (_skinData.Count > 0)
                        {
                            _skinList.Add(_skinData[0]);
                        }
                    }
                }
            }
        }

        OutputParameter = _skinList;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    public void GetItemPrice(object parm)
    {
        DATASET _returnData = new DATASET();
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            int _itemID = _data.Key;
            // Without a "type" entry nothing is priced and the output stays empty.
            if (_data.ContainsKey("type"))
            {
                ITEM_TYPE _type = (ITEM_TYPE)Convert.ToInt32(_data["type"]);
                switch (_type)
                {
                    case ITEM_TYPE.HERO:
                        string _errorMsg = string.Empty;
                        if (_data.ContainsKey(GetHeroTutorialPriceKey)) // if the caller is hero select in the tutorial, then return the price as 2
                        {
                            _returnData.Add("price", HeroTutorialPrice);
                            _returnData.Add("iscrystal", true);
                        }
                        else
                        {
                            // A hero missing from Repo_HeroShopInfo yields an empty result. A
                            // limited-edition hero with no units left gets an empty price and no
                            // currency flag. Otherwise an unlocked hero costs Gem and a
                            // still-locked one costs BuyNowGem, both in crystals.
                            if (GameDataRepo.Repo_HeroShopInfo.ContainsKey(_itemID))
                            {
                                if (GameDataRepo.Repo_HeroShopInfo[_itemID].IsLimitedEdition &&
                                    GameDataRepo.Repo_HeroShopInfo[_itemID].UnitAvailables <= 0)
                                {
                                    _returnData.Add("price", "");
                                }
                                else if (ShopManager.IsItemUnlocked(_itemID, _type, ref _errorMsg))
                                {
                                    _returnData.Add("price", GameDataRepo.Repo_HeroShopInfo[_itemID].Gem);
                                    _returnData.Add("iscrystal", true);
                                }
                                else
                                {
                                    _returnData.Add("price", GameDataRepo.Repo_HeroShopInfo[_itemID].BuyNowGem);
                                    _returnData.Add("iscrystal", true);
                                }
                            }
                        }
                        break;
                    case ITEM_TYPE.SKIN:
                        if (GameDataRepo.Repo_HeroSkinShopInfo.ContainsKey(_itemID))
                        {
                            // Skins and portraits are charged in crystals when Gem is positive and
                            // in gold otherwise; for example, Gem 0 and Gold 500 gives price 500
                            // with isgold.
                            if (GameDataRepo.Repo_HeroSkinShopInfo[_itemID].Gem > 0)
                            {
                                _returnData.Add("price", GameDataRepo.Repo_HeroSkinShopInfo[_itemID].Gem);
                                _returnData.Add("iscrystal", true);
                            }
                            else
                            {
                                _returnData.Add("price", GameDataRepo.Repo_HeroSkinShopInfo[_itemID].Gold);
                                _returnData.Add("isgold", true);
                            }
                        }
                        break;
                    case ITEM_TYPE.PORTRAIT:
                        if (GameDataRepo.Repo_PortraitShopInfo.ContainsKey(_itemID))
                        {
                            if (GameDataRepo.Repo_PortraitShopInfo[_itemID].Gem > 0)
                            {
                                _returnData.Add("price", GameDataRepo.Repo_PortraitShopInfo[_itemID].Gem);
                                _returnData.Add("iscrystal", true);
                            }
                            else
                            {
                                _returnData.Add("price", GameDataRepo.Repo_PortraitShopInfo[_itemID].Gold);
                                _returnData.Add("isgold", true);
                            }
                        }
                        break;
                    case ITEM_TYPE.GOLD:
                    case ITEM_TYPE.CRYSTALS:
                        Debug.Log("get price of GOLD/Crystal");
                        // Currency packs have no shop table here; the caller's own "price" value
                        // is echoed back unchanged.
                        if (_data.ContainsKey("price"))
                        {
                            Debug.Log("price : " + _data["price"].ToString());
                            _returnData.Add("price", _data["price"]);
                        }
                        break;
                    // NONE and INAPP return no price.
                    case ITEM_TYPE.NONE:
                    case ITEM_TYPE.INAPP:
                        break;
                    default:
                        // Any other type is priced from the caller's "gold" entry, and always as
                        // gold.
                        if (_data.ContainsKey("gold"))
                        {
                            _returnData.Add("price", _data["gold"]); // local items for stuffs like promo keys
                            _returnData.Add("isgold", true);
                        }
                        break;
                }
            }
        }

        OutputParameter = _returnData;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    public void HeroIsFree(object parm)
    {
        DATASET _returnData = new DATASET();
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            int _itemID = _data.Key;
            if (GameDataRepo.Repo_HeroShopInfo.ContainsKey(_itemID))
            {
                // comparebool is true only when the hero's Gem cost is 0; a hero absent from
                // Repo_HeroShopInfo leaves the key out rather than setting it to false.
                _returnData.Add("comparebool", GameDataRepo.Repo_HeroShopInfo[_itemID].Gem == 0);
            }
        }

        OutputParameter = _returnData;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    /// <summary>
    /// Expands an IAP record's "content" table into a "list" of item rows for display. Rows lacking
    /// "type" are skipped. Every kept row carries "type" as an ITEM_TYPE value, and carries price,
    /// value, name and sprite entries only when they are available. If the record or its "content"
    /// entry is missing, the output has no "list" at all.
    /// </summary>
    public void GetIAPBundleContent(object parm)
    {
        DATASET _output = new DATASET();
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            List<DATASET> _repoData = RepoManager.GetRepoData(RepoManager.Instance.IAPRepoID, _data.Key);
            if (_repoData != null && _repoData.Count > 0 && _repoData[0].ContainsKey("content"))
            {
                List<DATATABLE> _repoTable = _repoData[0].GetTableList("content");
                ITEM_TYPE _providerType = ITEM_TYPE.NONE;
                string _iconSprite = string.Empty;
                List<DATASET> _dataList = new List<DATASET>();
                for (int i = 0; i < _repoTable.Count; i++)
                {
                    if (_repoTable[i].ContainsKey("type"))
                    {
                        DATASET _dataSet = new DATASET();
                        _providerType = (ITEM_TYPE)Convert.ToInt32(_repoTable[i]["type"]);
                        switch (_providerType)
                        {
                            case ITEM_TYPE.GOLD:
                            case ITEM_TYPE.CRYSTALS:
                                // Preview path and bundle are copied only for gold and crystal
                                // rows; hero, skin and portrait rows rely on the sprite lookup
                                // below.
                                if (_repoTable[i].ContainsKey("path_preview"))
                                {
                                    _dataSet.Add("path_preview", _repoTable[i]["path_preview"]);
                                }
                                if (_repoTable[i].ContainsKey("bundle"))
                                {
                                    _dataSet.Add("bundle", _repoTable[i]["bundle"]);
                                }
                                break;
                            case ITEM_TYPE.HERO:
                            case ITEM_TYPE.SKIN:
                            case ITEM_TYPE.PORTRAIT:
                            default:
                                break;
                        }

                        if (_repoTable[i].ContainsKey("price"))
                        {
                            _dataSet.Add("price", _repoTable[i]["price"]);
                        }

                        _iconSprite = string.Empty;
                        if (_repoTable[i].ContainsKey("itemid"))
                        {
                            // _iconSprite is declared outside the loop and is reset for each row, so
                            // a row without "itemid" or with no sprite found gets no sprite.
                            _iconSprite = _getItmSprite(Convert.ToInt32(_repoTable[i]["itemid"]), _providerType);
                        }
                        
                        _dataSet.Add("type", _providerType);

                        if (!string.IsNullOrEmpty(_iconSprite))
                        {
                            _dataSet.Add("sprite", _iconSprite);
                        }

                        if (_repoTable[i].ContainsKey("value"))
                        {
                            _dataSet.Add("value", _repoTable[i]["value"]);
                        }

                        // The localized name is kept only if it is non-empty.
                        if (_repoTable[i].ContainsKey("nameid"))
                        {
                            string _itemName = LanguageManager.GetString(Convert.ToInt32(_repoTable[i]["nameid"]));
                            if (!string.IsNullOrEmpty(_itemName))
                            {
                                _dataSet.Add("name", _itemName);
                            }
                        }
                        
                        _dataList.Add(_dataSet);
                    }
                }
                _output.Add("list", _dataList);
            }
        }

        OutputParameter = _output;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    /// <summary>
    /// Skins have no sprite of their own here: the skin record's "heroid" is followed to the hero
    /// record, and that hero's sprite is returned. Types other than hero, skin and portrait, and
    /// any missing record or "sprite" entry, give null.
    /// </summary>
    private string _getItmSprite(int itemId, ITEM_TYPE type)
    {
        string _returnString = null;
        List<DATASET> _itemData = null;
        switch (type)
        {
            case ITEM_TYPE.HERO:
                _itemData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, itemId);
                break;
            case ITEM_TYPE.SKIN:
                List<DATASET> _skinData = RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, itemId);
                if (_skinData != null && _skinData.Count > 0 && _skinData[0].ContainsKey("heroid"))
                {
                    itemId = Convert.ToInt32(_skinData[0]["heroid"]);
                    _itemData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, itemId);
                }
                break;
            case ITEM_TYPE.PORTRAIT:
                _itemData = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, itemId);
                break;
            default:
                break;
        }

        if (_itemData != null && _itemData.Count > 0 && _itemData[0].ContainsKey("sprite"))
        {
            _returnString = (string)_itemData[0]["sprite"];
        }

        return _returnString;
    }

    public void GetHeroStats(object parm)
    {
        DATASET _data = new DATASET();
        if (parm != null && parm is DATASET)
        {
            DATASET _inData = (DATASET)parm;
            _data = GetHeroStatsByID(_inData.Key);
        }

        OutputParameter = _data;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    /// <summary>
    /// Starts from the hero's repository record and sets display stats from Repo_HeroStats under
    /// health, manacost, cooldown and speed, plus a fixed thronedamage of 10. With neither source
    /// present the result is an empty DATASET.
    /// </summary>
    public static DATASET GetHeroStatsByID(int id)
    {
        DATASET _returnData = new DATASET();

        List<DATASET> _datalist = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, id);
        if (_datalist != null && _datalist.Count > 0)
        {
            _returnData = _datalist[0];
        }

        if (GameDataRepo.Repo_HeroStats.ContainsKey(id))
        {
            HeroStats _hero = GameDataRepo.Repo_HeroStats[id];
            if (_hero != null)
            {
                _returnData["health"] = _hero.Health;
                _returnData["manacost"] = _hero.Mana;
                _returnData["cooldown"] = _hero.Recharge;
                _returnData["speed"] = _hero.Speed;
                _returnData["thronedamage"] = 10;
            }
        }

        return _returnData;
    }

    /// <summary>
    /// The player's progress comes from GameClientMgr, checking heaven before hell, and the
    /// requirement comes from Repo_HeroUnlockConditions. Only when both exist and the required
    /// level is above zero is the condition filled in; otherwise the result holds only
    /// showcondition set to false.
    /// </summary>
    public static DATASET GetUnlockConditionByID(int id)
    {
        DATASET _returnData = new DATASET();
        HeroUnlockConditions _conditionTaken = null;
        HeroUnlockConditions _conditionNeeded = null;
        if (GameClientMgr.HeavenHeroUnlockInfo.ContainsKey(id))
        {
            _conditionTaken = GameClientMgr.HeavenHeroUnlockInfo[id];
        }
        else if (GameClientMgr.HellHeroUnlockInfo.ContainsKey(id))
        {
            _conditionTaken = GameClientMgr.HellHeroUnlockInfo[id];
        }

        if (GameDataRepo.Repo_HeroUnlockConditions.ContainsKey(id))
        {
            _conditionNeeded = GameDataRepo.Repo_HeroUnlockConditions[id];
        }

        if (_conditionTaken != null && _conditionNeeded != null && _conditionNeeded.ReqPlayerLevelInfo.ReqPlayerLevel > 0)
        {
            if (_conditionNeeded.ReqPlayerLevelInfo.Faction == UserType.Faction.HEAVEN)
            {
                _returnData["unlockcondition"] = LanguageManager.GetString(RepoManager.Instance.MsgID_UnlockHeavLvl);
            }
            else if (_conditionNeeded.ReqPlayerLevelInfo.Faction == UserType.Faction.HELL)
            {
                _returnData["unlockcondition"] = LanguageManager.GetString(RepoManager.Instance.MsgID_UnlockHellLvl);
            }

            Debug.Log("GetUnlockConditionByID ReqPlayerLevelInfo " + _returnData["unlockcondition"]);


            // The cast to float before dividing keeps the fraction: current level 6 of 8 required
            // gives 0.75 rather than integer 0. The positive required level checked above keeps
            // the divisor nonzero.
            float _fill = 0;
            _fill = (float)_conditionTaken.ReqPlayerLevelInfo.ReqPlayerLevel /
                    _conditionNeeded.ReqPlayerLevelInfo.ReqPlayerLevel;

            _returnData["requirement"] = _fill;
            _returnData["currentlvl"] = _conditionTaken.ReqPlayerLevelInfo.ReqPlayerLevel;
            _returnData["requiredlvl"] = _conditionNeeded.ReqPlayerLevelInfo.ReqPlayerLevel;
            _returnData["showcondition"] = true;
        }

        if (!_returnData.ContainsKey("showcondition"))
        {
            _returnData["showcondition"] = false;
        }

        return _returnData;
    }

    /// <summary>
    /// Returns an empty DATASET when the combo id is unknown or its entry is null.
    /// </summary>
    public static DATASET GetComboStatsByID(int id)
    {
        DATASET _returnData = new DATASET();
        
        if (GameDataRepo.Repo_ComboInfo.ContainsKey(id))
        {
            ComboInfo _combo = GameDataRepo.Repo_ComboInfo[id];
            if (_combo != null)
            {
                _returnData.Add("heroidlist", _combo.HeroIds);
                _returnData.Add("cooldown", _combo.Cooldown);
            }
        }

        return _returnData;
    }

    /// <summary>
    /// The "heroupgrades" entry is a comma-separated list of hero ids, one per upgrade step. Each
    /// id found in the hero repo is output as "upgradestat" plus its 1-based position and is
    /// counted in numupgrades. currentlevel ends at the last position whose hero is owned, or whose
    /// combo heroes are all owned, or at any found position when GameManager.SkipHeroCheck is true.
    /// For "12,34,56" with 12 and 56 owned, the output holds upgradestat1 to upgradestat3,
    /// numupgrades 3 and currentlevel 3.
    /// </summary>
    public void GetHeroUpgrades(object parm)
    {
        DATASET _returndata = new DATASET();
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            int _counter = 0;
            int _heroLevel = 0;
            List<DATASET> _upgradeData = RepoManager.GetRepoData(RepoManager.Instance.HeroUpgradeRepoID, _data.Key);
            if (_upgradeData != null && _upgradeData.Count > 0 && _upgradeData[0].ContainsKey("heroupgrades"))
            {
                string _idString = (string)_upgradeData[0]["heroupgrades"];
                string[] _split = _idString.Split(',');
                bool _isCombo = false;
                int _heroid = 0;
                string _upgradeText = "upgradestat";

                for (int i = 0; i < _split.Length; i++)
                {
                    _heroid = 0;
                    if (!string.IsNullOrEmpty(_split[i]))
                    {
                        _heroid = Convert.ToInt32(_split[i]);
                    }

                    List<DATASET> _heroData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, _heroid);
                    
                    if (_heroData != null && _heroData.Count > 0)
                    {
                        // Keys use the position in the id list, not the counter, so a missing
                        // record leaves a gap, such as upgradestat1 and upgradestat3 with
                        // numupgrades 2.
                        _returndata.Add(_upgradeText + (i + 1), _heroData[0]);
                        _counter++;
                        if (_heroData[0].ContainsKey("iscombo"))
                        {
                            _isCombo = Convert.ToBoolean(_heroData[0]["iscombo"]);
                        }
                        if (_isCombo)
                        {
                            if (GameManager.SkipHeroCheck())
                            {
                                _heroLevel = i + 1;
                            }
                            else
                            {
                                bool _hasAllHeroes = true;
                                List<DATATABLE> _comboHeroes = _heroData[0].GetTableList("hero");
                                // A combo hero whose "hero" table is empty counts as fully owned.
                                if (_comboHeroes.Count > 0)
                                {
                                    for (int j = 0; j < _comboHeroes.Count; j++)
                                    {
                                        if (!PlayerManager.HeroInCollection(Convert.ToInt32(_comboHeroes[j].Key)))
                                        {
                                            _hasAllHeroes = false;
                                            break;
                                        }
                                    }
                                }
                                if (_hasAllHeroes)
                                {
                                    _heroLevel = i + 1;
                                }
                            }
                        }
                        else if (GameManager.SkipHeroCheck() || PlayerManager.HeroInCollection(_heroData[0].Key))
                        {
                            _heroLevel = i + 1;
                        }
                    }
                }
            }

            // These two keys are written whenever parm is a DATASET, both as 0 when the upgrade
            // record is missing.
            _returndata.Add("numupgrades", _counter);
            _returndata.Add("currentlevel", _heroLevel);
        }

        OutputParameter = _returndata;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    public void GetItemFaction(object parm)
    {
        DATASET _returnData = new DATASET();
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            // Heroes and skins report the "faction" of their own repository record, and every
            // other type reports the player's current faction. A request without "type" gets an
            // empty result.
            if (_data.ContainsKey("type"))
            {
                int _itemId = _data.Key;
                ITEM_TYPE _type = (ITEM_TYPE)Convert.ToInt32(_data["type"]);
                switch (_type)
                {
                    case ITEM_TYPE.HERO:
                        List<DATASET> _heroData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, _itemId);
                        if (_heroData != null && _heroData.Count > 0 && _heroData[0].ContainsKey("faction"))
                        {
                            _returnData.Add("faction", Convert.ToInt32(_heroData[0]["faction"]));
                        }
                        break;
                    case ITEM_TYPE.SKIN:
                        List<DATASET> _skinData = RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, _itemId);
                        if (_skinData != null && _skinData.Count > 0 && _skinData[0].ContainsKey("faction"))
                        {
                            _returnData.Add("faction", Convert.ToInt32(_skinData[0]["faction"]));
                        }
                        break;
                    default:
                        _returnData.Add("faction", (int)PlayerManager.Faction);
                        break;
                }
            }
        }

        OutputParameter = _returnData;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    /// <summary>
    /// Merges two gift sources into one "list": entries from GiftsList tagged giftversion 1, then
    /// entries from Gifts tagged giftversion 2. Nothing is output unless GameClientMgr reports a
    /// login and returns game info.
    /// </summary>
    public void GetGiftList()
    {
        DATASET _data = new DATASET();
        if (GameClientMgr.IsLogin(true))
        {
            GameInfo _gameInfo = GameClientMgr.GetMyGameInfo();
            if (_gameInfo != null)
            {
                List<DATASET> _retDataSet = new List<DATASET>();
                for (int i = 0; i < _gameInfo.GiftsList.Count; i++)
                {
                    DATASET _giftSet = new DATASET();
                    _giftSet.Add("giftversion", 1);
                    _giftSet.Add("index", i);
                    _giftSet.Add("UID", _gameInfo.GiftsList[i].SenderId);
                    _giftSet.Add("date", _gameInfo.GiftsList[i].SentDate.ToString());
                    _giftSet.Add("type", ShopManager.ConvertTo_ITEM_TYPE(_gameInfo.GiftsList[i].ItemType));
                    _giftSet.Add("amount", _gameInfo.GiftsList[i].ItemQuantity);
                    // A SenderId of 0 picks the first localized sender text and any other value
                    // the second, the same rule the newer gifts below use.
                    if (_gameInfo.GiftsList[i].SenderId == 0)
                    {
                        _giftSet.Add("from", LanguageManager.GetString(201));
                    }
                    else
                    {
                        _giftSet.Add("from", LanguageManager.GetString(202));
                    }
                    Debug.Log(i + " senderid " + _gameInfo.GiftsList[i].SenderId + 
                                    " " + _gameInfo.GiftsList[i].ItemType);

                    _retDataSet.Add(_giftSet);
                }

                for (int i = 0; i < _gameInfo.Gifts.Count; i++)
                {
                    Gift _giftInfo = _gameInfo.Gifts[i];
                    // Gifts with no Data are skipped before an index is taken, so indices stay
                    // contiguous across both sources: three GiftsList entries followed by two
                    // valid Gifts give indices 0 to 4.
                    if (_giftInfo.Data == null)
                    {
                        continue;
                    }
                    DATASET _giftSet = new DATASET();

                    if (_giftInfo.SenderId == 0) // 0 is reserved for Game sent gifts
                    {
                        _giftSet.Add("from", LanguageManager.GetString(201));
                    }
                    else
                    {
                        _giftSet.Add("from", LanguageManager.GetString(202));
                    }
                    _giftSet.Add("date", _giftInfo.StartDate);
                    // For newer gifts the sender is reported through senderid, and UID is fixed at
                    // 0.
                    _giftSet.Add("UID", 0);
                    _giftSet.Add("index", _retDataSet.Count);
                    _giftSet.Add("giftversion", 2);

                    _giftSet.Add("giftid", _giftInfo.Id);
                    _giftSet.Add("senderid", _giftInfo.SenderId);
                    _giftSet.Add("message", _giftInfo.Message);
                    _giftSet.Add("description", _giftInfo.Description);
                    _giftSet.Add("unitavailable", _giftInfo.UnitAvailable);
                    _giftSet.Add("startdate", _giftInfo.StartDate);
                    // enddate is present only when the gift has one.
                    if (_giftInfo.EndDate != null)
                    {
                        _giftSet.Add("enddate", _giftInfo.EndDate.Value);
                    }
                    _giftSet.Add("enabled", _giftInfo.Enabled);
                    
                    GiftData _giftData = _giftInfo.Data;
                    List<DATASET> _itemRewardList = new List<DATASET>();
                    
                    // Rewards are gathered into one list in the order heroes, skins, portraits,
                    // crystals, gold, with the matching ITEM_TYPE passed to each helper.
                    APIManager._addRewardItemListHelper(ref _itemRewardList, _giftData.Hero, ITEM_TYPE.HERO);
                    APIManager._addRewardItemListHelper(ref _itemRewardList, _giftData.Skin, ITEM_TYPE.SKIN);
                    APIManager._addRewardItemListHelper(ref _itemRewardList, _giftData.Portrait, ITEM_TYPE.PORTRAIT);
                    APIManager._addRewardItemHelper(ref _itemRewardList, _giftData.Gem, ITEM_TYPE.CRYSTALS);
                    APIManager._addRewardItemHelper(ref _itemRewardList, _giftData.Gold, ITEM_TYPE.GOLD);

                    _giftSet.Add("giftdata", _itemRewardList);

                    _retDataSet.Add(_giftSet);

                }
                _data.Add("list", _retDataSet);
            }
        }


        OutputParameter = _data;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    public void GetTutorialGiftList()
    {
        // The tutorial list is built entirely by UIActionTutorialCommands; this handler only
        // publishes it.
        OutputParameter = UIActionTutorialCommands.GetTutorialGiftList();

        UIEventDelegate.Execute(CmdDelegateList);
    }

    public void GetUnlockCondition(object parm)
    {
        // Unlike most handlers here, an invalid parm publishes null instead of an empty DATASET.
        DATASET _data = null;
        if (parm != null && parm is DATASET)
        {
            DATASET _inData = (DATASET)parm;
            _data = GetUnlockConditionByID(_inData.Key);
        }

        OutputParameter = _data;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    /// <summary>
    /// Both gift actions hand the whole incoming DATASET to APIManager and report back through
    /// _onDeferredCallback, so no output is set here.
    /// </summary>
    public void ViewGift(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            APIManager.ViewGift(_data, _onDeferredCallback);
        }
    }

    public void ReceiveGift(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            APIManager.ReceiveGift(_data, _onDeferredCallback);
        }
    }
}
