/*
 * Drives every child Animator together, sending each the same trigger and pausing them all by
 * disabling them.
 */
using UnityEngine;
public class ClientCombo : ClientHero
{
    /// <summary>
    /// Marked new, so it hides the base member of this name.
    /// </summary>
    new Animator[] _animators;

    void Awake()
    {
        _animators = GetComponentsInChildren<Animator>();
    }

    protected override void PlayAnim(string trigger)
    {
        if (_animators == null)
            return;
        foreach (var animator in _animators)
        {
            animator.SetTrigger(trigger);
        }
    }

    protected override void OnPause(object pause)
    {
        // A null pause value converts to false, so the animators resume.
        bool paused = System.Convert.ToBoolean(pause);
        if (_animators == null)
            return;

        foreach (var animator in _animators)
        {
            animator.enabled = !paused;
        }
    }
}
