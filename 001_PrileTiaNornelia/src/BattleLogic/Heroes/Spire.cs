/*
 * Runs a lane hero that does not die when its health reaches zero but goes dormant instead. It
 * refills its health, becomes undetectable and immune to every effect, and after a delay spawns a
 * hero for the player who landed the final blow, choosing the spawn id by the faction of that
 * player's first chosen hero. When that spawned hero dies, a second timer wakes this one again.
 * Simulate drives each tick in turn: lifetime expiry, both timers, the active state object, skill
 * effects and a final health check. Init must run before Simulate; it builds the state objects by
 * reflection from class names in the stats, and GotoNextState and ChangeState then pick and enter
 * them while raising state-change events for the match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.BattleLogic.States;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    public class Spire : IHero
    {
        /// <summary>
        /// Joined with the class names from the stats; Type.GetType resolves the result by full
        /// name and gives null when no such type is found.
        /// </summary>
        public const string StateNamespace = "PrileTia.Nornelia.BattleLogic.States.";
        public const string SkillEffectNamespace = "PrileTia.Nornelia.BattleLogic.SkillEffects.";
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        /// <summary>
        /// Built in Init; death falls back to Death and stun is always Stun, while the other slots
        /// may stay null.
        /// </summary>
        private IState _spawnState,
            _deathState,
            _idleState,
            _moveState,
            _attackState,
            _stunState;

        /// <summary>
        /// Effects now on this hero; _appliedSkillEffectTypes holds the OR of their types and must
        /// be updated whenever one is added or removed.
        /// </summary>
        private readonly List<ISkillEffect> _activeEffects = new List<ISkillEffect>();
        private BattleSkillEffectType _appliedSkillEffectTypes;
        private float _currentLifetime;
        /// <summary>
        /// Owner and team at Init, restored on death if another player took control meanwhile.
        /// </summary>
        private int _originalPlayerIndex, _originalTeamIndex;
        /// <summary>
        /// Saved by ChangeState when a stun starts with ResumeAfterStun set, so GotoNextState can
        /// hand back the same state object without re-entering it.
        /// </summary>
        private IState _lastActiveStateObject;
        private HeroStatus _lastActiveState;
        private byte _lastAtackIndex;
        /// <summary>
        /// Holds the spawn lane, the three spawn ids and the two delays read by the spawn and
        /// respawn logic.
        /// </summary>
        private SpireExtra _extra;
        /// <summary>
        /// Hero spawned for the attacker; watched only until it dies.
        /// </summary>
        private IHero _child;

        /// <summary>
        /// Countdowns that Simulate lowers only while the matching pending flag is set.
        /// </summary>
        private float _respawnTime;
        private float _spawnTime;
        private bool _respawnPending;
        private bool _spawnPending;
        /// <summary>
        /// Attacker that emptied the health bar, and its player index, both read when the spawn
        /// timer runs out.
        /// </summary>
        private IHero _lastAttacker;
        private int _lastAttackerIndex;

        public Spire(HeroStats stats)
        {
            Stats = stats;

            // Round-trips Extra through JSON text so that whatever shape it was loaded in becomes
            // a typed SpireExtra.
            _extra = JsonConvert.DeserializeObject<SpireExtra>(JsonConvert.SerializeObject(stats.Extra));
        }

        public HeroStats Stats { get; private set; }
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
        /// <summary>
        /// Bit 1 marks the dormant phase from CheckAndSpawn until the respawn; while Flags equals
        /// 1, Simulate stops before states and effects.
        /// </summary>
        public uint Flags { get; protected set; }
        public Action<IHero, IHero, int, HeroSkillStats> OnHitEvent { get; set; }
        public Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }
        public Action<HeroStatus> OnStateChange { get; set; }
        public Action OnPlayerIndexChanged { get; set; }

        public BattleSkillEffectType AppliedSkillEffectTypes
        {
            get { return _appliedSkillEffectTypes; }
        }

        public byte LastAttackIndex
        {
            get { return _lastAtackIndex; }
        }

        public virtual void Simulate(float deltaTime)
        {
            // Init leaves the status at None when there is no spawn class, so the first tick picks
            // a real state here.
            if (CurrentState == HeroStatus.None)
                GotoNextState();

            _currentLifetime += deltaTime;
            // A LifeTime of zero means no limit. Example: with LifeTime 10 and ticks of 0.5,
            // WantsRemove is set on the twentieth tick.
            if(Stats.LifeTime != 0.0f && _currentLifetime >= Stats.LifeTime)
                WantsRemove = true;
            
            if (WantsRemove) return;

            // This countdown comes before the Flags check, so it keeps running while the hero is
            // dormant.
            if (_spawnPending)
            {
                _spawnTime -= deltaTime;
                // A small tolerance stops float rounding from delaying the spawn by an extra tick.
                if (_spawnTime <= 0.00001f)
                {
                    _spawnPending = false;
                    int lane = _extra.SpawnLaneIndex;
                    // A lane index of -1 means "any lane but this one". If the map has only one
                    // lane, that lane is used.
                    if (_extra.SpawnLaneIndex == -1)
                    {
                        do
                        {
                            lane = Utilities.GenerateRandomNumber(Match.Map.LaneCount);
                        } while (lane == LaneIndex && Match.Map.LaneCount > 1);
                    }

                    LoggerManager.GetCurrentLogger()
                        .DebugFormat("Spire spawn {0}, {1}, {2}", _lastAttackerIndex, PlayerIndex,
                            _lastAttacker.Stats.HeroId);

                    // The child is spawned for the attacker's player, not for this hero's owner,
                    // and its id depends on the faction of that player's first chosen hero.
                    switch (Match.GetPlayer(_lastAttackerIndex).ChosenHeroes[0].Faction)
                    {
                        case Faction.HEAVEN:
                            _child = Match.SpawnHeroById(_lastAttackerIndex, _extra.HeavenSpawnId, lane, false,
                                0, new Vector3D(), null, false, false);
                            break;
                        case Faction.HELL:
                            _child = Match.SpawnHeroById(_lastAttackerIndex, _extra.HellSpawnId, lane, false,
                                0, new Vector3D(), null, false, false);
                            break;
                        default:
                            _child = Match.SpawnHeroById(_lastAttackerIndex, _extra.SpawnId, lane, false, 0,
                                new Vector3D(), null, false, false);
                            break;
                    }

                    // The child's death starts the respawn timer; OnChildStateChange removes this
                    // handler again.
                    _child.OnStateChange += OnChildStateChange;
                }
            }

            if (_respawnPending)
            {
                _respawnTime -= deltaTime;
                if (_respawnTime <= 0.00001f)
                {
                    _respawnPending = false;
                    // Clearing bit 1 ends the dormant phase, and the detection and effect-immunity
                    // values set in Init are restored.
                    Flags &= ~1u;
                    CurrentEffectInvisibility = Stats.EffectImmunity;
                    CurrentInvisibility = InitialInvisibility;
                }
            }

            // While dormant, no state, effect or health logic runs.
            if (Flags == 1)
                return;

            if (ActiveState != null)
            {
                ActiveState.Simulate(deltaTime);
            }
            else
            {
                // Recovers by choosing a state instead of skipping the tick.
                Logger.ErrorFormat("ActiveState is NULL - Current state: {0}, Hero ID: {1}", CurrentState,
                    Stats.HeroId);
                GotoNextState();
            }

            // Effects are simulated in one pass and finished ones are cleared in a second, so no
            // removal shifts indices during simulation.
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                _activeEffects[i].Simulate(deltaTime);
            }

            for (int i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].WantsRemove)
                {
                    BattleSkillEffectType effectType = _activeEffects[i].Stats.Type;
                    // Clearing the effect's bits lets the same type be applied again later.
                    _appliedSkillEffectTypes &= ~effectType;
                    _activeEffects[i].Remove();
                    Match.RaiseEffectRemovedEvent(this, effectType);
                }
            }

            _activeEffects.RemoveAll(efffect => efffect.WantsRemove);

            // Both OnHit methods refill health through CheckAndSpawn when it reaches zero, so this
            // branch deals with health lowered through the public setter.
            if (Health <= 0 && CurrentState != HeroStatus.Dead)
            {
                if (CanRevive)
                    GotoNextState();
                else
                    ChangeState(HeroStatus.Dead);
            }
        }

        /// <summary>
        /// Marks the hero for resync and tells listeners that control changed.
        /// </summary>
        public void RaisePlayerIndexChanged()
        {
            IsDirty = true;

            if (OnPlayerIndexChanged != null)
                OnPlayerIndexChanged();
        }

        /// <summary>
        /// Sets identity, remembers the original owner and team, resets health and modifiers, and
        /// builds and sets up the state objects; call once before Simulate.
        /// </summary>
        public void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match,
            IHero owner = null)
        {
            UniqueId = uniqueId;
            TeamIndex = teamIndex;
            PlayerIndex = playerIndex;
            Match = match;
            _originalPlayerIndex = playerIndex;
            _originalTeamIndex = teamIndex;

            LaneIndex = laneIndex;
            IsDirty = true;
            Health = Stats.Health;

            InitialInvisibility = Stats.Invisibility;
            CurrentInvisibility = Stats.Invisibility;
            CurrentImmunity = Stats.Immunity;
            CurrentEffectInvisibility = Stats.EffectImmunity;

            CanAttack = true;
            DamageMultiplier = 1.0f;
            SpeedMultiplier = 1.0f;
            AttackSpeedMuliplier = 1.0f;

            // Each state class is optional; a missing or unresolvable name leaves that slot null,
            // and GotoNextState skips null slots.
            var spawnType = string.IsNullOrEmpty(Stats.SpawnClass)
                ? null
                : Type.GetType(StateNamespace + Stats.SpawnClass);

            _spawnState = spawnType != null ? (IState) Activator.CreateInstance(spawnType) : null;


            var moveType = string.IsNullOrEmpty(Stats.MoveClass)
                ? null
                : Type.GetType(StateNamespace + Stats.MoveClass);

            _moveState = moveType != null ? (IState) Activator.CreateInstance(moveType) : null;

            var attackType = string.IsNullOrEmpty(Stats.AttackClass)
                ? null
                : Type.GetType(StateNamespace + Stats.AttackClass);

            _attackState = attackType != null ? (IState) Activator.CreateInstance(attackType) : null;

            var idleType = string.IsNullOrEmpty(Stats.IdleClass)
                ? null
                : Type.GetType(StateNamespace + Stats.IdleClass);

            _idleState = idleType != null ? (IState) Activator.CreateInstance(idleType) : null;

            var deathType = string.IsNullOrEmpty(Stats.DeathClass)
                ? null
                : Type.GetType(StateNamespace + Stats.DeathClass);

            _deathState = deathType != null ? (IState) Activator.CreateInstance(deathType) : new Death();

            // Stun needs no class name and is always available.
            _stunState = new States.Stun();
            _stunState.Setup(this);

            if (_moveState != null)
                _moveState.Setup(this);

            if (_attackState != null)
                _attackState.Setup(this);

            if (_idleState != null)
                _idleState.Setup(this);

            if (_deathState != null)
                _deathState.Setup(this);

            // A spawn state is entered at once; without one the status stays None until the first
            // Simulate.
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
        /// Tears down the state objects, then clears only effects already marked for removal,
        /// without raising removal events.
        /// </summary>
        public void Destroy()
        {
            if (_spawnState != null)
                _spawnState.Destroy();

            if (_idleState != null)
                _idleState.Destroy();

            if (_moveState != null)
                _moveState.Destroy();

            if (_attackState != null)
                _attackState.Destroy();

            if (_deathState != null)
                _deathState.Destroy();

            if (_stunState != null)
                _stunState.Destroy();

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
        /// Picks the next state in priority order: resume a saved pre-stun state, attack when Scan
        /// finds a target, move while not at the end of the lane, idle while alive, then death; if
        /// none applies, the hero asks to be removed.
        /// </summary>
        public void GotoNextState()
        {
            // Restores the saved object and status directly, calling neither Exit on the stun nor
            // Enter on the resumed state, so the resumed state carries on from where it was.
            if (Stats.ResumeAfterStun && CurrentState == HeroStatus.Stun)
            {
                ActiveState = _lastActiveStateObject;
                CurrentState = _lastActiveState;
                IsDirty = true;
                if (OnStateChange != null)
                    OnStateChange(CurrentState);
                Match.RaiseHeroStateChangeEvent(UniqueId, CurrentState, _lastAtackIndex, LanePosition, Direction,
                    Flags);
            }
            else if (CanAttack && _attackState != null && (_attackState as Attack).Scan())
                ChangeState(HeroStatus.Attacking);
            else if (_moveState != null && LanePosition < 0.99999f)
                ChangeState(HeroStatus.Move);
            else if (_idleState != null && Health > 0)
                ChangeState(HeroStatus.Idle);
            else if (_deathState != null)
                ChangeState(HeroStatus.Dead);
            else
                WantsRemove = true;
        }

        /// <summary>
        /// Exits the old state unless it is being kept for a stun, records the new status, picks
        /// its state object, raises events when needed and enters the new state.
        /// </summary>
        public void ChangeState(HeroStatus nextState)
        {
            // The interrupted state is kept without Exit so that GotoNextState can resume it after
            // the stun.
            if (Stats.ResumeAfterStun && nextState == HeroStatus.Stun)
            {
                _lastActiveStateObject = ActiveState;
                _lastActiveState = CurrentState;
            }
            else
            {
                if (ActiveState != null)
                    ActiveState.Exit();
            }

            // Events normally go out only when the status changes; attacking and dead force them,
            // so repeated attacks and deaths are still reported.
            bool sendNetwork = CurrentState != nextState;
            byte _next_atk = 0;
            CurrentState = nextState;
            IsDirty = true;
            switch (nextState)
            {
                case HeroStatus.Spawn:
                    if (_spawnState != null)
                        ActiveState = _spawnState;
                    break;
                case HeroStatus.Idle:
                    if (_idleState != null)
                        ActiveState = _idleState;
                    break;
                case HeroStatus.Move:
                    if (_moveState != null)
                        ActiveState = _moveState;
                    break;
                case HeroStatus.Attacking:
                    if (_attackState != null)
                    {
                        ActiveState = _attackState;
                        // The skill index chosen by the attack state is stored for LastAttackIndex
                        // and sent with the event; every other state sends 0.
                        _lastAtackIndex = _next_atk = (_attackState as Attack).SkillIndex;
                        sendNetwork = true;
                    }

                    break;
                case HeroStatus.Dead:
                    // On death, control taken by another player returns to the original owner and
                    // team unless the stats opt out.
                    if (!Stats.NoResetPlayerIndexAfterDeath &&
                        (PlayerIndex != _originalPlayerIndex || TeamIndex != _originalTeamIndex))
                    {
                        PlayerIndex = _originalPlayerIndex;
                        TeamIndex = _originalTeamIndex;
                        // Looks for the restored owner's path on the current lane; if there is
                        // none, CurrentPath stays as it was.
                        PathInfo rPath =
                            Match.Map.Paths.FirstOrDefault(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == LaneIndex);
                        if (rPath != null)
                        {
                            CurrentPath = rPath;
                            SetPosition(rPath.GetPercentageWithPosition(WorldPosition, 0.01f));
                        }
                    }

                    sendNetwork = true;
                    if (_deathState != null)
                        ActiveState = _deathState;
                    else
                        WantsRemove = true;
                    break;
                case HeroStatus.Stun:
                    ActiveState = _stunState;
                    break;
                // Statuses without a case, such as None, hand over to GotoNextState and return,
                // skipping the event and Enter here; by this point CurrentState has been
                // overwritten and the old state has already been exited.
                default:
                    GotoNextState();
                    return;
            }

            if (sendNetwork)
            {
                if (OnStateChange != null)
                    OnStateChange(nextState);
                Match.RaiseHeroStateChangeEvent(UniqueId, nextState, _next_atk, LanePosition, Direction, Flags);
            }

            // The new state is entered only after listeners have heard of the change.
            if (ActiveState != null)
                ActiveState.Enter();
        }

        /// <summary>
        /// Runs after each hit; when health is at zero, the hero refills it, becomes undetectable
        /// and immune to all effect types, sets the dormant bit and starts the spawn timer for the
        /// attacker's player. The clamp in OnHit keeps health from falling below zero.
        /// </summary>
        private void CheckAndSpawn(IHero attacker)
        {
            if (Health > 0)
                return;
            Health = Stats.Health;
            CurrentEffectInvisibility = BattleSkillEffectType.All;
            CurrentInvisibility = BattleAttackType.Undetectable;
            Flags |= 1;
            _lastAttacker = attacker;
            _lastAttackerIndex = attacker.PlayerIndex;
            _spawnTime = _extra.WendigoDelay;
            _spawnPending = true;
        }

        /// <summary>
        /// When the child dies, this handler unhooks itself and starts the timer that wakes the
        /// dormant hero.
        /// </summary>
        private void OnChildStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                _child.OnStateChange -= OnChildStateChange;
                _respawnTime = _extra.RespawnDelay;
                _respawnPending = true;
            }
        }

        /// <summary>
        /// Damage is added, so negative values hurt and positive ones heal; it is scaled by the
        /// attacker's multiplier and clamped to 0..Stats.Health. Example: Health 100, damage -30,
        /// multiplier 1.5 gives 100 - 45 = 55. The event carries the unscaled value.
        /// </summary>
        public void OnHit(IHero attacker, int damage)
        {
            Health = Utilities.Clamp((int) (Health + damage * attacker.DamageMultiplier), 0, Stats.Health);
            Match.RaiseHeroHitEvent(UniqueId, damage, attacker, 0, false);
            CheckAndSpawn(attacker);

            IsDirty = true;
        }

        /// <summary>
        /// OnHitEvent listeners are told before immunity is checked; false is returned only when
        /// the hit is blocked.
        /// </summary>
        public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            if (OnHitEvent != null)
                OnHitEvent(this, attacker, attackIndex, stats);
            // A hit is blocked only when every bit of the skill's type is in CurrentImmunity: with
            // immunity A|B, a hit of type A is blocked but one of type A|C lands.
            if (CurrentImmunity != 0 && (CurrentImmunity & stats.Type) == stats.Type)
            {
                Match.RaiseHeroHitEvent(UniqueId, 0, attacker, attackIndex, true);
                return false;
            }

            Health = Utilities.Clamp(
                (int) (Health + stats.Damage * attacker.DamageMultiplier), 0, Stats.Health);
            Match.RaiseHeroHitEvent(UniqueId, (int) (stats.Damage * attacker.DamageMultiplier), attacker, attackIndex, false);

            for (ushort i = 0; i < stats.Effects.Count; i++)
            {
                SkillEffectStats effectStats = stats.Effects[i];
                // Skips effects whose full type is already applied or that target the attacker;
                // ApplySkillEffect also rejects partial overlaps.
                if ((_appliedSkillEffectTypes & effectStats.Type) == effectStats.Type ||
                    effectStats.ApplyToOwner)
                    continue;
                ApplySkillEffect(attacker, attackIndex, i, effectStats);
            }

            // Checked after the effects are applied, so effects land before a possible refill and
            // dormancy.
            CheckAndSpawn(attacker);

            IsDirty = true;
            return true;
        }

        /// <summary>
        /// Creates an effect by reflection from its class name, sets it up and applies it to this
        /// hero; returns null when any of its bits is already applied or when
        /// CurrentEffectInvisibility covers all of them, as it does while dormant.
        /// </summary>
        public ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex,
            SkillEffectStats effectStats)
        {
            if ((_appliedSkillEffectTypes & effectStats.Type) != 0)
                return null;

            if ((CurrentEffectInvisibility & effectStats.Type) == effectStats.Type)
                return null;

            _appliedSkillEffectTypes |= effectStats.Type;
            Type effectType = Type.GetType(SkillEffectNamespace + effectStats.ClassName);
            var skillEffect = (ISkillEffect) Activator.CreateInstance(effectType);
            skillEffect.Setup(attacker, effectStats, attackIndex, effectIndex);
            skillEffect.Apply(this);
            _activeEffects.Add(skillEffect);
            return skillEffect;
        }

        /// <summary>
        /// Removes every effect except those from the given team, and a negative index removes all;
        /// if anything was removed, GotoNextState chooses the state again.
        /// </summary>
        public void RemoveSkillEffects(int keepEffectsFromTeamIndex)
        {
            bool changed = false;
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                ISkillEffect effect = _activeEffects[i];
                if (keepEffectsFromTeamIndex >= 0 && effect.TeamIndex == keepEffectsFromTeamIndex)
                    continue;
                BattleSkillEffectType effectType = _activeEffects[i].Stats.Type;
                _appliedSkillEffectTypes &= ~effectType;
                effect.Remove();
                Match.RaiseEffectRemovedEvent(this, effectType);
                // RemoveAt shifts later items down, so i steps back to visit the item now at i.
                _activeEffects.RemoveAt(i);
                i--;
                changed = true;
            }

            if (changed)
            {
                GotoNextState();
            }
        }

        /// <summary>
        /// Removes only effects whose type equals the argument exactly; an effect with extra bits
        /// stays.
        /// </summary>
        public void RemoveSkillEffects(BattleSkillEffectType type)
        {
            bool changed = false;
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].Stats.Type != type)
                    continue;
                ISkillEffect effect = _activeEffects[i];
                BattleSkillEffectType effectType = _activeEffects[i].Stats.Type;
                _appliedSkillEffectTypes &= ~effectType;
                effect.Remove();
                Match.RaiseEffectRemovedEvent(this, effectType);
                _activeEffects.RemoveAt(i);
                i--;
                changed = true;
            }

            if (changed)
            {
                GotoNextState();
            }
        }

        public void SetPosition(float lanePos)
        {
        }

        public void SetPosition(float lanePos, int laneIndex, bool force = false)
        {
        }

        /// <summary>
        /// Passes advance notice of an incoming hit, with its eta, to OnPreHitEvent listeners
        /// without touching health.
        /// </summary>
        public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta)
        {
            if (OnPreHitEvent != null)
                OnPreHitEvent(this, attacker, attackIndex, stats, eta);
        }
    }
}
