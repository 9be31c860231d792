/*
 * Captures the full screen into a texture in OnPostRender, the first render of this GameObject's
 * Camera after ScheduleScreenshot enables it, then disables the camera again and passes the
 * texture to AndroidSocialGate for sharing.
 */
using UnityEngine;

public class UIActionTakeScreenshot : UIAction {
	private bool _scheduled;
	private Texture2D _screenshot;
	public Texture2D Screenshot { get { return _screenshot; } }
	
	public void ScheduleScreenshot() { 
		_scheduled = true;
		gameObject.GetComponent<Camera>().enabled = true;
	}
	
	public void OnPostRender() {
		if (_scheduled) {
			_scheduled = false;
			_screenshot = new Texture2D(Screen.width, Screen.height);
			_screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			_screenshot.Apply();
			
			gameObject.GetComponent<Camera>().enabled = false;
			
			AndroidSocialGate.StartShareIntent(string.Empty, string.Empty, _screenshot, string.Empty);
		}
	}
}
