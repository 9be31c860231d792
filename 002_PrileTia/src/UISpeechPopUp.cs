/*
 * Plays a scripted dialogue in a popup, one line per ShowSpeech call, with up to two speaker
 * models placed in holder transforms. LoadSpeech starts _loadParam, which reads the input
 * parameter and looks up each listed speech id in the speech repository. For each id it builds a
 * SpeechInfo with text, speaker ids, positions, animations and offsets, and then either shows the
 * first line or calls Lock. ShowSpeech hides the previous speakers, starts a _loadAndShowSpeaker
 * coroutine for each of the first two speakers and advances _curSpeechIndex; once every line has
 * been shown, the next call deactivates the popup. Speaker entities load asynchronously through
 * ResourceManager and are kept in _speakerCache by id, so lines can reuse them; they are destroyed
 * with the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UISpeechPopup : UIPopup
{
    /// <summary>
    /// Holds the settings for one line, parsed from one speech repository row. The list fields are
    /// index-aligned with Speakers, and positions 0 and 1 map to holders 0 and 1.
    /// </summary>
    private class SpeechInfo
    {
        public int ID;

        public string SpeakerName;

        public string Text;

        public bool ShowSpeaker;

        public bool Is2D;

        /// <summary>
        /// An index into Speakers, not a speaker id. That position gets full scale and
        /// ActiveSpeakerColor.
        /// </summary>
        public int ActiveSpeaker;

        /// <summary>
        /// Values of 0 or less put the name tag on the left; positive values put it on the right.
        /// </summary>
        public int ActiveSpeakerPos;

        public float InactiveSpeakerScale;

        public List<int> Speakers = new List<int>();

        public List<string> SpeakerAnim = new List<string>();

        public List<int> SpeakerPos = new List<int>();

        public List<float> xAdjustPercent = new List<float>();

        public List<float> yAdjustPercent = new List<float>();
    }


    /// <summary>
    /// When set, a shown speaker takes its holder's layer, including on its skinned meshes.
    /// </summary>
    public bool SetToHolderLayer = false;

    public Transform SpeechGroup;

    public UILabel SpeechText = null;
    public UILabel SpeechNameText = null;

    public UISprite SpeechBG = null;
    public UISprite SpeechNameBG = null;

    [HideInInspector]
    public List<UIEventDelegate> OnShowSpeechDelegateList = new List<UIEventDelegate>();

    public List<Transform> SpeakerHolders = new List<Transform>();
    public List<Transform> SpeakerHolders2D = new List<Transform>();

    public int SpeechBGMinHeight = 120;

    public Color ActiveSpeakerColor = Color.white;

    public Color NonActiveSpeakerColor = Color.gray;


    /// <summary>
    /// Index of the next line to show; _loadParam resets it to 0.
    /// </summary>
    private int _curSpeechIndex;
    /// <summary>
    /// The distinct speaker ids of the speech currently being parsed. It is cleared for each speech
    /// and read by _preloadSpeakers.
    /// </summary>
    private List<int> _speakerIdList = new List<int>();
    private List<SpeechInfo> _speechList = new List<SpeechInfo>();

    /// <summary>
    /// The entities shown for the current line; they are hidden at the start of the next
    /// ShowSpeech.
    /// </summary>
    private List<Entity> _curSpeakers = new List<Entity>();
    private Vector3 _speechNameBGLocalPos = Vector3.zero;
    private float _speechNameBGWidth;

    /// <summary>
    /// Owns the instantiated speaker entities. Ids of 0 or less are never looked up here.
    /// </summary>
    private Dictionary<int, Entity> _speakerCache = new Dictionary<int, Entity>();

    private int _numSpeakersLoaded;

    protected override void _onAwake()
    {
        // The original position and width of the name tag are captured here and serve as the
        // reference for the left or right offset in ShowSpeech.
        if( SpeechNameBG != null ) {
            _speechNameBGLocalPos = SpeechNameBG.transform.localPosition;
            _speechNameBGWidth = SpeechNameBG.width;
        }
        base._onAwake();
    }

    protected override void _loadInitParameter( object parm )
    {
        // Keeps the raw parameter for _loadParam. It does not call the UIPopup version, so no
        // "thispopup" entry is written.
        InputParameter = parm;
    }

    private void _preloadSpeakers()
    {
        // Starts a background load for each id of the current speech that is not yet cached; the
        // results arrive in _doneLoadSpeaker.
        for( int i = 0; i < _speakerIdList.Count; ++i ) {
            if( !_speakerInCache( _speakerIdList[i] ) ) {
                _loadSpeaker( _speakerIdList[i] );
            }
        }
    }

    protected override void _onDestroy()
    {
        base._onDestroy();

        Entity entity = null;
        // Every entry of _curSpeakers is also in this cache, so destroying the cache entries
        // covers them too.
        foreach( var pair in _speakerCache ) {
            entity = pair.Value;
            if( entity != null ) {
                Destroy( entity.gameObject );
            }
        }

        _speakerCache.Clear();
    }

    public void LoadSpeech()
    {
        // Reads InputParameter as it is at the time of the call.
        StartCoroutine( "_loadParam", InputParameter );
    }

    public void ShowSpeech()
    {
        // Each call shows one line; the call after the last line closes the popup.
        if( _curSpeechIndex < _speechList.Count ) {
            for( int i = 0; i < _curSpeakers.Count; ++i ) {
                _curSpeakers[i].gameObject.SetActive( false );
            }

            _curSpeakers.Clear();


            SpeechInfo speechInfo = _speechList[_curSpeechIndex];

            if( speechInfo.ShowSpeaker ) {
                // At most the first two speakers are shown. A speaker that is still loading
                // appears later, when its coroutine resumes through the load callback.
                for( int i = 0; i < Mathf.Min( 2, speechInfo.Speakers.Count ); ++i ) {
                    StartCoroutine( "_loadAndShowSpeaker", new object[] { speechInfo, i } );
                }
            }

            SpeechNameText.text = speechInfo.SpeakerName;

            SpeechText.text = speechInfo.Text;

            if( SpeechNameBG != null ) {
                // Example: with screen width 1000 and tag width 200, the offset is ±0.95 * 800 *
                // 0.5 = ±380 from the original position, to the left when ActiveSpeakerPos is 0 or
                // less.
                SpeechNameBG.transform.localPosition = _speechNameBGLocalPos + ( ( speechInfo.ActiveSpeakerPos <= 0 ? -.95f : .95f ) * Vector3.right ) * ( UIManager.ScreenSize[0] - _speechNameBGWidth ) * .5f;
            }
            
            // Incremented before OnShowSpeechDelegateList runs, so the delegates see the index
            // already pointing at the next line.
            _curSpeechIndex++;

            UIEventDelegate.Execute( OnShowSpeechDelegateList );
        }
        else {
            Deactivate();
        }
    }

    private Entity _getSpeaker( int id )
    {
        // Ids of 0 or less mean no speaker.
        if( id <= 0 ) {
            return null;
        }

        if( _speakerCache.ContainsKey( id ) ) {
            return _speakerCache[id];
        }

        return null;
    }

    private bool _speakerInCache( int id )
    {
        if( id <= 0 ) {
            return false;
        }

        return ( _speakerCache.ContainsKey( id ) );
    }

    private IEnumerator _loadParam( object parm )
    {
        _curSpeechIndex = 0;
        _speechList.Clear();
        
        DATASET dialogData = null;
        
        // A list parameter uses only its first DATASET. Any other type leaves dialogData null and
        // the speech list empty, so in the default mode ShowSpeech closes the popup at once.
        if( parm != null && parm is List<DATASET> ) {
            List<DATASET> dialog = (List<DATASET>)parm;
            if( dialog.Count > 0 ) {
                dialogData = dialog[0];
            }
        }
        else if( parm != null && parm is DATASET ) {
            dialogData = (DATASET)parm;
        }

        bool showSpeechAfterLoad = true;

        if( dialogData != null ) {
            // Defaults to true. When false, the popup stays locked after parsing and preloads
            // speakers instead.
            if( dialogData.ContainsKey( "showSpeechAfterLoad" ) ) {
                showSpeechAfterLoad = Convert.ToBoolean( dialogData["showSpeechAfterLoad"] );
            }

            List<DATATABLE> dialogSpeechList = dialogData.GetTableList( "speech" );
            DATATABLE speechTable = null;
            if( dialogSpeechList != null ) {
                for( int i = 0; i < dialogSpeechList.Count; ++i ) {
                    // Cleared for each speech, so the preload below covers only this speech's
                    // speakers.
                    _speakerIdList.Clear();

                    SpeechInfo speechInfo = new SpeechInfo();
                    speechInfo.ID = Convert.ToInt32( dialogSpeechList[i].GetValue( "id" ) );
                    // The default of 1 keeps inactive speakers at full size unless inactivescale
                    // is given.
                    speechInfo.InactiveSpeakerScale = 1;
                    
                    speechTable = RepoManager.GetRepoDataTable( RepoManager.Instance.SpeechRepoID, speechInfo.ID );
                    if( speechTable != null ) {
                        speechInfo.ShowSpeaker = Convert.ToBoolean( speechTable.GetValue( "showSpeaker" ) );

                        if( speechTable.ContainsKey( "is2D" ) ) {
                            speechInfo.Is2D = Convert.ToBoolean( speechTable.GetValue( "is2D" ) );
                        }

                        if( speechTable.ContainsKey( "inactivescale" ) ) {
                            speechInfo.InactiveSpeakerScale = Convert.ToSingle( speechTable.GetValue( "inactivescale" ) );
                        }

                        if( speechTable.ContainsKey( "inactivecolor" ) ) {
                            string colorStr = speechTable.GetValue( "inactivecolor" );

                            // The format is r,g,b with an optional a; fewer than three parts
                            // leaves the colour unchanged. The value sets the popup-wide
                            // NonActiveSpeakerColor, so the last speech that has this key applies
                            // to every line.
                            string[] colorSplit = colorStr.Split( ',' );
                            if( colorSplit.Length >= 3 ) {
                                float r = Convert.ToSingle( colorSplit[0].Trim() ),
                                    g = Convert.ToSingle( colorSplit[1].Trim() ),
                                    b = Convert.ToSingle( colorSplit[2].Trim() ),
                                    a = ( colorSplit.Length > 3 ? Convert.ToSingle( colorSplit[3].Trim() ) : 1 );

                                NonActiveSpeakerColor = new Color( r, g, b, a );
                            }
                        }

                        if( speechInfo.ShowSpeaker ) {
                            string speakerID = speechTable.GetValue( "speakerID" );

                            // Ids are comma-separated. A repeated id appears twice in Speakers but
                            // only once in _speakerIdList.
                            string[] speakerIDSplit = speakerID.Split( ',' );
                            int speakerid = 0;
                            for( int s = 0; s < speakerIDSplit.Length; ++s ) {
                                speakerid = Convert.ToInt32( speakerIDSplit[s].Trim() );
                                if( s < speakerIDSplit.Length ) {
                                    speechInfo.Speakers.Add( speakerid );
                                }

                                if( !_speakerIdList.Contains( speakerid ) ) {
                                    _speakerIdList.Add( speakerid );
                                }
                            }

                            string speakerPos = speechTable.GetValue( "speakerPos" );

                            string[] speakerPosSplit = speakerPos.Split( ',' );
                            for( int s = 0; s < speakerPosSplit.Length; ++s ) {
                                speechInfo.SpeakerPos.Add( Convert.ToInt32( speakerPosSplit[s].Trim() ) );
                            }

                            string anim = speechTable.GetValue( "speakerAnim" );

                            string[] animSplit = anim.Split( ',' );
                            for( int s = 0; s < animSplit.Length; ++s ) {
                                speechInfo.SpeakerAnim.Add( animSplit[s].Trim() );
                            }

                            // Offsets for 2D speakers, one per speaker position, which
                            // _loadAndShowSpeaker applies as raw local units.
                            string x_adjust = speechTable.GetValue( "xAdjustPercent" );
                            string y_adjust = speechTable.GetValue( "yAdjustPercent" );

                            string[] x_adjustSplit = x_adjust.Split( ',' );
                            for( int s = 0; s < x_adjustSplit.Length; ++s ) {
                                speechInfo.xAdjustPercent.Add( Convert.ToSingle( x_adjustSplit[s].Trim() ) );
                            }

                            string[] y_adjustSplit = y_adjust.Split( ',' );
                            for( int s = 0; s < y_adjustSplit.Length; ++s ) {
                                speechInfo.yAdjustPercent.Add( Convert.ToSingle( y_adjustSplit[s].Trim() ) );
                            }

                            string activeSpeaker = speechTable.GetValue( "activeSpeaker" );
                            speechInfo.ActiveSpeaker = Convert.ToInt32( activeSpeaker );

                            string activeSpeakerPos = speechTable.GetValue( "activeSpeakerPos" );
                            speechInfo.ActiveSpeakerPos = Convert.ToInt32( activeSpeakerPos );

                            // Preloading happens only in the locked mode, so the speakers are
                            // ready before a later ShowSpeech call.
                            if( !showSpeechAfterLoad ) {
                                _preloadSpeakers();
                            }
                        }
                    }

                    // Name and text come from the language lists of the same speech id, even when
                    // no speech row was found above.
                    speechInfo.SpeakerName = LanguageManager.ExtractFromLanguage( RepoManager.GetRepoDataTableList( RepoManager.Instance.SpeechRepoID, speechInfo.ID, "speakername" ) );
                    speechInfo.Text = LanguageManager.ExtractFromLanguage( RepoManager.GetRepoDataTableList( RepoManager.Instance.SpeechRepoID, speechInfo.ID, "language" ) );

                    // Check for replacement text
                    List<string> replacementStr = new List<string>();

                    speechInfo.SpeakerName = LanguageManager.ReplaceCharWithString( speechInfo.SpeakerName, replacementStr );
                    speechInfo.Text = LanguageManager.ReplaceCharWithString( speechInfo.Text, replacementStr );

                    _speechList.Add( speechInfo );
                }
            }
        }

        // Otherwise Lock is called, and the display is left to a later ShowSpeech call.
        if( showSpeechAfterLoad ) {
            ShowSpeech();
        }
        else {
            Lock();
        }

        yield break;
    }

    private IEnumerator _loadAndShowSpeaker( object p )
    {
        // The parameter is { SpeechInfo, index into Speakers }, packed by ShowSpeech or by
        // _doneLoadSpeakerForDisplay.
        object[] parm = p as object[];
        SpeechInfo speechInfo = parm[0] as SpeechInfo;
        int index = Convert.ToInt32( parm[1] );

        if( _speakerInCache( speechInfo.Speakers[index] ) ) {
            Entity entity = _getSpeaker( speechInfo.Speakers[index] );
            if( entity != null ) {
                // The holder list is chosen by Is2D; an index past its end keeps the entity's
                // current parent.
                List<Transform> holder = ( speechInfo.Is2D ? SpeakerHolders2D : SpeakerHolders );
                if( index < holder.Count ) {
                    entity.CacheTransform.parent = holder[index];
                }

                // Position is reset before the 2D offsets are added, so offsets do not build up
                // when a cached speaker is reused.
                entity.CacheTransform.localPosition = Vector3.zero;
                entity.CacheTransform.rotation = Quaternion.identity;

                if( speechInfo.Is2D ) {
                    entity.CacheTransform.localScale = Vector3.one;
                    // Example: xAdjustPercent 10 and yAdjustPercent -5 place the speaker at (10,
                    // -5, 0) inside its holder.
                    entity.CacheTransform.localPosition = Vector3.right * speechInfo.xAdjustPercent[index];
                    entity.CacheTransform.localPosition = entity.CacheTransform.localPosition + ( Vector3.up * speechInfo.yAdjustPercent[index] );

                    // Only 2D speakers are scaled, and the active position keeps scale 1.
                    entity.SetSkinMeshScale( Vector3.one * ( speechInfo.ActiveSpeaker == index ? 1 : speechInfo.InactiveSpeakerScale ) );
                }

                entity.gameObject.SetActive( true );

                if( SetToHolderLayer && entity.gameObject.layer != holder[index].gameObject.layer ) {
                    entity.gameObject.layer = holder[index].gameObject.layer;
                    entity.SetSkinMeshLayer( holder[index].gameObject.layer );
                }

                if( index < speechInfo.SpeakerPos.Count ) {
                    // The SpeakerPos value is used as the id of an event raised on the speaker
                    // object.
                    UIRaiseEvent.RaiseEventByID( speechInfo.SpeakerPos[index], entity.gameObject );
                }

                if( index < speechInfo.SpeakerAnim.Count ) {
                    entity.PlayAnim( speechInfo.SpeakerAnim[index] );
                }

                entity.SetSkinMeshColor( speechInfo.ActiveSpeaker == index ? ActiveSpeakerColor : NonActiveSpeakerColor );

                _curSpeakers.Add( entity );
            }
        }
        else {
            // If the speaker is not cached yet, it is loaded and cached, and then
            // _doneLoadSpeakerForDisplay restarts this coroutine to show it.
            _loadSpeaker( speechInfo.Speakers[index], true, speechInfo, index );
        }
        yield break;
    }

    private void _loadSpeaker( int id, bool loadAndShow = false, SpeechInfo speechInfo = null, int speakerIndex = 0 )
    {
        List<DATASET> result = RepoManager.GetRepoData( RepoManager.Instance.SpeakerRepoID, id );
        if( result.Count > 0 ) {
            // A missing path or bundle key passes null to ResourceManager.Load; an empty
            // repository result loads nothing.
            string path = ( result[0].ContainsKey( "path" ) ? (string)result[0]["path"] : null );
            string bundle = ( result[0].ContainsKey( "bundle" ) ? (string)result[0]["bundle"] : null );

            if( loadAndShow ) {
                // The popup's GameObject travels with the request, so the callback can tell
                // whether the popup was destroyed in the meantime.
                ResourceManager.Load( path, bundle, true, _doneLoadSpeakerForDisplay, new object[] { id, speechInfo, speakerIndex, gameObject } );
            }
            else {
                ResourceManager.Load( path, bundle, false, _doneLoadSpeaker, new object[] { id, gameObject } );
            }
        }
    }

    private void _doneLoadSpeaker( List<AssetBundleItemInfo> obj, object parm )
    {
        if( obj != null && obj.Count > 0 ) {
            object[] p = parm as object[];

            int id = Convert.ToInt32( p[0] );
            GameObject cacheObj = p[1] as GameObject;

            // A destroyed Unity object compares equal to null, so results that arrive after the
            // popup is gone are dropped.
            if( cacheObj == null ) {
                return;
            }

            GameObject go = Instantiate( obj[0].Obj ) as GameObject;
            Entity entity = go.GetComponent<Entity>();
            // Preloaded speakers stay inactive until _loadAndShowSpeaker places and enables them.
            go.SetActive( false );

            if( entity != null ) {
                // A speaker that loaded twice before the first result was cached keeps the first
                // copy.
                if( _speakerCache.ContainsKey( id ) ) {
                    Destroy( go );
                }
                else {
                    _speakerCache.Add( id, entity );
                }
            }
        }
    }

    private void _doneLoadSpeakerForDisplay( List<AssetBundleItemInfo> obj, object parm )
    {
        if( obj != null && obj.Count > 0 ) {
            object[] p = parm as object[];

            int id = Convert.ToInt32( p[0] );
            SpeechInfo speechInfo = p[1] as SpeechInfo;
            int index = Convert.ToInt32( p[2] );
            GameObject cacheObj = p[3] as GameObject;

            if( cacheObj == null ) {
                return;
            }

            GameObject go = Instantiate( obj[0].Obj ) as GameObject;
            Entity entity = go.GetComponent<Entity>();

            if( entity != null ) {
                // On a duplicate load, the new copy is discarded and the cached one is shown
                // instead.
                if( _speakerCache.ContainsKey( id ) ) {
                    Destroy( go );
                }
                else {
                    _speakerCache.Add( id, entity );
                }

                // The restarted coroutine now finds the id in the cache and takes the display
                // branch.
                StartCoroutine( "_loadAndShowSpeaker", new object[] { speechInfo, index } );
            }
        }
    }
}
