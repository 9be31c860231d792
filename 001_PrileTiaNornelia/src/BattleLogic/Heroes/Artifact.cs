/*
 * Represents a player's lane artifact as a hero-shaped target, so projectiles and skills can hit
 * it through the IHero interface. It holds no health of its own: Health reads the owning player's
 * CurrentHealth from the Match, and hits add damage straight into that value and raise the match's
 * artifact hit event. Init must run before any hit, since it sets Match, the player and lane
 * indices, and the world position taken from the map. Movement, state and most skill effect
 * members do nothing, and it never asks to be removed.
 */
using System;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Util;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Domain;
using UnityEngine;
using PrileTia.Nornelia.BattleLogic.Projectiles;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.BattleLogic.Skills;
using PrileTia.Nornelia.BattleLogic.States;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    public class Artifact : IHero
    {
        public Artifact(HeroStats stats)
        {
            Stats = stats;
        }

        public HeroStats Stats { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }

        /// <summary>
        /// Reads through Match, so reading it before Init or after Destroy throws; writes are
        /// dropped, so damage reaches the player's health only through OnHit.
        /// </summary>
        public int Health
        {
            get
            {
                return Match.Players[PlayerIndex].CurrentHealth;
            }
            set
            {
                // ignore any sets
            }
        }

        /// <summary>
        /// Always false and writes are ignored, so this flag never removes the artifact from the
        /// match.
        /// </summary>
        public bool WantsRemove
        {
            get
            {
                return false;
            }
            set
            {
                // ignore any attempts to remove
            }
        }

        public ushort UniqueId { get; private set; }
        public Match Match { get; private set; }
        public IState ActiveState { get { return null; } }
        public HeroStatus CurrentState { get; set; }
        public BattleAttackType CurrentImmunity { get; set; }
        public BattleAttackType InitialInvisibility { get; set; }
        public BattleAttackType CurrentInvisibility { get; set; }
        public BattleSkillEffectType CurrentEffectInvisibility { get; set; }
        public Vector3D WorldPosition { get; set; }
        public Vector3D Direction { get; set; }
        public float LanePosition { get; set; }
        public PathInfo CurrentPath { get; private set; }
        public bool IsDirty { get; set; }
        public float DamageMultiplier { get; set; }
        public bool CanAttack { get; set; }
        public bool CanRevive { get; set; }
        public float SpeedMultiplier { get; set; }
        public float AttackSpeedMuliplier { get; set; }
        public uint Flags { get; private set; }
        public BattleSkillEffectType AppliedSkillEffectTypes { get; private set; }
        public Action<IHero, IHero, int, HeroSkillStats> OnHitEvent { get; set; }
        public Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }
        public Action<HeroStatus> OnStateChange { get; set; }
        public Action OnPlayerIndexChanged { get; set; }

        public void SetPosition(float lanePos, int laneIndex, bool force = false)
        {

        }

        public void RaisePlayerIndexChanged()
        {
            IsDirty = true;
            if (OnPlayerIndexChanged != null) OnPlayerIndexChanged();
        }

        /// <summary>
        /// The owner argument is not used. If several map artifacts share this lane and player, the
        /// last one in the list sets the position; if none match, WorldPosition keeps its previous
        /// value.
        /// </summary>
        public void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null)
        {
            UniqueId = uniqueId;
            TeamIndex = teamIndex;
            PlayerIndex = playerIndex;
            Match = match;
            LaneIndex = laneIndex;
            CurrentImmunity = Stats.Immunity;
            CurrentInvisibility = Stats.Invisibility;
            InitialInvisibility = Stats.Invisibility;

            foreach (var artifact in Match.Map.Artifacts)
            {
                if (artifact.LaneIndex == laneIndex && artifact.PlayerIndex == playerIndex)
                {
                    WorldPosition = new Vector3D(artifact.Position);
                }
            }
        }

        /// <summary>
        /// Only Match is cleared; Health and both OnHit overloads read Match, so they must not be
        /// called afterwards.
        /// </summary>
        public void Destroy()
        {
            Match = null;
        }

        public void Simulate(float deltaTime)
        {

        }

        public void GotoNextState()
        {

        }

        public void ChangeState(HeroStatus nextState)
        {
            
        }

        public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            // Listeners hear about every hit, including ones the immunity check below then
            // rejects.
            if (OnHitEvent != null) OnHitEvent(this, attacker, attackIndex, stats);

            // The hit goes through when there is no immunity or when every bit of the attack type
            // is also set in CurrentImmunity; otherwise it stops here with no health change.
            // Example: immunity A with attack type A|B gives (A & (A|B)) = A, which differs from
            // A|B, so false is returned.
            if (CurrentImmunity != BattleAttackType.None && (CurrentImmunity & stats.Type) != stats.Type) return false;

            Match.Players[PlayerIndex].CurrentHealth += stats.Damage;
            Match.RaiseArtifactHitEvent(TeamIndex, PlayerIndex, LaneIndex, stats.Damage);

            // Only PeachSplit effects are applied to the artifact, and other effect types are
            // skipped. Each one is built by reflection from its ClassName in the SkillEffects
            // namespace and gets its list index as the effect index.
            for (int e = 0; e < stats.Effects.Count; e++)
            {
                var eff = stats.Effects[e];
                if (eff.Type == BattleSkillEffectType.PeachSplit)
                {
                    var efType = Type.GetType("PrileTia.Nornelia.BattleLogic.SkillEffects." + eff.ClassName);
                    var effect = (ISkillEffect)Activator.CreateInstance(efType);
                    effect.Setup(attacker, eff, attackIndex, (ushort)e);
                    effect.Apply(this);
                }
            }

            return true;
        }

        /// <summary>
        /// Damage from a source without skill stats: listeners get attack index 0 and null stats,
        /// and no immunity check is made.
        /// </summary>
        public void OnHit(IHero attacker, int damage)
        {
            if (OnHitEvent != null) OnHitEvent(this, attacker, 0, null);

            Match.Players[PlayerIndex].CurrentHealth += damage;
            Match.RaiseArtifactHitEvent(TeamIndex, PlayerIndex, LaneIndex, damage);
        }

        public ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats)
        {
            return null;
        }

        public void RemoveSkillEffects(int keepEffectsFromTeamIndex)
        {

        }

        public void RemoveSkillEffects(BattleSkillEffectType type)
        {

        }

        public void SetPosition(float lanePos)
        {

        }

        public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta)
        {

        }
    }
}
