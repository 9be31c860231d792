/*
 * Base for condition nodes; by default it waits out any pause and then reports SUCESS.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AINodeCondition : AINodes
{
	public AINodeCondition() : base()
	{
	}

	public override IEnumerator Execute()
	{
		while(IsPaused)
		{
			yield return null;
		}
		_raiseNodeComplete(AINODE_RESULT.SUCESS);
	}
}
