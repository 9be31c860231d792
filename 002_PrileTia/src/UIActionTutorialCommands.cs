/*
 * Holds tutorial state and tutorial commands. Static members keep tutorial progress as a bit mask
 * and the tutorial player's info in one shared DATASET, and build a fixed crystal gift. Instance
 * methods set up a local tutorial battle, select a combo, show popups and report the winner, then
 * publish their result as OutputParameter and run DefferedDelegateList. ShowTutorialPopup is the
 * exception: it hands both callbacks to the popup instead. SetTutorialBitFlag loads the mask only
 * once until ClearTutorialBitFlag resets it, and SetTutorialFlag saves through APIManager only
 * when a bit actually changes.
 */
using System.Collections.Generic;

using UnityEngine;

using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Domain;

/// <summary>
/// 튜토리얼을 위한 팅거를 위한 스크립트 모음
/// </summary>
public class UIActionTutorialCommands : UICommands
{
	public int ID = 0;
    public int TutorialStageID = 0;

    /// <summary>
    /// Shared by all instances. Once set, it keeps SetTutorialBitFlag from replacing the mask.
    /// </summary>
    private static bool _doneSetTutorialBit = false;

    [HideInInspector]
	public List<UIEventDelegate> DefferedDelegateList = new List<UIEventDelegate>();

    public GAMEFACTION TutorialPlayerFaction = GAMEFACTION.NONE;
    public List<int> TutorialDeck = new List<int>();
    public List<int> TutorialAIDeck = new List<int>();
    public string TutorialOpponentAvatarPath = string.Empty;
    public string TutorialOpponentAvatarBundle = string.Empty;
    public int TutorialOpponentNicknameId = 119;

    public string TutorialPlayerAvatarPath = string.Empty;
    public string TutorialPlayerAvatarBundle = string.Empty;
    public int TutorialPlayerNicknameId = 118;

    public static int TutorialCrystalAmount = 2;


    public static int TutorialFromMessageId = 201;
    public static int TutorialMessageId = 203;

    public static void ClearTutorialBitFlag()
    {
        TutorialBitFlags = 0;
        _doneSetTutorialBit = false;
    }

    /// <summary>
    /// Only the first call after a clear is applied, so a later load cannot overwrite flags set
    /// during play.
    /// </summary>
    public static void SetTutorialBitFlag(int flag)
    {
        if (!_doneSetTutorialBit)
        {
            TutorialBitFlags = flag;
            _doneSetTutorialBit = true;
        }
    }

    /// <summary>
    /// Shifts the mask right by bitIndex and tests the low bit. For example, mask 5 (binary 101)
    /// with bitIndex 2 gives 1, so the result is true.
    /// </summary>
    public static bool GetTutorialFlag(int bitIndex)
    {
        int pow = TutorialBitFlags >> bitIndex;
        int ret = pow & 0x01;
        return ret >= 1 ? true : false;
    }

    public static void SetTutorialFlag(int bitIndex)
    {
        // A bit that is already set returns early, so repeated calls do not save again.
        if (!GetTutorialFlag(bitIndex))
        {
            // bitIndex should be within 0..31; an int shift uses only the low five bits of the
            // count, so 33 acts like 1.
            int pow = (1 << bitIndex);
            int org = TutorialBitFlags;
            TutorialBitFlags |= pow;

            if (org != TutorialBitFlags)
            {
                APIManager.SaveTutorialProgress(TutorialBitFlags);
            }
        }
    }
    public static int TutorialBitFlags = 0;
	public static DATASET TutorialPlayerInfo = new DATASET();

	/// <summary>
	/// Clears and refills the one shared dataset. Any reference obtained earlier from
	/// GetTutorialPlayerInfo sees the new values.
	/// </summary>
	public static void SetTutorialPlayerInfo(string avatarPath, string avatarBundle, GAMEFACTION faction, string avatarName = "")
	{
        TutorialPlayerInfo.Clear();
		TutorialPlayerInfo.Add("nickname", avatarName);
		TutorialPlayerInfo.Add("path", avatarPath);
		TutorialPlayerInfo.Add("bundle", avatarBundle);
		TutorialPlayerInfo.Add("faction", (int)faction);
	}

    public static DATASET GetTutorialPlayerInfo()
    {
        return TutorialPlayerInfo;
    }

    /// <summary>
    /// Builds a one-entry gift list stored under "list". The entry is a crystal gift worth
    /// TutorialCrystalAmount, with "from" set to a localized string and marked istutorial.
    /// </summary>
    public static DATASET GetTutorialGiftList()
    {
        DATASET newGiftList = new DATASET();
        List<DATASET> item = new List<DATASET>();

        DATASET gift = new DATASET();
        gift.Add("index", 0);
        gift.Add("UID", 0);
        gift.Add("type", ITEM_TYPE.CRYSTALS);
        gift.Add("amount", TutorialCrystalAmount);
        gift.Add("date", System.DateTime.Now.ToString());
        gift.Add("from", LanguageManager.GetString(TutorialFromMessageId));
        gift.Add("istutorial", true);

        item.Add(gift);

        newGiftList.Add("list", item);

        return newGiftList;
    }

