/*
 * Calls a public method chosen by name through reflection at init and publishes its return value
 * as OutputParameter. The class and method come from inspector fields, or with LoadFromDataset
 * from a DATASET, which can also supply string arguments by key. _formParameters builds the
 * arguments from the method's parameter types. An object parameter gets InputParameter. An
 * Action<DATASET> parameter gets a callback that later sets OutputParameter and fires
 * DefferedDelegateList. Other parameters are converted from the strings.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;

public class UIActionExec : UIAction
{
	public bool				LoadFromDataset;
	
	public string			ClassName;
	protected System.Type	classType;

	public string			ClassNameKey		= "class";
	public string			FunctionNameKey		= "function";
	[HideInInspector]
	public string			MethodName;
	public List<string>		ParameterListKey	= new List<string>();
	
	public MethodInfo 		Function;
	[HideInInspector]
	public List<Type>		ParameterType		= new List<Type>();
	[HideInInspector]
	public List<string>		Parameters			= new List<string>();
	protected Type 			objType				= typeof(object);
	protected Type 			strType				= typeof(string);
	protected Type 			boolType			= typeof(bool);
	protected Type			deferedCallbackType	= typeof(System.Action<DATASET>);
	
	protected Action<DATASET> deferredCallback;
	[HideInInspector]
	public List<UIEventDelegate>	DefferedDelegateList = new List<UIEventDelegate>();

	protected override void _onAwake()
	{	
		// Type.GetType returns null for a name it cannot resolve, and init then returns false.
		classType = System.Type.GetType(ClassName);
	}
	
	protected override bool _onInit (object parm)
	{	
		if(!base._onInit(parm))
			return false;
		
		if(LoadFromDataset)
		{
			if(parm != null && parm is DATASET)
			{
				DATASET param = (DATASET) parm;
			
				if(param.ContainsKey(ClassNameKey))
					classType = System.Type.GetType(param[ClassNameKey].ToString());
				if(param.ContainsKey(FunctionNameKey))
					MethodName = param[FunctionNameKey].ToString();
				
				// Keys missing from the data keep their argument position with an empty value.
				if(ParameterListKey.Count > 0)
				{
					Parameters.Clear();
				
					for(int i = 0; i < ParameterListKey.Count; i++)
					{
						if(param.ContainsKey(ParameterListKey[i]))
							Parameters.Add(param[ParameterListKey[i]].ToString());
						else
							Parameters.Add(string.Empty);
					}
				}
			}
		}
		
		Function = null;
		
		if(string.IsNullOrEmpty(MethodName))
			return false;
		
		if(classType == null)
			return false;
		
		// The first public method with a matching name wins, so overloads cannot be chosen, and
		// Invoke gets a null target, so the method must be static.
		MethodInfo[] methods = classType.GetMethods();
		for(int i = 0; i < methods.Length; i++)
		{
			if(methods[i].Name == MethodName)
			{
				Function = methods[i];
				break;
			}
		}
		
		if(Function != null)
		{
			deferredCallback = _onDeferredCallback;
			ParameterInfo[] Params = Function.GetParameters();
			ParameterType = new List<Type>();
			
			for(int i = 0; i < Params.Length; i++)
				ParameterType.Add(Params[i].ParameterType);
			
			_paramInfo paramInfo = _formParameters();
			if(paramInfo == null) return false;
			
			if(Function != null)
			{
				object val = null;
				
				if(paramInfo != null && paramInfo.value.Count > 0)
					val = Function.Invoke(null, paramInfo.value.ToArray());
				else
					val = Function.Invoke(null, null);
				
				// Plain return values are wrapped under "root" so listeners receive a DATASET.
				if(val != null && !(val is DATASET) && !(val is List<DATASET>))
				{
					DATASET outParam = new DATASET();
					outParam.Add("root", val);
					OutputParameter = outParam;
					
					return true;
				}
				else
					OutputParameter = val;
			}
		}
		
		_doneInit = true;
		return true;
	}
	
	private _paramInfo _formParameters()
	{
		_paramInfo ret = new _paramInfo();
		for(int i = 0; i < ParameterType.Count; i++)
		{		
			if(ParameterType[i] == null)
				return null;
			
			ret.type.Add(ParameterType[i]);
			
			// Arguments match by position, so Parameters[i] belongs to the i-th parameter even
			// when that slot takes InputParameter or the callback instead.
			if(ParameterType[i] == objType)
				ret.value.Add(InputParameter);
			else if(ParameterType[i] == deferedCallbackType)
				ret.value.Add(deferredCallback);
			else if(i < Parameters.Count)
			{
				object obj = null;
				// An empty string becomes "" for string and false for bool; for other types it is
				// allowed only in the last parameter, passed as null, so for (int a, int b) ["",
				// "5"] fails while ["5", ""] passes 5 and null.
				if(!string.IsNullOrEmpty(Parameters[i]))
					obj = System.Convert.ChangeType(Parameters[i].Trim(), ret.type[i]);
				else if(ret.type[i] == strType)
					obj = string.Empty;
				else if(ret.type[i] == boolType)
					obj = false;
				else if(i + 1 < ParameterType.Count)
					return null;
				
				ret.value.Add(obj);
			}
			else
				return null;
		}
		
		return ret;	
	}
	
	/// <summary>
	/// The callback handed to the invoked method lets it report results later, after init has
	/// returned.
	/// </summary>
	protected void _onDeferredCallback(DATASET parm)
	{
		OutputParameter = parm;
		UIEventDelegate.Execute(DefferedDelegateList);
	}
	
	/// <summary>
	/// Holds parameter types and argument values as parallel lists; only the values are passed to
	/// Invoke.
	/// </summary>
	private class _paramInfo
	{
		public List<Type>		type	= new List<Type>();
		public List<System.Object> 	value	= new List<System.Object>();
	}
}
