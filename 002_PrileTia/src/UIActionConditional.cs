/*
 * Routes a DATASET input to one of two delegate lists. Compare succeeds when the value at
 * CompareKey converts to a bool equal to SuccessValue. HasKey succeeds when CompareKey is merely
 * present. Both store the dataset as OutputParameter before firing, and a null or non-DATASET
 * input fires the failure list.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionConditional : UIAction 
{
	[HideInInspector]
	public List<UIEventDelegate>	SuccessDelegateList		= new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate>	FailureDelegateList		= new List<UIEventDelegate>();

	public bool						SuccessValue			= true;
	public string					CompareKey				= "comparebool";
	
	public virtual void Compare(object parm)
	{
		bool success = false;

		if(parm is DATASET)
		{
			OutputParameter = parm;
			
			DATASET param = (DATASET) parm;
			
			if(param.ContainsKey(CompareKey))
				success = System.Convert.ToBoolean(param[CompareKey]) == SuccessValue;
		}

		if(success)
			UIEventDelegate.Execute(SuccessDelegateList);
		else
			UIEventDelegate.Execute(FailureDelegateList);
	}
	
	public void HasKey(object parm)
	{	
		bool success = false;

		if(parm is DATASET)
		{
			OutputParameter = parm;
			
			DATASET param = (DATASET) parm;
			
			success = param.ContainsKey(CompareKey);
		}
		
		if(success) 
			UIEventDelegate.Execute(SuccessDelegateList);
		else
			UIEventDelegate.Execute(FailureDelegateList);
	}
}