    public static List<GiftListItem> GetTutorialGiftListItem()
    {
        List<GiftListItem> item = new List<GiftListItem>();

        GiftListItem gift = new GiftListItem();
        gift.ItemType = ItemType.CRYSTALS;
        gift.ItemQuantity = TutorialCrystalAmount;
        gift.Message = LanguageManager.GetString(TutorialMessageId);

        item.Add(gift);

        return item;
    }

    public static void SelectTutorialStage()
    {
        GameManager.SetTutorialMode(true);
        SelectFirstStage();
    }

	public static void SelectFirstStage()
	{
		GameManager.SetGameType(GAMETYPE.LOCAL);
		// Selects the stage at index 0 for the player's current faction.
		GameManager.SetSelectedStage(GameManager.GetStageIDByIndex(0, PlayerManager.Faction));
	}

    public void JoinTutorialBattle()
    {
        Debug.Log("JoinTutorialBattle");

        GameManager.SetTutorialMode(true);

        GameManager.SetGameType(GAMETYPE.LOCAL);
        PlayerManager.SetFaction(TutorialPlayerFaction);
        GameManager.SetSelectedStage(TutorialStageID);

        Deck pcDeck = new Deck();
        Deck oppDeck = new Deck();

        pcDeck.SelectedHeroes = TutorialDeck;
        oppDeck.SelectedHeroes = TutorialAIDeck;

        pcDeck.SelectedSkins = PlayerManager.GetHeroSkinListById(pcDeck.SelectedHeroes);
        
        // The opponent gets skin 0 for each of its heroes, so its skin list matches its hero
        // count.
        for (int i = 0; i < oppDeck.SelectedHeroes.Count; i++)
        {
            oppDeck.SelectedSkins.Add(0);
        }

        pcDeck.SelectedCombos = GameDataRepo.FindCombos(pcDeck.SelectedHeroes);
        oppDeck.SelectedCombos = GameDataRepo.FindCombos(oppDeck.SelectedHeroes);

        GameManager.SetSelectedDeck(pcDeck);
        GameManager.SetOpponentDeck(oppDeck);
        
        ClientBattleManager.SetPveDeck(pcDeck);

        SetTutorialPlayerInfo(TutorialPlayerAvatarPath, TutorialPlayerAvatarBundle, TutorialPlayerFaction, LanguageManager.GetString(TutorialPlayerNicknameId));

        GameManager.AcceptLocalMatch(GameManager.GetSelectedStageID(),
            TutorialOpponentAvatarPath, TutorialOpponentAvatarBundle,
            LanguageManager.GetString(TutorialOpponentNicknameId));

        // The output carries comparebool set to true for the delegates that follow.
        DATASET output = new DATASET();
        output.Add("comparebool", true);
        _onCallback(output);
    }
	public void SelectCombo()
	{
		InGameManager.SetSelectedComboId(ID);
		_onCallback(null);
	}

	public void ShowTutorialPopup(object parm)
	{
		DATASET data = null;
		if (parm != null)
		{
			if (parm is List<DATASET>)
			{
				List<DATASET> lst = (List<DATASET>)parm;
				// For a list, only the first element is passed to the popup.
				data = lst[0];
			} 
			else if (parm is DATASET)
			{
				data = (DATASET)parm;
			}
		}
		// 팝업을 보여준다고 끝나는게 아니기 때문에 _onDeferredCallback 을 등록해줌
		UIManager.ShowPopup(ID, data, _onCallback, null, _onDeferredCallback);
	}

	protected void _onCallback(DATASET parm)
	{
		OutputParameter = parm;
		UIEventDelegate.Execute(DefferedDelegateList);
	}

	public void GetTutorialWinner()
	{
		DATASET output = new DATASET();
		// Battle updates are stopped before the health values are read.
		InGameManager.Instance.DisableBattleUpdate(true);
		
		// A tie counts as a P1 win because the test is >=. When SwitchedSide is set, both values
		// flip: P1 ahead on a switched side gives winnerindex 1 and p1Won false.
		bool p1Won = (InGameManager.Instance.P1Health.value >= InGameManager.Instance.P2Health.value);
		int winnerIndex = p1Won ? 0 : 1;

		if (InGameManager.Instance.SwitchedSide)
		{
			p1Won = !p1Won; 
			winnerIndex = 1 - winnerIndex;
		}
		
		output.Add("winnerindex", winnerIndex);
		// The flag records p1Won after any side switch has been applied.
		UISetFlag.SetFlag(GameManager.Instance.BattleResultFlagID, p1Won, "Battle Result");
		OutputParameter = output;
        
		UIEventDelegate.Execute(DefferedDelegateList);
	}
}
