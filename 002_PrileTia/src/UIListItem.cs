/*
 * Base list item whose clicks depend on collected and unlocked state. Init reads "id" from its
 * DATASET, recomputes the state through overridable checks, and then calls the _handleInit hook. A
 * click fails, running _onClickFail and the fail delegates, when RestrictClick is set and the item
 * is not selectable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIListItem : UIBase 
{		
	public bool CheckUnlock;
	public bool CheckCollected;
	public bool CanSelectUnlocked;

	protected DATASET data;

	protected bool _collected;
	protected bool _unlocked;
	protected bool _canSelect;
	
	[HideInInspector]
	public List<UIEventDelegate> OnClickSuccessDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnClickFailDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnCollectedUnlockDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnUnlockDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnCollectedDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnUnlockOnlyDelegateList = new List<UIEventDelegate>();
	
	public bool RestrictClick = true;

	protected int id;
	
	public override void Refresh()
	{
		_doRefresh();	
	}
	
	protected virtual void _doRefresh()
	{
		// A check that is switched off counts as passed, so both flags start true unless their
		// check runs.
		_collected = ( !CheckCollected );
		_unlocked = ( !CheckUnlock );
		
		if ( CheckCollected )
		{
			_collected = _checkCollected( id );
		}
			
		if ( CheckUnlock )
		{
			_unlocked = _checkUnlock( id );
		}
		
		// With CanSelectUnlocked, collection is ignored and only the unlock state decides.
		// Otherwise both must hold.
		if ( CanSelectUnlocked )
		{
			_canSelect = _unlocked;
		}
		else
		{
			_canSelect = ( _collected && _unlocked );
		}
		
		_handleCollectedUnlockStatus();
	}
	
	protected override bool _onInit( object parm )
	{	
		if ( parm != null && parm is DATASET )
		{
			data = ( DATASET )parm;
			// Without an "id" entry the state is not recomputed, so _canSelect keeps its earlier
			// value, which is false on a fresh item.
			if ( data.ContainsKey( "id" ) )
			{
				id = System.Convert.ToInt32( data[ "id" ] );			
				_doRefresh();
			}
			_handleInit( data );
		}
		
		return true;
	}
	
	protected override bool _onClick()
	{
		if ( RestrictClick && !_canSelect )
		{		
			_onClickFail();
			UIEventDelegate.Execute( OnClickFailDelegateList );
			return false;
		}
		
		// With RestrictClick off, a non-selectable item still returns true but fires no success
		// delegates.
		if ( _canSelect )
		{
			UIEventDelegate.Execute( OnClickSuccessDelegateList );
		}
		
		return true;
	}
	
	
	protected virtual void _handleCollectedUnlockStatus()
	{	
	}
	protected virtual void _handleInit( DATASET data )
	{	
	}
	
	/// <summary>
	/// Default checks pass everything; subclasses override them per id.
	/// </summary>
	protected virtual bool _checkUnlock(int id)
	{
		return true;
	}
	
	protected virtual bool _checkCollected(int id)
	{
		return true;
	}
	
	protected virtual void _onClickFail()
	{
	}
}
