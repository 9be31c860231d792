using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    /// <summary>
    /// Range attack skill. Deals damage to heroes in range of attack.
    /// </summary>
    public class Range : ISkill
    {
        #region Variables

		/// <summary>
		/// Skill index.
		/// </summary>
        protected byte Index;
        /// <summary>
        /// Skill stats.
        /// </summary>
        protected HeroSkillStats Stats;
        /// <summary>
        /// Skill owner;
        /// </summary>
        protected IHero Owner;
        /// <summary>
        /// Match where the skill is taking place.
        /// </summary>
        protected Match Match;

        /// <summary>
        /// Squared Range of the skill. Used to make faster calculations.
        /// </summary>
        protected float RangeSquared;

        /// <summary>
        /// List of possible targets.
        /// </summary>
        protected readonly List<IHero> Targets = new List<IHero>();

        /// <summary>
        /// Current cycle time.
        /// </summary>
        protected float CurrentCycleTime = 0;
        /// <summary>
        /// Delta time in seconds from the start of the battle that this skill last executed.
        /// </summary>
        private float _cooldownStartTime = 0;
        /// <summary>
        /// Next hit index.
        /// </summary>
        protected int NextHitIndex = 0;

        /// <summary>
        /// Comparer used to sort hero list.
        /// </summary>
        protected HeroSort _sorter;

        #endregion Variables

        #region ISkill implementation

        /// <summary>
        /// Setups this skill.
        /// </summary>
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            Index = index;
            Stats = stats;
            Owner = owner;
            Match = owner.Match;
            // Squaring once here lets the circle test compare squared distances without a square
            // root on every candidate each tick.
            RangeSquared = Stats.Range * Stats.Range;
            // Starting at float.MinValue makes the elapsed time huge, so the first cast is never
            // blocked by the cooldown.
            _cooldownStartTime = float.MinValue;

            _sorter = new HeroSort() {Owner = owner, Cond = BattleSortCondition.PriorityDistance};
        }

        /// <summary>
        /// Checks if the skill reached the time to be cast again
        /// </summary>
        public bool CanExecute()
        {
            // Strictly greater: a cooldown of zero still needs some time to pass after Enter
            // before the skill may fire again.
            return (Match.GetTimeSinceBattleStart() - _cooldownStartTime) > Stats.Cooldown;
        }

		/// <summary>
		/// Execute the skill and get a list of targets where the skill can be used against
		/// </summary>
		public virtual bool WantsExecute()
		{
			FindTargets();
		    // Targets is already sorted, so index 0 is the first target by the sorter's priority
		    // and distance order.
		    if (Targets.Count > 0 && !Stats.WontAffectOwnerRotation)
            {
                Owner.Direction = (Targets[0].WorldPosition - Owner.WorldPosition).Unit();
            }
            return Targets.Count > 0;
		}

		/// <summary>
		/// Find targets using the target filter.
		/// </summary>
		public virtual List<IHero> FindTargets()
		{
            Targets.Clear();
            // Filter targets
            for (int i = 0; i < Match.ActiveHeroes.Count; i++)
            {
                IHero hero = Match.ActiveHeroes[i];
                bool basicChecks = (
                    Stats.TargetType == BattleTargetFilter.None
                    || (
                        hero == Owner && Stats.TargetType == BattleTargetFilter.Self
                    )
                    || (
                        hero.PlayerIndex == Owner.PlayerIndex &&
                        hero.UniqueId != Owner.UniqueId &&
                        Stats.TargetType == BattleTargetFilter.Ally
                    )
                    || (
                        hero.TeamIndex == Owner.TeamIndex &&
                        hero.UniqueId != Owner.UniqueId &&
                        Stats.TargetType == BattleTargetFilter.Team
                    )
                    || (
                        hero.TeamIndex != Owner.TeamIndex &&
                        Stats.TargetType == BattleTargetFilter.Enemy
                    )
                );
                // A hero whose lane index equals the map's lane count passes the lane filter
                // whatever the skill's lane setting.
                bool laneChecks = (
                    hero.Stats.NoLaneCheck
                    || Stats.LaneFilterType == BattleTargetLaneFilter.None
                    || (
                        hero.LaneIndex == Owner.LaneIndex
                        && Stats.LaneFilterType == BattleTargetLaneFilter.Same
                    )
                    || (
                        hero.LaneIndex != Owner.LaneIndex
                        && Stats.LaneFilterType == BattleTargetLaneFilter.Different
                    )
                    || hero.LaneIndex == Owner.Match.Map.LaneCount
                );
                // Unblockable ignores invisibility. A visible hero passes unless the attack is
                // Artifact. An invisible hero passes only if its invisibility flags do not cover
                // every flag of the attack type.
                bool invisibilityChecks = (
                    Stats.Type == BattleAttackType.Unblockable
                    || (
                        hero.CurrentInvisibility == BattleAttackType.None
                        && Stats.Type != BattleAttackType.Artifact
                    )
                    || (
                        hero.CurrentInvisibility != BattleAttackType.None
                        && (hero.CurrentInvisibility & Stats.Type) != Stats.Type
                    )
                );
				
				bool rangeChecks = false;
                if (hero.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    Vector3D diff = Owner.WorldPosition - hero.WorldPosition;
                    // Rectangle heroes are tested in their own frame: distance along their facing,
                    // minus CollisionRadius, must be within Range.
                    float lLength =
                        Math.Abs(diff.ScalarProject(hero.Direction)) -
                        (hero.Stats.CollisionRadius);
                    // The facing crossed with world up gives the sideways axis; the distance along
                    // it, minus HalfWidth, must be strictly under Range.
                    Vector3D nHero = (Vector3D.CrossProduct(hero.Direction,
                        new Vector3D(0.0f, 1.0f, 0.0f))).Unit();

                    float wLenth =
                        Math.Abs(diff.ScalarProject(nHero)) -
                        (hero.Stats.HalfWidth);
                    rangeChecks =
                        lLength <= Stats.Range
                        && wLenth < Stats.Range;
                }
                else
                {
                    // Both radii are subtracted as squares, not as a summed distance. For example,
                    // centers 10 apart with radii 3 and 4 give 100 - 9 - 16 = 75, compared against
                    // the squared Range.
                    float distSquared =
                        (hero.WorldPosition - Owner.WorldPosition).LengthSquare -
                        (Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius) -
                        (hero.Stats.CollisionRadius * hero.Stats.CollisionRadius);
                    rangeChecks = distSquared <= RangeSquared;
                }
                // A CosArc of -1 means no arc limit. Otherwise the target must lie within the arc
                // around the owner's facing; for example, 0.5 allows up to 60 degrees either side.
                bool arcChecks = Stats.CosArc == -1 || Vector3D.Dot(Owner.Direction, (hero.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;
                if (basicChecks && laneChecks && invisibilityChecks && rangeChecks && arcChecks)
                    Targets.Add(hero);
            }
            // Sorting on every search keeps Targets[0] as the preferred target for the facing and
            // spawn code.
            Targets.Sort(_sorter);
            return Targets;
		}

        /// <summary>
        /// Enter this skill state. Used to setup the state where the skill is used.
        /// </summary>
        public void Enter()
        {
			// The cooldown is counted from when the cast state is entered, not from when the hit
			// lands.
			_cooldownStartTime = Match.GetTimeSinceBattleStart();
            CurrentCycleTime = 0.0f;
            NextHitIndex = 0;
        }

		/// <summary>
		/// Simulates the skill.
		/// </summary>
		public virtual void Simulate(float deltaTime)
		{
            CurrentCycleTime += deltaTime;
            if (CurrentCycleTime >= Stats.CycleLength)
            {
                // The state change is requested first, but a hit due this same tick still fires
                // below.
                Owner.GotoNextState();
            }
            // Hit times are fractions of CycleLength. For example, 0.5 with a 2 second cycle fires
            // after 1 second. At most one hit fires per tick.
            if (NextHitIndex < Stats.Hits.Count && CurrentCycleTime > Stats.Hits[NextHitIndex] * Stats.CycleLength)
            {
                // Targets are searched again at hit time, because they may have moved or died
                // since WantsExecute.
                FindTargets();
                NextHitIndex++;
                Shoot();
            }
		}

        /// <summary>
        /// Logic for actually doing the cast
        /// </summary>
        protected virtual void Shoot()
        {
            if (Targets.Count > 0 && !Stats.WontAffectOwnerRotation)
            {
                Owner.IsDirty = true;
                Owner.Direction = (Targets[0].WorldPosition - Owner.WorldPosition).Unit();
            }
            switch (Stats.SpawnType)
            {
                case BattleSpawnType.Hero:
                    IHero copy = Match.SpawnHeroById(Owner.PlayerIndex, Stats.SpawnId, Owner.LaneIndex, false, 0, Owner.WorldPosition, Owner);
                    // The spawned copy is moved to the owner's lane position along its path.
                    copy.SetPosition(Owner.LanePosition);
                    break;
                default:
                    Match.SpawnById(Owner, Index, Stats.SpawnType, Stats.SpawnId, Owner.LaneIndex, Targets);
                    break;
            }

        }

        /// <summary>
        /// Exit this state.
        /// </summary>
        public virtual void Exit()
        {            
            
		}

		/// <summary>
		/// Destroys this skill. Use it to destroy and free references used by this skill.
		/// </summary>
		public void Destroy()
		{
			Owner = null;
			Stats = null;
			Match = null;
            Targets.Clear();
		}

        #endregion ISkill implementation
    }
}
