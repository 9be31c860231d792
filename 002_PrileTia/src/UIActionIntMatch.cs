/*
 * Compares an integer from an input DATASET with inclusive ranges, runs the delegates of every
 * matching range, and runs the failure delegates when none match.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIActionIntMatch : UIAction
{
	public string CompareKey = "value";
	public MatchEntry[] Entries;
	[HideInInspector]
	public List<UIEventDelegate> FailedDelegateList = new List<UIEventDelegate>();
	
	public virtual void Compare(object parm)
	{
		if(parm is DATASET && Entries != null)
		{
			// The input is passed on as output before the key is checked.
			OutputParameter = parm;
			DATASET ds = (DATASET)parm;
			
			if(ds.ContainsKey(CompareKey))
			{
				int value = Convert.ToInt32(ds[CompareKey]);
				bool isTrue = false;
				foreach(MatchEntry item in Entries)
				{
					// Ranges may overlap: value 5 with entries 0–5 and 5–10 runs both lists.
					if(item.Start <= value && item.End >= value)
					{
						UIEventDelegate.Execute(item.SuccessDelegateList);
						isTrue = true;
					}
				}
				
				if(!isTrue)
				{
					UIEventDelegate.Execute(FailedDelegateList);
				}
			}
		}
	}
	
	[Serializable]
	public class MatchEntry
	{
		public int Start  = 0;
		public int End  = 0;
		[HideInInspector]
		public List<UIEventDelegate> SuccessDelegateList = new List<UIEventDelegate>();
	}
}
