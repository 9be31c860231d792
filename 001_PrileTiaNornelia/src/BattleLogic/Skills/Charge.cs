/*
 * Implements a charge skill that the Attack state builds by class name. Setup caches the owner, a
 * lane speed per second, the squared range and the start delay once. Attack's Scan calls
 * CanExecute and WantsExecute, and Enter resets the per-use timer and hit list. Simulate then runs
 * each tick: it waits out the delay, moves the owner, hits new targets that pass IsValidTarget and
 * ends the state. The ignore list is cleared only in Enter and Destroy, so each hero is hit at
 * most once per use but can be hit again on the next use.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    /// <summary>
    /// After the Delay in its Extra, runs the owner along its lane at ChargeSpeed (world units per
    /// second) and hits each valid hero it reaches once, until the lane end or the end of the cycle.
    /// </summary>
    public class Charge : ISkill
    {
        protected HeroSkillStats Stats;
        protected IHero Owner;
        private byte _index;
        private float _chargeSpeed;
        private float _rangeSquared;
        private float _delay;
        private float _currentCycleTime;
        private int _useCount;
        private readonly List<IHero> _ignoreList = new List<IHero>();

        public virtual void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            Stats = stats;
            Owner = owner;
            // ChargeSpeed is in world units per second, and dividing by the path length gives lane
            // fraction per second. For example, 6 units/s on a 30-unit path gives 0.2, so the lane
            // is crossed in 5 s at multiplier 1. The value is fixed here from the path the owner
            // has at Setup.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;
            _rangeSquared = stats.Range * stats.Range;

            // Extra arrives as an untyped object, so it is serialised and read back as
            // ChargeExtra. Without Extra the delay stays 0 and the charge moves on its first tick.
            if (stats.Extra != null)
                _delay = JsonConvert.DeserializeObject<ChargeExtra>(JsonConvert.SerializeObject(stats.Extra)).Delay;
        }

        /// <summary>
        /// MaxUses 0 is unlimited; a hero at the lane end has nowhere to charge.
        /// </summary>
        public virtual bool CanExecute()
        {
            return (Stats.MaxUses == 0 || _useCount < Stats.MaxUses) && Owner.LanePosition < 0.99999f;
        }

        public virtual bool WantsExecute()
        {
            return true;
        }

        public void Enter()
        {
            _currentCycleTime = 0f;
            _ignoreList.Clear();
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // The cycle timer runs during the delay, so CycleLength counts from Enter with the
            // delay included.
            if (_currentCycleTime < _delay) return;

            Owner.SetPosition(Owner.LanePosition + _chargeSpeed * Owner.SpeedMultiplier * deltaTime);

            for (int i = 0; i < Owner.Match.ActiveHeroes.Count; i++)
            {
                IHero hero = Owner.Match.ActiveHeroes[i];
                if (_ignoreList.Contains(hero) || !IsValidTarget(hero)) continue;

                _ignoreList.Add(hero);
                hero.PreHit(Owner, _index, Stats, 0f);
                hero.OnHit(Owner, _index, Stats);
            }

            // This uses the same end threshold as CanExecute, so a charge that reaches the lane
            // end cannot start again there.
            if (Owner.LanePosition >= 0.99999f || (Stats.CycleLength > 0 && _currentCycleTime >= Stats.CycleLength))
                Owner.GotoNextState();
        }

        private bool IsValidTarget(IHero other)
        {
            if (other.Health <= 0 || other.CurrentState == HeroStatus.Dead || other.WantsRemove) return false;

            bool target = Stats.TargetType == BattleTargetFilter.Any
                          || (other == Owner && Stats.TargetType == BattleTargetFilter.Self)
                          || (other.PlayerIndex == Owner.PlayerIndex && other.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Ally)
                          || (other.TeamIndex == Owner.TeamIndex && other.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Team)
                          || (other.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy);

            bool lane = other.Stats.NoLaneCheck || Stats.LaneFilterType == BattleTargetLaneFilter.Any
                        || (other.LaneIndex == Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Same)
                        || (other.LaneIndex != Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Different);

            // A target is hidden only when its invisibility covers every bit of this attack's
            // Type.
            bool visible = other.CurrentInvisibility == BattleAttackType.None || (other.CurrentInvisibility & Stats.Type) != Stats.Type;

            bool inRange;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                Vector3D toOther = Owner.WorldPosition - other.WorldPosition;
                Vector3D side = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                inRange = Math.Abs(toOther.ScalarProject(other.Direction)) - other.Stats.CollisionRadius <= Stats.Range
                          && Math.Abs(toOther.ScalarProject(side)) - other.Stats.HalfWidth < Stats.Range;
            }
            else
            {
                // Squared radii are subtracted from the squared distance. At distance 5 with radii
                // 1 and 2 and range 2, 25 - 1 - 4 = 20 exceeds 4, so the target is out of range.
                inRange = (other.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius
                          - other.Stats.CollisionRadius * other.Stats.CollisionRadius <= _rangeSquared;
            }

            return target && lane && visible && inRange;
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _ignoreList.Clear();
            Stats = null;
            Owner = null;
        }
    }
}
