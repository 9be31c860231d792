/*
 * A ranged skill that chooses targets and spawns entities on timed hits. FindTargets keeps each
 * active hero that passes five tests: target type, lane, invisibility, range and arc. It then
 * sorts them, and Simulate calls it again at each hit. Each hit may first make an extra spawn
 * described by the Extra config, then the skill's main spawn. Both go in the lane of the first
 * sorted target. Between Enter and Exit a state-change handler restarts the cooldown, but only
 * until the first hit of the cast fires.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    /// <summary>
    /// Filled in Setup from stats.Extra. NumberSpawn caps the extra spawns, and -1 removes the cap.
    /// SpawnOffSet is a distance along the spawned hero's facing.
    /// </summary>
    public class Zhubajie2ExtraInfo
    {
        public float SpawnOffSet;
        public BattleSpawnType SpawnType;
        public int SpawnId;
        public int NumberSpawn;
    }

	/// <summary>
	/// Range attack skill. Deals damage to heroes in range of attack.
	/// </summary>
	public class Zhubajie2Range : ISkill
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
        /// Delta time in seconds from the start of the battle that this skill last executed.
        /// </summary>
        private float _cooldownStartTime = 0;
        /// <summary>
        /// Current cycle time.
        /// </summary>
        private float _currentCycleTime = 0;
        /// <summary>
        /// Next hit index.
        /// </summary>
        private int _nextHitIndex = 0;
        /// <summary>
        /// Comparer used to sort hero list.
        /// </summary>
        protected HeroSort _sorter;
        /// <summary>
        /// Extra info of this skill.
        /// </summary>
        private Zhubajie2ExtraInfo _extra;
        /// <summary>
        /// Current spawn index.
        /// </summary>
        private int _currentSpawnIndex = 0;
        /// <summary>
        /// True once a hit has fired in the current cast; Exit resets it. While it is false,
        /// _onStateChange restarts the cooldown.
        /// </summary>
        private bool isOnHit = false;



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
            // Compared with squared distances in the circle range test, which avoids a square
            // root.
            RangeSquared = Stats.Range * Stats.Range;
            // float.MinValue makes the first CanExecute pass as soon as the cooldown comparison
            // runs.
            _cooldownStartTime = float.MinValue;

            _sorter = new HeroSort() {Owner = owner, Cond = BattleSortCondition.PriorityDistance};

            if (stats.Extra != null) {
                // A JSON round trip maps whatever object Extra holds onto the typed class by
                // member name. When Extra is null, _extra stays null and ExtendSpawn does nothing.
                _extra = Newtonsoft.Json.JsonConvert.DeserializeObject<Zhubajie2ExtraInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(stats.Extra));
            }
        }

        /// <summary>
        /// Checks if the skill reached the time to be cast again
        /// </summary>
        public bool CanExecute()
        {
            return (Match.GetTimeSinceBattleStart() - _cooldownStartTime) > Stats.Cooldown;
        }

		/// <summary>
		/// Execute the skill and get a list of targets where the skill can be used against
		/// </summary>
		public bool WantsExecute()
		{
			// This call has side effects: it refills the shared Targets list and turns the owner
			// to face the first target.
			FindTargets();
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
                // None accepts every hero, the owner included. Self accepts only the owner. Ally
                // means the same player, and Team the same team, both excluding the owner by
                // UniqueId. Enemy means any other team.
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
                // A hero passes if it opts out with NoLaneCheck, if the filter is None or the lane
                // relation matches it, or if its LaneIndex equals LaneCount, whatever the filter.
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
                // Unblockable always passes. A visible hero passes unless the attack is Artifact.
                // An invisible hero is excluded when its invisibility flags include every bit of
                // the attack type.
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
                // Rectangles are measured in the hero's own frame. Along its facing,
                // CollisionRadius acts as the half length. Across its facing, found by a cross
                // product with the up axis, HalfWidth is used. The owner's radius is not
                // subtracted here.
                if (hero.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    Vector3D diff = Owner.WorldPosition - hero.WorldPosition;
                    float lLength =
                        Math.Abs(diff.ScalarProject(hero.Direction)) -
                        (hero.Stats.CollisionRadius);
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
                    // Both squared radii are subtracted: distance 10 with radii 1 and 2 gives 100
                    // - 1 - 4 = 95, which passes Range 10 (100) but fails Range 9 (81).
                    float distSquared =
                        (hero.WorldPosition - Owner.WorldPosition).LengthSquare -
                        (Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius) -
                        (hero.Stats.CollisionRadius * hero.Stats.CollisionRadius);
                    rangeChecks = distSquared <= RangeSquared;
                }
                // CosArc -1 accepts every direction. Otherwise the cosine of the angle between the
                // owner's facing and the direction to the hero must reach CosArc; 0.5 allows 60
                // degrees to each side.
                bool arcChecks = Stats.CosArc == -1 || Vector3D.Dot(Owner.Direction, (hero.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;
                if (basicChecks && laneChecks && invisibilityChecks && rangeChecks && arcChecks)
                    Targets.Add(hero);
            }
            // Sorted in place, and the returned list is the Targets field itself, so a later call
            // refills what callers hold.
            Targets.Sort(_sorter);
            return Targets;
		}

        /// <summary>
        /// Enter this skill state. Used to setup the state where the skill is used.
        /// </summary>
        public void Enter()
        {
			_cooldownStartTime = Match.GetTimeSinceBattleStart();
            _currentCycleTime = 0.0f;
            _nextHitIndex = 0;

            // Paired with the removal in Exit; without that, each cast would add one more handler.
            Owner.OnStateChange += _onStateChange;
        }

        public void _onStateChange(HeroStatus status)
        {
            if (!isOnHit)
            {
                _cooldownStartTime = Match.GetTimeSinceBattleStart();
            }
        }

        /// <summary>
        /// Simulates the skill.
        /// </summary>
        public void Simulate(float deltaTime)
		{
            _currentCycleTime += deltaTime;
            if (_currentCycleTime >= Stats.CycleLength)
            {
                Owner.GotoNextState();
            }
            // Hits are fractions of CycleLength: with CycleLength 2 and Hits [0.25, 0.75], they
            // fire after 0.5 s and 1.5 s. At most one fires per call, so a large deltaTime defers
            // the next one to the following tick.
            if (_nextHitIndex < Stats.Hits.Count && _currentCycleTime > Stats.Hits[_nextHitIndex] * Stats.CycleLength)
            {
                // Set before anything else so that state changes from here on no longer restart
                // the cooldown.
                isOnHit = true;
                FindTargets();
                _nextHitIndex++;
                ExtendSpawn();
                Shoot();
            }
		}

        /// <summary>
        /// Logic for actually doing the cast
        /// </summary>
        protected virtual void ExtendSpawn()
        {
            // _currentSpawnIndex is never reset, so NumberSpawn limits extra spawns over the
            // skill's whole lifetime, not per cast.
            if (_extra != null && (_currentSpawnIndex < _extra.NumberSpawn || _extra.NumberSpawn == -1))
            {
                int laneIndex = Targets.Count > 0 ? Targets[0].LaneIndex : Owner.LaneIndex;
                _currentSpawnIndex++;
                switch (_extra.SpawnType)
                {
                    case BattleSpawnType.Hero:
                        IHero copy = Match.SpawnHeroById(Owner.PlayerIndex, _extra.SpawnId, laneIndex, false, 0, Owner.WorldPosition, Owner);
                        // The copy is moved SpawnOffSet units along its facing, converted to a
                        // position along its path; an offset of 3 places it 3 units ahead.
                        var newPosPercentage = copy.CurrentPath.GetPercentageWithPosition(copy.WorldPosition + copy.Direction*_extra.SpawnOffSet);
                        copy.SetPosition(newPosPercentage);
                        break;
                    default:
                        Match.SpawnById(Owner, Index, _extra.SpawnType, _extra.SpawnId, laneIndex, Targets);
                        break;
                }
            }
        }

        protected virtual void Shoot()
        {
            if (Targets.Count > 0 && !Stats.WontAffectOwnerRotation)
            {
                Owner.IsDirty = true;
                Owner.Direction = (Targets[0].WorldPosition - Owner.WorldPosition).Unit();
            }
            // Same lane choice as ExtendSpawn. The main hero spawn is left at the owner's world
            // position without the path offset.
            int laneIndex = Targets.Count > 0 ? Targets[0].LaneIndex : Owner.LaneIndex;
            switch (Stats.SpawnType)
            {
                case BattleSpawnType.Hero:
                    IHero copy = Match.SpawnHeroById(Owner.PlayerIndex, Stats.SpawnId, laneIndex, false, 0, Owner.WorldPosition, Owner);
                    break;
                default:
                    Match.SpawnById(Owner, Index, Stats.SpawnType, Stats.SpawnId, laneIndex, Targets);
                    break;
            }

        }

        /// <summary>
        /// Exit this state.
        /// </summary>
        public void Exit()
        {
            Owner.OnStateChange -= _onStateChange;
            // Clearing the flag lets the next cast's state changes restart the cooldown again
            // until its first hit.
            isOnHit = false;
        }

		/// <summary>
		/// Destroys this skill. Use it to destroy and free references used by this skill.
		/// </summary>
		public void Destroy()
		{
			// After this, every method would dereference a null field, so the skill must not be
			// queried or simulated again.
			Owner = null;
			Stats = null;
			Match = null;
            Targets.Clear();
		}

        #endregion ISkill implementation
    }
}
