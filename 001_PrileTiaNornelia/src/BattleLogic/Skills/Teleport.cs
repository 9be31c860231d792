/*
 * Lets a hero dodge an incoming hit by moving toward its attacker. Setup subscribes to the owner's
 * pre-hit and hit events. The first event that arrives while the skill is ready and not already
 * teleporting makes the owner immune, stores a target lane position and asks for a state change.
 * Enter counts the use and starts the cooldown. Simulate does the move at the first hit fraction
 * of the cycle and restores immunities when the cycle ends.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using System.Collections.Generic;
using PrileTia.Nornelia.Log;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Teleport : ISkill
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();
        private byte _index;
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;
        private float _currentCycleTime;
        private float _cooldownStartTime;
        private int _useCount;
        private bool _wantsExecute;
        private int _nextHitIndex;
        private IHero _attacker;
        private float _oldLanePos;
        private float _targetLanePos;
        private Vector3D _oldWorldPos;
        private bool _isTeleporting;
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;

            owner.OnPreHitEvent += OwnerOnPreHitEvent;
            owner.OnHitEvent += OwnerOnHitEvent;
            _cooldownStartTime = float.MinValue;
        }

        /// <summary>
        /// The eta is ignored, so a pre-hit and the hit itself trigger the same logic;
        /// _isTeleporting keeps the second event from starting a second teleport.
        /// </summary>
        private void OwnerOnPreHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats arg3,float eta)
        {
            OwnerOnHitEvent(hero, attacker, i, arg3);
        }

        private void OwnerOnHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats arg3)
        {
            if (!CanExecute() || _isTeleporting)
                return;
            Logger.InfoFormat("Teleport OwnerOnOnHitEvent {0}, {1}", CanExecute(), _isTeleporting);
            _isTeleporting = true;
            // Both stay in force until Simulate reaches CycleLength, which resets them from the
            // owner's base Stats.
            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _owner.CurrentEffectInvisibility = BattleSkillEffectType.All;
            
            PathInfo newPath = null;
            // The attacker's lane is followed only when it differs from the owner's and is not the
            // LaneCount value; otherwise the owner keeps its current path.
            if (_owner.LaneIndex!=attacker.LaneIndex && attacker.LaneIndex != _owner.Match.Map.LaneCount)
            {
                foreach (PathInfo p in _match.Map.Paths)
                {
                    if (p.PlayerIndex == _owner.PlayerIndex && p.LaneIndex == attacker.LaneIndex)
                    {
                        newPath = p;
                        break;
                    }
                }
            }
            else
            {
                newPath = _owner.CurrentPath;
            }
            _attacker = attacker;
            _oldLanePos = _owner.LanePosition;
            _oldWorldPos = _owner.WorldPosition;
            // The attacker's position measured along the chosen path, plus ChargeSpeed as an
            // offset: an attacker at 0.40 with ChargeSpeed 0.05 gives 0.45.
            _targetLanePos = newPath.GetPercentageWithPosition(attacker.WorldPosition) + _stats.ChargeSpeed;
            // Set before GotoNextState, so WantsExecute already returns true if the transition
            // asks for it.
            _wantsExecute = true;
            _owner.GotoNextState();
        }

        public bool CanExecute()
        {
            // MaxUses 0 means unlimited. With MaxUses 2, the skill stops once Enter has run twice.
            // Setup's float.MinValue start makes the cooldown test pass from the start.
            return (_match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown) && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
        }

        public bool WantsExecute()
        {
            return _wantsExecute;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            Logger.InfoFormat("Teleport Enter {0}, {1}", _useCount, _isTeleporting);
            // A use is counted and the cooldown restarted here, on entry, not when the hit event
            // fires.
            _useCount++;
            _wantsExecute = false;
            _currentCycleTime = 0.0f;
            _nextHitIndex = 0;
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // This check runs before the hit check, so a tick that passes both marks requests the
            // next state and still teleports.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.CurrentImmunity = _owner.Stats.Immunity;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
                Logger.DebugFormat("Teleport gotonextstate {0}, {1}", _owner.CurrentImmunity,_isTeleporting);
                _owner.GotoNextState();
            }
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                Logger.DebugFormat("Teleport done teleportation ");
                _nextHitIndex++;
                
                int index = _owner.LaneIndex;
                // An attacker lane at or above LaneCount is not adopted, and the owner stays in
                // its own lane.
                if (_attacker.LaneIndex < _owner.Match.Map.LaneCount)
                    index = _attacker.LaneIndex;

                if (_stats.SpawnId > 0)
                {
                    // Spawned at the position saved before the move and on the owner's lane, which
                    // SetPosition has not yet changed.
                    _match.SpawnHeroById(_owner.PlayerIndex, _stats.SpawnId, _owner.LaneIndex, false, 0, _oldWorldPos, _owner);
                }
                
                _owner.SetPosition(_targetLanePos, index, false);
                _isTeleporting = false;
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            // Must run before _owner is cleared, because the owner is the only way to reach the
            // events that Setup subscribed to.
            _owner.OnPreHitEvent -= OwnerOnPreHitEvent;
            _owner.OnHitEvent -= OwnerOnHitEvent;
            _stats = null;
            _owner = null;
            _match = null;
        }
    }
}
