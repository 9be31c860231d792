/*
 * Contract for a battle match: setup through Init and AddPlayer, per-player Ready, stepping with
 * Simulate, spawn requests for heroes, combos and bosses, pause and quit, and teardown with
 * Destroy or Reset. Results are published through EventHandler properties covering spawns,
 * updates, hits, effects, removals and the battle lifecycle, which listeners such as the spawn
 * nodes attach to.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Projectiles;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.BattleLogic.Traps;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;
using UnityEngine;

namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// NORMAL is an alias with the same value as Quit.
    /// </summary>
    public enum QuitReason
    {
        Quit,
        Disconnect,
        Kicked,
        NORMAL = Quit
    }
    
    public interface IMatch
    {
        /// <summary>
        /// These are settable properties, not event members. So += reads the delegate, combines it
        /// and writes it back, and any holder of the interface can also replace or invoke the whole
        /// list.
        /// </summary>
        EventHandler<BattleHeroSpawnSucceedEventArgs> BattleHeroSpawnSucceed { get; set; }
        EventHandler<BattleHeroSpawnFailedEventArgs> BattleHeroSpawnFailed { get; set; }
        EventHandler<BattleHeroUpdateEventArgs> BattleHeroUpdated { get; set; }
        EventHandler<BattleHeroResetAnimEventArgs> BattleHeroResetAnim { get; set; }
        EventHandler<BattleHeroStateChangeEventArgs> BattleHeroStateChanged { get; set; }
        
        EventHandler<BattleReadyEventArgs> BattleReady { get; set; }
        EventHandler<BattleStartedEventArgs> BattleStarted { get; set; }
        EventHandler<BattlePausedEventArgs> BattlePaused { get; set; }
        EventHandler<BattleEndedEventArgs> BattleEnded { get; set; }
        EventHandler<BattleResetEventArgs> BattleReset { get; set; }
        EventHandler<BattleMatchUpdateEventArgs> BattleUpdated { get; set; }
            
        EventHandler<BattleObjectRemovedEventArgs> BattleObjectRemoved { get; set; }
        
        EventHandler<BattleProjectileSpawnedEventArgs> BattleProjectileSpawned { get; set; }
        EventHandler<BattleProjectileUpdateEventArgs> BattleProjectileUpdated { get; set; }
        EventHandler<BattleProjectileHitEventArgs> BattleProjectileHit { get; set; }

        EventHandler<BattleTrapSpawnedEventArgs> BattleTrapSpawned { get; set; }
        EventHandler<BattleTrapUpdateEventArgs> BattleTrapUpdated { get; set; }

        EventHandler<BattleEffectAppliedEventArgs> BattleEffectApplied { get; set; }
        EventHandler<BattleEffectRemovedEventArgs> BattleEffectRemoved { get; set; }

        EventHandler<BattleArtifactHitEventArgs> BattleArtifactHit { get; set; }

        EventHandler<BattleHeroHitEventArgs> BattleHeroHit { get; set; }

        EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged { get; set; }
        
        MatchStatus Status { get; set; }
        
        MapInfo Map { get; }

        void Init(bool isSingleplayer, MapInfo map);
        /// <summary>
        /// healthRegen defaults to 0 and manaRegen to 2 when omitted.
        /// </summary>
        int AddPlayer(int teamIndex, int health, int mana, List<HeroStats> heroes, List<ComboInfo> chosenCombos, int healthRegen = 0, int manaRegen = 2);
        
        Player GetPlayer(int playerIndex);

        void Ready(int playerIndex);
        void Simulate(float deltaTime);
        void GetPeriodicalUpdate();
        void PlayerRegen();
        
        /// <summary>
        /// Spawn takes force before worldPos, SpawnCombo takes worldPos before force, and SpawnBoss
        /// has no force flag, so each call site must follow its own order.
        /// </summary>
        void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Vector3D worldPos);
        void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Vector3D worldPos, bool force);
        void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos);
        
        void Pause(bool isPaused);
        void Quit(byte playerIndex, QuitReason reason);

        /// <summary>
        /// The spawn nodes subtract a hero's stored last spawn time from this value to enforce the
        /// spawn interval.
        /// </summary>
        float GetTimeSinceBattleStart();
        
        void Destroy();
        void Reset();
    }
}
