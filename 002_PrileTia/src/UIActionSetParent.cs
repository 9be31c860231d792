/*
 * Reparents each game object in the input DATASET's "result" list under ObjHolder. It can also
 * reset local position, rotation and scale and copy the holder's layer through each hierarchy.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionSetParent : UIAction
{
	public Transform ObjHolder;
	public bool SetPosToHolder;
	public bool SetRotationToHolder;
	public bool SetScaleToHolder;
	public bool SetLayerToHolder;
	
	protected override bool _onInit (object data)
	{
		// Without a holder, init fails.
		if(ObjHolder == null)
		{
			return false;
		}
		
		if(data != null && data is DATASET)
		{
			DATASET ds = (DATASET)data;
			if(ds != null)
			{
				List<GameObject> objs = (List<GameObject>)ds["result"];
				for(int i = 0; i < objs.Count; ++i)
				{
					// Setting parent keeps the world pose, so the local resets below are what snap
					// the object onto the holder.
					objs[i].transform.parent = ObjHolder;
					if(SetPosToHolder)
					{
						objs[i].transform.localPosition = Vector3.zero;
					}
					
					if(SetRotationToHolder)
					{
						objs[i].transform.localRotation = Quaternion.identity;
					}
					
					if(SetScaleToHolder)
					{
						objs[i].transform.localScale = Vector3.one;
					}
					
					if(SetLayerToHolder)
					{
						// The layer is applied to the object and all of its children.
						Helper.SetTransformHierarchyLayer(objs[i].transform, ObjHolder.gameObject.layer);
					}
				}
			}
		}
				
		return true;
	}
}
