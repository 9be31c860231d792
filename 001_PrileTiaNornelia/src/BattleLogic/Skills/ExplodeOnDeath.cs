/*
 * Makes a hero strike everything nearby when it dies. Setup subscribes to the owner's state
 * changes. When the state becomes Dead and the owner is not flagged for removal, each active hero
 * that passes the target, lane, visibility and range tests is either hit directly or handed to a
 * spawned object. The skill never runs as an active state: WantsExecute is false and its cycle
 * methods do nothing.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using System;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class ExplodeOnDeath : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;


        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;

            _owner.OnStateChange += OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            // An owner already flagged for removal does not explode.
            if (heroStatus != HeroStatus.Dead || _owner.WantsRemove)
                return;
            float rangeSquared = _stats.Range * _stats.Range;
            var heroes = _owner.Match.ActiveHeroes;
            for (var heroIndex = 0; heroIndex < heroes.Count; heroIndex++)
            {
                var hero = heroes[heroIndex];
                var validFilter = (_stats.TargetType == BattleTargetFilter.Any) ||
                                  (hero == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                                  (hero.PlayerIndex == _owner.PlayerIndex &&
                                   _stats.TargetType == BattleTargetFilter.Ally) ||
                                  (hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId &&
                                   _stats.TargetType == BattleTargetFilter.Team) ||
                                  (hero.TeamIndex != _owner.TeamIndex &&
                                   _stats.TargetType == BattleTargetFilter.Enemy);

                var validLaneType = hero.Stats.NoLaneCheck || (_stats.LaneFilterType == BattleTargetLaneFilter.Any) ||
                                    (hero.LaneIndex == _owner.LaneIndex &&
                                     _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                    (hero.LaneIndex != _owner.LaneIndex &&
                                     _stats.LaneFilterType == BattleTargetLaneFilter.Different);

                // Unblockable attacks and visible heroes always pass; an invisible hero passes
                // only if its invisibility bits do not cover every bit of the attack type.
                var validType = _stats.Type == BattleAttackType.Unblockable || (hero.CurrentInvisibility == 0) ||
                                ((hero.CurrentInvisibility != 0) &&
                                 ((hero.CurrentInvisibility & _stats.Type) != _stats.Type));

                var inRange = false;
                // For rectangles, the gap along the hero's facing less CollisionRadius must not
                // exceed Range, and the gap across it less HalfWidth must be below Range.
                if (hero.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var originDif = _owner.WorldPosition - hero.WorldPosition;       
                    var distanceInDirection = Math.Abs(originDif.ScalarProject(hero.Direction)) - hero.Stats.CollisionRadius;
                    
                    var perpendicular = Vector3D.CrossProduct(hero.Direction, new Vector3D(0, 1, 0));
                    var unit = perpendicular.Unit();
                    var distanceInPerpendicular = Math.Abs(originDif.ScalarProject(unit)) - hero.Stats.HalfWidth;

                    inRange = distanceInDirection <= _stats.Range && distanceInPerpendicular < _stats.Range;
                }
                else
                {
                    var pd = hero.WorldPosition - _owner.WorldPosition;
                    // Squared distance less both squared radii is compared with squared range:
                    // distance 4, radii 1 and 1, and Range 4 give 16 − 2 = 14, which is at most
                    // 16, so the hero is in range.
                    var gg = pd.LengthSquare -
                           _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius -
                           hero.Stats.CollisionRadius * hero.Stats.CollisionRadius;
                    inRange = gg <= rangeSquared;
                }

                if (validFilter && validLaneType && validType && inRange)
                {
                    // A SpawnId of zero means a direct hit: PreHit with zero eta, then OnHit.
                    // Otherwise SpawnById creates the spawn with this hero as its single target.
                    if (_stats.SpawnId == 0)
                    {
                        hero.PreHit(_owner, _index, _stats, 0);
                        hero.OnHit(_owner, _index, _stats);
                    }
                    else
                    {
                        _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, -1, new System.Collections.Generic.List<IHero> { hero });
                    }
                }
            }
        }

        public bool CanExecute()
        {
            return true;
        }

        public bool WantsExecute()
        {
            // Returns false so the explosion comes only from the state-change handler.
            return false;
        }

        public System.Collections.Generic.List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
        }

        public void Simulate(float deltaTime)
        {
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
        }
    }
}
