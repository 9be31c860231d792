/*
 * Runs a timed ranged skill that spawns objects at heroes picked by team, lane, visibility, range
 * and facing filters. The chosen heroes are sorted by a HeroSort using priority and distance.
 * Setup must run first, because it caches the match, the squared range and the sorter.
 * WantsExecute fills the shared Targets list and Enter starts a cycle and its cooldown. Simulate
 * then advances the cycle each frame, shoots at the set hit points, and at the cycle's end either
 * restarts it or hands the owner to its next state. Shooting consumes Targets from the front.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class GergoyleRevenantRange
        : ISkill
    {
        protected byte Index;
        protected HeroSkillStats Stats;
        protected IHero Owner;
        protected Match Match;

        /// <summary>
        /// Compared against the squared, radius-adjusted distance of round targets, so the range
        /// test needs no square root.
        /// </summary>
        protected float RangeSquared;
        /// <summary>
        /// FindTargets clears and refills this same instance and returns it. A caller holding the
        /// returned list sees it change on the next search and whenever Shoot removes its front
        /// entry.
        /// </summary>
        protected readonly List<IHero> Targets = new List<IHero>();

        private float _cooldownStartTime;
        private float _currentCycleTime;
        /// <summary>
        /// Indexes Stats.Hits in Simulate. In Shoot it also counts spawns already made, which
        /// decides when the front target is dropped.
        /// </summary>
        private int _nextHitIndex;
        private HeroSort _sorter;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            Index = index;
            Stats = stats;
            Owner = owner;
            Match = owner.Match;

            RangeSquared = Stats.Range * Stats.Range;
            // Starting at Single.MinValue makes the elapsed-time difference in CanExecute
            // enormous, so the first check passes whatever Cooldown is.
            _cooldownStartTime = Single.MinValue;

            _sorter = new HeroSort { Owner = owner, Cond = BattleSortCondition.PriorityDistance };
        }

        public bool CanExecute()
        {
            // Strict comparison: with Cooldown 3 and a cycle entered at 10s, this turns true only
            // after 13s.
            return Match.GetTimeSinceBattleStart() - _cooldownStartTime > Stats.Cooldown;
        }

        public bool WantsExecute()
        {
            // The search is a side effect that Shoot depends on, since Enter does not refresh
            // Targets itself.
            FindTargets();
            return Targets.Count > 0;
        }

        public List<IHero> FindTargets()
        {
            Targets.Clear();

            int ownerTeamIndex = Owner.TeamIndex;
            int ownerLaneIndex = Owner.LaneIndex;
            int ownerPlayerIndex = Owner.PlayerIndex;
            float ownerCollisionRadius = Owner.Stats.CollisionRadius;

            for (int index = 0; index < Match.ActiveHeroes.Count; index++)
            {
                IHero target = Match.ActiveHeroes[index];

                // Self matches only the owner. Ally matches the owner's PlayerIndex and Team
                // matches the owner's TeamIndex, both excluding the owner. Enemy matches any other
                // team. All matches everyone, including the owner.
                bool filterSelf = Stats.TargetType == BattleTargetFilter.All ||
                                     Stats.TargetType == BattleTargetFilter.Self && target == Owner ||
                                     Stats.TargetType == BattleTargetFilter.Ally && target.PlayerIndex == ownerPlayerIndex && target.UniqueId != Owner.UniqueId ||
                                     Stats.TargetType == BattleTargetFilter.Team && target.TeamIndex == ownerTeamIndex && target.UniqueId != Owner.UniqueId ||
                                      Stats.TargetType == BattleTargetFilter.Enemy && target.TeamIndex != ownerTeamIndex;

                // A target whose stats set NoLaneCheck passes the lane test whatever the skill's
                // lane filter is.
                bool laneFilter = target.Stats.NoLaneCheck ||
                                    (Stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                     Stats.LaneFilterType == BattleTargetLaneFilter.Same && target.LaneIndex == ownerLaneIndex ||
                                     Stats.LaneFilterType == BattleTargetLaneFilter.Different && target.LaneIndex != ownerLaneIndex);

                // Unblockable attacks see everything. A fully Invisible target is accepted unless
                // the attack type is Artifact. Any other target passes only when its invisibility
                // flags do not cover every bit of the attack type.
                bool invisibleFilter = Stats.Type == BattleAttackType.Unblockable ||
                                      target.CurrentInvisibility == BattleInvisibilityType.Invisible && Stats.Type != BattleAttackType.Artifact ||
                                      (target.CurrentInvisibility != BattleInvisibilityType.Invisible &&
                                        (target.CurrentInvisibility & Stats.Type) != Stats.Type);

                var rangeFilter = false;
                // Rectangular targets are tested in the target's own frame. The offset is
                // projected on the target's facing minus CollisionRadius, and on its right-hand
                // axis (facing crossed with up) minus HalfWidth. Both gaps must be within Range.
                if (target.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var deltaCenterToCenter = Owner.WorldPosition - target.WorldPosition;

                    var projOnDir = Math.Abs(deltaCenterToCenter.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;
                    var right = Vector3D.CrossProduct(target.Direction, new Vector3D(0, 1, 0)).Unit();
                    var projRight = Math.Abs(deltaCenterToCenter.ScalarProject(right)) - target.Stats.HalfWidth;

                    rangeFilter = projOnDir <= Stats.Range && projRight < Stats.Range;
                }
                else
                {
                    // Subtracts the squares of both radii from the squared center distance.
                    // Example: centers 5 apart with radii 1 and 1 give 25 - 1 - 1 = 23, which is
                    // in range when Range is 5 (RangeSquared 25).
                    float lenSq = (target.WorldPosition - Owner.WorldPosition).LengthSquare - ownerCollisionRadius * ownerCollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    rangeFilter = lenSq <= RangeSquared;
                }

                // A CosArc of -1 turns the facing check off. The threshold is scaled by the offset's
                // length, so only the angle matters.
                var toTarget = target.WorldPosition - Owner.WorldPosition;
                var arcFilter = Stats.CosArc == -1 || Vector3D.Dot(Owner.Direction, toTarget) >= Stats.CosArc * Math.Sqrt(toTarget.LengthSquare);

                if (filterSelf && laneFilter && invisibleFilter && rangeFilter && arcFilter)
                    Targets.Add(target);
            }

            // sort targets
            Targets.Sort(_sorter);

            // The returned list is Targets itself, already sorted by the sorter.
            return Targets;
        }

        public void Enter()
        {
            // The cooldown is timed from the start of a cycle, not its end. Enter resets the hit
            // index but keeps whatever Targets the last search left.
            _cooldownStartTime = Match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // At the end of a cycle the skill restarts only if the cooldown has passed and a fresh
            // search finds targets. Otherwise it hands control to the owner's next state.
            if (_currentCycleTime >= Stats.CycleLength)
            {
                if (CanExecute())
                {
                    FindTargets();
                    if (Targets.Count > 0)
                    {
                        // Enter sets _currentCycleTime back to 0, so the hit check below already
                        // runs against the new cycle in this same frame.
                        Enter();
                    }
                    else
                    {
                        Owner.GotoNextState();
                    }
                }
                else
                {
                    Owner.GotoNextState();
                }
            }

            // Hit entries are fractions of CycleLength. Example: Hits[0] = 0.5 with CycleLength 2
            // fires once the cycle passes 1s. Each Shoot advances _nextHitIndex, so one pass of
            // the loop below can consume up to MaxUses hit entries.
            if (_nextHitIndex < Stats.Hits.Count && _currentCycleTime > Stats.Hits[_nextHitIndex]*Stats.CycleLength)
            {
                // deal damage
                for(int i = 0; i < Stats.MaxUses; i++)
                    Shoot();
            }
        }

        protected virtual void Shoot()
        {
            // With no targets this returns before advancing _nextHitIndex, so the pending hit
            // stays pending.
            if (Targets == null || Targets.Count == 0)
                return;

            Match.SpawnById(
                Owner,
                Index,
                Stats.SpawnType,
                Stats.SpawnId,
                Owner.LaneIndex,
                new List<IHero> { Targets[0] },
                new Vector3D());

            // The front target is dropped once the remaining uses no longer exceed the remaining
            // targets. Example: MaxUses 3 and two targets A, B. Shot 1 keeps A (3-0=3 > 2), shot 2
            // drops A (3-1=2 ≤ 2), shot 3 hits B and drops it (3-2=1 ≤ 1).
            if (Stats.MaxUses - _nextHitIndex <= Targets.Count)
            {
                Targets.RemoveAt(0);
            }

            ++_nextHitIndex;
        }


        public void Exit()
        {
        }

        /// <summary>
        /// Clears references after use. Any later call that reads Owner, Stats or Match would find
        /// them null.
        /// </summary>
        public void Destroy()
        {
            Owner = null;
            Stats = null;
            Match = null;
            Targets.Clear();
        }
    }
}
