/*
 * Holds the game's static lookup tables, each keyed by an int id, for traps, combos, projectiles,
 * hero stats, IAP items, hero unlock conditions and levels, plus shop prices for heroes, skins and
 * portraits. The tables are filled either all at once from JSON TextAssets by LoadGameData, or one
 * at a time by Load callbacks that the Init methods register with RepoManager. Each Load callback
 * reports to AppLoader.DBLoaded. Whenever combo data is loaded, MapCombos builds a hero-to-combos
 * index, and FindCombos reads it to find which combos a set of heroes completes. The
 * UpdatePriceList methods replace the shop tables wholesale and set public Updated flags.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using UnityEngine;
using HeroInfo = PrileTia.Nornelia.Domain.HeroInfo;

public static class GameDataRepo {
	/// <summary>
	/// These tables stay null until LoadGameData or the matching Load callback assigns them, so
	/// lookups and the Valid methods throw NullReferenceException before then.
	/// </summary>
	public static Dictionary<int, TrapInfo>  Repo_TrapInfo;
    public static Dictionary<int, ComboInfo>  Repo_ComboInfo;
	public static Dictionary<int, ProjectileStats>  Repo_ProjectileStats;
	public static Dictionary<int, HeroInfo.HeroStats> Repo_HeroStats;
	public static Dictionary<int, IAPShopInfo> Repo_IAPShopInfo;
	public static Dictionary<int, HeroInfo.HeroUnlockConditions> Repo_HeroUnlockConditions;
    public static Dictionary<int, LevelInfo> Repo_LevelInfo;

    /// <summary>
    /// Unlike the tables above, the shop tables start empty, so reading them before any price
    /// update gives no entries rather than an exception.
    /// </summary>
    public static Dictionary<int, HeroInfo.HeroShopInfo> Repo_HeroShopInfo = new Dictionary<int, HeroInfo.HeroShopInfo>() ;
    public static Dictionary<int, HeroInfo.HeroSkinShopInfo> Repo_HeroSkinShopInfo = new Dictionary<int, HeroInfo.HeroSkinShopInfo>() ;
    public static Dictionary<int, HeroInfo.PortraitShopInfo> Repo_PortraitShopInfo = new Dictionary<int, HeroInfo.PortraitShopInfo>() ;

    // combo id list that the hero id belongs to
    public static Dictionary<int, List<int>> Repo_ComboMapping = new Dictionary<int, List<int>>();

    /// <summary>
    /// These flags are set to true by the matching UpdatePriceList method and are never reset
    /// anywhere in this class.
    /// </summary>
    public static bool UpdatedHeroShopInfo = false;
    public static bool UpdatedHeroSkinShopInfo = false;
    public static bool UpdatedPortraitShopInfo = false;

	/// <summary>
	/// Each Init method registers its Load method with RepoManager under repoID and path; the Load
	/// method is later called as (repoID, data).
	/// </summary>
	public static void InitTrap(int repoID, string path) {
		RepoManager.AddCallback(repoID, path, LoadTrapInfo);
	}

    public static void InitCombo(int repoID, string path) {
        RepoManager.AddCallback(repoID, path, LoadComboInfo);
    }

	public static void InitProjectiles(int repoID, string path) {
		RepoManager.AddCallback(repoID, path, LoadProjectileInfo);
	}

	public static void InitHero(int repoID, string path) {
		RepoManager.AddCallback(repoID, path, LoadHeroInfo);
	}

	public static void InitIAP(int repoID, string path) {
		RepoManager.AddCallback(repoID, path, LoadIAPInfo);
	}

	public static void InitHeroUnlockCondition(int repoID, string path) {
		RepoManager.AddCallback(repoID, path, LoadHeroUnlockInfo);
	}

    public static void InitLevel(int repoID, string path)
    {
        RepoManager.AddCallback(repoID, path, LoadLevelInfo);
    }

	/// <summary>
	/// A null data argument leaves the table as it was, either holding earlier data or still null,
	/// but DBLoaded is still called. A non-null value must be a JSON array string, or the cast
	/// throws. Distinct only drops entries equal under the type's own equality, so two distinct
	/// entries with the same id make ToDictionary throw ArgumentException.
	/// </summary>
	public static void LoadTrapInfo(int repoID, object data) {
		if (data != null) {
			Repo_TrapInfo = JsonConvert.DeserializeObject<List<TrapInfo>>((string)data).Distinct().ToDictionary(x => x.TrapId, x => x);
		}
		AppLoader.DBLoaded();
	}

    public static void LoadComboInfo(int repoID, object data) {
        if (data != null) {
            Repo_ComboInfo = JsonConvert.DeserializeObject<List<ComboInfo>>((string)data).Distinct().ToDictionary(x => x.ComboId, x => x);
        }
        // MapCombos runs even when data is null, so the index is rebuilt from whatever
        // Repo_ComboInfo already holds.
        MapCombos();
        AppLoader.DBLoaded();
    }

	public static void LoadProjectileInfo(int repoID, object data) {
		if (data != null) {
			Repo_ProjectileStats = JsonConvert.DeserializeObject<List<ProjectileStats>>((string)data).Distinct().ToDictionary(x => x.ProjectileId, x => x);
		}
		AppLoader.DBLoaded();
	}

	public static void LoadHeroInfo(int repoID, object data) {
		if (data != null) {
			Repo_HeroStats = JsonConvert.DeserializeObject<List<HeroInfo.HeroStats>>((string)data).Distinct().ToDictionary(x => x.HeroId, x => x);
		}
		AppLoader.DBLoaded();
	}

	public static void LoadIAPInfo(int repoID, object data) {
		if (data != null) {
            Repo_IAPShopInfo = JsonConvert.DeserializeObject<List<IAPShopInfo>>((string)data).Distinct().ToDictionary(x => x.ItemId, x => x);
        }
		AppLoader.DBLoaded();
	}

	public static void LoadHeroUnlockInfo(int repoID, object data) {
		if (data != null) {
            Repo_HeroUnlockConditions = JsonConvert.DeserializeObject<List<HeroInfo.HeroUnlockConditions>>((string)data).Distinct().ToDictionary(x => x.HeroId, x => x);
        }
		AppLoader.DBLoaded();
	}

    public static void LoadLevelInfo(int repoID, object data)
    {
        if (data != null) {
            Repo_LevelInfo = JsonConvert.DeserializeObject<List<LevelInfo>>((string)data).Distinct().ToDictionary(x => x.LevelId, x => x);
        }
		AppLoader.DBLoaded();
	}

	/// <summary>
	/// Every path must name a TextAsset under a Resources folder. A missing asset makes "as
	/// TextAsset" yield null, and the .text access then throws.
	/// </summary>
	public static void LoadGameData() {
		// Load data from local storage
		Repo_TrapInfo = JsonConvert.DeserializeObject<List<TrapInfo>>((Resources.Load("JSON/TrapInfo") as TextAsset).text).Distinct().ToDictionary(x => x.TrapId, x => x);

        Repo_ComboInfo = JsonConvert.DeserializeObject<List<ComboInfo>>((Resources.Load("JSON/ComboInfo") as TextAsset).text).Distinct().ToDictionary(x => x.ComboId, x => x);

		Repo_ProjectileStats = JsonConvert.DeserializeObject<List<ProjectileStats>>((Resources.Load("JSON/ProjectileStats") as TextAsset).text).Distinct().ToDictionary(x => x.ProjectileId, x => x);

		Repo_HeroStats = JsonConvert.DeserializeObject<List<HeroInfo.HeroStats>>((Resources.Load("JSON/HeroStats") as TextAsset).text).Distinct().ToDictionary(x => x.HeroId, x => x);

		Repo_IAPShopInfo = JsonConvert.DeserializeObject<List<IAPShopInfo>>((Resources.Load("JSON/IAPShopInfo") as TextAsset).text).Distinct().ToDictionary(x => x.ItemId, x => x);

		Repo_HeroUnlockConditions = JsonConvert.DeserializeObject<List<HeroInfo.HeroUnlockConditions>>((Resources.Load("JSON/HeroUnlockConditions") as TextAsset).text).Distinct().ToDictionary(x => x.HeroId, x => x);

        Repo_LevelInfo = JsonConvert.DeserializeObject<List<LevelInfo>>((Resources.Load("JSON/LevelInfo") as TextAsset).text).Distinct().ToDictionary(x => x.LevelId, x => x);

        // This must come after Repo_ComboInfo is assigned, because the index is built from it.
        MapCombos();
	}

    public static void FreeGameData() {

    }

    /// <summary>
    /// Clears Repo_ComboMapping and rebuilds it from the current Repo_ComboInfo on each call.
    /// FindCombos removes any repeated ids in the lists with Distinct.
    /// Requires Repo_ComboInfo to be set, and each non-null combo to have a non-null HeroIds.
    /// </summary>
    public static void MapCombos() {
        Repo_ComboMapping.Clear();
        // A combo with an empty HeroIds list never enters the index, so FindCombos can never
        // return it. A hero listed twice in one combo gets that combo id twice in its list.
        foreach (var combo in Repo_ComboInfo) {
			if (combo.Value != null) {
	            foreach (var heroId in combo.Value.HeroIds) {
	                if (!Repo_ComboMapping.ContainsKey(heroId)) {
	                    Repo_ComboMapping[heroId] = new List<int>();
	                }
	                Repo_ComboMapping[heroId].Add(combo.Key);
	            }
			}
        }
    }

    /// <summary>
    /// Returns the ids of combos whose every required hero appears in heroes. Heroes that belong to
    /// no combo are ignored. The order of the result follows the order in which the combos were
    /// first found.
    /// </summary>
    public static List<int> FindCombos(List<int> heroes) {
        var result = new List<int>();
        var validHero = new List<int>();
        var possibleCombos = new List<int>();

        // find possible combos
        foreach (var heroId in heroes) {
            if (Repo_ComboMapping.ContainsKey(heroId)) {
                validHero.Add(heroId);
                possibleCombos.AddRange(Repo_ComboMapping[heroId]);
            }
        }

        // No input hero belongs to any combo, so the empty list is returned at once.
        if (validHero.Count == 0) {
            return result;
        }

        // remove duplicates
        possibleCombos = possibleCombos.Distinct().ToList();

        // check combo requirement is satisfied
        foreach (var combo in possibleCombos) {
            var heroIds = Repo_ComboInfo[combo].HeroIds;
            int satisfied = 0;
            // The loop stops at the first required hero that is missing, so satisfied equals the
            // count only when all are present. Example: combo 7 needs heroes 1 and 2. Input [1, 2,
            // 5] gives validHero [1, 2] and satisfied 2, so 7 is returned. Input [1] stops with
            // satisfied 1, so 7 is not returned.
            foreach (var id in heroIds) {
                if (!validHero.Contains(id)) {
                    break;
                }
                satisfied++;
            }
            if (satisfied == heroIds.Count) {
                result.Add(combo);
            }
        }

        return result;
    }

    /// <summary>
    /// A null list returns early, leaving the old prices and the flag unchanged. Otherwise the
    /// table is cleared first, so heroes missing from the new list lose their prices. When a HeroId
    /// repeats, the later entry wins.
    /// </summary>
    public static void UpdatePriceList_Hero(List<HeroPriceInfo> priceList)
    {
        if (priceList == null)
            return;
        
        Repo_HeroShopInfo.Clear();
        
        foreach (var value in priceList) {
            Repo_HeroShopInfo[value.HeroId] = new HeroInfo.HeroShopInfo();
            Repo_HeroShopInfo[value.HeroId].Gold = value.Gold;
            Repo_HeroShopInfo[value.HeroId].Gem = value.Gem;
            Repo_HeroShopInfo[value.HeroId].BuyNowGem = value.BuyNowGem;
            Repo_HeroShopInfo[value.HeroId].GiftGem = value.GiftGem;
            Repo_HeroShopInfo[value.HeroId].IsLimitedEdition = value.isLimitedEdition;
            Repo_HeroShopInfo[value.HeroId].UnitAvailables = value.UnitAvailable;
            Repo_HeroShopInfo[value.HeroId].AvailablesBefore = value.AvailableBefore;
        }

        UpdatedHeroShopInfo = true;

        // The new-hero announcement is shown only while no popup is visible; if one is showing,
        // this call does not show it.
        if (!UIPopup.PopupVisible) {
            APIManager.ShowNewUnlockedHero();
        }
    }

    /// <summary>
    /// Follows the same rules as the hero version: null is ignored, the table is cleared, and a
    /// repeated ItemId keeps its last entry. This one shows no announcement.
    /// </summary>
    public static void UpdatePriceList_Skin(List<ItemPriceInfo> priceList)
    {
        if (priceList == null)
            return;
        
        Repo_HeroSkinShopInfo.Clear();
        
        foreach (var value in priceList) {
            Repo_HeroSkinShopInfo[value.ItemId] = new HeroInfo.HeroSkinShopInfo();
            Repo_HeroSkinShopInfo[value.ItemId].Gold = value.Gold;
            Repo_HeroSkinShopInfo[value.ItemId].Gem = value.Gem;
            Repo_HeroSkinShopInfo[value.ItemId].GiftGem = value.GiftGem;
            Repo_HeroSkinShopInfo[value.ItemId].isLimitedEdition = value.isLimitedEdition;
            Repo_HeroSkinShopInfo[value.ItemId].UnitAvailable = value.UnitAvailable;
            Repo_HeroSkinShopInfo[value.ItemId].AvailableBefore = value.AvailableBefore;
        }

        UpdatedHeroSkinShopInfo = true;
    }

    /// <summary>
    /// Same as the skin version, but it fills the portrait table and sets the portrait flag.
    /// </summary>
    public static void UpdatePriceList_Portrait(List<ItemPriceInfo> priceList)
    {
        if (priceList == null)
            return;
        
        Repo_PortraitShopInfo.Clear();
        
        foreach (var value in priceList) {
            Repo_PortraitShopInfo[value.ItemId] = new HeroInfo.PortraitShopInfo();
            Repo_PortraitShopInfo[value.ItemId].Gold = value.Gold;
            Repo_PortraitShopInfo[value.ItemId].Gem = value.Gem;
            Repo_PortraitShopInfo[value.ItemId].GiftGem = value.GiftGem;
            Repo_PortraitShopInfo[value.ItemId].isLimitedEdition = value.isLimitedEdition;
            Repo_PortraitShopInfo[value.ItemId].UnitAvailable = value.UnitAvailable;
            Repo_PortraitShopInfo[value.ItemId].AvailableBefore = value.AvailableBefore;
        }

        UpdatedPortraitShopInfo = true;
    }

	#region Validation for data

	public static bool ValidHeroStats(int heroId) {
		return Repo_HeroStats.ContainsKey(heroId);
	}

	public static bool ValidIAP(int iapId) {
		return Repo_IAPShopInfo.ContainsKey(iapId);
	}

	/// <summary>
	/// Returns string.Empty when the id is not in the table, so callers must check for an empty
	/// result rather than catch an exception.
	/// </summary>
	public static string GetProductIdByIapId(int iapId) {
		if (ValidIAP(iapId)) {
			return Repo_IAPShopInfo[iapId].ProductId;
		}
		return string.Empty;
	}

	/// <summary>
	/// Unlike GetProductIdByIapId, there is no ValidIAP check here, so an unknown id throws
	/// KeyNotFoundException. Callers should call ValidIAP first.
	/// </summary>
	public static float GetPriceByIapId(int iapId) {
		return Repo_IAPShopInfo[iapId].Price;
	}

    /// <summary>
    /// Like the other Valid methods, this throws NullReferenceException if its table has not yet
    /// been loaded.
    /// </summary>
    public static bool ValidLevel(int levelId)
    {
        return Repo_LevelInfo.ContainsKey(levelId);
    }

	#endregion
}
