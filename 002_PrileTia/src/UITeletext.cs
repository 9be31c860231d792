/*
 * Scrolling ticker that shows queued messages as a chain of labels moving across a scroll view
 * with HOTween. Each message gets a copy of TextLabel plus an empty proxy object at the same start
 * position. Both are tweened toward the far edge: the proxy fires the visible event on arrival,
 * and the label continues one label length further before the done event removes it. Messages,
 * _labels, _labelProxy and _labelSizeList are kept index-aligned and are always added or removed
 * together.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class UITeletext : UIBase
{
	public UIScrollView ScrollView;
	public UILabel TextLabel;
	public UISprite BG;
	public string MessageListKey = "list";
	public string MessageKey = "message";
	public TELETEXT_SCROLLDIR ScrollType = TELETEXT_SCROLLDIR.HORIZONTAL;
	public float ScrollingTime = 5;
	public string SeparatorText = string.Empty;
	public List<string> Messages = new List<string>();
	private Vector2 _scrollviewSize;	
	private float _scrollSize;
	private float _totalLabelSize;
	private Sequence _scrollingSeq;
	private Sequence _scrollingProxySeq;
	private Vector3 startPos, scrollDir;
	private bool _doneInit;
	private List<GameObject> _labelProxy = new List<GameObject>();
	private List<UILabel> _labels = new List<UILabel>();
	private List<float> _labelSizeList = new List<float>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnMessageVisibleEventDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnMessageDoneEventDelegateList = new List<UIEventDelegate>();

	protected override bool _onInit( object parm ) 
	{
		// The view geometry is refreshed on every Init before messages are added.
		_initTeletext();
		
		if( parm != null && parm is DATASET )
		{
			DATASET input = (DATASET)parm;
			AddMessageByData( parm );
			
			_handleInit( input );
		}
		
		return true;
	}
	
	protected virtual void _handleInit( DATASET data )
	{
		
	}
	
	public void AddMessageByData( object parm )
	{
		if( parm != null && parm is DATASET )
		{
			DATASET input = (DATASET)parm;
			                         
			if( input.ContainsKey( MessageListKey ) )
			{
				// The list entry must be a List<string> and the single entry a string; other types
				// make the casts throw.
				List<string> msgList = (List<string>)input[MessageListKey];
				Messages.AddRange( msgList.ToArray() );
			}
			
			if( input.ContainsKey( MessageKey ) )
			{
				string msg = (string)input[MessageKey];
				Messages.Add( msg );
			}
		}
	}
	
	public void StartTeletext()
	{
		if( !_doneInit )
			_initTeletext();
		
		// endPos mirrors startPos across the view centre; labels travel from startPos toward it,
		// against scrollDir.
		Vector3 endPos = scrollDir * _scrollSize * -0.5f;
		UILabel targetLabel = null;
		float labelSize = 0;
		float dist = 0;
		// Tween duration is distance / ScrollingTime, so ScrollingTime acts as a speed. A 600-unit
		// path at 5 takes 120 seconds, and a value of 0 is raised here to avoid dividing by zero.
		if( ScrollingTime <= 0 )
			ScrollingTime = 0.01f;
		
		// Restarting kills running tweens; existing labels are re-tweened from wherever they
		// currently stand.
		if( _scrollingSeq != null )
			_scrollingSeq.Kill();
		
		if( _scrollingProxySeq != null )
			_scrollingProxySeq.Kill();
		
		_scrollingProxySeq = new Sequence();
		_scrollingProxySeq.autoKillOnComplete = false;
		_scrollingProxySeq.loopType = LoopType.None;
		
		_scrollingSeq = new Sequence();
		_scrollingSeq.autoKillOnComplete = false;
		_scrollingSeq.loopType = LoopType.None;
		
		int labelCount = _labels.Count;
		GameObject proxy = null;
		
		for( int i = 0; i < Messages.Count; ++i )
		{
			// Only messages beyond the existing labels get new label and proxy objects; earlier
			// indices reuse the ones already built.
			if( i >= labelCount )
			{
				targetLabel = _createMessage( Messages[i] );
				proxy = _labelProxy[_labelProxy.Count - 1];
			}
			else
			{
				targetLabel = _labels[i];
				proxy = _labelProxy[i];
			}
			
			// This size is read again for every label, including reused ones, to compute its
			// overshoot past endPos.
			labelSize = ( ( ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ) ? targetLabel.width : targetLabel.height );
			
			dist = Vector3.Distance( endPos, proxy.transform.localPosition );
			
			// A proxy already at the end point has fired its visible event.
			if( dist > 0 )
			_scrollingProxySeq.Insert( 0, 
				HOTween.To( proxy.transform,
					dist / ScrollingTime, 
					new TweenParms().Prop( "localPosition", endPos ).OnComplete( _onMessageVisible ).Ease( EaseType.Linear ) ) );
			
			dist = Vector3.Distance( endPos - scrollDir * labelSize, targetLabel.transform.localPosition );
			
			// The label's target lies one label length beyond endPos, so a label finishes later
			// than its proxy.
			_scrollingSeq.Insert( 0, 
					HOTween.To( targetLabel.transform,
						dist / ScrollingTime, 
						new TweenParms().Prop( "localPosition", endPos - scrollDir * labelSize ).OnComplete( _onMessageDone ).Ease( EaseType.Linear ) ) );
		}
		
		// The background shows only while at least one label exists.
		BG.gameObject.SetActive( _labels.Count > 0 );
		
		_scrollingProxySeq.Play();
		_scrollingSeq.Play();
	}
	
	public void ClearMessages()
	{
		Messages.Clear();
		
		if( _scrollingSeq != null )
			_scrollingSeq.Kill();
		
		if( _scrollingProxySeq != null )
			_scrollingProxySeq.Kill();
		
		// Indexing _labels with the proxy count relies on the two lists always growing and
		// shrinking together.
		for( int i = 0; i < _labelProxy.Count; ++i )
		{
			Destroy( _labelProxy[i] );
			if( _labels[i] != null )
				Destroy( _labels[i].gameObject );
		}
		
		_labelProxy.Clear();
		_labels.Clear();
		_labelSizeList.Clear();
	}

	private void _initTeletext()
	{
		_scrollviewSize = ScrollView.panel.GetViewSize();
	 	// Horizontal text chains to the right and moves left; vertical text chains downward and
	 	// moves up.
	 	scrollDir = ( ( ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ) ? Vector3.right : -Vector3.up );
	 	_scrollSize = ( ( ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ) ? _scrollviewSize.x : _scrollviewSize.y );
	 	// startPos sits half the view size along scrollDir, so the first message begins at the
	 	// view's edge.
	 	startPos = scrollDir * _scrollSize * 0.5f;
	 	_doneInit = true;
	}
	
	private UILabel _createMessage( string message )
	{
		GameObject go = new GameObject();
		UILabel label = Instantiate( TextLabel ) as UILabel;
		// Horizontal messages end with SeparatorText and vertical ones with a newline, so the
		// measured size includes the gap.
		label.text = message + ( ( ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ) ? SeparatorText : "\n" );
		float labelSize = ( ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ) ? label.width : label.height;
		
		label.name = "label_" + _labels.Count;
		go.name = "proxy_" + _labels.Count;
		go.transform.parent = TextLabel.transform.parent;
		label.transform.parent = TextLabel.transform.parent;
		label.transform.localScale = go.transform.localScale = Vector3.one;
		
		// Each new message starts where the previous label is plus that label's size: a previous
		// label at (300,0) with size 200 puts this one at (500,0).
		label.transform.localPosition = go.transform.localPosition = _labels.Count > 0 ? _labels[_labels.Count - 1].transform.localPosition + scrollDir * _labelSizeList[_labelSizeList.Count - 1] : startPos;
		
		_labelProxy.Add( go );
		_labels.Add( label );
		_labelSizeList.Add( labelSize );
		
		return label;
	}
	
	private void _onMessageVisible()
	{
		UIEventDelegate.Execute( OnMessageVisibleEventDelegateList );
	}
	
	private void _onMessageDone()
	{
		// Labels move at the same speed, and each later one starts further back with a farther
		// target, so they finish in order. The finished label is therefore the one at index 0.
		if( _labels[0] != null )
			Destroy( _labels[0].gameObject );
		
		if( _labelProxy[0] != null )
			Destroy( _labelProxy[0] );
			
		Messages.RemoveAt( 0 );
		_labelProxy.RemoveAt( 0 );
		_labels.RemoveAt( 0 );
		_labelSizeList.RemoveAt( 0 );
		BG.gameObject.SetActive( _labels.Count > 0 );
		UIEventDelegate.Execute( OnMessageDoneEventDelegateList );
	}
	
	/// <summary>
	/// Clearing kills the tweens and destroys the created label and proxy objects along with this
	/// node.
	/// </summary>
	protected override void _onDestroy()
	{
		ClearMessages();
	}
}
