/*
 * Runs a charge. While it is active the owner moves along its lane at a fixed rate with immunity
 * and invisibility set to Undetectable. At hit times every valid hero within the jump's attack
 * range is hit at once. WantsExecute only asks whether any hero is within the skill's Range, while
 * FindTargets fills the reused _targets list using the Range from the extra settings. Enter saves
 * the base immunity and invisibility and Exit restores them, so the two calls must be paired.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;

using Newtonsoft.Json;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    /// <summary>
    /// Extra settings decoded in Setup; Range here is the reach used when choosing heroes to hit.
    /// </summary>
    public class JumpInfo
    {
        public int Range;
    }
    public class Jump : ISkill
    {
        private HeroSkillStats _stats;
        private IHero _owner;
        private byte _index;
        private Match _match;
        private float _rangeSquared;
        private float _cooldownStartTime;
        private BattleAttackType _oldImmunity;
        private BattleAttackType _oldInvisibility;
        /// <summary>
        /// Square of JumpInfo.Range; stays 0 when the stats carry no Extra.
        /// </summary>
        private float _AttackingrangeSquared;
        private float _chargeSpeed;
        private float _currentCycleTime;
        private int _useCount;
        private int _nextHitIndex;
        /// <summary>
        /// Reused by every FindTargets call, so a returned list is overwritten by the next call.
        /// </summary>
        private List<IHero> _targets = new List<IHero>();

        JumpInfo _jump;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _rangeSquared = stats.Range * stats.Range;
            _cooldownStartTime = float.MinValue;
            // Turns ChargeSpeed into lane-position units per second by dividing by the path
            // length: ChargeSpeed 10 on a path of length 50 gives 0.2 per second.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;

            if (_stats.Extra != null)
            {
                _jump = JsonConvert.DeserializeObject<JumpInfo>(JsonConvert.SerializeObject(_stats.Extra));
                _AttackingrangeSquared = _jump.Range * _jump.Range;
            }
        }

        public bool CanExecute()
        {
            // Also refuses once LanePosition reaches 0.99999; MaxUses of 0 means no use limit.
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses) && _owner.LanePosition < 0.99999f;
        }

        public bool WantsExecute()
        {
            // Returns true at the first hero that passes every test; no target is stored.
            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                IHero other = _match.ActiveHeroes[i];

                bool isValidTargetType = _stats.TargetType == BattleTargetFilter.All || other == _owner &&  _stats.TargetType == BattleTargetFilter.Self || other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team || other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;
                bool isValidLane = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                   other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                                   other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different;
                // Unlike FindTargets, a visible hero always passes here, even for Artifact skills.
                bool isValidInvisibility = other.CurrentInvisibility == BattleAttackType.None || (other.CurrentInvisibility & _stats.Type) != _stats.Type;
                
                bool inRange = false;
                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    Vector3D d = _owner.WorldPosition - other.WorldPosition;
                    float fLengthDist = (float)Math.Abs(d.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    Vector3D wRightDir = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                    float wdRightDist = (float)Math.Abs(d.ScalarProject(wRightDir)) - other.Stats.HalfWidth;
                    inRange = fLengthDist <= _stats.Range && wdRightDist < _stats.Range;
                }
                else
                {
                    float sqRange = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    inRange = sqRange <= _rangeSquared;
                }
            
                // A CosArc of -1 skips the facing test; otherwise the cosine between the owner's
                // facing and the direction to the hero must reach CosArc.
                bool inMyArc = _stats.CosArc == -1.0f || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
                if (isValidTargetType && isValidLane && isValidInvisibility && inRange && inMyArc)
                    return true;
            }
            return false;
        }

        public List<IHero> FindTargets()
        {
            _targets.Clear();
            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                IHero other = _match.ActiveHeroes[i];
                bool isValidTargetType = _stats.TargetType == BattleTargetFilter.All || other == _owner && _stats.TargetType == BattleTargetFilter.Self || other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team || other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;
                bool isValidLane = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                   other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                                   other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different;
                // A visible hero passes unless the skill's Type is Artifact; an invisible one
                // passes only when its flags do not cover all of the skill's Type bits.
                bool isValidInvisibility = other.CurrentInvisibility == BattleAttackType.None && _stats.Type != BattleAttackType.Artifact ||
                                           other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & _stats.Type) != _stats.Type;
 
            
                bool inRange = false;
                // Rectangular heroes are still measured against the skill's Range; only round
                // heroes use the jump's own range.
                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    Vector3D d = _owner.WorldPosition - other.WorldPosition;
                    float fLengthDist = (float)Math.Abs(d.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    Vector3D wRightDir = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                    float wdRightDist = (float)Math.Abs(d.ScalarProject(wRightDir)) - other.Stats.HalfWidth;
                    inRange = fLengthDist <= _stats.Range && wdRightDist < _stats.Range;
                }
                else
                {
                    // Radii are subtracted as squares: centres 5 apart with radii 1 and 1 give 23,
                    // within a jump Range of 5.
                    float sqRange = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    inRange = sqRange <= _AttackingrangeSquared;
                }
            
                bool inMyArc = _stats.CosArc == -1.0f || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
                if (isValidTargetType && isValidLane && isValidInvisibility && inRange && inMyArc)
                    _targets.Add(other);
            }
            return _targets;
            

        }

        public void Enter()
        {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0.0f;
            // The saved values come from the owner's base Stats, not its current state, so Exit
            // puts back the base settings.
            _oldImmunity = _owner.Stats.Immunity;
            _oldInvisibility = _owner.Stats.Invisibility;

            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _owner.CurrentInvisibility = BattleAttackType.Undetectable;
            ++_useCount;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // The owner moves every tick before the cycle check: at 0.2 per second, a 0.1 second
            // tick adds 0.02 to LanePosition.
            _owner.SetPosition(_owner.LanePosition + _chargeSpeed * deltaTime);
            if (_currentCycleTime >= _stats.CycleLength)
            {
                // At cycle end the jump restarts only if cooldown, use count, lane position and a
                // hero in range all allow; otherwise the owner moves on.
                if (CanExecute() && WantsExecute())
                {
                    Enter();
                }
                else
                {
                    _owner.GotoNextState();
                }
                // Hits are checked only inside the cycle-end branch, at most one per tick; after a
                // restart the cycle time is back to 0, so only a Hits entry of 0 can fire there.
                if (_nextHitIndex < _stats.Hits.Count && (double)_currentCycleTime >= _stats.Hits[_nextHitIndex] * _stats.CycleLength)
                {
                    ++_nextHitIndex;
                  FindTargets();

                    for (ushort i = 0; i < _targets.Count; ++i)
                    {
                        // Each hero gets PreHit with no delay and then OnHit in the same step.
                        _targets[i].PreHit(_owner, _index, _stats, 0.0f);
                        _targets[i].OnHit(_owner, _index, _stats);
                    }
                }
            }
        }

        public void Exit()
        {
            // Puts back the base immunity and invisibility saved by Enter.
            _owner.CurrentImmunity = _oldImmunity;
            _owner.CurrentInvisibility = _oldInvisibility;
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
            _match = null;
        }
    }
}
