using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Action node that succeeds after WaitTime seconds of unpaused game time.
/// </summary>
public class AINodeWait : AINodes
{
	/*** exposed variable ***/
	public float WaitTime = 0.0f;
	public float MinWaitTime = 0.0f;
	public float MaxWaitTime = 0.0f;
	
	public bool Randomize = false;
	
	
	/*** private variable ***/
	private float _currWaitTime = 0.0f;
	
	public AINodeWait() : base()
	{
	}
	
	
	/*** override functions ***/
	
	public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
	{
		base.Init(owner, parm);
		
		string key;
		key = "value";
		if(parm.ContainsKey(key))
		{
			WaitTime = (string.IsNullOrEmpty(parm[key]))? 0.0f : System.Convert.ToSingle(parm[key]);
		}
		
		key = "min";
		if(parm.ContainsKey(key))
		{
			// Empty min or max falls back to the "value" read above, so "value" must come first.
			MinWaitTime = (string.IsNullOrEmpty(parm[key]))? WaitTime : System.Convert.ToSingle(parm[key]);
		}
		
		key = "max";
		if(parm.ContainsKey(key))
		{
			MaxWaitTime = (string.IsNullOrEmpty(parm[key]))? WaitTime: System.Convert.ToSingle(parm[key]);
		}
	
		key = "randomize";
		if(parm.ContainsKey(key))
		{
			Randomize = (string.IsNullOrEmpty(parm[key]))? false : System.Convert.ToBoolean(parm[key]);
		}
		
		// A missing "min" or "max" bound defaults to the wait value; with value 5, min
		// 1, max 3 it waits 3. Randomize is not used for the wait here.
		if(!parm.ContainsKey("min")) MinWaitTime = WaitTime;
		if(!parm.ContainsKey("max")) MaxWaitTime = WaitTime;
		WaitTime = Mathf.Clamp(WaitTime, MinWaitTime, MaxWaitTime);
	}
	
	public override IEnumerator Execute()
	{
		_currWaitTime = 0.0f;
		
		while(_currWaitTime < WaitTime)
		{
			// Paused frames do not count toward the wait but the loop keeps yielding.
			if(!IsPaused) _currWaitTime += Time.deltaTime;
			yield return null;
		}
		
		_raiseNodeComplete(AINODE_RESULT.SUCESS);
	}
}
