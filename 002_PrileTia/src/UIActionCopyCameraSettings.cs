/*
 * Copies the chosen properties of CamToCopy onto every camera in CamList, once at init and again
 * each update when CopyPerUpdate is set. Each Copy flag is checked on its own, so any mix of
 * properties can be mirrored.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionCopyCameraSettings : UIAction 
{
	public Camera					CamToCopy;
	
	public List<Camera>				CamList		= new List<Camera>();
	
	public bool						CopyPerUpdate;
	public bool						CopyFOV;
	public bool						CopyFarClip;
	public bool						CopyNearClip;
	public bool						CopyAspect;
	public bool						CopyDepth;
	public bool						CopyOrthoSize;
	
	protected override bool _onInit (object data)
	{	
		// With InitOnce set, a second init returns false and copies nothing.
		if(InitOnce && _doneInit)
			return false;
		
		_doCopy();
		
		_doneInit = true;
		return true;
	}
	protected override void _onUpdate ()
	{
		if(CopyPerUpdate)
			_doCopy();
	}
	
	private void _doCopy()
	{
		// Without a source camera nothing is copied. CamList entries must be non-null whenever any
		// Copy flag is set.
		if(CamToCopy == null)
			return;
		
		for(int i = 0; i < CamList.Count; i++)
		{
			if(CopyAspect)
				CamList[i].aspect = CamToCopy.aspect;
			if(CopyDepth)
				CamList[i].depth = CamToCopy.depth;
			if(CopyFarClip)
				CamList[i].farClipPlane = CamToCopy.farClipPlane;
			if(CopyFOV)
				CamList[i].fieldOfView = CamToCopy.fieldOfView;
			if(CopyNearClip)
				CamList[i].nearClipPlane = CamToCopy.nearClipPlane;
			if(CopyOrthoSize)
				CamList[i].orthographicSize = CamToCopy.orthographicSize;
		}
	}
}
