/*
 * Each frame, sizes the underline sprite to the label's printed text size, cut to whole pixels, on
 * the axes enabled by UpdateX and UpdateY.
 */
using UnityEngine;

public class UILabelUnderline : UnityEngine.MonoBehaviour 
{
	public UILabel Label;
	public UISprite Underline;
	public bool UpdateX;
	public bool UpdateY;
	
	void Update()
	{
		if( Label != null && Underline != null)
		{
			Label.UpdateNGUIText();
			Vector2 size = NGUIText.CalculatePrintedSize(Label.text);
			
			if( UpdateX )
				Underline.width = (int)size.x;
			if( UpdateY )
				Underline.height = (int)size.y;
		}
	}
}
