/*
 * Mirrors local battle state for AI behaviour trees and runs those trees every frame. Battle
 * events from ClientBattleManager update per-player records of deployed heroes and bosses, their
 * positions and hero cooldowns; these are held in static collections that the static getters
 * expose. Init must run before Activate. Init rebuilds the records from the match, builds one
 * controller per behaviour tree in the repository entry for the AI id, and finds the boss id in
 * the dataset. Activate then lets Update simulate the controllers. Each handler and lifecycle call
 * except Deactivate and CleanUp returns at once unless the game type is local.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PrileTia.Nornelia.AI;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Enum;

using Object = UnityEngine.Object;

public class AI_HeroInfo
{
	public int ID;
	public int LaneId;
	public float Pos;
}

public class AI_PlayerInfo
{
	public int Health;
	public int MaxHealth;
	public int Mana;
	public int MaxMana;
	/// <summary>
	/// Keyed by the unit's unique id. A boss spawn is added both here and to DeployedBoss, so
	/// removal and position updates touch both dictionaries.
	/// </summary>
	public Dictionary<int, AI_HeroInfo> DeployedHeros = new Dictionary<int, AI_HeroInfo>();
	public Dictionary<int, AI_HeroInfo> DeployedBoss = new Dictionary<int, AI_HeroInfo>();
}

public class AIManager : MonoBehaviour
{
	public float MinContinuousSpawnTime = 2.0f;
	/// <summary>
	/// IDs passed to UIRaiseEvent when a boss record is added or removed.
	/// </summary>
	public int EventID_BossSpawned = 130;
	public int EventID_BossRemoved = 131;

	public static AIManager Instance { get; private set; }

	/// <summary>
	/// Indexed the same way as the match's players, and rebuilt by _init in that order.
	/// </summary>
	private static List<AI_PlayerInfo> _players = new List<AI_PlayerInfo>();

	private static int _numLanes = 0;
	private static bool _gameStarted = false;
	private static int _aiPlayerIndex = 1;
	/// <summary>
	/// Keyed by hero type id, not unique id, and filled only for the AI player's spawns, so each
	/// new spawn of a hero overwrites its previous Time.time value.
	/// </summary>
	private static Dictionary<int, float> _heroLastSpawnTime = new Dictionary<int, float>();
	/// <summary>
	/// One dictionary per player, mapping hero id to the latest cooldown value from battle updates.
	/// </summary>
	private List<Dictionary<int, float>> _heroCooldown = new List<Dictionary<int, float>>();
	
	private Transform _transform;
	private GameObject _aiTreeRoot;
	private static PrileTia.Nornelia.BattleLogic.Match _match;
	private static int _aiID;
	private static DATASET _data;

	/// <summary>
	/// Holds the id of the first enemy flagged as boss, and keeps its old value if no such enemy is
	/// found.
	/// </summary>
	private int _bossIndex;

	private List<AiController> _controllers;
	private bool _aiActivated;

	private void Awake()
	{
		_transform = transform;

		// The newest AIManager wins: the older instance's whole GameObject is destroyed.
		if (Instance != null)
		{
			Object.Destroy(Instance.gameObject);
		}

		Instance = this;
	}

	private void OnEnable()
	{
		GameManager.GamePauseEvent += _onGamePause;
		GameManager.GameEndEvent += _onGameEnd;

		ClientBattleManager.BattleHeroSpawnSucceed += _onHeroSpawn;
		ClientBattleManager.BattleObjectRemoved += _onObjRemove;
		ClientBattleManager.BattleHeroUpdated += _onHeroUpdate;
		ClientBattleManager.BattleUpdated += _onBattleUpdate;
	}

	private void OnDisable()
	{
		GameManager.GamePauseEvent -= _onGamePause;
		GameManager.GameEndEvent -= _onGameEnd;

		ClientBattleManager.BattleHeroSpawnSucceed -= _onHeroSpawn;
		ClientBattleManager.BattleObjectRemoved -= _onObjRemove;
		ClientBattleManager.BattleHeroUpdated -= _onHeroUpdate;
		ClientBattleManager.BattleUpdated -= _onBattleUpdate;
	}

	void Update()
	{
		// Init leaves _aiActivated false and Activate sets both flags. Deactivate clears only
		// _gameStarted, so simulation stops until Activate runs again.
		if (_aiActivated && _gameStarted && _controllers != null)
		{
			foreach (AiController aiController in _controllers)
			{
				aiController.Simulate(Time.deltaTime);
			}
		}
	}

	#region State Check and Interface

	public static void SetAIPlayerIndex(int index)
	{
		_aiPlayerIndex = index;
	}

	public static int GetAIPlayerIndex()
	{
		return _aiPlayerIndex;
	}

	public static Dictionary<int, float> GetPlayerHeroCooldown(int playerIndex)
	{
		// Returns the stored dictionary itself rather than a copy, or null for an out-of-range
		// index.
		if (playerIndex >= 0 && playerIndex < Instance._heroCooldown.Count)
		{
			return Instance._heroCooldown[playerIndex];
		}
		
		return null;
	}

	public static float GetPlayerHeroCooldown(int playerIndex, int heroId)
	{
		if (playerIndex >= 0 
			&& playerIndex < Instance._heroCooldown.Count
			&& Instance._heroCooldown[playerIndex].ContainsKey(heroId))
		{
			return Instance._heroCooldown[playerIndex][heroId];
		}
		else
		{
			// An unknown player or hero reads as zero cooldown.
			return 0.0f;
		}
	}

	public static float GetHeroLastSpawnTime(int heroId)
	{
		if (_heroLastSpawnTime.ContainsKey(heroId))
		{
			return _heroLastSpawnTime[heroId];
		}
		else
		{
			return 0.0f;
		}
	}
	#endregion


	#region CallBacks
	private void _onBattleUpdate(object sender, BattleMatchUpdateEventArgs e)
	{
		if (!GameManager.IsGameTypeLocal())
		{
			return;
		}
        // The range check also guards _heroCooldown, which holds one entry per match player after
        // _init.
        if (e.PlayerIndex < 0 || e.PlayerIndex >= _heroCooldown.Count)
        {
            return;
        }

		Player player = _match.GetPlayer(e.PlayerIndex);
		if (player != null)
		{
			// Cooldown i belongs to the hero at position i of ChosenHeroes. For example,
			// CooldownValues[0] is stored under ChosenHeroes[0].HeroId.
			for (int i = 0; i < e.CooldownValues.Count; i++)
			{
                _heroCooldown[e.PlayerIndex][player.ChosenHeroes[i].HeroId] = e.CooldownValues[i];
			}
		}
	}

    private void _onHeroSpawn(object sender, BattleHeroSpawnSucceedEventArgs args)
    {
		if(!GameManager.IsGameTypeLocal())
		{
			return;
		}


		if (args.PlayerIndex < _players.Count && args.PlayerIndex >= 0)
		{
            // Combo spawns are ignored entirely and leave no record.
            if (!args.IsCombo)
            {
                // The ContainsKey checks keep a repeated spawn event from throwing in Add and from
                // raising the boss event twice.
                if (Convert.ToBoolean(args.IsBoss)
                    && !_players[args.PlayerIndex].DeployedBoss.ContainsKey(args.UniqueId))
                {
                    // Pos stays 0 until the first hero update for this unit arrives.
                    _players[args.PlayerIndex].DeployedBoss.Add(args.UniqueId, new AI_HeroInfo
                    {
                        ID = args.UniqueId,
                        LaneId = args.LaneIndex
                    });

					UIRaiseEvent.RaiseEventByID(EventID_BossSpawned, null);
                }

                if (!_players[args.PlayerIndex].DeployedHeros.ContainsKey(args.UniqueId))
                {
                    _players[args.PlayerIndex].DeployedHeros.Add(args.UniqueId, new AI_HeroInfo
                    {
                        ID = args.UniqueId,
                        LaneId = args.LaneIndex
                    });
                }


                if (args.PlayerIndex == _aiPlayerIndex)
                {
                    _heroLastSpawnTime[args.HeroId] = Time.time;
                }
            }
		}
    }

    void _onObjRemove(object sender, BattleObjectRemovedEventArgs args)
    {
		if (!GameManager.IsGameTypeLocal())
		{
			return;
		}

        if (args.Type == BattleObjectType.Hero)
        {
			// Removal mirrors spawning: the boss entry goes first and raises the UI event, then
			// the hero entry is dropped.
			if (args.PlayerIndex < _players.Count)
			{
                if (_players[args.PlayerIndex].DeployedBoss.ContainsKey(args.UniqueId))
                {
                    _players[args.PlayerIndex].DeployedBoss.Remove(args.UniqueId);
		    		UIRaiseEvent.RaiseEventByID(EventID_BossRemoved, null);
                }

                if (_players[args.PlayerIndex].DeployedHeros.ContainsKey(args.UniqueId))
                {
                    _players[args.PlayerIndex].DeployedHeros.Remove(args.UniqueId);
                }
            }
        }
    }

    void _onHeroUpdate(object sender, BattleHeroUpdateEventArgs args)
    {
		if (!GameManager.IsGameTypeLocal())
		{
			return;
		}

		if (args.PlayerIndex < _players.Count)
		{
			if (_players[args.PlayerIndex].DeployedBoss.ContainsKey(args.UniqueId))
			{
                // The same position is written to both records, so a boss's two entries stay in
                // step.
                _players[args.PlayerIndex].DeployedBoss[args.UniqueId].Pos = args.Position;
			}

			if (_players[args.PlayerIndex].DeployedHeros.ContainsKey(args.UniqueId))
			{
				_players[args.PlayerIndex].DeployedHeros[args.UniqueId].Pos = args.Position;
			}
		}
    }

	#endregion
	#region External Interface
	public void Init(int aiID, PrileTia.Nornelia.BattleLogic.Match match, DATASET data)
	{
		if(!GameManager.IsGameTypeLocal())
		{
			return;
		}

		_init(aiID, match, data);
		// Init always leaves the AI inactive; Activate must be called afterwards to start
		// simulation.
		_aiActivated = false;

		// When the id is absent, _controllers is left as it was and no new controllers are built.
		if (AIRepo.AIRepository.ContainsKey(aiID))
        {
            AIInfo aiInfo = AIRepo.AIRepository[aiID];

            _controllers = new List<AiController>();
            foreach (AIBehaviorTreeInfo treeData in aiInfo.behaviorTree)
            {
                // The tree's enabled flag is copied onto its root node before the controller is
                // created from it.
                treeData.RootNode.Enabled = treeData.Enabled;
                AiController newController = new AiController(match, treeData.RootNode);
                _controllers.Add(newController);
            }
        }

		// find the boss for the match
		if (data != null && data.ContainsKey("enemies"))
		{
			List<DATATABLE> enemies = data.GetTableList("enemies");
			if (enemies != null)
			{
				for(int i = 0; i < enemies.Count; i++)
				{
					// Only the first enemy flagged as boss is used. The loop stops there even if
					// that entry has no id.
					if (enemies[i].ContainsKey("boss") && Convert.ToBoolean(enemies[i]["boss"]))
					{
						if (enemies[i].ContainsKey("id"))
						{
							_bossIndex = Convert.ToInt32(enemies[i]["id"]);
						}
						break;
					}
				}
			}
		}
	}

	public void Activate()
	{
		if (!GameManager.IsGameTypeLocal())
		{
			return;
		}

		_gameStarted = true;
		Debug.Log("AI activate");
		_aiActivated = true;
	}

	public void Reset()
	{
		if(!GameManager.IsGameTypeLocal())
		{
			return;
		}

		Debug.Log("Reset AI");

		// Order matters: stop simulation, destroy and clear the old controllers, then rebuild from
		// the stored Init arguments. The rebuilt AI is inactive again.
		Deactivate();

		if (_controllers != null)
		{
			foreach (AiController control in _controllers)
			{
				control.Destroy();
			}
			_controllers.Clear();
		}
		Init(_aiID, _match, _data);
	}

	public void Deactivate()
	{
		_gameStarted = false;
	}

	private void _init(int aiID, PrileTia.Nornelia.BattleLogic.Match match, DATASET data)
	{
		_gameStarted = false;
		_match = match;
		_aiID = aiID;
		_data = data;
		// Cooldowns and spawn times from a previous match are cleared so getters return no stale
		// values.
		_heroCooldown.Clear();
		_heroLastSpawnTime.Clear();

		_players.Clear();
		Player player = null;
		for (int i = 0; i < _match.Players.Count; i++)
		{
			player = _match.GetPlayer(i);
			_players.Add(new AI_PlayerInfo
			     {
			         Health = player.InitialHealth,
			         MaxHealth = player.InitialHealth,
			         Mana = player.InitialMana,
			         MaxMana = player.InitialMana
			     });

            _heroCooldown.Add(new Dictionary<int, float>());
		}
		// Integer division. For example, 6 paths shared by 2 players gives 6 / 2 - 1 = 2.
		_numLanes = _match.Map.Paths.Length / _match.Players.Count - 1;
	}

	public void CleanUp()
	{
		_players.Clear();

		if (_aiTreeRoot != null)
		{
			Destroy(_aiTreeRoot);
		}
		_aiTreeRoot = null;
	}
	#endregion

	#region event handler
	private static void _onGamePause(object parm)
	{
		if (!GameManager.IsGameTypeLocal())
		{
			return;
		}

		if (parm == null)
		{
			return;
		}

		if (Instance._controllers == null)
		{
			return;
		}

		// A true value pauses every controller and false resumes them. A null parameter is
		// ignored.
		bool isPause = Convert.ToBoolean(parm);
		foreach (AiController aiController in Instance._controllers)
		{
			if (aiController != null)
			{
				aiController.Pause(isPause);
			}
		}
	}

	private static void _onGameEnd(object parm)
	{
		if (!GameManager.IsGameTypeLocal())
		{
			return;
		}


		// Simulation stops and player records are cleared, but controllers are not destroyed here;
		// Reset does that.
		_gameStarted = false;
		Instance.Deactivate();
		Instance.CleanUp();
	}

	public float GetPlayerHealth(int index)
	{
		if (index >= 0 && index < _match.Players.Count)
		{
			Player player = _match.GetPlayer(index);
			// Returns a fraction of the starting value, so 30 of 120 gives 0.25. -1 marks an index
			// outside the match's players.
			return (float)player.CurrentHealth / player.InitialHealth;
		}
		return -1;
	}

	public float GetPlayerMana(int index)
	{
		if (index >= 0 && index < _match.Players.Count)
        {
            Player player = _match.GetPlayer(index);
            return (float)player.CurrentMana / player.InitialMana;
        }
        return -1;
	}
	#endregion
}
