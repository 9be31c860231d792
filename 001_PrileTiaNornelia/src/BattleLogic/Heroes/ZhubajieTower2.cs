/*
 * Runs one hero unit inside a Match as a state machine. Its Spawn, Move, Attack, Idle and Death
 * behaviours are IState objects created by reflection from class names in HeroStats, and Stun is
 * always the built-in Stun class. Init must run first: it binds the match, picks the lane path,
 * resets health and multipliers and builds the states. Each Simulate tick runs the active state,
 * ticks skill effects, drops finished ones and reacts when health reaches zero, with GotoNextState
 * choosing the next state by priority and ChangeState switching to it and notifying OnStateChange
 * and the Match. Hits change health, respect immunity masks and attach skill effects tracked in a
 * bit mask.
 */
using System;
using System.Linq;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.States;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.Util;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    public class ZhubajieTower2 : IHero
    {
        public const string StateNamespace = "PrileTia.Nornelia.BattleLogic.States.";
        public const string SkillEffectNamespace = "PrileTia.Nornelia.BattleLogic.SkillEffects.";

        private readonly Log.ILogger Logger = LoggerManager.GetCurrentLogger();

        private IState _spawnState;
        private IState _deathState;
        private IState _idleState;

        private IState _moveState;
        private IState _attackState;
        private IState _stunState;

        /// <summary>
        /// Bit mask of effect types currently on this hero; bits are set in ApplySkillEffect and
        /// cleared whenever an effect of that type is removed.
        /// </summary>
        private BattleSkillEffectType _appliedSkillEffectTypes;
        /// <summary>
        /// Live effects; each one's type bits are also set in _appliedSkillEffectTypes, so the list
        /// and the mask must change together.
        /// </summary>
        private readonly List<ISkillEffect> _activeEffects = new List<ISkillEffect>();

        /// <summary>
        /// Sum of every deltaTime passed to Simulate, compared against Stats.LifeTime.
        /// </summary>
        private float _currentLifetime;

        /// <summary>
        /// Owner and team as given to Init, restored on death if PlayerIndex or TeamIndex was
        /// changed since.
        /// </summary>
        private int _originalPlayerIndex;
        private int _originalTeamIndex;

        /// <summary>
        /// Filled only when ResumeAfterStun is on and a stun begins; GotoNextState restores them to
        /// continue the interrupted state.
        /// </summary>
        private IState _lastActiveStateObject;
        private HeroStatus _lastActiveState;

        /// <summary>
        /// Skill index of the most recent attack, sent with state-change events and exposed as
        /// LastAttackIndex.
        /// </summary>
        private byte _lastAtackIndex;
        public ZhubajieTower2(HeroStats stats)
        {
            Stats = stats;
        }

        public HeroStats Stats { get; private set; }

        public int TeamIndex { get; set; }

        private int _laneIndex;
        public int LaneIndex 
        {
            get => _laneIndex;
            set => _laneIndex = value;
        }

        private int _playerIndex;
        public int PlayerIndex 
        {
            get => _playerIndex;
            set => _playerIndex = value;
        }

        private float _speed;
        public float Speed 
        { 
            get => _speed;
            set => _speed = value;
        }
        
        private int _health;
        public int Health  
        { 
            get => _health;
            set => _health = value;
        }

        public bool WantsRemove { get; set; }

        public ushort UniqueId { get; private set; }

        public Match Match { get; private set; }

        public IState ActiveState { get; private set; }

        public HeroStatus CurrentState { get; set;}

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

        public uint Flags { get; protected set; }

        public Action<IHero, IHero, int, HeroSkillStats> OnHitEvent { get; set; }

        public Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }
        
        public Action<HeroStatus> OnStateChange { get; set; }
        
        public Action OnPlayerIndexChanged { get; set; }

        public int MaxHealth { get; set; }

        public BattleSkillEffectType AppliedSkillEffectTypes
        {
            get { return _appliedSkillEffectTypes; }
        }

        public byte LastAttackIndex
        {
            get { return _lastAtackIndex; }
        }

        /// <summary>
        /// Per tick: pick a first state if there is none, age the hero, run the state, run effects,
        /// drop finished effects, then check death. Once WantsRemove is set the tick stops before
        /// any state or effect work.
        /// </summary>
        public virtual void Simulate(float deltaTime)
        {

            // A hero initialised without a spawn state sits in None, so its first tick chooses the
            // opening state.
            if (CurrentState == HeroStatus.None) GotoNextState();
            _currentLifetime += deltaTime;

            // LifeTime 0 means unlimited. Example: LifeTime 10 with ticks of 0.5 sets WantsRemove
            // on the 20th tick.
            if (Stats.LifeTime != 0 && _currentLifetime >= Stats.LifeTime) WantsRemove = true;

            if (WantsRemove) return;

            if (ActiveState != null)
            {
                ActiveState.Simulate(deltaTime);
            }
            else
            {
                // A missing state object is logged and recovered by asking for a new state instead
                // of throwing.
                Logger.ErrorFormat("ActiveState is NULL - Current state: {0}, Hero ID: {1}", CurrentState, Stats.HeroId);
                GotoNextState();
            }

            // Effects are simulated in one pass and removed in a second, so none is dropped while
            // the list is walked by index.
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                _activeEffects[i].Simulate(deltaTime);
            }

            for (int i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].WantsRemove)
                {
                    BattleSkillEffectType type = _activeEffects[i].Stats.Type;
                    // Clearing the type bits lets a later hit apply the same effect type again.
                    _appliedSkillEffectTypes &= ~type;
                    _activeEffects[i].Remove();
                    Match.RaiseEffectRemovedEvent(this, type);
                }
            }

            // List entries are dropped only after Remove and the removal event have run for each
            // of them.
            _activeEffects.RemoveAll ( efffect => efffect.WantsRemove );

            // Death is checked after effects run, so a health change made by an effect this tick
            // is acted on in the same tick. With CanRevive the state machine continues instead of
            // entering Dead.
            if (Health <= 0 && CurrentState != HeroStatus.Dead)
            {
                if (CanRevive) GotoNextState();
                else ChangeState(HeroStatus.Dead);
            }
        }

        /// <summary>
        /// Marks the hero dirty and invokes OnPlayerIndexChanged if a listener is attached; it does
        /// not change PlayerIndex itself.
        /// </summary>
        public void RaisePlayerIndexChanged()
        {
            IsDirty = true;

            if (OnPlayerIndexChanged != null) OnPlayerIndexChanged();
        }

        /// <summary>
        /// Match and PlayerIndex are assigned before SetPosition because the path lookup there
        /// reads Match.Map.Paths and PlayerIndex.
        /// </summary>
        public void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null)
        {
            UniqueId = uniqueId;
            TeamIndex = teamIndex;
            PlayerIndex = playerIndex;
            Match = match;

            _originalPlayerIndex = playerIndex;
            _originalTeamIndex = teamIndex;

            // Resetting to -1 makes the following SetPosition see a lane change and look up the
            // path; a laneIndex of -1 would skip that lookup.
            LaneIndex = -1;
            if( owner == null )
            {
                SetPosition(0, laneIndex, false);
            }
            else
            {
                // A spawned unit starts at its owner's lane position plus SpawnOffsetFromOwner,
                // clamped to 0..1 by SetPosition.
                SetPosition(owner.LanePosition + Stats.SpawnOffsetFromOwner, laneIndex, false);
            }
            IsDirty = true;

            Health = Stats.Health;
            MaxHealth = Stats.Health;

            // This search does not stop at the first match, so the last matching path wins.
            foreach (var path in match.Map.Paths)
            {
                if (path.PlayerIndex == playerIndex && path.LaneIndex == laneIndex)
                {
                    CurrentPath = path;
                    // Speed is a lane fraction per time unit because LanePosition runs 0..1.
                    // Example: Stats.Speed 5 on a path of Length 20 gives 0.25.
                    Speed = Stats.Speed / path.Length;
                }
            }

            InitialInvisibility = Stats.Invisibility;
            CurrentInvisibility = Stats.Invisibility;
            CurrentImmunity = Stats.Immunity;
            CurrentEffectInvisibility = Stats.EffectImmunity;

            CanAttack = true;
            
            DamageMultiplier = 1f;
            SpeedMultiplier = 1f;
            AttackSpeedMuliplier = 1f;

            // Each state class is looked up by name in StateNamespace; an empty name or one
            // Type.GetType cannot resolve leaves that state null, and GotoNextState skips null
            // states.
            var sType = string.IsNullOrEmpty(Stats.SpawnClass) ? null : Type.GetType(StateNamespace + Stats.SpawnClass);
            _spawnState = sType != null ? (IState)Activator.CreateInstance(sType) : null;

            var moveType = string.IsNullOrEmpty(Stats.MoveClass) ? null : Type.GetType(StateNamespace + Stats.MoveClass);
            _moveState = moveType != null ? (IState)Activator.CreateInstance(moveType) : null;

            var attackType = string.IsNullOrEmpty(Stats.AttackClass) ? null : Type.GetType(StateNamespace + Stats.AttackClass);
            _attackState = attackType != null ? (IState)Activator.CreateInstance(attackType) : null;

            var idleType = string.IsNullOrEmpty(Stats.IdleClass) ? null : Type.GetType(StateNamespace + Stats.IdleClass);
            _idleState = idleType != null ? (IState)Activator.CreateInstance(idleType) : null;

            var deathType = string.IsNullOrEmpty(Stats.DeathClass) ? null : Type.GetType(StateNamespace + Stats.DeathClass);
            // Death falls back to the built-in Death state, so after Init a hero always has a
            // death state.
            _deathState = deathType != null ? (IState)Activator.CreateInstance(deathType) : new Death();

            _stunState = new States.Stun();
            _stunState.Setup(this);

            if (_moveState != null) _moveState.Setup(this);
            if (_attackState != null) _attackState.Setup(this);
            if (_idleState != null) _idleState.Setup(this);
            if (_deathState != null) _deathState.Setup(this);

            // The spawn state is entered at once; without one the status stays None until the
            // first Simulate.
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

            // Hook for subclasses, called last so they see a fully initialised hero.
            HandleInit();
        }

        protected virtual void HandleInit() {}

        /// <summary>
        /// Tears down every state. Only effects already flagged WantsRemove are removed here, and
        /// no effect-removed event is raised.
        /// </summary>
        public void Destroy()
        {
            if (_spawnState != null) _spawnState.Destroy();
            if (_idleState != null) _idleState.Destroy();
            if (_moveState != null) _moveState.Destroy();
            if (_attackState != null) _attackState.Destroy();
            if (_deathState != null) _deathState.Destroy();
            if (_stunState != null) _stunState.Destroy();

            for (int i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].WantsRemove)
                {
                    _appliedSkillEffectTypes &= ~_activeEffects[i].Stats.Type;
                    _activeEffects[i].Remove();
                }
            }
            _activeEffects.RemoveAll(effect => effect.WantsRemove);
        }

        /// <summary>
        /// Priority: resume after stun, then attack if a target is found, then move until the lane
        /// end, then idle while alive, then die, else request removal.
        /// </summary>
        public void GotoNextState()
        {
            // Resuming restores the saved state directly, with no Exit on the stun and no Enter on
            // the restored state, and always notifies observers.
            if(Stats.ResumeAfterStun && CurrentState == HeroStatus.Stun)
            {
                ActiveState = _lastActiveStateObject;
                CurrentState = _lastActiveState;
                IsDirty = true;
                if (OnStateChange != null) OnStateChange(CurrentState);
                Match.RaiseHeroStateChangeEvent(UniqueId, CurrentState, _lastAtackIndex, LanePosition, Direction, Flags);
            }
            else if (CanAttack && _attackState != null && ((Attack)_attackState).Scan())
            {
                // The attack state must be an Attack for these casts; Scan returning true chooses
                // the attack.
                ChangeState(HeroStatus.Attacking);
            }
            else if (_moveState != null && LanePosition < 0.99999f)
            {
                // A hero at or beyond 0.99999 of the lane counts as arrived and no longer moves.
                ChangeState(HeroStatus.Move);
            }
            else if (_idleState != null && Health > 0)
            {
                // Idle requires Health above zero, so a dead hero falls through to death even if
                // it has an idle state.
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
            // Entering stun with ResumeAfterStun saves the interrupted state without exiting it so
            // it can be resumed; a stun while already stunned keeps the earlier saved state.
            if(Stats.ResumeAfterStun && nextState == HeroStatus.Stun && CurrentState != HeroStatus.Stun)
            {
                _lastActiveStateObject = ActiveState;
                _lastActiveState = CurrentState;
            }
            else
            {
                // Every other change exits the old state first, even a change to the same state,
                // which is then entered again at the end.
                if (ActiveState != null) ActiveState.Exit();
            }

            // Observers normally hear only real changes; Attacking and Dead below force a
            // notification even when repeated.
            bool updateUnandObservers = (CurrentState != nextState);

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

                        // The chosen skill index is kept for LastAttackIndex and sent with the
                        // event, so a repeated attack with another skill still notifies.
                        _lastAtackIndex = attackIndex = ((Attack)_attackState).SkillIndex;

                        updateUnandObservers = true;
                    }
                    break;
                case HeroStatus.Dead:
                    // A hero whose player or team was changed returns to its original owner on
                    // death unless NoResetPlayerIndexAfterDeath is set.
                    if (!Stats.NoResetPlayerIndexAfterDeath && (PlayerIndex !=_originalPlayerIndex || TeamIndex != _originalTeamIndex))
                    {
                        PlayerIndex = _originalPlayerIndex;
                        TeamIndex = _originalTeamIndex;

                        // Request new path starting from original position
                        PathInfo pi = Match.Map.Paths.FirstOrDefault(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == LaneIndex);
                        if (pi != null)
                        {
                            CurrentPath = pi;
                            // The current world position is projected onto the original owner's
                            // path, so the hero stays where it is on the new path.
                            SetPosition(pi.GetPercentageWithPosition(WorldPosition));
                        }
                    }

                    updateUnandObservers = true;

                    if (_deathState != null) ActiveState = _deathState;
                    else WantsRemove = true;
                    break;
                case HeroStatus.Stun:
                    ActiveState = _stunState;
                    break;
                default:
                    // Any other status, such as None, defers to GotoNextState and returns, so no
                    // notification or Enter happens for it here.
                    GotoNextState();
                    return;
            }

            if (updateUnandObservers)
            {
                if (OnStateChange != null) OnStateChange(nextState);
                Match.RaiseHeroStateChangeEvent(UniqueId, nextState, attackIndex, LanePosition, Direction, Flags);
            }

            // Enter runs after observers have been notified.
            if (ActiveState != null) ActiveState.Enter();
        }

        /// <summary>
        /// Damage is scaled by the attacker's multiplier and added, so negative values hurt and
        /// positive ones heal. Example: Health 100, damage -30, multiplier 1.5 gives 55; the result
        /// is clamped to 0..MaxHealth.
        /// </summary>
        public void OnHit(IHero attacker, int damage)
        {
            Health = Utilities.Clamp((int)(Health + damage * attacker.DamageMultiplier), 0, MaxHealth);
            Match.RaiseHeroHitEvent(UniqueId, damage, attacker);
            IsDirty = true;
        }

        public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            // A hero already at zero health ignores the hit but reports it as landed.
            if (Health == 0) return true;

            // OnHitEvent fires before the immunity check, so listeners also see hits that immunity
            // then blocks.
            if (OnHitEvent != null) OnHitEvent(this, attacker, attackIndex, stats);

            // Immunity needs every bit of the attack type; a partial overlap still lands. Blocked
            // hits report zero damage and return false.
            if (CurrentImmunity != 0 && (CurrentImmunity & stats.Type) == stats.Type)
            {
                Match.RaiseHeroHitEvent(UniqueId, 0, attacker, attackIndex, true);
                return false;
            }

            Health = Utilities.Clamp((int)(Health + stats.Damage * attacker.DamageMultiplier), 0, MaxHealth);
            // The reported damage is the scaled value before clamping, so it can exceed the health
            // actually lost.
            Match.RaiseHeroHitEvent(UniqueId, (int)(stats.Damage * attacker.DamageMultiplier), attacker, attackIndex);

            for (ushort i = 0; i < stats.Effects.Count; ++i)
            {
                SkillEffectStats effectStats = stats.Effects[i];
                // Effects whose type bits are all already applied, or that target the owner, are
                // skipped.
                if ((effectStats.Type & _appliedSkillEffectTypes) == effectStats.Type || effectStats.ApplyToOwner) {
                    continue;
                }

                ApplySkillEffect(attacker, attackIndex, i, effectStats);
            }

            IsDirty = true;

            return true;
        }

        /// <summary>
        /// The class named in effectStats must resolve in SkillEffectNamespace; it is set up with
        /// the attacker and indices, applied to this hero and tracked until removed.
        /// </summary>
        public ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats)
        {
            // Any shared bit blocks here, which is stricter than the full-containment check in
            // OnHit; effect invisibility must cover all bits to block.
            if ((_appliedSkillEffectTypes & effectStats.Type) != 0) return null;
            if ((CurrentEffectInvisibility & effectStats.Type) == effectStats.Type) return null;
            
            // The bits are set before the effect is built and applied.
            _appliedSkillEffectTypes |= effectStats.Type;
            
            Type type = Type.GetType(SkillEffectNamespace + effectStats.ClassName);
            ISkillEffect skillEffect = (ISkillEffect)Activator.CreateInstance(type);
            skillEffect.Setup(attacker, effectStats, attackIndex, effectIndex);
            skillEffect.Apply(this);

            _activeEffects.Add(skillEffect);

            return skillEffect;
        }

        /// <summary>
        /// A negative team index removes every effect; otherwise effects whose TeamIndex equals it
        /// are kept.
        /// </summary>
        public void RemoveSkillEffects(int keepEffectsFromTeamIndex)
        {
            bool madeChanges = false;
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                ISkillEffect effect = _activeEffects[i];

                if (keepEffectsFromTeamIndex >= 0 && effect.TeamIndex == keepEffectsFromTeamIndex) continue;

                BattleSkillEffectType type = _activeEffects[i].Stats.Type;
                _appliedSkillEffectTypes &= ~type;
                effect.Remove();
                Match.RaiseEffectRemovedEvent(this, type);
                // Stepping i back after RemoveAt keeps the next effect from being skipped.
                _activeEffects.RemoveAt(i);
                --i;
                madeChanges = true;
            }

            // The state is chosen again only when something was removed.
            if (madeChanges)
            {
                GotoNextState();
            }
        }

        /// <summary>
        /// Removes only effects whose type equals type exactly; an effect sharing just some bits
        /// stays.
        /// </summary>
        public void RemoveSkillEffects(BattleSkillEffectType type)
        {
            bool madeChanges = false;
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].Stats.Type != type) continue;

                ISkillEffect effect = _activeEffects[i];
                BattleSkillEffectType effectType = _activeEffects[i].Stats.Type;
                _appliedSkillEffectTypes &= ~effectType;
                effect.Remove();
                Match.RaiseEffectRemovedEvent(this, effectType);
                _activeEffects.RemoveAt(i);
                --i;
                madeChanges = true;
            }

            if (madeChanges)
            {
                GotoNextState();
            }
        }

        /// <summary>
        /// Without a path nothing changes, not even IsDirty. Example: lanePos 1.3 clamps to 1 and
        /// the direction runs from the point at 0.9 to the end; elsewhere it points toward the
        /// point 0.1 ahead.
        /// </summary>
        public void SetPosition(float lanePos)
        {
            if (CurrentPath == null) return;
            IsDirty = true;
            LanePosition = Utilities.Clamp(lanePos, 0f, 1f);
            WorldPosition = CurrentPath.GetPositionByPercentage(LanePosition);

            if (LanePosition == 1)
            {
                Direction = (WorldPosition - CurrentPath.GetPositionByPercentage(LanePosition - 0.1f)).Unit();
            }
            else
            {
                Direction = (CurrentPath.GetPositionByPercentage(LanePosition + 0.1f) - WorldPosition).Unit();
            }
        }

        /// <summary>
        /// The path is searched again only on a lane change or when force is set; the first path
        /// matching owner and lane wins, and if none matches the old path and speed stay.
        /// </summary>
        public void SetPosition(float lanePos, int laneIndex, bool force = false)
        {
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

                if (CurrentPath != null) Speed = Stats.Speed / CurrentPath.Length;
            }

            SetPosition(lanePos);
        }

        // Preview
        public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta)
        {
            // Only forwards the pending hit and its eta to listeners; health and effects are
            // untouched until OnHit.
            if (OnPreHitEvent != null) OnPreHitEvent(this, attacker, attackIndex, stats, eta);
        }
        
    }
}
