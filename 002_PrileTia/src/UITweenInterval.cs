/*
 * Acts as a timer: a linear tween counts the Counter field down from Duration to zero after Delay.
 */
using UnityEngine;
using Holoville.HOTween;

public class UITweenInterval : UITween {

	[HideInInspector] 	public float Counter;       // this is the property tweened "internally" through code
	
	#region Overwrite methods
	public override void ResetTween()
	{
		// The running tween is ended before the rebuild, so Counter restarts at Duration.
		EndTween();
		_formSequence();
	}
	protected override void _formSequence() {
		Counter = Duration;
		_seq = new Sequence();
		_seq.autoKillOnComplete = KillOnComplete;
		
		
		_seq.Insert(Delay, HOTween.To(this, Duration, new TweenParms().Prop("Counter", 0)
		                            .OnUpdate(_tweenUpdate)
		                            .OnComplete(_tweenDone)
		                            .Ease(EaseType.Linear)));
	}
	#endregion
}
