/*
 * Reads a number from an incoming DATASET, compares it with a fixed value or with a value from a
 * stored second DATASET, and runs the success or failure delegate list. Compare uses CompareValue
 * or CompareFloatValue. CompareWithDataset reads the right-hand side from CompareDataset under
 * CompareDatasetKey, so SetCompareDataset must be called first. ValueIsFloat chooses float or int
 * extraction, CastIntAndFloat lets each extractor accept the other numeric kind, and CompareType
 * chooses the operator. A missing key or an unreadable value counts as a failure.
 */
using System;
using System.Collections.Generic;

public class UIActionCompareInt : UIActionConditional
{
	public int CompareValue = 0;
    public float CompareFloatValue = 0;
    public bool ValueIsFloat = false;
    public bool CastIntAndFloat = false;

    public DATASET CompareDataset = null;
    public string CompareDatasetKey = string.Empty;
	public COMPARE_TYPE CompareType = COMPARE_TYPE.EQUAL;

	public override void Compare(object parm)
	{
		bool output = false;

		// Input that is not a DATASET, including null, skips the comparison, leaves
		// OutputParameter unchanged and goes to the failure list.
		if (parm is DATASET)
		{
			// The input is published as OutputParameter before either delegate list runs, so
			// handlers can read the dataset that was compared.
			OutputParameter = parm;
			DATASET temp = (DATASET) parm;
            
            if (ValueIsFloat)
            {
                float baseValue;
                if (_extractFloatFromDataset(temp, CompareKey, out baseValue))
                {
                    output = _compareFloat(baseValue, CompareFloatValue);
                }
            }
            else
            {
                int baseValue;
                if (_extractIntFromDataset(temp, CompareKey, out baseValue))
                {
                    output = _compareInt(baseValue, CompareValue);
                }
            }

	    }
    
		// A false comparison and a failed extraction both end here in FailureDelegateList; there
		// is no separate error path.
		if (output)
		{
			UIEventDelegate.Execute(SuccessDelegateList);
		}
		else
		{
			UIEventDelegate.Execute(FailureDelegateList);
		}
	}

	/// <summary>
	/// Stores the right-hand dataset for CompareWithDataset. A non-DATASET argument leaves the
	/// previous CompareDataset in place.
	/// </summary>
	public void SetCompareDataset(object parm)
	{
		if (parm is DATASET)
		{
			CompareDataset = (DATASET)parm;
		}
	}

    public void CompareWithDataset(object parm)
    {
		bool output = false;

		if (parm is DATASET)
		{
			OutputParameter = parm;
			DATASET temp = (DATASET)parm;

            if (ValueIsFloat)
            {
                float baseValue;
                float compareValue;
                // Both sides must extract successfully. If CompareDataset is null or lacks
                // CompareDatasetKey, the result is failure whatever the input holds.
                if (_extractFloatFromDataset(temp, CompareKey, out baseValue) && _extractFloatFromDataset(CompareDataset, CompareDatasetKey, out compareValue))
                {
                    output = _compareFloat(baseValue, compareValue);
                }
            }
            else
            {
                int baseValue;
                int compareValue;
                if (_extractIntFromDataset(temp, CompareKey, out baseValue) && _extractIntFromDataset(CompareDataset, CompareDatasetKey, out compareValue))
                {
                    output = _compareInt(baseValue, compareValue);
                }
            }
		}

		// For a list, the loop stops at the first element that passes, so success means any
		// element matched. An empty list leaves output false and fails.
		if (parm is List<DATASET>)
		{
			OutputParameter = parm;
			List<DATASET> lst = (List<DATASET>)parm;
	        
			foreach (DATASET temp in lst)
			{
                if (ValueIsFloat)
                {
                    float baseValue;
                    float compareValue;
                    if (_extractFloatFromDataset(temp, CompareKey, out baseValue) && _extractFloatFromDataset(CompareDataset, CompareDatasetKey, out compareValue))
                    {
                        output = _compareFloat(baseValue, compareValue);
	                }
                }
                else
                {
                    int baseValue;
                    int compareValue;
                    if (_extractIntFromDataset(temp, CompareKey, out baseValue) && _extractIntFromDataset(CompareDataset, CompareDatasetKey, out compareValue))
                    {
                        output = _compareInt(baseValue, compareValue);
                    }
                }

	            if (output)
				{
					break;
				}
			}
		}
    
		if (output)
		{
			UIEventDelegate.Execute(SuccessDelegateList);
		}
		else
		{
			UIEventDelegate.Execute(FailureDelegateList);
		}
    }

