/*
 * Delayed marker effect. Apply only records the target, and Simulate waits Stats.Delay seconds
 * before it raises a single effect-applied event for that target through the owner's match. The
 * effect changes no hero values itself. It asks to be removed once more than Duration plus Delay
 * seconds have passed, and Remove has nothing to undo.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Placebo : ISkillEffect
    {
        public SkillEffectStats Stats { get; private set; }

        public bool WantsRemove { get; set; }

        public int TeamIndex { get; set; }

        private IHero _owner;

        private float _currentDuration;

        private byte _attackIndex;

        private ushort _effectIndex;

        private bool _switched;

        private IHero _target;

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
        }

        public void Simulate(float deltaTime)
        {
            _currentDuration += deltaTime;

            // _switched makes the event fire only on the first tick at or past the delay, not on
            // every later tick.
            if (_currentDuration >= Stats.Delay && !_switched)
            {
                _switched = true;
                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId,
                    _attackIndex, _effectIndex, _owner.UniqueId);
            }

            // The comparison is strictly greater. With Delay 1 and Duration 2, the effect lives
            // until the timer exceeds 3 seconds.
            if (_currentDuration > Stats.Duration + Stats.Delay)
                WantsRemove = true;
        }

        public void Remove()
        {
        }
    }
}
