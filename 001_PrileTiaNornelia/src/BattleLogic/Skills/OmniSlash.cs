/*
 * Lets a Guanyu2 owner jump to heroes in range one after another, hitting each for one cycle; it
 * needs enough energy and must not have reached the lane end. WantsExecute fills _targets from the
 * active heroes and draws the first target at random. At each later cycle, Simulate draws another
 * target from the same list until none remain, then returns the owner to where it started. Enter
 * saves that start position, makes the owner Undetectable and immune, moves it next to the first
 * target and spends all its energy. Exit restores the owner's normal invisibility and immunity.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;


namespace PrileTia.Nornelia.BattleLogic.Skills
{
    /// <summary>
    /// Typed form of the skill's Extra data: the energy needed to start, the lane-position gap kept
    /// from a target, and a delay value.
    /// </summary>
    public class OmniSlashExtra
    {
        public int EnergyCost;
        public float EnemyDistance;
        public float Delay;
    }
    
    public class OmniSlash : ISkill
    {
        protected List<IHero> _targets = new List<IHero>();
        protected Guanyu2 Owner;
        protected HeroSkillStats Stats;
        private byte _index;

        private OmniSlashExtra _extra;
        private int _nextHitIndex;
        /// <summary>
        /// Cycle length divided by attack speed, so faster attacks shorten every cycle; Enter
        /// recomputes it with the multiplier current at that time.
        /// </summary>
        private float _cycleLenght;
        private float _currentCycleTime;
        private IHero _currentTarget;

        /// <summary>
        /// Owner placement saved in Enter and restored by _resetPosition once no targets remain.
        /// </summary>
        private float _originalLanePosition;
        private int _originalLaneIndex;
        private Vector3D _originalWorldPos;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            Owner = owner as Guanyu2;
            Stats = stats;
            _index = index;
            // Example: CycleLength 1.2 with AttackSpeedMuliplier 1.5 gives a cycle of 0.8 seconds.
            _cycleLenght = stats.CycleLength / owner.AttackSpeedMuliplier;

            if (Stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<OmniSlashExtra>(JsonConvert.SerializeObject(Stats.Extra));
        }

        public bool CanExecute()
        {
            // The cost comes from the Extra data, so the stats must have carried it at Setup.
            return Owner.LanePosition < 0.99999f && Owner.Energy >= _extra.EnergyCost;
        }

        public bool WantsExecute()
        {
            FindTargets(Owner.WorldPosition);
            // True when at least one hero passed the checks; Enter uses the target drawn here.
            return _currentTarget != null;
        }

        public void FindTargets(Vector3D ownerPosition)
        {
            _currentTarget = null;
            _targets.Clear();
            List<IHero> activeHeroes = Owner.Match.ActiveHeroes;
            foreach (IHero hero in activeHeroes)
            {
                if (IsActiveTarget(hero) && IsValidTarget(hero, Stats.Range, ownerPosition))
                    _targets.Add(hero);
            }
            // The drawn target leaves _targets, so later draws in Simulate see only the remaining
            // heroes.
            _currentTarget = retrieveTarget();
        }
        
        private IHero retrieveTarget()
        {
            if (_targets.Count > 0)
            {
                //If the current target in the list are invalid, remove it from list
                for (int i = 0; i < _targets.Count; ++i)
                {
                    // Targets can die or be removed between cycles; stepping i back after RemoveAt
                    // keeps the shifted next entry from being skipped.
                    if (!IsActiveTarget(_targets[i]))
                    {
                        _targets.RemoveAt(i);
                        --i;
                    }
                }

                if (_targets.Count == 0)
                    return null;

                //Randomly choose one index from target list
                int randIndex = Utilities.GenerateRandomNumber(_targets.Count);
                // The chosen hero is removed so it cannot be drawn again before the list is
                // rebuilt.
                IHero selectedTarget = _targets[randIndex];
                _targets.Remove(selectedTarget);
                
                return selectedTarget;
            }
            return null;
        }
        
        protected bool IsActiveTarget(IHero other)
        {
            // Null, removal-pending and zero-health heroes count as inactive; this is checked both
            // when filling the list and before each hit.
            return other != null && !other.WantsRemove && other.Health > 0;
        }

        protected bool IsValidTarget(IHero other, float range, Vector3D ownerPosition)
        {
            bool isValidTarget = Stats.TargetType == BattleTargetFilter.All
                || (Stats.TargetType == BattleTargetFilter.Self && other == Owner)
                || (other.PlayerIndex == Owner.PlayerIndex && other.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Ally)
                || (other.TeamIndex == Owner.TeamIndex && other.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Team)
                || (other.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy);

            bool isValidLane = other.Stats.NoLaneCheck
                               || (Stats.LaneFilterType == BattleTargetLaneFilter.AllEnemies)
                               || (other.LaneIndex == Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Same)
                               || (other.LaneIndex != Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Different);

            // Because && binds tighter than ||, a visible hero passes only against a non-Artifact
            // skill, and an invisible one only if its flags do not cover every flag of the skill
            // type.
            bool isValidInvis = other.CurrentInvisibility == BattleAttackType.None && Stats.Type != BattleAttackType.Artifact
                || other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & Stats.Type) != Stats.Type;

            if (!isValidTarget || !isValidLane || !isValidInvis || other.WantsRemove)
                return false;
            
            // The arc uses the owner's actual position and facing, while the distance test below
            // uses the ownerPosition argument; a CosArc of -1 disables the arc.
            bool isInArc = Stats.CosArc == -1 || Vector3D.Dot(Owner.Direction, (other.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;

            bool isInArea = false;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                var differenceVector = ownerPosition - other.WorldPosition;
                float distanceInFront = Math.Abs(differenceVector.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                var sideDirection = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                float distanceInFront2 = Math.Abs(differenceVector.ScalarProject(sideDirection)) - other.Stats.HalfWidth;
                isInArea = (distanceInFront <= range) && distanceInFront2 < range;
            }
            else
            {
                // Round heroes compare the squared distance minus both squared collision radii
                // with range squared.
                float rangeSquared = (other.WorldPosition - ownerPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                isInArea = rangeSquared <= range * range;
            }

            return isInArc && isInArea;
        }

        public void Enter()
        {
            _originalLanePosition = Owner.LanePosition;
            _originalLaneIndex = Owner.LaneIndex;
            _originalWorldPos = Owner.WorldPosition;

            Owner.CurrentInvisibility = BattleAttackType.Undetectable;
            Owner.CurrentImmunity = BattleAttackType.Undetectable;
            
            // Example: a target at lane position 0.3 with EnemyDistance 0.1 puts the owner at 1 -
            // 0.3 - 0.1 = 0.6; a negative result, as from a target at 0.95, is clamped to 0.
            var newPosition = Math.Max(1 - _currentTarget.LanePosition - _extra.EnemyDistance, 0); 
            Owner.SetPosition(newPosition, _currentTarget.LaneIndex);
            Owner.Match.RaiseHeroUpdateEvent(Owner);

            _currentCycleTime = 0;
            _nextHitIndex = 0;
            
            _cycleLenght = Stats.CycleLength / Owner.AttackSpeedMuliplier;
            // All energy is spent, not only EnergyCost.
            Owner.Energy = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // At each cycle end the next target is drawn, and the hit timer and hit index restart
            // for it.
            if (_currentCycleTime >= _cycleLenght)
            {
                _currentTarget = retrieveTarget();
                if (_currentTarget == null)
                {
                    // With no target left, the owner returns to its saved position and leaves the
                    // skill; the null target makes the hit check below do nothing.
                    _currentCycleTime = _cycleLenght;
                    _resetPosition();
                    Owner.GotoNextState();
                }
                else
                {
                    _currentCycleTime = 0;
                    _nextHitIndex = 0;
                    var newPosition = Math.Max(1 - _currentTarget.LanePosition - _extra.EnemyDistance, 0); 
                    Owner.SetPosition(newPosition, _currentTarget.LaneIndex);
                    Owner.Match.RaiseHeroUpdateEvent(Owner);
                    Owner.Match.RaiseHeroResetAnimEvent(Owner);
                }
            }
            
            // At most one hit lands per tick. Example: Hits of 0.25 and 0.75 with a 0.8-second
            // cycle land after 0.2 and 0.6 seconds.
            if (_nextHitIndex < Stats.Hits.Count && _currentCycleTime > Stats.Hits[_nextHitIndex] * _cycleLenght)
            {
                _nextHitIndex++;
                // The index advances even if the target has died, so a missed hit is not retried.
                if (IsActiveTarget(_currentTarget))
                {
                    _currentTarget.PreHit(Owner, _index, Stats, 0.0f);
                    _currentTarget.OnHit(Owner, _index, Stats);
                }
            }
        }
        
        private void _resetPosition()
        {
            Owner.SetPosition(_originalLanePosition, _originalLaneIndex);
            Owner.Match.RaiseHeroUpdateEvent(Owner);
        }

        public void Exit()
        {
            // Restores invisibility to the owner's initial value and immunity from its stats,
            // undoing the Undetectable state set in Enter.
            Owner.CurrentInvisibility = Owner.InitialInvisibility;
            Owner.CurrentImmunity = Owner.Stats.Immunity;
        }

        public void Destroy()
        {
            Owner = null;
            Stats = null;
        }
    }
}
