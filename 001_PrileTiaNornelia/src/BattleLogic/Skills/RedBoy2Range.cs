/*
 * Fires projectiles at the best-ranked targets around the owner, and starts a new cycle each time
 * one ends while the cooldown allows and targets remain. FindTargets filters the active heroes by
 * target type, lane, visibility, range and facing arc, then sorts them by priority and distance
 * into the shared Targets list. WantsExecute and the cycle end in Simulate both refill that list.
 * At each hit time, Shoot spawns MaxUses projectiles at evenly spaced angles and hands targets out
 * from the front of the list.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    internal class RedBoy2Range : ISkill
    {
        protected byte Index;
        protected HeroSkillStats Stats;
        protected IHero Owner;
        protected Match Match;

        /// <summary>
        /// Shared by FindTargets, Simulate and Shoot. Shoot removes entries from the front, and
        /// Simulate does not refill the list between hits of one cycle, so once it is empty the
        /// later hit times in that cycle spawn nothing.
        /// </summary>
        protected readonly List<IHero> Targets = new List<IHero>();
        protected float RangeSquared;

        private float _cooldownStartTime;
        private float _currentCycleTime;
        private int _nextHitIndex;


        private HeroSort _sorter;


        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            Index = index;
            Stats = stats;
            Owner = owner;
            Match = owner.Match;
            RangeSquared = Stats.Range*Stats.Range;
            // Starting at float.MinValue makes the first CanExecute pass before Enter has ever
            // run.
            _cooldownStartTime = float.MinValue;

            _sorter = new HeroSort();
            _sorter.Owner = owner;
            _sorter.Cond = BattleSortCondition.PriorityDistance;
        }

        public bool CanExecute()
        {
            return Match.GetTimeSinceBattleStart() - _cooldownStartTime > Stats.Cooldown;
        }

        public bool WantsExecute()
        {
            FindTargets();
            return Targets.Count > 0;
        }

        public List<IHero> FindTargets()
        {
            Targets.Clear();
            for (var i = 0; i < Match.ActiveHeroes.Count; i++)
            {
                var item = Match.ActiveHeroes[i];
                // Ally and Team both exclude the owner here, through the UniqueId check.
                var sameTeam = (Stats.TargetType == BattleTargetFilter.Any ||
                                item == Owner && Stats.TargetType == BattleTargetFilter.Self ||
                                item.PlayerIndex == Owner.PlayerIndex && item.UniqueId != Owner.UniqueId &&
                                Stats.TargetType == BattleTargetFilter.Ally ||
                                item.TeamIndex == Owner.TeamIndex && item.UniqueId != Owner.UniqueId &&
                                Stats.TargetType == BattleTargetFilter.Team ||
                                item.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy);

                var sameLane = (item.Stats.NoLaneCheck ||
                                (Stats.LaneFilterType == BattleTargetLaneFilter.Any ||
                                 (item.LaneIndex == Owner.LaneIndex &&
                                  Stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                 (item.LaneIndex != Owner.LaneIndex &&
                                  Stats.LaneFilterType == BattleTargetLaneFilter.Different)));

                // Unblockable attacks see every hero. A hero with Default invisibility is visible
                // to every type except Artifact. Any other hero is visible unless its invisibility
                // flags include every flag of the skill type.
                var invisible = (Stats.Type == BattleAttackType.Unblockable ||
                                 (item.CurrentInvisibility == BattleAttackType.Default &&
                                  Stats.Type != BattleAttackType.Artifact) ||
                                 (item.CurrentInvisibility != BattleAttackType.Default &&
                                  ((item.CurrentInvisibility & Stats.Type) != Stats.Type)));

                var inRange = false;
                if (item.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var deltaPos = Owner.WorldPosition - item.WorldPosition;
                    var lengthDelta = System.Math.Abs(deltaPos.ScalarProject(item.Direction)) -
                                      item.Stats.CollisionRadius;
                    var widthDir = Vector3D.CrossProduct(item.Direction, new Vector3D(0, 1, 0)).Unit();
                    var widthDelta = System.Math.Abs(deltaPos.ScalarProject(widthDir)) - item.Stats.HalfWidth;
                    inRange = lengthDelta <= Stats.Range && widthDelta < Stats.Range;
                }
                else
                {
                    var lengthSqr = (item.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius*Owner.Stats.CollisionRadius - item.Stats.CollisionRadius*item.Stats.CollisionRadius;
                    inRange = lengthSqr <= RangeSquared;
                }

                // A CosArc of -1 turns off the arc test. Otherwise the cosine between the owner's
                // facing and the normalised offset must reach CosArc; for example, 0.5 allows 60
                // degrees to either side.
                var arc = (Stats.CosArc == -1.0f ||
                           Vector3D.Dot(Owner.Direction, (item.WorldPosition - Owner.WorldPosition).Unit()) >=
                           Stats.CosArc);

                if (sameTeam && sameLane && invisible && inRange && arc)
                    Targets.Add(item);
            }

            // Sorted by the priority-then-distance sorter built in Setup, so Targets[0] is the
            // preferred target.
            Targets.Sort(_sorter);
            return Targets;
        }

        public void Enter()
        {
            _cooldownStartTime = Match.GetTimeSinceBattleStart();
            _currentCycleTime = 0f;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // At the end of a cycle the skill restarts itself through Enter when the cooldown has
            // passed and targets exist. Enter resets the cycle time and hit index and restarts the
            // cooldown. Otherwise the owner moves to its next state, and the hit check below still
            // runs on this tick.
            if (_currentCycleTime >= Stats.CycleLength)
            {
                if (CanExecute())
                {
                    FindTargets();
                    if (Targets.Count > 0)
                    {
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

            if (_nextHitIndex < Stats.Hits.Count && _currentCycleTime > Stats.Hits[_nextHitIndex]*Stats.CycleLength)
            {
                // Shoot increments _nextHitIndex on every call, so the index is set afterwards
                // to advance by exactly one entry per hit time.
                var hitIndex = _nextHitIndex;
                // Shoot is called MaxUses times per hit, so here MaxUses sets the number of
                // projectiles in each volley.
                for(int i = 0; i < Stats.MaxUses; i++)
                    Shoot(i);
                _nextHitIndex = hitIndex + 1;
            }
        }

        protected virtual void Shoot(int i)
        {
            if (Targets.Count == 0) return;

                // Spreads the shots evenly over 360; with MaxUses 4, i from 0 to 3 gives 0, 90,
                // 180 and 270 as the vector's first component.
                float angle = 360f/Stats.MaxUses*i;
                Match.SpawnById(Owner, Index, Stats.SpawnType, Stats.SpawnId, Owner.LaneIndex, new List<IHero>() {Targets[0]}, new Vector3D(angle, 0, 0));

                // The front target is removed once the shots left no longer exceed the targets
                // left, so surplus shots go to the best target first. For example, MaxUses 3 with
                // targets A and B: i=0 shoots A and keeps it (3 > 2), i=1 shoots A and removes it
                // (2 ≤ 2), and i=2 shoots B and removes it (1 ≤ 1).
                if (Stats.MaxUses - i <= Targets.Count)
                {
                    Targets.RemoveAt(0);
                }
            
            _nextHitIndex++;
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            Owner = null;
            Stats = null;
            Match = null;
            Targets.Clear();
        }
    }
}
