/*
 * Trap instances get their owner, lane and position once in Init and are then ticked through
 * Simulate. Simulate counts time, runs Detect only inside the active window and sets WantsRemove
 * once that window ends. Detect reads the owner's match and skill stats and applies the skill's
 * target, lane, visibility and contact checks. It records every hero it hits in an ignore list, so
 * each is hit once per trap. Remove drops the owner and the list, after which Simulate only counts
 * down to removal.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Traps
{
    /// <summary>
    /// Trap placed ahead of its owner on a lane (or at the owner's facing-turned WorldOffset). From
    /// Delay to Delay + Duration it hits, once each, the heroes touching it that pass the filters
    /// of the owner's skill. A trap without owner (a combo trap) only lives out its time: it has
    /// no skill to hit with and no match to search.
    /// </summary>
    public class Trap : ITrap
    {
        private IHero _owner;
        private byte _attackIndex;
        private HeroSkillStats _skillStats;
        private float _timePassed;
        private readonly List<IHero> _ignoreList = new List<IHero>();

        public TrapInfo Info { get; private set; }
        public uint UniqueId { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public bool WantsRemove { get; private set; }
        public int LaneIndex { get; set; }
        public float LanePosition { get; set; }
        public Vector3D WorldPosition { get; set; }
        public bool IsDirty { get; set; }

        public Trap(TrapInfo info)
        {
            Info = info;
        }

        public bool Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex)
        {
            UniqueId = uniqueId;
            LaneIndex = laneIndex;
            IsDirty = true;
            _owner = owner;
            if (owner == null) return true;

            _attackIndex = attackIndex;
            _skillStats = owner.Stats.Skills[attackIndex];
            PlayerIndex = owner.PlayerIndex;
            TeamIndex = owner.TeamIndex;

            // A lane index of -1 keeps the owner's lane and current path. Any other index uses
            // that lane's path for the owner's player.
            PathInfo path = owner.CurrentPath;
            if (laneIndex == -1) LaneIndex = owner.LaneIndex;
            else path = owner.Match.GetMapPath(PlayerIndex, laneIndex);

            if (Info.UseWorldOffset)
            {
                // WorldOffset is rotated by the angle from +Z to the owner's facing. LanePosition
                // is copied from the owner, not recomputed from the offset position.
                float angle = Utilities.AngleBetween(new Vector3D(0, 0, 1), owner.Direction);
                WorldPosition = owner.WorldPosition + Utilities.RotateVectorXZ(Info.WorldOffset, angle);
                LanePosition = owner.LanePosition;
            }
            else
            {
                // The position is clamped onto the path: an owner at 0.95 with offset 0.1 puts the
                // trap at 1, the lane's last point.
                LanePosition = Utilities.Clamp(owner.LanePosition + Info.SpawnOffsetFromOwner, 0f, 1f);
                WorldPosition = path.GetPositionByPercentage(LanePosition);
            }

            return true;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            if (_timePassed < Info.Delay) return;

            // With Delay 1 and Duration 2, the trap detects from 1 s up to and including 3 s. It
            // asks for removal on the first tick past 3 s.
            if (_timePassed > Info.Delay + Info.Duration) WantsRemove = true;
            else if (_owner != null) Detect();
        }

        private void Detect()
        {
            List<IHero> heroes = _owner.Match.ActiveHeroes;

            for (int i = 0; i < heroes.Count; i++)
            {
                IHero c = heroes[i];
                if (_ignoreList.Contains(c) || c.Health <= 0 || c.CurrentState == HeroStatus.Dead) continue;

                BattleTargetFilter filter = _skillStats.TargetType;
                bool target = filter == BattleTargetFilter.Any
                              || (c == _owner && filter == BattleTargetFilter.Self)
                              || (c != _owner && filter == BattleTargetFilter.AllExceptSelf)
                              || (c.PlayerIndex == PlayerIndex && c != _owner && filter == BattleTargetFilter.Ally)
                              || (c.TeamIndex == TeamIndex && c != _owner && filter == BattleTargetFilter.Team)
                              || (c.TeamIndex != TeamIndex && filter == BattleTargetFilter.Enemy);
                // Lane filters compare against the trap's own LaneIndex, which can differ from the
                // owner's current lane.
                bool lane = c.Stats.NoLaneCheck || _skillStats.LaneFilterType == BattleTargetLaneFilter.Any
                            || (c.LaneIndex == LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same)
                            || (c.LaneIndex != LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different);
                bool visible = c.CurrentInvisibility == BattleAttackType.None || (c.CurrentInvisibility & _skillStats.Type) != _skillStats.Type;
                // Contact means the squared distance minus both squared radii, with a small
                // tolerance for float error.
                bool touching = (c.WorldPosition - WorldPosition).LengthSquare
                                - Info.CollisionRadius * Info.CollisionRadius - c.Stats.CollisionRadius * c.Stats.CollisionRadius <= 0.00001f;

                if (!(target && lane && visible && touching)) continue;

                _ignoreList.Add(c);
                c.PreHit(_owner, _attackIndex, _skillStats, 0f);
                c.OnHit(_owner, _attackIndex, _skillStats);
            }
        }

        /// <summary>
        /// Remove does not set WantsRemove, so the trap still leaves only when its time runs out.
        /// </summary>
        public void Remove()
        {
            _owner = null;
            _ignoreList.Clear();
        }
    }
}
