/*
 * Behavior-tree node that asks AIManager to spawn a unit and reports the outcome asynchronously.
 * Init reads the unit index, lane, force flag and lane-choice options. Execute picks the lane,
 * subscribes to the static AIManager.AICmdCompleted event and starts AIManager's coroutine named
 * by actionName, passing the array from _formParm as its single argument. It then polls until the
 * handler stores a result, and raises that result as this node's completion. Subclasses change
 * actionName and _formParm to reuse this flow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AINodeSpawn : AINodes
{
	/*** exposed variale ***/
	public int UnitIndex = -1;
	public int SpawnOnLane = -1;
	
	public bool ForceSpawn = false;
	
	public bool AvoidEnemyLane = false;
	
	public AI_SPAWN_TYPE SpawnType = AI_SPAWN_TYPE.NONE;
	
	
	/// <summary>
	/// True while _onServerCmdComplete is subscribed to the static event; the handler and OnDestroy
	/// check it so the subscription is removed by whichever of them runs first.
	/// </summary>
	protected bool _listening = false;
	
	
	
	/// <summary>
	/// ONGOING means no answer has arrived yet; Execute polls until the handler replaces it.
	/// </summary>
	protected AINODE_RESULT _serverCmdResult = AINODE_RESULT.ONGOING;
	
	protected string actionName = "AINodeSpawn";
	/*** constructor / destructor ***/
	
	void OnDestroy()
	{
		if(_listening)
		{
			AIManager.AICmdCompleted -= _onServerCmdComplete;
		}
	}
	
	/*** override function ***/
	public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
	{
		base.Init(owner, parm);

		string key;
		key = "index";
		if(parm.ContainsKey(key))
		{
			UnitIndex = (string.IsNullOrEmpty(parm[key]))? -1 : System.Convert.ToInt32(parm[key]);
		}
		
		key = "lane";
		if(parm.ContainsKey(key))
		{
			SpawnOnLane = (string.IsNullOrEmpty(parm[key]))? -1 : System.Convert.ToInt32(parm[key]);
		}
		
		key = "forceSpawn";
		if(parm.ContainsKey(key))
		{
			ForceSpawn = (string.IsNullOrEmpty(parm[key]))? false : System.Convert.ToBoolean(parm[key]);
		}
		
		key = "avoidEnemyLane";
		if(parm.ContainsKey(key))
		{
			AvoidEnemyLane = (string.IsNullOrEmpty(parm[key]))? false : System.Convert.ToBoolean(parm[key]);
		}
		
		key = "spawnType";
		if(parm.ContainsKey(key))
		{
			// Enum.Parse needs the text to match an AI_SPAWN_TYPE member name, such as
			// "ON_OPEN_LANE".
			SpawnType = (string.IsNullOrEmpty(parm[key]))? AI_SPAWN_TYPE.NONE : (AI_SPAWN_TYPE)System.Enum.Parse(typeof(AI_SPAWN_TYPE), parm[key]);
		}
	}
	
	public override IEnumerator Execute()
	{
		while(IsPaused)
		{
			yield return null;
		}
		
		// handle spawn
		bool failure = false;
		AINODE_RESULT result = AINODE_RESULT.FAIL;
		
		// NONE keeps the lane taken from the parameters; only the two lookup cases can set
		// failure.
		switch(SpawnType)
		{
			case AI_SPAWN_TYPE.INTERCEPT_NEAREST_ENEMY:
				int nearestEnemyLane = 0;
				float _nearest = 0.0f;
				if(AIManager.Instance.GetNearestEnemyDistAndLane(ref nearestEnemyLane, ref _nearest)) SpawnOnLane = nearestEnemyLane;
				else failure = true;
				break;
			case AI_SPAWN_TYPE.ON_MOST_ALLIES:
				SpawnOnLane = AIManager.Instance.GetLaneWithMostUnits(true);
				break;
			case AI_SPAWN_TYPE.ON_MOST_ENEMIES:
				SpawnOnLane = AIManager.Instance.GetLaneWithMostUnits(false);
				break;
			case AI_SPAWN_TYPE.ON_OPEN_LANE:
				int _pathId = 0;
				_nearest = 0.0f;
				if(AIManager.Instance.GetNearestOpenEnemyDistAndLane(ref _pathId, ref _nearest)) SpawnOnLane = _pathId;
				else failure = true;
				break;
		}
		
		// This runs after the switch, so it overrides any lane the spawn type chose.
		if(AvoidEnemyLane) SpawnOnLane = AIManager.Instance.GetLaneWithLeastUnits(false);
		
		_serverCmdResult = AINODE_RESULT.ONGOING;
		
		//subscrible event
		AIManager.AICmdCompleted += _onServerCmdComplete;
		_listening = true;

		if (!failure)
		{
			yield return AIManager.Instance.StartCoroutine(actionName, _formParm());
		}
		else
		{
			// Failure goes through the same handler, which stores FAIL and unsubscribes, so the
			// wait loop below ends at once.
			_onServerCmdComplete(this, AINODE_RESULT.FAIL);
		}

		while( _serverCmdResult == AINODE_RESULT.ONGOING)
		{
			yield return 0;
		}
		result = _serverCmdResult;
		
		_raiseNodeComplete(result);
		
		yield break;
	}
	
	protected virtual object[] _formParm()
	{
		return new object[] {this, UnitIndex, SpawnOnLane, ForceSpawn};
	}
	
	/*** event handler ***/
	protected void _onServerCmdComplete(AINodes caller, AINODE_RESULT result)
	{
		// Every subscribed spawn node hears AICmdCompleted, so this node only takes its own
		// answer, and only while it is still listening.
		if(caller == this && _listening)
		{
			_serverCmdResult = result;
			AIManager.AICmdCompleted -= _onServerCmdComplete;
			_listening = false;
		}
	}
}
