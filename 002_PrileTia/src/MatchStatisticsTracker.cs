/*
 * Collects battle statistics for each player from a match's events. The constructor listens only
 * for BattleReady, and that handler builds one tracking record per player in the match's player
 * order before subscribing to the other events. During the battle, spawns, deaths and hero damage
 * are counted into the record at the player's index. At battle end, player health gives total
 * damage taken and given, a summary is logged, and every handler is removed, BattleReady included.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using UnityEngine;

public class MatchStatisticsTracker
{
    /// <summary>
    /// Counters for one player, kept in the tracker's list at that player's index.
    /// </summary>
    public class PlayerTrackingData
    {
        public int HeroesSpawned;
        public int HeroesLost;

        public int ComboSpawned;

        /// <summary>
        /// Filled only at battle end, from the players' starting and current health.
        /// </summary>
        public int TotalDamageGiven;
        public int TotalDamageTaken;

        public int TotalHeroDamageGiven;
        /// <summary>
        /// Sum of the absolute damage from every hit on this player's heroes that can still be
        /// found among the active heroes.
        /// </summary>
        public int TotalHeroDamageTaken;

        /// <summary>
        /// One counter per chosen hero, in the order of the player's ChosenHeroes. ComboSpawnCount
        /// does the same for ChosenCombos.
        /// </summary>
        public List<int> SpawnCount;
        public List<int> ComboSpawnCount;
    }

    private readonly IMatch _match;
    private readonly List<PlayerTrackingData> _trackingData = new List<PlayerTrackingData>();
    /// <summary>
    /// Players from BattleReady, used to map the hero and combo ids in spawn events to counter
    /// slots.
    /// </summary>
    private List<Player> _players = new List<Player>();
    private int _playerCount = 0;

    public MatchStatisticsTracker(IMatch match)
    {
        _match = match;
        _match.BattleReady += OnBattleReady;
    }

    /// <summary>
    /// Returns the tracker's own list, so its values keep changing while the battle runs.
    /// </summary>
    public List<PlayerTrackingData> GetData()
    {
        return _trackingData;
    }

    /// <summary>
    /// Called only from OnBattleReady, after the records exist, so no handler indexes into an empty
    /// list.
    /// </summary>
    private void Subscribe()
    {
        _match.BattleTrapSpawned += OnBattleTrapSpawned;
        _match.BattleHeroSpawnSucceed += OnBattleHeroSpawned;
        _match.BattleHeroSpawnFailed += OnBattleHeroSpawnFailed;
        _match.BattleHeroUpdated += OnHeroUpdated;
        _match.BattleProjectileSpawned += OnBattleProjectileSpawned;
        _match.BattleProjectileUpdated += OnBattleProjectileUpdateReceived;
        _match.BattleProjectileHit += OnBattleProjectileHit;
        _match.BattleObjectRemoved += OnBattleObjectRemoved;
        _match.BattleEnded += OnBattleEnd;
        _match.BattlePaused += OnBattlePaused;
        _match.BattleUpdated += OnBattleMatchUpdateReceived;
        _match.BattleEffectApplied += OnBattleEffectApplied;
        _match.BattleEffectRemoved += OnBattleEffectRemoved;
        _match.BattleHeroStateChanged += OnBattleHeroStateChanged;
        _match.BattleStarted += OnBattleStarted;
        _match.BattleTrapUpdated += OnBattleTrapUpdated;
        _match.BattleArtifactHit += OnBattleArtifactHit;
        _match.BattleHeroHit += OnBattleHeroHit;
        _match.BattleHeroPlayerIndexChanged += OnBattleHeroPlayerIndexChanged;
    }

    private void Unsubscribe()
    {
        _match.BattleTrapSpawned -= OnBattleTrapSpawned;
        _match.BattleHeroSpawnSucceed -= OnBattleHeroSpawned;
        _match.BattleHeroSpawnFailed -= OnBattleHeroSpawnFailed;
        _match.BattleHeroUpdated -= OnHeroUpdated;
        _match.BattleProjectileSpawned -= OnBattleProjectileSpawned;
        _match.BattleProjectileUpdated -= OnBattleProjectileUpdateReceived;
        _match.BattleProjectileHit -= OnBattleProjectileHit;
        _match.BattleObjectRemoved -= OnBattleObjectRemoved;
        _match.BattleEnded -= OnBattleEnd;
        _match.BattlePaused -= OnBattlePaused;
        // BattleReady is removed here too, so the tracker ignores any later BattleReady once the
        // battle has ended.
        _match.BattleReady -= OnBattleReady;
        _match.BattleUpdated -= OnBattleMatchUpdateReceived;
        _match.BattleEffectApplied -= OnBattleEffectApplied;
        _match.BattleEffectRemoved -= OnBattleEffectRemoved;
        _match.BattleHeroStateChanged -= OnBattleHeroStateChanged;
        _match.BattleStarted -= OnBattleStarted;
        _match.BattleTrapUpdated -= OnBattleTrapUpdated;
        _match.BattleArtifactHit -= OnBattleArtifactHit;
        _match.BattleHeroHit -= OnBattleHeroHit;
        _match.BattleHeroPlayerIndexChanged -= OnBattleHeroPlayerIndexChanged;
    }

    void OnBattleHeroPlayerIndexChanged(object sender, BattleHeroPlayerIndexChangedArgs e)
    {
    }

    void OnBattleHeroHit(object sender, BattleHeroHitEventArgs e)
    {
        // The hit is counted against the player who owns the hero.
        var hero = ClientBattleManager.Instance.ActiveHeroes.Find(h => h.UniqueID == e.UniqueId);

        // Hits on heroes that are no longer in the active list are not counted.
        if (hero != null)
        {
            // Math.Abs makes a hit reported as either -30 or 30 add 30.
            _trackingData[hero.PlayerNo].TotalHeroDamageTaken += Math.Abs(e.Damage);
        }
    }

    void OnBattleArtifactHit(object sender, BattleArtifactHitEventArgs e)
    {
    }

    void OnBattleTrapUpdated(object sender, BattleTrapUpdateEventArgs e)
    {
    }

    void OnBattleStarted(object sender, BattleStartedEventArgs e)
    {
    }

    void OnBattleHeroStateChanged(object sender, BattleHeroStateChangeEventArgs e)
    {
        var hero = ClientBattleManager.Instance.ActiveHeroes.Find(h => h.UniqueID == e.UniqueId);

        if (hero != null)
        {
            switch (e.CurrentState)
            {
                case HeroStatus.None:
                    break;
                case HeroStatus.Idle:
                    break;
                case HeroStatus.Attacking:
                    break;
                case HeroStatus.Dead:
                    // Each Dead state event adds one loss for the hero's owner.
                    _trackingData[hero.PlayerNo].HeroesLost++;
                    break;
                case HeroStatus.Casting:
                    break;
                case HeroStatus.CastAfterBombed:
                    break;
                case HeroStatus.CastTeleport:
                    break;
                case HeroStatus.Spawn:
                case HeroStatus.Move:
                case HeroStatus.Stun:
                    break;
                default:
                    // Any state value not listed above throws, so a new HeroStatus member must be
                    // added to this switch.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    void OnBattleEffectRemoved(object sender, BattleEffectRemovedEventArgs e)
    {
    }

    void OnBattleEffectApplied(object sender, BattleEffectAppliedEventArgs e)
    {
    }

    void OnBattleMatchUpdateReceived(object sender, BattleMatchUpdateEventArgs e)
    {
    }

    void OnBattleReady(object sender, BattleReadyEventArgs e)
    {
        // The list itself is kept, and later spawn events read chosen heroes and combos from it.
        _players = e.Players;
        _playerCount = e.Players.Count;
        foreach (var player in e.Players)
        {
            var data = new PlayerTrackingData();
            // Setting a capacity still leaves the list empty, so the loops below add one zero per
            // slot. A player with heroes A, B and C starts with [0, 0, 0].
            data.SpawnCount = new List<int>(player.ChosenHeroes.Count);
            data.ComboSpawnCount = new List<int>(player.ChosenCombos.Count);
            for (int i = 0; i < player.ChosenHeroes.Count; i++)
            {
                data.SpawnCount.Add(0);
            }
            for (int i = 0; i < player.ChosenCombos.Count; i++)
            {
                data.ComboSpawnCount.Add(0);
            }
            _trackingData.Add(data);
        }
        Subscribe();
    }

    void OnBattlePaused(object sender, BattlePausedEventArgs e)
    {
    }

    void OnBattleEnd(object sender, BattleEndedEventArgs e)
    {
        // Damage given by player i is read from player 1 - i, which pairs two players: 0 reads 1
        // and 1 reads 0.
        for (int i = 0; i < _playerCount; i++)
        {
            var p1 = _match.GetPlayer(i);
            var p2 = _match.GetPlayer(1 - i);

            if (p1 != null)
            {
                // Example: a starting health of 1000 and a current health of 650 give 350 damage
                // taken.
                _trackingData[i].TotalDamageTaken = (p1.InitialHealth - p1.CurrentHealth);
            }

            if (p2 != null)
            {
                _trackingData[i].TotalDamageGiven = (p2.InitialHealth - p2.CurrentHealth);
            }

            var data = _trackingData[i];
            Debug.LogWarning(
                $"player {i}: spawned {data.HeroesSpawned}, lost {data.HeroesLost}, combo: {data.ComboSpawned}, total dmg {data.TotalDamageTaken}, total hero dmg {data.TotalHeroDamageTaken}");
        }

        Unsubscribe();
    }

    void OnBattleObjectRemoved(object sender, BattleObjectRemovedEventArgs e)
    {
    }

    void OnBattleProjectileHit(object sender, BattleProjectileHitEventArgs e)
    {
    }

    void OnBattleProjectileUpdateReceived(object sender, BattleProjectileUpdateEventArgs e)
    {
    }

    void OnBattleProjectileSpawned(object sender, BattleProjectileSpawnedEventArgs e)
    {
    }

    void OnHeroUpdated(object sender, BattleHeroUpdateEventArgs e)
    {
    }

    void OnBattleHeroSpawnFailed(object sender, BattleHeroSpawnFailedEventArgs e)
    {
    }

    void OnBattleHeroSpawned(object sender, BattleHeroSpawnSucceedEventArgs e)
    {
        // Spawns that were not made by a player are ignored entirely.
        if (e.SpawnedByPlayer)
        {
            // Clamping keeps the index in range. With two records, a player index of 5 uses record
            // 1 and -1 uses record 0.
            var pdata = _trackingData[Mathf.Clamp(e.PlayerIndex, 0, _trackingData.Count - 1)];
            var player = _players[Mathf.Clamp(e.PlayerIndex, 0, _players.Count - 1)];
            if (e.IsCombo)
            {
                pdata.ComboSpawned++;
                int index = player.ChosenCombos.FindIndex((ComboInfo c) => { return c.ComboId == e.ComboId; });
                // A combo id that is not among the player's chosen combos still counts toward
                // ComboSpawned but fills no slot.
                if (index >= 0 && index < pdata.ComboSpawnCount.Count)
                    pdata.ComboSpawnCount[index]++;
            }
            else
            {
                pdata.HeroesSpawned++;
                // If the player chose heroes A, B and C and spawns B, the index is 1 and
                // SpawnCount becomes [0, 1, 0].
                int index = player.ChosenHeroes.FindIndex((HeroStats h) => { return h.HeroId == e.HeroId; });
                if (index >= 0 && index < pdata.SpawnCount.Count)
                    pdata.SpawnCount[index]++;
            }


        }
    }

    void OnBattleTrapSpawned(object sender, BattleTrapSpawnedEventArgs e)
    {
    }
}
