/*
 * Makes each transform in TransformList follow the first object in ObjList. It copies position,
 * rotation and scale, or, with ConvertToScreenSpace, places the follower at the target's projected
 * position on the UI canvas. The copy runs once at init, then every update while IsSticky is on,
 * which SetStickyOn and SetStickyOff switch. Init can take a GameObject list from a DATASET under
 * ObjDataKey, and LoadDataAsTarget decides whether that list becomes the target or is added to the
 * followers.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionCopyTransform : UIAction 
{
	public List<GameObject>	ObjList			= new List<GameObject>();
	public List<Transform>	TransformList	= new List<Transform>();
	
	public bool				CopyPosition;
	public bool				CopyRotation;
	public bool				CopyScale;
	public bool				CopyLayer;
	public bool				ConvertToScreenSpace;
	
	public Camera			Cam;
	public bool				UseSpectatorCam;
	
	public bool				IsSticky;
	public string			ObjDataKey		= "result";
	public bool				IncludeSelf		= true;
	
	public bool				IsFixedWidth	= true;
	public float			fixedSize		= 720;
	
	public bool				LoadDataAsTarget = true;
	
	protected override bool _onInit (object data)
	{
		if(data != null && data is DATASET)
		{
			DATASET parm = (DATASET) data;
			
			if(parm != null && parm.ContainsKey(ObjDataKey))
			{
				// The data list replaces ObjList outright; otherwise its objects' transforms are
				// appended to TransformList as followers.
				if(LoadDataAsTarget)
					ObjList = (List<GameObject>) parm[ObjDataKey];
				else
				{
					List<GameObject> tempList = (List<GameObject>) parm[ObjDataKey];
					for(int i = 0; i < tempList.Count; i++)
						TransformList.Add(tempList[i].transform);
				}
			}
		}
		
		// With IncludeSelf, this object's own transform follows too, and the Contains check stops
		// repeated inits from adding it twice.
		if(IncludeSelf && !TransformList.Contains(_transform))
			TransformList.Add(_transform);
		
		if(ObjList != null && ObjList.Count > 0)
		{
			for(int i = 0; i < TransformList.Count; i++)
			{
				if(ConvertToScreenSpace)
				{
					if(UseSpectatorCam)
						Cam = SpectatorManager.SpectatorCam;
					_copyToScreenSpace(TransformList[i], ObjList[0].transform);
				}
				else 
					_copyTransform(TransformList[i], ObjList[0].transform);
				
				// The layer is copied only at init, not in _onUpdate, and is applied to the whole
				// hierarchy under each follower.
				if(CopyLayer)
					Helper.SetTransformHierarchyLayer(TransformList[i], ObjList[0].layer);
			}
		}
		
		_doneInit = true;
		return true;
	}
	protected override void _onUpdate ()
	{
		if(_doneInit && IsSticky && ObjList != null && ObjList.Count > 0)
		{
			for(int i = 0; i < TransformList.Count; i++)
			{
				if(ConvertToScreenSpace)
					_copyToScreenSpace(TransformList[i], ObjList[0].transform);
				else
					_copyTransform(TransformList[i], ObjList[0].transform);
			}
		}
	}
	
	public void SetStickyOn()
	{
		IsSticky = true;
	}
	public void SetStickyOff()
	{
		IsSticky = false;
	}
	
	private void _copyTransform(Transform trans, Transform target)
	{
		if(CopyPosition)
			trans.position = target.position;
		if(CopyRotation)
			trans.rotation = target.rotation;
		if(CopyScale)
			trans.localScale = target.localScale;
	}
	
	private void _copyToScreenSpace(Transform trans, Transform target)
	{
		if(CopyPosition && Cam != null)
		{
			// Viewport coordinates run from 0 to 1, so they are scaled to a canvas of width by
			// height and shifted by half so the centre sits at 0,0; e.g. viewport (0.75, 0.5) on
			// 1280x720 gives (960, 360), then (320, 0).
			Vector3 camCoord = Cam.WorldToViewportPoint(target.position);
			
			float width = UIManager.ScreenSize[0];
			float height = UIManager.ScreenSize[1];
			
			// When IsFixedWidth is false, height is fixedSize and width follows the screen aspect;
			// a 1920x1080 screen with fixedSize 720 gives 1280x720.
			if(!IsFixedWidth)
			{
				float ratio = (float) Screen.width / Screen.height;
				width = fixedSize * ratio;
				height = fixedSize;
			}
			
			Vector3 finalCoord = new Vector3(camCoord.x * width, camCoord.y * height, 0);
			trans.localPosition = new Vector3(finalCoord.x - (width * 0.5f), finalCoord.y - (height * 0.5f), 0);
		}
	}
}
