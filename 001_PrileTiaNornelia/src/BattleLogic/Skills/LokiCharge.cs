/*
 * Moves the owner along its lane while nothing is in range. It stops as soon as a matching hero
 * enters range or the owner reaches the lane end. WantsExecute and Simulate both call FindTargets,
 * which rebuilds the shared Targets list from the match's active heroes on every call. Enter
 * applies the skill's owner immunity and invisibility and counts a use. Because Exit does nothing,
 * SetDefaultInvisibility restores the hero's own values before GotoNextState hands control back.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using PrileTia.Nornelia.Util;
using UnityEngine;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class LokiCharge : ISkill
    {
        private IHero _owner;
        private readonly List<IHero> Targets = new List<IHero>();
        private readonly HeroSort Sorter = new HeroSort();
        private IHero _currentTarget;
        private List<IHero> _ignoreList = new List<IHero>();
        private HeroSkillStats _stats;
        /// <summary>
        /// Speed in lane-position units per second; lane position runs up to 1, so Setup divides
        /// the configured speed by the path length.
        /// </summary>
        private float _chargeSpeed;
        private float _currentCycleTime;
        private float _rangeSquared = 0;
        private byte _index;
        private BattleAttackType _oldImmunity;
        private BattleAttackType _oldInvisibility;
        private int _useCount;
        private float _smalestRangeSq;

        /// <summary>
        /// Squared skill range set in Setup and compared in FindTargets against a squared distance.
        /// </summary>
        private float RangeSquared;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            // Example: ChargeSpeed 6 on a path of length 30 gives 0.2 per second, so a charge from
            // position 0 reaches the end in 5 seconds at speed multiplier 1.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;
            RangeSquared = _stats.Range * _stats.Range;
            Sorter.Owner = owner;
            Sorter.Cond = BattleSortCondition.PriorityDistance;
            // The owner is made Undetectable as soon as the skill is set up, before any charge
            // starts.
            _owner.CurrentInvisibility = BattleAttackType.Undetectable; 
        }

        public bool CanExecute()
        {
            // MaxUses of 0 means unlimited uses; the 0.99999 bound treats a position just below 1
            // as the lane end.
            return (_stats.MaxUses == 0 || _useCount < _stats.MaxUses) && _owner.LanePosition <= 0.99999f;
        }

        public bool WantsExecute()
        {
            FindTargets();
            // The charge is wanted only while nothing is in range; once a target exists, the
            // owner's other states take over.
            return Targets.Count == 0;
        }

        public List<IHero> FindTargets()
        {
            Targets.Clear();
            for (int i = 0; i < _owner.Match.ActiveHeroes.Count; i++)
            {
                IHero hero = _owner.Match.ActiveHeroes[i];
                bool isValidTarget = _stats.TargetType == BattleTargetFilter.All
                    || (_stats.TargetType == BattleTargetFilter.Self && hero == _owner)
                    || (_stats.TargetType == BattleTargetFilter.AllExceptSelf && hero != _owner)
                    || (_stats.TargetType == BattleTargetFilter.Ally && hero.PlayerIndex == _owner.PlayerIndex && hero.UniqueId != _owner.UniqueId)
                    || (_stats.TargetType == BattleTargetFilter.Team && hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId)
                    || (_stats.TargetType == BattleTargetFilter.Enemy && hero.TeamIndex != _owner.TeamIndex);

                // A lane index equal to LaneCount is accepted under any lane filter, as is any
                // hero whose stats set NoLaneCheck.
                bool isValidLane = hero.Stats.NoLaneCheck
                    || _stats.LaneFilterType == BattleTargetLaneFilter.AllEnemies
                    || (hero.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                    || (hero.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different)
                    || hero.LaneIndex == _owner.Match.Map.LaneCount;

                // A hero passes if it is visible or Unblockable, or if its invisibility flags do
                // not cover every flag of the skill's attack type.
                bool isValidInvis = hero.CurrentInvisibility == BattleAttackType.None
                    || hero.CurrentInvisibility == BattleAttackType.Unblockable
                    || (hero.CurrentInvisibility != BattleAttackType.None
                    && (hero.CurrentInvisibility & _stats.Type) != _stats.Type);

                bool isInArea = false;
                if (hero.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    // Rectangular heroes are measured along their own facing and side axes: the
                    // owner's offset is projected on each and reduced by collision radius in front
                    // and half width to the side, and both results must be within Range.
                    Vector3D differenceVector = _owner.WorldPosition - hero.WorldPosition;
                    float distanceInFront = Math.Abs(differenceVector.ScalarProject(hero.Direction)) - hero.Stats.CollisionRadius;
                    Vector3D sideDirection = Vector3D.CrossProduct(hero.Direction, new Vector3D(0, 1, 0)).Unit();
                    float distanceInFront2 = Math.Abs(differenceVector.ScalarProject(sideDirection)) - hero.Stats.HalfWidth;
                    isInArea = distanceInFront <= _stats.Range && distanceInFront2 < _stats.Range;
                }
                else
                {
                    // Round heroes use the squared centre distance minus both squared collision
                    // radii. Example: distance 5 with radii 1 and 1 gives 25 - 1 - 1 = 23, inside
                    // a range of 5 (25).
                    float rangeSquared = (hero.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius;
                    isInArea = rangeSquared <= RangeSquared;
                }

                if (isInArea && isValidTarget && isValidLane && isValidInvis)
                    Targets.Add(hero);
            }
            return Targets;
        }

        public void Enter()
        {
            _owner.CurrentImmunity = _stats.OwnerImmunity;
            _owner.CurrentInvisibility = _stats.OwnerInvisibility;
            LoggerManager.GetCurrentLogger().Debug("enter() :CurrentInvisiblity:" + _owner.CurrentInvisibility);
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // The step is scaled by the owner's speed multiplier and the frame time.
            _owner.SetPosition(_owner.LanePosition + _chargeSpeed * _owner.SpeedMultiplier * deltaTime);
            if (_owner.LanePosition >= 0.99999f)
            {
                SetDefaultInvisibility();
                _owner.GotoNextState();
            }

            // The target search still runs on the tick in which the lane end was reached.
            FindTargets();
            if (Targets.Count > 0)
            {
                SetDefaultInvisibility();
                _owner.GotoNextState();
            }
        }

        /// <summary>
        /// Called on both ways out of Simulate; immunity comes back from the hero's stats and
        /// invisibility from its initial value.
        /// </summary>
        public void SetDefaultInvisibility() {
            _owner.CurrentImmunity = _owner.Stats.Immunity;
            _owner.CurrentInvisibility = _owner.InitialInvisibility;
            LoggerManager.GetCurrentLogger().Debug("exit() :CurrentInvisiblity:" + _owner.CurrentInvisibility);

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
