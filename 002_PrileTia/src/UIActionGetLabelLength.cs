using UnityEngine;

/// <summary>
/// Has no behaviour beyond what UIAction provides.
/// </summary>
public class UIActionGetLabelLength : UIAction {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
