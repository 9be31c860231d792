/*
 * Rotates every listed Transform about Axis by tweening the _rotation field from StartVal to
 * EndVal, rather than tweening the transforms themselves. On each update, _onUpdate writes the
 * angle into each object and then forwards to _tweenUpdate. A DATASET passed at init can override
 * StartVal and EndVal.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class UITweenRotation : UITween {

	public Vector3 Axis;
	public float StartVal;
	public float EndVal;

	[HideInInspector] 	public float _rotation;       // this is the property tweened "internally" through code
	
	public List<Transform> TweenObj = new List<Transform>();
	
	public override void ResetTween()
	{
		EndTween();
		_formSequence();
	}
	protected override void _formSequence() {
		_seq = new Sequence();
		_seq.loops 				= NumberOfLoops;
		_seq.loopType			= Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		
		_seq.Insert(Delay, HOTween.To(this, Duration, new TweenParms().Prop("_rotation", EndVal)
		                          .OnUpdate(_onUpdate)
		                            .OnComplete(_tweenDone)
		                            .Ease(EaseType)));
	}
	
	protected override void _onUpdate()
	{
		for(int i=0; i<TweenObj.Count; i++)
		{
			// Axis scales the angle per component. For example, Axis (0,0,1) with _rotation 90
			// gives a 90° turn about local Z. Each update replaces the object's whole local
			// rotation.
			TweenObj[i].localRotation = Quaternion.Euler(Axis*_rotation);
		}
		
		_tweenUpdate();
	}
	
	protected override void _onStartTween()
	{
		// The tween runs from the field's current value, so _rotation is reset to StartVal
		// whenever the tween starts.
		_rotation = StartVal;
	}
	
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
				// The value goes through ToString and float.Parse, so it must be text in a numeric
				// form.
				StartVal = float.Parse(data["startval"].ToString());
			}
			
			if(data.ContainsKey("endval"))
			{
				EndVal = float.Parse(data["endval"].ToString());
			}
			
			// The DATASET is passed on unchanged as this tween's output.
			OutputParameter = data;
		}
		
		return true;
	}
	#endregion
}
