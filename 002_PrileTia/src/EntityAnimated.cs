/*
 * Entity driven by a list of Animators that follow the game's time scale and, optionally, its
 * pause state. Enabling subscribes to GameManager's time-scale event, and also to its pause event
 * when ListenToGamePause is set. Disabling removes both subscriptions. Child AnimEventListeners
 * are collected in _onAwake.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.BattleLogic;

public class EntityAnimated : Entity {
	public bool ListenToGamePause;
	public List<Animator> Animators = new List<Animator>();
	
	bool _listeningToGamePause = false;

	protected List<AnimEventListener> _animEventListener = new List<AnimEventListener>();
	
	#region Implemented abstract members
	protected override void _onAwake (){
		_animEventListener.AddRange(GetComponentsInChildren<AnimEventListener>());
	}
	
	protected override void _onEnable (){
		GameManager.TimeScaleChangeEvent += _onTimeScaleChange;
		// The flag stops a second enable from subscribing twice. It also lets disable remove only
		// what was added, even if ListenToGamePause changed in between.
		if(ListenToGamePause && !_listeningToGamePause){
			_listeningToGamePause = true;
			GameManager.GamePauseEvent += _onPause;
		}
	}
	
	protected override void _onDisable (){
		GameManager.TimeScaleChangeEvent -= _onTimeScaleChange;
		if(_listeningToGamePause){
			_listeningToGamePause = false;
			GameManager.GamePauseEvent -= _onPause;
		}
	}
	#endregion

	#region PARENT OVERRIDES
	public override void PlayAnim(string anim){
		for(int i=0; i<Animators.Count; ++i){
			Animators[i].SetTrigger(anim);
		}
	}
	
	
	
	#endregion
	
	#region VIRTUALS
	protected virtual void _onTimeScaleChange(float timeScale){
		for(int i=0; i<Animators.Count; ++i){
			Animators[i].speed = timeScale;
		}
	}
	
	protected virtual void _onPause(object pause){
		// The pause value arrives as an object. True disables every Animator to freeze it, and
		// false enables them again.
		bool p = System.Convert.ToBoolean(pause);
		for(int i=0; i<Animators.Count; ++i){
			Animators[i].enabled = !p;
		}
	}
	#endregion
}
