/*
 * Stuns a hero after Stats.Delay and keeps it stunned. Apply subscribes to the target's state
 * changes, and any change to a state other than Stun or Dead sets a flag. Simulate answers that
 * flag by forcing Stun again on its next tick. When the time runs out, Simulate sends the target
 * to its next state and flags removal, and Remove drops the subscription.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Stun : ISkillEffect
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
        }

        public void OnTargetChangeState(HeroStatus herostats)
        {
            // Stun and Dead are ignored, so a dead target is never pulled back into Stun.
            if (herostats != HeroStatus.Stun && herostats != HeroStatus.Dead)
            {
                _isAppliedStunAgain = true;
            }
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;

            if (_timePassed >= Stats.Delay && !_switched)
            {
                _switched = true;
                _target.ChangeState(HeroStatus.Stun);
                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId,
                    _attackIndex, _effectIndex, _owner.UniqueId);
                // The timer restarts when the stun begins. With Delay 1 and Duration 2, the stun
                // starts at 1 s and ends after another 3 s.
                _timePassed = 0;
            }

            // The stun is forced again on the tick after the state change, not inside the handler,
            // and this raises no event.
            if (_isAppliedStunAgain && _target != null)
            {
                _target.ChangeState(HeroStatus.Stun);
                _isAppliedStunAgain = false;
            }

            if (_timePassed >= Stats.Duration + Stats.Delay)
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
            }

            Stats = null;
        }
    }
}
