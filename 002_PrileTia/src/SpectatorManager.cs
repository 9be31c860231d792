/*
 * Switches the view between a spectator camera group and a game camera group, depending on whether
 * a hero target is set, and moves a follow point onto that target every frame. SetTarget stores
 * the target, records it in a static list of viewed heroes and calls _showSpectatorCam, which
 * toggles the groups and object lists, raises a UI event by ID and fires ChangeCamEvent. When the
 * followed hero is removed, a one-second coroutine either picks another hero or leaves spectator
 * mode, depending on AutoFindNextTarget. The viewed list lets FindNextAvailableTarget cycle
 * through the active heroes before starting over.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class SpectatorManager : MonoBehaviour
{
	public static event SpectatorEventHandler ChangeCamEvent;
	public delegate void SpectatorEventHandler( object parm );
	
	
	// all static members
	public static SpectatorManager Instance { get; private set; }
	
	/// <summary>
	/// Reads Instance, so it needs Awake to have run; the spectator group is returned only while a
	/// target is set.
	/// </summary>
	public static Camera SpectatorCam { get { return Instance._target != null ? Instance.SpectatorCamGrp : Instance.GameCamGrp; } }
	
	
	// all non-static members
	public Camera SpectatorCamGrp;
	public Camera GameCamGrp;
	public Transform Spectator;
	
	public List<GameObject> SpectatorCamObj = new List<GameObject>();
	public List<GameObject> GameCamObj = new List<GameObject>();
	public bool AutoFindNextTarget;
	
	
	// all serialized members
	public int InSpectatorModeEvent = 98;
	public int ExitSpectatorModeEvent = 99;
	
	// all private members
	private ClientHero _target;
	
	/// <summary>
	/// Static, so it outlives a replaced instance; it is cleared once every active hero has been
	/// viewed.
	/// </summary>
	private static List<ClientHero> _viewedHeroes = new List<ClientHero>();
	
	
	private bool _listeningToTarget;
	void Awake()
	{
		// The newest instance wins, and the older one's whole GameObject is destroyed.
		if(Instance != null) Destroy(Instance.gameObject);
		Instance = this;
		
		// No target is set yet, so this shows the game cameras and raises ExitSpectatorModeEvent.
		_showSpectatorCam();
	}
	
	void OnEnable()
	{
		_startListenToTarget();
		GameManager.GameEndEvent += _onGameEnd;
	}
	void OnDisable()
	{
		_stopListenToTarget();
		GameManager.GameEndEvent -= _onGameEnd;
	}
	
	void Update()
	{
	}
	
	void LateUpdate()
	{
		if(_target != null)
		{
			// LateUpdate runs after all Update calls, so the point uses the hero's position for
			// this frame; a HeroHeight of 2 puts it 1 unit above the hero's position.
			Spectator.position = _target.CachedTransform.position + _target.HeroHeight * 0.5f * Vector3.up;
		}
	}
	
	// all public methods
	public static void ExitSpectatorCam()
	{
		SetSpectatorTarget(null);
	}
	
	public static void FindNextAvailableTarget()
	{
		if(!GameManager.IsStarted) return;
		
		ClientHero nextHero = null;
		
		List<ClientHero> tempUnview = new List<ClientHero>();
		// Unviewed heroes are the active heroes minus those already in the viewed list.
		tempUnview.AddRange(ClientBattleManager.Instance.ActiveHeroes.Except(_viewedHeroes));
		if(tempUnview.Count > 0)
		{
			if(Instance._target != null)
			{
				// Prefers the first unviewed hero more than 25 units from the current target; with
				// no current target this step is skipped.
				nextHero = tempUnview.Find(h => Vector3.Distance(h.CachedTransform.position , Instance._target.CachedTransform.position) > 25);
			}
		}
		else
		{
			// Every active hero has been viewed, so the history restarts from the first active
			// hero.
			_viewedHeroes.Clear();
			if(ClientBattleManager.Instance.ActiveHeroes.Count > 0)
				nextHero = ClientBattleManager.Instance.ActiveHeroes[0];
		}

		// Falls back to the first unviewed hero when none was far enough away.
		if(nextHero == null && tempUnview.Count > 0)
		{
			nextHero = tempUnview[0];
		}
		
		// If no hero was found, the target and cameras stay as they are.
		if(nextHero != null)
		{
			SetSpectatorTarget(nextHero);
		}
	}

	public static void SetSpectatorTarget( ClientHero target )
	{
		if(Instance != null) Instance.SetTarget(target);
	}

	public void SetTarget( ClientHero target ) 
	{ 
		_target = target;
		
		// A null target clears spectating without touching the list; heroes already in it are not
		// added twice.
		if(_target != null && !_viewedHeroes.Contains(_target))
			_viewedHeroes.Add(_target);
		
		_showSpectatorCam(); 
	}
	

	
	private void _startListenToTarget()
	{
		// The flag keeps the handler from being subscribed twice.
		if(!_listeningToTarget)
		{
			_listeningToTarget = true;
			ClientHero.RemoveEvent += _onHeroRemove;
		}
	}
	private void _stopListenToTarget()
	{
		if(_listeningToTarget)
		{
			ClientHero.RemoveEvent -= _onHeroRemove;
			_listeningToTarget = false;
		}
	}
	
	private void _onHeroRemove( ClientHero hero , object parm )
	{
		// Only the removal of the hero currently followed matters.
		if(_target != null && _target == hero)
		{
			if(_viewedHeroes.Contains(hero))
				_viewedHeroes.Remove(hero);

			_target = null;

			if(AutoFindNextTarget)
			{
				// Starting by name lets StopCoroutine cancel a pending call, so a second removal
				// restarts the one-second delay rather than queueing two.
				StopCoroutine("_findNextTarget");
				StartCoroutine("_findNextTarget" , 1.0f );
			}
			else
			{
				StopCoroutine("_exitSpectatorCam");
				StartCoroutine("_exitSpectatorCam" , 1.0f );
			}
		}
	}
	private IEnumerator _exitSpectatorCam(float delay)
	{
		yield return new WaitForSeconds(delay);
		ExitSpectatorCam();
	}
	private IEnumerator _findNextTarget(float delay)
	{
		yield return new WaitForSeconds(delay);
		FindNextAvailableTarget();
	}
	
	
	private void _onGameEnd(object parm)
	{
		ExitSpectatorCam();
	}
	
	
	private void _showSpectatorCam()
	{
		// inSpectator is true only while a target is set, matching the SpectatorCam getter; the
		// matching camera group is shown and the matching event is raised.
		bool inSpectator = _target != null;
		SpectatorCamGrp.gameObject.SetActive(inSpectator);
		GameCamGrp.gameObject.SetActive(!inSpectator);
		
		for(int i=0;i<SpectatorCamObj.Count;i++)
			SpectatorCamObj[i].SetActive(inSpectator);
		for(int i=0;i<GameCamObj.Count;i++)
			GameCamObj[i].SetActive(!inSpectator);

		if(inSpectator)	UIRaiseEvent.RaiseEventByID(InSpectatorModeEvent);
		else			UIRaiseEvent.RaiseEventByID(ExitSpectatorModeEvent);
		
		if(ChangeCamEvent != null)
			ChangeCamEvent(null);
	}
}
