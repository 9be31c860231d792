/*
 * Conditional checks on the value under CompareKey in an input DATASET: emptiness, email validity,
 * membership in CompareValues, or a match against any regex in CompareValues. Each check sets
 * OutputParameter to the incoming DATASET and then runs either SuccessDelegateList or
 * FailureDelegateList; a non-DATASET input or a missing key always counts as failure.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class UIActionStringMatch : UIActionConditional {
	public List<string> CompareValues = new List<string>();	
		
	public void InputStringIsNullOrEmpty(object parm) {
		bool ok = false;
		if (parm is DATASET) {
			OutputParameter = parm;
			
			DATASET data = (DATASET)(parm);
			if (data.ContainsKey(CompareKey)) { 
				if (data[CompareKey] == null) { //null = empty
					ok = true; 
				}
				else {
					string val = data[CompareKey].ToString();
					ok = string.IsNullOrEmpty(val); 
				}
			}
		}
		
		if (ok) { UIEventDelegate.Execute(SuccessDelegateList); }
		else { UIEventDelegate.Execute(FailureDelegateList); }
	}
	
	public void IsValidEmail(object parm) {
		bool ok = false;
		if (parm is DATASET) {
			OutputParameter = parm;
			
			DATASET data = (DATASET)(parm);
			if (data.ContainsKey(CompareKey)) { 
				string val = data[CompareKey].ToString();
				ok = Helper.IsValidEmail(val);
			}
		}
		
		if (ok) { UIEventDelegate.Execute(SuccessDelegateList); }
		else { UIEventDelegate.Execute(FailureDelegateList); }
	}
	
	public override void Compare(object parm) {
		bool ok = false;
		// An empty CompareValues list makes Compare fail without touching OutputParameter.
		if (parm is DATASET && CompareValues.Count > 0) { 
			OutputParameter = parm;
			
			DATASET data = (DATASET)(parm);
			if (data.ContainsKey(CompareKey)) {
				// A direct cast, so the stored value must be a string or null; matching is exact
				// and case-sensitive.
				string val = (string)data[CompareKey];
				ok = CompareValues.Contains(val); 
			}
		}
		
		if (ok) { UIEventDelegate.Execute(SuccessDelegateList); }
		else { UIEventDelegate.Execute(FailureDelegateList); }
	}
	
	public void RegexCompare(object parm) {
		bool ok = false;
		if (parm is DATASET && CompareValues.Count > 0) { 
			OutputParameter = parm;
			DATASET data = (DATASET)(parm);
			
			if (data.ContainsKey(CompareKey)) {
				string val = (string)data[CompareKey];
				if (!string.IsNullOrEmpty(val)) {
					bool match = false;
					// Patterns are tried in list order and the first match wins.
					for (int i=0; i<CompareValues.Count; i++) {
						string regex = CompareValues[i];
						Match m = Regex.Match(val, regex);
						match = m.Success;
						if (match) {
							if (OutputParameter != null && OutputParameter is DATASET) {
								DATASET output = (DATASET)(OutputParameter);
								GroupCollection groups = m.Groups;
								// Group 0 is the whole match, so only capture groups are added, as
								// match1, match2 and so on, into the caller's own DATASET:
								// (\d+)-(\d+) on "12-34" adds groups "12" and "34".
								for (int j=1; j<groups.Count; j++) {
									output.Add("match" + j, groups[j]);
								}
							}
							break;
						}
					}
					ok = match;
				}
			}
		}
		
		if (ok) { UIEventDelegate.Execute(SuccessDelegateList); }
		else { UIEventDelegate.Execute(FailureDelegateList); }
	}
}
