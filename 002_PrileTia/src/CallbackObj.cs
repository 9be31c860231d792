/*
 * Pairs a GameClientMgrCallback with an optional parameter object, which defaults to null.
 */
using UnityEngine;

public struct CallbackObj
{
	public GameClientMgrCallback callback;
	public object callbackParam;
	
	public CallbackObj(GameClientMgrCallback _callback, object _callbackParam = null)
	{
		callback = _callback;
		callbackParam = _callbackParam;
	}
}
