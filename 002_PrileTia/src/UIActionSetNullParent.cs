/*
 * On init, detaches ObjHolder from its parent and moves it to the scene root.
 */
using UnityEngine;

using Holoville.HOTween;

public class UIActionSetNullParent : UIAction {

	public Transform ObjHolder;

	protected override bool _onInit (object data)
	{
		ObjHolder.parent = null;
		return true;
	}
}
