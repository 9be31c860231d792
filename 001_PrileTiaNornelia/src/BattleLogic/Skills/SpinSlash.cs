/*
 * Performs a timed spinning slash for a Guanyu2 owner. It starts only when an eligible hero is
 * near. Then, at each hit point of a cycle shortened by attack speed, it hits every eligible hero
 * in range and arc. During the slash the owner's effect invisibility is All. Exit restores it from
 * the stats and records the time in OmniSlashDelay. Finishing the cycle adds energy.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    using System;
    using Heroes;
    using Newtonsoft.Json;
    using Domain;
    using Domain.HeroInfo;
    using Domain.Enum;
    using Vector3D = Domain.Vector3D;
    using Utilities = Util.Utilities;

    public class SpinSlashExtraInfo
    {
        public int ChargeAmount;
    }

    public class SpinSlash : ISkill
    {
        protected Guanyu2        Owner;
        protected HeroSkillStats Stats;

        protected IHero Target;

        private float _cooldownStartTime;
        private int   _nextHitIndex;
        private float _cycleLenght;
        private float _currentCycleTime;

        private SpinSlashExtraInfo _extra;
        private byte               _index;
        
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            // The owner must be a Guanyu2; with `as`, any other hero leaves Owner null.
            Owner = owner as Guanyu2;
            this.Stats = stats;
            this._index = index;
            _cooldownStartTime = Single.MinValue;

            // Higher attack speed shortens the cycle: CycleLength 1.2 with a multiplier of 1.5
            // gives 0.8.
            _cycleLenght = stats.CycleLength / owner.AttackSpeedMuliplier;
            
            if (Stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<SpinSlashExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
        }

        public bool CanExecute()
        {
            // Lane positions of 0.99999 or more count as the lane's end, where the slash is not
            // started.
            bool beforeHalf = Owner.LanePosition < 0.99999f;
            return Owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime > Stats.Cooldown && beforeHalf;
        }

        public bool WantsExecute()
        {
            // Target is used only for this check; the hits go to every valid hero.
            FindTargets();
            return Target != null;
        }

        public void FindTargets()
        {
            // The previous target is cleared so that a stale one cannot keep the skill wanting to
            // run. The first valid hero in ActiveHeroes order then wins.
            if (Target != null)
                Target = null;
            
            var heroes = Owner.Match.ActiveHeroes;
            
            for (var i = 0; i < heroes.Count; i++)
            {
                var hero = heroes[i];
                if (IsValidTarget(hero, this.Stats.Range))
                {
                    Target = hero;
                    return;
                }
            }
        }


        protected  bool IsValidTarget(IHero other, float range)
        {
            // Ally and Team both exclude the owner by UniqueId; only Self matches the owner
            // itself.
            var matchesTarget = Stats.TargetType != BattleTargetFilter.None
                                && (other == Owner && Stats.TargetType == BattleTargetFilter.Self ||
                                    other.PlayerIndex == Owner.PlayerIndex &&
                                    other.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Ally ||
                                    other.TeamIndex == Owner.TeamIndex && other.UniqueId != Owner.UniqueId &&
                                    Stats.TargetType == BattleTargetFilter.Team
                                    || other.TeamIndex != Owner.TeamIndex &&
                                    Stats.TargetType == BattleTargetFilter.Enemy);

            // NoLaneCheck on the target skips lane filtering. Otherwise a None lane filter rejects
            // everyone.
            var matchesLane = other.Stats.NoLaneCheck || this.Stats.LaneFilterType != BattleTargetLaneFilter.None
                              && (other.LaneIndex            == this.Owner.LaneIndex &&
                                  this.Stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                                  other.LaneIndex != this.Owner.LaneIndex &&
                                  this.Stats.LaneFilterType == BattleTargetLaneFilter.Different);
            
            // A target without invisibility can be hit by any attack type except Artifact. An
            // invisible target blocks only when its mask holds every bit of the attack type.
            var matchesObstacle = other.CurrentInvisibility == 0 && this.Stats.Type != BattleAttackType.Artifact || other.CurrentInvisibility != 0 && (other.CurrentInvisibility & this.Stats.Type) != this.Stats.Type;

            // The cheap filters run first, so the vector math below runs only for candidates.
            if (!matchesLane || !matchesObstacle || !matchesTarget || other.WantsRemove)
                return false;

            // The offset is normalized, so the arc test does not depend on distance. A CosArc of
            // -1 accepts any direction.
            var inArc = this.Stats.CosArc == -1 || Vector3D.Dot(this.Owner.Direction, (other.WorldPosition - this.Owner.WorldPosition).Unit()) >= this.Stats.CosArc;

            var inRange = false;
            
            // For rectangles, the distance along the target's facing less CollisionRadius must be
            // at most range, and the distance across it less HalfWidth must be under range.
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                //Find the distance vector
                Vector3D posDiff = this.Owner.WorldPosition - other.WorldPosition;

                //The first axis is the direction of the rectangle
                var w = Math.Abs(posDiff.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;

                var inFirstRange  = w <= range;

                var perpVec = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                
                var h = Math.Abs(posDiff.ScalarProject(perpVec)) - other.Stats.HalfWidth;

                var inSecondRange = h < range;
                
                inRange = inFirstRange && inSecondRange;
            }
            else
            {
                // Each radius is subtracted squared: a distance of 5 with radii 1 and 1 leaves 23,
                // which is compared with range squared.
                var dist = (other.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                
                inRange = dist <= range * range;
            }

            return inArc && inRange;
        }

        public void Enter()
        {
            _cooldownStartTime = Owner.Match.GetTimeSinceBattleStart();
            _currentCycleTime  = 0;
            _nextHitIndex      = 0;
            // Recomputed here so that attack-speed changes made since Setup apply to this cast.
            _cycleLenght       = Stats.CycleLength / Owner.AttackSpeedMuliplier;
            // All holds for the length of the slash and is replaced in Exit.
            Owner.CurrentEffectInvisibility = BattleSkillEffectType.All;
        }

        public void Simulate(float deltaTime)
        {
            this._currentCycleTime += deltaTime;
            // Because of the else-if, the ending tick adds ChargeAmount energy and moves on
            // without hitting. At most one hit point fires per tick.
            if (this._currentCycleTime >= this._cycleLenght)
            {
                Owner.Energy += _extra.ChargeAmount;
                this.Owner.GotoNextState();
            }
            else if (this._nextHitIndex < Stats.Hits.Count && _currentCycleTime > Stats.Hits[_nextHitIndex] * _cycleLenght)
            {
                this._nextHitIndex++;

                var heroes = this.Owner.Match.ActiveHeroes;

                for (var i = 0; i < heroes.Count; i++)
                {
                    var hero = heroes[i];
                    if (this.IsValidTarget(hero, this.Stats.Range))
                    {
                        hero.PreHit(Owner, this._index, this.Stats);
                        hero.OnHit(Owner, this._index, this.Stats);
                    }
                }
            }
        }

        public void Exit()
        {
            Owner.OmniSlashDelay = Owner.Match.GetTimeSinceBattleStart();
            Owner.CurrentEffectInvisibility = this.Stats.OwnerEffectImmunity;
        }

        public void Destroy()
        {
            Owner = null;
            Stats = null;
            Target = null;
        }
    }
}
