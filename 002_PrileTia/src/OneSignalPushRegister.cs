/*
 * On Start, initializes OneSignal push notifications with the configured app ID and project
 * number, and logs each incoming notification's message through Debug.LogError.
 */
using UnityEngine;
using System.Collections.Generic;

public class OneSignalPushRegister : MonoBehaviour {

	const string OneSignalApiKey = "YOUR_ONESIGNAL_APP_ID";

	const string AndroidProjectNumber = "YOUR_GOOGLE_PROJECT_NUMBER";

	// Use this for initialization
	void Start () {
		
		OneSignal.Init (OneSignalApiKey, AndroidProjectNumber, HandleNotification);
	
	}
	
	private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive) {
		Debug.LogError("got notification: " + message);
	}
}
