/*
 * Tints this object's materials with the skin color.
 */
using UnityEngine;


public class CustomSkin : CustomPartBase
{
	
	protected override void _onSkinColorChange(object[] parm)
	{
		Color c = (Color) parm[0];
		_setMaterialColor(c);
	}
}
