/*
 * Condition node that succeeds when AIManager's health value for player 1 is above "minhealth" and
 * at or below "health". Init reads both bounds, and Execute waits out any pause before testing
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AINodeCheckHealth : AINodeCondition
{
	public float MinHealthTrigger = 0;
	public float HealthTrigger = 1;
	
	#region override functions
	public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
	{
		base.Init(owner, parm);
		
		string key;
		key = "health";
		if(parm.ContainsKey(key))
		{
			HealthTrigger = (string.IsNullOrEmpty(parm[key]))? 1 : System.Convert.ToSingle(parm[key]);
		}
		
		key = "minhealth";
		if(parm.ContainsKey(key))
		{
			MinHealthTrigger = (string.IsNullOrEmpty(parm[key]))? 0 : System.Convert.ToSingle(parm[key]);
		}
	}

	public override IEnumerator Execute()
	{
		while(IsPaused)
		{
			yield return null;
		}
		
		float aiHealth = AIManager.Instance.GetPlayerHealth(1);
		
		// The lower bound is exclusive and the upper one inclusive: with minhealth 0 and health
		// 0.5, values 0.3 and 0.5 succeed, while 0 and 0.6 fail.
		if(aiHealth > MinHealthTrigger && aiHealth <= HealthTrigger) _raiseNodeComplete(AINODE_RESULT.SUCESS);	
		else _raiseNodeComplete(AINODE_RESULT.FAIL);
		
		yield break;
	}
	#endregion
}
