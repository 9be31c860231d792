/*
 * A base action that can run Init from _onStart when InitOnStart is set. With InitOnce set,
 * _onInit returns false on every call after the first.
 */
using UnityEngine;

using DG.Tweening;

/// <summary>
/// <para>액션 오브젝트</para>
/// </summary>
public class UIAction : UINode
{
	public bool InitOnStart = false;
	public bool InitOnce = false;

	protected bool _doneInit = false;

	protected override void _onStart()
	{
		if (InitOnStart)
		{
			Init(InputParameter);
		}
	}

	protected override bool _onInit(object parm)
	{
		if (InitOnce && _doneInit) return false;

		_doneInit = true;
        
		return true;
	}
}
