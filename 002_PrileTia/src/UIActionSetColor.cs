using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween.Core;
/// <summary>
/// This will modify same property (generally "colors") in the target objects
/// </summary>
public class UIActionSetColor : UIAction
{
	public Color Color;
	public List<UISprite> Sprites = new List<UISprite>();
	public List<UILabel> Labels = new List<UILabel>();
	
	/// <summary>
	/// Applies one colour to every listed sprite and label.
	/// </summary>
	protected override bool _onInit (object parm)
	{
		for(int i = 0; i < Sprites.Count; ++i)
		{
			Sprites[i].color = Color;
		}
		
		for(int i = 0; i < Labels.Count; ++i)
		{
			Labels[i].color = Color;
		}
		return true;
	}
}
