/*
 * Works like a stun with a delay and a re-stun, but also ends early when the owner dies or when
 * the owner and target come to share a player index, such as after one of them changes sides.
 * Apply subscribes to four events on the two heroes. Each early-ending path flags removal and
 * sends the target to its next state, and Remove unsubscribes whatever is still attached.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class TrollStun : ISkillEffect
    {
        public SkillEffectStats Stats { get; private set; }

        public bool WantsRemove { get; set; }

        public int TeamIndex { get; set; }

        private IHero _target;

        private float _timePassed;

        private bool _switched;

        private IHero _owner;

        private byte _attackIndex;

        private ushort _effectIndex;

        private bool _isAppliedStunAgain = false;

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;
            Stats = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            _target = hero;
            _target.OnStateChange += OnTargetChangeState;
            _target.OnPlayerIndexChanged += OnTargetPlayerIndexChanged;
            _owner.OnPlayerIndexChanged += OnOwnerPlayerIndexChanged;
            _owner.OnStateChange += OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                WantsRemove = true;

                // The target is unsubscribed and cleared here, so later ticks and Remove skip it.
                // This is why Simulate checks _target for null.
                if (_target != null)
                {
                    _target.OnStateChange -= OnTargetChangeState;
                    _target.OnPlayerIndexChanged -= OnTargetPlayerIndexChanged;
                    _target.GotoNextState();
                    _target = null;
                }

                _isAppliedStunAgain = false;
            }
        }

        public void OnTargetChangeState(HeroStatus herostats)
        {
            // Stun and Dead are ignored; any other state makes the next Simulate tick force Stun
            // back.
            if (herostats != HeroStatus.Stun && herostats != HeroStatus.Dead)
            {
                _isAppliedStunAgain = true;
            }
        }

        public void OnOwnerPlayerIndexChanged()
        {
            // This is the same check as the target-side handler, so a player-index change on
            // either hero can end the effect.
            if (_target != null && _owner.PlayerIndex == _target.PlayerIndex)
            {
                WantsRemove = true;
                _target.GotoNextState();
                _isAppliedStunAgain = false;
            }
        }

        public void OnTargetPlayerIndexChanged()
        {
            if (_owner.PlayerIndex == _target.PlayerIndex)
            {
                WantsRemove = true;
                _target.GotoNextState();
                _isAppliedStunAgain = false;
            }
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;

            if (_target != null && _timePassed >= Stats.Delay && !_switched)
            {
                _switched = true;
                _target.ChangeState(HeroStatus.Stun);
                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId,
                    _attackIndex, _effectIndex, _owner.UniqueId);
                // The timer restarts at the start of the stun, so the stun lasts Duration plus
                // Delay from that point.
                _timePassed = 0;
            }

            if (_isAppliedStunAgain && _target != null)
            {
                _target.ChangeState(HeroStatus.Stun);
                _isAppliedStunAgain = false;
            }

            if (_target != null && _timePassed >= Stats.Duration + Stats.Delay)
            {
                WantsRemove = true;
                _target.GotoNextState();
            }
        }

        public void Remove()
        {
            if (_target != null)
            {
                _target.OnStateChange -= OnTargetChangeState;
                _target.OnPlayerIndexChanged -= OnTargetPlayerIndexChanged;
            }

            // The owner's handlers are removed here even when the target was already cleared on
            // the owner's death.
            if (_owner != null)
            {
                _owner.OnPlayerIndexChanged -= OnOwnerPlayerIndexChanged;
                _owner.OnStateChange -= OwnerOnStateChange;
            }

            Stats = null;
        }
    }
}
