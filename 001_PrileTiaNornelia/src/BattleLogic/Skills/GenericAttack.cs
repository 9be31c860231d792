/*
 * Standard attack skill: it decides when a hero attacks, picks its targets and delivers hits at
 * set points in an attack cycle. CanExecute checks liveness, cooldown and the use limit.
 * WantsExecute collects sorted targets through FindTargets, which filters Match.ActiveHeroes.
 * Enter starts the cooldown, counts the use, fixes the cycle length and calls PreHit on each
 * target. Simulate then fires one hit per fraction listed in Stats.Hits and ends the state when
 * the cycle is over or no target is left.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class GenericAttack : ISkill
    {
        protected HeroSkillStats Stats;
        protected IHero Owner;
        protected Match Match;
        /// <summary>
        /// Kept squared so the circular range test needs no square root.
        /// </summary>
        protected float RangeSquared;
        private float _cooldownStartTime;
        private float _currentCycleTime;
        private byte _index;
        private int _nextHitIndex;
        private float _cycleLenght = 0;
        private int _useCount = 0;
        protected readonly List<IHero> Targets = new List<IHero>();
        protected readonly HeroSort Sorter = new HeroSort();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            this._index = index;
            this.Stats = stats;
            this.Owner = owner;
            this.Match = owner.Match;
            this.RangeSquared = Stats.Range * Stats.Range;
            // float.MinValue makes the first cooldown check in CanExecute pass at once.
            this._cooldownStartTime = float.MinValue;

            Sorter.Owner = owner;
            Sorter.Cond = BattleSortCondition.PriorityDistance;

            // The cycle shortens as attack speed rises: 2 s at multiplier 2 gives 1 s. Enter
            // recomputes it, so later speed changes still take effect.
            this._cycleLenght = (stats.CycleLength / owner.AttackSpeedMuliplier);
        }

        public bool CanExecute()
        {
            // A MaxUses of 0 means unlimited uses.
            return Owner.CurrentState != HeroStatus.Dead && Owner.Health > 0 && Match.GetTimeSinceBattleStart() - _cooldownStartTime > Stats.Cooldown && (Stats.MaxUses == 0 || _useCount < Stats.MaxUses);
        }

        public virtual bool WantsExecute()
        {
            FindTargets();
            if (Targets.Count > 0)
                return true;

            return false;
        }

        public virtual List<IHero> FindTargets()
        {
            Targets.Clear();

            for (int i = 0; i < Match.ActiveHeroes.Count; i++)
            {
                IHero other = Match.ActiveHeroes[i];
                if (IsActiveTarget(other) && IsValidTarget(other))
                    Targets.Add(Match.ActiveHeroes[i]);
            }
            // Sorted with the PriorityDistance condition set in Setup, so callers receive targets
            // in that order.
            Targets.Sort(Sorter);

            return Targets;
        }

        protected bool IsValidTarget(IHero other)
        {
            
            // Self compares references; Ally requires the same player and Team the same team, both
            // excluding the owner by UniqueId; Enemy accepts any other team.
            bool targetType = Stats.TargetType == BattleTargetFilter.Any ||
                            (other == Owner && Stats.TargetType == BattleTargetFilter.Self) ||
                            (other.PlayerIndex == Owner.PlayerIndex && other.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Ally)||
                            (other.TeamIndex == Owner.TeamIndex  && other.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Team )||
                            (other.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy);
            
            // NoLaneCheck on the target overrides the skill's lane filter.
            bool lane = other.Stats.NoLaneCheck || 
                        Stats.LaneFilterType == BattleTargetLaneFilter.Any ||
                        (other.LaneIndex == Owner.LaneIndex && this.Stats.LaneFilterType == BattleTargetLaneFilter.Same) || 
                        (other.LaneIndex != Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Different);
            
            
            // A target counts as visible when it has no invisibility and the attack is not an
            // Artifact, or when its invisibility flags do not cover every bit of this attack type.
            bool invisible = (other.CurrentInvisibility == 0 && Stats.Type != BattleAttackType.Artifact) || (other.CurrentInvisibility != 0 && (other.CurrentInvisibility & Stats.Type) != Stats.Type);


            if (!targetType || !lane || !invisible || other.WantsRemove)
                return false;

            // CosArc of -1 turns the arc check off. The cosine is scaled by the offset length, so
            // the test does not depend on distance.
            Vector3D offset = other.WorldPosition - Owner.WorldPosition;
            bool validArc = Stats.CosArc == -1 || Vector3D.Dot(Owner.Direction, offset) >= Stats.CosArc * (float)Math.Sqrt(offset.LengthSquare);

            bool validRange = false;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                Vector3D toOther = Owner.WorldPosition - other.WorldPosition;
                // For rectangles the distance is measured along the target's facing axis minus
                // CollisionRadius and across it minus HalfWidth; both must be within Range.
                float distToRight = Math.Abs(toOther.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                Vector3D right = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                float distToUp = Math.Abs(toOther.ScalarProject(right)) - other.Stats.HalfWidth;
                validRange = distToRight <= Stats.Range && distToUp < Stats.Range;
            }
            else
            {
                // Both squared radii are subtracted from the squared centre distance: radii 1 and
                // 1 with centres 5 apart give 25-1-1=23, which is tested against Range squared.
                float distSquared = (other.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                validRange = distSquared <= RangeSquared;
            }
            return validArc && validRange;
        }
        
        protected bool IsActiveTarget(IHero other)
        {
            return other != null && other.Health > 0 && other.CurrentState != HeroStatus.Dead;
        }
        
        public void Enter()
        {
            this._cooldownStartTime = Match.GetTimeSinceBattleStart();
            this._currentCycleTime = 0;
            this._nextHitIndex = 0;
            _useCount++;

            // PreHit receives the unscaled cycle length times the first hit fraction: 2 s with a
            // first hit at 0.5 gives 1 s.
            float sendAttackSpeed = Stats.CycleLength;
            this._cycleLenght = (Stats.CycleLength / Owner.AttackSpeedMuliplier);

            if (Stats.Hits.Count > 0)
                sendAttackSpeed *= Stats.Hits[0];

            foreach (IHero target in Targets)
            {
                target.PreHit(Owner, _index, Stats, sendAttackSpeed);
            }
        }

        public void Simulate(float deltaTime)
        {
            this._currentCycleTime += deltaTime;
            // Reaching the cycle length ends the attack state, but the hit check below still runs
            // on this tick.
            if (this._currentCycleTime >= this._cycleLenght)
            {
                Owner.GotoNextState();
            }

            // Hits holds fractions of the cycle. At most one hit fires per tick, and targets are
            // searched again so each hit uses current positions.
            if (this._nextHitIndex < this.Stats.Hits.Count && this._currentCycleTime  > this.Stats.Hits[this._nextHitIndex]*this._cycleLenght)
            {
                this._nextHitIndex++;
                FindTargets();

                bool hitAny = false;
                foreach (IHero hero in Targets)
                {

                    if (IsActiveTarget(hero))
                    {
                        hitAny = true;
                        hero.OnHit(Owner, _index, Stats);    
                    }
                }

                // With no live target left, the cycle is cut short: time jumps to its end and the
                // owner moves to its next state.
                if (!hitAny)
                {
                    _currentCycleTime = _cycleLenght;
                    Targets.Clear();
                    Owner.GotoNextState();
                }
            }
        }

        public void Exit()
        {
            
        }


        public void Destroy()
        {
            // Clears all references, so Setup must run again before any other method is used.
            this.Owner = null;
            this.Stats = null;
            this.Match = null;
            this.Targets.Clear();
        }
    }
}
