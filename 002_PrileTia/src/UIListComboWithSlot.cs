/*
 * Shows up to eight "combo with" icons for a hero whose id is the input DATASET's Key. It looks up
 * that hero in the hero repository, reads the table list stored under Key, and maps each entry's
 * Key to a slot sprite name. Lists of 1–3 or 7–8 entries fill slots in order, and lists of 4–6 use
 * a fixed slot arrangement.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIListComboWithSlot : UIBase
{
	public List< UISprite > Slots = new List< UISprite >();
	public string Key = "combowith";
	
	protected override bool _onInit( object parm )
	{	
		// Every slot is hidden first, so each early exit (fewer than 8 slots, no hero data, no
		// list, an empty list or more than 8 entries) leaves all slots hidden.
		_setEmpty();
		
		if ( Slots.Count >= 8 && parm != null && parm is DATASET )
		{
			DATASET input = ( DATASET )parm;
			// The input's Key is converted to an int and used as the hero id.
			List< DATASET >  data = RepoManager.GetRepoData( RepoManager.Instance.HeroRepoID, System.Convert.ToInt32( input.Key ) );
		
			if ( data != null && data.Count > 0 )
			{
				List< DATATABLE > comboWith = data[ 0 ].GetTableList( Key );
				if ( comboWith != null )
				{
					switch( comboWith.Count )
					{
					case 1:
					case 2:
					case 3:
					case 7:
					case 8:
						_fillNormal( comboWith );
						break;
					case 4:
					case 5:
					case 6:
						_fillToJustified( comboWith );
						break;
					}
				}	
			}
		}
		
		return true;
	}
	
	private void _setEmpty()
	{
		for ( int i = 0; i < Slots.Count; i++ )
		{
			Slots[ i ].gameObject.SetActive( false );
		}
	}
	
	private void _fillNormal( List< DATATABLE > data )
	{
		int numSlotFilled = 0;
		for ( int i = 0; i < data.Count; i++ )
		{
			Slots[ i ].gameObject.SetActive( true );
			Slots[ i ].spriteName = data[ i ].Key;	
			numSlotFilled++;
		}
		
		for ( int i = numSlotFilled; i < Slots.Count; i++ )
		{
			Slots[ i ].gameObject.SetActive( false );
		}
	}
	
	private void _fillToJustified( List< DATATABLE > data )
	{
		Slots[ 0 ].gameObject.SetActive( true );
		Slots[ 0 ].spriteName = data[ 0 ].Key;
		
		switch ( data.Count )
		{
		case 4:
			Slots[ 1 ].spriteName = data[ 1 ].Key;
			Slots[ 4 ].spriteName = data[ 2 ].Key;
			Slots[ 5 ].spriteName = data[ 3 ].Key;
			
			Slots[ 1 ].gameObject.SetActive( true );
			Slots[ 4 ].gameObject.SetActive( true );
			Slots[ 5 ].gameObject.SetActive( true );
			Slots[ 2 ].gameObject.SetActive( false );
			Slots[ 3 ].gameObject.SetActive( false );
			Slots[ 6 ].gameObject.SetActive( false );
			Slots[ 7 ].gameObject.SetActive( false );
			break;
		case 5:
			Slots[ 1 ].spriteName = data[ 1 ].Key;
			Slots[ 2 ].spriteName = data[ 2 ].Key;
			Slots[ 4 ].spriteName = data[ 3 ].Key;
			Slots[ 5 ].spriteName = data[ 4 ].Key;
			
			Slots[ 1 ].gameObject.SetActive( true );
			Slots[ 2 ].gameObject.SetActive( true );
			Slots[ 4 ].gameObject.SetActive( true );
			Slots[ 5 ].gameObject.SetActive( true );
			Slots[ 3 ].gameObject.SetActive( false );
			Slots[ 6 ].gameObject.SetActive( false );
			Slots[ 7 ].gameObject.SetActive( false );
			break;
		case 6:
			Slots[ 1 ].spriteName = data[ 1 ].Key;
			Slots[ 2 ].spriteName = data[ 2 ].Key;
			Slots[ 4 ].spriteName = data[ 3 ].Key;
			Slots[ 5 ].spriteName = data[ 4 ].Key;
			Slots[ 6 ].spriteName = data[ 5 ].Key;
			
			Slots[ 1 ].gameObject.SetActive( true );
			Slots[ 2 ].gameObject.SetActive( true );
			Slots[ 4 ].gameObject.SetActive( true );
			Slots[ 5 ].gameObject.SetActive( true );
			Slots[ 6 ].gameObject.SetActive( true );
			Slots[ 3 ].gameObject.SetActive( false );
			Slots[ 7 ].gameObject.SetActive( false );
			break;
		}
	}
}
