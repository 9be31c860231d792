/*
 * Composite node that runs its children in order and succeeds only if every child does. For each
 * child, Execute records its index, subscribes _onNodeComplete, runs the child and polls until the
 * handler stores a result. The first result other than SUCESS stops the loop. Only one child is
 * listened to at a time, and _unsubscribeToNode clears it before the run, after it and on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AISequence : AINodes
{
	/*** private field ***/
	protected AINodes _listeningToNode = null;
	
	public float RetryDelay = 2;
	protected AINODE_RESULT _nodeResult = AINODE_RESULT.ONGOING;
	
	/*** constructor / destructor ***/
	
	void OnDestroy()
	{
		_unsubscribeToNode();
	}
	
	/*** override functions ***/
	public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
	{
		base.Init(owner, parm);
		
		string key;
		key = "retrydelay";
		if(parm.ContainsKey(key))
		{
			RetryDelay = (string.IsNullOrEmpty(parm[key]))? 0 : System.Convert.ToSingle(parm[key]);
			
		}
	}
	
	public override IEnumerator Execute()
	{
		while(IsPaused)
		{
			yield return null;
		}
		
		_unsubscribeToNode();
		
		bool _success = true;
		// An empty child list leaves _success true, so the sequence reports SUCESS.
		for(int i = 0 ; i < _nodes.Count; ++i)
		{
			_nodeResult = AINODE_RESULT.ONGOING;
			
			_nodes[i].Index = i;
			
			_nodes[i].AINodeCompleted += _onNodeComplete;
			_listeningToNode = _nodes[i];
			
			yield return _nodes[i].StartCoroutine("Execute");
			
			while(_nodeResult == AINODE_RESULT.ONGOING)
			{
				yield return 0;
			}
			
			if(_nodeResult != AINODE_RESULT.SUCESS)
			{
				_success = false;
				break;
			}
		}
		
		_unsubscribeToNode();
		
		_raiseNodeComplete(_success? AINODE_RESULT.SUCESS : AINODE_RESULT.FAIL);
		// The delay comes after the FAIL report and only holds this coroutine open.
		if(!_success && RetryDelay > 0) 
		{
			yield return new WaitForSeconds(RetryDelay);
		}
		
		yield return null;
	}
	
	/*** evemt handler ***/
	protected void _onNodeComplete(AINodes sender, AINODE_RESULT result)
	{
		if(object.Equals(_listeningToNode, sender))
		{
			_unsubscribeToNode();
			_nodeResult = result;
		}
	}
	
	private void _unsubscribeToNode()
	{
		if(_listeningToNode != null)
		{
			_listeningToNode.AINodeCompleted -= _onNodeComplete;
		}
		
		_listeningToNode = null;
	}
}
