/*
 * Skill that waits until its hero is hit or reaches the end of its lane, then hits every
 * qualifying hero around it at timed points in a cycle. The trigger is a latch: the OnHitEvent
 * handler sets it once, and WantsExecute sets it when LanePosition reaches 0.99999; nothing clears
 * it. Simulate only fires scheduled hits. It never restarts the cycle or leaves the state itself.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class GargoylePlant : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _rangeSquared;

        private float _currentCycleTime;
        private int _nextHitIndex;        
        private byte _useCount;        
        private bool _shouldAttack;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _rangeSquared = _stats.Range * _stats.Range;

            // Subscribing at setup lets the first hit of any kind arm the skill.
            _owner.OnHitEvent += OnHitEvent;
        }

        private void OnHitEvent(IHero hero, IHero arg2, int arg3, HeroSkillStats arg4)
        {
            // The handler unsubscribes itself, so only the first hit is seen.
            _owner.OnHitEvent -= OnHitEvent;
            _shouldAttack = true;
        }

        public bool CanExecute()
        {
            // A MaxUses of 0 blocks execution entirely.
            return !_owner.WantsRemove && _useCount < _stats.MaxUses;
        }
        
        public bool WantsExecute()
        {          
            if (_owner.LanePosition >= 0.99999f) _shouldAttack = true;
            return _shouldAttack;            
        }

        private bool IsValidTarget(IHero other, float range)
        {
            var teamCheck = _stats.TargetType == BattleTargetFilter.All ||
                           (other == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                           other.PlayerIndex == _owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Ally ||
                           other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team ||
                           other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

            // There is no NoLaneCheck or LaneCount exemption here; only the skill's lane filter
            // counts.
            var laneCheck = _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                           (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                           other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);

            // A hero is hidden only when its invisibility covers every bit of the skill's type.
            // There is no artifact rule, and targets are treated as round.
            var isVisible = other.CurrentInvisibility == BattleAttackType.None || other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & _stats.Type) != _stats.Type;

            var radialCheck = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius <= range;

            return teamCheck && laneCheck && isVisible && radialCheck;
        }


        public List<IHero> FindTargets()
        {
            return null;
        }


        public void Enter()
        {
            _useCount++;
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }


        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // Once the Hits list is used up, no more hits fire until Enter resets the index.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;

                // Recomputed on each hit; it equals _rangeSquared.
                var rangeSq = _stats.Range * _stats.Range;
                var activeHeroes = _owner.Match.ActiveHeroes;
                for (var i = 0; i < activeHeroes.Count; i++)
                {
                    if (IsValidTarget(activeHeroes[i], rangeSq))
                    {
                        activeHeroes[i].PreHit(_owner, _index, _stats);
                        activeHeroes[i].OnHit(_owner, _index, _stats);

                        for (ushort j = 0; j < _stats.Effects.Count; j++)
                        {
                            var effect = _stats.Effects[j];
                            // ApplyToOwner effects land on the owner once per hero hit.
                            if (effect.ApplyToOwner) _owner.ApplySkillEffect(_owner, _index, j, effect);
                        }
                    }
                }
            }
        }

        public void Exit() { }
        public void Destroy() { }
    }
}
