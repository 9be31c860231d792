/*
 * Spawn node variant that starts AIManager's "AINodeSpawnBoss" coroutine with only the node itself
 * and the chosen lane as arguments.
 */
using System.Collections.Generic;
using UnityEngine;

public class AINodeSpawnBoss : AINodeSpawn
{
	#region override functions
	
	public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
	{
		base.Init(owner, parm);

        actionName = "AINodeSpawnBoss";
	}
	
	protected override object[] _formParm()
	{
		return new object[] {this, SpawnOnLane};
	}
	#endregion
}
