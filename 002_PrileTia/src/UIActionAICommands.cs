/*
 * UI command component that sets up and starts local matches and spawns units in battle. Each
 * action ends with _onDeferredCallback(null). JoinBattle builds both decks from the inspector hero
 * lists, while Join reuses the decks already stored in GameManager. Both set the game type to
 * LOCAL and the faction, and fill skins: the player's come from PlayerManager, and the opponent
 * gets skin 0 for each hero. Both then hand deck1 to ClientBattleManager and accept a local match
 * for the selected stage.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using PrileTia.Nornelia.Domain;

public class UIActionAICommands : UICommands
{
    #region variables

    public int SlotIndex;
    public int LaneIndex;
    public Vector3 SpawnPos = Vector3.zero;
    public int PlayerIndex;
    public bool ForceSpawn = true;
    public Transform SpawnPosMarker;

    public List<int> Player1Deck = new List<int>();
    public List<int> Player2Deck = new List<int>();
    public GAMEFACTION PlayerFaction;
    public int StageID;
    #endregion

    #region LogicActions

    /// <summary>
    /// No setup or teardown is needed on enable or disable.
    /// </summary>
    protected override void _onEnable()
    {

    }

    protected override void _onDisable()
    {

    }

    #region Actions call from Off UI

    public void JoinBattle()
    {
        GameManager.SetGameType (GAMETYPE.LOCAL);
        PlayerManager.SetFaction(PlayerFaction);
        // This must come before AcceptLocalMatch, which reads the stage back through
        // GetSelectedStageID.
        GameManager.SetSelectedStage(StageID);

        Deck deck1 = new Deck();
        Deck deck2 = new Deck();

        deck1.SelectedHeroes = Player1Deck;
        deck2.SelectedHeroes = Player2Deck;

        deck1.SelectedSkins = PlayerManager.GetHeroSkinListById(deck1.SelectedHeroes);
        for (int i = 0; i < deck2.SelectedHeroes.Count; i++) {
            // One skin id of 0 per opponent hero, so the skin count matches the hero count.
            deck2.SelectedSkins.Add(0); // fix cung de ~~
        }
            

        // Combos are derived from each deck's own hero list.
        deck1.SelectedCombos = GameDataRepo.FindCombos(deck1.SelectedHeroes);
        deck2.SelectedCombos = GameDataRepo.FindCombos(deck2.SelectedHeroes);

        GameManager.SetSelectedDeck(deck1);
        GameManager.SetOpponentDeck(deck2);

        ClientBattleManager.SetPveDeck(deck1);

        GameManager.AcceptLocalMatch (GameManager.GetSelectedStageID (), null, null, string.Empty);

        _onDeferredCallback(null);
    }

    public void Join()
    {
        GameManager.SetGameType (GAMETYPE.LOCAL);
        PlayerManager.SetFaction(PlayerFaction);
        Deck deck1 = GameManager.GetSelectedDeck();
        deck1.SelectedSkins = PlayerManager.GetHeroSkinListById(deck1.SelectedHeroes);

        Deck deck2 = GameManager.GetOpponentDeck();
        for (int i = 0; i < deck2.SelectedHeroes.Count; i++)
        {
            // Appends to the opponent deck's existing skin list, one 0 per hero.
            deck2.SelectedSkins.Add(0); // fix cung de ~~
        }

        ClientBattleManager.SetPveDeck(deck1);

        GameManager.AcceptLocalMatch(GameManager.GetSelectedStageID(), null, null, string.Empty);

        _onDeferredCallback(null);
    }

    public void SpawnHero()
    {
        // Passes false and a zero vector, where SpawnCombo passes true and SpawnPos.
        ClientBattleManager.Instance.Spawn (PlayerIndex, SlotIndex, LaneIndex, false, ForceSpawn, new Vector3 ());

        _onDeferredCallback(null);
    }

    public void SpawnCombo()
    {
        // When a marker is set, its current position replaces SpawnPos and is kept there for later
        // calls.
        if (SpawnPosMarker != null) {
            SpawnPos = SpawnPosMarker.position;
        }
        ClientBattleManager.Instance.Spawn (PlayerIndex, SlotIndex, LaneIndex, true, ForceSpawn, SpawnPos);

        _onDeferredCallback(null);
    }

    #endregion

    #endregion
}
