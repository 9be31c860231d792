using UnityEngine;

using Holoville.HOTween;

/// <summary>
/// This is used to adjust the panel (scrollview) size based on 'client resolution'
/// </summary>
public class UIActionSetScrollViewSize : UIAction {
	
	public UIScrollView ScrollView;
	
	public float WidthFactor = 1f;
	public float HeightFactor = 1f;
	
	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
			return false;
		
		if(ScrollView != null)
		{
			// The panel rect is centred at 0,0 and sized as a fraction of the screen.
			ScrollView.panel.SetRect(0, 0, UIManager.ScreenSize[0] * WidthFactor, UIManager.ScreenSize[1] * HeightFactor);
		}
		
		_doneInit = true;
		return true;
	}
}
