/*
 * Toggles BlinkObj's active state every Interval seconds. A reusable HOTween sequence tweens
 * TweenProp from 0 to 1, and on completion it flips the object and restarts itself. No sequence is
 * built when BlinkObj is this component's own object.
 */
using UnityEngine;
using Holoville.HOTween;


public class FX_Blink : MonoBehaviour
{
	public GameObject BlinkObj;
	public float Interval = 1.0f;
	
	/// <summary>
	/// Tweened only as a timer; HOTween finds it by the name "TweenProp", so renaming it breaks the
	/// tween.
	/// </summary>
	[HideInInspector()]
	public float TweenProp;
	private Sequence _seq;
	
	
	void Awake()
	{
		if(BlinkObj != gameObject)
		{
			_seq = new Sequence();
			// Keeping the sequence alive after completion lets _onSeqDone restart it.
			_seq.autoKillOnComplete = false;
			_seq.Insert(0.0f, HOTween.To(this, Interval, new TweenParms()
				.Prop("TweenProp", 1.0f)
				.OnComplete(_onSeqDone)
				.Ease(EaseType.Linear)
				));
			_seq.Play();
		}
	}
	
	
	
	void OnDestroy()
	{
		if(_seq != null)
		{
			_seq.Kill();
		}
	}
	
	
	
	
	/// <summary>
	/// Flips visibility and replays the same sequence, so the tween runs again for another
	/// Interval.
	/// </summary>
	void _onSeqDone()
	{
		if(BlinkObj != null)
		{
			BlinkObj.SetActive(!BlinkObj.activeInHierarchy);
		}
		
		_seq.Restart();
		_seq.Play();
	}
	
}