	/// <summary>
	/// Puts the incoming value on the left of CompareType's operator. For example, LESS_THAN with
	/// intVal 3 and compareIntVal 5 returns true. Any unlisted enum value returns false.
	/// </summary>
	private bool _compareInt(int intVal, int compareIntVal)
	{
		switch (CompareType)
		{
		case COMPARE_TYPE.EQUAL:
			{
				return intVal == compareIntVal;
			}

		case COMPARE_TYPE.LESS_EQUAL_THAN:
			{
				return intVal <= compareIntVal;
			}

		case COMPARE_TYPE.LESS_THAN:
			{
				return intVal < compareIntVal;
			}

		case COMPARE_TYPE.MORE_EQUAL_THAN:
			{
				return intVal >= compareIntVal;
			}

		case COMPARE_TYPE.MORE_THAN:
			{
				return intVal > compareIntVal;
			}

		case COMPARE_TYPE.NOT_EQUAL:
			{
				return intVal != compareIntVal;
			}

		default:
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Uses the same operator table as _compareInt. EQUAL and NOT_EQUAL test exact float equality,
	/// with no tolerance.
	/// </summary>
	private bool _compareFloat(float floatVal, float compareFloatValue)
	{
		switch (CompareType)
		{
		case COMPARE_TYPE.EQUAL:
			{
				return floatVal == compareFloatValue;
			}

		case COMPARE_TYPE.LESS_EQUAL_THAN:
			{
				return floatVal <= compareFloatValue;
			}

		case COMPARE_TYPE.LESS_THAN:
			{
				return floatVal < compareFloatValue;
			}

		case COMPARE_TYPE.MORE_EQUAL_THAN:
			{
				return floatVal >= compareFloatValue;
			}

		case COMPARE_TYPE.MORE_THAN:
			{
				return floatVal > compareFloatValue;
			}

		case COMPARE_TYPE.NOT_EQUAL:
			{
				return floatVal != compareFloatValue;
			}

		default:
			{
				return false;
			}
		}
	}

    /// <summary>
    /// Returns false with intVal 0 for a null dataset, an empty key or a missing key. A string is
    /// parsed as an int first; with CastIntAndFloat, a string such as "3.7" falls back to float
    /// parsing and is truncated to 3.
    /// </summary>
    private bool _extractIntFromDataset(DATASET dataset, string key, out int intVal)
    {
        intVal = 0;
        if (dataset != null && !string.IsNullOrEmpty(key) && dataset.ContainsKey(key))
        {
            object val = dataset[key];

            if (val is string)
            {
                if (int.TryParse((string)val, out intVal))
                {
                    return true;
                }
                else // 인트로 캐스팅 단적으로 ""를 -> 0으로 말고 float 캐스팅
                {
                    if (CastIntAndFloat)
                    {
                        float temp = 0f;
                        if (float.TryParse((string)val, out temp))
                        {
                            intVal = (int)temp;
                            return true;
                        }
                    }
                }
            }
            else if (val is int)
            {
                intVal = Convert.ToInt32(val);
                return true;
            }
            else if (val is long)
            {
                // A long is narrowed with a plain cast to int.
                intVal = (int)(Convert.ToInt64(val));
                return true;
            }
            else if (val is float || val is double)
            {
                // Float and double values are accepted only with CastIntAndFloat, and the cast
                // truncates toward zero: -2.9 becomes -2.
                if (CastIntAndFloat)
                {
                    intVal = (int)Convert.ToSingle(val);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Mirrors _extractIntFromDataset with the roles swapped. Strings, floats and doubles are
    /// accepted whatever CastIntAndFloat says, so "5" yields 5f. Int and long values need
    /// CastIntAndFloat.
    /// </summary>
    private bool _extractFloatFromDataset(DATASET dataset, string key, out float fVal)
    {
        fVal = 0;
        if (dataset != null && !string.IsNullOrEmpty(key) && dataset.ContainsKey(key))
        {
            object val = dataset[key];

            if (val is string)
            {
                if (float.TryParse((string)val, out fVal))
                {
                    return true;
                }
            }
            else if (val is float || val is double)
            {
                fVal = Convert.ToSingle(val);
                return true;
            }
            else if (val is int)
            {
                if (CastIntAndFloat)
                {
                    fVal = Convert.ToInt32(val);
                    return true;
                }
            }
            else if (val is long)
            {
                if (CastIntAndFloat)
                {
                    fVal = Convert.ToInt64(val);
                    return true;
                }
            }
        }

        return false;
    }
}
