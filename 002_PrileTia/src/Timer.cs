/*
 * Counts TimerVal down linearly to zero with a HOTween Sequence. On each tween update it calls
 * UpdateCallback with the current value. On completion End calls CompleteCallback, then restarts,
 * destroys, or just marks the timer stopped. The constructor subscribes to
 * GameManager.GamePauseEvent and builds the sequence but does not play it, so Start or
 * StartWithOffset must follow. Destroy unsubscribes and kills the sequence.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class Timer
{
    public Action<float> UpdateCallback = null;
    public Action<Timer> CompleteCallback = null;
    public float Length;

    private bool _timerStarted;
    private bool _repeat;
    private bool _destroyOnDone;
    private Sequence _timerSeq = null;

    public float TimerVal;

    public Timer(float length, bool repeat, float offset, bool destroyOnDone, Action<Timer> completeCallback, Action<float> updateCallback = null)
    {
        GameManager.GamePauseEvent += PauseEvent;
        UpdateCallback = updateCallback;
        CompleteCallback = completeCallback;
        Length = length;
        TimerVal = Length;
        _repeat = repeat;
        _destroyOnDone = destroyOnDone;
        _timerStarted = false;
        SetTimer(length, _repeat, offset);
    }

    public bool IsActive
    {
        get { return _timerSeq != null && _timerStarted; }
    }
    
    public void SetTimer(float length, bool repeat, float offset = 0)
    {
        _initTimer(length, repeat, offset);
    }

    public void Start()
    {
        if (_timerSeq != null)        
        {
            _timerSeq.Play();
            _timerStarted = true;
        }
    }

    public void StartWithOffset(float offset)
    {
        SetTimer(Length, _repeat, offset);
        Start();
    }

    public void Restart()
    {
        TimerVal = Length;
        if (_timerSeq != null)
        {
            _timerSeq.Complete();
            // Complete can trigger End through OnComplete, and End may call Destroy, which sets
            // the sequence to null; this check catches that case.
            if (_timerSeq == null)
            {
                return;
            }
            // A sequence built with an offset is shorter than Length. For example, Length 5
            // started with offset 2 gives a 2 second sequence, so Restart rebuilds a full 5 second
            // one.
            if (_timerSeq.duration != Length)
            {
                SetTimer(Length, _repeat);
            }
            else
            {
                _timerSeq.Restart();
            }
            _timerSeq.Play();
            _timerStarted = true;
        }
    }

    public void Stop()
    {
        // Rewinding and pausing stops the countdown without running End or CompleteCallback.
        TimerVal = Length;
        if (_timerSeq != null)
        {
            _timerSeq.Rewind();
        }
        _timerStarted = false;
    }

    public void OnUpdate()
    {
        if (UpdateCallback != null)
        {
            if (UpdateCallback.Target == null)
            {
                UpdateCallback(TimerVal);
            }
            else
            {
                UpdateCallback.Invoke(TimerVal);
            }
        }
    }

    public void PauseEvent(object pause)
    {
        // Convert.ToBoolean accepts the boxed event argument, so a bool or a nonzero number pauses
        // the timer.
        Pause(Convert.ToBoolean(pause));
    }

    public void Pause(bool pause)
    {
        if (_timerSeq != null)
        {
            // Only a sequence that has not completed is paused, and on resume only a paused
            // sequence is played.
            if (pause && !_timerSeq.isComplete)
            {
                _timerSeq.Pause();
            }
            else if (!pause && _timerSeq.isPaused)
            {
                _timerSeq.Play();
            }
        }
    }

    public void End()
    {       
        if (CompleteCallback != null)
        {
            if (CompleteCallback.Target == null)
            {
                CompleteCallback(this);
            }
            else
            {
                CompleteCallback.Invoke(this);
            }
        }
        if (_repeat)
        {
            Restart();
            return;
        }
        if (_destroyOnDone)
        {
            Destroy();
        }
        _timerStarted = false;
    }

    public void Destroy()
    {
        GameManager.GamePauseEvent -= PauseEvent;
        if (_timerSeq != null)
        {
            _timerSeq.Kill();
            _timerSeq = null;
        }
        _timerStarted = false;
    }

    private void _initTimer(float length, bool repeat, float offset = 0)
    {
        if (_timerSeq != null)
        {
            _timerSeq.Kill();
            _timerSeq = null;
        }

        // A positive offset becomes both the start value and the tween duration. For example,
        // length 10 with offset 3 runs a 3 second countdown from 3 to 0. An offset of zero or
        // below is ignored.
        TimerVal = Length = length;
        if (offset > 0)
        {
            TimerVal = offset;
        }
        _timerSeq = new Sequence();
        // The sequence is kept after completion so that Restart can replay it. HOTween kills it on
        // completion only for timers set to destroy themselves when done.
        _timerSeq.autoKillOnComplete = _destroyOnDone ? true : false;
        _timerSeq.Insert(0, HOTween.To(this, TimerVal, new TweenParms().Prop("TimerVal", 0).OnUpdate(OnUpdate).OnComplete(End).Ease(EaseType.Linear)));
    }
}
