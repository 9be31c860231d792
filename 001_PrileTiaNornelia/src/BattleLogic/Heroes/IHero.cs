/*
 * Contract for a battle hero: stats, owner and lane placement, a state machine, hit handling,
 * skill effects, and an Init and Destroy lifecycle. Callers step it with Simulate, switch states
 * through ChangeState or GotoNextState, and feed combat through PreHit, OnHit and
 * ApplySkillEffect. OnHitEvent, OnPreHitEvent and OnStateChange let other code observe those
 * steps.
 */
using System;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.BattleLogic.States;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    /// <summary>
    /// Because this delegate is declared in this namespace, a five-argument Action here, such as
    /// OnPreHitEvent's, binds to it rather than to System's.
    /// </summary>
    public delegate void Action<in T1, in T2, in T3, in T4, in T5>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5);
    
    public interface IHero
    {
        HeroStats Stats { get; }
        int TeamIndex { get; set; }
        int PlayerIndex { get; set; }
        int LaneIndex { get; set; }
        float Speed { get; set; }
        int Health { get; set; }
        float DamageMultiplier { get; set; }
        bool CanAttack { get; set; }
        bool CanRevive { get; set; }
        bool WantsRemove { get; set; }
        /// <summary>
        /// Hero unique ids are ushort, while projectiles and traps use uint.
        /// </summary>
        ushort UniqueId { get; }

        Match Match { get; }
        IState ActiveState { get; }
        HeroStatus CurrentState { get; set; }
        
        /// <summary>
        /// These hold BattleAttackType flag sets, so one value can combine several attack kinds.
        /// </summary>
        BattleAttackType CurrentImmunity { get; set; }
        BattleAttackType InitialInvisibility { get; set; }
        BattleAttackType CurrentInvisibility { get; set; }
        BattleSkillEffectType CurrentEffectInvisibility { get; set; }

        Vector3D WorldPosition { get; set; }
        Vector3D Direction { get; set; }
        float LanePosition { get; set; }
        PathInfo CurrentPath { get; }

        Action<IHero, IHero, int, HeroSkillStats> OnHitEvent { get; set; }
        Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }
        Action<HeroStatus> OnStateChange { get; set; }
        Action OnPlayerIndexChanged { get; set; }

        bool IsDirty { get; set; }
        uint Flags { get; }
        
        // Multipliers
        float SpeedMultiplier { get; set; }
        float AttackSpeedMuliplier { get; set; }

        void Simulate(float deltaTime);
        void ChangeState(HeroStatus nextState);
        void GotoNextState();
        void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta = 0f);
        /// <summary>
        /// Two OnHit overloads exist: this one takes the attacker's skill stats and returns bool,
        /// and the other takes a plain damage amount.
        /// </summary>
        bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats);
        ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats);
        void RemoveSkillEffects(int keepEffectsFromTeamIndex);
        void RemoveSkillEffects(BattleSkillEffectType type);
        void OnHit(IHero attacker, int damage);
        void SetPosition(float lanePos);
        void RaisePlayerIndexChanged();
        /// <summary>
        /// This SetPosition overload also sets the lane, and force defaults to false.
        /// </summary>
        void SetPosition(float lanePos, int laneIndex, bool force = false);

        BattleSkillEffectType AppliedSkillEffectTypes { get; }

        /// <summary>
        /// owner is optional and defaults to null.
        /// </summary>
        void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null);
        void Destroy();
    }
}
