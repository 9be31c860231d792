/*
 * Runs one lane unit tick by tick. Init sets its side, places it on its lane path, resets its
 * stats and builds its states by reflection from class names in HeroStats, entering the spawn
 * state if one exists. Simulate then advances its lifetime, the active state and the timed skill
 * effects, and finally acts on zero health. GotoNextState picks the next state by a fixed
 * priority, and ChangeState exits the old state, reports the change to OnStateChange and the
 * Match, then enters the new one. OnHit and ApplySkillEffect change health and the effect bit
 * mask, which Simulate and RemoveSkillEffects clear again. Init must run before anything else,
 * since Match, the path and the states are set there.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.BattleLogic.States;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    /// <summary>
    /// The lane unit of a hero type without a class of its own: a state machine of spawn, move,
    /// attack, idle, stun and death states (classes named in its stats), plus timed skill effects
    /// whose types are kept as one bit mask.
    /// </summary>
    public class Hero : IHero
    {
        /// <summary>
        /// State class names from the stats are appended to this prefix and resolved with
        /// Type.GetType by full name.
        /// </summary>
        public const string StateNamespace = "PrileTia.Nornelia.BattleLogic.States.";
        /// <summary>
        /// Skill effect ClassName values are resolved against this prefix in the same way.
        /// </summary>
        public const string SkillEffectNamespace = "PrileTia.Nornelia.BattleLogic.SkillEffects.";

        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        private IState _spawnState;
        private IState _moveState;
        private IState _attackState;
        private IState _idleState;
        private IState _deathState;
        private IState _stunState;

        /// <summary>
        /// The OR of the type bits of every active effect. ApplySkillEffect sets bits and each
        /// removal path clears them, so the mask decides which new effects are refused.
        /// </summary>
        private BattleSkillEffectType _appliedSkillEffectTypes;
        private readonly List<ISkillEffect> _activeEffects = new List<ISkillEffect>();

        /// <summary>
        /// Seconds summed since Init, compared with Stats.LifeTime in Simulate.
        /// </summary>
        private float _currentLifetime;
        /// <summary>
        /// The side given at Init, restored on death unless NoResetPlayerIndexAfterDeath is set.
        /// </summary>
        private int _originalPlayerIndex;
        private int _originalTeamIndex;
        /// <summary>
        /// Saved only when a stun begins with ResumeAfterStun set, and restored by GotoNextState
        /// when the stun ends.
        /// </summary>
        private IState _lastActiveStateObject;
        private HeroStatus _lastActiveState;

        public Hero(HeroStats stats)
        {
            Stats = stats;
        }

        public HeroStats Stats { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }
        public int Health { get; set; }
        public float DamageMultiplier { get; set; }
        public bool CanAttack { get; set; }
        public bool CanRevive { get; set; }
        public bool WantsRemove { get; set; }
        public ushort UniqueId { get; private set; }
        public Match Match { get; private set; }
        public IState ActiveState { get; private set; }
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
        public uint Flags { get; protected set; }
        public float SpeedMultiplier { get; set; }
        public float AttackSpeedMuliplier { get; set; }

        /// <summary>
        /// Invoked by OnHit before the immunity check, so listeners also hear of hits that immunity
        /// then blocks.
        /// </summary>
        public Action<IHero, IHero, int, HeroSkillStats> OnHitEvent { get; set; }
        /// <summary>
        /// Hero itself only forwards to this from PreHit and never reads it.
        /// </summary>
        public Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }
        public Action<HeroStatus> OnStateChange { get; set; }
        public Action OnPlayerIndexChanged { get; set; }

        public BattleSkillEffectType AppliedSkillEffectTypes
        {
            get { return _appliedSkillEffectTypes; }
        }

        /// <summary>
        /// Skill index of the last attack this hero started.
        /// </summary>
        public byte LastAttackIndex { get; private set; }

        /// <summary>
        /// With an owner, the hero starts at the owner's lane position plus
        /// Stats.SpawnOffsetFromOwner, clamped to 0..1. For example, 0.4 plus 0.05 gives 0.45 on
        /// the lane given here.
        /// </summary>
        public void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null)
        {
            UniqueId = uniqueId;
            TeamIndex = _originalTeamIndex = teamIndex;
            PlayerIndex = _originalPlayerIndex = playerIndex;
            Match = match;

            // -1 makes SetPosition see a changed lane and look up the path.
            LaneIndex = -1;
            // PlayerIndex is already set, so the path lookup uses the new side. If no path is
            // found, position and Speed stay unset.
            SetPosition(owner == null ? 0f : owner.LanePosition + Stats.SpawnOffsetFromOwner, laneIndex);
            IsDirty = true;
            Health = Stats.Health;

            InitialInvisibility = CurrentInvisibility = Stats.Invisibility;
            CurrentImmunity = Stats.Immunity;
            CurrentEffectInvisibility = Stats.EffectImmunity;
            CanAttack = true;
            DamageMultiplier = SpeedMultiplier = AttackSpeedMuliplier = 1f;

            _spawnState = CreateState(Stats.SpawnClass);
            _moveState = CreateState(Stats.MoveClass);
            _attackState = CreateState(Stats.AttackClass);
            _idleState = CreateState(Stats.IdleClass);
            // Death always gets a state, the default Death class when none is named or found. Stun
            // is always the built-in class.
            _deathState = CreateState(Stats.DeathClass) ?? new Death();
            _stunState = new States.Stun();

            // Every state gets Setup before any gets Enter. Names that gave no class leave null
            // entries, which are skipped.
            foreach (IState state in new[] { _stunState, _moveState, _attackState, _idleState, _deathState, _spawnState })
            {
                if (state != null) state.Setup(this);
            }

            if (_spawnState != null)
            {
                _spawnState.Enter();
                CurrentState = HeroStatus.Spawn;
                ActiveState = _spawnState;
            }
            else
            {
                // None makes the first Simulate call GotoNextState while ActiveState is still
                // null.
                CurrentState = HeroStatus.None;
            }
        }

        /// <summary>
        /// An empty or unknown class name gives no state.
        /// </summary>
        private static IState CreateState(string className)
        {
            Type type = string.IsNullOrEmpty(className) ? null : Type.GetType(StateNamespace + className);
            // Activator needs the state class to have a parameterless constructor.
            return type != null ? (IState)Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Per tick: lifetime, active state, effects, then the health check, so damage taken in
        /// this tick is acted on in this tick.
        /// </summary>
        public virtual void Simulate(float deltaTime)
        {
            // A hero without a spawn state picks its first real state here.
            if (CurrentState == HeroStatus.None) GotoNextState();

            _currentLifetime += deltaTime;
            // LifeTime 0 means no limit. LifeTime 5 with ticks of 2 s flags removal on the third
            // tick, at 6 s.
            if (Stats.LifeTime != 0 && _currentLifetime >= Stats.LifeTime) WantsRemove = true;
            // Once the hero is flagged, nothing more runs for it, not even its effects.
            if (WantsRemove) return;

            if (ActiveState != null)
            {
                ActiveState.Simulate(deltaTime);
            }
            else
            {
                Logger.ErrorFormat("ActiveState is NULL - Current state: {0}, Hero ID: {1}", CurrentState, Stats.HeroId);
                GotoNextState();
            }

            // Every effect ticks before any is removed. The second pass only marks and notifies,
            // so indices stay valid, and RemoveAll drops the flagged effects afterwards. Unlike
            // RemoveEffects, this path does not call GotoNextState.
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                _activeEffects[i].Simulate(deltaTime);
            }

            for (int i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].WantsRemove)
                {
                    BattleSkillEffectType type = _activeEffects[i].Stats.Type;
                    _appliedSkillEffectTypes &= ~type;
                    _activeEffects[i].Remove();
                    Match.RaiseEffectRemovedEvent(this, type);
                }
            }

            _activeEffects.RemoveAll(effect => effect.WantsRemove);

            // With CanRevive, GotoNextState may still choose attack or move, but it skips idle at
            // zero health and falls through to death.
            if (Health <= 0 && CurrentState != HeroStatus.Dead)
            {
                if (CanRevive) GotoNextState();
                else ChangeState(HeroStatus.Dead);
            }
        }

        /// <summary>
        /// Priority order: resume after stun, attack if Scan finds a skill, move while short of the
        /// lane end, idle while alive, then death. Scan also records the skill that Attack.Enter
        /// will run. The attack state class must derive from Attack for the cast.
        /// </summary>
        public void GotoNextState()
        {
            // With ResumeAfterStun, leaving a stun restores the state saved when it began, without
            // Exit or Enter.
            if (Stats.ResumeAfterStun && CurrentState == HeroStatus.Stun)
            {
                ActiveState = _lastActiveStateObject;
                CurrentState = _lastActiveState;
                IsDirty = true;
                if (OnStateChange != null) OnStateChange(CurrentState);
                // The resumed state reports the last attack's skill index, not 0.
                Match.RaiseHeroStateChangeEvent(UniqueId, CurrentState, LastAttackIndex, LanePosition, Direction, Flags);
            }
            else if (CanAttack && _attackState != null && ((Attack)_attackState).Scan())
            {
                ChangeState(HeroStatus.Attacking);
            }
            else if (_moveState != null && LanePosition < 0.99999f)
            {
                // The tolerance stops a hero clamped at the lane end from being sent to move
                // again.
                ChangeState(HeroStatus.Move);
            }
            else if (_idleState != null && Health > 0)
            {
                ChangeState(HeroStatus.Idle);
            }
            else if (_deathState != null)
            {
                ChangeState(HeroStatus.Dead);
            }
            else WantsRemove = true;
        }

        /// <summary>
        /// Entering a stun with ResumeAfterStun keeps the current state object without calling
        /// Exit, so it can resume where it stopped. A stun entered while already stunned exits the
        /// stun state instead.
        /// </summary>
        public void ChangeState(HeroStatus nextState)
        {
            if (Stats.ResumeAfterStun && nextState == HeroStatus.Stun && CurrentState != HeroStatus.Stun)
            {
                _lastActiveStateObject = ActiveState;
                _lastActiveState = CurrentState;
            }
            else if (ActiveState != null)
            {
                ActiveState.Exit();
            }

            // Observers hear only real changes, but every attack and death is reported.
            bool raise = CurrentState != nextState;
            // Non-attack events report skill index 0.
            byte attackIndex = 0;

            CurrentState = nextState;
            IsDirty = true;

            switch (nextState)
            {
                case HeroStatus.Spawn:
                    if (_spawnState != null) ActiveState = _spawnState;
                    break;
                case HeroStatus.Idle:
                    if (_idleState != null) ActiveState = _idleState;
                    break;
                case HeroStatus.Move:
                    if (_moveState != null) ActiveState = _moveState;
                    break;
                case HeroStatus.Attacking:
                    if (_attackState != null)
                    {
                        ActiveState = _attackState;
                        // SkillIndex comes from the Scan that preceded this call, or from none if
                        // the state is entered directly.
                        LastAttackIndex = attackIndex = ((Attack)_attackState).SkillIndex;
                        raise = true;
                    }
                    break;
                case HeroStatus.Dead:
                    // A hero that changed sides goes back to its own player and path on death.
                    if (!Stats.NoResetPlayerIndexAfterDeath && (PlayerIndex != _originalPlayerIndex || TeamIndex != _originalTeamIndex))
                    {
                        PlayerIndex = _originalPlayerIndex;
                        TeamIndex = _originalTeamIndex;

                        // The original player's path on the same lane, with the position re-found
                        // from the nearest sample on that path.
                        PathInfo path = Match.GetMapPath(PlayerIndex, LaneIndex);
                        if (path != null)
                        {
                            CurrentPath = path;
                            SetPosition(path.GetPercentageWithPosition(WorldPosition));
                        }
                    }

                    raise = true;
                    if (_deathState != null) ActiveState = _deathState;
                    else WantsRemove = true;
                    break;
                case HeroStatus.Stun:
                    ActiveState = _stunState;
                    break;
                // Any other status, None included, hands the choice to GotoNextState, which makes
                // its own ChangeState call. This call then raises nothing and enters nothing.
                default:
                    GotoNextState();
                    return;
            }

            if (raise)
            {
                if (OnStateChange != null) OnStateChange(nextState);
                Match.RaiseHeroStateChangeEvent(UniqueId, nextState, attackIndex, LanePosition, Direction, Flags);
            }

            // Enter runs last, so the new state sees CurrentState already set and the events
            // already sent.
            if (ActiveState != null) ActiveState.Enter();
        }

        public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta)
        {
            if (OnPreHitEvent != null) OnPreHitEvent(this, attacker, attackIndex, stats, eta);
        }

        /// <summary>
        /// Damage is added to health (negative hurts), scaled by the attacker's multiplier and
        /// clamped to 0..Stats.Health. Returns false when the hit was blocked by immunity.
        /// </summary>
        public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            // A hero at 0 health takes no further hits but still returns true.
            if (Health == 0) return true;

            if (OnHitEvent != null) OnHitEvent(this, attacker, attackIndex, stats);

            // Immunity must cover every bit of the attack type.
            if (CurrentImmunity != BattleAttackType.None && (CurrentImmunity & stats.Type) == stats.Type)
            {
                Match.RaiseHeroHitEvent(UniqueId, 0, attacker, attackIndex, true);
                return false;
            }

            // Damage is scaled, then truncated toward zero. With -10 and a multiplier of 1.25 this
            // gives -12, so health 30 becomes 18.
            int damage = (int)(stats.Damage * attacker.DamageMultiplier);
            Health = Utilities.Clamp(Health + damage, 0, Stats.Health);
            Match.RaiseHeroHitEvent(UniqueId, damage, attacker, attackIndex);

            for (ushort i = 0; i < stats.Effects.Count; i++)
            {
                SkillEffectStats effectStats = stats.Effects[i];
                // An effect whose bits are all already applied is skipped, and so is an
                // ApplyToOwner effect, which is not put on the target here. Partial overlaps are
                // refused inside ApplySkillEffect.
                if ((_appliedSkillEffectTypes & effectStats.Type) == effectStats.Type || effectStats.ApplyToOwner) continue;

                // The result is not checked, so a refused effect is simply dropped.
                ApplySkillEffect(attacker, attackIndex, i, effectStats);
            }

            IsDirty = true;
            return true;
        }

        /// <summary>
        /// Unlike the skill overload, this one has no immunity check, effects or OnHitEvent. Health
        /// 30 with -10 and a multiplier of 1.5 becomes 15, while the event reports the unscaled
        /// -10.
        /// </summary>
        public void OnHit(IHero attacker, int damage)
        {
            if (Health == 0) return;

            Health = Utilities.Clamp((int)(Health + damage * attacker.DamageMultiplier), 0, Stats.Health);
            Match.RaiseHeroHitEvent(UniqueId, damage, attacker);
            IsDirty = true;
        }

        /// <summary>
        /// One effect per type bit: an effect whose type overlaps an applied one, or that the
        /// effect immunity covers, is refused with null.
        /// </summary>
        public ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats)
        {
            // Sharing a single bit is enough to refuse, whereas effect immunity must cover every
            // bit.
            if ((_appliedSkillEffectTypes & effectStats.Type) != 0) return null;
            if ((CurrentEffectInvisibility & effectStats.Type) == effectStats.Type) return null;

            // Bits are set before the effect object is built and applied.
            _appliedSkillEffectTypes |= effectStats.Type;

            ISkillEffect effect = (ISkillEffect)Activator.CreateInstance(Type.GetType(SkillEffectNamespace + effectStats.ClassName));
            effect.Setup(attacker, effectStats, attackIndex, effectIndex);
            // Setup comes before Apply, and the list keeps the order of application, which is the
            // order Simulate ticks effects in.
            effect.Apply(this);
            _activeEffects.Add(effect);

            return effect;
        }

        /// <summary>
        /// A negative team index removes the effects of every team.
        /// </summary>
        public void RemoveSkillEffects(int keepEffectsFromTeamIndex)
        {
            // With index 1, effects from team 1 stay and effects from every other team are
            // removed.
            RemoveEffects(e => keepEffectsFromTeamIndex < 0 || e.TeamIndex != keepEffectsFromTeamIndex);
        }

        /// <summary>
        /// Removes every effect that shares a bit with type, so a combined mask removes them all.
        /// </summary>
        public void RemoveSkillEffects(BattleSkillEffectType type)
        {
            RemoveEffects(e => (e.Stats.Type & type) != 0);
        }

        private void RemoveEffects(Func<ISkillEffect, bool> match)
        {
            bool removed = false;

            // The i-- after RemoveAt keeps the following effect from being skipped.
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                ISkillEffect effect = _activeEffects[i];
                if (!match(effect)) continue;

                BattleSkillEffectType type = effect.Stats.Type;
                _appliedSkillEffectTypes &= ~type;
                effect.Remove();
                Match.RaiseEffectRemovedEvent(this, type);
                _activeEffects.RemoveAt(i--);
                removed = true;
            }

            // A removed effect may have held the hero, e.g. in a stun.
            if (removed) GotoNextState();
        }

        public void SetPosition(float lanePos)
        {
            if (CurrentPath == null) return;

            IsDirty = true;
            // Values outside the lane clamp to its ends, so a mover stops at 1.
            LanePosition = Utilities.Clamp(lanePos, 0f, 1f);
            WorldPosition = CurrentPath.GetPositionByPercentage(LanePosition);

            // At the lane end the direction comes from a point behind.
            if (LanePosition == 1f)
                Direction = (WorldPosition - CurrentPath.GetPositionByPercentage(LanePosition - 0.1f)).Unit();
            else
                Direction = (CurrentPath.GetPositionByPercentage(LanePosition + 0.1f) - WorldPosition).Unit();
        }

        /// <summary>
        /// The path is looked up only when the lane changes or force is set; Speed is kept as the
        /// fraction of the path crossed per second.
        /// </summary>
        public void SetPosition(float lanePos, int laneIndex, bool force = false)
        {
            // force re-reads the path on the same lane, for instance after PlayerIndex changed.
            if (laneIndex != LaneIndex || force)
            {
                LaneIndex = laneIndex;

                PathInfo path = Match.GetMapPath(PlayerIndex, LaneIndex);
                // When the lookup finds nothing, the previous path is kept.
                if (path != null) CurrentPath = path;
                // Stats.Speed 5 on a path of Length 50 gives 0.1 per second, so the lane takes 10
                // s at multiplier 1.
                if (CurrentPath != null) Speed = Stats.Speed / CurrentPath.Length;
            }

            SetPosition(lanePos);
        }

        /// <summary>
        /// Only marks the hero dirty and notifies listeners. The caller changes PlayerIndex itself.
        /// </summary>
        public void RaisePlayerIndexChanged()
        {
            IsDirty = true;
            if (OnPlayerIndexChanged != null) OnPlayerIndexChanged();
        }

        public void Destroy()
        {
            // Each state that was created is destroyed. For the attack state this also destroys
            // its skills.
            foreach (IState state in new[] { _spawnState, _idleState, _moveState, _attackState, _deathState, _stunState })
            {
                if (state != null) state.Destroy();
            }

            // Only effects already flagged for removal are cleared here.
            foreach (ISkillEffect effect in _activeEffects)
            {
                if (!effect.WantsRemove) continue;

                // Unlike the other removal paths, no effect-removed event is raised here.
                _appliedSkillEffectTypes &= ~effect.Stats.Type;
                effect.Remove();
            }
            _activeEffects.RemoveAll(effect => effect.WantsRemove);

            // Others may still hold the removed hero (a trap, a captor, an effect's owner) and
            // move it on; its destroyed skills must not hear of it.
            OnHitEvent = null;
            OnPreHitEvent = null;
            OnStateChange = null;
            OnPlayerIndexChanged = null;
        }
    }
}
