/*
 * Tweens a named float property on each listed Light from StartVal to EndVal. All the tweens sit
 * in one Sequence and start after Delay.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class UITweenLight : UITween {

	public float StartVal;
	public float EndVal;

	public List<Light> TweenObj = new List<Light>();
	
	#region Overwrite methods
	protected override void _formSequence() {
		_seq = new Sequence();
		_seq.loops 				= NumberOfLoops;
		_seq.loopType			= Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		for(int i=0; i<TweenObj.Count; i++)
		{
			// Reflection sets the start value first because HOTween.To animates from the current
			// value. TweenPropertyName must name a public property of Light.
			TweenObj[i].GetType().GetProperty(TweenPropertyName).SetValue(TweenObj[i], StartVal, null);
			_seq.Insert(Delay, HOTween.To(TweenObj[i], Duration, new TweenParms().Prop(TweenPropertyName, EndVal)
			                            .OnUpdate(_tweenUpdate)
			                            .OnComplete(_tweenDone)
			                            .Ease(EaseType)));
		}
	}
	#endregion
}
