/*
 * Plays a battle on the client while the server runs the battle logic over Photon. The constructor
 * subscribes OnServerResult to the Photon client's event callback. Each incoming event is checked,
 * its payload is cast to the matching message or event-args type, and some local state is updated:
 * the player list, clock, health and mana, pause flag and status. Then the matching IMatch handler
 * is invoked. Player actions such as Ready, Spawn, SpawnCombo and Quit only queue requests with
 * the manager's token, and their outcomes come back later as events. The subscription is removed
 * when the battle end event is handled.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using UnityEngine;

namespace Assets.Scripts.ClientBattleTest
{
    /// <summary>
    /// Implements IMatch by sending requests to the server instead of computing the battle locally,
    /// so members that would change battle state directly are empty or throw.
    /// </summary>
    public class RemoteMatch : IMatch
    {
        /// <summary>
        /// Supplies the PhotonClient used for subscribing and queuing requests, and the Token sent
        /// with every request.
        /// </summary>
        private readonly ServerManager _manager;
        private MapInfo _map;
        private bool _paused;
        /// <summary>
        /// Set from the server's TimePassed on each battle update and advanced locally by Simulate
        /// in between. For example, an update carrying 10.0 followed by two Simulate(0.016) calls
        /// gives 10.032 until the next update resets it.
        /// </summary>
        private float _timeSinceBattleStart;
        private bool _started;

        /// <summary>
        /// Starts as two null slots so GetPlayer finds nothing, rather than failing, until the
        /// BattleReady event replaces the list with the server's players.
        /// </summary>
        private List<Player> _players = new List<Player>() { null, null };

        /// <summary>
        /// Stays Unknown until the battle end event sets Completed; the Status setter ignores
        /// assignments, so nothing else changes it.
        /// </summary>
        private MatchStatus _status = MatchStatus.Unknown;

        public RemoteMatch(ServerManager manager)
        {
            _manager = manager;
            // Events can arrive from the moment this constructor returns, so handlers should be
            // attached right after construction to catch early events such as BattleReady.
            _manager.PhotonClient.OnEventCallback += OnServerResult;
        }

        /// <summary>
        /// Central dispatcher for every server event. It drops non-Ok results and payloads that are
        /// not a PhotonEvent, logging each case, then switches on the event code.
        /// </summary>
        void OnServerResult(ServerResult result, object payload)
        {
            if (result != ServerResult.Ok)
            {
                Debug.LogError("Remote Match OnServerResult: " + result);
                return;
            }

            // An 'as' cast gives null for any other payload type instead of throwing, which lets
            // the null check below reject it.
            PhotonEvent photonEvent = payload as PhotonEvent;
            if (photonEvent == null)
            {
                Debug.LogError("Remote Match OnServerResult: photonEvent is NULL");
                return;
            }

            switch (photonEvent.EventCode)
            {
                case ClientEventCode.UnknownReqestEvent:
                    Debug.LogError("Remote Match OnServerResult: UnknownReqestEvent");
                    break;
                case ClientEventCode.BattleReadyEvent:
                {
                    BattleReadyEventMsg msg = photonEvent.Payload as BattleReadyEventMsg;
                    // Replaces the whole list, so later GetPlayer lookups, including those in
                    // BattleUpdateEvent, search the players sent by the server.
                    _players = msg.Args.Players;

                    if (BattleReady != null)
                        BattleReady.Invoke(this, msg.Args);
                    break;
                }
                case ClientEventCode.BattleStartEvent:
                {
                    if (BattleStarted != null)
                    {
                        _started = true;
                        BattleStarted.Invoke(this, new BattleStartedEventArgs());
                    }
                    break;
                }
                // These codes are recognised but deliberately consumed without action, unlike
                // unknown codes, which reach the default branch and are logged as errors.
                case ClientEventCode.BattleHeroSpawningEvent:
                    break;
                case ClientEventCode.BattleHeroSpawnSucceedEvent:
                    break;
                case ClientEventCode.BattleHeroSpawnEnergyChangeEvent:
                    break;
                case ClientEventCode.BattleHeroSpawnSucceedEventNoTarget:
                    // The NoTarget variant is the one that raises BattleHeroSpawnSucceed. Its
                    // payload is cast straight to the event-args type, while cases such as
                    // BattleReady and BattleEnd unwrap a message and pass its Args.
                    if (BattleHeroSpawnSucceed != null)
                    {
                        BattleHeroSpawnSucceedEventArgs data = photonEvent.Payload as BattleHeroSpawnSucceedEventArgs;
                        BattleHeroSpawnSucceed.Invoke(this, data);
                    }
                    break;
                case ClientEventCode.BattleHeroSpawnFailEvent:
                    if (BattleHeroSpawnFailed != null)
                    {
                        BattleHeroSpawnedFailedEventMsg msg = photonEvent.Payload as BattleHeroSpawnedFailedEventMsg;
                        BattleHeroSpawnFailed.Invoke(this, msg.Args);
                    }
                    break;
                case ClientEventCode.BattleHeroHealEvent:
                    break;
                case ClientEventCode.BattleEndEvent:
                {
                    if (BattleEnded != null)
                    {
                        // Marking the match Completed and unsubscribing before invoking handlers
                        // means handlers see the final status, and later events from the Photon
                        // client no longer reach this instance.
                        _status = MatchStatus.Completed;
                        _manager.PhotonClient.OnEventCallback -= OnServerResult;

                        BattleEndEventMsg msg = photonEvent.Payload as BattleEndEventMsg;
                        BattleEnded.Invoke(this, msg.Args);
                    }
                    break;
                }
                case ClientEventCode.BattleUpdateEvent:
                {
                    if (BattleUpdated != null)
                    {
                        BattleMatchUpdateEventArgs data = photonEvent.Payload as BattleMatchUpdateEventArgs;
                        // Resynchronises the local clock to the server's elapsed time, discarding
                        // whatever Simulate accumulated since the previous update.
                        _timeSinceBattleStart = data.TimePassed;

                        // Health and mana are written onto the shared Player object from the
                        // BattleReady list, so anyone holding that Player sees the new values
                        // before the handler runs.
                        var player = GetPlayer(data.PlayerIndex);
                        player.CurrentHealth = data.Health;
                        player.CurrentMana = data.Mana;

                        BattleUpdated.Invoke(this, data);

                    }
                    break;
                }
                case ClientEventCode.BattleHeroUpdateEvent:
                {
                    if (BattleHeroUpdated != null)
                    {
                        BattleHeroUpdateEventArgs data = photonEvent.Payload as BattleHeroUpdateEventArgs;
                        BattleHeroUpdated.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattleProjectileSpawn:
                {
                    if (BattleProjectileSpawned != null)
                    {
                        BattleProjectileSpawnedEventArgs data = photonEvent.Payload as BattleProjectileSpawnedEventArgs;
                        BattleProjectileSpawned.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattleProjectileUpdate:
                {
                    if (BattleProjectileUpdated != null)
                    {
                        BattleProjectileUpdateEventArgs data = photonEvent.Payload as BattleProjectileUpdateEventArgs;
                        BattleProjectileUpdated.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattleProjectileHit:
                {
                    if (BattleProjectileHit != null)
                    {
                        BattleProjectileHitEventArgs data = photonEvent.Payload as BattleProjectileHitEventArgs;
                        BattleProjectileHit.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattleObjectRemove:
                {
                    if (BattleObjectRemoved != null)
                    {
                        BattleObjectRemovedEventArgs data = photonEvent.Payload as BattleObjectRemovedEventArgs;
                        BattleObjectRemoved.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattleEffectApply:
                {
                    if (BattleEffectApplied != null)
                    {
                        BattleEffectAppliedEventArgs data = photonEvent.Payload as BattleEffectAppliedEventArgs;
                        BattleEffectApplied.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattleEffectRemove:
                {
                    if (BattleEffectRemoved != null)
                    {
                        BattleEffectRemovedEventArgs data = photonEvent.Payload as BattleEffectRemovedEventArgs;
                        BattleEffectRemoved.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattleArtifactHit:
                {
                    if (BattleArtifactHit != null)
                    {
                        BattleArtifactHitEventArgs data = photonEvent.Payload as BattleArtifactHitEventArgs;
                        BattleArtifactHit.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattleHeroStateChanged:
                {
                    if (BattleHeroStateChanged != null)
                    {
                        BattleHeroStateChangeEventArgs data = photonEvent.Payload as BattleHeroStateChangeEventArgs;
                        BattleHeroStateChanged.Invoke(this, data);
                    }

                    break;
                }
                // BattleFxSpawned and BattleResetEvent are consumed silently; in particular,
                // BattleReset is not raised from here.
                case ClientEventCode.BattleFxSpawned:
                    break;
                case ClientEventCode.BattleResetEvent:
                    break;
                case ClientEventCode.BattleTrapSpawned:
                {
                    if (BattleTrapSpawned != null)
                    {
                        BattleTrapSpawnedEventArgs data = photonEvent.Payload as BattleTrapSpawnedEventArgs;
                        BattleTrapSpawned.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattleTrapUpdate:
                {
                    if (BattleTrapUpdated != null)
                    {
                        BattleTrapUpdateEventArgs data = photonEvent.Payload as BattleTrapUpdateEventArgs;
                        BattleTrapUpdated.Invoke(this, data);
                    }
                    break;
                }
                case ClientEventCode.BattlePause:
                {
                    if (BattlePaused != null)
                    {
                        var msg = photonEvent.Payload as BattlePauseEventMsg;
                        BattlePaused.Invoke(this, msg.Args);

                        // The flag is set after the handlers run, so Simulate stops or resumes the
                        // local clock from the next frame onward.
                        _paused = msg.Args.IsPaused;
                    }

                    break;
                }
                case ClientEventCode.BattleHeroHit:
                {
                    if (BattleHeroHit != null)
                    {
                        BattleHeroHitEventArgs data = photonEvent.Payload as BattleHeroHitEventArgs;
                        BattleHeroHit.Invoke(this, data);
                    }

                    break;
                }
                case ClientEventCode.BattleHeroPlayerIndexChanged:
                {
                    if (BattleHeroPlayerIndexChanged != null)
                    {
                        var msg = photonEvent.Payload as BattleHeroPlayerIndexChangedMsg;
                        BattleHeroPlayerIndexChanged.Invoke(this, msg.Args);
                    }
                    break;
                }
                // Any event code not listed above is logged as an error and otherwise ignored.
                default:
                    Debug.LogError("Unexpected ClientEventCode: " + photonEvent.EventCode);
                    break;
            }
        }

        #region IMatch
        /// <summary>
        /// The map is initialised before being stored, so Map only ever returns an initialised map.
        /// </summary>
        public void Init(bool isSingleplayer, MapInfo map)
        {
            map.Initialize();
            _map = map;
        }

        /// <summary>
        /// Players are never added on the client; they arrive only with the BattleReady event.
        /// </summary>
        public int AddPlayer(int teamIndex, int health, int mana, List<HeroStats> heroes, List<ComboInfo> chosenCombos, int healthRegen = 0, int manaRegen = 2)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A linear search that skips null slots and returns the first player with a matching
        /// PlayerIndex, or null if none matches, as before BattleReady.
        /// </summary>
        public Player GetPlayer(int playerIndex)
        {
            foreach (Player player in _players)
            {
                if (player != null && player.PlayerIndex == playerIndex)
                    return player;
            }

            return null;
        }

        public void Ready(int playerIndex)
        {
            Debug.Log("RemoteMatch::Ready()");
            // The int index is narrowed to a byte; in the default unchecked context only the low 8
            // bits survive, so 256 would be sent as 0.
            BattleReadyRequestMsg request = new BattleReadyRequestMsg
            {
                PlayerIndex = (byte)playerIndex
            };

            // The request is queued rather than answered here; the battle actually starts when a
            // BattleStartEvent comes back through OnServerResult.
            _manager.PhotonClient.QueueRequest<BattleReadyRequestMsg, BattleReadyResponseMsg>(ClientRequestCode.BattleReady, request, _manager.Token);
        }

        /// <summary>
        /// No battle logic runs on the client; this only advances the display clock, and only after
        /// the start event and while not paused.
        /// </summary>
        public void Simulate(float deltaTime)
        {
            if(!_paused && _started)
                _timeSinceBattleStart += deltaTime;


        }

        /// <summary>
        /// Empty because the server pushes updates as events instead of being polled.
        /// </summary>
        public void GetPeriodicalUpdate()
        {
        }

        /// <summary>
        /// Empty because regeneration is applied on the server and arrives as health and mana in
        /// battle updates.
        /// </summary>
        public void PlayerRegen()
        {
        }

        /// <summary>
        /// Empty; boss spawning is not requested from this client.
        /// </summary>
        public void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos)
        {
        }

        /// <summary>
        /// Sends a spawn request for a hero slot. Success or failure arrives later as
        /// BattleHeroSpawnSucceedEventNoTarget or BattleHeroSpawnFailEvent, not as a return value.
        /// </summary>
        public void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Vector3D worldPos)
        {
            BattleSpawnRequestMsg request = new BattleSpawnRequestMsg
            {
                SlotIndex = (byte)slotIndex,
                LaneIndex = (byte)laneIndex,
                PlayerIndex = (byte)playerIndex,
                WorldPos = worldPos
            };

            _manager.PhotonClient.QueueRequest<BattleSpawnRequestMsg, BattleSpawnResponseMsg>(ClientRequestCode.BattleSpawn, request, _manager.Token);
        }

        /// <summary>
        /// Uses the same request code and message type as Spawn, marked with IsCombo so the server
        /// treats the slot index as a combo.
        /// </summary>
        public void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Vector3D worldPos, bool force)
        {
            BattleSpawnRequestMsg request = new BattleSpawnRequestMsg
            {
                SlotIndex = (byte)slotIndex,
                LaneIndex = (byte)laneIndex,
                PlayerIndex = (byte)playerIndex,
                IsCombo = true,
                WorldPos = worldPos
            };

            _manager.PhotonClient.QueueRequest<BattleSpawnRequestMsg, BattleSpawnResponseMsg>(ClientRequestCode.BattleSpawn, request, _manager.Token);
        }

        /// <summary>
        /// Online battles cannot be paused from the client; pause state only changes through the
        /// server's BattlePause event.
        /// </summary>
        public void Pause(bool isPaused)
        {
            throw new NotSupportedException("Cannot pause in online game");
        }

        /// <summary>
        /// Queues a quit request with an empty message.
        /// </summary>
        public void Quit(byte playerIndex, QuitReason reason)
        {
            _manager.PhotonClient.QueueRequest<BattleQuitRequestMsg, BattleQuitResponseMsg>(ClientRequestCode.BattleQuit, new BattleQuitRequestMsg(), _manager.Token);
        }

        /// <summary>
        /// Returns the server's last elapsed time plus the local time Simulate has added since.
        /// </summary>
        public float GetTimeSinceBattleStart()
        {
            return _timeSinceBattleStart;
        }

        /// <summary>
        /// Throws; the Photon subscription is removed only when the battle end event is handled.
        /// </summary>
        public void Destroy()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Read-only in practice: the setter discards assignments, so only the battle end event
        /// changes the value.
        /// </summary>
        public MatchStatus Status
        {
            get { return _status; }
            set { }
        }

        public MapInfo Map { get { return _map; } }

        /// <summary>
        /// Handlers are plain settable delegates. OnServerResult checks each for null before
        /// invoking it, so events for an unassigned handler are dropped.
        /// </summary>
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

        /// <summary>
        /// Neither BattleReset nor BattleHeroResetAnim is invoked by this class.
        /// </summary>
        public EventHandler<BattleResetEventArgs> BattleReset { get; set; }

        public EventHandler<BattleArtifactHitEventArgs> BattleArtifactHit { get; set; }

        public EventHandler<BattleHeroHitEventArgs> BattleHeroHit { get; set; }

        public EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged { get; set; }

        public EventHandler<BattleHeroResetAnimEventArgs> BattleHeroResetAnim { get; set; }

        #endregion

        /// <summary>
        /// Empty; this class keeps no per-round state to clear.
        /// </summary>
        public void Reset()
        {

        }
    }
}
