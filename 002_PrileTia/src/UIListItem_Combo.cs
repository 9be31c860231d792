/*
 * Combo list item that tracks its combo's cooldown and its member heroes' cooldowns. _handleInit
 * loads stats by id, creating a Timer of the cooldown length and storing the hero id list. While
 * enabled it subscribes to game events; its _onUpdate drives the fill sprites and labels from the
 * timer. A combo cooldown event restarts the timer and locks the item, and _timerDone unlocks it
 * and clears the visuals. Hero cooldown changes grey the sprites while any member hero is cooling
 * down, and the static Init resets every enabled item's timer in local games.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIListItem_Combo : UIListItem
{
	public delegate void ItemComboEventHandler();
	
	/// <summary>
	/// Static, so one event is shared by every instance, and Init notifies all enabled combo items
	/// at once.
	/// </summary>
	public static event ItemComboEventHandler InitEvent;

	public static void Init()
	{
		if ( InitEvent != null )
		{ 
			InitEvent();
		}
	}



	public bool ListenToCooldown;
	public bool ListenToSpawn;
	
	public string CooldownKey = "cooldown";
	public string HeroListKey = "heroidlist";
	
	public Color CanSelectColor = Color.white;
	public Color CannotSelectColor = Color.gray;

	private float _coolDown;
	
	public List< UISprite > Sprites = new List< UISprite >();
	
	public List< UISprite > CooldownSprite = new List< UISprite >();
	public List< UILabel > CooldownLabel = new List< UILabel >();
	
	private float _curCooldown;
	
	private bool _isCoolingDown;

	private bool _listeningToCooldown;
	private bool _listeningToHeroSpawn;

	private List< int > _heroIdList = new List< int >();
	private Dictionary< int, bool > _heroCoolingDown = new Dictionary< int, bool >();
	
	private Timer cooldownTimer;
	private int _numCoolDownItem;
	
	protected override void _onAwake()
	{
		base._onAwake();
		// The loop bound is the longer of the two lists, with per-list bounds checks, so sprites
		// and labels may differ in count.
		_numCoolDownItem = Mathf.Max( CooldownSprite.Count, CooldownLabel.Count );
	}

	protected override void _onUpdate()
	{
		base._onUpdate();
		if ( cooldownTimer != null && cooldownTimer.IsActive )
		{
			for ( int i = 0; i < _numCoolDownItem; i++ )
			{
				if ( i < CooldownSprite.Count )
				{
					// Fill is TimerVal divided by Length. The label shows TimerVal rounded down to
					// whole units.
					CooldownSprite[ i ].fillAmount = cooldownTimer.TimerVal / cooldownTimer.Length;
				}
				
				if ( i < CooldownLabel.Count )
				{
					CooldownLabel[ i ].text = Mathf.FloorToInt( cooldownTimer.TimerVal ).ToString();
				}
			}
		}
	}

	protected override void _onDestroy()
	{
		if ( cooldownTimer != null )
		{
			cooldownTimer.Destroy();
		}
	}
	
	private void _timerDone()
	{
		_isCoolingDown = false;
		_curCooldown = 0;
		_handleSelectable( true );	
		for ( int i = 0; i < _numCoolDownItem; i++ )
		{
			if ( i < CooldownSprite.Count )
			{
				CooldownSprite[ i ].fillAmount = 0;
			}
			
			if ( i < CooldownLabel.Count )
			{
				CooldownLabel[ i ].text = string.Empty;
			}
		}
	}
	
	protected void _onTimerDone( Timer timer )
	{
		// Only this item's own timer ends its cooldown.
		if( timer == cooldownTimer )
		{
			_timerDone();
		}
	}
	
	protected override void _handleInit( DATASET data )
	{
		DATASET curStats = UIActionShopCommands.GetComboStatsByID( id );
		// The timer exists only when the stats contain CooldownKey. Without it, cooldown visuals
		// never update and no timer restarts.
		if ( curStats.ContainsKey( CooldownKey ) )
		{
			_coolDown	= Convert.ToSingle( curStats[ CooldownKey ] );
			cooldownTimer = new Timer( _coolDown, false, 0, false, _onTimerDone );
		}
		
		if ( curStats.ContainsKey( HeroListKey ) )
		{
			// The stored value must be a List<int>, or the cast throws.
			_heroIdList = ( List< int > )( curStats[ HeroListKey ] );
		}
	}
	

	protected override void _onEnable()
	{
		// The _listening flags record what was actually subscribed, so _onDisable removes exactly
		// those handlers even if the ListenTo settings change meanwhile.
		if ( ListenToCooldown )
		{
			_listeningToCooldown = true;
			InGameManager.ComboCooldownEvent += _onComboCooldownChange;
			UIListItem_Hero.HeroCoolDownStateChange += _onComboHeroCooldownChange;
		}

		if ( ListenToSpawn )
		{
			_listeningToHeroSpawn = true;
			InGameManager.ComboSpawnedEvent += _onComboSpawned;
			GameManager.GameEndEvent += _onGameEnd;
		}
		
		InitEvent += _onInitTimer;
	}
	
	protected override void _onDisable()
	{
		if ( _listeningToCooldown )
		{
			InGameManager.ComboCooldownEvent -= _onComboCooldownChange;
			UIListItem_Hero.HeroCoolDownStateChange -= _onComboHeroCooldownChange;
			_listeningToCooldown = false;
		}

		if ( _listeningToHeroSpawn )
		{
			GameManager.GameEndEvent -= _onGameEnd;
			InGameManager.ComboSpawnedEvent -= _onComboSpawned;
			_listeningToHeroSpawn = false;
		}	
		
		InitEvent -= _onInitTimer;
	}
	
	private void _onInitTimer()
	{
		// Outside local games the reset is skipped. Otherwise the timer is stopped and the item is
		// unlocked and cleared.
		if ( !GameManager.IsGameTypeLocal() )	// no need for PVP..
		{
			return;
		}
		
		if ( cooldownTimer != null )
		{
			cooldownTimer.Stop();
		}
		_timerDone();
	}
	
	private void _onGameEnd( object parm )
	{
		if ( cooldownTimer != null )
		{
			cooldownTimer.Destroy();
		}
	}
	
	protected void _onComboHeroCooldownChange( int heroId, bool coolingDown )
	{
		// Reacts only to heroes in this combo. Each hero's latest state is remembered. Example:
		// with heroes 3 and 5, if 3 starts cooling the sprites grey, and they stay grey after 5
		// reports false until 3 reports false.
		if ( !_heroIdList.Contains( heroId ) )
		{
			return;
		}
		
		bool canSelect = true;
		
		_heroCoolingDown[ heroId ] = coolingDown;
		for ( int i = 0; i < _heroIdList.Count; i++ )
		{
			if ( _heroCoolingDown.ContainsKey( _heroIdList[ i ] ) && _heroCoolingDown[ _heroIdList[ i ] ] )
			{
				canSelect = false;
				break;
			}
		}
		
		_changeColor( canSelect );
	}

	protected void _onComboCooldownChange( int comboId, float val )
	{
		// Acts only after the game has started, for this combo's id, and only when the value
		// differs from the last one seen.
		if ( !GameManager.IsStarted )
		{
			return;
		}
		
		if ( id == comboId && _curCooldown != val )
		{
			_isCoolingDown = ( val > 0 );
			_curCooldown = val;
			
			// A positive value restarts the timer only if it is not already running. Either way
			// the item ends locked while the value is positive and unlocked at zero.
			if ( cooldownTimer != null && _curCooldown > 0 && !cooldownTimer.IsActive )
			{
				cooldownTimer.Restart();
				_handleSelectable( false );
			}
			_handleSelectable( !_isCoolingDown );
		}
	}
	
	protected void _onComboSpawned( int heroID, bool spawnedByPlayer )
	{
		if ( !GameManager.IsStarted )
		{
			return;
		}
		
		// Only spawns by the player whose hero id matches this item's id restart the cooldown
		// timer.
		if ( spawnedByPlayer && heroID == id && cooldownTimer != null )
		{
			cooldownTimer.Restart();
		}
	}
	
	private void _handleSelectable( bool canSelect )
	{
		if ( !canSelect )
		{
			Lock();
		}
		else
		{
			UnLock();
		}
	}
	
	private void _changeColor( bool canSelect )
	{
		for ( int i = 0; i < Sprites.Count; i++ )
		{
			Sprites[ i ].color = canSelect ? CanSelectColor : CannotSelectColor;
		}
	}
}
