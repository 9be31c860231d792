/*
 * Tints this object's materials with the hair color.
 */
using UnityEngine;


public class CustomHair : CustomPartBase
{
	
	protected override void _onHairColorChange(object[] parm)
	{
		Color c = (Color) parm[0];
		_setMaterialColor(c);
	}
}
