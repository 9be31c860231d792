/*
 * Button-like UI node that turns NGUI-style OnPress and OnClick messages into delegate lists,
 * scale feedback and audio. A press records its start time, _onUpdate raises a one-time long-press
 * event, and the following click either ends the long press or runs the click delegates. Scale
 * changes are always applied to _oriScale, which is captured in _onStart. Subclasses can veto
 * press, click and submit by returning false from the virtual hooks. Lock disables the colliders
 * gathered at Awake so the node stops receiving input.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIBase : UINode
{
	#region Delegate List
	[HideInInspector]
	public List<UIEventDelegate> OnLongPressDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> DoneLongPressDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnClickDelegateList = new List<UIEventDelegate>();

	[HideInInspector]
	public List<UIEventDelegate> OnHoverInDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnHoverOutDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnSubmitDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnSubmitFailDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnSelectedDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnUnselectedDelegateList = new List<UIEventDelegate>();
	#endregion
	
	public bool ChangeScaleOnSelect = true;
	public bool ChangeScaleOnHover = true;
	public bool AppendRayHitPos;
	public float OnHoverScale = 1.1f;
	public float SelectedScale = 1.0f;
	public float OnPressedScale = 1.0f;
	
	public string OnClickAudioID;
	public bool CanLongPress;
	public float MinLongPressTime = 1.0f;
	public List<GameObject> UIObjects = new List<GameObject>();
	public bool StoreOriginalScale = true;
	public bool PlaySoundOnClick = true;
	
	protected bool _isLocked;
	protected Vector3 _oriScale = Vector3.one;
	
	protected float _curPressScale = 1.0f;
	protected float _pressTime = 0;
	protected bool _isPressing = false;
	protected bool _firedLongPressEvent = false;
	protected bool _stillClicking = false;
	protected bool _isSelected = false;
	
	protected List<Collider> _colliders = new List<Collider>();
	
	/// <summary>
	/// Pressed at time 3.0 with MinLongPressTime 1, this becomes true from 4.0 until OnClick clears
	/// _isPressing.
	/// </summary>
	public bool IsLongPress { get { return _isPressing && ( Time.time - _pressTime ) >= MinLongPressTime; } }
	public bool WasLongPress { get { return _firedLongPressEvent; } }
	public bool Locked { get { return _isLocked; } }
	
	protected override void _onAwake()
	{
		Collider[] colliders = GetComponentsInChildren<Collider>();
		_colliders.AddRange( colliders );
		
		// The press scale starts at OnPressedScale; hover-in sets it to 1 and hover-out restores
		// it.
		_curPressScale = OnPressedScale;
	}
	
	protected override void _onStart()
	{
		if( StoreOriginalScale )
			_oriScale = _transform.localScale;
	}
	
	protected override void _onUpdate()
	{
		// The flag is set even when CanLongPress is false, so the event fires once per press and
		// WasLongPress still reports it.
		if ( IsLongPress && !_firedLongPressEvent )
		{
			_firedLongPressEvent = true;
			if( CanLongPress )
			{
				UIEventDelegate.Execute( OnLongPressDelegateList );
			}
		}
	}	
	
	void OnHover( bool isOver )
	{
	}
	
	void OnPress( bool isDown )
	{
		if( _isLocked )
			return; 
		
		if( UIManager.IsLoading )
			return;
		
		// The start time is taken only on the first press message, because _isPressing is cleared
		// only in OnClick.
		if( !_isPressing )
		{
			_firedLongPressEvent = false;
			_isPressing = true;
			_pressTime = Time.time;
		}
		
		if( !_onPress() ) 
			return;
		
		// With OnPressedScale 0.9 and _oriScale of one, pressing sets the scale to 0.9 and
		// releasing restores 1.
		_transform.localScale = _oriScale * ( isDown ? _curPressScale : 1 );
	}
	
	void OnClick()
	{
		if( _isLocked )
			return;
		
		if( UIManager.IsLoading )
			return;
		
		_isPressing = false;
		
		// A long press that fired replaces the click: only the done-long-press delegates run, with
		// no click delegates or sound.
		if( CanLongPress && WasLongPress )
		{
		    UIEventDelegate.Execute(DoneLongPressDelegateList);
		    return;
		}
		
		if( !_onClick() )
			return;
		
		// Blocks re-entry when a click delegate triggers another click, for example through
		// DoClick, while this one is still running.
		if( _stillClicking )
			return;
		
		_stillClicking = true;
		
		// Writes the last raycast hit point into the output dataset before the delegates, which
		// read OutputParameter, run.
		if( AppendRayHitPos && OutputParameter is DATASET )
		{
			DATASET inputData = (DATASET)OutputParameter;
			
			inputData[ "onclickworldpos" ] = UICamera.lastHit.point;
			
			OutputParameter = inputData;
		}
		
		UIEventDelegate.Execute(OnClickDelegateList);
		
		if( PlaySoundOnClick )
		{
			if( !string.IsNullOrEmpty( OnClickAudioID ) )
				AudioController.Play( OnClickAudioID );
			else
				UIActionSoundCommand.PlayButtonClick();
		}
		
		_stillClicking = false;
	}
	
	public void Submit()
	{
		// A false return from _onSubmit runs the failure list in place of the submit list.
		if( !_onSubmit() )
		{
			UIEventDelegate.Execute(OnSubmitFailDelegateList);
			return;
		}
		
		UIEventDelegate.Execute(OnSubmitDelegateList);
	}
	
	public void DoClick()
	{
		OnClick();
	}
	
	public void Lock()
	{
		if( _isLocked )
			return;
		
		// Only colliders found under this object at Awake are toggled; colliders added later are
		// left alone.
		for( int i = 0; i < _colliders.Count; ++i )
		{
			_colliders[i].enabled = false;
		}
		
		_isLocked = true;
	}

	public void UnLock()
	{
		if( !_isLocked )
			return;
		
		for( int i = 0; i < _colliders.Count; ++i )
		{
			_colliders[i].enabled = true;
		}
		
		_isLocked = false;
	}
	
	public void HideUI()
	{
		Lock();
		// Entries that are null are skipped, so destroyed objects in the list do no harm.
		for( int i = 0; i < UIObjects.Count; ++i )
		{
			if( UIObjects[i] != null )
				UIObjects[i].SetActive( false );
		}
	}

	public void UnHideUI()
	{
		UnLock();
		for( int i = 0; i < UIObjects.Count; ++i )
		{
			if( UIObjects[i] != null )
				UIObjects[i].SetActive( true );
		}
	}
	
	public void DoSelect()
	{
		Select( true );
	}
	
	public void DoUnselect()
	{
		Select( false );
	}
	
	public void Select( bool selected )
	{
		// Selecting replaces any hover or press scale with _oriScale * SelectedScale; unselecting
		// restores _oriScale.
		if(ChangeScaleOnSelect)
			_transform.localScale = _oriScale * ( selected ? SelectedScale : 1f );
		
		_isSelected = selected;
		
		if( selected )
		{
			UIEventDelegate.Execute(OnSelectedDelegateList);			
		}
		else
		{
			UIEventDelegate.Execute(OnUnselectedDelegateList);
		}
	}
	
	public void DoHoverIn()
	{
		if( ChangeScaleOnHover )
		{
			// Hover scales on top of the selected scale: with SelectedScale 1.2 and OnHoverScale
			// 1.1, a selected node reaches 1.32 times _oriScale.
			Vector3 originalScale = ( ChangeScaleOnSelect && _isSelected ) ? _oriScale * SelectedScale : _oriScale;
			_transform.localScale = originalScale * OnHoverScale;
			
			_curPressScale = 1.0f;
		}
	}
	
	public void DoHoverOut()
	{
		if( ChangeScaleOnHover )
		{
			Vector3 originalScale = ( ChangeScaleOnSelect && _isSelected ) ? _oriScale * SelectedScale : _oriScale;

			_transform.localScale = originalScale;
			
			_curPressScale = OnPressedScale;
		}
	}
	
	protected virtual bool _onPress()
	{
		return true;
	}
	
	protected virtual bool _onClick()
	{
		return true;
	}

	protected virtual bool _onSubmit()
	{
		return true;
	}
	
	protected virtual void _onHover( bool isOver )
	{
		// Scale changes happen before the hover delegates, so handlers see the updated transform.
		if(OnClickDelegateList == null) return;
		
		if( isOver )
		{
			DoHoverIn();
		}
		else
		{
			DoHoverOut();
		}
		
		if( isOver )
		{
			UIEventDelegate.Execute(OnHoverInDelegateList);
		}
		else
		{
			UIEventDelegate.Execute(OnHoverOutDelegateList);
		}
	}
}
