/*
 * Shows a floating number with a colour and scale at Postion's world position, or at this object's
 * position when none is set.
 */
using UnityEngine;

using Holoville.HOTween.Core;

internal class UIActionSetText : UIAction {
	public Transform Postion;
	public Color Color;
	public int value;
	public float ScaleMultiplier = 1;
		
	public void SetText()
	{
		if(Postion == null)
		{
			Postion = this.gameObject.transform;
		}
		FloatingText.SetText(value, Postion.position, Color, ScaleMultiplier);
	}
}
