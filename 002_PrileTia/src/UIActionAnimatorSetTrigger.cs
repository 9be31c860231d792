/*
 * Sets one animator trigger on each listed Animator that is active and enabled, on every Init.
 * _onInit never calls the base, so InitOnce and _doneInit have no effect here.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 리스트에 등록된 애니메이터들 중 활성화된 것에 트리거를 설정한다.
/// </summary>
public class UIActionAnimatorSetTrigger : UIAction
{
    public string AnimName = string.Empty;
	public List<Animator> Animators = new List<Animator>();

    private int _animHash = 0;

    protected override void _onAwake()
    {
        // The name is hashed once at Awake, so changing AnimName afterwards does not change which
        // trigger is set.
        _animHash = Animator.StringToHash(AnimName);
    }

    protected override bool _onInit(object parm)
    {
		for (int i = 0; i < Animators.Count; ++i)
        {
			if (Animators[i].isActiveAndEnabled)
			{
				Animators[i].SetTrigger(_animHash);
			}
        }

        return true;
    }
}
