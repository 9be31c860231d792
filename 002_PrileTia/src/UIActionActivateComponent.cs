/*
 * Turns every listed MonoBehaviour on or off together, in list order, without touching the
 * GameObjects they sit on.
 */
using System.Collections.Generic;

using UnityEngine;

public class UIActionActivateComponent : UIAction
{
	public List<MonoBehaviour> Components = new List<MonoBehaviour>();

	public void EnableComponent()
	{
		for (int i = 0; i < Components.Count; ++i)
		{
			Components[i].enabled = true;
		}
	}

	public void DisableComponent()
	{
		for (int i = 0; i < Components.Count; ++i)
		{
			Components[i].enabled = false;
		}
	}
}
