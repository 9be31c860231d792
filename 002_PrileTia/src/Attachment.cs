/*
 * Keeps the Animators under an attachment in step with the entity it is attached to: after
 * SetHost, each animation trigger the host announces is fired on every Animator, and each time
 * scale change sets their speed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Attachment : MonoBehaviour
{
    protected EntityCustomizable _host;
    protected List<Animator> _animators = new List<Animator>();
    void Awake()
    {
        _animators.AddRange(GetComponentsInChildren<Animator>());
    }

    /// <summary>
    /// Subscriptions to the static events are added and removed in pairs so a disabled or destroyed
    /// attachment stops receiving them.
    /// </summary>
    void OnEnable()
    {
        EntityCustomizable.EntityAnimChange += _onAnimChange;
        GameManager.TimeScaleChangeEvent += _onTimeScaleChange;
    }

    void OnDisable()
    {
        EntityCustomizable.EntityAnimChange -= _onAnimChange;
        GameManager.TimeScaleChangeEvent -= _onTimeScaleChange;
    }

    public void SetHost(EntityCustomizable host)
    {
        _host = host;
    }

    protected void _onAnimChange(EntityCustomizable sender, object parm)
    {
        if (_host == null)
        {
            return;
        }
        // Events from other entities are ignored; the name is hashed once and fired as a trigger
        // on each Animator.
        if (sender == _host)
        {
            string str = (string)parm;
            if (!string.IsNullOrEmpty(str))
            {
                int hash = Animator.StringToHash(str);
                for(int i=0; i<_animators.Count; i++)
                {
                    _animators[i].SetTrigger(hash);
                }
            }
        }
    }

    protected void _onTimeScaleChange(float timeScale)
    {
        for(int i=0; i<_animators.Count; i++)
        {
            _animators[i].speed = timeScale;
        }
    }
}
