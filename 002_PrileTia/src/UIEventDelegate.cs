/*
 * Inspector-configured callback that names a public method on a target MonoBehaviour and invokes
 * it by reflection each time it runs. Arguments are chosen from the method's signature, using the
 * Sender node and its OutputParameter. Coroutine entries go through the target's ExecuteMethod.
 * Execute runs a list in order.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;

[System.Serializable]
public class UIEventDelegate
{
	[SerializeField]
	public MonoBehaviour NotifyGO;

	[SerializeField] private MonoBehaviour mTarget;
	[SerializeField] private string mMethodName;
	
	[SerializeField]
	public UINode Sender;
	
	[NonSerialized] public int methodIndex = -1;
	
	[SerializeField] public bool isCoroutine = false;
		
	/// <summary>
	/// Event delegate's target object.
	/// </summary>

	public MonoBehaviour target { get { return mTarget; } set { mTarget = value; } }

	/// <summary>
	/// Name of the method to invoke on the target script.
	/// </summary>

	public string methodName { get { return mMethodName; } set { mMethodName = value; } }

	
	/// <summary>
	/// Execute the specified delegate.
	/// </summary>

	protected void execute ()
	{
		if (mTarget != null && !string.IsNullOrEmpty(methodName))
		{
			// GetMethod finds public methods only and is looked up again on every execution.
			MethodInfo method = mTarget.GetType().GetMethod(methodName);
			
			if (method != null)
			{
				ParameterInfo[] pi = method.GetParameters();
				
				object[] parameters = null;
				
				// A single parameter that accepts object gets Sender.OutputParameter. A
				// (UINode-compatible, object) pair gets Sender and its output. Any other signature
				// is invoked with null arguments, which only fits parameterless methods.
				if( pi.Length == 1 && pi[0].ParameterType.IsAssignableFrom( typeof( object ) ) )
				{
					parameters = new object[1];
					parameters[0] = Sender.OutputParameter;
				}
				else if( pi.Length == 2 && 
					( pi[0].ParameterType.IsAssignableFrom( typeof( UINode ) ) || pi[0].ParameterType.IsSubclassOf( typeof( UINode ) ) ) &&
					pi[1].ParameterType.IsAssignableFrom( typeof( object ) ) )
				{
					parameters = new object[2];
					parameters[0] = Sender;
					parameters[1] = Sender.OutputParameter;
				}

				try
				{
					// The coroutine path starts the target's ExecuteMethod by name, so the target
					// needs that method, as UINode has. Inactive targets are invoked directly.
					if( isCoroutine && mTarget.isActiveAndEnabled )
						mTarget.StartCoroutine( "ExecuteMethod", new object[]{method,parameters} );
					else
						method.Invoke(mTarget, parameters);
				}
				catch(Exception e)
				{
					Debug.Log( mTarget + " : " + methodName );
					if(e.InnerException != null)
					{
						Debug.LogError(e.InnerException.Message);
					}
					else
					{
						Debug.LogError(e.Message);
					}
					// Rethrowing after logging stops Execute, so later delegates in the same list
					// do not run.
					throw e;
				}

			}
		}
	}
	
	/// <summary>
	/// Execute the specified delegate.
	/// </summary>
	/// <param name="list">List.</param>
	static public void Execute (List<UIEventDelegate> list)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			UIEventDelegate del = list[i];
			
			del.execute();
		}
	}
}
