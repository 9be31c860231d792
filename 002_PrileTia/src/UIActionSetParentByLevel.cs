/*
 * Moves Obj under the ancestor Level steps above it, e.g. Level 2 makes its grandparent its direct
 * parent, with optional local resets and layer copy.
 */
using UnityEngine;

public class UIActionSetParentByLevel : UIAction
{
	public bool SetPosToHolder;
	public bool SetRotationToHolder;
	public bool SetScaleToHolder;
	public bool SetLayerToHolder;
	public int Level;
	public Transform Obj;
	
	protected override bool _onInit (object data)
	{
		if(Obj == null)
		{
			return false;
		}
		
		Transform holder = null;
		
		Transform iterator = Obj;
		// A Level of 0 or less leaves the holder null, so init fails.
		if(Level > 0)
		{
			for(int i = 0 ; i < Level; ++i)
			{
				iterator = iterator.parent;
				if(iterator == null)
				{
					// A shorter parent chain ends at null, which also fails init.
					break;
				}
			}
			
			holder = iterator;

		}
		
		if(holder == null)
		{
			return false;
		}
		
		// Reparenting keeps the world pose until the optional resets below.
		Obj.parent = holder;
		if(SetPosToHolder)
		{
			Obj.localPosition = Vector3.zero;
		}
		
		if(SetRotationToHolder)
		{
			Obj.localRotation = Quaternion.identity;
		}
		
		if(SetScaleToHolder)
		{
			Obj.localScale = Vector3.one;
		}
		
		if(SetLayerToHolder)
		{
			Helper.SetTransformHierarchyLayer(Obj, holder.gameObject.layer);
		}
				
		return true;
	}
}
