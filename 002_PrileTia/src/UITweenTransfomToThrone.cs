/*
 * Moves the first TweenObj toward the first TweenTarget, with each end placed at a throne marker
 * chosen by the owning hero's player index. The duration comes from the distance divided by speed.
 * GetThornesMarker fills a static throne array shared by every instance. The Set…Thorne methods do
 * nothing until that array is filled; once it is, they call SetUp to hook hero events, place the
 * object or target, and recompute Duration. A player index change moves the object or target to
 * the matching throne. Removing the hero destroys the moved objects and the throne effect and
 * unhooks the handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UITweenTransfomToThrone : UITween {

	public bool VerticalTween = false;
	public bool TweenToOwner = false;
		public bool TweenRotation = false;
	public List<Transform> TweenTargets = new List<Transform>();
	public List<Transform> TweenObj = new List<Transform>();
	public bool TweenPosition = true;
	public bool LocalSpace = true;

	public float speed = 1f;

	public AnimationCurve Curve;
	
	public UIActionFXCommands FXInThrone;
	
	private ClientHero _hero;
    private static ThroneMarker[] _thrones;
	private Transform _throneTransform;
	private int _targetIndex;
	private float _duration;
	private int _playerIndex;

	/// <summary>
	/// The start point that ResetTween restores in TweenToOwner mode. It is set whenever the object
	/// is placed at a throne.
	/// </summary>
	private Vector3 orginalPos;

    public void SetUp()
	{
		_hero = Owner.GetComponent<ClientHero>();
		
		_playerIndex = _hero.PlayerNo;
		
		// These subscriptions are undone only in _onHeroRemove.
		ClientHero.RemoveEvent += _onHeroRemove;
		ClientHero.PlayerIndexChangedEvent += playerIndexChanged;
	}

	public void CaculateETA ()
	{
		// Only index 0 of both lists is used. For example, objects 10 units apart at speed 2 give
		// a Duration of 5 seconds.
		float distance = (TweenObj[0].position - TweenTargets[0].position).magnitude;

		Duration = distance / speed;

	}
	

	public void playerIndexChanged(ClientHero owner, object parm)
	{
		// Only events for this component's hero are handled. The object is hidden and is not shown
		// again here.
		if(owner.UniqueID == _hero.UniqueID)
		{
			TweenObj[0].gameObject.SetActive(false);
			_playerIndex = owner.PlayerNo;
			
			if(TweenToOwner)
			{
				// Any marker whose PlayerIndex differs from the new index counts as the opponent's
				// throne. First throws if no marker matches.
				ThroneMarker throneMarker = _thrones.First(t => !(t.PlayerIndex == _playerIndex));
				
				orginalPos = throneMarker.transform.position;
				TweenObj[0].position = orginalPos;			
			}
			else
			{
				ThroneMarker throneMarker = _thrones.First(t => t.PlayerIndex == _playerIndex);
				TweenTargets[0].position = throneMarker.transform.position;
			}
		}
	}
	
	#region Overwrite methods
	public override void ResetTween()
	{
		EndTween();
		
		// The sequence is not rebuilt here; only the non-vertical object is moved back. It is
		// hidden while moved and shown again afterwards.
		if(!VerticalTween)
		{
			TweenObj[0].gameObject.SetActive(false);
			if(TweenToOwner)
			{
				TweenObj[0].transform.position = orginalPos;	
			}
			else
			{
				TweenObj[0].transform.position = Owner.transform.position;
			}
			TweenObj[0].gameObject.SetActive(true);
		}
	}
	protected override void _formSequence() {
		// Duration is split evenly per target; for example, 3 s over 3 targets gives 1 s.
		// _targetIndex stays 0, so only the first target is tweened to.
		_duration = Duration / TweenTargets.Count;
		_targetIndex = 0;
		_initSeq();
	}
	#endregion
	protected void _initSeq()
	{
		// If either list is empty, no new Sequence is made and _seq is left as it was.
		if(TweenTargets.Count <= 0 || TweenObj.Count <= 0)return;
		_seq = new Sequence();
		_seq.loops 				= NumberOfLoops;
		_seq.loopType			= Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		// The AnimationCurve ease type switches the ease to the Curve field instead of the preset.
		if(EaseType == EaseType.AnimationCurve)
		{
			if(this.TweenPosition)
			{
				_seq.Insert(Delay, HOTween.To(TweenObj[0], _duration, new TweenParms().Prop(LocalSpace?"localPosition":"position", LocalSpace?TweenTargets[_targetIndex].localPosition:TweenTargets[_targetIndex].position)
					.OnUpdate(_tweenUpdate)
					.OnComplete(_tweenEnd)
					.Ease(Curve)));
			}
			if(this.TweenRotation)
			{
				_seq.Insert(Delay, HOTween.To(TweenObj[0], _duration, new TweenParms().Prop(LocalSpace?"localRotation":"rotation", LocalSpace?TweenTargets[_targetIndex].localRotation:TweenTargets[_targetIndex].rotation)
					.OnUpdate(_tweenUpdate)
					.OnComplete(_tweenEnd)
					.Ease(Curve)));
			}
		}
		else
		{
			// Only this branch publishes the per-leg duration under "duration", which GetDuration
			// can read back.
			DATASET data = new DATASET();
			
			data.Add("duration",_duration);
			OutputParameter = data;
			if(this.TweenPosition)
			{
				_seq.Insert(Delay, HOTween.To(TweenObj[0], _duration, new TweenParms().Prop(LocalSpace?"localPosition":"position", LocalSpace?TweenTargets[_targetIndex].localPosition:TweenTargets[_targetIndex].position)
					.OnUpdate(_tweenUpdate)
					.OnComplete(_tweenEnd)
					.Ease(EaseType)));
			}
			if(this.TweenRotation)
			{
				_seq.Insert(Delay, HOTween.To(TweenObj[0], _duration, new TweenParms().Prop(LocalSpace?"localRotation":"rotation", LocalSpace?TweenTargets[_targetIndex].localRotation:TweenTargets[_targetIndex].rotation)
					.OnUpdate(_tweenUpdate)
					.OnComplete(_tweenEnd)
					.Ease(EaseType)));
			}
		}
		
	}
	
	/// <summary>
	/// Completion forwards straight to _tweenDone. With both position and rotation enabled, it
	/// fires once per tween.
	/// </summary>
	protected void _tweenEnd()
	{
		DATASET data = new DATASET();
		
		_tweenDone();
	}
	
	private void _onHeroRemove(ClientHero hero, object parm)
	{
		if(hero.UniqueID == _hero.UniqueID)
		{
			// Vertical tweens keep their objects when the hero is removed.
			if(!VerticalTween)
			{
				foreach(Transform tf in TweenObj)
				{
					if(tf != null)
					{
						Destroy(tf.gameObject);
					}
				}
				
				// _onDestroy runs after the tweened objects are queued for destruction.
				_onDestroy();
				
				if(FXInThrone != null)
				{
					Destroy(FXInThrone.gameObject);
				}
				ClientHero.RemoveEvent -= _onHeroRemove;
				ClientHero.PlayerIndexChangedEvent -= playerIndexChanged;
				return;
			}
		}
	}
	
	public void SetTargetIsOppnentThorne(object parm)
	{
        if (_thrones != null)
        {
        	SetUp();
        	
            // The first marker whose PlayerIndex differs from this player's is used as the
            // opponent's throne.
            TweenTargets[0].position = _thrones.First(t => !(t.PlayerIndex == _playerIndex)).transform.position;
			
			CaculateETA ();

        }
	}
	
	public void SetTargetIsPlayerThorne(object parm)
	{
        if (_thrones != null)
        {
        	SetUp();
        	
            TweenTargets[0].position = _thrones.First(t => t.PlayerIndex == _playerIndex).transform.position;
			
			CaculateETA ();

        }
	}
	
	public void SetObjIsOppnentThorne(object parm)
	{
        if (_thrones != null && TweenObj.Count>0)
        {
        	SetUp();
        	
            // The position is also stored in orginalPos, so a later ResetTween returns the object
            // here.
            orginalPos = _thrones.First(t => !(t.PlayerIndex == _playerIndex)).transform.position;
            TweenObj[0].position = orginalPos;
			
			CaculateETA ();

        }
	}
	
	public void SetObjIsPlayerThorne(object parm)
	{
        if (_thrones != null && TweenObj.Count>0)
        {
        	SetUp();
        	
            orginalPos = _thrones.First(t => t.PlayerIndex == _playerIndex).transform.position;
            TweenObj[0].position = orginalPos;
			
			CaculateETA ();
        }
	}
	
	public void GetThornesMarker(object parm)
	{
		if(ClientBattleManager.Instance != null)
		{
			// This overwrites the static array for all instances.
			_thrones = ClientBattleManager.Instance.GetThornesMarker();
		}
	}
	
	public void GetDuration(object parm)
	{
		if(parm is DATASET)
		{
			DATASET data = (DATASET)parm;
			
			if(data.ContainsKey("duration"))
			{
				// The entry is unboxed directly to float, so it must hold a boxed float, such as
				// the one _initSeq stores.
				Duration = (float)data["duration"];	
			}
		}
	}


	
}
