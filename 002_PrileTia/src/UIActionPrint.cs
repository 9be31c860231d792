/*
 * Debug helpers: Print logs Message; PrintData logs the game object's name, then each key and
 * value of a DATASET input.
 */
using UnityEngine;

public class UIActionPrint : UIAction {
	public string Message;
	
	public void Print()
	{
		Debug.Log(Message);
	}
	
	public void PrintData()
	{
		Debug.LogWarning(string.Concat("Printing from ", this.gameObject.ToString()));
		if(InputParameter is DATASET)
		{
			foreach(var item in (InputParameter as DATASET))
			{
				Debug.Log(item.Key + ": " + item.Value);
			}
		}
	}
}
