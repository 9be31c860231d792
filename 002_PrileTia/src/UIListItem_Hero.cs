/*
 * Drives a hero entry in a list, locking and greying it while the hero is on cooldown or the
 * player lacks mana. _doInit reads the cooldown and mana cost from the hero stats and builds a
 * Timer. In-game cooldown, mana and spawn events update the flags and start that timer, and
 * _onUpdate draws its progress into sprites and labels until _timerDone resets everything. The
 * static _heroCoolingDown list is shared by all items. The static Init and RefreshTimer calls
 * reach every enabled item through static events that each item joins in _onEnable and leaves in
 * _onDisable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class UIListItem_Hero : UIListItem
{
	public delegate void ItemHeroEventHandler();
	public delegate void ValueChangeEventHandler(int id, bool val);
	/// <summary>
	/// Static, so one Init or RefreshTimer call reaches every hero item currently enabled.
	/// </summary>
	public static event ItemHeroEventHandler InitEvent;
	public static event ItemHeroEventHandler RefreshTimerEvent;
	/// <summary>
	/// Raised with true when a cooldown starts in _startCoolDown and with false when it ends in
	/// _timerDone.
	/// </summary>
	public static event ValueChangeEventHandler HeroCoolDownStateChange;
	
	/// <summary>
	/// Read only in _onEnable, so a change made while the item is enabled takes effect on the next
	/// enable.
	/// </summary>
	public bool ListenToCooldown = false;
	public bool ListenToMana = false;
	public bool ListenToSpawn = false;
	public bool CheckForceBuy = false;

	/// <summary>
	/// CollectedKey and UnlockKey name the fields written into data on a failed click; CooldownKey
	/// and ManaCostKey are read from the hero stats in _doInit.
	/// </summary>
	public string CollectedKey = "collected"; // bool
	public string UnlockKey = "unlocked"; // bool
	public string CooldownKey = "cooldown"; // float
	public string ManaCostKey = "manacost"; // int

	public Color CanSelectColor = Color.white;
	public Color CannotSelectColor = Color.gray;
	public List<UISprite> Sprites = new List<UISprite>();
	public List<UISprite> CooldownSprite = new List<UISprite>();
	public List<UILabel> CooldownLabel = new List<UILabel>();
	public List<GameObject> LockIcons = new List<GameObject>();

	/// <summary>
	/// While the tutorial flag at ForceBugTutorialIndex is unset and CheckForceBuy is on, heroes
	/// listed here count as neither unlocked nor collected.
	/// </summary>
	public List<int> TutorilForceBuyHeroId = new List<int>();
	public int ForceBugTutorialIndex = 4;

	/// <summary>
	/// Shared by every item: IDs whose cooldown is running, filled in _startCoolDown, removed in
	/// _timerDone and emptied by Init.
	/// </summary>
	static List<int> _heroCoolingDown = new List<int>();
	
	float _coolDown = 0;
	int _manacost = 0;

	float _curCooldown = 0;
	int _curPlayerMana = 0;
	
	bool _isCoolingDown = false;
	bool _enoughMana = false;
	/// <summary>
	/// Record which subscriptions _onEnable made, so _onDisable removes exactly those even if the
	/// Listen flags change in between.
	/// </summary>
	bool _listeningToCooldown = false;
	bool _listeningToManaChange = false;
	bool _listeningToHeroSpawn = false;

	Timer cooldownTimer;
	/// <summary>
	/// The longer of the sprite and label lists, so one loop serves both; the index checks inside
	/// skip the shorter list.
	/// </summary>
	int _numCoolDownItem = 0;

	public static void Init()
	{
		_heroCoolingDown.Clear();
		if (InitEvent != null) InitEvent();
	}

	public static void RefreshTimer()
	{
		if (RefreshTimerEvent != null) RefreshTimerEvent();
	}

	public static bool IsCoolingDown(int id)
	{
		return _heroCoolingDown.Contains(id);
	}
	
	protected override void _onAwake ()
	{
		base._onAwake ();
		_numCoolDownItem = Mathf.Max(CooldownSprite.Count,CooldownLabel.Count);
	}

	protected override void _onUpdate ()
	{
		base._onUpdate ();

		if(cooldownTimer != null && cooldownTimer.IsActive)
		{
			for(int i=0; i<_numCoolDownItem; ++i)
			{
				// Fill is TimerVal over Length: with Length 10 and TimerVal 4.7, sprites fill to
				// 0.47 and labels show 4.
				if(i<CooldownSprite.Count) CooldownSprite[i].fillAmount = cooldownTimer.TimerVal/cooldownTimer.Length;
				if(i<CooldownLabel.Count) CooldownLabel[i].text = Mathf.FloorToInt(cooldownTimer.TimerVal).ToString();
			}
		}
	}

	protected override void _onDestroy ()
	{
		if(cooldownTimer != null) cooldownTimer.Destroy();
	}

	protected void _onTimerDone(Timer timer)
	{
		// Callbacks from a timer this item has since replaced are ignored.
		if(timer == cooldownTimer) _timerDone ();
	}
	
	protected void _onTimerUpdate(float val)
	{
		_curCooldown = Mathf.FloorToInt(val);
	}

	void _timerDone ()
	{
		_isCoolingDown = false;
		_curCooldown = 0;
		
		// Always unlocks, whatever the mana state; the next mana change applies the mana check
		// again.
		if(IsCoolingDown(id)) _heroCoolingDown.Remove(id);
		_handleSelectable(true);

		for(int i=0; i<_numCoolDownItem; ++i)
		{
			if(i<CooldownSprite.Count) CooldownSprite[i].fillAmount = 0;
			if(i<CooldownLabel.Count) CooldownLabel[i].text = String.Empty;
		}
		
		if(HeroCoolDownStateChange != null) HeroCoolDownStateChange (id, false);
	}

	protected override void _handleInit (DATASET data)
	{
		//using local event
		_doInit ();
	}

	void _doInit()
	{
		// The timer is rebuilt only when the stats carry a cooldown; the old one is destroyed
		// first so one timer per item exists. Without ManaCostKey, _manacost stays at its last
		// value, 0 at first.
		DATASET heroData = UIActionShopCommands.GetHeroStatsByID(id);

		if(heroData.ContainsKey(CooldownKey))
		{
			if(cooldownTimer != null) cooldownTimer.Destroy();
			
			_coolDown = Convert.ToSingle(heroData[CooldownKey]);
			
			cooldownTimer = new Timer(_coolDown,false,0,false,_onTimerDone,_onTimerUpdate);
		}
		
		if(heroData.ContainsKey(ManaCostKey))
		{
			_manacost = Convert.ToInt32(heroData[ManaCostKey]);
		}
	}
	
	protected override bool _checkUnlock (int id)
	{
		// The tutorial rule from TutorilForceBuyHeroId applies before the player's real unlock
		// state.
		if(!UIActionTutorialCommands.GetTutorialFlag(ForceBugTutorialIndex) && CheckForceBuy && TutorilForceBuyHeroId.Contains(id)) return false;

		return PlayerManager.HeroUnlocked(id);
	}
	
	protected override bool _checkCollected(int id)
	{
		if(!UIActionTutorialCommands.GetTutorialFlag(ForceBugTutorialIndex) && CheckForceBuy && TutorilForceBuyHeroId.Contains(id)) return false;

		return PlayerManager.HeroInCollection(id);
	}

	protected override void _handleCollectedUnlockStatus ()
	{
		_handleSelectable(_canSelect);
		_changeColor(_canSelect);
		// Lock icons follow only the unlock state, not cooldown or mana.
		for(int i=0; i<LockIcons.Count; ++i) LockIcons[i].SetActive(!_unlocked);
	}
	
	protected override void _onClickFail ()
	{
		if(data != null)
		{
			// Passes the collected and unlocked state out through the item's own data, so a
			// listener can tell why the click was refused.
			data[CollectedKey] = _collected;
			data[UnlockKey] = _unlocked;
			OutputParameter = data;
		}
	}

	protected override void _onEnable ()
	{
		if(ListenToCooldown)
		{
			_listeningToCooldown = true;
			InGameManager.HeroCooldownEvent += _onHeroCooldownChange;
		}
		
		if(ListenToMana)
		{
			_listeningToManaChange = true;
			InGameManager.PlayerManaChangeEvent += _onPlayerManaChange;
		}
		
		if(ListenToSpawn)
		{
			_listeningToHeroSpawn = true;
			InGameManager.HeroSpawnedEvent += _onHeroSpawned;
			GameManager.GameEndEvent += _onGameEnd;
		}
		
		InitEvent += _onInitTimer;
		RefreshTimerEvent += _onRefreshTimer;
	}
	
	protected override void _onDisable ()
	{
		if(_listeningToCooldown)
		{
			InGameManager.HeroCooldownEvent -= _onHeroCooldownChange;
			_listeningToCooldown = false;
		}
		
		if(_listeningToManaChange)
		{
			InGameManager.PlayerManaChangeEvent -= _onPlayerManaChange;

			_listeningToManaChange = false;
		}

		if(_listeningToHeroSpawn)
		{
			GameManager.GameEndEvent -= _onGameEnd;
			InGameManager.HeroSpawnedEvent -= _onHeroSpawned;
			_listeningToHeroSpawn = false;
		}
		
		InitEvent -= _onInitTimer;
		RefreshTimerEvent -= _onRefreshTimer;
	}

	void _onInitTimer()
	{
		// Only local games react to these broadcasts.
		if(!GameManager.IsGameTypeLocal()) return;
		
		if(cooldownTimer != null) cooldownTimer.Stop();
		_timerDone ();
	}
	
	void _onRefreshTimer()
	{
		if(!GameManager.IsGameTypeLocal()) return;
		
		_doInit();
		
		if(cooldownTimer != null)
		{
			// Looks up the cooldown of the player opposite the AI, so with AI index 1 this is
			// player 0. A cooldown of zero or less ends the timer now; otherwise the timer resumes
			// from the remaining value.
			float curCD = AIManager.GetPlayerHeroCooldown(1-AIManager.GetAIPlayerIndex(),id);
			if(curCD <= 0) 
			{
				cooldownTimer.Stop ();
				_timerDone ();
			}
			else _startCoolDown (curCD);
		}
	}

	void _onGameEnd (object parm)
	{
		if(cooldownTimer != null) cooldownTimer.Destroy ();
	}

	protected void _onHeroCooldownChange(int heroId, float val)
	{
		if(!GameManager.IsStarted) return;

		if(id == heroId)
		{
			// Compares whole seconds, so 3.8 followed by 3.2 changes nothing; a timer already
			// running is not restarted.
			if( Mathf.FloorToInt(_curCooldown) != Mathf.FloorToInt(val))
			{
				_isCoolingDown = val > 0;
				_curCooldown = val;
				
				if(cooldownTimer != null)
				{
					if(_curCooldown > 0 && !cooldownTimer.IsActive) _startCoolDown (_curCooldown);
					// Selectable only when not cooling down and mana is enough.
					_handleSelectable(!_isCoolingDown && _enoughMana);
				}
			}
		}
	}
	
	protected void _onPlayerManaChange(int val)
	{
		if(!GameManager.IsStarted) return;

		if(_curPlayerMana != val)
		{
			_enoughMana = val>=_manacost;
			_curPlayerMana = val;
			// Colour follows mana alone, while selectability also needs the cooldown to be over.
			_handleSelectable(!_isCoolingDown && _enoughMana);
			_changeColor (_enoughMana);
		}
	}

	protected void _onHeroSpawned(int heroID, bool spawnedByPlayer)
	{
		if(!GameManager.IsStarted) return;

		// Only spawns by the player for this hero, outside a pause, start the cooldown.
		if(spawnedByPlayer && heroID == id && !ClientBattleManager.Instance.IsPaused)
		{
			_startCoolDown ();
		}
	}

	/// <summary>
	/// Needs cooldownTimer built by _doInit. An offset above zero starts the timer part-way with
	/// that offset, and zero restarts the full cooldown.
	/// </summary>
	void _startCoolDown(float offset=0)
	{
		if(!IsCoolingDown(id)) _heroCoolingDown.Add (id);

		if(offset > 0) cooldownTimer.StartWithOffset (offset);
		else cooldownTimer.Restart ();
		_handleSelectable(false);
		if(HeroCoolDownStateChange != null) HeroCoolDownStateChange (id, true);
	}
	
	void _handleSelectable(bool canSelect)
	{
		// Locks only when RestrictClick is set and selection is not allowed; every other case
		// unlocks.
		if(RestrictClick && !canSelect) Lock ();
		else UnLock ();
	}

	void _changeColor(bool canSelect)
	{
		for(int i=0; i<Sprites.Count; ++i) Sprites[i].color = canSelect ? CanSelectColor : CannotSelectColor;
	}
}
