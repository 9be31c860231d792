/*
 * Tints this object's materials with the overall color.
 */
using UnityEngine;


public class CustomColor : CustomPartBase
{
	
	protected override void _onColorChange(object[] parm)
	{
		Color c = (Color) parm[0];
		_setMaterialColor(c);
	}
	
}
