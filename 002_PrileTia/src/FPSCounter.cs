/*
 * Shows the frame rate from the last frame alone, so a deltaTime of 0.02 shows 50.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour {
	public UILabel FPSLabel;
	
	void Update(){
		int fps = Mathf.RoundToInt(1f/Time.deltaTime);
		FPSLabel.text  = fps.ToString();
	}
}
