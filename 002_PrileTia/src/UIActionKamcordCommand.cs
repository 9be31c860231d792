using UnityEngine;

public class UIActionKamcordCommand : UICommands {

	public UIActionKamcordCommand() {
	}
	
	public void ShowView () {
#if UNITY_ANDROID
		Kamcord.ShowView();
#endif
	}
	
	public void StartRecord () {
#if UNITY_ANDROID
		Kamcord.StartRecord();
#endif
	}
	
	public void Resume () {
#if UNITY_ANDROID
		Kamcord.Resume();
#endif
	}
	
	public void Pause () {
#if UNITY_ANDROID
		Kamcord.Pause();
#endif
	}
	
	public void StopRecord () {
#if UNITY_ANDROID
		Kamcord.StopRecord();
#endif
	}

}
