/*
 * Base for tweens built as HOTween Sequences. Subclasses fill _seq in _formSequence; this class
 * starts, resets, kills and time-scales it and runs the start, update and done delegate lists.
 * StartTween builds the sequence lazily, and EndTween kills it and clears _seq so the next start
 * rebuilds it. While enabled it follows GameManager time-scale changes.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using DATASET = System.Collections.Generic.Dictionary<string, object>;

public class UITween : UINode
{
    public EaseType EaseType;
    public float Delay;
    public float Duration;
    public bool KillOnComplete;
    public LoopType Loop;
    [HideInInspector]
    public List<UIEventDelegate> TweenStartDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> TweenUpdateDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> TweenDoneDelegateList = new List<UIEventDelegate>();

    protected Sequence _seq;

    public string TweenPropertyName = string.Empty;
    public int NumberOfLoops = 1;

    protected override void _onEnable()
    {
        // Subscribed on enable and removed on disable, so disabled tweens ignore time-scale
        // changes.
        GameManager.TimeScaleChangeEvent += _onTimeScaleChange;
    }

    protected override void _onDisable()
    {
        GameManager.TimeScaleChangeEvent -= _onTimeScaleChange;
    }

    protected override void _onDestroy()
    {
        if (_seq != null)
        {
            _seq.Kill();
        }
    }

    /// <summary>
    /// A value of 1 equals 100% speed, a value of 0.5 equals 50% speed, etc
    /// </summary>
    /// <param name="timeScale">
    /// A <see cref="System.Single"/>
    /// </param>
    protected virtual void _onTimeScaleChange(float timeScale)
    {
        if (_seq != null)
        {
            _seq.timeScale = timeScale;
        }
    }

    public virtual void ResetTween()
    {
        EndTween();

        // With no property name no sequence is rebuilt and the tween stays ended.
        if (string.IsNullOrEmpty(TweenPropertyName))
        {
            return;
        }

        _formSequence();
    }

    public void StartTween()
    {
        // Runs before the sequence is built on first start, so subclasses can set values
        // _formSequence reads.
        _onStartTween();

        if (_seq == null)
        {
            _formSequence();
        }

        if (_seq != null)
        {
            // A finished sequence is restarted from its beginning before playing.
            if (_seq.isComplete)
            {
                _seq.Restart();
            }
            _seq.Play();
            // Start delegates run only when a sequence exists.
            UIEventDelegate.Execute(TweenStartDelegateList);
        }
    }

    public void EndTween()
    {
        _onEndTween();

        //ensure to kill the sequence
        if (_seq != null)
        {
            _seq.Kill();
            _seq = null;
        }
    }

    protected void _tweenUpdate()
    {
        _onUpdateTween();
        UIEventDelegate.Execute(TweenUpdateDelegateList);
    }

    protected void _tweenDone()
    {
        // Subclasses pass this as the completion callback of every inserted tween, so it runs once
        // per target and the done delegates fire each time.
        if (KillOnComplete && _seq != null)
        {
            _seq.Kill();
            _seq = null;
        }
        UIEventDelegate.Execute(TweenDoneDelegateList);
    }
    protected virtual void _formSequence() { }
    protected virtual void _onStartTween() { }
    protected virtual void _onUpdateTween() { }
    protected virtual void _onEndTween() { }
}
