/*
 * Writes one string, converted with Convert.ChangeType, into a public field, property or both
 * named AttributeName on each listed component when the action initialises. The string is Value,
 * or the input DATASET's entry under AttributeNameKey when present; an empty string leaves every
 * member untouched.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

public class UIActionSetValue : UIAction {
	public string AttributeName;
	public string AttributeNameKey;
	public string Value;
	public bool IsProperty;
	public bool IsField = true;
	public List<MonoBehaviour> Components = new List<MonoBehaviour>();
	
	protected override bool _onInit (object parm)
	{
		if (!base._onInit(parm)) { return false; }
		
		if (!string.IsNullOrEmpty(AttributeNameKey)) {
			if (parm != null && parm is DATASET) {
				DATASET input = (DATASET)parm;
				// Stored into the Value field itself, so it stays for later initialisations.
				if (input.ContainsKey(AttributeNameKey)) { Value = input[AttributeNameKey].ToString(); }
			}
		}
			
		FieldInfo field = null;
		PropertyInfo property = null;
		for (int i=0; i<Components.Count; i++) {
			if (IsProperty) {
				property = Components[i].GetType().GetProperty(AttributeName);
				// A string the member's type cannot take makes Convert.ChangeType throw.
				if (property != null && !string.IsNullOrEmpty(Value)) { property.SetValue(Components[i], Convert.ChangeType(Value, property.PropertyType), null); }
			}
			if (IsField) {
				field = Components[i].GetType().GetField(AttributeName);
				if (field != null && !string.IsNullOrEmpty(Value)) { field.SetValue(Components[i], Convert.ChangeType(Value, field.FieldType)); }
			}
		}
		
		_doneInit = true;
		
		return true;
	}
}
