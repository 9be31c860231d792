/*
 * Binds one ClientHero to UI delegate lists. Enabling subscribes to hero animation, tower faction
 * and hero removal events according to the Listen flags. Each handled event writes a DATASET into
 * OutputParameter and then runs the matching delegate list. The query methods work the same way:
 * they fill OutputParameter and run DefferedDelegateList right away, so delegates read the value
 * just set. Opponent lookups take 1 - PlayerNo, which assumes two players numbered 0 and 1.
 */
using UnityEngine;
using System.Collections.Generic;

using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.UserType;

public class UIActionHeroCommands : UICommands {
	/// <summary>
	/// The hero this component reports on. The animation and tower handlers ignore events raised
	/// for any other hero.
	/// </summary>
	public ClientHero ClientHero;
	
	/// <summary>
	/// Run by every query method after it sets OutputParameter.
	/// </summary>
	[HideInInspector]
	public List<UIEventDelegate> DefferedDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> HeroAnimChangeDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> TowerFactionChangeDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> HeroRemoveDelegateList = new List<UIEventDelegate>();
	
	// The key of the anim trigger key.
	public string AnimTriggerKey = "animtrigger";
	
	public string FactionKey = "faction";
	public string CapturedKey = "captured";
	
	public bool ListenToAnimChange = true;
		
	// Listen to tower faction change.
	public bool ListenToTowerFaction = false;
	
	// Check remove event
	public bool ListenToRemoveHeroEvent = false;
	public bool ListenToSpawnHeroEvent = false;
	
	/// <summary>
	/// These tracking flags record which subscriptions are active, so _onEnable does not add the
	/// anim or tower handler twice and _onDisable removes only what was added.
	/// </summary>
	private bool _listeningToAnimChange = false;
	
	private bool _listeningToTowerFaction = false;
	
	private bool _listenToRemoveHeroEvent = false;
	
	private string _lastHeroAnimTrigger = null;
	
	protected override void _onEnable() {
		if (ListenToAnimChange && !_listeningToAnimChange) {
			_listeningToAnimChange = true;
			ClientHero.AnimChangeEvent += _onClientHeroAnimChange;
		}
		
		if (ListenToTowerFaction && !_listeningToTowerFaction) {
			_listeningToTowerFaction = true;
			ClientTower.FactionChangeEvent += _onTowerFactionChange;
		}
		
		if (ListenToRemoveHeroEvent) {
			_listenToRemoveHeroEvent = true;
			ClientHero.RemoveEvent += _onHeroRemove;
		}
	}
	
	/// <summary>
	/// Runs for any removed hero, not only ClientHero, and reports that hero's HeroId under
	/// "heroid". Nothing happens when the sender or its Stats is null.
	/// </summary>
	public void _onHeroRemove(ClientHero sender, object parm) {
		if (sender != null && sender.Stats != null) {
			DATASET heroDst = new DATASET();
			heroDst["heroid"] = sender.Stats.HeroId;
			OutputParameter = heroDst;
			UIEventDelegate.Execute(HeroRemoveDelegateList);
		}
	}
	
	/// <summary>
	/// Each handler is removed only when both its Listen flag and its tracking flag are set.
	/// </summary>
	protected override void _onDisable() {
		if (ListenToAnimChange && _listeningToAnimChange) {
			ClientHero.AnimChangeEvent -= _onClientHeroAnimChange;
			_listeningToAnimChange = false;
		}
		
		if (ListenToTowerFaction && _listeningToTowerFaction) {
			ClientTower.FactionChangeEvent -= _onTowerFactionChange;
			_listeningToTowerFaction = false;
		}
		
		if (ListenToRemoveHeroEvent && _listenToRemoveHeroEvent) {
			ClientHero.RemoveEvent -= _onHeroRemove;
			_listenToRemoveHeroEvent = false;
		}
	}
	
	public void SetAsSpectatorTarget() {
	}
	
	/// <summary>
	/// Forwards a trigger only when it differs from the previous one. Example: "run", "run", "idle"
	/// runs the delegates twice. parm must be a string.
	/// </summary>
	protected void _onClientHeroAnimChange(ClientHero hero, object parm) {
		if (ClientHero != null && ClientHero == hero) {
			string animTrigger = (string)parm;
			if (_lastHeroAnimTrigger != animTrigger) {
				_lastHeroAnimTrigger = animTrigger;
				DATASET animDst = new DATASET();
				animDst.Add(AnimTriggerKey, animTrigger);
				OutputParameter = animDst;
				UIEventDelegate.Execute( HeroAnimChangeDelegateList );
			}
		}
	}
	
