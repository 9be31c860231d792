/*
 * Holds the local player's faction, avatar, user id and skin per hero in static state, and runs
 * the client-side steps after login and logout. Avatar and faction are linked: setting one derives
 * the other from the avatar repository, and when no match is found both fall back to the default
 * avatar, which is also sent to the server. DoneLogin reads game, profile and user info from
 * GameClientMgr to fill this state, sets UI flags, starts price requests and raises login events;
 * DoneLogout clears the state again. Static helpers answer collection and progress questions by
 * calling GameClientMgr and RepoManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PrileTia.Nornelia;
using PrileTia.Nornelia.Domain;
using HeroInfo = PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Domain.Enum;
using UserType = PrileTia.Nornelia.UserType;

public class PlayerManager : MonoBehaviour {

    /// <summary>
    /// Avatar used whenever the avatar or faction cannot be resolved; it is set in the inspector.
    /// </summary>
    public int DefaultAvatarID;

    private static PlayerManager _instance = null;
    public static int MyDonationAmount = 0;
    /// <summary>
    /// UI flag ids set in DoneLogin when the user's email is invalid or not verified; they are
    /// public, so values set in the inspector replace these defaults.
    /// </summary>
    public int EmailNotFilledFlagID = 16;
    public int EmailNotVerifiedFlagID = 17;

    public static PlayerManager Instance
    {
        get { return _instance; }
    }

    private static GAMEFACTION _gameFaction = GAMEFACTION.NONE;
    private static int _avatarID = -1;
    /// <summary>
    /// Skin per hero id. A hero with no entry is treated as skin 0 by the getters.
    /// </summary>
    private static Dictionary<int, int> _selectedHeroSkin = new Dictionary<int, int>();

    public static int AvatarID
    {
        get { return _avatarID; }
        // Setting a new avatar looks up its faction; setting the current value does nothing.
        set
        {
            if (_avatarID != value)
            {
                _avatarID = value;
                // The faction is written to the backing field rather than through Faction, so no
                // avatar lookup follows from it.
                _setFactionByAvatar(_avatarID);
            }
        }
    }

    public static GAMEFACTION Faction
    {
        get { return _gameFaction; }
        set
        {
            if (_gameFaction != value)
            {
                _gameFaction = value;
                // The faction flag is true only for HEAVEN; any other faction clears it.
                UISetFlag.SetFlag(GameManager.PlayerFactionFlagID, _gameFaction == GAMEFACTION.HEAVEN, "Player Faction");
                // The avatar becomes the first repository entry of this faction. It is written to
                // the backing field, so the AvatarID setter does not run again.
                _setAvatarByFaction(_gameFaction);
            }
        }
    }

    public static long UID { get; set; }

    void Awake()
    {
        if (Instance != null)
        {
            return;
        }

        DontDestroyOnLoad(this);
        _instance = this;
    }
    public static void SetFaction(GAMEFACTION faction)
    {
        Faction = faction;
    }

    public static void SetAvatar(int avatarID, bool updateToServer = false)
    {
        AvatarID = avatarID;

        if (updateToServer)
        {
            // The callbacks are null, so the server result is not handled here.
            GameClientMgr.ChangeAvatar(avatarID, null, null);
        }
    }

    public static void ConfirmAvatar()
    {
        // set again, incase avatar was saved before login - like offer wall AC reward
        GameClientMgr.ChangeAvatar(AvatarID, null, null);
    }

    public static void SetDefaultAvatarFaction()
    {
        // Requires Instance to exist. Uses the default avatar from the inspector and always sends
        // it to the server.
        PlayerManager.SetAvatar(Instance.DefaultAvatarID, true);
    }

    private static bool _setFactionByAvatar(int avatarID)
    {
        // Looks up only the given avatar id. The "faction" column of the first returned row is
        // read as an int and cast to the enum.
        List<DATASET> avatarList = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID, avatarID);
        if (avatarList.Count > 0 && avatarList[0].ContainsKey("faction"))
        {
            _gameFaction = (GAMEFACTION)Convert.ToInt32(avatarList[0]["faction"]);
            UISetFlag.SetFlag(GameManager.PlayerFactionFlagID, _gameFaction == GAMEFACTION.HEAVEN, "Player Faction");
            return true;
        }

        // An unknown avatar, or a row without a faction, resets to the default avatar, which is
        // also sent to the server.
        PlayerManager.SetDefaultAvatarFaction();
        return false;
    }

    private static bool _setAvatarByFaction(GAMEFACTION faction)
    {
        // Scans all avatars in repository order and takes the first whose faction matches.
        List<DATASET> avatarList = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID);
        if (avatarList.Count > 0)
        {
            int factionInt = (int)faction;
            for (int i = 0; i < avatarList.Count; i++)
            {
                if (avatarList[i].ContainsKey("faction") && factionInt == Convert.ToInt32(avatarList[i]["faction"]))
                {
                    _avatarID = Convert.ToInt32(avatarList[i]["id"]);
                    return true;
                }
            }
        }

        PlayerManager.SetDefaultAvatarFaction();
        return false;
    }

    public static void SetHeroSkin(int heroId, int skinId = 0, bool updateToServer = true)
    {
        // Writes and optionally syncs only when the skin changes, so choosing the current skin
        // again makes no server call. The first call for a hero counts as a change even with skin
        // 0.
        if (!_selectedHeroSkin.ContainsKey(heroId) || _selectedHeroSkin[heroId] != skinId)
        {
            _selectedHeroSkin[heroId] = skinId;

            if (updateToServer)
            {
                GameClientMgr.ChangeSkin(heroId, skinId, null, null);
            }
        }
    }

    public static int GetHeroSkinId(int heroId)
    {
        if (_selectedHeroSkin.ContainsKey(heroId))
        {
            return _selectedHeroSkin[heroId];
        }

        return 0;
    }

    public static Dictionary<int, int> GetHeroSkinDict()
    {
        // Returns the live dictionary, not a copy, so changes made by the caller alter the stored
        // choices.
        return _selectedHeroSkin;
    }

    public static List<int> GetHeroSkinListById(List<int> heroIdList)
    {
        // The result matches heroIdList position by position, with 0 for heroes that have no
        // stored skin: ids [3, 7], with only hero 7 set to skin 2, give [0, 2].
        List<int> result = new List<int>();

        for (int i = 0; i < heroIdList.Count; i++)
        {
            if (_selectedHeroSkin.ContainsKey(heroIdList[i]))
            {
                result.Add(_selectedHeroSkin[heroIdList[i]]);
            }
            else
            {
                result.Add(0);
            }
        }

        return result;
    }

    public static void DoneLogin()
    {
        Debug.Log("DONE LOGIN");

        // Stores local time minus server time.
        Helper.ServerTimeDifference = DateTime.Now - GameClientMgr.GetServerTime();

        GameManager.ClearFPVPWinLose();

        UIActionTutorialCommands.ClearTutorialBitFlag();
        GameInfo gameInfo = GameClientMgr.GetMyGameInfo();
        if (gameInfo != null)
        {
            //skins
            string heroSkinId = string.Empty;
            // Skins purchased in both factions are stored without syncing, since they come from
            // the server. Keys are hero ids as strings; empty keys are skipped.
            foreach (KeyValuePair<string, HeroInfo.HeroSkins> heroPurchased in gameInfo.HeavenHeroesPurchased)
            {
                heroSkinId = heroPurchased.Key;
                if (!string.IsNullOrEmpty(heroSkinId))
                {
                    SetHeroSkin(Convert.ToInt32(heroPurchased.Key), heroPurchased.Value.CurrentSkin, false);
                }
            }

            IDictionary<string, HeroInfo.HeroSkins> heroSkins = gameInfo.HellHeroesPurchased;
            foreach (KeyValuePair<string, HeroInfo.HeroSkins> heroPurchased in heroSkins)
            {
                heroSkinId = heroPurchased.Key;
                if (!string.IsNullOrEmpty(heroSkinId))
                {
                    SetHeroSkin(Convert.ToInt32(heroPurchased.Key), heroPurchased.Value.CurrentSkin, false);
                }
            }
        }

        ProfileInfo profileInfo = GameClientMgr.GetMyProfileInfo();
        UserInfo userInfo = GameClientMgr.GetMyUserInfo();
        
        if (profileInfo != null && userInfo != null)
        {
            UID = userInfo.UId;

            //Guest Acc Purchases
            if (userInfo.AccountType != UserType.AccountType.Guest)
            {
                // Runs for every account type other than Guest.
                GameClientMgr.ClearGuestAcc();
            }

            //Temp Fix for FB Acc - DO NOT DELETE#
            if (!string.IsNullOrEmpty(userInfo.FbUserId) && Facebook.Unity.FB.IsLoggedIn && Facebook.Unity.AccessToken.CurrentAccessToken.UserId != userInfo.FbUserId)
            {
                // Reached when the account has a bound Facebook id, the Facebook SDK is logged in,
                // and its current token belongs to a different user.
                Debug.Log("Account was binded to FB but not this FB: [" + userInfo.FbUserId + "][" + Facebook.Unity.AccessToken.CurrentAccessToken.UserId + "]");
                GameClientMgr.ClearFacebookAcc();
            }

            //profile
            PlayerManager.SetAvatar(profileInfo.AvatarId);
        }
        else
        {
            // Without both profile and user info, the default avatar is applied and sent to the
            // server.
            PlayerManager.SetDefaultAvatarFaction();
        }
        if (userInfo != null)
        {
            // The email flags are set whenever user info exists, even if the profile is missing.
            UISetFlag.SetFlag(Instance.EmailNotFilledFlagID, !Helper.IsValidEmail(userInfo.Email));
            UISetFlag.SetFlag(Instance.EmailNotVerifiedFlagID, !userInfo.EmailVerified);
        }

        // StartCoroutine by name needs Instance to exist on an active object and passes only one
        // argument, so one coroutine is started per item type.
        Instance.StartCoroutine("_getPriceInfo", UserType.ItemType.Hero);
        Instance.StartCoroutine("_getPriceInfo", UserType.ItemType.HeroSkin);
        Instance.StartCoroutine("_getPriceInfo", UserType.ItemType.Portrait);
        

        UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_Login);
        UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_RefreshChatMsg);
    }

    /// <summary>
    /// The body runs straight through to yield break on its first step, and the price results
    /// arrive through the ShopManager callbacks. Item types other than these three make no request.
    /// </summary>
    private IEnumerator _getPriceInfo(UserType.ItemType itemType)
    {
        switch (itemType)
        {
            case UserType.ItemType.Hero:
                GameClientMgr.GetPriceInfo(UserType.ItemType.Hero, ShopManager.DoneGetLatestHeroPricing);
                break;
            case UserType.ItemType.HeroSkin:
                GameClientMgr.GetPriceInfo(UserType.ItemType.HeroSkin, ShopManager.DoneGetLatestHeroSkinPricing);
                break;
            case UserType.ItemType.Portrait:
                GameClientMgr.GetPriceInfo(UserType.ItemType.Portrait, ShopManager.DoneGetLatestPortraitPricing);
                break;
        }

        yield break;
    }

    public static void DoneLogout()
    {
        // Clears UI flags, tutorial bits, skins and the avatar; the faction and UID keep their
        // values.
        UISetFlag.ClearAll();
        UIActionTutorialCommands.ClearTutorialBitFlag();
        _selectedHeroSkin.Clear();
        // Written to the field directly, so no faction lookup or server call happens on logout.
        _avatarID = -1;

        GameManager.Clear();
    }

    #region Helper Methods

    /// <summary>
    /// Gets the collected portraits.
    /// </summary>
    /// <returns><c>List</c> of portraitID that has collected.</returns>
    public static List<int> GetCollectedPortraits()
    {
        return GameClientMgr.GetMyGameInfo().PortraitsCollected;
    }

    public static List<int> GetCollectedHeroes(GAMEFACTION faction)
    {
        return new List<int>();
    }

    public static bool HeroInCollection(int id)
    {
        // When GameManager.SkipHeroCheck() is true, every hero counts as collected and unlocked.
        if (GameManager.SkipHeroCheck())
            return true;

        return GameClientMgr.IsHeroCollected(id);
    }

    public static bool HeroUnlocked(int id)
    {
        if (GameManager.SkipHeroCheck())
            return true;

        return GameClientMgr.IsHeroUnlocked(id);
    }

    public static bool CompletedStage(int id)
    {
        return GameClientMgr.IsLevelCompleted(id);
    }

    public static int GetNumCompletedStage(GAMEFACTION faction)
    {
        // Factions other than HEAVEN and HELL give 0.
        switch (faction)
        {
            case GAMEFACTION.HEAVEN:
                return GameClientMgr.GetMyHistoryRecord().CompletedHeavenStage.Count;
            case GAMEFACTION.HELL:
                return GameClientMgr.GetMyHistoryRecord().CompletedHellStage.Count;
            default:
                return 0;
        }
    }

    public static bool HaveUpgradedHero()
    {
        // Returns true as soon as any purchased hero in either faction has a true "isupgrade"
        // column in the hero repository; heroes without a row or without that column are ignored.
        var factions = new GAMEFACTION[] { GAMEFACTION.HEAVEN, GAMEFACTION.HELL };
        List<DATASET> getheroInfo = null;
        GameInfo gameInfo = GameClientMgr.GetMyGameInfo();
        for (int i = 0; i < factions.Length; i++)
        {
            var heroesPurchased = factions[i] == GAMEFACTION.HELL ? gameInfo.HellHeroesPurchased : gameInfo.HeavenHeroesPurchased;
            foreach (KeyValuePair<string, HeroInfo.HeroSkins> heroPurchased in heroesPurchased)
            {
                int iHeroID = Convert.ToInt32(heroPurchased.Key);
                getheroInfo = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, iHeroID);
                if (getheroInfo.Count > 0 && getheroInfo[0].ContainsKey("isupgrade"))
                {
                    bool bIsUpgrade = Convert.ToBoolean(getheroInfo[0]["isupgrade"]);
                    if (bIsUpgrade)
                    {
                        return true;
                    }
                }
            }
        }
        
        return false;
    }

    #endregion
}
