/*
 * Builds a paged, scrollable list of item GameObjects from DATASET or DATATABLE data. Populate
 * flattens the input into itemlist, sorting it when configured, and then calls ShowPage. ShowPage
 * runs the _showPage coroutine, which destroys the current items and clones ItemPrefab once per
 * frame for each entry on the current page, reporting progress as it goes. It then hands the
 * clones to _populate to parent, lay out and activate, and raises the populated and page-change
 * delegates. ItemList holds the GameObjects, and _itemUIBaseList holds the UIBase of those that
 * have one; selection and locking work through the latter. If the component is inactive, or is
 * disabled mid-build, the page build is deferred until the next _onEnable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIList : UIBase
{
	/// <summary>
	/// Key whose value must be a List&lt;DATASET&gt; when Populate receives a single DATASET or
	/// DATATABLE rather than a list.
	/// </summary>
	public string ListKey = "list";
	public string SortKey = "index";
	public string PageKey = "page";
	public string SelectItemByIndexKey = "itemindex";
	public string PopulateProgressKey = "progress";
	/// <summary>
	/// Sorting through Helper.SortListByKey happens only when this is true and SortKey is
	/// non-empty; otherwise the input order is kept.
	/// </summary>
	public bool SortByKey = true;
	/// <summary>
	/// When true, _createItem writes each item's list position into its DATASET's "index" entry
	/// before Init. DATASET is a reference type, so the caller's entry is changed in place.
	/// </summary>
	public bool OverwriteIndex;
	/// <summary>
	/// While enabled, subscribes _onGridReposition so every grid layout resets the scroll view
	/// position.
	/// </summary>
	public bool GridReposition = true;
	
	[HideInInspector]
	public List<UIEventDelegate> OnItemSelectedDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnPopulatedDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnAddToListDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnPageChangeDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnPopulaProgressDelegateList = new List<UIEventDelegate>();
	
	/// <summary>
	/// Created item GameObjects in creation order. Before the first build it may already hold items
	/// placed in the scene, which _onAwake indexes.
	/// </summary>
	public List<GameObject> ItemList = new List<GameObject>();
	
	/// <summary>
	/// Zero or less turns paging off: every entry is shown, and NextPage, PrevPage and
	/// SetPageByData do nothing.
	/// </summary>
	public int MaxEntriesPerPage;
	public UIGrid Grid;
	public UIScrollView ScrollView;
	
	public UILabel CurrentPageLabel;
	public UILabel TotalPageLabel;
	
	public bool MoveToTopAfterPopulate = true;
	
	public GameObject ItemPrefab;
	/// <summary>
	/// The prefab's scale is captured once and reapplied after reparenting in _populate, so clones
	/// keep the template's size under the grid.
	/// </summary>
	protected Vector3 _itemScale = Vector3.one;
	
	protected int _curPageIndex;
	protected int _maxPageNum;
	
	/// <summary>
	/// _delayedShowPage queues a rebuild for the next enable. _showingPage is true only while
	/// _showPage is between its first and last step.
	/// </summary>
	protected bool _delayedShowPage;
	protected bool _showingPage;
	
	/// <summary>
	/// -1 means no selection. The value is a position in the item lists, compared against each
	/// UIBase.Index.
	/// </summary>
	protected int _curSelectedIndex = -1;
	public GameObject SelectedItem
	{
		get
		{
			return ( _curSelectedIndex >= 0 && ItemList.Count > 0 && _curSelectedIndex < ItemList.Count ) ? ItemList[ _curSelectedIndex ] : null;
		}
	}
	public int SelectedItemIndex
	{
		get
		{
			return _curSelectedIndex;
		}
		set
		{
			// Only an index from 0 up to below the item count selects anything; negative values
			// are ignored here.
			if ( value != _curSelectedIndex && value >= 0 && value < _itemUIBaseList.Count  )
			{
				_curSelectedIndex = value;
				SelectItem( _itemUIBaseList[ value ], null );
			}
		}
	}
	
	public int ItemListCount
	{
		get
		{
			return ItemList.Count;
		}
	}
	
	// Use this for initialization
	protected override void _onAwake ()
	{
		// The template is deactivated so it never shows itself; only its clones appear.
		if ( ItemPrefab != null )
		{
			_itemScale = ItemPrefab.transform.localScale;
			ItemPrefab.SetActive( false );
		}

		UIBase baseScript = null;
		// Scene-placed items get an Index equal to their position. Items without a UIBase stay in
		// ItemList but cannot be selected, locked or refreshed.
		for ( int i = 0; i < ItemList.Count; i++ )
		{
			baseScript = ItemList[i].GetComponent< UIBase >();
			if ( baseScript != null )
			{
				baseScript.Index = i;
				_itemUIBaseList.Add( baseScript );
			}
		}
	}
	
	protected override void _onEnable()
	{
		base._onEnable();
		if ( GridReposition )
		{
			Grid.onReposition += _onGridReposition;
		}
		if ( _delayedShowPage )
		{
			_delayedShowPage = false;
			ShowPage();
		}
	}
	
	protected override void _onDisable()
	{
		base._onDisable();
		if ( GridReposition )
		{
			Grid.onReposition -= _onGridReposition;
		}
		
		// A page that was still being built when the component was disabled is destroyed, and a
		// full rebuild is queued for _onEnable.
		if ( _showingPage )
		{
			Clean();
			_delayedShowPage = true;
		}
	}
	
	protected override void _onDestroy()
	{
		Clean();
	}
	
	/// <summary>
	/// Flat list of entry data for every page, replaced by each Populate and read by _showPage. It
	/// is separate from ItemList, which holds only the current page's objects.
	/// </summary>
	protected List< object > itemlist = new List< object >();
	/// <summary>
	/// Populate accepts a List&lt;DATASET&gt;, a List&lt;DATATABLE&gt; (each converted), or one
	/// DATASET/DATATABLE holding a list under ListKey. Any other input leaves itemlist empty, so an
	/// empty page is shown. The current page index is kept and later clamped by _showPage.
	/// </summary>
	public void Populate( object itemData )
	{
		itemlist.Clear();
		if ( itemData is List< DATASET > || itemData is List< DATATABLE > )
		{
			List< DATASET > list = new List<DATASET>();
			if ( itemData is List< DATATABLE > )
			{
				List< DATATABLE > temp = ( List< DATATABLE > )itemData;
				for ( int i = 0; i < temp.Count; i++ )
				{
					list.Add( temp[ i ].ConvertToDataset() );
				}
			}
			else
			{
				list = ( List< DATASET > )itemData;
			}
			
			List< DATASET > sortedList = new List< DATASET >();
			if ( SortByKey && !string.IsNullOrEmpty( SortKey ) )
			{
				sortedList = Helper.SortListByKey( list, SortKey );
			}
			else 
			{
				sortedList = list;
			}
			
			// ToArray copies the element references, so itemlist never shares the caller's or the
			// sorter's list object.
			itemlist.AddRange( sortedList.ToArray() );
		}
		else
		{
			if ( itemData is DATASET || itemData is DATATABLE )
			{
				DATASET data = null;
				if ( itemData is DATATABLE )
				{
					data = ( ( DATATABLE )itemData ).ConvertToDataset();
				}
				else
				{
					data = ( DATASET )itemData;
				}
				
				// The single-object form is used only if ListKey holds exactly a List<DATASET>.
				// Otherwise nothing is added.
				if ( data.ContainsKey( ListKey ) && data[ ListKey ] is List< DATASET > )
				{
					List< DATASET > list = new List<DATASET>();
					if ( SortByKey && !string.IsNullOrEmpty( SortKey ) )
					{
						list = Helper.SortListByKey( ( List< DATASET > )data[ ListKey ], SortKey );	
					}
					else
					{
						list = ( List< DATASET > )data[ ListKey ];	
					}
				
					itemlist.AddRange( list.ToArray() );
				}
			}
		}
		
		ShowPage();
	}
	
	public void ShowPage()
	{
		if ( isActiveAndEnabled )
		{
			// Any build already running is stopped first, so repeated calls restart from scratch
			// instead of interleaving two builds.
			StopCoroutine( "_showPage" );
			StartCoroutine( "_showPage" );
		}
		else
		{
			// While inactive the build is only flagged; _onEnable performs it.
			_delayedShowPage = true;
		}
	}
	
	private IEnumerator _showPage()
	{
		_showingPage = true;
		_cleanUp();
		if ( MaxEntriesPerPage > 0 )
		{
			// The page index is clamped to the last page. Example: 23 entries at 10 per page gives
			// ceil(2.3)=3 pages, so page 5 becomes 2. With no entries, Max(0, -1) keeps it at 0.
			_curPageIndex = Mathf.Min( _curPageIndex, Mathf.Max( 0, Mathf.CeilToInt( (float)itemlist.Count / MaxEntriesPerPage ) - 1 ) );
		}

		// count is the exclusive end index of this page. Example: page 2 of 23 entries at 10 per
		// page gives min(30, 23)=23, the loop covers 20..22, and numItemsToLoad is 3.
		int count = ( MaxEntriesPerPage > 0 ) ? Mathf.Min( MaxEntriesPerPage * ( _curPageIndex + 1 ), itemlist.Count ) : itemlist.Count;
		_maxPageNum = Mathf.CeilToInt( (float)itemlist.Count / MaxEntriesPerPage );
		int numItemsToLoad = count - ( _curPageIndex * MaxEntriesPerPage );

		DATASET populateProgress = new DATASET();

		for ( int i = _curPageIndex * MaxEntriesPerPage; i < count; i++ )
		{	
			_createItem( itemlist[ i ], i );
			// Yielding after each item spreads creation over frames, one item per frame.
			yield return null;
			
			// Progress runs from just above 0 to 1 over this page only, since the page start is
			// subtracted from i; on every page it reaches exactly 1.
			populateProgress[ PopulateProgressKey ] = (float)(i + 1 - _curPageIndex * MaxEntriesPerPage)/ numItemsToLoad;
			
			// The same DATASET is reused for every step and only its progress value is
			// overwritten. Listeners should read it during the callback.
			OutputParameter = populateProgress;
			UIEventDelegate.Execute( OnPopulaProgressDelegateList );

		}
		_populate();

		if ( CurrentPageLabel != null )
		{
			// Shows a 1-based page number, or "0" when there are no pages.
			CurrentPageLabel.text = ( _maxPageNum <= 0 ) ? "0" : ( _curPageIndex + 1 ).ToString();
		}
		if ( TotalPageLabel != null )
		{
			TotalPageLabel.text = _maxPageNum.ToString();
		}
		
		// After the progress callbacks, OutputParameter is restored to the list's own input before
		// the populated and page-change delegates fire.
		OutputParameter = InputParameter;
		UIEventDelegate.Execute( OnPopulatedDelegateList );
		UIEventDelegate.Execute( OnPageChangeDelegateList );
 
		_showingPage = false;
	}
	
	public void SetPageByData( object itemData )
	{
		if ( MaxEntriesPerPage <= 0 )
		{
			return;
		}
		
		if ( itemData is DATASET )
		{
			DATASET data = ( DATASET )itemData;
			if ( data.ContainsKey( PageKey ) )
			{
				int page = System.Convert.ToInt32( data[ PageKey ] );
				if ( page < _maxPageNum )
				{
					_curPageIndex = page;
					ShowPage();
				}
			}
		}
	}
	
	public void ResetPage()
	{
		_curPageIndex = 0;
		ShowPage();
	}
	
	public void NextPage()
	{
		if ( MaxEntriesPerPage <= 0 )
		{
			return;
		}
		
		// Stops at the last page. Example: with 3 pages, index 2 + 1 >= 3, so nothing happens.
		if ( _curPageIndex + 1 >= _maxPageNum )
		{
			return;
		}
		
		_curPageIndex++;
		ShowPage();
	}
	
	public void PrevPage()
	{
		if ( MaxEntriesPerPage <= 0 )
		{
			return;
		}
		
		if ( _curPageIndex - 1 < 0 )
		{
			return;
		}
		
		_curPageIndex--;
		ShowPage();
	}
	
	public override void Refresh()
	{
		// Renumbers each UIBase to its current position and re-runs Init with the data it already
		// holds, which realigns indices after items are removed.
		for ( int i = 0; i < _itemUIBaseList.Count; i++ )
		{
			if ( _itemUIBaseList[ i ] == null )
			{
				continue;
			}
			_itemUIBaseList[ i ].Index = i;
			_itemUIBaseList[ i ].Init( _itemUIBaseList[ i ].InputParameter );
		}
	}
			
	public void AddToList( object itemData )
	{
		if ( itemData is DATASET )
		{
			_createItem( itemData, ItemList.Count );
			DATASET parm = ( DATASET )itemData;
			if ( parm.ContainsKey( "MaxItemList" ) )
			{
				int maxItemList = System.Convert.ToInt32( parm[ "MaxItemList" ] );
				if ( ItemList.Count > maxItemList )
				{
					_removeItem( 0 );
				}
			}
						
			
			_populate();
			
			UIEventDelegate.Execute( OnAddToListDelegateList );
		}
	}
	
	public void RemoveFromList( object itemData )
	{
		if ( itemData is DATASET )
		{
			DATASET parm = ( DATASET )itemData;
			// The "index" entry is a position in ItemList; out-of-range values are ignored by
			// _removeItem.
			int index = System.Convert.ToInt32( parm[ "index" ]);
			_removeItem( index );
		}
	}
	
	private void _removeItem( int index )
	{
		if ( index < 0 || index >= ItemList.Count )
		{
			return;
		}
		// Removal from the grid and from _itemUIBaseList must happen while ItemList[index] still
		// refers to the object, so RemoveAt comes last.
		Grid.RemoveChild( ItemList[ index ].transform );
		_itemUIBaseList.Remove( ItemList[ index ].GetComponent< UIBase >() );
		DestroyImmediate( ItemList[ index ] );
		ItemList.RemoveAt( index );
	}
	
	protected void _populate()
	{		 
		if ( ItemList.Count > 0 )
		{
			for ( int i = 0; i < ItemList.Count; i++ )
			{
				ItemList[ i ].transform.parent = Grid.transform;
				ItemList[ i ].transform.localScale = _itemScale;
				ItemList[ i ].SetActive( true );
			}
			Grid.repositionNow = true;
			Grid.Reposition();
			
			if ( MoveToTopAfterPopulate )
			{
				MoveToTop();
			}
		}
	}
	
	public void Clean()
	{
		_cleanUp();
	}
	
	public void MoveToTop()
	{
		if ( ScrollView == null || ScrollView.panel == null )
		{
			return;
		}
		
		Vector2 clipSize = ScrollView.panel.GetViewSize();
		Vector3 scrollSize = ScrollView.bounds.size;
		
		float bottomPosY = Grid.cellHeight * ItemList.Count;
		float topPosX = Grid.cellWidth * ItemList.Count;
		
		if ( ScrollView.canMoveHorizontally && topPosX > clipSize.x )
		{
			ScrollView.MoveRelative( Vector3.right * scrollSize.x * 0.5f );
		}
		
		
		if ( ScrollView.canMoveVertically && bottomPosY > clipSize.y )
		{
			ScrollView.MoveRelative( Vector3.up * scrollSize.y * -0.5f );
		}
	}
	
	public void MoveToBot()
	{
		if ( ScrollView == null || ScrollView.panel == null )
		{
			return;
		}
		
		Vector2 clipSize = ScrollView.panel.GetViewSize();
		Vector3 scrollSize = ( ScrollView.bounds.size / 1000 );
		
		Vector3 startMomentum;
                        
		startMomentum = ScrollView.currentMomentum;

		if ( ScrollView.canMoveHorizontally )
		{
			startMomentum += Vector3.right * scrollSize.x * 0.5f;
		}
		
		if ( ScrollView.canMoveVertically )
		{
			startMomentum += Vector3.up * scrollSize.y * 0.5f;
		}
		
		ScrollView.currentMomentum = startMomentum;
	}
	
	public void MoveToSelectedItem()
	{
		if ( ScrollView == null || ScrollView.panel == null )
		{
			return;
		}
		
		// Moves are relative to the current scroll position, scaled by cell size and the selected
		// index.
		if ( ScrollView.canMoveHorizontally )
		{
			ScrollView.MoveRelative( -Vector3.right * ( Grid.cellWidth * Mathf.Max( _curSelectedIndex - 1 ) ) );
		}
		if ( ScrollView.canMoveVertically )
		{
			ScrollView.MoveRelative( Vector3.up * ( Grid.cellHeight * Mathf.Max( _curSelectedIndex - 1 ) ) );
		}
	}
	
	public void SelectFirstItem()
	{ 
		// Simulates a click, so the first item's own click rules decide whether a selection
		// actually happens.
		if( _itemUIBaseList.Count > 0 )
			_itemUIBaseList[0].DoClick();
	}

	public void SelectItemByIndex( object parm )
	{
		if ( parm != null && parm is DATASET )
		{
			DATASET data = ( DATASET )parm;
			
			if ( data.ContainsKey( SelectItemByIndexKey ) )
			{
				int index = System.Convert.ToInt32( data[ SelectItemByIndexKey ] );
				
				if ( index >= 0 && index < _itemUIBaseList.Count )
				{
					_itemUIBaseList[ index ].DoClick();	
				}
			}
		}
	}
	
	public void UpdateSelectedIndex( object parm )
	{
		if ( parm != null && parm is DATASET )
		{	
			DATASET data = ( DATASET )parm;
			
			if ( data.ContainsKey( "index" ) )
			{
				int index = System.Convert.ToInt32( data[ "index" ] );
				
				if ( index >= 0 && index < _itemUIBaseList.Count )
				{
					// Goes through the SelectedItemIndex setter, which selects and notifies only
					// when the index actually changes.
					SelectedItemIndex = index;
				}
			}
		}
	}
	
	public void LockAllItems()
	{
		for ( int i = 0; i < _itemUIBaseList.Count; i++ )
		{
			_itemUIBaseList[ i ].Lock();
		}
	}
	
	public void UnlockAllItems()
	{
		for ( int i = 0; i < _itemUIBaseList.Count; i++ )
		{
			_itemUIBaseList[ i ].UnLock();
		}
	}
	
	public void SelectItem( UIBase uiBase, object parm )
	{		
		_curSelectedIndex = uiBase.Index;
		for ( int i = 0; i < _itemUIBaseList.Count; i++ )
		{
			_itemUIBaseList[ i ].Select( i == _curSelectedIndex );
		}
		OutputParameter = uiBase.InputParameter;
		UIEventDelegate.Execute( OnItemSelectedDelegateList );
	}
	
	public void SetSelectedItem( UIBase uiBase, object parm )
	{
		_curSelectedIndex = uiBase.Index;
		Debug.Log("selected item : " + _curSelectedIndex);

		UIEventDelegate.Execute( OnItemSelectedDelegateList );		
	}	
	
	protected void _createItem( object parm, int index )
	{
		if ( ItemPrefab == null )
		{
			return;
		}
		
		GameObject newObj = (GameObject)Instantiate( ItemPrefab );
		newObj.name =  "item_" + index;
		newObj.SetActive( true );

		UIBase baseScript = newObj.GetComponent< UIBase >();
		if ( baseScript != null )
		{
			baseScript.Index = index;
			if ( OverwriteIndex && parm != null && parm is DATASET && parm is DATASET )
			{
				DATASET data = ( DATASET )parm;
				data["index"] = index;
				parm = data;
			}
			baseScript.Init( parm );
			_itemUIBaseList.Add( baseScript);
		}
		

		_onCreateItem( newObj, parm );
		ItemList.Add( newObj );

		newObj.SetActive( false );
	}
	
	protected List< UIBase> _itemUIBaseList = new List< UIBase>();
	
	/// <summary>
	/// Hook for subclasses to customise each clone after Init and before it joins ItemList.
	/// </summary>
	protected virtual void _onCreateItem( GameObject go, object parm)
	{	
	}
	
	protected virtual void _cleanUp()
	{
		for ( int i = 0; i < ItemList.Count; i++ )
		{
			if ( ItemList[ i ] != null )
			{
				Grid.RemoveChild( ItemList[ i ].transform );
				DestroyImmediate( ItemList[ i ] );
			}
		}
		ItemList.Clear();
		_itemUIBaseList.Clear();
		Grid.repositionNow = true;
		Grid.Reposition();
	}
	
	void _onGridReposition()
	{
		if ( ScrollView != null )
			ScrollView.ResetPosition();
	}
}
