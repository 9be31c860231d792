/*
 * Starts a camera colour fade through FX_CameraFade. When the fade completes, it removes the
 * overlay if KillOnDone is set, then runs the done delegates. RemoveOverlay clears the overlay at
 * once when FadeDelay is zero or less; otherwise it waits FadeDelay seconds first.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class UIActionCamFade : UIAction
{
    public float FadeDuration = 0;
    public float FadeDelay = 0;

    public Color FadeColor = Color.black;

    public bool IsFadeIn = false;
    
    [HideInInspector]
    public List<UIEventDelegate> OnCamFadeDoneEventDelegateList = new List<UIEventDelegate>();
    public bool KillOnDone = false;
	public void StartFade()
    {
        FX_CameraFade.StartAlphaFade(FadeColor, IsFadeIn, FadeDuration, FadeDelay, _doneFade);
    }

	public void RemoveOverlay()
	{
		if (FadeDelay <= 0f)
		{
			FX_CameraFade.RemoveOverlay();
		}
		else
		{
			// FadeDuration doubles as the tween target here: HOTween moves it from 1 to 0 over
			// FadeDelay seconds only to get a delayed OnComplete, so afterwards the field holds 0
			// and a later StartFade uses that as its duration.
			FadeDuration = 1;
			Sequence s = new Sequence();
			s.autoKillOnComplete = true;
			s.Insert(0f, HOTween.To(this, FadeDelay, new TweenParms().Prop("FadeDuration", 0).OnComplete(_removeOverlayDelay).Ease(EaseType.Linear)));
			s.Play();
		}
	}

    private void _doneFade()
    {
		if (KillOnDone)
		{
			FX_CameraFade.RemoveOverlay();
		}

		// Delegates run after the overlay removal, so handlers see the overlay already gone when
		// KillOnDone is set.
		UIEventDelegate.Execute(OnCamFadeDoneEventDelegateList);
    }

	private void _removeOverlayDelay()
	{
		FX_CameraFade.RemoveOverlay();
	}
}
