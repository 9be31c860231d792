/*
 * Mirrors a battle that runs on the server, for a client that only watches it. It subscribes to
 * Photon events when constructed and turns each server event into the matching IMatch event for
 * listeners. Init must be called to store the map and request a MatchSync; the reply is replayed
 * as hero, projectile and trap spawn events. Between server updates, Simulate advances a local
 * battle clock, and BattleUpdate messages overwrite it with the server's time. Player state is a
 * cached list that arrives with BattleReady and is refreshed by BattleUpdate, while the spawn and
 * regen calls do nothing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;

namespace Assets.Scripts.ClientBattleTest
{
	public class SpectatorMatch : IMatch
	{
		private ServerManager _manager;
		private MapInfo _map;
		/// <summary>
		/// Stays null until a BattleReady event is handled, so GetPlayer returns null and
		/// BattleUpdate skips player refreshes until then.
		/// </summary>
		private List<Player> _players = null;
		private bool _paused;
		/// <summary>
		/// Set from the server's TimePassed on each BattleUpdate and advanced locally by Simulate
		/// in between.
		/// </summary>
		private float _timeSinceBattleStart;
		private bool _started;

		/// <summary>
		/// Starts as Started and only changes to Ended when a BattleEnd event is handled.
		/// </summary>
		private MatchStatus _status = MatchStatus.Started;

		#region Public Fields
		/// <summary>
		/// The _status.
		/// </summary>
		public MatchStatus Status
		{
			get { return _status; }
			// Assignments are discarded, so the status can only follow server events.
			set { /* ignore */ }
		}

		public MapInfo Map { get { return _map; } }

		#region Events

		public EventHandler<BattleHeroSpawnSucceedEventArgs> BattleHeroSpawnSucceed { get; set; }
		public EventHandler<BattleHeroSpawnFailedEventArgs> BattleHeroSpawnFailed { get; set; }
		public EventHandler<BattleHeroUpdateEventArgs> BattleHeroUpdated { get; set; }
		public EventHandler<BattleReadyEventArgs> BattleReady { get; set; }
		public EventHandler<BattleStartedEventArgs> BattleStarted { get; set; }
		public EventHandler<BattlePausedEventArgs> BattlePaused { get; set; }
		public EventHandler<BattleEndedEventArgs> BattleEnded { get; set; }
		public EventHandler<BattleMatchUpdateEventArgs> BattleUpdated { get; set; }
		public EventHandler<BattleObjectRemovedEventArgs> BattleObjectRemoved { get; set; }
		public EventHandler<BattleProjectileSpawnedEventArgs> BattleProjectileSpawned { get; set; }
		public EventHandler<BattleProjectileUpdateEventArgs> BattleProjectileUpdated { get; set; }
		public EventHandler<BattleProjectileHitEventArgs> BattleProjectileHit { get; set; }
		public EventHandler<BattleTrapUpdateEventArgs> BattleTrapUpdated { get; set; }
		public EventHandler<BattleEffectAppliedEventArgs> BattleEffectApplied { get; set; }
		public EventHandler<BattleEffectRemovedEventArgs> BattleEffectRemoved { get; set; }
		public EventHandler<BattleHeroStateChangeEventArgs> BattleHeroStateChanged { get; set; }
		public EventHandler<BattleTrapSpawnedEventArgs> BattleTrapSpawned { get; set; }
		public EventHandler<BattleResetEventArgs> BattleReset { get; set; }
		public EventHandler<BattleArtifactHitEventArgs> BattleArtifactHit { get; set; }
		public EventHandler<BattleHeroHitEventArgs> BattleHeroHit { get; set; }
		public EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged { get; set; }
		public EventHandler<BattleHeroResetAnimEventArgs> BattleHeroResetAnim { get; set; }
		#endregion
		#endregion

		public SpectatorMatch(ServerManager manager)
		{
			_manager = manager;
			// The event subscription is made here and is removed only in the BattleEnd branch of
			// OnServerResult.
			_manager.PhotonClient.OnEventCallback += OnServerResult;
		}

		public void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos) {}

		/// <summary>
		/// Dispatches every Photon event for this client. State changes such as storing players,
		/// setting _started or unsubscribing happen inside each handler-null check, so they take
		/// effect only when a listener is attached to the matching event.
		/// </summary>
		private void OnServerResult(ServerResult result, object payload)
		{
			if (result != ServerResult.Success)
			{
				UnityEngine.Debug.LogError("Remote Match OnServerResult: " + result);
				return;
			}
			
			PhotonEvent photonEvent = payload as PhotonEvent;
			
			if (photonEvent == null) 
			{
				UnityEngine.Debug.LogError("Remote Match OnServerResult: photonEvent is NULL");
				return;
			}
			
			// Codes with a bare break are received but ignored, and any code not listed is logged
			// as unexpected.
			switch (photonEvent.EventCode)
			{
			case ClientEventCode.UnknownReqestEvent:
				UnityEngine.Debug.LogError("Remote Match OnServerResult: UnknownReqestEvent");
				break;
				
			case ClientEventCode.BattleReady:
				if (BattleReady != null)
				{
					BattleReadyEventMsg m = photonEvent.Payload as BattleReadyEventMsg;
					// The player list is rebuilt by serializing the args to JSON and deserializing
					// them as BattleReadyEventArgs. The cached players are therefore new objects,
					// separate from the ones in m.Args that listeners receive.
					_players = JsonConvert.DeserializeObject<BattleReadyEventArgs>(JsonConvert.SerializeObject(m.Args)).Players;
					BattleReady(this, m.Args);
				}
				break;
			case ClientEventCode.BattleStarted:
				if (BattleStarted != null)
				{
					_started = true;
					BattleStarted(this, new BattleStartedEventArgs());
				}
				break;
			case ClientEventCode.BattleCountdown: break;
			case ClientEventCode.BattleSpawnFail: break;
			case ClientEventCode.BattleSpawnSuccess: break;
			case ClientEventCode.BattleHeroSpawnSucceed:
				if (BattleHeroSpawnSucceed != null)
				{
					// Some payloads are the event args themselves and are forwarded as is; others
					// are message wrappers whose Args are forwarded.
					BattleHeroSpawnSucceedEventArgs m = photonEvent.Payload as BattleHeroSpawnSucceedEventArgs;
					BattleHeroSpawnSucceed(this, m);
				}
				break;
			case ClientEventCode.BattleHeroSpawnFailed:
				if (BattleHeroSpawnFailed != null)
				{
					BattleHeroSpawnedFailedEventMsg m = photonEvent.Payload as BattleHeroSpawnedFailedEventMsg;
					BattleHeroSpawnFailed(this, m.Args);
				}
				break;
			case ClientEventCode.EndOfBattleMsgs: break;
			case ClientEventCode.BattleEnd:
				if (BattleEnded != null)
				{
					// Status is marked Ended and the subscription is dropped before listeners run,
					// so no further events reach this match.
					_status = MatchStatus.Ended;
					_manager.PhotonClient.OnEventCallback -= OnServerResult;
					BattleEndEventMsg msg = photonEvent.Payload as BattleEndEventMsg;
					BattleEnded(this, msg.Args);
				}
				break;
			case ClientEventCode.BattleUpdate:
				if (BattleUpdated != null)
				{
					BattleMatchUpdateEventArgs evt = photonEvent.Payload as BattleMatchUpdateEventArgs;
					_timeSinceBattleStart = evt.TimePassed;
					// Per-player health, mana and cooldowns are copied onto the cached player with
					// the same index; the update is skipped if players are not yet known or none
					// matches.
					if (_players != null)
					{
						var player = _players.Find(p => p != null && p.PlayerIndex == evt.PlayerIndex);
						if (player != null)
						{
							player.CurrentHealth = evt.Health;
							player.CurrentMana = evt.Mana;
							player.Cooldown = evt.CooldownValues;
						}
					}
					BattleUpdated(this, evt);
				}
				break;
			case ClientEventCode.BattleHeroUpdate:
				if (BattleHeroUpdated != null)
				{
					BattleHeroUpdateEventArgs msg = photonEvent.Payload as BattleHeroUpdateEventArgs;
					BattleHeroUpdated(this, msg);
				}
				break;
			case ClientEventCode.BattleProjectileSpawn:
				if (BattleProjectileSpawned != null)
				{
					BattleProjectileSpawnedEventArgs msg = photonEvent.Payload as BattleProjectileSpawnedEventArgs;
					BattleProjectileSpawned(this, msg);
				}
				break;
			case ClientEventCode.BattleProjectileUpdate:
				if (BattleProjectileUpdated != null)
				{
					BattleProjectileUpdateEventArgs msg = photonEvent.Payload as BattleProjectileUpdateEventArgs;
					BattleProjectileUpdated(this, msg);
				}
				break;
			case ClientEventCode.BattleProjectileHit:
				if (BattleProjectileHit != null)
				{
					BattleProjectileHitEventArgs msg = photonEvent.Payload as BattleProjectileHitEventArgs;
					BattleProjectileHit(this, msg);
				}
				break;
			case ClientEventCode.BattleObjectRemoved:
				if (BattleObjectRemoved != null)
				{
					BattleObjectRemovedEventArgs msg = photonEvent.Payload as BattleObjectRemovedEventArgs;
					BattleObjectRemoved(this, msg);
				}
				break;
			case ClientEventCode.BattleEffectApplied:
				if (BattleEffectApplied != null)
				{
					BattleEffectAppliedEventArgs msg = photonEvent.Payload as BattleEffectAppliedEventArgs;
					BattleEffectApplied(this, msg);
				}
				break;
			case ClientEventCode.BattleEffectRemoved:
				if (BattleEffectRemoved != null)
				{
					BattleEffectRemovedEventArgs msg = photonEvent.Payload as BattleEffectRemovedEventArgs;
					BattleEffectRemoved(this, msg);
				}
				break;
			case ClientEventCode.BattleArtifactHit:
				if (BattleArtifactHit != null)
				{
					BattleArtifactHitEventArgs msg = photonEvent.Payload as BattleArtifactHitEventArgs;
					BattleArtifactHit(this, msg);
				}
				break;
			case ClientEventCode.BattleHeroStateChanged:
				if (BattleHeroStateChanged != null)
				{
					BattleHeroStateChangeEventArgs m = photonEvent.Payload as BattleHeroStateChangeEventArgs;
					BattleHeroStateChanged(this, m);
				}
				break;
			case ClientEventCode.BattleObstaclesCreated: break;
			case ClientEventCode.BattleObstaclesDestroyed: break;
			case ClientEventCode.BattleTrapSpawn:
				if (BattleTrapSpawned != null)
				{
					BattleTrapSpawnedEventArgs m = photonEvent.Payload as BattleTrapSpawnedEventArgs;
					BattleTrapSpawned(this, m);
				}
				break;
			case ClientEventCode.BattleTrapUpdate:
				if (BattleTrapUpdated != null)
				{
					BattleTrapUpdateEventArgs m = photonEvent.Payload as BattleTrapUpdateEventArgs;
					BattleTrapUpdated(this, m);
				}
				break;
			case ClientEventCode.BattlePauseEvent:
				if (BattlePaused != null)
				{
					BattlePauseEventMsg m = photonEvent.Payload as BattlePauseEventMsg;
					BattlePaused(this, m.Args);
					// The flag is stored after listeners run. It stops Simulate from advancing the
					// clock while paused.
					_paused = m.Args.IsPaused;
				}
				break;
			case ClientEventCode.BattleHeroHit:
				if (BattleHeroHit != null)
				{
					BattleHeroHitEventArgs m = photonEvent.Payload as BattleHeroHitEventArgs;
					BattleHeroHit(this, m);
				}
				break;
			case ClientEventCode.BattleHeroPlayerIndexChanged:
				if (BattleHeroPlayerIndexChanged != null)
				{
					BattleHeroPlayerIndexChangedMsg msg = photonEvent.Payload as BattleHeroPlayerIndexChangedMsg;
					BattleHeroPlayerIndexChanged(this, msg.Args);
				}
				break;
			default:
				UnityEngine.Debug.LogError("Unexpected ClientEventCode: " + photonEvent.EventCode);
				break;
			}
		}

		/// <summary>
		/// Registered by Init on the response callback, it ignores every response except MatchSync
		/// and unsubscribes on the first one, even if that one failed. A successful sync is
		/// replayed as spawn events, heroes first, then projectiles, then traps, so listeners build
		/// the current battle from the same events they use live.
		/// </summary>
		private void MatchSyncResult(ServerResult result, object param)
		{
			PhotonResponse photonResponse = param as PhotonResponse;
			if (photonResponse != null && photonResponse.ResponseCode == ClientResponseCode.MatchSync)
			{
				_manager.PhotonClient.OnResponseCallback -= MatchSyncResult;
				BattleSyncRespondMsg syncMsg = photonResponse.Payload as BattleSyncRespondMsg;
				if (result != ServerResult.Success || syncMsg == null)
				{
					UnityEngine.Debug.LogError("Remote Match MatchSyncResult: " + result);
					return;
				}
				var syncData = syncMsg.SyncData;
				foreach (var hero in syncData.Heroes)
				{
					if (BattleHeroSpawnSucceed != null)
					{
						// Only the identity, lane and state of each hero are carried over; nothing
						// else in the synced hero data is passed on here.
						BattleHeroSpawnSucceed(this, new BattleHeroSpawnSucceedEventArgs
						{
							HeroId = hero.HeroId,
							PlayerIndex = (byte)hero.PlayerIndex,
							LaneIndex = hero.LaneIndex,
							UniqueId = hero.UniqueId,
							State = hero.State
						});
					}
				}
				foreach (var projectile in syncData.Projectiles)
				{
					if (BattleProjectileSpawned != null)
					{
						BattleProjectileSpawned(this, new BattleProjectileSpawnedEventArgs
						{
							ProjectileTypeId = projectile.ProjectileId,
							UniqueId = projectile.UniqueId
						});
					}
				}
				foreach (var trap in syncData.Traps)
				{
					if (BattleTrapSpawned != null)
					{
						BattleTrapSpawned(this, new BattleTrapSpawnedEventArgs
						{
							TrapId = trap.TrapId,
							UniqueId = trap.UniqueId,
							PlayerIndex = (byte)trap.PlayerIndex,
							WorldPos = trap.WorldPos
						});
					}
				}
			}
		}

		/// <summary>
		/// The callback is attached before the request is queued so the MatchSync response cannot
		/// arrive unhandled. The map is initialized before it is stored and exposed through Map.
		/// </summary>
		public void Init(bool isSingleplayer, MapInfo map)
		{
			map.Initialize();
			_map = map;
			_manager.PhotonClient.OnResponseCallback += MatchSyncResult;
			_manager.PhotonClient.QueueRequest<BaseRequestMsg, BattleSyncRespondMsg>(ClientRequestCode.MatchSync, new BaseRequestMsg(), _manager.Token);
		}

		public int AddPlayer(int teamIndex, int health, int mana, List<HeroStats> heroes, List<ComboInfo> chosenCombos, int healthRegen = 0, int manaRegen = 2)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Linear search by PlayerIndex over the cached list; returns null before BattleReady or
		/// when no player has that index.
		/// </summary>
		public Player GetPlayer(int playerIndex)
		{
			if (_players != null)
			{
				foreach (var player in _players)
				{
					if (player.PlayerIndex == playerIndex) return player;
				}
			}
			return null;
		}

		/// <summary>
		/// Only queues a BattleReady request. Readiness takes effect when the server answers with a
		/// BattleReady event.
		/// </summary>
		public void Ready(int playerIndex)
		{
			UnityEngine.Debug.Log("RemoteMatch::Ready()");
			BattleReadyRequestMsg req = new BattleReadyRequestMsg()
			{
				PlayerIndex = (byte) playerIndex
			};
			_manager.PhotonClient.QueueRequest<BattleReadyRequestMsg, BattleReadyResponseMsg>(ClientRequestCode.BattleReady, req, _manager.Token);
		}

		/// <summary>
		/// Advances the clock only after BattleStarted was handled and while not paused. For
		/// example, if the server reported 10.0 and two frames of 0.016 pass, the time reads 10.032
		/// until the next BattleUpdate resets it.
		/// </summary>
		public void Simulate(float deltaTime)
		{
			if (!_paused && _started) _timeSinceBattleStart += deltaTime;
		}

		public void GetPeriodicalUpdate() {}

		public void PlayerRegen() {}

		public void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Vector3D worldPos) {}

		public void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Vector3D worldPos, bool force) {}

		public void Pause(bool isPaused)
		{
			throw new NotImplementedException("Cannot pause in online game");
		}

		/// <summary>
		/// Sends the quit request and at once raises BattleEnded with a Lose result, without
		/// waiting for the server's response. _status and the event subscription are left as they
		/// are.
		/// </summary>
		public void Quit(byte playerIndex, QuitReason reason)
		{
			_manager.PhotonClient.QueueRequest<BattleQuitRequestMsg, BattleQuitResponseMsg>(ClientRequestCode.BattleQuit, new BattleQuitRequestMsg(), _manager.Token);
			
			if(BattleEnded != null)
			{
				BattleEnded(this, new BattleEndedEventArgs { Result = BattleResult.Lose });
			}
		}

		public float GetTimeSinceBattleStart()
		{
			return _timeSinceBattleStart;
		}

		public void Destroy()
		{
			throw new NotImplementedException();
		}

		public void Reset() {}
	}
}
