/*
 * Applies one arithmetic or trigonometric operation to two operands and passes the result on
 * through the command delegates. DoOperation starts from LHS_Value and RHS_Value and replaces each
 * with the DATASET entry under LHS_Key or RHS_Key when that entry is present. It computes the
 * result in _doOperation, optionally clamps it to Min..Max, and stores it under OutputKey, rounded
 * to an int if ResultToInt is set. Input that is not a DATASET still triggers the callback,
 * carrying an empty DATASET.
 */
using UnityEngine;

public class UIActionMath : UICommands
{
	public OPERATION_TYPE OperationType = OPERATION_TYPE.ADD;
	public float LHS_Value = 0;
	public float RHS_Value = 0;
	/// <summary>
	/// Clamping uses Min and Max exactly as given. Both default to 0, so turning on ClampValue
	/// without setting them forces every result to 0.
	/// </summary>
	public bool ClampValue = false;
	public float Max = 0;
	public float Min = 0;

	public string LHS_Key = "lhs";
	public string RHS_Key = "rhs";
	public string OutputKey = "output";

	public bool ResultToInt = false;
	public void DoOperation(object parm)
	{
		DATASET output = new DATASET();
		if (parm != null && parm is DATASET)
		{
			DATASET values = (DATASET)parm;

			float lhs = LHS_Value;
			float rhs = RHS_Value;
			
			// An empty key turns off the lookup, so the configured constant is always used.
			if (!string.IsNullOrEmpty(LHS_Key))
			{
				if (values.ContainsKey(LHS_Key) && values[LHS_Key] != null)
				{
					// TryParse writes 0 to lhs when the text does not parse. A present but
					// non-numeric entry therefore replaces LHS_Value with 0 instead of keeping it.
					float.TryParse(values[LHS_Key].ToString(), out lhs);
				}
			}
			
			if (!string.IsNullOrEmpty(RHS_Key))
			{
				if (values.ContainsKey(RHS_Key) && values[RHS_Key] != null)
				{
					float.TryParse(values[RHS_Key].ToString(), out rhs);
				}
			}

			float operationResult = _doOperation(lhs, rhs);
            
			if (ResultToInt)
			{
				// Mathf.RoundToInt rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
				output.Add(OutputKey, Mathf.RoundToInt(operationResult));
			}
			else
			{
				output.Add(OutputKey, operationResult);
			}
		}

		_onDeferredCallback(output);
	}

	/// <summary>
	/// The single-operand cases, LOGNAT and everything from SIN to RADTODEG, use only lhs and
	/// ignore rhs. Clamping is applied to the raw result: ADD with 7 and 5, Min 0 and Max 10
	/// returns 10.
	/// </summary>
	private float _doOperation(float lhs, float rhs)
	{
		switch (OperationType)
		{
		case OPERATION_TYPE.ADD:
			{
				return ClampValue ? Mathf.Clamp(lhs + rhs, Min, Max) : lhs + rhs;
			}

		case OPERATION_TYPE.SUBTRACT:
			{
				return ClampValue ? Mathf.Clamp(lhs - rhs, Min, Max) : lhs - rhs;
			}
		case OPERATION_TYPE.MULTIPLY:
			{
				return ClampValue ? Mathf.Clamp(lhs * rhs, Min, Max) : lhs * rhs;
			}
		case OPERATION_TYPE.DIVIDE:
			{
				// This is float division, so an rhs of 0 gives infinity or NaN instead of
				// throwing.
				return ClampValue ? Mathf.Clamp(lhs / rhs, Min, Max) : lhs / rhs;
			}
		case OPERATION_TYPE.MOD:
			{
				// The float remainder keeps the sign of lhs: -7 % 3 gives -1.
				float result = lhs % rhs;
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.POWER:
			{
				float result = Mathf.Pow(lhs, rhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.LOG:
			{
				// rhs is the base here: Log(8, 2) is 3.
				float result = Mathf.Log(lhs, rhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.LOGNAT:
			{
				float result = Mathf.Log(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		// The trig cases take radians; ARCSIN and ARCCOS give NaN for lhs outside -1..1.
		case OPERATION_TYPE.SIN:
			{
				float result = Mathf.Sin(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.COS:
			{
				float result = Mathf.Cos(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.TAN:
			{
				float result = Mathf.Tan(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.ARCSIN:
			{
				float result = Mathf.Asin(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.ARCCOS:
			{
				float result = Mathf.Acos(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.ARCTAN:
			{
				float result = Mathf.Atan(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.ARCTAN2:
			{
				// Atan2 takes lhs as y and rhs as x and returns radians.
				float result = Mathf.Atan2(lhs, rhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.MIN:
			{
				float result = Mathf.Min(lhs, rhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.MAX:
			{
				float result = Mathf.Max(lhs, rhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.FLOOR:
			{
				float result = Mathf.Floor(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.CEIL:
			{
				float result = Mathf.Ceil(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.ABS:
			{
				float result = Mathf.Abs(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.SIGN:
			{
				// Mathf.Sign returns 1 for zero, so only negative inputs give -1.
				float result = Mathf.Sign(lhs);
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.TRUNCATE:
			{
				// The int cast truncates toward zero, unlike FLOOR: -2.7 gives -2 here but -3
				// under FLOOR.
				float result = (int)lhs;
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.DEGTORAD:
			{
				float result = lhs * Mathf.Deg2Rad;
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		case OPERATION_TYPE.RADTODEG:
			{
				float result = lhs * Mathf.Rad2Deg;
				return ClampValue ? Mathf.Clamp(result, Min, Max) : result;
			}
		default:
			{
				// An unlisted operation yields 0, which is still clamped by nothing and output as
				// is.
				return 0;
			}
		}
	}
}
