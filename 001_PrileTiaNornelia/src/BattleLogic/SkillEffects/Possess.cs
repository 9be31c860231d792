/*
 * Hands a hero to the owner's side for a while. Apply saves the target's player and team indexes.
 * After Stats.Delay, Simulate moves the target to the owner's player and team, re-anchors it onto
 * the owner's path in the same lane, and raises the change events once. The effect ends when Delay
 * plus Duration has elapsed or when the owner dies. Remove then restores the saved indexes and
 * re-anchors the target onto its own player's path.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Possess : ISkillEffect
    {
        public SkillEffectStats Stats { get; private set; }

        public bool WantsRemove { get; set; }

        public int TeamIndex { get; set; }

        private IHero _target;

        private IHero _owner;

        /// <summary>
        /// These are captured in Apply so that Remove can put the target back, whatever the indexes
        /// became in the meantime.
        /// </summary>
        private int _oldPlayerIndex;
        private int _oldTeamIndex;

        private float _timePassed;

        private bool _switched;

        private byte _attackIndex;

        private ushort _effectIndex;

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;
            Stats = stats;
            TeamIndex = owner.TeamIndex;
            // This is subscribed here and unsubscribed in Remove. The owner's death only flags
            // removal; the actual restore happens in Remove.
            _owner.OnStateChange += OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                WantsRemove = true;
            }
        }

        public void Apply(IHero hero)
        {
            _target = hero;
            _oldPlayerIndex = hero.PlayerIndex;
            _oldTeamIndex = hero.TeamIndex;
            _timePassed = 0;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;

            if (_timePassed >= Stats.Delay && !_switched)
            {
                _switched = true;
                // The event is raised before the assignment, so it gets the target's current index
                // as the old value and the owner's index as the new one.
                _target.Match.RaisePlayerIndexChangedEvent(_target, _target.PlayerIndex, _owner.PlayerIndex);
                _target.PlayerIndex = _owner.PlayerIndex;
                _target.TeamIndex = _owner.TeamIndex;
                // Paths belong to a player and a lane. The target's world position is turned into
                // a percentage on the owner's path, so the target stays in place but now follows
                // that path. If no path matches, the position is left as it is.
                foreach (var path in _owner.Match.Map.Paths)
                {
                    if (path.LaneIndex == _target.LaneIndex && path.PlayerIndex == _owner.PlayerIndex)
                    {
                        float percent = path.GetPercentageWithPosition(_target.WorldPosition);
                        _target.SetPosition(percent, _target.LaneIndex, true);

                        break;
                    }
                }

                _target.RaisePlayerIndexChanged();

                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId,
                    _attackIndex, _effectIndex, _owner.UniqueId);
            }

            // The comparison uses at-or-past, so with Delay 1 and Duration 4 removal is flagged on
            // the first tick where the timer reaches 5 seconds.
            if (_timePassed >= Stats.Duration + Stats.Delay)
            {
                WantsRemove = true;
            }
        }

        public void Remove()
        {
            _owner.OnStateChange -= OwnerOnStateChange;
            // This runs whether or not the switch ever happened. If the effect ends before the
            // delay, the same indexes are simply written back.
            _target.Match.RaisePlayerIndexChangedEvent(_target, _target.PlayerIndex, _oldPlayerIndex);
            _target.PlayerIndex = _oldPlayerIndex;
            _target.TeamIndex = _oldTeamIndex;
            foreach (var path in _owner.Match.Map.Paths)
            {
                // The match uses the restored player index, so the target returns to its own
                // side's path in the lane it is on now.
                if (path.LaneIndex == _target.LaneIndex && path.PlayerIndex == _target.PlayerIndex)
                {
                    float percent = path.GetPercentageWithPosition(_target.WorldPosition);
                    _target.SetPosition(percent, _target.LaneIndex, true);
                    break;
                }
            }

            _target.RaisePlayerIndexChanged();
        }
    }
}
