/*
 * Runs a two-colour camera flash through FX_CameraFade. On completion it stops the coroutine named
 * "Flash" on the fade instance, removes the overlay if KillOnDone is set, and then runs the done
 * delegates.
 */
using System.Collections.Generic;

using UnityEngine;

public class UIActionCamFadeFlash : UIAction
{
    public float Duration;
    public float Internal;
    public UnityEngine.Color FirstColor = UnityEngine.Color.black;
    public UnityEngine.Color SecondColor = UnityEngine.Color.black;
    public bool KillOnDone = false;

    [HideInInspector]
    public List<UIEventDelegate> OnCamFadeDoneEventDelegateList = new List<UIEventDelegate>();

    public void StartFade()
    {
        // Internal is passed before Duration, matching the argument order FX_CameraFade.Flash
        // takes.
        FX_CameraFade.Flash(FirstColor, SecondColor, Internal, Duration, _doneFade);
    }

    private void _doneFade()
    {
        // Stopping by name only affects a coroutine that was started by the string name "Flash" on
        // this same instance.
        FX_CameraFade.instance.StopCoroutine("Flash");
        if (KillOnDone)
        {
            FX_CameraFade.RemoveOverlay();
        }
        UIEventDelegate.Execute(OnCamFadeDoneEventDelegateList);
    }
}
