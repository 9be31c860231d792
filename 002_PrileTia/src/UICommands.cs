/*
 * Base class for command actions. _onDeferredCallback stores the result as OutputParameter, then
 * runs every delegate in CmdDelegateList.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// <para>명령을 실행하는 명령오브젝트</para>
/// </summary>
public class UICommands : UIAction
{
	[HideInInspector]
	public List<UIEventDelegate> CmdDelegateList = new List<UIEventDelegate>();

	protected void _onDeferredCallback(DATASET parm)
	{
		OutputParameter = parm;
		UIEventDelegate.Execute(CmdDelegateList);
	}
}
