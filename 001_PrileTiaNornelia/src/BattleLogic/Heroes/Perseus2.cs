/*
 * Runs one battle hero that can send magical or possession attacks back at their source, driving
 * it through state objects built by reflection from class names in its stats. Init must run before
 * Simulate: it places the hero on its player's lane path, creates the spawn, move, attack, idle,
 * death and stun states, and either enters spawn or leaves the state as None. Each Simulate tick
 * advances the active state and all active skill effects, drops finished effects, and falls back
 * to GotoNextState or ChangeState when health reaches zero. Incoming skill hits go through
 * deflection, then immunity, then the health change and effect application, and the results are
 * reported to the Match.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.BattleLogic.Skills;
using PrileTia.Nornelia.BattleLogic.States;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using PrileTia.Nornelia.Util;
using Newtonsoft.Json;
using System.Linq;
using PrileTia.Nornelia.BattleLogic.Heroes;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    public class Perseus2 : IHero
    {
        #region Log

        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        #endregion

        #region Constructor

        public Perseus2(HeroStats stats)
        {
            Stats = stats;
            // Serializes the loosely typed Extra payload and deserializes it again to get a typed
            // DeflectExtraInfo, which DoDeflect uses to pick how a deflected hit is returned.
            _extra = JsonConvert.DeserializeObject<DeflectExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
        }

        #endregion



        /// <summary>
        /// Prefix joined to class names from the stats so Type.GetType can resolve state classes at
        /// runtime.
        /// </summary>
        public const string StateNamespace = "PrileTia.Nornelia.BattleLogic.States.";
        /// <summary>
        /// Prefix joined to effect class names in ApplySkillEffect.
        /// </summary>
        public const string SkillEffectNamespace = "PrileTia.Nornelia.BattleLogic.SkillEffects.";

        #region Variables

        private IState _spawnState;
        private IState _deathState;
        private IState _idleState;
        private IState _moveState;
        private IState _attackState;
        /// <summary>
        /// Always created in Init, unlike the other states, which exist only when their class name
        /// resolves.
        /// </summary>
        private IState _stunState;

        private readonly List<ISkillEffect> _activeEffects = new List<ISkillEffect>();
        /// <summary>
        /// Bitmask of the effect types currently applied; each active effect sets its bits in
        /// ApplySkillEffect and clears them on removal.
        /// </summary>
        private BattleSkillEffectType _appliedSkillEffectTypes;

        private float _currentLifetime;

        /// <summary>
        /// Player and team at Init, restored on death so a hero taken over by another player goes
        /// back to its own side.
        /// </summary>
        private int _originalPlayerIndex;
        private int _originalTeamIndex;

        /// <summary>
        /// Saved by ChangeState when entering Stun with ResumeAfterStun set, so GotoNextState can
        /// return to the interrupted state and attack index.
        /// </summary>
        private IState _lastActiveStateObject;
        private HeroStatus _lastActiveState;
        private byte _lastAtackIndex;

        private DeflectExtraInfo _extra;

        #endregion
        #region Properties

        #region Read-Only Properties

        public HeroStats Stats { get; private set; }

        public BattleSkillEffectType AppliedSkillEffectTypes
        {
            get { return _appliedSkillEffectTypes; }
        }

        #endregion

        #region Auto Properties

        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }
        public int Health { get; set; }
        public bool WantsRemove { get; set; }
        public ushort UniqueId { get; private set; }
        public Match Match { get; private set; }

        public IState ActiveState { get; private set; }

        public HeroStatus CurrentState { get; set; }
        public Vector3D WorldPosition { get; set; }
        public Vector3D Direction { get; set; }
        public float LanePosition { get; set; }
        public PathInfo CurrentPath { get; private set; }

        public bool IsDirty { get; set; }
        public BattleAttackType CurrentImmunity { get; set; }
        public BattleAttackType InitialInvisibility { get; set; }
        public BattleAttackType CurrentInvisibility { get; set; }
        public BattleSkillEffectType CurrentEffectInvisibility { get; set; }
        public float DamageMultiplier { get; set; }
        public bool CanAttack { get; set; }
        public bool CanRevive { get; set; }
        public float SpeedMultiplier { get; set; }
        public float AttackSpeedMuliplier { get; set; }
        #endregion
        #region Properties

        public uint Flags { get; protected set; }

        #endregion

        #endregion

        /// <summary>
        /// With no spawn state, Init leaves CurrentState as None, so the first tick picks a real
        /// state here before anything else runs.
        /// </summary>
        public virtual void Simulate(float deltaTime)
        {
            if (CurrentState == HeroStatus.None) GotoNextState();

            _currentLifetime += deltaTime;

            // A LifeTime of zero means no time limit; otherwise the hero asks to be removed once
            // its age reaches the limit, e.g. LifeTime 5 and ticks of 0.5 end it on the tenth
            // tick.
            if (Stats.LifeTime != 0.0f && _currentLifetime >= Stats.LifeTime)
                WantsRemove = true;

            if (WantsRemove) return;

            if (ActiveState != null)
            {
                ActiveState.Simulate(deltaTime);
            }
            else
            {
                Logger.ErrorFormat("ActiveState is NULL - Current state: {0}, Hero ID: {1}", CurrentState,
                    Stats.HeroId);

                GotoNextState();
            }

            // All effects are simulated first; finished ones are removed in a second pass, so an
            // effect that ends this tick still gets its last Simulate call.
            for (var i = 0; i < _activeEffects.Count; i++)
            {
                _activeEffects[i].Simulate(deltaTime);
            }

            for (int index = 0; index < _activeEffects.Count; index++)
            {
                if (_activeEffects[index].WantsRemove)
                {
                    var type = _activeEffects[index].Stats.Type;
                    // Clearing the type bits lets ApplySkillEffect accept that effect type again.
                    _appliedSkillEffectTypes &= ~(type);
                    _activeEffects[index].Remove();
                    Match.RaiseEffectRemovedEvent(this, type);
                }
            }

            _activeEffects.RemoveAll(efffect => efffect.WantsRemove);

            // Checked after effects run, so damage over time from an effect can kill the hero this
            // tick; with CanRevive the hero skips the Dead state and picks its next state as if
            // still alive.
            if (Health <= 0 && CurrentState != HeroStatus.Dead)
            {
                if (CanRevive)
                    GotoNextState();
                else
                    ChangeState(HeroStatus.Dead);
            }
        }
        public void RaisePlayerIndexChanged()
        {
            IsDirty = true;

            if (OnPlayerIndexChanged != null)
                OnPlayerIndexChanged();
        }

        public void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match,
            IHero owner = null)
        {
            UniqueId = uniqueId;
            TeamIndex = teamIndex;
            PlayerIndex = playerIndex;
            Match = match;

            _originalPlayerIndex = playerIndex;
            _originalTeamIndex = teamIndex;
            // Set to -1 so the SetPosition call below sees a lane change and looks up the path and
            // speed for the requested lane.
            LaneIndex = -1;

            if (owner == null)
            {
                SetPosition(0.0f, laneIndex);
            }
            else
            {
                // A spawned hero starts ahead of its owner by SpawnOffsetFromOwner in lane
                // percentage; SetPosition clamps the result to 0..1.
                SetPosition(owner.LanePosition + Stats.SpawnOffsetFromOwner, laneIndex);
            }

            IsDirty = true;
            Health = Stats.Health;

            foreach (var path in match.Map.Paths)
            {
                if (path.PlayerIndex == playerIndex && path.LaneIndex == laneIndex)
                {
                    CurrentPath = path;
                    // Speed is kept as a fraction of the lane per unit of time: a stat speed of 2
                    // on a path of length 10 gives 0.2. When several paths match, the last one
                    // wins here.
                    Speed = Stats.Speed / path.Length;
                }
            }

            InitialInvisibility = Stats.Invisibility;
            CurrentInvisibility = Stats.Invisibility;
            CurrentImmunity = Stats.Immunity;
            CurrentEffectInvisibility = Stats.EffectImmunity;
            CanAttack = true;
            DamageMultiplier = 1.0f;
            SpeedMultiplier = 1.0f;
            AttackSpeedMuliplier = 1.0f;

            // An empty class name or one that does not resolve leaves the state null, and the
            // matching branch in GotoNextState and ChangeState is skipped.
            var spawnState = string.IsNullOrEmpty(Stats.SpawnClass)
                ? null
                : Type.GetType(StateNamespace + Stats.SpawnClass);

            _spawnState = spawnState != null ? (IState) Activator.CreateInstance(spawnState) : null;

            var moveState = string.IsNullOrEmpty(Stats.MoveClass)
                ? null
                : Type.GetType(StateNamespace + Stats.MoveClass);

            _moveState = moveState != null ? (IState) Activator.CreateInstance(moveState) : null;

            var attackState = string.IsNullOrEmpty(Stats.AttackClass)
                ? null
                : Type.GetType(StateNamespace + Stats.AttackClass);

            _attackState = attackState != null ? (IState) Activator.CreateInstance(attackState) : null;

            var idleState = string.IsNullOrEmpty(Stats.IdleClass)
                ? null
                : Type.GetType(StateNamespace + Stats.IdleClass);

            _idleState = idleState != null ? (IState) Activator.CreateInstance(idleState) : null;

            var deathState = string.IsNullOrEmpty(Stats.DeathClass)
                ? null
                : Type.GetType(StateNamespace + Stats.DeathClass);

            // Death falls back to the plain Death state, so GotoNextState can always reach Dead.
            _deathState = deathState != null ? (IState) Activator.CreateInstance(deathState) : new Death();

            _stunState = new States.Stun();
            _stunState.Setup(this);

            if (_moveState != null) _moveState.Setup(this);
            if (_attackState != null) _attackState.Setup(this);
            if (_idleState != null) _idleState.Setup(this);
            if (_deathState != null) _deathState.Setup(this);

            // Spawn is entered right away; the other states are only entered through ChangeState.
            if (_spawnState != null)
            {
                _spawnState.Setup(this);
                _spawnState.Enter();

                CurrentState = HeroStatus.Spawn;
                ActiveState = _spawnState;
            }
            else
            {
                CurrentState = HeroStatus.None;
            }
        }

        /// <summary>
        /// Tears down every state object, but only effects already flagged WantsRemove are removed
        /// and have their bits cleared; effects still running stay in the list.
        /// </summary>
        public void Destroy()
        {
            if (_spawnState != null) _spawnState.Destroy();
            if (_idleState != null) _idleState.Destroy();
            if (_moveState != null) _moveState.Destroy();
            if (_attackState != null) _attackState.Destroy();
            if (_deathState != null) _deathState.Destroy();
            if(_stunState != null) _stunState.Destroy();

            for (int index = 0; index < _activeEffects.Count; index++)
            {
                if (_activeEffects[index].WantsRemove)
                {
                    _appliedSkillEffectTypes &= ~(_activeEffects[index].Stats.Type);
                    _activeEffects[index].Remove();
                }
            }
            _activeEffects.RemoveAll(effect => effect.WantsRemove);
        }

        /// <summary>
        /// Picks the next state by priority: resume from stun, attack if Scan reports a target,
        /// move while short of the lane end, idle while alive, then death, and otherwise asks to be
        /// removed.
        /// </summary>
        public void GotoNextState()
        {
            // Resuming restores the saved state object without calling Enter, because ChangeState
            // did not Exit it when the stun began; the saved attack index is sent again.
            if (Stats.ResumeAfterStun && CurrentState == HeroStatus.Stun)
            {
                ActiveState = _lastActiveStateObject;
                CurrentState = _lastActiveState;

                IsDirty = true;
                if (OnStateChange != null) OnStateChange(CurrentState);
                Match.RaiseHeroStateChangeEvent(UniqueId, CurrentState, _lastAtackIndex, LanePosition, Direction, Flags);
            }
            else if (CanAttack && _attackState != null && (_attackState as Attack).Scan())
            {
                ChangeState(HeroStatus.Attacking);
            }
            else if (_moveState != null && LanePosition < 0.99999f)
            {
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

        public void ChangeState(HeroStatus nextState)
        {
            // With ResumeAfterStun, the interrupted state is saved and not exited, so it can carry
            // on where it was; every other change exits the old state first.
            if (Stats.ResumeAfterStun && nextState == HeroStatus.Stun)
            {
                _lastActiveStateObject = ActiveState;
                _lastActiveState = CurrentState;
            }
            else
            {
                if(ActiveState != null)
                    ActiveState.Exit();
            }

            //so we badly need to send out an heroStateEvent when we want to attack, change back to idle ect., 
            //otherwise the attack range circle is not rendered correctly
            //we also need this for all the others, because they are in a sequence we need to send those
            var raiseStateChanged = CurrentState != nextState;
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

                        // The skill index is reported with the state event and kept for resuming
                        // after a stun.
                        _lastAtackIndex = attackIndex = ((Attack) _attackState).SkillIndex;

                        // Attack always raises the event, even when already attacking, so each new
                        // attack is announced.
                        raiseStateChanged = true;
                    }
                    break;
                case HeroStatus.Dead:
                    if (!Stats.NoResetPlayerIndexAfterDeath && (PlayerIndex != _originalPlayerIndex ||
                                               TeamIndex != _originalTeamIndex))
                    {
                        PlayerIndex = _originalPlayerIndex;
                        TeamIndex = _originalTeamIndex;


                        // After returning to the original player, the path is looked up again for
                        // that player's copy of the same lane. The hero is placed at the
                        // percentage matching its current world position, so it stays in place but
                        // follows the restored path.
                        var path = Match.Map.Paths.FirstOrDefault(
                            p => p.PlayerIndex == PlayerIndex && p.LaneIndex == LaneIndex);

                        if (path != null)
                        {
                            CurrentPath = path;
                            SetPosition(path.GetPercentageWithPosition(WorldPosition));
                        }
                    }

                    // Death is always announced, even when CurrentState was already Dead.
                    raiseStateChanged = true;
                    
                    if (_deathState != null) ActiveState = _deathState;
                    else WantsRemove = true;
                    break;
                case HeroStatus.Stun:
                    ActiveState = _stunState;
                    break;
                // Changing to None just re-runs the priority pick; it returns before the event and
                // Enter, because the nested ChangeState already did both.
                default: //HeroStatus.None
                    GotoNextState();
                    return;
            }

            // Events go out before Enter, so listeners see the new state before the state object
            // starts running.
            if (raiseStateChanged)
            {
                if (OnStateChange != null) OnStateChange(nextState);
                Match.RaiseHeroStateChangeEvent(UniqueId, nextState, attackIndex, LanePosition, Direction, Flags);
            }

            if (ActiveState != null)
                ActiveState.Enter();
        }

        /// <summary>
        /// The damage is added to health after the attacker's multiplier, so negative values hurt
        /// and positive ones heal. For example, health 100, damage -30 and multiplier 1.5 give 55.
        /// The result is clamped to 0..max health, and a hero at zero health ignores the call.
        /// </summary>
        public void OnHit(IHero attacker, int damage)
        {
            if (Health == 0) return;

            Health = Utilities.Clamp((int) (Health + damage*attacker.DamageMultiplier), 0, Stats.Health);
            Match.RaiseHeroHitEvent(UniqueId, damage, attacker, 0, false);

            IsDirty = true;
        }

        /// <summary>
        /// Returns true when the hit is taken from this hero. A dead hero swallows every hit. Hits
        /// from the same player and Unblockable hits always land. Only Possess or hits with the
        /// Magical bit are sent back.
        /// </summary>
        private bool DoDeflect(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            if (Health == 0) return true;
            if (attacker.PlayerIndex == PlayerIndex || stats.Type == BattleAttackType.Unblockable) return false;

            if (stats.Type != BattleAttackType.Possess &&
                (stats.Type & BattleAttackType.Magical) == 0) return false;

            if (_extra != null &&
                _extra.SpecialHeroId.Contains(attacker.Stats.HeroId))
            {
                // For attackers listed in SpecialHeroId, this hero becomes the attacker of the
                // returned hit, so its own DamageMultiplier scales it.
                attacker.OnHit(this, attackIndex, stats);
            }
            else
            {
                // Any other attacker hits itself, so its own multiplier applies and the hit can be
                // deflected or blocked again by the attacker's own checks.
                attacker.OnHit(attacker, attackIndex, stats);
            }

            return true;
        }


        /// <summary>
        /// Returns false when the hit was deflected or blocked by immunity and true when it landed;
        /// OnHitEvent fires before either check, so listeners see blocked hits too.
        /// </summary>
        public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            if (OnHitEvent != null)
                OnHitEvent(this, attacker, attackIndex, stats);

            if (DoDeflect(attacker, attackIndex, stats))
            {
                Match.RaiseHeroHitEvent(UniqueId, 0, attacker, attackIndex, true);
                return false;
            }

            // Immunity blocks only when it covers every bit of the attack type; an attack with one
            // bit outside the immunity lands.
            if (CurrentImmunity != BattleAttackType.None && (CurrentImmunity & stats.Type) == stats.Type)
            {
                Match.RaiseHeroHitEvent(UniqueId, 0, attacker, attackIndex, true);
                return false;
            }

            Health = Utilities.Clamp((int) (Health + stats.Damage*attacker.DamageMultiplier), 0, Stats.Health);
            Match.RaiseHeroHitEvent(UniqueId, (int) (stats.Damage*attacker.DamageMultiplier), attacker, attackIndex,
                false);

            for (ushort i = 0; i < stats.Effects.Count; i++)
            {
                var effectStats = stats.Effects[i];

                // Effects whose type bits are all applied already, or that are meant for the
                // attacker's owner, are skipped here; ApplySkillEffect also rejects any partial
                // overlap.
                if ((_appliedSkillEffectTypes & effectStats.Type) == effectStats.Type
                    || effectStats.ApplyToOwner)
                    continue;

                ApplySkillEffect(attacker, attackIndex, i, effectStats);
            }

            IsDirty = true;
            return true;
        }


        /// <summary>
        /// Returns null when the effect is rejected: when any of its type bits is already applied,
        /// or when the effect immunity covers all of its bits.
        /// </summary>
        public ISkillEffect ApplySkillEffect
            (IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats)
        {
            if ((_appliedSkillEffectTypes & effectStats.Type) != 0) return null;
            if ((CurrentEffectInvisibility & effectStats.Type) == effectStats.Type) return null;

            // The bits are set before the effect is created and applied, so an effect that
            // triggers another of the same type during Apply is rejected.
            _appliedSkillEffectTypes |= effectStats.Type;

            var type = Type.GetType(SkillEffectNamespace + effectStats.ClassName);
            var effect = (ISkillEffect) Activator.CreateInstance(type);

            effect.Setup(attacker, effectStats, attackIndex, effectIndex);
            effect.Apply(this);

            _activeEffects.Add(effect);

            return effect;
        }

        /// <summary>
        /// A negative team index removes every effect; otherwise effects from that team are kept.
        /// After any removal the state is picked again, so a hero held by an effect can move on.
        /// </summary>
        public void RemoveSkillEffects(int keepEffectsFromTeamIndex)
        {
            var shouldGotoNextState = false;
            for (var i = 0; i < _activeEffects.Count; i++)
            {
                var effect = _activeEffects[i];
                if (keepEffectsFromTeamIndex >= 0 &&
                    effect.TeamIndex == keepEffectsFromTeamIndex) continue;

                var type = _activeEffects[i].Stats.Type;
                _appliedSkillEffectTypes &= ~(type);
                effect.Remove();
                Match.RaiseEffectRemovedEvent(this, type);
                _activeEffects.RemoveAt(i);
                // Steps back after RemoveAt so the element shifted into slot i is not skipped.
                i--;

                shouldGotoNextState = true;
            }

            if (shouldGotoNextState)
            {
                GotoNextState();
            }
        }

        /// <summary>
        /// Matches the whole type value exactly, so an effect whose type only shares some bits with
        /// the argument is kept.
        /// </summary>
        public void RemoveSkillEffects(BattleSkillEffectType type)
        {
            var shouldGotoNextState = false;
            for (var i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].Stats.Type != type) continue;

                var effect = _activeEffects[i];
                var effectType = _activeEffects[i].Stats.Type;
                _appliedSkillEffectTypes &= ~(effectType);
                effect.Remove();
                Match.RaiseEffectRemovedEvent(this, effectType);
                _activeEffects.RemoveAt(i);
                i--;
                shouldGotoNextState = true;
            }

            if (shouldGotoNextState)
            {
                GotoNextState();
            }
        }

        /// <summary>
        /// Does nothing until a path is set. Lane position is clamped to 0..1 and the world
        /// position is read from the path at that percentage.
        /// </summary>
        public void SetPosition(float lanePos)
        {
            if (CurrentPath == null) return;



            IsDirty = true;

            LanePosition = Utilities.Clamp(lanePos, 0.0f, 1.0f);
            WorldPosition = CurrentPath.GetPositionByPercentage(LanePosition);

            // Direction is sampled 0.1 along the path ahead, or behind at the very end where no
            // point lies ahead. For example, 1.3 clamps to 1.0, and direction then runs from the
            // point at 0.9 to the one at 1.0.
            if (LanePosition == 1.0f)
            {
                Direction = (WorldPosition - CurrentPath.GetPositionByPercentage(LanePosition - 0.1f)).Unit();
            }
            else
            {
                Direction = (CurrentPath.GetPositionByPercentage(LanePosition + 0.1f) - WorldPosition).Unit();
            }
        }

        public void SetPosition(float lanePos, int laneIndex, bool force = false)
        {
            // The path is searched again only on a lane change or when forced. The first path for
            // this player and lane wins, and if none matches, the previous path and speed are
            // kept.
            if (laneIndex != LaneIndex || force)
            {
                LaneIndex = laneIndex;

                foreach (var path in Match.Map.Paths)
                {
                    if (path.PlayerIndex == PlayerIndex && path.LaneIndex == LaneIndex)
                    {
                        CurrentPath = path;
                        break;
                    }
                }

                if (CurrentPath != null)
                    Speed = Stats.Speed / CurrentPath.Length;
            }

            SetPosition(lanePos);
        }

        /// <summary>
        /// Only notifies listeners of a hit expected after eta; health and state are not touched.
        /// </summary>
        public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta)
        {
            if (OnPreHitEvent != null)
                OnPreHitEvent(this, attacker, attackIndex, stats, eta);
        }




        #region Events
        /// <summary>
        /// Stored as settable delegate properties rather than C# events, so assigning one replaces
        /// any earlier handler.
        /// </summary>
        public Action<IHero, IHero, int, HeroSkillStats> OnHitEvent { get; set; }
        public Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }
        public Action<HeroStatus> OnStateChange { get; set; }
        public Action OnPlayerIndexChanged { get; set; }
        #endregion
    }
}
