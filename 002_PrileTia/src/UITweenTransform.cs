/*
 * Moves, turns and/or scales every TweenObj through TweenTargets in order, one leg per target.
 * Each leg is a new Sequence built by _initSeq. _tweenEnd counts the leg's completions; once all
 * are in, it builds the next leg or, after the last target, calls _tweenDone. Each leg starts from
 * wherever the previous one left the objects.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class UITweenTransform : UITween {

	public List<Transform> TweenTargets = new List<Transform>();
	public List<Transform> TweenObj = new List<Transform>();
	public bool TweenPosition = true;
	public bool LocalSpace = true;
	public bool TweenRotation = false;
	public bool TweenScale = false;
	
	int _targetIndex;
	int _pendingTweens;
	float _duration;

	#region Overwrite methods
	public override void ResetTween()
	{
		EndTween();
		_formSequence();
	}
	protected override void _formSequence() {
		// Each leg gets an equal share; for example, Duration 2 with 4 targets gives 0.5 s per
		// leg.
		_duration = Duration / TweenTargets.Count;
		_targetIndex = 0;
		_initSeq();
	}
	#endregion
	protected void _initSeq()
	{
		_seq = new Sequence();
		_seq.loops 				= NumberOfLoops;
		_seq.loopType			= Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		// Every object's tweens call _tweenEnd; the index advances only once all tweens of the leg
		// have completed.
		_pendingTweens = TweenObj.Count * ((TweenPosition?1:0) + (TweenRotation?1:0) + (TweenScale?1:0));
		for(int i=0; i<TweenObj.Count; i++)
		{
			if(this.TweenPosition)
			{
				_seq.Insert(Delay, HOTween.To(TweenObj[i], _duration, new TweenParms().Prop(LocalSpace?"localPosition":"position", LocalSpace?TweenTargets[_targetIndex].localPosition:TweenTargets[_targetIndex].position)
					.OnUpdate(_tweenUpdate)
					.OnComplete(_tweenEnd)
					.Ease(EaseType)));
			}
			if(this.TweenRotation)
			{
				_seq.Insert(Delay, HOTween.To(TweenObj[i], _duration, new TweenParms().Prop(LocalSpace?"localRotation":"rotation", LocalSpace?TweenTargets[_targetIndex].localRotation:TweenTargets[_targetIndex].rotation)
					.OnUpdate(_tweenUpdate)
					.OnComplete(_tweenEnd)
					.Ease(EaseType)));
			}
			if(this.TweenScale)
			{
				// Scale is always tweened in local space, whatever LocalSpace is set to.
				_seq.Insert(Delay, HOTween.To(TweenObj[i], _duration, new TweenParms().Prop("localScale", TweenTargets[_targetIndex].localScale)
					.OnUpdate(_tweenUpdate)
					.OnComplete(_tweenEnd)
					.Ease(EaseType)));
			}
		}	
	}
	
	protected void _tweenEnd()
	{
		if(--_pendingTweens > 0)
			return;
		_targetIndex++;
		if(_targetIndex < TweenTargets.Count)
		{
			// Every new leg inserts its tweens at Delay again, so the delay is repeated before
			// each target.
			_initSeq();
			return;
		}
		_tweenDone();
	}
}
