/*
 * Composite node that tries its children one at a time until one succeeds. Execute either picks
 * one random child or takes every child in order. _execute then subscribes to the first
 * candidate's completion, runs it and waits for _onCandidateDone to store the result. On anything
 * but SUCESS it drops that candidate and recurses on the rest. The selector reports FAIL when it
 * has no children or when no candidate succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AISelector : AINodes
{
	/*** exposed variable ***/
	public bool Randomize = false;
	public int RamdomSeed = 0;
	public bool UseSeed = false;
	
	/*** private field ***/
	protected AINodes _listeningForEvent = null;

	/// <summary>
	/// Seconds Execute stays open after reporting FAIL for an empty child list; a value of zero or
	/// less skips the wait.
	/// </summary>
	public float RetryDelay = 2;
    protected AINODE_RESULT _result = AINODE_RESULT.ONGOING;

	/*** constructor / destructor ***/
	
	void OnDestroy()
	{
		if(_listeningForEvent != null)
		{
			_listeningForEvent.AINodeCompleted -= _onCandidateDone;
		}
	}
	
	/*** override functions ***/
	
	public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
	{
		base.Init(owner, parm);
		
		string key;
		
		key = "randomize";
		if(parm.ContainsKey(key))
		{
			Randomize = (string.IsNullOrEmpty(parm[key]))? false : System.Convert.ToBoolean(parm[key]);
		}

		key = "seed";
		if(parm.ContainsKey(key))
		{
			RamdomSeed = (string.IsNullOrEmpty(parm[key]))? 0 : System.Convert.ToInt32(parm[key]);
		}
		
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
		
		// execute selctor
		if(_nodes.Count <= 0)
		{
			_raiseNodeComplete(AINODE_RESULT.FAIL);
			// The wait comes after the FAIL report, so the owner has already been told the result;
			// it only delays the end of this coroutine.
			if (RetryDelay > 0)
			{
				yield return new WaitForSeconds(RetryDelay);
			}
			yield break;
		}

		// form candidate
		List<AINodes> _candidateList = new List<AINodes>();
		if(Randomize)
		{
			// The int overload of Random.Range excludes its upper bound, so the index runs from 0
			// to Count-1, and with Randomize only that one child is tried.
			int random = Random.Range(0, _nodes.Count);
			_candidateList.Add(_nodes[random]);
		}
		else
		{
			_candidateList.AddRange(_nodes);
		}
		
		yield return StartCoroutine("_execute", _candidateList);
	}
	
	/*** private function ***/
	protected IEnumerator _execute(List<AINodes> _candidateList)
	{
		_result = AINODE_RESULT.ONGOING;
		
		_listeningForEvent = null;
		
		if(_candidateList.Count > 0)
		{
			_listeningForEvent = _candidateList[0];
		}
		
		if(_listeningForEvent == null)
		{
			_raiseNodeComplete(AINODE_RESULT.FAIL);
			yield break;
		}
			
		_listeningForEvent.AINodeCompleted += _onCandidateDone;
		yield return _listeningForEvent.StartCoroutine("Execute");
			
		while(_result == AINODE_RESULT.ONGOING)
		{
			yield return 0;
		}
		
		if(_result != AINODE_RESULT.SUCESS)
		{
			// Example: with children A, B and C, where A fails and B succeeds, A is removed, the
			// nested call runs B, and that call raises SUCESS.
			_candidateList.Remove(_listeningForEvent);
			if(_candidateList.Count > 0)
			{
				// Each retry starts a new nested _execute coroutine, and this one waits for it to
				// finish.
				yield return StartCoroutine("_execute", _candidateList);
			}
			else
			{
				_raiseNodeComplete(_result);
			}
		}
		else
		{
			_raiseNodeComplete(_result);
		}
		yield break;
	}
	
	/*** evemt handler ***/
	protected void _onCandidateDone(AINodes sender, AINODE_RESULT result)
	{
		if(_listeningForEvent = sender)
		{
			sender.AINodeCompleted -= _onCandidateDone;
			_result = result;
		}
	}
}
