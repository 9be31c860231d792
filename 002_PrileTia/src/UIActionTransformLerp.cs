/*
 * Places Obj between StartMarker and EndMarker in proportion to a value read from the init
 * dataset, interpolating position, rotation and scale separately as the three flags allow.
 */
using UnityEngine;

public class UIActionTransformLerp : UIAction 
{
	public string AttributeNameKey;
	public float Value;
	public float MaxValue = 1.0f;

	public Transform Obj;
	public Transform StartMarker;
	public Transform EndMarker;

	public bool LerpPos = true;
	public bool LerpRot = true;
	public bool LerpScale = true;

	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
			return false;

		if(parm != null && parm is DATASET)
		{
			DATASET data = (DATASET)parm;
			if(data.ContainsKey(AttributeNameKey))
			{
				Value  = System.Convert.ToSingle(data[AttributeNameKey]);
			}
		}

		// Clamping keeps ratio between 0 and 1; for example, Value 3 with MaxValue 4 gives 0.75,
		// three quarters of the way to EndMarker.
		Value = Mathf.Clamp(Value, 0, MaxValue);

		float ratio = Value / MaxValue;

		if(LerpPos)
			Obj.transform.position = Vector3.Lerp(StartMarker.position, EndMarker.position, ratio);
		if(LerpRot)
			Obj.transform.rotation = Quaternion.Lerp(StartMarker.rotation, EndMarker.rotation, ratio);
		if(LerpScale)
			Obj.transform.localScale = Vector3.Lerp(StartMarker.localScale, EndMarker.localScale, ratio);

		return true;
	}
}
