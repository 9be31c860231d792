/*
 * Condition node that counts spawned heroes on one side and succeeds when the count falls inside
 * an inclusive range. Init reads the optional "checkMyUnits", "min" and "max" parameters. Execute
 * waits out any pause, takes the count from AIManager and reports SUCESS or FAIL once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AINodeCheckActiveUnits : AINodeCondition
{
	/*** exposed variable ***/
	public int MinActiveUnits = 0;
	public bool CheckMyUnits = true;
	
	public int MaxActiveUnits = int.MaxValue;
	
	/*** override function ***/
	public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
	{
		base.Init(owner, parm);
		
		string key;
		key = "checkMyUnits";
		if(parm.ContainsKey(key))
		{
			// An empty value gives false, so a "checkMyUnits" entry that is present but empty
			// switches the check to the player's heroes instead of keeping the default of true.
			CheckMyUnits = (string.IsNullOrEmpty(parm[key]))? false : System.Convert.ToBoolean(parm[key]);
		}
		key = "min";
		if(parm.ContainsKey(key))
		{
			MinActiveUnits = (string.IsNullOrEmpty(parm[key]))? 0 : System.Convert.ToInt32(parm[key]);
		}
		key = "max";
		if(parm.ContainsKey(key))
		{
			MaxActiveUnits = (string.IsNullOrEmpty(parm[key]))? int.MaxValue : System.Convert.ToInt32(parm[key]);
		}
	}
	
	public override IEnumerator Execute()
	{
		while(IsPaused)
		{
			yield return null;
		}
		
		int _count = 0;
		
		// CheckMyUnits counts the AI's heroes and otherwise the player's; a null list counts as
		// zero.
		if(CheckMyUnits) _count = (AIManager.Instance.GetAISpawnedHeroes() != null)? AIManager.Instance.GetAISpawnedHeroes().Count : 0;
		else _count = (AIManager.Instance.GetPlayerSpawnedHeroes() != null)? AIManager.Instance.GetPlayerSpawnedHeroes().Count : 0;
		
		// Both bounds are inclusive: with min 2 and max 4, counts of 2, 3 and 4 succeed, while 1
		// and 5 fail.
		if(_count >= MinActiveUnits && _count <= MaxActiveUnits) _raiseNodeComplete(AINODE_RESULT.SUCESS);	
		else _raiseNodeComplete(AINODE_RESULT.FAIL);
		
		yield break;
	}
}
