/*
 * Builds a new dataset that copies selected input values under new keys: the value at each entry's
 * Key is written under its OutputKey.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UIDataChangeKeySerialize 
{
	public string OutputKey;
	public string Key;

	/// <summary>
	/// An entry counts as empty when it has no OutputKey; a blank Key is still checked against the
	/// input.
	/// </summary>
	public bool isEmpty()
	{
		return string.IsNullOrEmpty(OutputKey);
	}
}

public class UIDataChangeKey : UINode
{
	public bool InitOnce = false;
	private bool _doneInit = false;

	public List<UIDataChangeKeySerialize> Data = new List<UIDataChangeKeySerialize>();
	public bool InitOnStart = true;

	protected override void _onStart ()
	{
		if(InitOnStart)
			Init(null);	
	}

	protected override bool _onInit (object parm)
	{
		// Once a dataset input has been handled with InitOnce set, later inits are refused.
		if(InitOnce && _doneInit)
			return false;

		// Input that is not a dataset leaves the previous output in place and does not count as
		// the first init.
		if(parm != null && parm is DATASET)
		{
			DATASET inputData = (DATASET)parm;
			DATASET outputData = new DATASET();
			for(int i=0; i<Data.Count; ++i)
			{
				// Input keys that are absent are skipped, so the output can hold fewer keys than
				// Data has entries.
				if(!Data[i].isEmpty() && inputData.ContainsKey(Data[i].Key))
				{
					outputData.Add(Data[i].OutputKey, inputData[Data[i].Key]);
				}
			}
			OutputParameter = outputData;
			_doneInit = true;
		}

		return true;
	}
	
	public void SetEmpty()
	{
		Data.Clear();
		OutputParameter = null;
	}
}
