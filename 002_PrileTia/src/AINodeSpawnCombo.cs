/*
 * Spawn node variant that also reads a "lanepos" float and starts AIManager's "AINodeSpawnCombo"
 * coroutine, placing that value between the lane and the force flag in the argument array.
 */
using System.Collections.Generic;
using UnityEngine;

public class AINodeSpawnCombo : AINodeSpawn
{
	
	public float SpawnPos = 0.0f;
	
	#region override functions
	
	public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
	{
		base.Init(owner, parm);

		string key;
		key = "lanepos";
		if(parm.ContainsKey(key))
		{
			SpawnPos = (string.IsNullOrEmpty(parm[key]))? 0 : System.Convert.ToSingle(parm[key]);
		}

        actionName = "AINodeSpawnCombo";
	}
	
	protected override object[] _formParm()
	{
		return new object[] {this, UnitIndex, SpawnOnLane, SpawnPos, ForceSpawn};
	}
	#endregion
}
