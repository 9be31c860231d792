/*
 * Applies clear flags, culling mask, depth, field of view, orthographic size and clip planes to
 * the cameras in the "result" list of an input DATASET. Lens properties with a positive change
 * duration are tweened linearly in one HOTween Sequence; all other properties are set at once. A
 * running sequence is killed when the component is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UIActionSetCamProperty : UIAction 
{
	public LayerMask CullingMasks;
	public CameraClearFlags ClearFlag = CameraClearFlags.Depth;
	public float CamDepth;
	public bool SetClearFlag;
	public bool SetCullingMask;
	public bool SetDepth; 
	
	public bool SetFOV;
	public bool SetOrthoSize;
	public bool SetNearClip;
	public bool SetFarClip;
	
	public float FOV = 60;
	public float OrthoSize = 1;
	public float NearClip = 1;
	public float FarClip = 1000;
	
	public float FOVChangeDuration;
	public float OrthoSizeChangeDuration;
	public float NearClipChangeDuration;
	public float FarClipChangeDuration;
	/// <summary>
	/// Holds only the sequence from the latest init; _onDestroy kills it.
	/// </summary>
	private Sequence _seq;
	protected override void _onDestroy ()
	{
		if(_seq != null)
		{
			_seq.Kill();
		}
	}
	
	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
			return false;
		
		if(parm != null && parm is DATASET)
		{
			DATASET ds = (DATASET)parm;
			if(ds != null && ds.ContainsKey("result") && ds["result"] is List<Camera>)
			{
				// Cleared so that only tweens from this call are played below.
				_seq = null;
				List<Camera> cams = (List<Camera>)ds["result"];
				if(cams != null && cams.Count > 0)
				{
					// A sequence is made only if some property will tween, so the Insert calls
					// below always have one.
					if(SetFOV && FOVChangeDuration > 0
					   || SetOrthoSize && OrthoSizeChangeDuration > 0
					   || SetNearClip && NearClipChangeDuration > 0
					   || SetFarClip && FarClipChangeDuration > 0)
					{
						_seq = new Sequence();
						
						// The sequence is released once it finishes.
						_seq.autoKillOnComplete = true;
					}
					
					for(int i = 0; i < cams.Count; ++i)
					{
						if(SetClearFlag)
						{
							cams[i].clearFlags = ClearFlag;
						}
						
						if(SetCullingMask)
						{
							// Uses the mask's integer bit value.
							cams[i].cullingMask = CullingMasks.value;
						}
						
						if(SetDepth)
						{
							cams[i].depth = CamDepth;
						}
						
						if(SetFOV)
						{
							if(FOVChangeDuration > 0)
							{
								// Every tween is inserted at time 0, so all run in parallel: FOV
								// over 0.5s and far clip over 2s finish together after 2s.
								_seq.Insert(0, 
									HOTween.To(cams[i], FOVChangeDuration, new TweenParms()
						                    .Prop("fieldOfView", FOV)
						                    .Ease(EaseType.Linear))
								);
							}
							else
							{
								// A zero or negative duration sets the value at once.
								cams[i].fieldOfView = FOV;
							}
						}
						
						if(SetOrthoSize)
						{
							if(OrthoSizeChangeDuration > 0)
							{
								_seq.Insert(0, 
									HOTween.To(cams[i], OrthoSizeChangeDuration, new TweenParms()
						                    .Prop("orthographicSize", OrthoSize)
						                    .Ease(EaseType.Linear))
								);
							}
							else
							{
								cams[i].orthographicSize = OrthoSize;
							}
						}
						
						if(SetNearClip)
						{
							if(NearClipChangeDuration > 0)
							{
								_seq.Insert(0, 
									HOTween.To(cams[i], NearClipChangeDuration, new TweenParms()
						                    .Prop("nearClipPlane", NearClip)
						                    .Ease(EaseType.Linear))
								);
							}
							else
							{
								cams[i].nearClipPlane = NearClip;
							}
						}
						
						if(SetFarClip)
						{
							if(FarClipChangeDuration > 0)
							{
								_seq.Insert(0, 
									HOTween.To(cams[i], FarClipChangeDuration, new TweenParms()
						                    .Prop("farClipPlane", FarClip)
						                    .Ease(EaseType.Linear))
								);
							}
							else
							{
								cams[i].farClipPlane = FarClip;
							}
						}
					}
				}
				
				if(_seq != null)
				{
					_seq.Play();
				}
			}
		}
		
		_doneInit = true;
		return true;
	}
}
