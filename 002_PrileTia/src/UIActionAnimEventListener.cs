/*
 * Relays animation events from an AnimEventListener to delegate lists. Start and end events fire
 * when the animation name equals AnimStartName or AnimEndName, sound events fire when the name is
 * in AnimSoundName, and camera-shake events always fire. Unless ListenToAll is set, each handler
 * ignores events from senders other than the assigned listener. Each handler fills OutputParameter
 * with a DATASET before running its list. StartListen runs on enable when StartListenOnEnable is
 * set, and StopListen runs on disable and destroy.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Anim事件监听
/// </summary>
public class UIActionAnimEventListener : UINode
{
   

    public AnimEventListener AnimEventListener;
    public bool ListenToAll;

    public string AnimStartName;
    public string AnimEndName;
    public bool ListenToAnimStart;
    public bool ListenToAnimEnd;
    public bool ListenToCamShake;
    public bool ListenToAnimSound;

    [HideInInspector]
    public List<UIEventDelegate> OnAnimStartEventDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> OnAnimEndEventDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> OnCamShakeEventDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> OnAnimSoundEventDelegateList = new List<UIEventDelegate>();


    public bool StartListenOnEnable = true;

    //animSound Name的List
    public List<string> AnimSoundName = new List<string>();

    /// <summary>
    /// Record which handlers StartListen attached, so StopListen removes only those even if the
    /// public ListenTo switches have changed since.
    /// </summary>
    private bool _listeningToAnimStart;
    private bool _listeningToAnimEnd;
    private bool _listeningToCamShake;
    private bool _listeningToAnimSound;

    protected override void _onEnable()
    {
        if (StartListenOnEnable)
        {
            StartListen();
        }
    }

    protected override void _onDisable()
    {
        StopListen();
    }

    protected override void _onDestroy()
    {
        StopListen();
    }

    public void StartListen()
    {
        // Subscribes when an AnimEventListener is assigned or ListenToAll is set; each enabled
        // ListenTo switch adds one handler and sets its flag.
        if (ListenToAll || AnimEventListener != null)
        {
            if (ListenToAnimStart)
            {
                AnimEventListener.AnimStartEvent += _animStartEvent;
                _listeningToAnimStart = true;
            }

            if (ListenToAnimEnd)
            {
                AnimEventListener.AnimEndEvent += _animEndEvent;
                _listeningToAnimEnd = true;
            }

            if (ListenToCamShake)
            {
                AnimEventListener.AnimCamShakeEvent += _camShakeEvent;
                _listeningToCamShake = true;
            }

            if (ListenToAnimSound)
            {
                AnimEventListener.AnimSoundEvent += _animSoundEvent;
                _listeningToAnimSound = true;
            }
        }
    }

    public void StopListen()
    {
        if (_listeningToAnimStart)
        {
            AnimEventListener.AnimStartEvent -= _animStartEvent;
        }

        if (_listeningToAnimEnd)
        {
            AnimEventListener.AnimEndEvent -= _animEndEvent;
        }

        if (_listeningToCamShake)
        {
            AnimEventListener.AnimCamShakeEvent -= _camShakeEvent;
        }

        if (_listeningToAnimSound)
        {
            AnimEventListener.AnimSoundEvent -= _animSoundEvent;
        }
    }

    private void _animStartEvent(AnimEventListener sender, object parm)
    {
        if (!ListenToAll && sender != AnimEventListener)
            return;

        // A null parm gives a null name, which never equals a non-empty AnimStartName; a
        // non-string parm makes this cast throw.
        string name = (string)parm;

        // An empty AnimStartName disables this event. For example, with AnimStartName "Attack",
        // only a start event named "Attack" runs the delegates, and OutputParameter holds animname
        // = "Attack".
        if (!string.IsNullOrEmpty(AnimStartName) && AnimStartName == name)
        {
            DATASET ds = new DATASET();
            ds.Add("animname", name);
            OutputParameter = ds;
            UIEventDelegate.Execute(OnAnimStartEventDelegateList);
        }
    }

    private void _animEndEvent(AnimEventListener sender, object parm)
    {
        if (!ListenToAll && sender != AnimEventListener)
            return;

        string name = (string)parm;

        if (!string.IsNullOrEmpty(AnimEndName) && AnimEndName == name)
        {
            DATASET ds = new DATASET();
            ds.Add("animname", name);
            OutputParameter = ds;
            UIEventDelegate.Execute(OnAnimEndEventDelegateList);
        }
    }
    private void _animSoundEvent(AnimEventListener sender, object parm)
    {
        if (!ListenToAll && sender != AnimEventListener)
            return;
        string name = (string)parm;
        // Matches any listed name: with AnimSoundName holding "step" and "jump", a "jump" event
        // runs the sound delegates, while an empty list ignores every sound event.
        if (AnimSoundName.Count > 0 && AnimSoundName.Contains(name))
        {
            DATASET ds = new DATASET();
            ds.Add("animname", name);
            OutputParameter = ds;
            UIEventDelegate.Execute(OnAnimSoundEventDelegateList);
        }
    }

    private void _camShakeEvent(AnimEventListener sender, object parm)
    {
        if (!ListenToAll && sender != AnimEventListener)
            return;

        // Only an object array with at least two elements fills OutputParameter. For example, {2,
        // 0.5} gives intensity 2 and decay 0.5; otherwise OutputParameter keeps its previous
        // value.
        if (parm != null && parm is object[])
        {
            object[] args = (object[])parm;

            if (args.Length > 1)
            {
                DATASET ds = new DATASET();
                ds.Add("intensity", System.Convert.ToSingle(args[0]));
                ds.Add("decay", System.Convert.ToSingle(args[1]));
                OutputParameter = ds;
            }
        }

        // The shake delegates run for every accepted shake event, whether or not parameters were
        // read.
        UIEventDelegate.Execute(OnCamShakeEventDelegateList);
    }
}
