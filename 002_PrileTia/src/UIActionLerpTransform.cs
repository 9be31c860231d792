/*
 * Places target transforms at a blend point between two reference transforms. The blend factor may
 * come from the input DATASET and is clamped to 0–1. Position, rotation and scale are each
 * interpolated once and copied to every target for the enabled parts, in local or world space.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIActionLerpTransform : UIAction
{
	public float tValue;
	public Transform Start;
	public Transform End;
	public string AttributeNameKey = "factor";
	public bool LerpPosition = true;
	public bool LerpRotation = true;
	public bool LerpScale= true;

	public bool IsLocal = true;
	public List<Transform> LerpTarget = new List<Transform>();
	
	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
			return false;
		
		if(!string.IsNullOrEmpty(AttributeNameKey) && parm != null && parm is DATASET)
		{
			DATASET ds = (DATASET)parm;
			if(ds.ContainsKey(AttributeNameKey))
			{
				// A value in the input overrides the inspector value and stays stored, so later
				// inits without the key reuse it.
				tValue = Convert.ToSingle(ds[AttributeNameKey]);
			}
			
		}
		
		// e.g. 1.4 becomes 1 and -0.2 becomes 0, so targets never go past Start or End.
		tValue = Mathf.Clamp01(tValue);
		
		// Scale is always blended from localScale, in both modes.
		Vector3 newScale =  Vector3.Lerp(Start.localScale, End.localScale, tValue);
		if(IsLocal)
		{
			Vector3 newLocalPos = Vector3.Lerp(Start.localPosition, End.localPosition, tValue);
			Quaternion newLocalRot = Quaternion.Lerp(Start.localRotation, End.localRotation, tValue);
			
			for(int i=0; i < LerpTarget.Count; ++i)
			{
				if(LerpPosition)
				{
					LerpTarget[i].localPosition = newLocalPos;
				}
				
				if(LerpRotation)
				{
					LerpTarget[i].localRotation  = newLocalRot;
				}
				
				if(LerpScale)
				{
					LerpTarget[i].localScale = newScale;
				}
			}
		}
		else
		{
			
			Vector3 newPos = Vector3.Lerp(Start.position, End.position, tValue);
			Quaternion newRot = Quaternion.Lerp(Start.rotation, End.rotation, tValue);
			
			for(int i=0; i < LerpTarget.Count; ++i)
			{
				if(LerpPosition)
				{
					LerpTarget[i].position = newPos;
				}
				
				if(LerpRotation)
				{
					LerpTarget[i].rotation  = newRot;
				}
				
				if(LerpScale)
				{
					// World mode still writes local scale, using the blended local scales of Start
					// and End.
					LerpTarget[i].localScale = newScale;
				}
			}

		}
		
		_doneInit = true;
		return true;
	}
}
