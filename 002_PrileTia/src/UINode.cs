/*
 * Base UI component that forwards Unity lifecycle messages to virtual hooks and then runs matching
 * inspector delegate lists. Init stores the incoming parameter as both input and output. For
 * dataset input, it can divert to the expiry delegates or set Index before running the init
 * delegates. The node also owns linked GameObjects, which it destroys when it is itself destroyed.
 * ExecuteMethod is the coroutine entry UIEventDelegate starts by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Collections;

public class UINode : MonoBehaviour
{
	protected Transform _transform;

	[HideInInspector]
	public object InputParameter;
	[HideInInspector]
	public object OutputParameter;
	
	[HideInInspector]
	public int Index;
	
	public GameObject Owner;
	public bool CheckExpiryDate;
	public bool SetIndexByData;
	
	[HideInInspector]
	public List<UIEventDelegate> InitDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> StartDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnEnableDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnDisableDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> ExpiredDelegateList = new List<UIEventDelegate>();
	
	public string ExpiryKey = "expiry";

	protected List<GameObject> _linkedGO = new List<GameObject>();
	
	void Awake()
	{
		// The transform is cached before _onAwake so subclass Awake logic can use _transform.
		_transform = transform;
		_onAwake();
	}
	
	void Start()
	{
		_onStart();
		UIEventDelegate.Execute(StartDelegateList);
	}
	
	void OnDestroy()
	{
		StopAllCoroutines();
		DestroyGO();
		_onDestroy();
	}

	void OnEnable()
	{
		_onEnable();
		UIEventDelegate.Execute(OnEnableDelegateList);
	}

	void OnDisable()
	{
		_onDisable();
		UIEventDelegate.Execute(OnDisableDelegateList);
	}
	
	void Update()
	{
		_onUpdate();
	}
	
	public void Init( object parm )
	{
		// OutputParameter starts equal to the input; delegates receive OutputParameter, so
		// subclasses and handlers may replace it later.
		OutputParameter = InputParameter = parm;
		
		if( _onInit( parm ) )
		{
			bool flip = false;
			
			if( parm != null && parm is DATASET )
			{
				DATASET input = (DATASET)parm;
				
				if( CheckExpiryDate && 
					input.ContainsKey( ExpiryKey ) && 
					input[ExpiryKey] != null )
				{	

					// Expiry counts only when the date conversion reports success through flip and
					// the server time has passed it.
					DateTime expireDate = Helper.ConvertDatasetToDateTime( ExpiryKey, input, out flip );
					
					// An expired entry runs ExpiredDelegateList in place of InitDelegateList and
					// skips setting Index.
					if( flip && Helper.ServerTimeExpired( expireDate ) )
					{
						UIEventDelegate.Execute( ExpiredDelegateList );
						return;
					}
				}
				
				if(SetIndexByData && input.ContainsKey("index"))
				{
					// Convert.ToInt32 throws if the "index" value cannot be converted to an
					// integer.
					Index = Convert.ToInt32(input["index"]);
				}
			}
			
			UIEventDelegate.Execute(InitDelegateList);
		}
	}
	
	public virtual void Refresh()
	{
		
	}
	
	protected virtual bool _onInit( object parm )
	{
		return true;
	}
	
	protected virtual void _onAwake()
	{
		
	}
	
	protected virtual void _onStart()
	{
		
	}
	
	protected virtual void _onUpdate()
	{
		
	}
	
	protected virtual void _onDestroy()
	{
		
	}
	
	protected virtual void _onEnable()
	{
		
	}
	
	protected virtual void _onDisable()
	{
		
	}
	
	public void StoreGOList(object data)
	{
		if (data == null || !(data is DATASET)) return;
     	
     	DATASET dataset = (DATASET)data;
     	if(dataset == null)	return;
     	
     	// The "result" entry must be a List<GameObject>; the cast throws for any other type.
     	List<GameObject> GOList = (List<GameObject>)dataset[ "result" ];
     	
     	for(int i=0; i<_linkedGO.Count; ++i)
     	{
     		if(_linkedGO[i] != null)
     		{
     			Destroy(_linkedGO[i]);	
     		}
     	}
     	
     	_linkedGO.Clear();
     	
     	// The dataset's list object itself becomes the linked list, after the objects linked
     	// before it are destroyed.
     	_linkedGO = GOList;
	}
	
	public void StoreGO(GameObject go)
	{
		if(go == null)	return;
				
		// Adding the same object twice has no effect, so DestroyGO destroys each object once.
		if(!_linkedGO.Contains(go))
		{
			_linkedGO.Add(go);
		}
	}
	
	public void DestroyGO()
	{
		for(int i=0; i<_linkedGO.Count; ++i)
     	{
     		if(_linkedGO[i] != null)
     		{
     			Destroy(_linkedGO[i]);	
     		}
     	}
     	
     	_linkedGO.Clear();
	}
	
	public IEnumerator ExecuteMethod( object parm )
	{
		// param must be an object[] of {MethodInfo, argument array}, as UIEventDelegate builds it.
		object[] param = parm as object[];
		/*
		For some reason, method can't be passed in Start(), or script will give error.
		Temporary work-around is passing in parameter.
		*/		
		MethodInfo method = param[0] as MethodInfo;
		object[] parameters = param[1] as object[];
		// The method is invoked on this node and returns before the first yield, so the coroutine
		// ends in the same frame.
		method.Invoke(this,parameters);
		yield break;
	}
}
