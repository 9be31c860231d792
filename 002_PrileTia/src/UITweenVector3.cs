/*
 * Tweens a named Vector3 property to EndVal on each listed Transform, starting from its current
 * value. All the tweens sit in one Sequence after Delay, and _tweenDone is reported once per
 * object.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class UITweenVector3 : UITween {

	public Vector3 StartVal;
	public Vector3 EndVal;

	public List<Transform> TweenObj = new List<Transform>();
	
	#region Overwrite methods
	protected override void _formSequence() {
		_seq = new Sequence();
		_seq.loops 				= NumberOfLoops;
		_seq.loopType			= Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		for(int i=0; i<TweenObj.Count; i++)
		{
			_seq.Insert(Delay, HOTween.To(TweenObj[i], Duration, new TweenParms().Prop(TweenPropertyName, EndVal)
			                            .OnUpdate(_tweenUpdate)
			                            .OnComplete(_tweenDone)
			                            .Ease(EaseType)));
		}
	}
	#endregion
}
