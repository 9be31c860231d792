using UnityEngine;

using Holoville.HOTween;

/// <summary>
/// This is used to adjust the size of the particle effect based on 'client resolution'
/// Default resolution is 720x1280 or 640x1136
/// </summary>
public class UIActionSetParticleSize : UIAction {

	public ParticleSystem Particle;

	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
			return false;
		if(Particle != null)
		{
			// Scales relative to a 720 screen height, e.g. a height of 1440 halves the size. Each
			// init multiplies again.
			Particle.startSize *= (720f/UIManager.ScreenSize[1]);
		}
		
		_doneInit = true;
		return true;
	}
}
