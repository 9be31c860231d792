/*
 * Keeps the items of a list of datasets that pass every configured filter. The input may be the
 * list itself or a dataset holding the list under ListKey. The output is always a new list, which
 * is empty when the input is neither. EQUAL and NOT_EQUAL compare string forms. The four ordered
 * comparisons parse both sides as int or as float, and they fail when either side does not parse.
 */
using UnityEngine;
using System.Collections.Generic;

public enum COMPARE_TYPE
{
	EQUAL,
	NOT_EQUAL,
	LESS_THAN,
	LESS_EQUAL_THAN,
	MORE_THAN,
	MORE_EQUAL_THAN,
}

[System.Serializable]
public class UIDataFlterSerialize
{
	public string Key;
	public string Value;
	public COMPARE_TYPE CompareType = COMPARE_TYPE.EQUAL;
	public bool NumbersAsInt = true;
	
	public bool isEmpty()
	{
		return string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(Value);
	}
}

public class UIDataFilter : UINode 
{
	public string ListKey;
	
	public List<UIDataFlterSerialize> Filters = new List<UIDataFlterSerialize>();
	
	protected override bool _onInit (object parm)
	{
		List<DATASET> outputList = new List<DATASET>();
		
		// If ListKey is missing, parm stays a dataset, fails the list check below, and the output
		// is empty.
		if(parm is DATASET)
		{
			DATASET data = (DATASET)parm;
			if(data.ContainsKey(ListKey))
				parm = data[ListKey];
		}
			
		if(parm is List<DATASET>)
		{
			List<DATASET> list = (List<DATASET>)parm;
			bool isMatch = true;
			for(int i = 0; i < list.Count; ++i)
			{
				isMatch = true;
				// Stops at the first failed filter. A filter whose key an item lacks does not
				// reject that item, so a "level" filter lets through items that have no "level".
				for(int j = 0; j < Filters.Count && isMatch; ++j)
				{
					UIDataFlterSerialize filter = Filters[j];
					
					if(list[i].ContainsKey(filter.Key))
					{
						string inputValue		= list[i][filter.Key].ToString();
						string filterValue		= filter.Value;
						switch(filter.CompareType)
						{
						case COMPARE_TYPE.EQUAL:
							// Exact string comparison: an int 5 prints as "5" and matches the
							// filter "5", but it would not match "5.0".
							if(filterValue != inputValue)
							{
								isMatch = false;
							}
							break;
							
						case COMPARE_TYPE.NOT_EQUAL:
							if(filterValue == inputValue)
							{
								isMatch = false;
							}
							break;
							
						case COMPARE_TYPE.LESS_THAN:
						case COMPARE_TYPE.LESS_EQUAL_THAN:
						case COMPARE_TYPE.MORE_THAN:
						case COMPARE_TYPE.MORE_EQUAL_THAN:
						
							bool resultValue = false;
							
							// With NumbersAsInt set, an item value of "7.5" fails the int parse,
							// so the comparison is false and the item is dropped.
							if(filter.NumbersAsInt)
							{
								resultValue = _compareValueInt(filter.CompareType, inputValue, filterValue);
							}
							else
							{
								resultValue = _compareValueFloat(filter.CompareType, inputValue, filterValue);
							}
						
							if(false == resultValue)
							{
								isMatch = false;
							}
							break;
						}
					}
				}
				
				if(isMatch)
				{
					outputList.Add(list[i]);
				}
			}
		}
		
		OutputParameter = outputList;
		return true;
	}

	/// <summary>
	/// Both strings must parse as int, or the result is false. For example, input "12" and filter
	/// "10" with MORE_THAN gives true.
	/// </summary>
	private bool _compareValueInt(COMPARE_TYPE compareType, string inputValue, string filterValue)
	{
		bool resultValue = false;
		int inputIntValue	= 0;
		int filterIntValue	= 0;
		if(int.TryParse(inputValue, out inputIntValue) && int.TryParse(filterValue, out filterIntValue))
		{
			switch(compareType)
			{
			case COMPARE_TYPE.LESS_THAN:
				resultValue = (inputIntValue < filterIntValue);
				break;

			case COMPARE_TYPE.LESS_EQUAL_THAN:
				resultValue = (inputIntValue <= filterIntValue);
				break;

			case COMPARE_TYPE.MORE_THAN:
				resultValue = (inputIntValue > filterIntValue);
				break;

			case COMPARE_TYPE.MORE_EQUAL_THAN:
				resultValue = (inputIntValue >= filterIntValue);
				break;
			}
		}
		
		return resultValue;
	}

	/// <summary>
	/// float.TryParse without a provider uses the current culture's decimal separator. For example,
	/// "2.5" LESS_THAN "3" gives true.
	/// </summary>
	private bool _compareValueFloat(COMPARE_TYPE compareType, string inputValue, string filterValue)
	{
		bool resultValue = false;		
		float inputIntValue	= 0;
		float filterIntValue	= 0;
		if(float.TryParse(inputValue, out inputIntValue) && float.TryParse(filterValue, out filterIntValue))
		{
			switch(compareType)
			{
			case COMPARE_TYPE.LESS_THAN:
				resultValue = (inputIntValue < filterIntValue);
				break;

			case COMPARE_TYPE.LESS_EQUAL_THAN:
				resultValue = (inputIntValue <= filterIntValue);
				break;

			case COMPARE_TYPE.MORE_THAN:
				resultValue = (inputIntValue > filterIntValue);
				break;

			case COMPARE_TYPE.MORE_EQUAL_THAN:
				resultValue = (inputIntValue >= filterIntValue);
				break;
			}
		}

		return resultValue;
	}
}
