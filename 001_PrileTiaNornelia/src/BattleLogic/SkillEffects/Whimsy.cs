/*
 * Changes how a hero moves and fights for a while. After Stats.Delay it scales the target's
 * movement and attack speed multipliers, sets its damage multiplier and stops it from attacking.
 * Apply records whether the target could attack, and Remove undoes the changes. The effect ends
 * when Duration passes or when the target reaches either end of its lane.
 */
using System;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Whimsy : ISkillEffect
    {
        public SkillEffectStats Stats { get; private set; }

        public bool WantsRemove { get; set; }

        public int TeamIndex { get; set; }

        private IHero _target;

        private float _timePassed;

        private IHero _owner;

        private byte _attackIndex;

        private ushort _effectIndex;

        private bool _applied;

        /// <summary>
        /// These hold the multiplier values right after this effect applied its factors. Remove
        /// divides a factor back out only if the hero still has that exact value.
        /// </summary>
        private float _expectedSpeedMul;

        private float _exprectedAttackSpeedMul;

        private bool _canAttack;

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
            _canAttack = _target.CanAttack;
            _timePassed = 0.0f;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;

            // The comparison is strictly greater, so the changes start on the first tick after the
            // delay, not at it.
            if (_timePassed > Stats.Delay && !_applied)
            {
                _applied = true;
                _target.SpeedMultiplier *= Stats.SpeedMultiplier;
                // This multiplier is assigned rather than multiplied, and Remove resets it to 1.0.
                _target.DamageMultiplier = Stats.DamageMultiplier;
                _target.AttackSpeedMuliplier *= Stats.AttackSpeedMultiplier;
                _target.CanAttack = false;

                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId,
                    _attackIndex, _effectIndex, _owner.UniqueId);
                _expectedSpeedMul = _target.SpeedMultiplier;

                _exprectedAttackSpeedMul = _target.AttackSpeedMuliplier;
            }

            // This is recomputed every tick, so it only stays true while the target sits at or
            // past either end of the lane. The duration check below then forces removal
            // regardless.
            WantsRemove = _target.LanePosition <= 0.00001f || _target.LanePosition >= 0.99;

            if (_timePassed >= Stats.Duration)
            {
                WantsRemove = true;
            }
        }

        public void Remove()
        {
            // Example: a speed of 1.0 times 0.5 is recorded as 0.5. If it is still 0.5 at removal,
            // it returns to 1.0. If another effect has changed it since, the factor is left in
            // place.
            if (Math.Abs(_target.SpeedMultiplier - _expectedSpeedMul) < 1e-5f)
            {
                _target.SpeedMultiplier /= Stats.SpeedMultiplier;
            }

            if (Math.Abs(_target.AttackSpeedMuliplier - _exprectedAttackSpeedMul) < float.Epsilon)
            {
                _target.AttackSpeedMuliplier /= Stats.AttackSpeedMultiplier;
            }

            // CanAttack goes back to the value captured in Apply, not simply to true.
            _target.CanAttack = _canAttack;
            _target.DamageMultiplier = 1.0f;
            Stats = null;
        }
    }
}
