/*
 * Tweens one named float property to EndVal on every listed Transform and MonoBehaviour. All the
 * tweens start together after Delay inside one HOTween Sequence that uses the shared loop, kill
 * and ease settings.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class UITweenFloat : UITween {

	public float StartVal;
	public float EndVal;

	public List<Transform> TweenObj = new List<Transform>();
	public List<MonoBehaviour> TweenComponents = new List<MonoBehaviour>();

	#region Overwrite methods
	protected override void _formSequence() {
		_seq = new Sequence();
		_seq.loops 				= NumberOfLoops;
		_seq.loopType			= Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		for(int i=0; i<TweenObj.Count; i++)
		{
			// HOTween.To runs from the property's current value. TweenPropertyName must name a
			// float member on each object.
			_seq.Insert(Delay, HOTween.To(TweenObj[i], Duration, new TweenParms().Prop(TweenPropertyName, EndVal)
			                            .OnUpdate(_tweenUpdate)
			                            .OnComplete(_tweenDone)
			                            .Ease(EaseType)));
		}
		
		foreach(MonoBehaviour com in TweenComponents)
		{
			_seq.Insert(Delay, HOTween.To(com, Duration, new TweenParms().Prop(TweenPropertyName, EndVal)
			                            .OnUpdate(_tweenUpdate)
			                            .OnComplete(_tweenDone)
			                            .Ease(EaseType)));
		}
	}
	#endregion
}
