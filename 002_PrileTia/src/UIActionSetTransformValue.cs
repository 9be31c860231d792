/*
 * Writes a fixed position, Euler rotation and scale to every listed transform, in local or world
 * space.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionSetTransformValue : UIAction
{
	public Vector3 Position = Vector3.zero;
	public Vector3 Rotation = Vector3.zero;
	public Vector3 Scale = Vector3.one;
	public bool IsLocal = true;
	
	public List<Transform> Transforms = new List<Transform>();
	
	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
			return false;
		
		if(IsLocal)
		{
			for(int i = 0; i < Transforms.Count; ++i)
			{
				Transforms[i].localPosition = Position;
				// The Euler angles are in degrees, e.g. (0, 90, 0) turns the transform a quarter
				// turn about Y.
				Transforms[i].localRotation = Quaternion.Euler(Rotation);
				Transforms[i].localScale = Scale;
			}
		}
		else
		{
			for(int i = 0; i < Transforms.Count; ++i)
			{
				Transforms[i].position = Position;
				Transforms[i].rotation= Quaternion.Euler(Rotation);
				// Scale is always set locally, because Unity exposes world scale only as read-only
				// lossyScale.
				Transforms[i].localScale = Scale;
			}
		}
		
		_doneInit = true;
		return true;
	}
}
