/*
 * Runs the battle HUD and the local player's spawn input. Static selection state (hero, combo,
 * lane and a ready flag) turns a lane tap into a spawn request on ClientBattleManager. That
 * manager's success, failure, update and hit events then drive the health and mana bars, the
 * timer, the floating texts and the UI events. Init must run before a match to build the
 * id-to-slot maps from the deck and HeroItems, and OnEnable/OnDisable attach and detach every
 * handler. In local games SwitchSide/RestoreSide move the local controls to the other player, so
 * each handler maps "my" index through _switchedSide before deciding which bar or marker to use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.BattleLogic;

using Holoville.HOTween;
using Newtonsoft.Json;

public class InGameManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; a newer instance destroys the older one's GameObject, so the static methods
	/// reach the most recent manager.
	/// </summary>
	public static InGameManager Instance { get; private set; }

    /// <summary>
    /// Set only by _playerSwitchSide, and only in local games; while true, the local controls and
    /// bar 0 follow the player at 1 - MyIndex.
    /// </summary>
    private bool _switchedSide = false;
    public bool SwitchedSide
    {
        get
        {
            return _switchedSide;
        }
    }

    /// <summary>
    /// On pause, the pause popup opens only when UIActionManager reports game type 1; resuming does
    /// nothing here.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (UIActionManager.GetGameType() == 1)
                UIActionManager.ShowPopup(PausePopupID, new DATASET(), null);
        }
        else
        {

        }
    }

    #region delegates

    /// <summary>
    /// Raised by SetSelectedLaneIndex with the tapped world position and whether the game should be
    /// unpaused before the spawn request.
    /// </summary>
    public delegate void InGameEventHandler(Vector3 worldPos, bool autoUnpause);
    public static event InGameEventHandler SpawnHeroEvent;
    public static event InGameEventHandler SpawnComboEvent;

    public delegate void InGameValueEventHandler(int value);
    public static event InGameValueEventHandler PlayerManaChangeEvent;

    /// <summary>
    /// value is a hero id or a combo id; spawnedByPlayer is forwarded from the battle event args.
    /// </summary>
    public delegate void InGameHeroEventHandler(int value, bool spawnedByPlayer);
    public static event InGameHeroEventHandler HeroSpawnedEvent;
    public static event InGameHeroEventHandler ComboSpawnedEvent;

    /// <summary>
    /// id is a hero id taken from _heroIDList by slot position; value is that slot's cooldown from
    /// a battle update.
    /// </summary>
    public delegate void InGameTimerEventHandler(int id, float value);
    public static event InGameTimerEventHandler HeroCooldownEvent;
    public static event InGameTimerEventHandler ComboCooldownEvent;

    #endregion

    #region public members

    /// <summary>
    /// A health-slider fraction at or below this fires the tutorial switch-side event, at most once
    /// per Init.
    /// </summary>
    public float TutorialHealthThreshold = 0.5f;

    /// <summary>
    /// Ids passed to UIRaiseEvent, UIActionManager and UISetFlag; they have to match the ids the UI
    /// side listens for.
    /// </summary>
    public int GameStartEventID = 26;
    public int GamePreEndEventID = 27;
    public int GameEndEventID = 14;
    public int HeroSpawnEventID = 30;
    public int ComboSpawnEventID = 31;
    public int LaneSelectedEventID = 32;
    public int PlayerHealthChangeEventID = 34;
    public int OpponentHealthChangeEventID = 35;
    public int TutorialSwitchSideConditionEventID = 50;
    public int PausePopupID = 6;
    public int TutorialModeFlagID = 5;
    public int MatchPeriodicalUpdateEventID = 106;
    public int PlayerHpManaDroppedEventID = 107;
    public int SpectatorHeroSpawnedEventID = 108;
    public int BattleReadyEventID = 109;
    public int SpectatorComboSpawnedEventID = 110;

    /// <summary>
    /// Keys looked up in the first combo repo row to find the cutscene asset path and its bundle.
    /// </summary>
    public string ComboCutSceneKey = "cutscenePath";
    public string ComboCutSceneBundleKey = "bundle";
    public float BotSpawnInterval = 2.0f;

    // HP
    public UISlider P1Health;
    public UISlider P2Health;

    public UISlider P1Mana;
    public UISlider P2Mana;

    public UILabel P1HealthValue;
    public UILabel P1ManaValue;
    public UILabel P2HealthValue;
    public UILabel P2ManaValue;

    public UILabel TimePassed;

    /// <summary>
    /// Fade sprites keep the previous fill level, flash white and fade to alpha 0, so a drop stays
    /// visible briefly.
    /// </summary>
    public UISprite P1HealthFade;
    public UISprite P1ManaFade;
    public UISprite P2HealthFade;
    public UISprite P1HealthSprite;
    public UISprite P2HealthSprite;

    public GameObject LaneTapFX;

    // Float Text Transforms
    public Transform P1FloatingHPMarker;
    public Transform P1ManaMarker;
    public Transform P2FloatHPMarker;

    // Float Texts
    public UIFloatingText HpUiFloatingText;
    public UIFloatingText ManaUiFloatingText;

    #endregion

    #region private members

    /// <summary>
    /// Read once in Awake when the fade tweens are built, so changing it later does not affect
    /// those tweens.
    /// </summary>
    public float HealthManaFadeDuration = 0.5f;
    public float HealthChangeColorDuration = 0.5f;

    /// <summary>
    /// Parallel arrays: thresholds are compared with the health fraction (0..1) and stepped through
    /// one at a time by ChangeColorHealthUI; HealthColorList needs an entry for every threshold
    /// that can be reached.
    /// </summary>
    public float[] HealthPercentToChangeColorList = new float[0];
    public Color[] HealthColorList = new Color[0];

    /// <summary>
    /// Rebuilt every unpaused frame after game start with the hero ids whose cooldown has ended.
    /// </summary>
    List<int> _heroNotInCooldown = new List<int>();

    /// <summary>
    /// Static, so the selection outlives scene objects; Reset sets the ids back to 0.
    /// </summary>
    private static int _selectedHeroId = 0;
    private static int _selectedComboId = 0;
    private static int _selectedLaneIndex = 0;
    /// <summary>
    /// True when the last selection was a combo; decides which id is checked and which spawn event
    /// SetSelectedLaneIndex raises.
    /// </summary>
    private static bool _selectedCombo = false;

    /// <summary>
    /// UI slots for the heroes; a slot's position here is the hero index sent to Spawn and unlocked
    /// by the spawn handlers.
    /// </summary>
    public List<UIBase> HeroItems = new List<UIBase>();
    /// <summary>
    /// Hero ids in the order they were added; position i is matched with CooldownValues[i] and with
    /// the slot index from _heroIndexById.
    /// </summary>
    private List<int> _heroIDList = new List<int>();
    /// <summary>
    /// Hero id to slot index; Dictionary.Add throws if the same id is added twice in one rebuild.
    /// </summary>
    private Dictionary<int, int> _heroIndexById = new Dictionary<int, int>();
    private Dictionary<int, int> _comboIndexById = new Dictionary<int, int>();
    private Dictionary<int, ComboInfo> _comboInfoDict = new Dictionary<int, ComboInfo>();

    private static Deck _selectedDeck = null;

    /// <summary>
    /// Moved forward by the paused duration when the game resumes.
    /// </summary>
    private float _lastBotSpawn = 0;
    private float _pauseTime = 0;
    private bool _gameStarted = false;
    /// <summary>
    /// Static gate: lane taps are ignored until LocalPlayerReady is called.
    /// </summary>
    private static bool _localPlayerReady = false;
    private bool _stopBattleUpdate = false;
    private bool _force = false;

    /// <summary>
    /// One-shot latch for the tutorial switch-side event, cleared in Init.
    /// </summary>
    private bool _satisfiedSwitchSideCondition = false;

    #endregion

    /// <summary>
    /// Builds the three fade sequences with autoKillOnComplete off so Restart can replay them after
    /// each health or mana drop; each tweens its sprite's alpha to 0.
    /// </summary>
    void Awake()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;

        // Created even when the sprite is missing, so the null checks elsewhere only need to test
        // the sprites.
        _p1HealthFadeSeq = new Sequence();
        _p1HealthFadeSeq.autoKillOnComplete = false;

        _p2HealthFadeSeq = new Sequence();
        _p2HealthFadeSeq.autoKillOnComplete = false;

        _p1ManaFadeSeq = new Sequence();
        _p1ManaFadeSeq.autoKillOnComplete = false;

        // Fade sprites start invisible until the first drop turns them white.
        if (P1HealthFade != null)
        {
            P1HealthFade.color = Color.clear;
            _p1HealthFadeSeq.Insert(0, HOTween.To(P1HealthFade, HealthManaFadeDuration, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic)));
        }
        if (P2HealthFade != null)
        {
            P2HealthFade.color = Color.clear;
            _p2HealthFadeSeq.Insert(0, HOTween.To(P2HealthFade, HealthManaFadeDuration, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic)));
        }
        if (P1ManaFade != null)
        {
            P1ManaFade.color = Color.clear;
            _p1ManaFadeSeq.Insert(0, HOTween.To(P1ManaFade, HealthManaFadeDuration, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic)));
        }

        // Remembered so Reset can undo the threshold colour tweens applied to the player health
        // bar.
        if (P1HealthSprite != null)
        {
            defaultHealthSpriteColor = P1HealthSprite.color;
        }
    }

    /// <summary>
    /// OnDisable removes exactly these handlers, so the static events do not keep calling a
    /// disabled manager.
    /// </summary>
    void OnEnable()
    {
        GameManager.GameStartEvent += _onGameStart;
        GameManager.GameEndEvent += _onGameEnd;
        GameManager.GamePauseEvent += _onGamePause;

        // The manager listens to its own static spawn events; this is how SetSelectedLaneIndex, a
        // static method, reaches the enabled instance's spawn code.
        SpawnHeroEvent += _spawnHero;
        SpawnComboEvent += _spawnCombo;

        ClientBattleManager.BattleHeroSpawnSucceed += _onHeroSpawnSucess;
        ClientBattleManager.BattleHeroSpawnFailed += _onHeroSpawnFail;
        ClientBattleManager.BattleUpdated += _onBattleUpdated;
        ClientBattleManager.BattleArtifactHit += OnBattleArtifactHit;
    }

    /// <summary>
    /// Puts the damage text at P1's marker for hits on the local player and at P2's otherwise; when
    /// sides are switched, the first check already sends hits on the other player to P2, and the
    /// second sends hits on MyIndex there too, so every hit shows at P2.
    /// </summary>
    private void OnBattleArtifactHit(object sender, BattleArtifactHitEventArgs args)
    {
        if (P1FloatingHPMarker == null || P2FloatHPMarker == null)
            return;
        
        Vector3 floatingMarkerPos = P1FloatingHPMarker.position;
        if (args.PlayerIndex != ClientBattleManager.Instance.MyIndex)
        { 
            floatingMarkerPos = P2FloatHPMarker.position;
        }
        if (SwitchedSide && args.PlayerIndex == ClientBattleManager.Instance.MyIndex)
        {
            floatingMarkerPos = P2FloatHPMarker.position;
        }
        HpUiFloatingText.SetText(args.Damage, floatingMarkerPos);
    }

    /// <summary>
    /// Mirrors OnEnable, handler for handler.
    /// </summary>
    void OnDisable()
    {
        GameManager.GameStartEvent -= _onGameStart;
        GameManager.GameEndEvent -= _onGameEnd;
        GameManager.GamePauseEvent -= _onGamePause;

        SpawnHeroEvent -= _spawnHero;
        SpawnComboEvent -= _spawnCombo;

        ClientBattleManager.BattleHeroSpawnSucceed -= _onHeroSpawnSucess;
        ClientBattleManager.BattleHeroSpawnFailed -= _onHeroSpawnFail;
        ClientBattleManager.BattleUpdated -= _onBattleUpdated;
        ClientBattleManager.BattleArtifactHit -= OnBattleArtifactHit;
    }

    /// <summary>
    /// Releases loaded bundles through ResourceManager when the app exits.
    /// </summary>
    void OnApplicationQuit()
    {
        ResourceManager.UnloadBundle();
    }

    // Update is called once per frame
    void Update()
    {
        // Checked before the pause early-return, so Escape opens the pause popup only after game
        // start, outside tutorial mode and when no other popup is visible.
        if (_gameStarted
            && Input.GetKeyUp(KeyCode.Escape)
            && !UISetFlag.CheckFlag(TutorialModeFlagID)
            && !UIPopup.PopupVisible)
        {
            UIActionManager.ShowPopup(PausePopupID, null, null);
        }

        if (GameManager.IsPaused == true)
            return;

        // Uses UIListItem_Hero's cooldown state rather than the battle update values.
        if (_gameStarted)
        {
            _heroNotInCooldown.Clear();
            for (int i = 0; i < _heroIDList.Count; i++)
            {
                if (!UIListItem_Hero.IsCoolingDown(_heroIDList[i]))
                {
                    _heroNotInCooldown.Add(_heroIDList[i]);
                }
            }
        }
    }

    /// <summary>
    /// Reset runs here because the static selection and ready fields outlive this object.
    /// </summary>
    void OnDestroy()
    {
        ResourceManager.UnloadBundle();
        Reset();
    }

    /// <summary>
    /// ClientBattleManager.Instance.Init must run before the max health and mana values are read
    /// below; the id maps are cleared first so a second Init does not hit duplicate-key errors on
    /// Add.
    /// </summary>
    public void Init()
    {
        DisableBattleUpdate(false);

        UIListItem_Hero.Init();
        _satisfiedSwitchSideCondition = false;
        _switchedSide = false;

        // The AI starts on player index 1; _playerSwitchSide moves it when sides change.
        AIManager.SetAIPlayerIndex(1);

        bool isLocalGame = GameManager.IsGameTypeLocal();
        ClientBattleManager.Instance.Init(GameManager.GetSelectedStageID(), isLocalGame);

        _heroIDList.Clear();
        _heroIndexById.Clear();
        _comboIndexById.Clear();
        _comboInfoDict.Clear();

        // Per-match counters kept on GameManager, zeroed for the new match.
        GameManager.ActiveUnits_Counter = 0;
        GameManager.ActiveUnits_Max = 0;
        GameManager.ActiveUnits_Cumulative = 0;
        GameManager.ComboSpawn_Attempt = 0;
        GameManager.ComboSpawn_Actual = 0;

        _selectedDeck = GameManager.GetSelectedDeck();
        // A combo's index is its position in the deck's SelectedCombos; a combo with no repo entry
        // still gets an index but no ComboInfo, so ComboHeroCoolingDown reports false for it.
        for (int i = 0; i < _selectedDeck.SelectedCombos.Count; i++)
        {
            _comboIndexById.Add(_selectedDeck.SelectedCombos[i], i);
            if (GameDataRepo.Repo_ComboInfo.ContainsKey(_selectedDeck.SelectedCombos[i]))
            {
                _comboInfoDict.Add(_selectedDeck.SelectedCombos[i], GameDataRepo.Repo_ComboInfo[_selectedDeck.SelectedCombos[i]]);
            }
        }

        DATASET itemData = null;
        // Items without a DATASET parameter are skipped, but i still counts them, so
        // _heroIndexById keeps the HeroItems position while _heroIDList only grows for items with
        // data.
        for (int i = 0; i < HeroItems.Count; i++)
        {
            itemData = null;
            if (HeroItems[i].InputParameter != null && HeroItems[i].InputParameter is DATASET)
                itemData = (DATASET)HeroItems[i].InputParameter;
            if (itemData != null)
            {
                _heroIDList.Add(itemData.Key);
                _heroIndexById.Add(itemData.Key, i);
            }
        }

        // Bars start full with the max value as text; the P2 health bar is not initialised in BOSS
        // games.
        if (P1Health != null)
        {
            P1HealthValue.text = ClientBattleManager.Instance.PlayerMaxHealth.ToString();
            P1Health.value = 1;
        }

        if (P1Mana != null)
        {
            P1ManaValue.text = ClientBattleManager.Instance.PlayerMaxMana.ToString();
            P1Mana.value = 1;
        }

        if (P2Health != null && GameManager.GameType != GAMETYPE.BOSS)
        {
            P2HealthValue.text = ClientBattleManager.Instance.OpponentMaxHealth.ToString();
            P2Health.value = 1;
        }

        if (P2Mana != null)
        {
            P2Mana.value = 1;
            if (P2ManaValue != null)
            {
                P2ManaValue.text = ClientBattleManager.Instance.OpponentMaxMana.ToString();
            }
        }
    }

    public static int SelectedHeroId
    {
        get
        {
            return _selectedHeroId;
        }
    }

    public static int SelectedComboId
    {
        get
        {
            return _selectedComboId;
        }
    }

    public static int SelectedLaneIndex
    {
        get
        {
            return _selectedLaneIndex;
        }
    }

    /// <summary>
    /// Returns true as soon as any hero in the combo is cooling down; unknown combo ids return
    /// false.
    /// </summary>
    public bool ComboHeroCoolingDown(int comboID)
    {
        if (_comboInfoDict.ContainsKey(comboID))
        {
            for (int i = 0; i < _comboInfoDict[comboID].HeroIds.Count; i++)
            {
                if (UIListItem_Hero.IsCoolingDown(_comboInfoDict[comboID].HeroIds[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void SwitchSide()
    {
        _playerSwitchSide(true);
    }

    public void RestoreSide()
    {
        _playerSwitchSide(false);
    }

    /// <summary>
    /// While true, _onBattleUpdated ignores every update, including the timer; Init turns it back
    /// off.
    /// </summary>
    public void DisableBattleUpdate(bool value)
    {
        _stopBattleUpdate = value;
    }

    private Sequence _p1HealthFadeSeq;
    private Sequence _p1ManaFadeSeq;
    private Sequence _p2HealthFadeSeq;
    private Sequence _changeColorHealthUISeq;

    private int _p1HealthColorUIIndex = 0;
    private int _p2HealthColorUIIndex = 0;

    private Color defaultHealthSpriteColor;


    /// <summary>
    /// Value is the slider's old fraction: the fade sprite is set to that fill, made opaque and
    /// restarted, so it fades away above the new, lower bar. Indices other than 0 and 1 are
    /// ignored.
    /// </summary>
    private void _fadePlayerHealth(int playerIndex, float Value)
    {
        switch (playerIndex)
        {
            case 0:
                if (P1HealthFade != null)
                {
                    P1HealthFade.fillAmount = Value;
                    P1HealthFade.color = Color.white;
                    _p1HealthFadeSeq.Restart();
                }
                break;
            case 1:
                if (P2HealthFade != null)
                {
                    P2HealthFade.fillAmount = Value;
                    P2HealthFade.color = Color.white;
                    _p2HealthFadeSeq.Restart();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same fade as health, for the local player's mana bar only.
    /// </summary>
    private void _fadePlayerMana(float Value)
    {
        if (P1ManaFade != null)
        {
            P1ManaFade.fillAmount = Value;
            P1ManaFade.color = Color.white;
            _p1ManaFadeSeq.Restart();
        }
    }

    /// <summary>
    /// Local games only. The max health and mana values are swapped on every call, whatever
    /// doSwitch is, and the id maps are rebuilt from the chosen deck.
    /// </summary>
    private void _playerSwitchSide(bool doSwitch)
    {
        if (GameManager.IsGameTypeLocal())
        {
            _heroIDList.Clear();
            _heroIndexById.Clear();
            _comboIndexById.Clear();
            _comboInfoDict.Clear();

            int p1MaxHealth = ClientBattleManager.Instance.PlayerMaxHealth;
            int p1MaxMana = ClientBattleManager.Instance.PlayerMaxMana;
            ClientBattleManager.Instance.PlayerMaxHealth = ClientBattleManager.Instance.OpponentMaxHealth;
            ClientBattleManager.Instance.PlayerMaxMana = ClientBattleManager.Instance.OpponentMaxMana;
            ClientBattleManager.Instance.OpponentMaxHealth = p1MaxHealth;
            ClientBattleManager.Instance.OpponentMaxMana = p1MaxMana;

            // All slots are unlocked so a pending spawn from the previous side cannot leave a slot
            // stuck.
            for (int i = 0; i < HeroItems.Count; i++)
            {
                HeroItems[i].UnLock();
            }

            // need to switch
            Deck switchDeck = doSwitch ? GameManager.GetOpponentDeck() : GameManager.SelectedDeck;
            // Here a hero's slot index is its position in the deck's SelectedHeroes, not a
            // HeroItems position as in Init.
            for (int i = 0; i < switchDeck.SelectedHeroes.Count; i++)
            {
                _heroIDList.Add(switchDeck.SelectedHeroes[i]);
                _heroIndexById.Add(switchDeck.SelectedHeroes[i], i);
            }
            for (int i = 0; i < switchDeck.SelectedCombos.Count; i++)
            {
                _comboIndexById.Add(switchDeck.SelectedCombos[i], i);
                if (GameDataRepo.Repo_ComboInfo.ContainsKey(switchDeck.SelectedCombos[i]))
                {
                    _comboInfoDict.Add(switchDeck.SelectedCombos[i], GameDataRepo.Repo_ComboInfo[switchDeck.SelectedCombos[i]]);
                }
            }

            // Example with MyIndex 0: switching sets the AI to 0 while the local controls drive 1;
            // restoring puts the AI back on 1.
            int aiPlayerIndex = doSwitch ? ClientBattleManager.Instance.MyIndex : 1 - ClientBattleManager.Instance.MyIndex;
            AIManager.SetAIPlayerIndex(aiPlayerIndex);

            // Hero list items are re-initialised and their timers refreshed for the new hero set.
            UIListItem_Hero.Init();
            UIListItem_Hero.RefreshTimer();

            _switchedSide = doSwitch;
        }
    }

    /// <summary>
    /// Wraps the throne transform for the given player under the "marker" key.
    /// </summary>
    public static DATASET GetPlayerThrone(int playerIndex)
    {
        DATASET dataset = new DATASET();
        dataset.Add("marker", ThroneMarker.GetTransform(playerIndex));
        return dataset;
    }

    public static void LocalPlayerReady()
    {
        _localPlayerReady = true;
    }

    public static void LocalPlayerNotReady()
    {
        _localPlayerReady = false;
    }

    /// <summary>
    /// Choosing a hero clears the combo flag, so the next lane tap spawns a hero.
    /// </summary>
    public static void SetSelectedHeroId(int id)
    {
        _selectedHeroId = id;
        _selectedCombo = false;
    }

    /// <summary>
    /// Choosing a combo sets the flag and counts one combo spawn attempt on GameManager.
    /// </summary>
    public static void SetSelectedComboId(int id)
    {
        _selectedComboId = id;
        _selectedCombo = true;

        GameManager.ComboSpawn_Attempt++;
    }

    /// <summary>
    /// Returns without storing the lane when the player is not ready or the active selection id is
    /// 0. Otherwise it raises the lane-selected UI event and then the matching spawn event. It
    /// reads Instance, so a manager must exist.
    /// </summary>
    public static void SetSelectedLaneIndex(int index, Vector3 pos, bool autoUnpause = false)
    {
        if (!_localPlayerReady)
            return;

        if (!_selectedCombo && _selectedHeroId == 0)
            return;
        if (_selectedCombo && _selectedComboId == 0)
            return;

        _selectedLaneIndex = index;

        UIRaiseEvent.RaiseEventByID(Instance.LaneSelectedEventID, null);

        if (_selectedCombo)
        {
            if (SpawnComboEvent != null)
            {
                SpawnComboEvent(pos, autoUnpause);
            }
        }
        else
        {
            if (SpawnHeroEvent != null)
            {
                SpawnHeroEvent(pos, autoUnpause);
            }
        }
    }

    public static int GetSelectedLaneIndex()
    {
        return _selectedLaneIndex;
    }

    /// <summary>
    /// The return value tells the caller whether the hero belongs to the current maps; the success
    /// handler uses it to decide on the lane tap effect.
    /// </summary>
    private bool _onSpawnedHero(int heroId, bool success, bool spawnedByPlayer)
    {
        if (_heroIndexById.ContainsKey(heroId))
        {
            _onSpawnedHeroIndex(_heroIndexById[heroId], success, spawnedByPlayer);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The slot is unlocked on success and on failure alike, ending the lock set in _spawnHero; the
    /// UI events and HeroSpawnedEvent fire only on success.
    /// </summary>
    private void _onSpawnedHeroIndex(int heroIndex, bool success, bool spawnedByPlayer)
    {
        if (heroIndex >= 0 && heroIndex < HeroItems.Count)
        {
            HeroItems[heroIndex].UnLock();

            if (success)
            {
                if (heroIndex >= 0 && heroIndex < _heroIDList.Count)
                {
                    UIRaiseEvent.RaiseEventByID(HeroSpawnEventID, null);
                    UIRaiseEventByUID.RaiseEventByUID(HeroSpawnEventID, _heroIDList[heroIndex], null);
                }

                if (HeroSpawnedEvent != null)
                {
                    HeroSpawnedEvent(_heroIDList[heroIndex], spawnedByPlayer);
                }
            }
        }
    }

    /// <summary>
    /// On success it starts an asynchronous cutscene load; missing repo keys leave empty path and
    /// bundle strings. With playCutsceneOnly it stops there. Otherwise comboId must be in
    /// _comboInfoDict, because the indexer throws; HeroSpawnedEvent fires for each combo hero, then
    /// ComboSpawnedEvent fires.
    /// </summary>
    private bool _onSpawnedCombo(int comboId, bool success, bool playCutsceneOnly, bool spawnedByPlayer)
    {
        if (success)
        {
            List<DATASET> dataset = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, comboId);
            if (dataset != null && dataset.Count > 0)
            {
                string cutScenePath = string.Empty;
                string bundle = string.Empty;
                if (dataset[0].ContainsKey(ComboCutSceneKey))
                {
                    cutScenePath = (string)dataset[0][ComboCutSceneKey];
                }
                if (dataset[0].ContainsKey(ComboCutSceneBundleKey))
                {
                    bundle = (string)dataset[0][ComboCutSceneBundleKey];
                }
                ResourceManager.Load(cutScenePath, bundle, false, new Action<List<AssetBundleItemInfo>, object>(_postComboCutsceneLoad), null, false);
            }

            if (playCutsceneOnly)
                return true;

            for (int i = 0; i < _comboInfoDict[comboId].HeroIds.Count; i++)
            {
                if (HeroSpawnedEvent != null)
                {
                    HeroSpawnedEvent(_comboInfoDict[comboId].HeroIds[i], spawnedByPlayer);
                }
            }

            if (ComboSpawnedEvent != null)
            {
                ComboSpawnedEvent(comboId, spawnedByPlayer);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Load callback: only the first loaded object is instantiated, and only when it is non-null.
    /// </summary>
    private void _postComboCutsceneLoad(List<AssetBundleItemInfo> loadedItems, object state)
    {
        if (loadedItems != null && loadedItems.Count > 0)
        {
            if (loadedItems[0].Obj != null)
            {
                Instantiate(loadedItems[0].Obj);
            }
        }
    }

    /// <summary>
    /// Clears the static selections and ready flag, kills the fade sequences, restores the health
    /// sprite colour and restarts the colour thresholds from the first entry.
    /// </summary>
    public void Reset()
    {
        SetSelectedHeroId(0);
        SetSelectedComboId(0);
        SetSelectedLaneIndex(0, Vector3.zero);
        _localPlayerReady = false;
        if (_p1HealthFadeSeq != null)
        {
            _p1HealthFadeSeq.Kill();
        }

        if (_p2HealthFadeSeq != null)
        {
            _p2HealthFadeSeq.Kill();
        }

        if (_p1ManaFadeSeq != null)
        {
            _p1ManaFadeSeq.Kill();
        }
        if (P1HealthSprite != null)
        {
            P1HealthSprite.color = defaultHealthSpriteColor;
        }
        _p1HealthColorUIIndex = 0;
        _p2HealthColorUIIndex = 0;
    }

    /// <summary>
    /// Enables Escape handling and the per-frame cooldown scan, then notifies the UI.
    /// </summary>
    void _onGameStart(object parm)
    {
        _gameStarted = true;

        UIRaiseEvent.RaiseEventByID(GameStartEventID, null);
    }

    /// <summary>
    /// Stops input before Reset so no lane tap is accepted during the end sequence.
    /// </summary>
    void _onGameEnd(object parm)
    {
        _gameStarted = false;
        _localPlayerReady = false;
        Reset();

        UIRaiseEvent.RaiseEventByID(GamePreEndEventID, null);
    }

    /// <summary>
    /// parm is converted with Convert.ToBoolean. Example: paused at 10 s and resumed at 13 s moves
    /// _lastBotSpawn forward by 3.
    /// </summary>
    void _onGamePause(object parm)
    {
        bool paused = Convert.ToBoolean(parm);
        if (paused)
        {
            _pauseTime = Time.time;

            if (GameManager.GameType == GAMETYPE.BOSS)
            {
                // Just have to do this, since P1 will refresh through the regular update
                _updateHealthUI(P1Health, P1HealthValue, ClientBattleManager.Instance.CurrentPlayerHealth, ClientBattleManager.Instance.PlayerMaxHealth, 0, PlayerHealthChangeEventID);
                _updateHealthUI(P2Health, P2HealthValue, ClientBattleManager.Instance.CurrentOpponentHealth, ClientBattleManager.Instance.OpponentMaxHealth, 1, OpponentHealthChangeEventID);
            }
        }
        else
        {
            // Shifts the bot timer by the paused time so the pause does not count toward the spawn
            // interval.
            _lastBotSpawn += Time.time - _pauseTime;
        }
    }

    /// <summary>
    /// Acts only for a positive, known hero id whose slot is unlocked. The slot stays locked until
    /// a success or failure handler unlocks it, so repeated taps cannot send a second request for
    /// that slot.
    /// </summary>
    void _spawnHero(Vector3 worldPos, bool autoUnpause)
    {
        if (SelectedHeroId > 0 && _heroIndexById.ContainsKey(SelectedHeroId))
        {
            int heroIndex = _heroIndexById[SelectedHeroId];
            if (heroIndex >= 0 && heroIndex < HeroItems.Count)
            {
                if (!HeroItems[heroIndex].Locked)
                {
                    HeroItems[heroIndex].Lock();

                    // When sides are switched, requests are sent for the other player.
                    int playerIndex = _switchedSide ? (1 - ClientBattleManager.Instance.MyIndex) : ClientBattleManager.Instance.MyIndex;
                    // Unpausing happens before Spawn so the request is not issued while paused.
                    if (autoUnpause)
                        GameManager.Pause(false);

                    ClientBattleManager.Instance.Spawn(playerIndex, heroIndex, SelectedLaneIndex, false, _force, worldPos);

                }
            }
        }
    }

    /// <summary>
    /// Unlike heroes, combos use no slot lock; comboIndex is the combo's position in the active
    /// deck.
    /// </summary>
    void _spawnCombo(Vector3 worldPos, bool autoUnpause)
    {
        if (SelectedComboId > 0 && _comboIndexById.ContainsKey(SelectedComboId))
        {
            int comboIndex = _comboIndexById[SelectedComboId];
            int playerIndex = _switchedSide ? (1 - ClientBattleManager.Instance.MyIndex) : ClientBattleManager.Instance.MyIndex;
            if (autoUnpause)
                GameManager.Pause(false);
            ClientBattleManager.Instance.Spawn(playerIndex, comboIndex, SelectedLaneIndex, true, _force, worldPos);
        }
    }

    /// <summary>
    /// Events from the side the local controls do not drive only play the combo cutscene, and they
    /// pass args.ComboId even for plain hero spawns. For the controlled side, a combo counts an
    /// actual combo spawn, and a hero unlocks its slot and shows its mana cost as negative floating
    /// text.
    /// </summary>
    private void _onHeroSpawnSucess(object sender, BattleHeroSpawnSucceedEventArgs args)
    {
        int playerIndex = ClientBattleManager.Instance.MyIndex;
        if (GameManager.IsGameTypeLocal() && _switchedSide)
        {
            playerIndex = 1 - ClientBattleManager.Instance.MyIndex;
        }
        if (args.PlayerIndex != playerIndex)
        {
            _onSpawnedCombo(args.ComboId, true, true, args.SpawnedByPlayer);
        }
        else
        {
            bool audioCheck = false;
            if (args.IsCombo)
            {
                audioCheck = _onSpawnedCombo(args.ComboId, true, false, args.SpawnedByPlayer);
                GameManager.ComboSpawn_Actual++;
            }
            else
            {
                audioCheck = _onSpawnedHero(args.HeroId, true, args.SpawnedByPlayer);

                if (args.SpawnedByPlayer && P1ManaMarker != null)
                {
                    Vector3 floatingMarkerPos = P1ManaMarker.position;
                    
                    // The HeroesDict indexer throws if args.HeroId is not a key.
                    HeroStats heroStats = ClientBattleManager.HeroesDict[args.HeroId];
                    ManaUiFloatingText.SetText(-heroStats.Mana, floatingMarkerPos);
                }
            }

            // The tap effect appears only for player spawns that the local maps recognised, placed
            // at the spawn position converted to a Unity vector.
            if (audioCheck && Instance.LaneTapFX != null && args.SpawnedByPlayer)
            {
                GameObject LaneTapFXInstance = Instantiate(Instance.LaneTapFX) as GameObject;
                if (LaneTapFXInstance != null)
                    LaneTapFXInstance.transform.position = VectorUtil.FromVector3D(args.Position);
            }
        }
    }

    /// <summary>
    /// Only the controlled side's failed hero spawns matter: args.SlotIndex is used directly as the
    /// HeroItems slot to unlock; failed combos change nothing here.
    /// </summary>
    private void _onHeroSpawnFail(object sender, BattleHeroSpawnFailedEventArgs args)
    {
        int playerIndex = ClientBattleManager.Instance.MyIndex;
        if (GameManager.IsGameTypeLocal() && _switchedSide)
        {
            playerIndex = 1 - ClientBattleManager.Instance.MyIndex;
        }
        if (args.PlayerIndex != playerIndex)
        {
            return;
        }
        if (!args.IsCombo)
        {
            _onSpawnedHeroIndex(args.SlotIndex, false, true);
        }
    }

    /// <summary>
    /// Each update carries one player's state; the one matching the controlled index drives the P1
    /// bars and cooldowns, any other drives the P2 bars.
    /// </summary>
    private void _onBattleUpdated(object sender, BattleMatchUpdateEventArgs args)
    {
        if (_stopBattleUpdate)
            return;

        int playerIndex = ClientBattleManager.Instance.MyIndex;
        if (GameManager.IsGameTypeLocal() && _switchedSide)
        {
            playerIndex = 1 - ClientBattleManager.Instance.MyIndex;
        }
        if (TimePassed != null)
        {
            // Example: 125 seconds gives min 2 and sec 5, shown as "02:05"; minutes above 99
            // simply print in full.
            int allSeconds = (int)ClientBattleManager.Instance.CurMatch.GetTimeSinceBattleStart();
            int min = allSeconds / 60;
            int sec = allSeconds - (min * 60);
            TimePassed.text = (min < 10 ? "0" : string.Empty) + min + ":" + (sec < 10 ? "0" : string.Empty) + sec;
        }
        if (args.PlayerIndex == playerIndex)
        {
            _updateHealthUI(P1Health, P1HealthValue, args.Health, ClientBattleManager.Instance.PlayerMaxHealth, 0, PlayerHealthChangeEventID);
            if (P1Mana != null)
            {
                // Work happens only when the mana fraction changed; the fade starts from the old
                // value before the slider moves, and the label shows negative mana as 0.
                bool _debugManaCheck = P1Mana.value != (float)args.Mana / ClientBattleManager.Instance.PlayerMaxMana;
                if (_debugManaCheck)
                {
                    _fadePlayerMana(P1Mana.value);
                    P1ManaValue.text = Mathf.Max(0, args.Mana).ToString();
                    P1Mana.value = (float)args.Mana / ClientBattleManager.Instance.PlayerMaxMana;
                    if (PlayerManaChangeEvent != null)
                    {
                        PlayerManaChangeEvent(args.Mana);
                    }
                }
            }

            // Assumes CooldownValues has no more entries than _heroIDList, since each index reads
            // a hero id from there.
            for (int i = 0; i < args.CooldownValues.Count; i++)
            {
                if (HeroCooldownEvent != null)
                {
                    HeroCooldownEvent(_heroIDList[i], args.CooldownValues[i]);
                }
            }
        }
        else
        {
            // The opponent's health and mana go to the P2 widgets.
            _updateHealthUI(P2Health, P2HealthValue, args.Health, ClientBattleManager.Instance.OpponentMaxHealth, 1, OpponentHealthChangeEventID);
            if (P2Mana != null)
            {
                P2Mana.value = (float)args.Mana / ClientBattleManager.Instance.OpponentMaxMana;
                bool _debugManaCheck = P2Mana.value != (float)args.Mana / ClientBattleManager.Instance.PlayerMaxMana;
                if (_debugManaCheck)
                {
                    if (P2ManaValue != null)
                    {
                        P2ManaValue.text = args.Mana.ToString();
                    }
                    P2Mana.value = (float)args.Mana / ClientBattleManager.Instance.OpponentMaxMana;
                }
            }
        }
    }

    /// <summary>
    /// Applies at most one colour step per call, and only for the threshold at the player's current
    /// step. Example with thresholds {0.5, 0.2}: a fraction of 0.4 applies colour 0 and moves to
    /// step 1; a later 0.1 applies colour 1. A jump from 1.0 straight to 0.1 applies only colour 0,
    /// and colour 1 waits for the next change.
    /// </summary>
    private void ChangeColorHealthUI(int PlayerIndex, float newHealth)
    {
        if (HealthPercentToChangeColorList == null || HealthPercentToChangeColorList.Length <= 0)
            return;
        UISprite healthSprite = PlayerIndex == 0 ? P1HealthSprite : P2HealthSprite;
        int playerHealthColorUIIndex = PlayerIndex == 0 ? _p1HealthColorUIIndex : _p2HealthColorUIIndex;
        for (int i = 0; i < HealthPercentToChangeColorList.Length; i++)
        {
            if (newHealth < HealthPercentToChangeColorList[i] && playerHealthColorUIIndex == (i))
            {
                TweenHealtUIColor(healthSprite, HealthColorList[playerHealthColorUIIndex]);
                if (PlayerIndex == 0)
                {
                    _p1HealthColorUIIndex++;
                }
                else
                {
                    _p2HealthColorUIIndex++;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Each call builds a new auto-killed sequence and replaces the stored reference; the colour
    /// tween runs over HealthChangeColorDuration.
    /// </summary>
    public void TweenHealtUIColor(UISprite healtSprite, Color color)
    {
        _changeColorHealthUISeq = new Sequence();
        _changeColorHealthUISeq.autoKillOnComplete = true;
        _changeColorHealthUISeq.Insert(0, HOTween.To(healtSprite, HealthChangeColorDuration, new TweenParms().Prop("color", color).Ease(EaseType.Linear)));
        _changeColorHealthUISeq.Play();
    }
    /// <summary>
    /// Example: 300 of 1000 gives 0.3. The colour step and the fade from the old slider value run
    /// before the slider is set; the label shows negative health as 0.
    /// </summary>
    private void _updateHealthUI(UISlider healthSlider, UILabel healthLabel, int currentHealth, int maxHealth, int playerIndex, int healthChangeEventId)
    {
        if (healthSlider != null)
        {
            float newHealth = (float)currentHealth / maxHealth;
            bool _debugHealthCheck = healthSlider.value != newHealth;
            if (_debugHealthCheck)
            {
                ChangeColorHealthUI(playerIndex, newHealth);

                _fadePlayerHealth(playerIndex, healthSlider.value);
                healthLabel.text = Mathf.Max(0, currentHealth).ToString();
                healthSlider.value = newHealth;
                UIRaiseEvent.RaiseEventByID(healthChangeEventId, null);
            }

            // Checked on every update, even when health did not change, but the latch lets the
            // tutorial event fire once.
            if (UISetFlag.CheckFlag(TutorialModeFlagID))
            {
                if (!_satisfiedSwitchSideCondition)
                {
                    if (healthSlider.value <= TutorialHealthThreshold)
                    {
                        _satisfiedSwitchSideCondition = true;
                        UIRaiseEvent.RaiseEventByID(TutorialSwitchSideConditionEventID, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Needs an Instance with a mana marker and floating text, and a DATASET parm. Its "teamindex"
    /// key defaults to 0. The text shows when showFloatingTextFromOwnerPos is true and that team is
    /// mine, or false and it is not. Either way it appears at P1's mana marker.
    /// </summary>
    public static void ShowManaUIFloatingText(string value, bool showFloatingTextFromOwnerPos, object parm)
    {
        if (Instance == null || Instance.P1ManaMarker == null || Instance.ManaUiFloatingText == null)
        {
            return;
        }

        if (parm != null && parm is DATASET)
        {
            DATASET dataset = (DATASET)parm;
            int playerIndex = dataset.ContainsKey("teamindex") ? (int)dataset["teamindex"] : 0;
            Vector3 floatingMarkerPos = Instance.P1ManaMarker.position;
            if ((showFloatingTextFromOwnerPos && ClientBattleManager.Instance.MyIndex == playerIndex) ||
                (!showFloatingTextFromOwnerPos && ClientBattleManager.Instance.MyIndex != playerIndex))
            {

                Instance.ManaUiFloatingText.SetText(value, floatingMarkerPos);
            }
        }
    }
}
