/*
 * Moves a UISlider property from StartVal to EndVal with a single HOTween tween. _onInit can take
 * both values from a DATASET and passes that DATASET on as OutputParameter.
 */
using UnityEngine;
using Holoville.HOTween;

public class UITweenSlider : UITween {

	public float StartVal;
	public float EndVal;

	public UISlider SliderObj;
	
	#region Overwrite methods
	protected override void _formSequence() {
		_seq = new Sequence();
		_seq.loops 				= NumberOfLoops;
		_seq.loopType			= Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		// The value is set to StartVal before the tween is built, because HOTween.To starts from
		// the current value.
		SliderObj.value = StartVal;
		// No OnUpdate is attached here; only completion is reported.
		_seq.Insert(Delay, HOTween.To(SliderObj, Duration, new TweenParms().Prop(TweenPropertyName, EndVal)
			.OnComplete(_tweenDone)
			.Ease(EaseType)));
	}
	#endregion
	#region Overwrite methods
	protected override bool _onInit(object parm)
	{
		if(!base._onInit(parm))
			return false;
		
		DATASET data = null;
		if (parm != null && parm is DATASET) 
		{
			data = (DATASET)parm;
			
			if(data.ContainsKey("startval"))
			{
				StartVal = float.Parse(data["startval"].ToString());
			}
			
			if(data.ContainsKey("endval"))
			{
				EndVal = float.Parse(data["endval"].ToString());
			}
			
			OutputParameter = data;
		}
		
		return true;
	}
	#endregion
}
