/*
 * Keeps the latest awakened instance, destroying the previous instance's GameObject.
 */
using UnityEngine;

public class UIActionSingleton : UINode {
	public static UIActionSingleton Instance { get; private set; }
	
	protected override void _onAwake ()
	{
		if (Instance != null) {
			Destroy(Instance.gameObject);
		}
		
		Instance = this;
	}
}
