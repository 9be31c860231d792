/*
 * Keeps the static state that links deck selection, matchmaking and battle results, and turns
 * battle-manager events into UI flags, analytics and reward data. When the app loader reports
 * completion, repository data is cached into per-faction hero and campaign lists. Matchmaking runs
 * through server-manager callbacks that are subscribed for each attempt and removed as replies
 * arrive. Static flags record whether each side has answered and accepted, and the game server is
 * joined only when both accept. Both decks must be set before spawn info is built, and the battle
 * start and end handlers read the deck, stage ID and game type chosen earlier.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

using Holoville.HOTween;
using Holoville.HOTween.Core;
using Newtonsoft.Json.Linq;

using PrileTia.Nornelia;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;

/// <summary>
/// Singleton MonoBehaviour: the first instance survives scene loads and later ones destroy
/// themselves in Awake. Nearly all state and methods are static, so Instance is needed only for the
/// inspector-set IDs and the TimeScale property.
/// </summary>
public class GameManager:MonoBehaviour{
	public delegate void GameTimeEventHandler (float timeScale);
	/// <summary>
	/// Raised by the TimeScale setter with the new value, including every intermediate step of a
	/// SetTimeScale tween.
	/// </summary>
	public static event GameTimeEventHandler TimeScaleChangeEvent;

	public delegate void GameEventHandler(object parm);
	/// <summary>
	/// GameStartEvent receives null, GamePauseEvent the new paused bool, and GameEndEvent whether
	/// the battle was won.
	/// </summary>
	public static event GameEventHandler GameStartEvent;
	public static event GameEventHandler GamePauseEvent;
	public static event GameEventHandler GameEndEvent;

	/// <summary>
	/// These are public instance fields, so Unity serializes them and the inspector can override
	/// these defaults. Static code reads them through Instance, which must therefore exist before
	/// any of it runs.
	/// </summary>
	public int AppLoadedEventID = 42;
	public int DismissWaitPopupEventID = 14;
	public int ComboListCountChangeEventID = 70;
	public int HeroAddToComboEventID = 77;
	
	/// <summary>
	/// Flag IDs passed to UISetFlag. BattleResultFlagID carries both a bool for victory and a count
	/// holding the numeric BattleResult.
	/// </summary>
	public int BattleResultFlagID = 2;
	public int BattleOpponentFactionFlagID = 3;
	public int BattleOpponentIndexFlagID = 4;
	
	public int OpponentInfoPopupID = 21;
	public int PausePopupID = 6;
	
	/// <summary>
	/// Page and event IDs given to the UI layer; SpectatorJoinedEventID is raised at the end of
	/// every successful connect, not only for spectators.
	/// </summary>
	public int DefaultInGamePageID = 4;
	public int SpectatorJoinedEventID = 105;
	public int SpectatorInGamePageID = 16;

	public int ShowPVETipsEventID = 145;
	/// <summary>
	/// Tracks consecutive PVE losses on one game type and stage. _onEnd uses it to raise the tips
	/// event once the count reaches ConfigManager.MAX_PVE_LOSE_COUNT. stageId starts at -1, so the
	/// first recorded result never matches.
	/// </summary>
	private class GameResultInfo{
		public GAMETYPE gameType;
		public int stageId = -1;
		public int lossCount = 0;
	}
	
	public string DefaultInGameSceneName = "InGame";
	
	/// <summary>
	/// Key looked up in a PVP room record by SkipHeroCheck.
	/// </summary>
	public string SkipHeroCheckKey = "skipherocheck";
	
	/// <summary>
	/// Passed as the API identifier when a failed matchmaking result code is translated into a
	/// message.
	/// </summary>
	public int API_Find_Match = 27;

	
	/// <summary>
	/// Static, so it persists across scenes and keeps its value until SetGameType changes it, for
	/// example back to NONE in EndFPVPSeries.
	/// </summary>
	private static GAMETYPE _gameType = GAMETYPE.NONE;
	
	// local campaign variables
	private static Dictionary<GAMEFACTION, List<int>> _campaignList = new Dictionary<GAMEFACTION, List<int>>(); // token for level map etc
	/// <summary>
	/// Keyed by the player's current faction, so each faction remembers its own map scroll
	/// position.
	/// </summary>
	private static Dictionary<GAMEFACTION, int> _lastSelectedMapIndex = new Dictionary<GAMEFACTION, int>();
	
	// pvp heroes
	private static Dictionary<GAMEFACTION, List<int>> _heroesByFaction = new Dictionary<GAMEFACTION, List<int>>();
	/// <summary>
	/// Only heroes whose record holds an explicit false "isupgrade" value are added here. Heroes
	/// without that key appear only in _heroesByFaction.
	/// </summary>
	private static Dictionary<GAMEFACTION, List<int>> _heroesByFactionNoUpgrades = new Dictionary<GAMEFACTION, List<int>>();
	
	// pvp room entry
	private static Dictionary<int, RoomEntry> _pvpRoomEntry = new Dictionary<int, RoomEntry>();
	
	/// <summary>
	/// Created lazily on the first local result while loss tips are enabled.
	/// </summary>
	private static GameResultInfo _lastGameResult = null;
	
	// gameplay
	public static int PlayerFactionFlagID = 1;
	public static int TutorialModeFlagID = 5;
	
	/// <summary>
	/// Filled during battle by other code and read in _onEnd. Max is reported as is, and Cumulative
	/// / Counter as an average, e.g. 120 over 40 samples gives 3.0.
	/// </summary>
	public static int ActiveUnits_Max = 0;
	public static int ActiveUnits_Cumulative = 0;
	public static int ActiveUnits_Counter = 0;
	
	/// <summary>
	/// Attempted versus actual combo spawns, reported to analytics at battle end unless the match
	/// is a replay.
	/// </summary>
	public static int ComboSpawn_Attempt = 0;
	public static int ComboSpawn_Actual = 0;
	
	private float _timeScale = 1;
	/// <summary>
	/// Must stay a public property with this exact name, because SetTimeScale tweens it through the
	/// string "TimeScale". Each tween step goes through this setter and notifies listeners.
	/// </summary>
	public float TimeScale{
		get { return _timeScale; }
		set {
			_timeScale = value;
			if (TimeScaleChangeEvent != null)
				TimeScaleChangeEvent(_timeScale);
		}		
	}
	private static bool _isPaused = false;
	/// <summary>
	/// The setter does not compare against the old value, so every assignment runs the pause or
	/// unpause handler and raises GamePauseEvent. _onBattlePaused checks for a real change before
	/// assigning.
	/// </summary>
	public static bool IsPaused{
		get { return _isPaused; }
		set {
			_isPaused = value;
			if (_isPaused)
				_handlePause();
			else
				_handleUnpause();
			
			if (GamePauseEvent != null)
				GamePauseEvent(_isPaused);
		}
	}
	private static bool _isStarted = false;
	/// <summary>
	/// True between the battle-started and battle-ended callbacks.
	/// </summary>
	public static bool IsStarted{
		get { return _isStarted; }
	}
		
	/// <summary>
	/// _handleUnpause moves _gameStartTime forward by the length of each pause, so elapsed time
	/// excludes paused time. _pauseStartTime holds the moment the current pause began.
	/// </summary>
	private static float _gameStartTime;
	private static float _pauseStartTime;
	
	private static Deck _deck = null;
	private static Deck _opponentDeck = null;
	/// <summary>
	/// Read as a level ID for local games and as a PVP room ID for PVP lookups. 0 means no stage,
	/// and _onBattleStarted then skips its battle-start analytics.
	/// </summary>
	private static int _selectedStageID = 0;
	
	// Multiplayer
	private static bool _findingMatch = false;
	/// <summary>
	/// _repliedToMatchReq and _acceptedMatch describe the local player's answer; _opponentReplied
	/// and _opponentAcceptedMatch describe the opponent's. Together they decide when _onMatchMade
	/// runs and whether it connects or reports a rejection.
	/// </summary>
	private static bool _repliedToMatchReq = false;
	private static bool _acceptedMatch = false;
	private static bool _opponentReplied = false;
	private static bool _opponentAcceptedMatch = false;
	/// <summary>
	/// Server description of the current match. It is set on a successful find, newly created for
	/// spectators, and nulled when a search is cancelled or a non-local, non-boss battle ends.
	/// </summary>
	private static FindMatchEvent _curMatchInfo;
	/// <summary>
	/// Called with a DATASET whose "comparebool" says whether the match connected, plus a "message"
	/// on failure. It is cleared after a failure is reported.
	/// </summary>
	private static Action<DATASET> _findMatchDefferedCallback;
	
	// boss: for campaign
	private static Action<DATASET> _bossFightDeferredCallback;
	
	public static GAMETYPE GameType {
		get {
			return _gameType;
		}
	}
	
	public static Deck SelectedDeck
	{
		get
		{
			return _deck;
		}
	}
	
	
	public static bool IsFindingMatch
	{
		get
		{
			return _findingMatch;
		}
	}
	
	/// <summary>
	/// Cleared and refilled in place by the matchmaking code, so a reference returned by
	/// GetOpponentInfo sees those updates until SetOpponentInfo swaps the object.
	/// </summary>
	private static DATASET opponentInfo = new DATASET ();
	private static DATASET resultInfo = new DATASET ();
	
	// boss info
	private static DATASET selectedBossInfo = new DATASET ();
	
	/// <summary>
	/// The outer key is the player index (the local index and 1 minus it); the inner key is a hero
	/// or combo ID. InitHeroSpawnInfo rebuilds both tables from scratch.
	/// </summary>
	private static Dictionary<int, Dictionary<int, HeroSpawnInfo>> PlayerHeroInfo = new Dictionary<int, Dictionary<int, HeroSpawnInfo>>();
	private static Dictionary<int, Dictionary<int, HeroSpawnInfo>> PlayerComboInfo= new Dictionary<int, Dictionary<int, HeroSpawnInfo>>();

	
	/// <summary>
	/// Entries are created on demand by GetPlayerInfo. The spectator path reads "avatarid" from
	/// index 1.
	/// </summary>
	private static Dictionary<int, DATASET> _playerInfoDict = new Dictionary<int, DATASET>();
	
	// fpvp info
	private static Dictionary<long, int[]> _fpvpWinLoseCount = new Dictionary<long, int[]>();
	private static bool _inFPVPSeries = false;
	/// <summary>
	/// Set when the local player joins a friend's invite. FindFriendMatch then joins the friend's
	/// match instead of sending an invite.
	/// </summary>
	private static bool _isFriendPvpRequestReceiver = false;
	
	// spin rewards
	public static List<DATASET> SpinRewards = new List<DATASET> ();
	
	
	/// <summary>
	/// The running time-scale tween. It is killed before a new one starts and paused together with
	/// the game.
	/// </summary>
	private static Sequence _timeScaleSeq;
	private static GameManager _instance;
	public static GameManager Instance
	{
		get{
		 	return _instance;
		}
	}
	
	/// <summary>
	/// Keeps the first instance alive across scene loads. Any later GameManager destroys its own
	/// GameObject and returns before it can overwrite _instance.
	/// </summary>
	void Awake(){
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}
			
		DontDestroyOnLoad(this);
		_instance = this;
	}
	
	/// <summary>
	/// Paired with OnDisable, so these static handlers are detached whenever this component is
	/// disabled or destroyed.
	/// </summary>
	void OnEnable(){
		AppLoader.AppLoadedEvent += _onAppLoaded;
		ClientBattleManager.BattleStarted += _onBattleStarted;
		ClientBattleManager.BattlePaused += _onBattlePaused;
		ClientBattleManager.BattleEnded += _onBattleEnded;
	}
	
	void OnDisable(){
		AppLoader.AppLoadedEvent -= _onAppLoaded;
		ClientBattleManager.BattleStarted -= _onBattleStarted;
		ClientBattleManager.BattlePaused -= _onBattlePaused;
		ClientBattleManager.BattleEnded -= _onBattleEnded;
	}
	
	/// <summary>
	/// Leaves the game server if a battle manager exists, then saves the chat history before the
	/// app closes.
	/// </summary>
	void OnApplicationQuit(){
		if (ClientBattleManager.Instance != null)
			ClientBattleManager.Instance.LeaveGameServer();
		
		UIActionFriendChatCommands.SaveHistoryChat ();
	}
	
				
	/// <summary>
	/// Runs once the app loader reports completion. It raises the UI event, then rebuilds the
	/// per-faction campaign and hero lists from repository data. Old contents are cleared first, so
	/// a repeated load does not duplicate entries.
	/// </summary>
	private void _onAppLoaded(){
		UIRaiseEvent.RaiseEventByID(AppLoadedEventID, null);
		
		// get nations campaign list
		_campaignList.Clear();
		List<DATASET> repoData = RepoManager.GetRepoData(RepoManager.Instance.CampaignRepoID);
		for (int i=0;i<repoData.Count;i++){
			// A campaign record's key is its faction. Stage IDs are appended in table order, so a
			// list index is the stage's position on that faction's campaign map.
			GAMEFACTION faction = (GAMEFACTION)repoData[i].Key;
			if (!_campaignList.ContainsKey(faction)){
				_campaignList.Add(faction, new List<int>());
			}
			
			if (repoData[i].ContainsKey("levelid")){
				List<DATATABLE> stageList = repoData[i].GetTableList("levelid");
				if (stageList != null){
					for (int j=0;j<stageList.Count;j++){
						_campaignList[faction].Add(System.Convert.ToInt32(stageList[j].GetValue("id")));
					}
				}
			}
		}
		
		// get heroes by faction (used in pvp)
		_heroesByFaction.Clear();
		_heroesByFactionNoUpgrades.Clear();
		repoData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID);
		// Declared outside the loop and assigned only when a record has "isupgrade".
		bool isUpgrade = false;
		for (int i=0;i<repoData.Count;i++){
			if (repoData[i].ContainsKey("faction")){
				GAMEFACTION faction = (GAMEFACTION)System.Convert.ToInt32(repoData[i]["faction"]);
				
				if (!_heroesByFaction.ContainsKey(faction)){
					_heroesByFaction.Add(faction, new List<int>());
				}
				if (!_heroesByFactionNoUpgrades.ContainsKey(faction)){
					_heroesByFactionNoUpgrades.Add(faction, new List<int>());
				}
				
				// Every hero that has a faction goes into the full list, whether or not it is an
				// upgrade.
				_heroesByFaction[faction].Add(repoData[i].Key);
				if (repoData[i].ContainsKey("isupgrade")){
					isUpgrade = System.Convert.ToBoolean(repoData[i]["isupgrade"]);
					if (!isUpgrade)
						_heroesByFactionNoUpgrades[faction].Add(repoData[i].Key);
				}
			}
		}		
	}
	public static void ClearPVPRoomEntry(){
		_pvpRoomEntry.Clear();
	}
	public static bool HavePVPRoomEntry(int id) {
		return _pvpRoomEntry.ContainsKey (id);
	}
	public static bool HavePVPRoomEntryCache(){
		return _pvpRoomEntry.Count > 0;
	}
	public static RoomEntry GetPVPRoomEntry(int id){ 
		if (_pvpRoomEntry.ContainsKey (id))
			return _pvpRoomEntry [id];
		return null;
	}
	/// <summary>
	/// Returns a new list, so callers can modify it freely; the order follows the dictionary's
	/// enumeration.
	/// </summary>
	public static List<RoomEntry> GetPVPRoomEntryList(){
		List<RoomEntry> list = new List<RoomEntry> ();
		foreach (KeyValuePair<int, RoomEntry> item in _pvpRoomEntry) {
			list.Add(item.Value);
		}
		return list;
	}
	public static void SetPVPRoomEntry(RoomEntry room){
		// Keyed by RoomTypeId, so a later entry of the same type replaces the earlier one.
		_pvpRoomEntry [room.RoomTypeId] = room;
	}
	public static void SetPVPRoomEntryList(List<RoomEntry> room){
		// Replaces the whole cache. When the input repeats a room type, the last entry wins.
		_pvpRoomEntry.Clear ();
		for(int i=0;i<room.Count;i++){
			SetPVPRoomEntry(room[i]);
		}
	}
	
	// FPVP
	public static void SetInFPVPSeries(bool val){ 
		// Leaving a series also drops the receiver role, so the next FindFriendMatch sends a fresh
		// invite.
		_inFPVPSeries = val; 
		if (!_inFPVPSeries)
			_isFriendPvpRequestReceiver = false;
	}
	public static void SetInFPVPSeriesTrue(){ 
		SetInFPVPSeries (true); 
	}
	public static void SetInFPVPSeriesFalse(){ 
		SetInFPVPSeries (false); 
	}
	
	public static bool IsInFPVPSeries(){ 
		// Requires a known opponent UID as well as the flag, so clearing opponent info effectively
		// ends the series.
		return GetOpponentUId () != 0 && _inFPVPSeries;
	}
	
	public static void SetFPVPWinLose(long friendUID, int winCount, int loseCount){ 
		// Creates the two-slot array on first use, then overwrites both counts.
		if (!_fpvpWinLoseCount.ContainsKey (friendUID))
			_fpvpWinLoseCount [friendUID] = new int[2];
		_fpvpWinLoseCount [friendUID] [0] = winCount;
		_fpvpWinLoseCount [friendUID] [1] = loseCount;
	}
	public static void ClearFPVPWinLose(){ 
		SetInFPVPSeriesFalse ();
		_fpvpWinLoseCount.Clear (); 
	}
	
	public static void EndFPVPSeries(){
		// Order matters: the server reset and the count reset both read the opponent UID, which
		// ResetOpponentInfo clears, so they run first. Game type and stage then go back to NONE
		// and 0.
		if (GetOpponentUId() != 0)
			ServerManager.Instance.ResetFriendPVPSeries (GetOpponentUId ());
		
		ResetFPVPWinLose (GetOpponentUId ());
		SetInFPVPSeriesFalse ();
		ResetOpponentInfo ();
		SetGameType (GAMETYPE.NONE);
		SetSelectedStage (0);
	}
	
	
	public static void ResetFPVPWinLose(long friendUID){
		// Only zeroes an existing record; an unknown friend gets no entry.
		if (_fpvpWinLoseCount.ContainsKey (friendUID))
			SetFPVPWinLose (friendUID, 0, 0);
	}
	public static void IncreaseFPVPWinLose(long friendUID, bool win){
		if (!_fpvpWinLoseCount.ContainsKey (friendUID))
			_fpvpWinLoseCount [friendUID] = new int[2];
		
		if (win)
			_fpvpWinLoseCount [friendUID] [0]++;
		else
			_fpvpWinLoseCount [friendUID] [1]++;
	}
	
	public static int GetFPVPCount(long friendUID){ 
		// For example, 3 wins and 2 losses give 5. An unknown friend gives 0.
		return GetFPVPWinCount(friendUID) + GetFPVPLoseCount(friendUID);
	}
	public static int GetFPVPWinCount(long friendUID){ 
		if (_fpvpWinLoseCount.ContainsKey (friendUID))
			return _fpvpWinLoseCount [friendUID] [0];
		return 0; 
	}
	public static int GetFPVPLoseCount(long friendUID){ 
		if (_fpvpWinLoseCount.ContainsKey (friendUID))
			return _fpvpWinLoseCount [friendUID] [1];
		return 0; 
	}
	
	public static void SetTutorialMode(bool val){
		UISetFlag.SetFlag(TutorialModeFlagID, val, "tutorial mode");
	}
	
	public static void Clear(){
		// Resets friend-series counts, series flags and remembered map positions, and leaves
		// matchmaking and deck state untouched.
		ClearFPVPWinLose();
		SetInFPVPSeriesFalse();
		ClearLastSelectedMapIndex();
	}
		
	public static void StartGame ()
	{
		if (GameType == GAMETYPE.NONE)
			return;
	}
	
	public static void Pause (bool pause)
	{
		// Only local games can pause; for other game types the call is ignored. The flag is set
		// first so the battle manager receives the new value.
		if (IsGameTypeLocal ()) {
			IsPaused = pause;
			ClientBattleManager.Instance.Pause (IsPaused);
		}
	}
	
	public static void Restart (bool doReset)
	{
		// no hero and combo will spawn between restart since the players are not ready state
		InGameManager.LocalPlayerNotReady ();
		
		// Rebuilds spawn info with the local player at index 0, so both decks must already be set.
		// When doReset is true, the hero and combo list items are reinitialised too.
		InGameManager.Instance.Reset ();
		InitHeroSpawnInfo (0);
		
		ClientBattleManager.Instance.Reset (doReset);
		
		if (doReset) {
			UIListItem_Hero.Init();
			UIListItem_Combo.Init();
		}
	}
	
	public static void End ()
	{
		ClientBattleManager.Instance.Quit ();
	}
	
	public static void SetTimeScale(float targetScale, float timeToReach = 0){		
		// Returns early when already at the target. Otherwise any running tween is killed so two
		// never compete for TimeScale.
		if (Instance.TimeScale == targetScale)
			return;
		
		if (_timeScaleSeq != null){
			_timeScaleSeq.Kill();
			_timeScaleSeq = null;
		}
		
		// A zero or negative duration sets the value at once. A positive one eases the property by
		// name with EaseOutCirc, e.g. from 1 to 0.2 over 0.5 seconds, raising TimeScaleChangeEvent
		// at every step.
		if (timeToReach <= 0){
			Instance.TimeScale = targetScale;
			return;
		}
		
		_timeScaleSeq = new Sequence();		
		_timeScaleSeq.autoKillOnComplete = true;
		_timeScaleSeq.Insert(0, HOTween.To(Instance, timeToReach, new TweenParms().Prop("TimeScale", targetScale).Ease(EaseType.EaseOutCirc)));
		
		_timeScaleSeq.Play();
	}
	
	
	public static HeroSpawnInfo GetHeroSpawnInfo(int playerIndex, int heroId){
		// Returns null when the player index or hero ID is unknown, including before
		// InitHeroSpawnInfo has run.
		if(PlayerHeroInfo.ContainsKey (playerIndex) && PlayerHeroInfo[playerIndex].ContainsKey(heroId)){
			return PlayerHeroInfo[playerIndex][heroId];
		}
		
		return null;
	}
	
	public static void AddHeroSpawnInfo(int playerIndex, int heroId, HeroSpawnInfo info){
		// Needs the player's dictionary created by InitHeroSpawnInfo. Dictionary.Add throws if the
		// hero ID is already present.
		PlayerHeroInfo[playerIndex].Add(heroId, info);
	}
	
	public static HeroSpawnInfo GetComboSpawnInfo(int playerIndex, int comboId){
		if (PlayerComboInfo.ContainsKey (playerIndex) && PlayerComboInfo [playerIndex].ContainsKey (comboId)) {
			return PlayerComboInfo [playerIndex] [comboId];
		}
		
		return null;
	}
	
	// for local games
	public static void AcceptLocalMatch(int mapID, string avatarPath, string avatarBundle, string avatarName = ""){
		// Local matches always place the player at index 0, so both decks must be set first.
		// Opponent info is then rebuilt from the given avatar.
		InitHeroSpawnInfo (0);
		
		ResetOpponentInfo ();
		
		opponentInfo.Add ("nickname", avatarName);
		opponentInfo.Add("path", avatarPath);
		opponentInfo.Add("bundle", avatarBundle);
		// Stored as 1 when the player is HEAVEN and 0 otherwise. The faction flag is true when the
		// player is not HEAVEN, and the index flag is set false.
		opponentInfo.Add ("faction", PlayerManager.Faction == GAMEFACTION.HEAVEN ? 1 : 0);
		UISetFlag.SetFlag (Instance.BattleOpponentFactionFlagID, PlayerManager.Faction != GAMEFACTION.HEAVEN, "Opponent Faction");
		UISetFlag.SetFlag (Instance.BattleOpponentIndexFlagID, false, "Opponent Index");
	}
	
	
	
	public static void SetFriendPvpRequestReceiverBool(bool val){
		// Marks that the local player accepts a friend's invite rather than sending one.
		_isFriendPvpRequestReceiver = val;
	}
	
	public static bool NeedWaitForFriendPVPInvite(){ 
		// True while a series is active and the opponent's UID is higher than the local UID,
		// unless this side is already the receiver. FindFriendMatch uses the same test to hold
		// back its invite. Example: with local UID 100 and opponent 250 this side waits; with
		// local 250 and opponent 100 it sends.
		return IsInFPVPSeries() && GetOpponentUId() != 0 && (GetOpponentUId() > PlayerManager.UID) && (!_isFriendPvpRequestReceiver); 
	}
	
		
	public static long GetMatchID(){
		// 0 when no match info is held.
		if (_curMatchInfo != null)
			return _curMatchInfo.MatchId;
		
		return 0;
	}
	
	public static void CancelFindFriendMatch(){
		// Resets the search flags, the handshake flags and the receiver role. Server callbacks are
		// not touched here.
		_findingMatch = false;
		_opponentReplied = false;
		_opponentAcceptedMatch = false;
		_repliedToMatchReq = false;
		_acceptedMatch = false;
		
		_curMatchInfo = null;
		
		_isFriendPvpRequestReceiver = false;
	}
	
	
	
	/// <summary>
	/// Ignored while a search is already running. The sender path resets the handshake state,
	/// subscribes the reply handlers and sends an invite with the opponent UID, stage ID and deck;
	/// the result arrives in _onFindMatchResult. A receiver instead joins the friend's match
	/// through _joinFriendPVPMatch.
	/// </summary>
	public static void FindFriendMatch (Action<DATASET> defferedCallback) {
		Debug.Log ("FindFriendMatch: " + GetOpponentUId () + " : " + IsInFPVPSeries ());
		if (IsInFPVPSeries () && (GetOpponentUId () > PlayerManager.UID) && (!_isFriendPvpRequestReceiver)) {
			Debug.Log ("Already in a series, still waiting for INVITE");
			return;
		}
		
		if (_findingMatch== false) {
			_findingMatch = true;
			
			if (!_isFriendPvpRequestReceiver) {
				_opponentReplied = false;
				_opponentAcceptedMatch = false;
				_repliedToMatchReq = false;
				_acceptedMatch = false;
				
				_curMatchInfo = null;
				
				_findMatchDefferedCallback = defferedCallback;
				
				ServerManager.Instance.OnAcceptMatchCallback += _onOpponentResponseToMatch;
				ServerManager.Instance.OnDeclineMatchCallback += _onOpponentResponseToMatch;
				ServerManager.Instance.OnFriendPvpInviteCallback += _onFindMatchResult;
				ServerManager.Instance.OnLeaveMatchMakingCallback += _onLeaveMatchMaking;
				Debug.Log("FindFriendMatch : " + GetSelectedStageID());
				ServerManager.Instance.FriendPvpInvite (GetOpponentUId (), GetSelectedStageID(), GetSelectedDeck());
			}else{
				_joinFriendPVPMatch(defferedCallback);
			}
		}
	}
	
	/// <summary>
	/// Receiver side: the join result comes through the matchmaking callback rather than the invite
	/// callback, but it ends in the same _onFindMatchResult handler. Handshake flags are not reset
	/// on this path.
	/// </summary>
	private static void _joinFriendPVPMatch(Action<DATASET> defferedCallback){
		_findMatchDefferedCallback = defferedCallback;
		Debug.Log ("I should be joining friend match here : " + GetSelectedStageID());
		
		ServerManager.Instance.OnFindMatchMakingCallback += _onFindMatchResult;
		ServerManager.Instance.OnLeaveMatchMakingCallback += _onLeaveMatchMaking;
		ServerManager.Instance.OnAcceptMatchCallback += _onOpponentResponseToMatch;
		ServerManager.Instance.OnDeclineMatchCallback += _onOpponentResponseToMatch;
		
		ServerManager.Instance.JoinFriendPvpMatch(GetSelectedStageID(), GetSelectedDeck());
	}
	
	/// <summary>
	/// Standard matchmaking. Because of the _findingMatch guard, calls made during a search are
	/// ignored until it ends through a result, a leave or _onMatchMade. The handshake state is
	/// reset and all four handlers are subscribed before the request is sent.
	/// </summary>
	public static void FindMatch (Action<DATASET> defferedCallback) {
		if (_findingMatch == false) {
			_findingMatch = true;
			
			_opponentReplied = false;
			_opponentAcceptedMatch = false;
			_repliedToMatchReq = false;
			_acceptedMatch = false;
			
			_curMatchInfo = null;
			
			_findMatchDefferedCallback = defferedCallback;
			
			ServerManager.Instance.OnAcceptMatchCallback += _onOpponentResponseToMatch;
			ServerManager.Instance.OnDeclineMatchCallback += _onOpponentResponseToMatch;
			ServerManager.Instance.OnFindMatchMakingCallback += _onFindMatchResult;
			ServerManager.Instance.OnLeaveMatchMakingCallback += _onLeaveMatchMaking;
			
			ServerManager.Instance.FindMatchMaking (GetSelectedStageID(), GetSelectedDeck ());
		}
	}
	
	/// <summary>
	/// Shared by normal matchmaking and friend invites, so both subscriptions are removed first. On
	/// failure it unsubscribes the rest, reports a translated message through the deferred callback
	/// and ends the search. On success with a FindMatchEvent, it fills opponentInfo, applies boss
	/// overrides, sets the opponent faction flag and accepts the match at once.
	/// </summary>
	private static void _onFindMatchResult (ServerResult result, object payload){ 
		Debug.Log ("_onFindMatchResult");
		ServerManager.Instance.OnFindMatchMakingCallback -= _onFindMatchResult;
		ServerManager.Instance.OnFriendPvpInviteCallback -= _onFindMatchResult;
		
		if (result != ServerResult.Success) {
			Debug.Log ("fail to find match");
			ServerManager.Instance.OnAcceptMatchCallback -= _onOpponentResponseToMatch;
			ServerManager.Instance.OnDeclineMatchCallback -= _onOpponentResponseToMatch;
			ServerManager.Instance.OnLeaveMatchMakingCallback -= _onLeaveMatchMaking;
			
			ResetOpponentInfo();
			if (_findMatchDefferedCallback != null){
				DATASET parm = new DATASET();
				parm.Add("comparebool", false);
				parm.Add("message", APIManager.TranslateResultCodeToString(Instance.API_Find_Match, result));
				_findMatchDefferedCallback(parm);
			}
			
			_findingMatch = false;
			_findMatchDefferedCallback = null;
		} else {		
			if (payload != null && payload is FindMatchEvent) {
				_curMatchInfo = (FindMatchEvent)payload;
				
				Debug.Log("Found match: " + _curMatchInfo.GameServerIP + " : " + _curMatchInfo.MatchId);
				Debug.Log("opponent nickname: " + _curMatchInfo.OpponentNickname);
				Debug.Log("opponent portrait: " + _curMatchInfo.OpponentPortraitId);
				Debug.Log("opponent avatar id: " + _curMatchInfo.AvatarId);
				
				// set opponent info
				ResetOpponentInfo ();
				opponentInfo.Add ("UID", _curMatchInfo.OpponentId);
				// The nickname is added only when non-empty, so UI reading it must handle a
				// missing key.
				if (!string.IsNullOrEmpty (_curMatchInfo.OpponentNickname)) {
					opponentInfo.Add ("nickname", _curMatchInfo.OpponentNickname);
				}
				opponentInfo.Add ("battletag", _curMatchInfo.OpponentBattleTag);
				opponentInfo.Add ("level", _curMatchInfo.OpponentLevel);
				opponentInfo.Add ("wincount", _curMatchInfo.OpponentWins);
				opponentInfo.Add ("losecount", _curMatchInfo.OpponentLoses);
				opponentInfo.Add ("avatarid", _curMatchInfo.AvatarId);
				opponentInfo.Add ("portraitid", _curMatchInfo.OpponentPortraitId);
				
				// get sprite
				List<DATASET> portraitRepo = DataRepo.Get (RepoManager.Instance.PortraitRepoID, _curMatchInfo.OpponentPortraitId);
				// The portrait sprite is copied only when the repository has a record that
				// contains a sprite.
				if (portraitRepo.Count > 0 && portraitRepo [0].ContainsKey ("sprite")) {
					opponentInfo.Add ("sprite", portraitRepo [0] ["sprite"]);
				}
				
				// if boss mode
				if (GameType == GAMETYPE.BOSS){
					// get boss name and avatar
					List<DATASET> bossRepoData = RepoManager.GetRepoData(RepoManager.Instance.BossRepoID, _curMatchInfo.BossInfo.BossId);
					// In boss mode, the boss's localized name replaces both nickname and
					// battletag, and its first avatar entry supplies path and bundle.
					if (bossRepoData.Count > 0 && bossRepoData[0].ContainsKey("bossname")){
						DATASET bossInfo = bossRepoData[0];
						
						if (bossInfo.ContainsKey("bossname")){
							string bossName = LanguageManager.ExtractFromLanguage(bossInfo.GetTableList("bossname"));
							opponentInfo["nickname"] = bossName;	
							opponentInfo["battletag"] = bossName;	
						}
						if (bossInfo.ContainsKey("avatar")){
							List<DATATABLE> list = bossInfo.GetTableList("avatar");
							if (list != null && list.Count > 0){
								DATATABLE avatarData = list[0];
								if (avatarData.ContainsKey("path"))
									opponentInfo["path"] = avatarData["path"];
								if (avatarData.ContainsKey("bundle"))
									opponentInfo["bundle"] = avatarData["bundle"];
							}
						}
					}

					// add boss info
					APIManager.ConvertBossInfoToDATASET(ref _curMatchInfo.BossInfo, ref selectedBossInfo);
					// The server's match duration overrides the converted boss info only when it
					// is positive.
					if (_curMatchInfo.BossInfo.MatchDuration > 0)
						selectedBossInfo["matchDuration"] = _curMatchInfo.BossInfo.MatchDuration;
				}
				
				// set faction flag (must do here otherwise dynamic text bind would not update fast enough
				GAMEFACTION oppFaction = GAMEFACTION.HEAVEN;
				// Defaults to HEAVEN when the avatar record or its faction is missing. The flag is
				// true when the opponent is HEAVEN.
				List<DATASET> repoData = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID, _curMatchInfo.AvatarId);
				if (repoData != null && repoData.Count > 0 && repoData[0].ContainsKey("faction"))
					oppFaction = (GAMEFACTION)System.Convert.ToInt32(repoData[0]["faction"]);
				UISetFlag.SetFlag(Instance.BattleOpponentFactionFlagID, oppFaction == GAMEFACTION.HEAVEN, "Opponent Faction");

				// Accepting automatically means the local answer is always recorded here, so the
				// opponent's reply decides the outcome.
				AcceptMatch ();
			}
		}
	}
	
	
	private static void _onLeaveMatchMaking (ServerResult result, object payload){
		// Ends the search, drops every matchmaking subscription and dismisses the waiting popup.
		ServerManager.Instance.OnLeaveMatchMakingCallback -= _onLeaveMatchMaking;
		ServerManager.Instance.OnFindMatchMakingCallback  -= _onFindMatchResult;
		ServerManager.Instance.OnFriendPvpInviteCallback -= _onFindMatchResult;
		ServerManager.Instance.OnAcceptMatchCallback -= _onOpponentResponseToMatch;
		ServerManager.Instance.OnDeclineMatchCallback -= _onOpponentResponseToMatch;
		
		_findingMatch = false;
		
		UIRaiseEvent.RaiseEventByID(Instance.DismissWaitPopupEventID, null);
	}
	
	public static void AcceptMatch (){
		// Records the local acceptance, then notifies the server unless the opponent has already
		// declined. If the opponent has replied, the match resolves now; otherwise
		// _onOpponentResponseToMatch resolves it later. Example: if the opponent accepted first,
		// the server is told and _onMatchMade connects; if the opponent declined first, the server
		// is not told and _onMatchMade reports the rejection.
		_acceptedMatch = _repliedToMatchReq = true;
		if (!_opponentReplied || _opponentAcceptedMatch){
			Debug.Log("AcceptMatch");
			ServerManager.Instance.AcceptMatch (_curMatchInfo.MatchId);
		}
		if (_opponentReplied){
			Debug.Log("check match made");
			_onMatchMade();
		}
			
	}
	
	public static void RejectMatch (){
		// Unsubscribes the reply handlers. If a match exists, it declines it on the server and
		// resolves at once as a local rejection, without waiting for the opponent.
		ServerManager.Instance.OnAcceptMatchCallback -= _onOpponentResponseToMatch;
		ServerManager.Instance.OnDeclineMatchCallback -= _onOpponentResponseToMatch;
		
		if (_curMatchInfo != null) {
			Debug.Log("RejectMatch");
			_repliedToMatchReq = true;
			_acceptedMatch = false;
			
			ServerManager.Instance.DeclineMatch (_curMatchInfo.GameServerIP, _curMatchInfo.OpponentId, _curMatchInfo.MatchId);
			_onMatchMade();
		}
	}
	
	private static void _onOpponentResponseToMatch (ServerResult result, object payload){
		// The payload is cast to PhotonEvent. Accept and decline share this handler and are told
		// apart by event code.
		PhotonEvent e = (PhotonEvent)payload;
		Debug.Log("opponent respond: " + e.EventCode);
		
		ServerManager.Instance.OnAcceptMatchCallback -= _onOpponentResponseToMatch;
		ServerManager.Instance.OnDeclineMatchCallback -= _onOpponentResponseToMatch;
		_opponentReplied = true;
		_opponentAcceptedMatch = e.EventCode == ClientEventCode.AcceptMatch;
		
		// Resolves only when the local side has already accepted. If it has not replied yet, a
		// later AcceptMatch or RejectMatch resolves the match.
		if (_repliedToMatchReq && _acceptedMatch){
			Debug.Log ("check match made");
			_onMatchMade();
		}
	}
	
	private static void _onMatchMade(){
		// The search ends in both outcomes. Otherwise the deferred callback gets comparebool false
		// and a message chosen by whether the local player accepted (the opponent rejected) or not
		// (the local player rejected).
		_findingMatch = false;

		if (_findMatchDefferedCallback == null)
			Debug.LogWarning("_findMatchDefferedCallback is NULL");
		
		if (_acceptedMatch && _opponentAcceptedMatch) {
			Debug.Log("both parties accepted");
			
			ConnectToMatch ();
		}else{
			Debug.Log("one party rejected");
			if (_findMatchDefferedCallback != null){
				DATASET parm = new DATASET();
				parm.Add("comparebool", false);
				if (_acceptedMatch){
					parm.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_OpponentReject));
				}else{
					parm.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_RejectedOpponent));
				}
				_findMatchDefferedCallback(parm);
			}
			_findMatchDefferedCallback = null;
		}
	}
	
	public static void ConnectToMatch () {
		// Subscribes the connect handler before connecting, and does nothing when no match info is
		// held.
		if (_curMatchInfo != null) {
			Debug.Log("ConnectToMatch");
			ServerManager.Instance.OnConnectToMatchCallback += OnConnectToMatchCallback;
			ServerManager.Instance.ConnectToMatch (_curMatchInfo.GameServerIP, _curMatchInfo.MatchId);
		}
	}
	
	public static void ConnectToMatchAsSpectator(string serverIp, long matchId){
		// Spectators connect with a server address and match ID supplied directly, bypassing the
		// accept handshake.
		Debug.Log("ConnectToMatchAsSpectator");
		ServerManager.Instance.OnConnectToMatchCallback += OnConnectToMatchAsSpectatorCallback;
		ServerManager.Instance.ConnectToMatch(serverIp, matchId);
	}
	
	// for spectators
	private static void OnConnectToMatchAsSpectatorCallback(ServerResult result, object payload){
		ServerManager.Instance.OnConnectToMatchCallback -= OnConnectToMatchAsSpectatorCallback;
		// Marks spectating before building match state from the registration response.
		ClientBattleManager.IsSpectatingMatch = true;
		
		ClientGameRegisterResponse response = (ClientGameRegisterResponse)payload;
		
		// Player decks are taken by fixed index: deck 0 becomes the selected deck and deck 1 the
		// opponent's. A new FindMatchEvent is created to carry the opponent deck.
		_curMatchInfo = new FindMatchEvent ();
		_curMatchInfo.OpponentDeck = response.PlayerDecks [1];
		SetSelectedDeck (response.PlayerDecks [0]);
		
		// set opponent info
		ResetOpponentInfo();
		opponentInfo.Add ("UID", _curMatchInfo.OpponentId);
		if (!string.IsNullOrEmpty (_curMatchInfo.OpponentNickname)) {
			opponentInfo.Add ("nickname", _curMatchInfo.OpponentNickname);
		}
		opponentInfo.Add ("battletag", _curMatchInfo.OpponentBattleTag);
		opponentInfo.Add ("level", _curMatchInfo.OpponentLevel);
		opponentInfo.Add ("wincount", _curMatchInfo.OpponentWins);
		opponentInfo.Add ("losecount", _curMatchInfo.OpponentLoses);
		// The avatar ID comes from player info index 1 rather than from the match event.
		opponentInfo.Add ("avatarid", GetPlayerInfo(1)["avatarid"]);
		opponentInfo.Add ("portraitid", _curMatchInfo.OpponentPortraitId);
		
		// get sprite
		List<DATASET> portraitRepo = DataRepo.Get (RepoManager.Instance.PortraitRepoID, _curMatchInfo.OpponentPortraitId);
		if (portraitRepo.Count>0 && portraitRepo [0].ContainsKey ("sprite")) {
			opponentInfo.Add ("sprite", portraitRepo [0] ["sprite"]);
		}
		
		// set faction flag (must do here otherwise dynamic text bind would not update fast enough
		GAMEFACTION oppFaction = GAMEFACTION.HEAVEN;
		List<DATASET> repoData = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID, _curMatchInfo.AvatarId);
		if (repoData != null && repoData.Count > 0 && repoData[0].ContainsKey("faction"))
			oppFaction = (GAMEFACTION)System.Convert.ToInt32(repoData[0]["faction"]);
		UISetFlag.SetFlag(Instance.BattleOpponentFactionFlagID, oppFaction == GAMEFACTION.HEAVEN, "Opponent Faction");
		
		// Finishes through the regular connect handler, which sets the opponent deck, the spawn
		// info and the flags.
		OnConnectToMatchCallback (result, payload);
	}
	
	/// <summary>
	/// Handles the server's registration response. The opponent index is 1 minus the local index,
	/// so a local index of 1 makes the opponent 0 and sets the index flag true. It then sets the
	/// opponent deck, rebuilds spawn info, starts an FPVP series when relevant, reports success
	/// through the deferred callback and raises the spectator-joined event.
	/// </summary>
	private static void OnConnectToMatchCallback (ServerResult result, object payload) {
		ClientGameRegisterResponse response = (ClientGameRegisterResponse)payload;
		int opponentIndex = 1 - response.PlayerIndex;
		UISetFlag.SetFlag(Instance.BattleOpponentIndexFlagID, opponentIndex <= 0, "Opponent Index");
		
		ServerManager.Instance.OnConnectToMatchCallback -= OnConnectToMatchCallback;
		
		SetOpponentDeck (_curMatchInfo.OpponentDeck);
		InitHeroSpawnInfo (response.PlayerIndex);
		
		if (GameType == GAMETYPE.FPVP){
			SetInFPVPSeries(true);	
		}
		
		if (_findMatchDefferedCallback != null) {
			DATASET parm = new DATASET();
			parm.Add("comparebool", true);
			_findMatchDefferedCallback(parm);
		}
		
		UIRaiseEvent.RaiseEventByID(Instance.SpectatorJoinedEventID, null);
	}	

	/// <summary>
	/// Rebuilds both players' hero and combo spawn tables from _deck and _opponentDeck, which must
	/// both be non-null. The indices are playerIndex and 1 - playerIndex, e.g. 1 and 0. A repeated
	/// hero or combo ID within one deck makes Dictionary.Add throw. Each entry reads repository
	/// paths and preloads sound bundles.
	/// </summary>
	public static void InitHeroSpawnInfo(int playerIndex){ 
		Debug.LogWarning("InitHeroSpawnInfo " + playerIndex);
		int opponentIndex = 1 - playerIndex;
		
		PlayerHeroInfo.Clear();
		PlayerComboInfo.Clear();
		
		PlayerHeroInfo.Add(playerIndex, new Dictionary<int, HeroSpawnInfo>());
		PlayerHeroInfo.Add(opponentIndex, new Dictionary<int, HeroSpawnInfo>());
		PlayerComboInfo.Add(playerIndex, new Dictionary<int, HeroSpawnInfo>());
		PlayerComboInfo.Add(opponentIndex, new Dictionary<int, HeroSpawnInfo>());
		
		for(int i=0; i < _deck.SelectedHeroes.Count; i++){
			PlayerHeroInfo[playerIndex].Add(_deck.SelectedHeroes[i], _initHeroInfo(_deck, i));
		}
		
		for(int i=0; i < _opponentDeck.SelectedHeroes.Count; i++){
			PlayerHeroInfo[opponentIndex].Add(_opponentDeck.SelectedHeroes[i], _initHeroInfo(_opponentDeck, i));

		}
		
		for(int i=0; i < _deck.SelectedCombos.Count; i++){
			PlayerComboInfo[playerIndex].Add(_deck.SelectedCombos[i], _initComboInfo(_deck, i));
		}
		
		for(int i=0; i < _opponentDeck.SelectedCombos.Count; i++){
			PlayerComboInfo[opponentIndex].Add(_opponentDeck.SelectedCombos[i], _initComboInfo(_opponentDeck, i));
		}
	}
	
	private static HeroSpawnInfo _initHeroInfo(Deck deck, int index){ 
		// The index is clamped into each list's range, so a skin list shorter than the hero list
		// reuses its last entry: with 5 heroes and 3 skins, index 4 reads skin slot 2. A skin
		// value above 0 means the path and bundle come from the skin repository instead of the
		// hero's.
		bool IsSkin = (deck.SelectedSkins[Mathf.Clamp (index,0,deck.SelectedSkins.Count-1)] > 0);
		
		int repoId = IsSkin ? RepoManager.Instance.SkinRepoID : RepoManager.Instance.HeroRepoID;
		int skinOrId = IsSkin ? deck.SelectedSkins[Mathf.Clamp (index,0,deck.SelectedSkins.Count-1)] : deck.SelectedHeroes[Mathf.Clamp (index,0,deck.SelectedHeroes.Count-1)];
		
		List<DATASET> skinData = RepoManager.GetRepoData (repoId, skinOrId);
		HeroSpawnInfo data = new HeroSpawnInfo();
		
		data.id = deck.SelectedHeroes[Mathf.Clamp (index,0,deck.SelectedHeroes.Count-1)];
		data.path = (string)skinData[0]["path"];
		data.bundle = (string)skinData[0]["bundle"];
		
		if (IsSkin)
		{
			List<DATASET> heroData = RepoManager.GetRepoData (RepoManager.Instance.HeroRepoID, deck.SelectedHeroes[Mathf.Clamp (index,0,deck.SelectedHeroes.Count-1)]);
			
			// Finds the chosen skin's position in the hero's "skins" array. Each non-matching
			// entry before it increments SelectedSkinIndex, so a skin listed third adds 2; if none
			// matches, the array length is added.
			JContainer skinRepos = heroData[0]["skins"] as JContainer;
			foreach(Newtonsoft.Json.Linq.JToken item in skinRepos)
			{
				if (Convert.ToInt32(item["id"].ToString()) == deck.SelectedSkins[Mathf.Clamp (index,0,deck.SelectedSkins.Count-1)])
				{
					break;
				}
				
				data.SelectedSkinIndex++;
			}
		}
		
		data.SelectedSkin = deck.SelectedSkins[Mathf.Clamp (index,0,deck.SelectedSkins.Count-1)];
		
		
		// Sound entries with a "value" are loaded through the resource cache during setup rather
		// than at spawn time.
		List<DATATABLE> soundInfo = skinData [0].GetTableList ("sound");
		if (soundInfo != null) {
			for (int i=0; i < soundInfo.Count; i++) {
				if (soundInfo [i] != null && soundInfo [i].ContainsKey ("value")) {
					ResourceManager.LoadCachedBundle(soundInfo [i] ["value"]);
				}
			}
		}
		
		return data;
	}
	
	/// <summary>
	/// Combo version of _initHeroInfo without skin handling. The index is not clamped, so it must
	/// lie within SelectedCombos. Sounds are preloaded the same way.
	/// </summary>
	private static HeroSpawnInfo _initComboInfo(Deck deck, int index){ 
		List<DATASET> repoData = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, deck.SelectedCombos[index]);
		HeroSpawnInfo data = new HeroSpawnInfo();
		
		data.id = deck.SelectedCombos[index];
		data.path = (string)repoData[0]["path"];
		data.bundle = (string)repoData[0]["bundle"];
		
		
		List<DATATABLE> soundInfo = repoData [0].GetTableList ("sound");
		if (soundInfo != null) {
			for (int i=0; i < soundInfo.Count; i++) {
				if (soundInfo [i] != null && soundInfo [i].ContainsKey ("value")) {
					ResourceManager.LoadCachedBundle(soundInfo [i] ["value"]);
				}
			}
		}
		
		return data;
	}
	
	
	
	public static void SetGameType(GAMETYPE type){
		_gameType = type;
	}
	
	public static bool IsGameTypeLocal(){ return GameType == GAMETYPE.LOCAL; }
	
	/// <summary>
	/// Stores the deck and recomputes its combos from its heroes, overwriting SelectedCombos. If
	/// the combo count differs from the previous deck's, each combo in the new set but not the old
	/// raises HeroAddToComboEventID once per hero it lists, then ComboListCountChangeEventID fires.
	/// Example: old {3,7} and new {3,7,9} raise events for combo 9's heroes only. A change that
	/// keeps the count raises nothing, and a null deck is stored without further work.
	/// </summary>
	public static void SetSelectedDeck(Deck deck){
		int numOfCombo = _deck == null ? 0 : _deck.SelectedCombos.Count;
		List<int> currCombos = new List<int>();
		List<int> newCombos = new List<int>();
		List<int> itemsAdded = new List<int>();
		if(_deck != null)
		{
			currCombos.AddRange(_deck.SelectedCombos.ToArray());
		}
		
		_deck = deck;
		if (_deck == null)
			return;
		
		_deck.SelectedCombos = GameDataRepo.FindCombos(_deck.SelectedHeroes);
		
		if(numOfCombo != _deck.SelectedCombos.Count)
		{
			newCombos.AddRange(_deck.SelectedCombos.ToArray());
			
			itemsAdded.AddRange(newCombos.Except(currCombos));
			
			List<DATASET> datasetInfo = null;
			List<DATATABLE> heroList = null;
			
			for(int i=0; i<itemsAdded.Count; i++)
			{
				datasetInfo = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, itemsAdded[i]);
				if(datasetInfo != null && datasetInfo.Count > 0)
				{
					heroList = datasetInfo[0].GetTableList("hero");
					for(int j=0; j<heroList.Count; j++)
					{
						UIRaiseEventByUID.RaiseEventByUID(Instance.HeroAddToComboEventID, Convert.ToInt64(heroList[j].Key), null);
					}
				}
			}
			
			UIRaiseEvent.RaiseEventByID(Instance.ComboListCountChangeEventID,null);
		}
		
		
		
		
		// get faction
		GAMEFACTION faction = GAMEFACTION.NONE;
		// The deck's faction follows the first hero's record. Factions other than HEAVEN and HELL
		// leave the deck's Faction unchanged.
		if (_deck.SelectedHeroes.Count > 0){
			List<DATASET> heroInfo = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID,  _deck.SelectedHeroes[0]);
			if (heroInfo != null && heroInfo.Count > 0 && heroInfo[0].ContainsKey("faction")){
				faction = (GAMEFACTION)Convert.ToInt32(heroInfo[0]["faction"]);	

				switch (faction){
				case GAMEFACTION.HEAVEN:
					_deck.Faction = Faction.HEAVEN;
					break;
				case GAMEFACTION.HELL:
					_deck.Faction = Faction.HELL;
					break;
				}
			}
		}
	}
	
	public static void SetOpponentDeck(Deck deck){
		_opponentDeck = deck;
	}
	
	public static Deck GetSelectedDeck(){ return _deck; }
	public static Deck GetOpponentDeck(){ return _opponentDeck; }
	
	public static int GetAnyHeroCanDamageThrone(){ 
		// Returns the first selected hero whose record lacks a "nothronedamage" key; the key's
		// presence alone excludes a hero. Returns -1 when none qualifies or no deck is set.
		if (_deck != null && _deck.SelectedHeroes.Count > 0){
			for (int i=0;i<_deck.SelectedHeroes.Count;i++){
				List<DATASET> heroInfo = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID,  _deck.SelectedHeroes[i]);
				if (heroInfo != null && heroInfo.Count > 0 && !heroInfo[0].ContainsKey("nothronedamage")){
					return _deck.SelectedHeroes[i];
				}
			}
		}

		return -1;
	}
	
	
	// some convenience funcs for heroes structure
	public static List<int> GetHeroListByFaction(GAMEFACTION faction, bool includeUpgrade = true){
		// Returns the cached list itself, so a caller that changes it changes the cache. Returns
		// null for a faction with no heroes.
		Dictionary<GAMEFACTION, List<int>> source = includeUpgrade ? _heroesByFaction : _heroesByFactionNoUpgrades;
		if (source.ContainsKey(faction)){
			return source[faction];
		}
		
		return null;
	}
	public static int GetHeroCountByFaction(GAMEFACTION faction, bool includeUpgrade = true){
		// Missing factions count as 0 instead of passing on the null.
		List<int> list = GetHeroListByFaction (faction, includeUpgrade);
		return list == null? 0 : list.Count;
	}
	
	public static int GetHeavenHeroCount(){
		return GetHeroCountByFaction(GAMEFACTION.HEAVEN, true);
	}
	public static int GetHellHeroCount(){
		return GetHeroCountByFaction(GAMEFACTION.HELL, true);
	}
	
	public static int GetHeavenHeroCountNoUpgrade(){
		return GetHeroCountByFaction(GAMEFACTION.HEAVEN, false);
	}
	public static int GetHellHeroCountNoUpgrade(){
		return GetHeroCountByFaction(GAMEFACTION.HELL, false);
	}
	
	
	// scroller local map selection
	public static void SetLastSelectedMapIndex(int mapIndex){
		// Stored under the player's current faction, so switching faction does not overwrite the
		// other faction's position.
		_lastSelectedMapIndex[PlayerManager.Faction] = mapIndex;
	}
	public static int GetLastSelectedMapIndex(){
		if (_lastSelectedMapIndex.ContainsKey(PlayerManager.Faction))
			return _lastSelectedMapIndex[PlayerManager.Faction];
		// -1 means nothing has been remembered for this faction.
		return -1;
	}
	
	public static void ClearLastSelectedMapIndex(){
		_lastSelectedMapIndex.Clear();
	}
	
	public static void SetSelectedStage(int stageID){
		_selectedStageID = stageID;
	}
	
	public static int GetSelectedStageID(){ 
		return _selectedStageID;
	}
	
	public static int GetStageIndexByID(int id, GAMEFACTION faction){
		if (_campaignList.ContainsKey(faction)){
			// 0-based position in campaign order; -1 when the faction or the stage is unknown.
			return _campaignList[faction].IndexOf(id);
		}
		return -1;
	}
	
	public static int GetLastStageIDByFaction(GAMEFACTION faction){
		if (_campaignList.ContainsKey(faction)){
			// Assumes the faction's list contains at least one stage.
			return _campaignList[faction][_campaignList[faction].Count - 1];
		}
		return -1;
	}
	public static int GetStageIDByIndex(int index, GAMEFACTION faction){
		if (_campaignList.ContainsKey(faction) && index >= 0 && index < _campaignList[faction].Count){
			return _campaignList[faction][index];
		}
		return -1;
	}

	// local campaign
	public static int GetStageIDWithOffset(int stageID, int offset, GAMEFACTION faction = GAMEFACTION.NONE){
		// With faction NONE, the first faction whose list contains the stage is used; a given
		// faction must have a list. Example: for list [101,102,103] and stage 102, offset 1 gives
		// 103, while offset 2 or -2 gives -1.
		int index = -1;
		
		if (faction == GAMEFACTION.NONE){
			// loop through all factions, to find stageID

			foreach(KeyValuePair<GAMEFACTION, List<int>> kvp in _campaignList){
				index = _findStageIDIndex(stageID, kvp.Value);				
				if (index >= 0){
					faction = kvp.Key;
					break;
				}
			}
		}else{
			index = _findStageIDIndex(stageID, _campaignList[faction]);	
		}
		
		// The index check comes first, so a stage found in no faction returns -1 without indexing
		// _campaignList with NONE.
		if (index >= 0 && index + offset >= 0 && index + offset < _campaignList[faction].Count)
			return _campaignList[faction][index + offset]; 
		
		return -1;
	}
	private static int _findStageIDIndex(int id, List<int> idlist){ 
		return idlist.IndexOf(id);
	}
	
	
	// pvp
	public static bool SkipHeroCheck(){
		// Only PVP rooms can skip the hero check; the result is true when the room record's skip
		// key converts to true.
		if (GameType == GAMETYPE.PVP){
			int roomID = GetSelectedStageID();
			List<DATASET> repoData = RepoManager.GetRepoData(RepoManager.Instance.PVPRoomRepoID, roomID);
			if (repoData != null && repoData.Count > 0 && repoData[0].ContainsKey(Instance.SkipHeroCheckKey) && System.Convert.ToBoolean(repoData[0][Instance.SkipHeroCheckKey])){
				return true;
			}
		}
		
		return false;
	}
	
	public static DATASET GetPlayerInfo(int index){
		// Creates and stores an empty DATASET on first access, so callers can fill it in place.
		if (!_playerInfoDict.ContainsKey(index)){
			_playerInfoDict[index] = new DATASET();
		}
		return _playerInfoDict[index];
	}
	
	public static void SetPlayerInfo(int index, DATASET info){
		_playerInfoDict[index] = info;	
	}
		
	public static long GetOpponentUId(){ 
		// Parses the stored value's string form. 0 means no opponent, which IsInFPVPSeries and
		// EndFPVPSeries rely on.
		if (opponentInfo.ContainsKey ("UID"))
			return long.Parse (opponentInfo ["UID"].ToString());
		
		return 0;
	}
	
	
	
	// generic methods to set / get player & opponent infos
	
	public static void SetOpponentInfo (DATASET info) {
		opponentInfo = info;
	}

	public static DATASET GetOpponentInfo () {
		return opponentInfo;
	}

	public static void ResetOpponentInfo () {
		// Clears in place, so existing references to opponentInfo see an empty set.
		opponentInfo.Clear ();
	}

	public static DATASET GetResultInfo () {
		return resultInfo;
	}
	
	public static void ResetResultInfo () {
		resultInfo.Clear ();
	}
	
	// boss
	public static DATASET GetSelectedBoss(){
		return selectedBossInfo;
	}
	
	public static void SetSelectedBoss(DATASET info){
		selectedBossInfo = info;
	}
	
	
	
	
	private static void _handlePause(){
		// Records when the pause began and pauses the time-scale tween with the game.
		_pauseStartTime = Time.time;		
		Helper.HandleSequenceOnPause(_timeScaleSeq, true);
	}
	
	private static void _handleUnpause(){
		// Shifts the start time by the pause length. Example: start 10, paused at 30, resumed at
		// 45 gives a new start of 25, so elapsed time ignores the 15 paused seconds.
		float deltaPauseTime = Time.time - _pauseStartTime;
		_gameStartTime += deltaPauseTime;
		
		Helper.HandleSequenceOnPause(_timeScaleSeq, false);
	}
	
	
	
	
	
	
	// photon callbacks
	private static void _onBattleStarted(object sender, BattleStartedEventArgs args)
	{
		// Marks the battle started, then resets the result flag and the start time before
		// analytics run.
		_isStarted = true;
		_onStart();

		if (GetSelectedStageID() != 0) {
			AnalyticsManager.Instance.BattleStartHelper (
													GameType, 
													PlayerManager.Faction,
													GetSelectedDeck(),
													GetSelectedStageID() ); 
		}
		
		// For PVP, the spend comes from the room's cost fields. For boss mode, the entrance fee
		// counts only once today's tries exceed the free tries, e.g. 3 free and 4 today charges
		// the fee in gold or gems by currency type.
		if ((GameType == GAMETYPE.PVP || GameType == GAMETYPE.BOSS)){
			int goldVal = 0, gemsVal = 0;
			AnalyticsManager.AM_ITEMTYPE analyticsItemType = AnalyticsManager.GameTypeToItemType(GameType);
			
			if (GameType == GAMETYPE.PVP){
				List<DATASET> repo = UIActionManager.GetRepoData (RepoManager.Instance.PVPRoomRepoID, GetSelectedStageID());
				if (repo.Count > 0){
					if (repo[0].ContainsKey("cost_gold"))
						goldVal = Convert.ToInt32(repo[0]["cost_gold"]);
					if (repo[0].ContainsKey("cost_gems"))
						gemsVal = Convert.ToInt32(repo[0]["cost_gems"]);
				}
			}else if (GameType == GAMETYPE.BOSS){
				// Boss mode
				if (selectedBossInfo.ContainsKey("freetrycount") && selectedBossInfo.ContainsKey("todaytries")){
					int freeTries = (int)selectedBossInfo["freetrycount"];
					int todayTries = (int)selectedBossInfo["todaytries"];
					if (todayTries > freeTries){
						if (selectedBossInfo["currencytype"].Equals("Gold")){
							goldVal = (int)selectedBossInfo["entrancefee"];
							
						}else if (selectedBossInfo["currencytype"].Equals("Gem")){
							gemsVal = (int)selectedBossInfo["entrancefee"];
						}
					}
				}
			}
			
			AnalyticsManager.Instance.SpendResourceHelper(analyticsItemType, GetSelectedStageID(), goldVal, gemsVal);
			AnalyticsManager.Instance.SendGoalStepEvent("Started_" + GameType.ToString());
		}
	}
	
	private static void _onBattlePaused(object sender, BattlePausedEventArgs e) {
		// Reacts only to a real change. If the battle would unpause a local game while the pause
		// popup is shown, the battle is paused again and the local flag stays set; otherwise the
		// local flag follows the battle.
		if (e.IsPaused != IsPaused) {
			
			if (!e.IsPaused && IsGameTypeLocal () && UIPopup.PopupIsVisible(Instance.PausePopupID)) {
				ClientBattleManager.Instance.Pause (true);
			}else{
				IsPaused = e.IsPaused;
			}
		}
	}

	private static void _onBattleEnded(object sender, BattleEndedEventArgs e)
	{
		// Cleared before end processing so handlers reacting to the end see the battle as stopped.
		_isStarted = false;
		_onEnd(e);
	}
	
	private static void _onStart(){
		// Removes the previous battle's result flag so UI bound to it shows no outcome during the
		// new battle.
		UISetFlag.RemoveFlag(Instance.BattleResultFlagID);

		_gameStartTime = Time.time;
		if (GameStartEvent != null)
			GameStartEvent(null);
	}
	
	/// <summary>
	/// Unpauses, sets the result flags and rebuilds resultInfo for the game type, sending analytics
	/// unless replaying. It then appends level progress and records PVE completion and loss tips.
	/// Finally it either requests a spin reward or leaves the game server, and raises GameEndEvent
	/// with the win flag.
	/// </summary>
	private static void _onEnd(BattleEndedEventArgs e){
		IsPaused = false;
			
		Debug.Log ("battle ended: " + e.Result);
		
		bool iswin = e.Result == BattleResult.VICTORY ;
		UISetFlag.SetFlag(Instance.BattleResultFlagID, iswin, "Battle Result");
		UISetFlag.SetFlagCount(Instance.BattleResultFlagID, (int)e.Result);
		
		ResetResultInfo ();
		long expEarned = 0;
		if (GameType == GAMETYPE.LOCAL) {
			List<DATASET> repoData = UIActionManager.GetRepoData (RepoManager.Instance.LevelRepoID, GetSelectedStageID());
			if (repoData.Count > 0){
				if (iswin)
				{
					// A stage counts as completed if its ID string is in either faction's
					// completed list, which selects replay rewards over first-time ones.
					bool battleStageCompleted = false;
					
					if (GameClientMgr.GetMyHistoryRecord().CompletedHeavenStage.ContainsKey (GetSelectedStageID().ToString())
						|| GameClientMgr.GetMyHistoryRecord().CompletedHellStage.ContainsKey (GetSelectedStageID().ToString()))
					{
						battleStageCompleted = true;	
					}
					
					if (battleStageCompleted)
					{
						// use replay reward
						if (repoData[0].ContainsKey("replayexp"))
							resultInfo.Add("exp", repoData[0]["replayexp"]);
						if (repoData[0].ContainsKey("replaygold"))
							resultInfo.Add("gold", repoData[0]["replaygold"]);
						if (repoData[0].ContainsKey("replaycrystal"))
							resultInfo.Add("crystal", repoData[0]["replaycrystal"]);
					}else{
						// use first time reward
						if (repoData[0].ContainsKey("exp"))
							resultInfo.Add("exp", repoData[0]["exp"]);
						if (repoData[0].ContainsKey("gold"))
							resultInfo.Add("gold", repoData[0]["gold"]);
						if (repoData[0].ContainsKey("crystal"))
							resultInfo.Add("crystal", repoData[0]["crystal"]);
					}
					if(resultInfo.ContainsKey("exp") && iswin)
						expEarned = long.Parse(resultInfo["exp"].ToString());
				} else {
					// A loss gives zero rewards, so on this path the gold and crystal reads below
					// always find their keys.
					resultInfo.Add ("exp", 0);
					resultInfo.Add ("gold", 0);
					resultInfo.Add ("crystal", 0);
				}
				
				// 1-based stage number; an unknown stage gives 0.
				resultInfo.Add("stage", GetStageIndexByID (GetSelectedStageID (), PlayerManager.Faction) + 1);
				if (repoData[0].ContainsKey("name"))
					resultInfo.Add("name", repoData[0]["name"]);
				
				
				int goldVal = System.Convert.ToInt32(resultInfo["gold"]);
				int crystalVal = System.Convert.ToInt32(resultInfo["crystal"]);
				
				if (!ClientBattleManager.IsReplayingMatch) {
					if (goldVal > 0) {
						AnalyticsManager.Instance.GainResourceHelper (AnalyticsManager.AM_CURRENCY.GOLD, goldVal, AnalyticsManager.AM_ITEMTYPE.PVE, GetSelectedStageID (), PlayerManager.Faction);
					}
					
					if (crystalVal > 0) {
						AnalyticsManager.Instance.GainResourceHelper (AnalyticsManager.AM_CURRENCY.GEM, crystalVal, AnalyticsManager.AM_ITEMTYPE.PVE, GetSelectedStageID (), PlayerManager.Faction);	
					}
					
					AnalyticsManager.Instance.BattleEndHelper (iswin, GameType, PlayerManager.Faction, e.Duration, GetSelectedStageID ());
				
					if (iswin) {
						AnalyticsManager.Instance.SendGoalStepEvent ("Completed_" + AnalyticsManager.GetEnglishNameForItemType (AnalyticsManager.AM_ITEMTYPE.PVE, GetSelectedStageID (), PlayerManager.Faction));
					}
				}
			
			}
			
			// Logged for every local game, even when no level record exists.
			GameClientMgr.LogPVE(e.Result, GetSelectedStageID(), Mathf.RoundToInt(e.Duration));
			
		} else if (GameType == GAMETYPE.BOSS){
			// Boss exp comes from the battle result. Damage is the boss's health before the fight
			// minus the remaining health at index 1, e.g. 1000 - 400 = 600, and it is 0 with fewer
			// than two entries. A duration of 125 seconds formats as "02:05".
			ResetResultInfo();
			
			expEarned = e.Exp;
			
			// gives exp only
			resultInfo.Add("exp", expEarned);
			resultInfo.Add("gold", 0);
			resultInfo.Add("crystal", 0);
			
			// calculate damage done
			int curHealth = (int)selectedBossInfo["curHealth"];
			int playerHealth = e.PlayersHealthRemaining != null && e.PlayersHealthRemaining.Count >= 2 ? e.PlayersHealthRemaining[1] : curHealth;
			int dmgDone = curHealth - playerHealth;
			resultInfo.Add("damage", dmgDone);
			
			// calculate time taken mm:ss
			int durationInSeconds = (int)e.Duration;
			string timeTaken = (durationInSeconds / 60).ToString("D2") + ":" + (durationInSeconds % 60).ToString("D2");
			resultInfo.Add("timetaken", timeTaken);
			
			// Analytics
			AnalyticsManager.Instance.BattleEndHelper(iswin, GameType, PlayerManager.Faction, e.Duration, GetSelectedStageID());
			AnalyticsManager.Instance.SendEvent("BOSS:DAMAGE", dmgDone);
			GameClientMgr.LogPVE(e.Result, GetSelectedStageID(), Mathf.RoundToInt(e.Duration));
		} else {
			
			// Every other game type clears the handshake state here, so the next search starts
			// fresh.
			_opponentReplied = false;
			_opponentAcceptedMatch = false;
			_repliedToMatchReq = false;
			_acceptedMatch = false;
			
			_curMatchInfo = null;
			
			_isFriendPvpRequestReceiver = false;
			
			resultInfo.Add ("exp", e.Exp);
			expEarned = e.Exp;
			
			// Each battle rewards a single currency; unknown reward types record zeros.
			switch (e.RewardType) {
				case BattleRewardType.GOLD:
					resultInfo.Add("gold",e.RewardAmount);
					resultInfo.Add("crystal",0);
					break;
				case BattleRewardType.GEM:
					resultInfo.Add("gold",0);
					resultInfo.Add("crystal",e.RewardAmount);
					break;
			default:
					resultInfo.Add ("gold", 0);
					resultInfo.Add ("crystal", 0);
					break;
			}
			
			
			if (GameType == GAMETYPE.FPVP){
				long opponentUID = 0;
				if (opponentInfo != null && opponentInfo.ContainsKey("UID")){
					opponentUID = Convert.ToInt64(opponentInfo["UID"]);
				}
				// Counts change only for a known positive UID. Timeouts count as losses, and any
				// other result leaves the series counts unchanged.
				if (opponentUID>0){
					switch (e.Result) {
						case BattleResult.VICTORY:
							IncreaseFPVPWinLose(opponentUID, true);
							break;
						case BattleResult.DEFEAT:
						case BattleResult.TIMEOUT:
							IncreaseFPVPWinLose(opponentUID, false);
							break;
					}
				}

				resultInfo.Add("fpvpseries_win", GetFPVPWinCount(opponentUID));
				resultInfo.Add("fpvpseries_lose", GetFPVPLoseCount(opponentUID));
			}

			if (!ClientBattleManager.IsReplayingMatch) {
				if (e.RewardAmount > 0) {
					AnalyticsManager.AM_CURRENCY currentType = (e.RewardType == BattleRewardType.GEM) ? AnalyticsManager.AM_CURRENCY.GEM : AnalyticsManager.AM_CURRENCY.GOLD;	
					AnalyticsManager.Instance.GainResourceHelper (currentType, e.RewardAmount, AnalyticsManager.AM_ITEMTYPE.PVP, GetSelectedStageID (), GAMEFACTION.NONE);
				}
				
				AnalyticsManager.Instance.BattleEndHelper (iswin, GameType, PlayerManager.Faction, e.Duration, GetSelectedStageID ());	
			}
		}
		
		// Send analytics for data tracking season 1
		if (!ClientBattleManager.IsReplayingMatch) {
			AnalyticsManager.Instance.SendEvent("BATTLE:ACTIVEUNITS:MAX", ActiveUnits_Max);
			if (ActiveUnits_Counter > 0) {
				AnalyticsManager.Instance.SendEvent("BATTLE:ACTIVEUNITS:AVERAGE",(float)ActiveUnits_Cumulative / ActiveUnits_Counter);
			}
			AnalyticsManager.Instance.SendEvent("BATTLE:COMBO:ATTEMPT", ComboSpawn_Attempt);
			AnalyticsManager.Instance.SendEvent("BATTLE:COMBO:ACTUAL", ComboSpawn_Actual);
		}
		
		// Appends level progress for every game type, using the expEarned computed above.
		UpdateNewExpToResulInfo (expEarned);
		
		// add resource and exp to player profile
		if (GameType == GAMETYPE.LOCAL && !ClientBattleManager.IsReplayingMatch) {
			Debug.Log ("CompletePVELevel: " + GetSelectedStageID());
			if (PlayerManager.Faction == GAMEFACTION.HEAVEN){
				GameClientMgr.CompletePVELevel (Faction.HEAVEN, GetSelectedStageID(), iswin ? 1 : 0);
			}else if (PlayerManager.Faction == GAMEFACTION.HELL){
				GameClientMgr.CompletePVELevel (Faction.HELL, GetSelectedStageID(), iswin ? 1 : 0);
			}

			// update (N) loss tips
			if (ConfigManager.MAX_PVE_LOSE_COUNT > 0){
				// Counts consecutive losses on the same game type and stage; a win resets the
				// count to 0. Moving to another stage restarts at 0 without counting that result.
				// With a limit of 2, losing stage 7 four times gives counts 0, 1, 2 and 3, so the
				// tips event fires on the third and fourth losses.
				if (_lastGameResult == null){
					_lastGameResult = new GameResultInfo();
				}
				if (_lastGameResult.gameType == GameType && _lastGameResult.stageId == GetSelectedStageID()){
					if (iswin){
						_lastGameResult.lossCount = 0;
					}else{
						_lastGameResult.lossCount++;
					}
				}else{
					_lastGameResult.gameType = GameType;
					_lastGameResult.stageId = GetSelectedStageID();
					_lastGameResult.lossCount = 0;
				}
				if (_lastGameResult.lossCount >= ConfigManager.MAX_PVE_LOSE_COUNT){
					UIRaiseEvent.RaiseEventByID(Instance.ShowPVETipsEventID, null);
				}
			}
		}
		
		
		bool shouldLeaveServer = true;
		// Non-local, non-replay games whose room record enables spin rewards request a spin and
		// skip leaving the server here.
		if (!IsGameTypeLocal() && !ClientBattleManager.IsReplayingMatch){
			// PVP: spin
			List<DATASET> repo = RepoManager.GetRepoData(RepoManager.Instance.PVPRoomRepoID, GetSelectedStageID());
			if (repo != null && repo.Count>0 && repo[0].ContainsKey("spinreward")){
				bool hasSpinReward = Convert.ToBoolean(repo[0]["spinreward"]);
				if (hasSpinReward){
					APIManager.SpinForReward (_doneSpinReward);
					shouldLeaveServer = false;
				}
			}
		}
		
		if (shouldLeaveServer){
			// leave server
			Debug.Log ("battle ended: leave server");
			ClientBattleManager.Instance.LeaveGameServer ();
		}
		
		if (GameEndEvent != null)
			GameEndEvent(iswin);
	}
	
	private static void _doneSpinReward(DATASET parm){
		// Queued so that several results can be shown one after another.
		Debug.Log ("Store Spin Reward");
		SpinRewards.Add (parm);
	}
	
	public static DATASET GetSpinRewardResult(){
		if (SpinRewards.Count > 0){ 
			Debug.Log ("returned spin reward");
			return SpinRewards [0];
		}
		return null;
	}
	
	public static bool DoneSpinRewardResult(){
		// Drops the head and reports whether another result is waiting.
		if (SpinRewards.Count > 0){
			SpinRewards.RemoveAt(0);
		}
		
		Debug.Log ("done spin result: remaining count: " + SpinRewards.Count);
		
		return SpinRewards.Count > 0;
	}
	
	public static bool HaveSpinReward(){
		return SpinRewards.Count > 0;
	}
	
	/// <summary>
	/// Sums levelformula from 0 to nextLevel inclusive. Level 0 contributes nothing, so
	/// cumulativeExp(2) = 0 + 40 + 90 = 130.
	/// </summary>
	public static int cumulativeExp(int nextLevel)
	{
		int exp = 0;
		
		for(int i = 0; i <= nextLevel; i++)
		{
			exp = exp + levelformula(i);
		}
		
		return exp;
	}
	
	/// <summary>
	/// From level 20 on, the value is raised by 5% per full ten levels, then rounded up to a
	/// multiple of 10. Level 1 gives 40, level 2 gives 88 rounded to 90, and level 20 gives 2320 ×
	/// 1.1 = 2552 rounded to 2560. Levels below 1 give 0.
	/// </summary>
	public static int levelformula(int nextLevel)
	{
		// y = 4x^2 + 36x
		int exp = 0;
		if(nextLevel >= 1)
		{
			exp = 4 * (nextLevel * nextLevel) + 36 * nextLevel; 
			
			if(nextLevel >= 20)
			{
				exp = (int)((1 + Math.Floor(nextLevel / (double)10) * 0.05)* exp);
			}
			
			exp = (int)(Math.Ceiling((double)exp / 10) * 10);
		}
		
		return exp;
	}
	
	/// <summary>
	/// Fills the level bar on the result screen. currentExp is progress within the current level
	/// (total exp minus the requirement of all earlier levels) and nextExp is that level's
	/// requirement. Example: at level 2 with total 100, progress is 100 - 40 = 60 of 90 (startval
	/// 0.67). Earning 50 gives 110, which passes 90 and leaves 20 at level 3, whose requirement is
	/// 150, so loop is 1 and finalval is about 0.13. Without a history record, level and exp start
	/// at 0.
	/// </summary>
	private static void UpdateNewExpToResulInfo(long newExp)
	{
		long currentExp = 0;
		long totalExpEarn = 0;
		int currentLv = 0;
		long nextExp = 0;
		
		HistoryRecord _historyRecord = GameClientMgr.GetMyHistoryRecord();
		if (_historyRecord != null) 
		{	
			if (PlayerManager.Faction == GAMEFACTION.HEAVEN){
				currentLv = _historyRecord.HeavenLevel;
				currentExp = _historyRecord.HeavenExp - cumulativeExp(currentLv - 1);
				nextExp = levelformula(currentLv); 
			}else if (PlayerManager.Faction == GAMEFACTION.HELL){
				currentLv = _historyRecord.HellLevel;
				currentExp = _historyRecord.HellExp - cumulativeExp(currentLv - 1);
				nextExp = levelformula(currentLv); 
			}
			
			totalExpEarn = currentExp + newExp;
		}
		
		
		resultInfo.Add("level", currentLv);
		resultInfo.Add("expbefore", currentExp);
		resultInfo.Add("exptonextlevel", nextExp);
		resultInfo.Add("startval", nextExp == 0 ? 0 : (float)currentExp / nextExp);
		
		if (totalExpEarn < nextExp){
			
			resultInfo.Add("expafter", totalExpEarn);
			resultInfo.Add("finalval", nextExp == 0 ? 0 : ((float)totalExpEarn / nextExp));
			
		}else{
			// count level up
			int newLv = currentLv;
			int numLoop = 0;
			long left = totalExpEarn;
			
			// Each pass spends one level's requirement and moves on to the next level's, so a
			// large gain can cross several levels.
			while (left >= nextExp){
				left -= nextExp;
				
				newLv ++;
				
				nextExp = levelformula(newLv); 
				
				numLoop++;
			}
			
			
			if (numLoop > 0) resultInfo.Add("loop", numLoop);
			
			// final
			resultInfo.Add("expafter", left);
			resultInfo.Add("finalval", (float)left/levelformula(newLv));
		}
		

	}
}