	/// <summary>
	/// parm is read as object[]. Element 0 is cast to int and then to Faction; element 1 is a team
	/// index. "captured" is true when that index equals the TeamIndex of the player at MyIndex.
	/// Example: {2, 1} with local team 1 gives faction 2 and captured true. A null or empty parm
	/// still runs the delegates, with an empty DATASET.
	/// </summary>
	protected void _onTowerFactionChange(ClientHero hero, object parm) {
		if (ClientHero != null && ClientHero == hero) {
			DATASET factionDst = new DATASET();
			if (parm != null) {
				object[] factionArray = (object[])parm;
				if (factionArray.Length > 0) {
					Faction faction = (Faction)((int)factionArray[0]);
					factionDst.Add(FactionKey, (int)faction);
				}
				if (factionArray.Length > 1) {
					int teamIndex = System.Convert.ToInt32(factionArray[1]);
					if (ClientBattleManager.Instance.CurMatch != null) {
						Player player = ClientBattleManager.Instance.CurMatch.GetPlayer(ClientBattleManager.Instance.MyIndex);
						if (player != null) {
							factionDst.Add(CapturedKey, player.TeamIndex == teamIndex);
						}
					}
				}
			}
			
			OutputParameter = factionDst;
			UIEventDelegate.Execute( TowerFactionChangeDelegateList );
		}
	}
	
	/// <summary>
	/// Finds the hero record by data.Key and reads its "skills" table list. For each skill key it
	/// takes the first HeroSkill repo record, and skills with no record are skipped. If the input
	/// or the hero lookup fails, OutputParameter stays null, but the delegates still run.
	/// </summary>
	public void GetSkillByData(object parm) {
		OutputParameter = null;
		
		if (parm != null && parm is DATASET) {
			DATASET data = (DATASET)parm;
			
			List<DATASET> list = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, data.Key);
			if (list != null && list.Count > 0) {
				List<DATATABLE> skillList = list[0].GetTableList("skills");
				
				List<DATASET> dsList = new List<DATASET>();
				
				List<DATASET> heroskilldstList = new List<DATASET>();
				
				for (int i=0; i<skillList.Count; ++i) {
					heroskilldstList = RepoManager.GetRepoData(RepoManager.Instance.HeroSkillRepoID, System.Convert.ToInt32(skillList[i].Key));
					if (heroskilldstList != null && heroskilldstList.Count > 0) {
						dsList.Add(heroskilldstList[0]);
					}
				}
				
				OutputParameter = dsList;
			}
		}
		
		UIEventDelegate.Execute( DefferedDelegateList );
	}
	
	/// <summary>
	/// Player 0 maps to 1 and player 1 to 0. With no ClientHero, the method returns without running
	/// the delegates.
	/// </summary>
	public void GetOpponentThrone() {
		if (ClientHero == null) return;
		
		OutputParameter = InGameManager.GetPlayerThrone(1 - ClientHero.PlayerNo);
		UIEventDelegate.Execute( DefferedDelegateList );
	}
	
	public void GetPlayerIndex() {
		OutputParameter = new DATASET() { {"playerindex", ClientHero.PlayerNo } };
		UIEventDelegate.Execute( DefferedDelegateList );
	}
	
	/// <summary>
	/// Throws instead of reporting when there is no current match or no player, so the delegates do
	/// not run.
	/// </summary>
	public void GetTeamIndex() {
		if (ClientBattleManager.Instance.CurMatch == null) throw new System.NullReferenceException();
		Player player = ClientBattleManager.Instance.CurMatch.GetPlayer(ClientHero.PlayerNo);
		
		if (player == null) {
			throw new System.NullReferenceException();
		}
		
		// This reports the looked-up player's TeamIndex under "teamindex".
		OutputParameter = new DATASET() { {"teamindex", player.TeamIndex } };
		UIEventDelegate.Execute( DefferedDelegateList );
	}
	
	public void GetHeroId(){
		if (ClientBattleManager.Instance.CurMatch == null) throw new System.NullReferenceException();
		OutputParameter = new DATASET() { {"heroid", ClientHero.Stats.HeroId } };
		UIEventDelegate.Execute( DefferedDelegateList );
	}
	
	public void GetFaction() {
		if (ClientBattleManager.Instance.CurMatch == null) throw new System.NullReferenceException();
		Player player = ClientBattleManager.Instance.CurMatch.GetPlayer(ClientHero.PlayerNo);
		
		if (player == null) {
			throw new System.NullReferenceException();
		}
		
		// The faction comes from the player's first chosen hero.
		OutputParameter = new DATASET() { {"faction", (int)player.ChosenHeroes[0].Faction } };
		UIEventDelegate.Execute( DefferedDelegateList );
	}
	
	public void GetOpponentFaction() {
		if (ClientBattleManager.Instance.CurMatch == null) throw new System.NullReferenceException();
		Player opponentPlayer = ClientBattleManager.Instance.CurMatch.GetPlayer(1 - ClientHero.PlayerNo);
		
		if (opponentPlayer == null) {
			throw new System.NullReferenceException();
		}
		
		OutputParameter = new DATASET() { {"faction", (int)opponentPlayer.ChosenHeroes[0].Faction } };
		UIEventDelegate.Execute( DefferedDelegateList );
	}
}
