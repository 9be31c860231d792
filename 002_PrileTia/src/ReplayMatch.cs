/*
 * Plays back a recorded Replay behind the IMatch interface: it runs no battle logic and instead
 * raises the same battle callbacks from recorded events as a clock moves forward. Ready counts
 * players and announces the start once all recorded players have checked in. Each Simulate call
 * adds its delta to a running clock and dispatches, in order, every recorded entry whose time has
 * passed, with a cursor that only moves forward. Pause stops the clock, and match update events
 * write health, mana and cooldowns straight into the replay's own Player objects. Spawn and
 * player-setup commands change nothing.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.BattleLogic;

public class ReplayMatch : IMatch
{
    /// <summary>
    /// Guards only the ready counter, because Ready may be called from several threads; no other
    /// field is locked.
    /// </summary>
    private readonly object _readyPlayersCountLock = new object();
    /// <summary>
    /// Counts Ready calls so far; after it passes the recorded player count, later calls never
    /// match again, so the start callbacks fire at most once.
    /// </summary>
    private int _readyPlayersCount;
    /// <summary>
    /// Sum of the deltas from unpaused Simulate calls, in the same units as the recorded entry
    /// times; it never goes back, since Reset does nothing.
    /// </summary>
    private float _curTime;
    /// <summary>
    /// Cursor into both the replay's entry list and its event list; everything before it has
    /// already been dispatched.
    /// </summary>
    private int _nextEventIndex;
    /// <summary>
    /// Set only by Pause; recorded pause events that Simulate dispatches don't change it.
    /// </summary>
    private bool _paused;
    private Replay _replay;

    public ReplayMatch(Replay replay)
    {
        this._replay = replay;
    }

    public void Init(bool isSingleplayer, MapInfo map)
    {
        // The map is stored before it is initialized.
        this.Map = map;
        map.Initialize();
    }

    public int AddPlayer(int teamIndex, int health, int mana, List<HeroStats> heroes, List<ComboInfo> chosenCombos, int healthRegen = 0, int manaRegen = 2)
    {
         return 0;
    }

    public Player GetPlayer(int playerIndex)
    {
        // Returns the replay's own Player instance, so changes made by Simulate are seen by every
        // caller that holds it.
        return this._replay.Players[playerIndex];
    }

    public void Ready(int playerIndex)
    {
        bool allReady;

        // The increment and the comparison with the recorded player count are made under one
        // lock, so only one caller sees the count reach it.
        lock (this._readyPlayersCountLock)
        {
            this._readyPlayersCount += 1;
            allReady = this._readyPlayersCount == this._replay.Players.Count;
        }

        if (allReady)
        {
            if (this.BattleReady != null)
            {
                // BattleReady goes out before BattleStarted, and Status becomes Started only after
                // both handlers return, so handlers of either callback still see the earlier
                // status.
                this.BattleReady(this, new BattleReadyEventArgs()
                {
                    Players = this._replay.Players
                });
            }

            if (this.BattleStarted != null)
            {
                this.BattleStarted(this, new BattleStartedEventArgs());
            }

            this.Status = MatchStatus.Started;
        }
    }

    private T ConvertEventType<T>(object data)
    {
        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(data));
    }

    public void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos)
    {
    }

    public void Simulate(float deltaTime)
    {
        if (this._paused)
        {
            return;
        }

        // The clock moves even before every player is Ready, because Simulate never checks Status.
        this._curTime += deltaTime;

        // Entries must be sorted by time: the loop stops at the first entry still in the future,
        // so an earlier one placed after it waits. With the clock at 0.9 and a delta of 0.2, the
        // clock reaches 1.1, the entries at 1.0 and 1.05 fire, one at 1.2 stops the loop, and the
        // cursor moves on by two.
        while (this._nextEventIndex < this._replay.ReplayEntries.Count)
        {
            if (this._replay.ReplayEntries[this._nextEventIndex].Time <= this._curTime)
            {
                // The timestamp comes from ReplayEntries and the payload from Events at the same
                // index, so Events needs at least as many items as ReplayEntries.
                var evt = this._replay.Events[this._nextEventIndex];

                // Each type check is a separate if rather than an else chain, so any event
                // matching several checks fires each matching handler. A recorded event type with
                // no subscriber is skipped.
                if (evt is BattleHeroSpawnSucceedEventArgs)
                {
                    this.BattleHeroSpawnSucceed?.Invoke(this, evt as BattleHeroSpawnSucceedEventArgs);
                }
                if (evt is BattleHeroSpawnFailedEventArgs)
                {
                    this.BattleHeroSpawnFailed?.Invoke(this, evt as BattleHeroSpawnFailedEventArgs);
                }
                if (evt is BattleHeroUpdateEventArgs)
                {
                    this.BattleHeroUpdated?.Invoke(this, evt as BattleHeroUpdateEventArgs);
                }
                if (evt is BattleHeroStateChangeEventArgs)
                {
                    this.BattleHeroStateChanged?.Invoke(this, evt as BattleHeroStateChangeEventArgs);
                }
                if (evt is BattlePausedEventArgs)
                {
                    if (this.BattlePaused != null)
                    {
                        this.BattlePaused(this, evt as BattlePausedEventArgs);
                    }
                }
                if (evt is BattleEndedEventArgs)
                {
                    this.BattleEnded?.Invoke(this, evt as BattleEndedEventArgs);
                }
                if (evt is BattleResetEventArgs)
                {
                    if (this.BattleReset != null)
                    {
                        this.BattleReset.Invoke(this, evt as BattleResetEventArgs);
                    }
                }
                if (evt is BattleMatchUpdateEventArgs)
                {
                    var c = evt as BattleMatchUpdateEventArgs;
                    // Player state is written before BattleUpdated is raised, so its handlers
                    // already read the new health, mana and cooldowns.
                    var player = this.GetPlayer(c.PlayerIndex);
                    player.CurrentHealth = c.Health;
                    player.CurrentMana = c.Mana;
                    // Assigns the recorded collections themselves rather than copying their values
                    // into the player's existing ones.
                    player.Cooldown = c.CooldownValues;
                    player.ComboCooldown = c.ComboCooldownValues;

                    this.BattleUpdated?.Invoke(this, evt as BattleMatchUpdateEventArgs);
                }
                if (evt is BattleObjectRemovedEventArgs)
                {
                    this.BattleObjectRemoved?.Invoke(this, evt as BattleObjectRemovedEventArgs);
                }
                if (evt is BattleProjectileSpawnedEventArgs)
                {
                    this.BattleProjectileSpawned?.Invoke(this, evt as BattleProjectileSpawnedEventArgs);
                }
                if (evt is BattleProjectileUpdateEventArgs)
                {
                    this.BattleProjectileUpdated?.Invoke(this, evt as BattleProjectileUpdateEventArgs);
                }
                if (evt is BattleProjectileHitEventArgs)
                {
                    this.BattleProjectileHit?.Invoke(this, evt as BattleProjectileHitEventArgs);
                }
                if (evt is BattleTrapSpawnedEventArgs)
                {
                    this.BattleTrapSpawned?.Invoke(this, evt as BattleTrapSpawnedEventArgs);
                }
                if (evt is BattleTrapUpdateEventArgs)
                {
                    this.BattleTrapUpdated?.Invoke(this, evt as BattleTrapUpdateEventArgs);
                }
                if (evt is BattleEffectAppliedEventArgs)
                {
                    this.BattleEffectApplied?.Invoke(this, evt as BattleEffectAppliedEventArgs);
                }
                if (evt is BattleEffectRemovedEventArgs)
                {
                    this.BattleEffectRemoved?.Invoke(this, evt as BattleEffectRemovedEventArgs);
                }
                if (evt is BattleArtifactHitEventArgs)
                {
                    this.BattleArtifactHit?.Invoke(this, evt as BattleArtifactHitEventArgs);
                }
                if (evt is BattleHeroHitEventArgs)
                {
                    this.BattleHeroHit?.Invoke(this, evt as BattleHeroHitEventArgs);
                }
                if (evt is BattleHeroPlayerIndexChangedArgs)
                {
                    this.BattleHeroPlayerIndexChanged?.Invoke(this, evt as BattleHeroPlayerIndexChangedArgs);
                }

                // The cursor moves only after all handlers for this event have run; if a handler
                // throws, the same event is tried again on the next Simulate call.
                this._nextEventIndex += 1;
            }
            else
            {
                break;
            }
        }
    }

    public void GetPeriodicalUpdate()
    {
    }

    public void PlayerRegen()
    {
    }

    public void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Vector3D worldPos)
    {
    }

    public void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Vector3D worldPos, bool force)
    {
    }

    public void Pause(bool isPaused)
    {
        // While paused, Simulate returns before touching the clock, so GetTimeSinceBattleStart
        // stays fixed until Pause(false).
        this._paused = isPaused;
        if (this.BattlePaused != null)
        {
            // Raised on every call, even when the flag already had this value.
            this.BattlePaused(this, new BattlePausedEventArgs()
            {
                IsPaused = this._paused
            });
        }
    }

    public void Quit(byte playerIndex, QuitReason reason)
    {
        // The player index and reason are ignored; every quit reports ReplayEnded. Status and the
        // clock are left alone, so later Simulate calls still dispatch the remaining entries.
        if (this.BattleEnded != null)
        {
            this.BattleEnded(this, new BattleEndedEventArgs()
            {
                Result = BattleResult.ReplayEnded
            });
        }
    }

    public float GetTimeSinceBattleStart()
    {
        // Replay time, not wall-clock time: it leaves out paused frames and includes any time
        // before the start.
        return this._curTime;
    }

    public void Destroy()
    {
    }

    public void Reset()
    {
    }

    /// <summary>
    /// These callbacks are settable delegate properties, not events, so assigning one replaces
    /// every earlier subscriber; use += to add one.
    /// </summary>
    public EventHandler<BattleHeroSpawnSucceedEventArgs> BattleHeroSpawnSucceed { get; set; }
    public EventHandler<BattleHeroSpawnFailedEventArgs> BattleHeroSpawnFailed { get; set; }
    public EventHandler<BattleHeroUpdateEventArgs> BattleHeroUpdated { get; set; }
    public EventHandler<BattleHeroStateChangeEventArgs> BattleHeroStateChanged { get; set; }
    public EventHandler<BattleReadyEventArgs> BattleReady { get; set; }
    public EventHandler<BattleStartedEventArgs> BattleStarted { get; set; }
    public EventHandler<BattlePausedEventArgs> BattlePaused { get; set; }
    public EventHandler<BattleEndedEventArgs> BattleEnded { get; set; }
    public EventHandler<BattleResetEventArgs> BattleReset { get; set; }
    public EventHandler<BattleMatchUpdateEventArgs> BattleUpdated { get; set; }
    public EventHandler<BattleObjectRemovedEventArgs> BattleObjectRemoved { get; set; }
    public EventHandler<BattleProjectileSpawnedEventArgs> BattleProjectileSpawned { get; set; }
    public EventHandler<BattleProjectileUpdateEventArgs> BattleProjectileUpdated { get; set; }
    public EventHandler<BattleProjectileHitEventArgs> BattleProjectileHit { get; set; }
    public EventHandler<BattleTrapSpawnedEventArgs> BattleTrapSpawned { get; set; }
    public EventHandler<BattleTrapUpdateEventArgs> BattleTrapUpdated { get; set; }
    public EventHandler<BattleEffectAppliedEventArgs> BattleEffectApplied { get; set; }
    public EventHandler<BattleEffectRemovedEventArgs> BattleEffectRemoved { get; set; }
    public EventHandler<BattleArtifactHitEventArgs> BattleArtifactHit { get; set; }
    public EventHandler<BattleHeroHitEventArgs> BattleHeroHit { get; set; }
    public EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged { get; set; }
    /// <summary>
    /// Set to Started by Ready; nothing else in this class writes it.
    /// </summary>
    public MatchStatus Status { get; set; }
    public MapInfo Map { get; private set; }
    public EventHandler<BattleHeroResetAnimEventArgs> BattleHeroResetAnim { get; set; }
}
