/*
 * Drives the owner along its path from its start to the far end and back, hitting each qualifying
 * hero it touches once per leg. Setup converts the charge speed into lane-position units. Each
 * Simulate tick moves the owner, reverses at position 1 while clearing the ignore list, flags the
 * owner for removal back at 0, and tests every active hero for a hit.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using System;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class EstelleCharge : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;

        private float _chargeSpeed;

        /// <summary>
        /// Heroes already hit on the current leg; the list is cleared at the turn so each can be
        /// hit again on the way back.
        /// </summary>
        private List<IHero> _ignoreList = new List<IHero>();

        private float _currentCycleTime;
        private float _rangeSquared;
        private byte _index;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            // Lane positions run from 0 to 1, so dividing by path length gives the fraction of the
            // path covered per second: ChargeSpeed 10 on a path of length 20 gives 0.5 per second.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;
            _rangeSquared = stats.Range * _stats.Range;
        }


        public bool CanExecute()
        {
            return true;
        }

        public bool WantsExecute()
        {
            return true;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            _owner.SetPosition(_owner.LanePosition + _chargeSpeed * deltaTime);
            
            // The ends are matched within 0.00001, and the sign of _chargeSpeed tells whether the
            // owner is heading out or returning.
            if (Math.Abs(_owner.LanePosition - 1)<0.00001f && _chargeSpeed > 0)
            {
                _chargeSpeed *= -1f;
                _ignoreList.Clear();
            }
            if (Math.Abs(_owner.LanePosition) < 0.00001f && _chargeSpeed < 0)
            {
                _owner.WantsRemove = true;
            }

            for (var heroIndex = 0; heroIndex < _owner.Match.ActiveHeroes.Count; heroIndex++)
            {
                var hero = _owner.Match.ActiveHeroes[heroIndex];

                var validFilter = (_stats.TargetType == BattleTargetFilter.Any) ||
                                  (hero == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                                  (hero.PlayerIndex == _owner.PlayerIndex && hero.UniqueId != _owner.UniqueId &&
                                   _stats.TargetType == BattleTargetFilter.Ally) ||
                                  (hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId &&
                                   _stats.TargetType == BattleTargetFilter.Team) ||
                                  (hero.TeamIndex != _owner.TeamIndex &&
                                   _stats.TargetType == BattleTargetFilter.Enemy);

                // Whatever the lane filter setting, only the owner's own lane qualifies here
                // unless the hero skips lane checks.
                var validLaneType = hero.Stats.NoLaneCheck || (hero.LaneIndex == _owner.LaneIndex);

                var validType = hero.CurrentInvisibility == 0 || !((hero.CurrentInvisibility & _stats.Type) == _stats.Type);

                float gg = 0;
                var inRange = false;
                // Rectangular heroes are tested along their facing (less CollisionRadius) and
                // across it (less HalfWidth), each gap against the unsquared Range. Other shapes
                // use squared distance less both squared radii against squared range.
                if (hero.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var originDif = _owner.WorldPosition - hero.WorldPosition;       
                    var distanceInDirection = Math.Abs(originDif.ScalarProject(hero.Direction)) - hero.Stats.CollisionRadius;
                    
                    var perpendicular = Vector3D.CrossProduct(hero.Direction, new Vector3D(0, 1, 0)).Unit();
                    var distanceInPerpendicular = Math.Abs(originDif.ScalarProject(perpendicular)) - hero.Stats.HalfWidth;
                    inRange = distanceInDirection <= _stats.Range && distanceInPerpendicular < _stats.Range;
                    gg = Math.Min(distanceInDirection, distanceInPerpendicular);
                    gg *= gg;
                }
                else
                {
                    gg = (hero.WorldPosition - _owner.WorldPosition).LengthSquare -
                              _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius -
                              hero.Stats.CollisionRadius * hero.Stats.CollisionRadius;
                    inRange = gg <= _rangeSquared;
                }

                // OnHit is called before the hero goes on the ignore list, and a hero already on
                // the list is skipped for the rest of this leg.
                if (validFilter && validLaneType && validType && inRange && !_ignoreList.Contains(hero))
                {
                    hero.OnHit(_owner, _index, _stats);
                    _ignoreList.Add(hero);
                }
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
        }
    }
}
