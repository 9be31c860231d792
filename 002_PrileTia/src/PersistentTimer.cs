/*
 * Records Time.time at construction and reports the seconds elapsed since then, along with the
 * length it was given. Nothing here compares the two.
 */
using UnityEngine;

public class PersistentTimer
{
    protected float _startTime;
    protected float _length;

    public PersistentTimer(float length)
    {
        _length = length;
        _setStartTime();
    }

    public virtual float Elapsed
    {
        get{ return Time.time - _startTime; }
    }

    public float Length
    {
        get{ return _length; }
    }

    protected virtual void _setStartTime()
    {
        _startTime = Time.time;
    }
}
