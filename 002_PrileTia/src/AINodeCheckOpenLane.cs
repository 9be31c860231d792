/*
 * Condition node that succeeds when AIManager reports a nearest open enemy lane; the lane id and
 * distance written back are discarded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AINodeCheckOpenLane : AINodeCondition
{
	public AINodeCheckOpenLane() : base()
	{
	}

	public override IEnumerator Execute()
	{
		while(IsPaused)
		{
			yield return null;
		}
		
		int _pathId = 0;
		float _nearest = 0.0f;
		
		if(AIManager.Instance.GetNearestOpenEnemyDistAndLane(ref _pathId, ref _nearest)) _raiseNodeComplete(AINODE_RESULT.SUCESS);	
		else _raiseNodeComplete(AINODE_RESULT.FAIL);
		
		yield break;
	}
}
