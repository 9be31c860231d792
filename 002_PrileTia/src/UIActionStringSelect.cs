/*
 * Tests the string under CompareKey in an input DATASET against each MatchEntry in order and runs
 * the delegates of every matching entry, or only the first when StopOnFirstMatch is set.
 * FailedDelegateList runs only when the key exists and no entry matched; a missing key or
 * non-DATASET input runs nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class UIActionStringSelect : UIAction {
	[Serializable]
	public class MatchEntry {
		public string Value;
		public bool IsRegex;
		public bool SubstringOfInput;
		public bool CaseSensitive;
		
		[HideInInspector]
		public List<UIEventDelegate> SuccessDelegateList = new List<UIEventDelegate>();
	}
	
	public MatchEntry[] Entries;
	public string CompareKey = "value";
	public bool StopOnFirstMatch = true;
	
	[HideInInspector]
	public List<UIEventDelegate> FailedDelegateList = new List<UIEventDelegate>();
	
	public virtual void Compare(object parm) {
		if (parm is DATASET && Entries != null) { 
			OutputParameter = parm;
			
			DATASET data = (DATASET)(parm);
			if (data.ContainsKey(CompareKey)) {
				string val = data[CompareKey].ToString();
				
				bool success = false;
				foreach (MatchEntry me in Entries) {
					bool match = false;
					// Modes take precedence as regex, substring, case-insensitive equality, exact
					// equality; CaseSensitive affects only the last two, so regex and substring
					// tests stay case-sensitive.
					if (me.IsRegex) {
						Match m = Regex.Match(val, me.Value);
						match = m.Success;
					}
					else if (me.SubstringOfInput) {
						match = val.Contains(me.Value);
					}
					else if (!me.CaseSensitive) {
						match = val.Equals(me.Value, StringComparison.OrdinalIgnoreCase);
					}
					else if (me.Value == val) {
						match = true;
					}
					
					if (match) {
						success = true;
						UIEventDelegate.Execute(me.SuccessDelegateList);
						if (StopOnFirstMatch) { break; }
					}
				}
				
				if (!success) { UIEventDelegate.Execute(FailedDelegateList); }
			}
		}
	}
}
