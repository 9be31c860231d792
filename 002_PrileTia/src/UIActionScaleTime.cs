/*
 * Scale moves the game time scale to TimeScale over TimeToReach; Revert sets it back to 1.
 */
using UnityEngine;

public class UIActionScaleTime : UIAction 
{
	public float TimeScale = 1f;
	public float TimeToReach;
	
	public void Scale()
	{
		GameManager.SetTimeScale(TimeScale, TimeToReach);
	}
	
	public void Revert()
	{
		GameManager.SetTimeScale(1f);
	}
}
