/*
 * Outputs a dataset that maps each configured key to the localized string for its Id, fetching it
 * from LanguageManager on each Init.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UIDataSetKeySerialize 
{
	public string Key;
	public int Id;

	public bool isEmpty()
	{
		return string.IsNullOrEmpty(Key);
	}
}

public class UIDataSetKey : UINode
{
	public bool InitOnce = false;
	private bool _doneInit = false;

	public List<UIDataSetKeySerialize> Data = new List<UIDataSetKeySerialize>();
	public bool InitOnStart = true;

	protected override void _onStart ()
	{
		if(InitOnStart)
			Init(null);	
	}

	protected override bool _onInit (object parm)
	{
		if(InitOnce && _doneInit)
			return false;

		DATASET outputData = new DATASET();
		for(int i=0; i<Data.Count; ++i)
		{
			// Blank keys are skipped, and when two entries share a key the first one wins.
			if(!Data[i].isEmpty() && !outputData.ContainsKey(Data[i].Key))
			{
				outputData.Add(Data[i].Key, LanguageManager.GetString(Data[i].Id));
			}
		}

		OutputParameter = outputData;
		_doneInit = true;

		return true;
	}
	
	/// <summary>
	/// After this, the next Init outputs an empty dataset, unless InitOnce has already blocked
	/// further inits.
	/// </summary>
	public void SetEmpty()
	{
		Data.Clear();
		OutputParameter = null;
	}
}
