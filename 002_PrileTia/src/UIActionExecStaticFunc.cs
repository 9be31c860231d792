/*
 * Fixes the reflection target to UIActionManager, so methods are looked up on that class by name.
 */
using UnityEngine;

public class UIActionExecStaticFunc : UIActionExec 
{
	protected override void _onAwake()
	{	
		classType = typeof(UIActionManager);
	}
}
