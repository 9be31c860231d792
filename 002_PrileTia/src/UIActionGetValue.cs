using UnityEngine;
using System.Reflection;

/// <summary>
/// This is get an attribute of a component in the input paramter object, then use it as a new key
/// for the output parameter object where the value is taken from the original object
/// </summary>
public class UIActionGetValue : UIAction
{
	public string AttributeName;
	public string OutputKey;
	public bool IsProperty; //Get by attribute name
	public MonoBehaviour Components;
	public bool IsField = true;
	public bool AppendResultToOutput = true; //This will append the result in the OutPut Parameter
	
	/// <summary>
	/// An empty OutputKey falls back to the attribute name. When both IsProperty and IsField match,
	/// the field value is written last and wins.
	/// </summary>
	protected override bool _onInit (object parm)
	{
		if(string.IsNullOrEmpty(OutputKey))
		{
			OutputKey = AttributeName;
		}
		
		FieldInfo fieldInfo = null;
		PropertyInfo propertyInfo = null;
		
		if(Components != null)
		{
			if(IsProperty)
			{
				propertyInfo = Components.GetType().GetProperty(AttributeName);
				if(propertyInfo != null)
				{
					object result = propertyInfo.GetValue(Components, null);
					if(result != null)
					{
						// Values are stored as strings, and a null value writes nothing.
						_setOutput(result.ToString());
					}
				}
				
			}
			
			if(IsField)
			{
				fieldInfo = Components.GetType().GetField(AttributeName);
				if(fieldInfo != null)
				{
					object result = fieldInfo.GetValue(Components);
					if(result != null)
					{
						_setOutput(result.ToString());
					}
				}
			}
		}
		
		return true;
	}
	
	void _setOutput (string val)
	{
		DATASET output = new DATASET();
		// When appending, the existing DATASET is updated in place; otherwise a fresh one replaces
		// the output.
		if(AppendResultToOutput 
		   && OutputParameter != null 
		   && OutputParameter is DATASET)
		{
			output = (DATASET)OutputParameter;
		}
		
		output[OutputKey] = val;
					
		OutputParameter = output;
	}
}
