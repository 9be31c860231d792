/*
 * Relays animation callbacks on a GameObject to static events that any code can subscribe to. Each
 * private handler forwards its one argument with this listener as sender. The events are shared by
 * every instance, so the sender is how subscribers tell which object fired. The camera-shake
 * handler first parses a comma-separated string into two floats and then raises its event.
 */
using UnityEngine;

public class AnimEventListener : MonoBehaviour {
	public delegate void AnimEventHandler(AnimEventListener sender, object parm);

	public static event AnimEventHandler AnimStartEvent;
	public static event AnimEventHandler AnimEndEvent;
	public static event AnimEventHandler AnimPreHitEvent;
	public static event AnimEventHandler AnimHitStartEvent;
	public static event AnimEventHandler AnimHitEndEvent;
	public static event AnimEventHandler AnimCamShakeEvent;
	public static event AnimEventHandler AnimSoundEvent;

	public Entity Owner;

	/// Use this for initialization
	void Awake () {
		// If Owner is not assigned, it falls back to an Entity on the same GameObject, and stays
		// null if there is none.
		if(Owner == null){
			Owner = GetComponent<Entity>();
		}
	}
	
	/// <summary>
	/// No handler is called from within this class. Each one checks for subscribers first, because
	/// raising an event with none attached would throw.
	/// </summary>
	private void _animStartEvent(string animName){ if(AnimStartEvent!=null){ AnimStartEvent(this, animName); } }
	
	private void _animEndEvent(string animName){ if(AnimEndEvent!=null){ AnimEndEvent(this, animName); } }
	
	private void _animPreHitEvent(float timeToHit){ if(AnimPreHitEvent!=null){ AnimPreHitEvent(this, timeToHit); } }
	
	private void _animHitStartEvent(int type){
		if(AnimHitStartEvent!=null){ AnimHitStartEvent(this, type); }
	}
	
	private void _animHitEndEvent(int type){
		if(AnimHitEndEvent!=null){ AnimHitEndEvent(this, type); }
	}
	
	private void _animSoundEvent(string animName){ if(AnimSoundEvent!=null){ AnimSoundEvent(this, animName); } }
	
	private void _animCamShakeEvent(string val){
		float shakeTimeOffset = 1;
		float shakeAmplitude = 1;
		// For example "0.5, 2" gives amplitude 0.5 and time offset 2. A null, empty or
		// single-value string keeps both at 1, and parts after the second are ignored.
		if(!string.IsNullOrEmpty(val)){
			string[] vals = val.Split(',');
			if(vals.Length > 1){
				shakeAmplitude = System.Convert.ToSingle(vals[0].Trim()); 
				shakeTimeOffset = System.Convert.ToSingle(vals[1].Trim()); 
			}
		}
		
		
		// The payload is an object array with amplitude first and time offset second.
		if(AnimCamShakeEvent != null){ AnimCamShakeEvent(this, new object[]{shakeAmplitude, shakeTimeOffset}); }
	}
}
