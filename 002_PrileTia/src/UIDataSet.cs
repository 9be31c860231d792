/*
 * Builds a dataset from key/value pairs set in the inspector plus optional runtime data. _onInit
 * first writes the configured strings, turning language ids into text where flagged. It then
 * writes the runtime data on top, so runtime values win when keys clash. Set, SetByKey and
 * SetByListIndex replace the runtime data, while Append and AppendByKey merge into it. Either
 * takes effect on the next Init.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UIDataSetSerialize 
{
	public string Key;
	public string Value;
	public bool IsProperty;
	public bool IsLanguageKey;

	public bool isEmpty()
	{
		// Entries with a blank key or value are skipped.
		return string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(Value);
	}
}

public class UIDataSet : UINode
{
	public bool InitOnce = false;
	public bool InitOnStart = true;

	public string SetDataKey = "key";
	public int SetDataListIndex = 0;

	public bool OverwriteValue = false;
	
	public List<UIDataSetSerialize> Data = new List<UIDataSetSerialize>();
	
	private DATASET _additionalData;
	private bool _doneInit = false;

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
			// When two entries share a key, the first one wins.
			if(!Data[i].isEmpty() && !outputData.ContainsKey(Data[i].Key))
			{
				outputData.Add(Data[i].Key, Data[i].Value);

				// The configured value is treated as a language id and replaced by its text.
				if(Data[i].IsLanguageKey)
					outputData[Data[i].Key] = _convertToLanguageString(Data[i].Value);
			}
		}

		if(_additionalData != null)
		{
			// Runtime values replace configured values that have the same key.
			foreach(KeyValuePair<string, object> kvp in _additionalData)
			{
				outputData[kvp.Key] = kvp.Value;
			}
		}

		OutputParameter = outputData;
		_doneInit = true;

		return true;
	}

	/// <summary>
	/// Keeps the caller's own dataset instance, so a later Append changes that same dataset. Input
	/// that is not a dataset is ignored and the previous data is kept.
	/// </summary>
	public void Set(object data)
	{
		if(data != null && data is DATASET)
		{
			_additionalData = (DATASET)data;
		}
	}

	public void SetByKey(object data)
	{
		if(data != null && data is DATASET)
		{
			DATASET inputData = (DATASET)data;
			if(inputData.ContainsKey(SetDataKey))
				Set(inputData[SetDataKey]);
		}
	}

	public void SetByListIndex(object data)
	{
		if(data is DATASET)
		{
			// A missing key is only logged; the method then goes on to read that key.
			if(!(data as DATASET).ContainsKey(SetDataKey))
				Debug.LogError("dataset does not contain key "+SetDataKey);

			List<DATASET> list = (data as DATASET)[SetDataKey] as List<DATASET>;
			if(list != null)
			{
				if(SetDataListIndex >= 0 && SetDataListIndex < list.Count)
				{
					Set(list[SetDataListIndex]);
					return;
				}
			}
		}

		// Also accepts a bare list. An index out of range in either form leaves the runtime data
		// unchanged.
		if(data is List<DATASET>)
		{
			List<DATASET> list = (List<DATASET>)data;
			if(SetDataListIndex >= 0 && SetDataListIndex < list.Count)
			{
				Set(list[SetDataListIndex]);
				return;
			}
		}
	}

	public void SetEmpty()
	{
		_additionalData = null;
		Data.Clear();
		OutputParameter = null;
	}

	/// <summary>
	/// Merges into existing non-empty runtime data. With OverwriteValue false, existing values win
	/// on clashing keys; when there is no data yet, the input is adopted with Set.
	/// </summary>
	public void Append(object data)
	{
		if(data != null && data is DATASET)
		{
			if(_additionalData != null && _additionalData.Count > 0)
			{
				DATASET inputData = (DATASET)data;
				foreach(KeyValuePair<string, object> kvp in inputData)
				{
					if(OverwriteValue || !_additionalData.ContainsKey(kvp.Key))
						_additionalData[kvp.Key] = kvp.Value;
				}
			}
			else
			{
				Set(data);
			}
		}
	}

	public void AppendByKey(object data)
	{
		if(data != null && data is DATASET)
		{
			DATASET inputData = (DATASET)data;
			if(inputData.ContainsKey(SetDataKey))
				Append(inputData[SetDataKey]);
		}
	}

	/// <summary>
	/// A value that is not numeric leaves convertedVal at 0, so string id 0 is looked up.
	/// </summary>
	protected string _convertToLanguageString(string val)
	{
		int convertedVal = 0;
		int.TryParse(val, out convertedVal);
		return LanguageManager.GetString(convertedVal);
	}
}
