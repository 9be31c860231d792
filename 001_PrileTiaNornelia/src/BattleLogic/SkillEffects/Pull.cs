/*
 * Drags a hero toward a point just ahead of the owner and stuns it while doing so. The end point
 * is fixed in Setup as an offset along the owner's path. Apply converts that point onto the
 * target's path and then either sets a per-second speed for a gradual slide or, when
 * ChangeLaneToOwner is set, prepares a jump onto the owner's lane. Simulate moves or places the
 * target until Duration passes, and Remove sends the target to its next state.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Pull : ISkillEffect
    {
        public SkillEffectStats Stats { get; private set; }

        public bool WantsRemove { get; set; }

        public int TeamIndex { get; set; }

        private IHero _target;

        private float _timePassed;

        private float _startLanePos;

        private float _endLanePos;

        private IHero _owner;

        private byte _attackIndex;

        private ushort _effectIndex;

        private float _speed;

        private bool _changeLaneToOwner;

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            Stats = stats;
            _owner = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;
            TeamIndex = owner.TeamIndex;

            // Stats.Damage is read here as thousandths of the path. For example, Damage 150 puts
            // the end point 0.15 past the owner's lane position.
            _endLanePos = owner.LanePosition + stats.Damage / 1000.0f;
            _changeLaneToOwner = stats.ChangeLaneToOwner;
        }

        public void Apply(IHero hero)
        {
            _target = hero;
            _timePassed = 0;

            if (_changeLaneToOwner)
            {
                // The target keeps its own player's path, but in the owner's lane. If no such path
                // exists, the pull is dropped before any stun or event happens.
                PathInfo path = _owner.Match.GetMapPath(_target.PlayerIndex, _owner.LaneIndex);
                if (path == null)
                {
                    WantsRemove = true;
                    return;
                }

                // The end point is turned into a world position on the owner's path and then back
                // into a percentage on the new path.
                _endLanePos = path.GetPercentageWithPosition(_owner.CurrentPath.GetPositionByPercentage(_endLanePos));
            }
            else
            {
                _endLanePos =
                    _target.CurrentPath.GetPercentageWithPosition(
                        _owner.CurrentPath.GetPositionByPercentage(_endLanePos));
                // Example: a target at 0.6 with an end point of 0.3 and Duration 2 gives a speed
                // of -0.15 per second.
                _speed = (_endLanePos - _target.LanePosition) / Stats.Duration;
            }

            _target.ChangeState(HeroStatus.Stun);

            _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId,
                _attackIndex, _effectIndex, _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;

            if (_timePassed > Stats.Duration)
            {
                // A lane change happens as a single jump once the time is up, rather than as a
                // slide.
                if (_changeLaneToOwner)
                    _target.SetPosition(_endLanePos, _owner.LaneIndex, false);

                WantsRemove = true;
            }
            else
            {
                if (_changeLaneToOwner)
                    return;

                // No movement is applied on a tick where the target carries the TrollStun flag.
                if (_target != null &&
                    (_target.AppliedSkillEffectTypes & BattleSkillEffectType.TrollStun) == BattleSkillEffectType.None)
                {
                    _target.SetPosition(_target.LanePosition + _speed * deltaTime);
                    _target.IsDirty = true;
                }
            }
        }

        public void Remove()
        {
            // If another Stun is still flagged on the target, the target is left in its current
            // state instead of advancing.
            if (_target != null &&
                (_target.AppliedSkillEffectTypes & BattleSkillEffectType.Stun) == BattleSkillEffectType.None)
                _target.GotoNextState();

            Stats = null;
            _target = null;
        }
    }
}
