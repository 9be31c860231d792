/*
 * Runs popups as a static stack shared by all instances. The newest popup is at the front of
 * _activePopups, and panel and widget depths are spaced 50 apart so the newest draws on top.
 * Activating puts the popup at the front, recomputes its depth and raises NewPopupEvent; every
 * open popup listens to the static events and recomputes its own depth when the count changes.
 * Deactivating removes the popup, notifies the others, calls the close delegate with the result
 * DataSet and destroys the GameObject. Submitting passes the output DATASET to a confirm delegate
 * supplied as an additional init parameter.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UIPopup : UIPage
{
    public delegate void PopupEventHandler( object[] parm );

    public UISprite _backgroundOverlay;

    public bool IsBlocking = true;

    public float FadeDuration = .1f;

    public int BaseDepth = 5;

    private Sequence _fadeSeq = null;
    private UIWidget[] _uiWidget;
    private UIPanel[] _uiPanel;
    private List<Color> _widgetColor = new List<Color>();

    /// <summary>
    /// Set from an additional init parameter by _loadAdditionalParameters and invoked by _onSubmit.
    /// </summary>
    protected System.Action<DATASET> _onConfirmDelegate = null;

    private BoxCollider _collider = null;
    /// <summary>
    /// Makes _subscribeToEvents add the handlers at most once and remove them only when they were
    /// added.
    /// </summary>
    private bool _listeningToEvents = false;


    private PopupInfo _popupInfo = new PopupInfo();

    /// <summary>
    /// Reported as "comparebool" in the result DataSet; it stays true unless SetResultFalse is
    /// called.
    /// </summary>
    protected bool _result = true;

    /// <summary>
    /// Shared by all popups. Index 0 is the topmost, most recently activated popup.
    /// </summary>
    private static List<UIPopup> _activePopups = new List<UIPopup>();


    public static event PopupEventHandler NewPopupEvent;
    public static event PopupEventHandler PopupClosedEvent;
    public static event PopupEventHandler PopupAppearEvent;
    public static event PopupEventHandler PopupDisappearEvent;
    public static event PopupEventHandler HideBottomPopupsEvent;

    public static bool PopupVisible { get { return _activePopups.Count > 0; } }
    public static bool PopupIsVisible( int id )
    {
        for( int i = 0; i < _activePopups.Count; ++i ) {
            if( _activePopups[i].ID == id ) {
                return true;
            }
        }

        return false;
    }
    public static int NumPopupVisible { get { return _activePopups.Count; } }

    public static UIPopup TopMostPopup
    {
        get {
            if( !PopupVisible ) {
                return null;
            }

            return _activePopups[0];
        }
    }

    public static bool IsTopMostPopup( object parm )
    {
        if( parm != null && parm is DATASET ) {
            DATASET dataset = (DATASET)parm;

            // Matches the "thispopup" entry written by _loadInitParameter, so only parameters that
            // passed through it can identify a popup.
            if( dataset.ContainsKey( "thispopup" ) && dataset["thispopup"] is UIPopup ) {
                UIPopup popup = (UIPopup)dataset["thispopup"];
                return TopMostPopup == popup;
            }
        }

        return false;
    }


    public override int ID { get { return ( _popupInfo != null ? _popupInfo.ID : 0 ); } }

    /// <summary>
    /// Counts from the bottom of the stack, clamped at 0. Depth is reduced by BaseDepth and divided
    /// by the ×50 step to get the stack level.
    /// </summary>
    public int PopupIndex { get { return ( Mathf.Max( 0, ( Depth - BaseDepth ) / 50 ) ); } }

    public int Depth
    {
        get {
            if( _activePopups.Contains( this ) ) {
                // Example with 3 popups open and the default BaseDepth of 5: the topmost (index 0)
                // gets (3 - 1) * 50 + 5 = 105, and the bottom one (index 2) gets 5. A popup not in
                // the list reports BaseDepth.
                return ( ( NumPopupVisible - ( _activePopups.IndexOf( this ) + 1 ) ) * 50 + BaseDepth );
            }

            return BaseDepth;
        }
    }

    public int PanelDepth { get { return ( _mainPanel != null ? _mainPanel.depth : 0 ); } }

    public static void CloseAllPopup()
    {
        // Iterates over a copy because Deactivate removes each popup from _activePopups during the
        // loop.
        List<UIPopup> popups = new List<UIPopup>();
        popups.AddRange( _activePopups.ToArray() );

        for( int i = 0; i < popups.Count; ++i ) {
            popups[i].Deactivate();
        }
    }

    public static void OnlyShowTopMost()
    {
        // Only subscribed, active popups react, and each disables its main panel unless it is the
        // topmost. The next NewPopupEvent or PopupClosedEvent re-enables them.
        if( HideBottomPopupsEvent != null ) {
            HideBottomPopupsEvent( null );
        }
    }

    protected override void _onAwake()
    {
        base._onAwake();


        // Panels and widgets are captured once here, and only these are shifted later by
        // _adjustDepth.
        _uiPanel = GetComponentsInChildren<UIPanel>();
        _uiWidget = GetComponentsInChildren<UIWidget>();

        for( int i = 0; i < _uiWidget.Length; ++i ) {
            _widgetColor.Add( _uiWidget[i].color );
        }

        // Add collider to gameObject to make this popup blocking
        if( IsBlocking ) {
            // A collider 2.5 times the screen size on this object catches input meant for whatever
            // lies behind the popup.
            _collider = gameObject.AddComponent<BoxCollider>();
            _collider.size = new Vector3( UIManager.ScreenSize[0] * 2.5f, UIManager.ScreenSize[1] * 2.5f, 0 );
        }

        // Adjust bgoverlay size if available
        if( _backgroundOverlay != null ) {
            // The overlay is 1.2 times the rounded screen size; for example, a 1280-wide screen
            // gives 1536.
            _backgroundOverlay.GetComponent<UIWidget>().width = (int)( Mathf.RoundToInt( UIManager.ScreenSize[0] ) * 1.2 );
            _backgroundOverlay.GetComponent<UIWidget>().height = (int)( Mathf.RoundToInt( UIManager.ScreenSize[1] ) * 1.2 );
        }

        // The list is rebuilt after the blocking collider is added, so it includes that collider
        // as well as the children's colliders.
        _colliders.Clear();
        Collider[] tempColliders = GetComponentsInChildren<Collider>();
        _colliders.AddRange( tempColliders );
    }

    protected override void _onDestroy()
    {
        base._onDestroy();

        // Destruction can happen without deactivation, so the handlers are also removed here;
        // otherwise the static events would keep this popup referenced.
        _subscribeToEvents( false );

        if( _fadeSeq != null )
            _fadeSeq.Kill();

        _activePopups.Remove( this );

        _stopTrackingPageOpen();
    }

    protected override void _onActivate()
    {
        // PopupAppearEvent fires before this popup joins _activePopups, so its handlers still see
        // the previous count.
        _onFadeInDone();

        _activePopups.Insert( 0, this );

        _adjustDepth();

        // Raised before this popup subscribes, so it does not handle its own NewPopupEvent. The
        // other popups re-enable their panels and recompute their depth, each moving down 50.
        if( NewPopupEvent != null ) {
            NewPopupEvent( new object[] { this } );
        }

        _subscribeToEvents( true );

        _startTrackingPageOpen();
    }

    protected override void _onDeactivate()
    {
        if( _fadeSeq != null )
            _fadeSeq.Kill();

        // Removed before PopupClosedEvent fires, so the remaining popups compute depth from the
        // smaller list.
        _activePopups.Remove( this );

        _subscribeToEvents( false );

        if( PopupClosedEvent != null ) {
            PopupClosedEvent( new object[] { this } );
        }

        if( _onCloseDelegate != null ) {
            if( _onCloseDelegate.Target == null ) {
                _onCloseDelegate( _getResultDataSet() );
            }
            else {
                _onCloseDelegate( _getResultDataSet() );
            }
        }

        // Runs last, after all callbacks, because it deactivates and destroys the popup's
        // GameObject.
        _onFadeOutDone();

        _stopTrackingPageOpen();
    }

    private void _subscribeToEvents( bool subscribe )
    {
        if( subscribe ) {
            if( !_listeningToEvents ) {
                _listeningToEvents = true;

                NewPopupEvent += _onPopupCountChange;
                PopupClosedEvent += _onPopupCountChange;

                HideBottomPopupsEvent += _onHideBottomPopups;
            }
        }
        else {
            if( _listeningToEvents ) {
                NewPopupEvent -= _onPopupCountChange;
                PopupClosedEvent -= _onPopupCountChange;

                HideBottomPopupsEvent -= _onHideBottomPopups;

                _listeningToEvents = false;
            }
        }
    }

    protected override void _handleBackKey()
    {
        // We only respond to back key event if this is the topmost Popup and when we aren't in loading cover
        if( CanGoBack && TopMostPopup == this && !UIManager.IsLoading ) {
            // The back-key delegates run before Deactivate, so they act while the popup is still
            // in the stack.
            UIEventDelegate.Execute( OnBackKeyDelegateList );
            Deactivate();
        }
    }

    protected override bool _onSubmit()
    {
        if( _onConfirmDelegate != null ) {
            DATASET dataset = null;

            // If OutputParameter is not a DATASET, the delegate gets null; submit succeeds either
            // way.
            if( OutputParameter is DATASET ) {
                dataset = (DATASET)OutputParameter;
            }

            if( _onConfirmDelegate.Target == null ) {
                _onConfirmDelegate( dataset );
            }
            else {
                _onConfirmDelegate( dataset );
            }
        }

        return true;
    }

    private void _onFadeInDone()
    {
        // Invoke Event for new popup displayed
        if( PopupAppearEvent != null ) {
            PopupAppearEvent( new object[] { this } );
        }
    }

    private void _onFadeOutDone()
    {
        gameObject.SetActive( false );
        Destroy( gameObject );

        // Invoke Event for popup disappeared
        if( PopupDisappearEvent != null ) {
            PopupDisappearEvent( null );
        }
    }

    private void _onPopupCountChange( object[] parm )
    {
        // Undoes any hiding done by OnlyShowTopMost whenever the popup count changes.
        _mainPanel.enabled = true;

        _adjustDepth();
    }

    private void _onHideBottomPopups( object[] parm )
    {
        if( _mainPanel != null ) {
            _mainPanel.enabled = ( this == TopMostPopup );
        }
    }

    protected void _adjustDepth()
    {
        // Adjust panel on main gameobject so that all other popups's behind is hiden
        if( _mainPanel != null ) {
            // Example: a main panel moving from depth 5 to 55 gives diff 50. Every other child
            // panel and every widget is raised by 50, so the order inside the popup is kept.
            int diff = Depth - _mainPanel.depth;
            _mainPanel.depth = Depth;

            // Adjust all panel depth by same diff so that we don't break input when these panels change size (ex. Inventory FilterTray)
            for( int i = 0; i < _uiPanel.Length; ++i ) {
                if( _uiPanel[i] != _mainPanel ) {
                    _uiPanel[i].depth += diff;
                }
            }
            // Now also adjust all widget depth so that they appear above correct panel
            for( int i = 0; i < _uiWidget.Length; ++i ) {
                _uiWidget[i].depth += diff;
            }
        }
    }

    public void SetResultTrue()
    {
        _setResultBool( true );
    }

    public void SetResultFalse()
    {
        _setResultBool( false );
    }

    protected void _setResultBool( bool res )
    {
        _result = res;
    }

    #region Base Class Implementation

    protected override void _loadInitParameter( object parm )
    {
        if( parm != null && parm is DATASET ) {
            DATASET dataset = (DATASET)OutputParameter;
            // Stores this popup under "thispopup" in OutputParameter, where IsTopMostPopup looks
            // for it.
            dataset["thispopup"] = this;
        }
    }

    protected override void _loadAdditionalParameters( int startIndex, object[] parm )
    {
        // Only a System.Action<DATASET> at startIndex is taken; anything else leaves the confirm
        // delegate unchanged.
        if( parm != null && parm.Length > startIndex && parm[startIndex] is System.Action<DATASET> ) {
            _onConfirmDelegate = (System.Action<DATASET>)parm[startIndex];
        }
    }

    protected override void _loadDataTable( DATATABLE table )
    {
        if( table != null ) {
            // path and bundle are always read, while id and resizeFactor are read only when
            // present.
            _popupInfo.PrefabPath = table.GetValue( "path" );
            _popupInfo.Bundle = table.GetValue( "bundle" );

            if( table.ContainsKey( "id" ) ) {
                _popupInfo.ID = System.Convert.ToInt32( table["id"] );
            }

            if( table.ContainsKey( "resizeFactor" ) ) {
                _popupInfo.ResizeFactor = System.Convert.ToSingle( table["resizeFactor"] );
            }

            // Resize main panel if popup is detected to be tablet type UI
            if( _mainPanel != null && UIManager.DeviceIsTablet ) {
                _mainPanel.transform.localScale = Vector3.one * _popupInfo.ResizeFactor;
            }
        }
    }

    protected override void _fillResultDataSet( ref DATASET data )
    {
        // Close callbacks read "comparebool" for the result set by SetResultTrue or SetResultFalse
        // and "inputdata" for the input parameter.
        data.Add( "comparebool", _result );
        data.Add( "inputdata", InputParameter );
    }
    #endregion
}
