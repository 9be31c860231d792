/*
 * Timed immunity effect. Apply makes the target immune to Unblockable attacks and to every skill
 * effect type, calls RemoveSkillEffects with the target's own team index and raises the applied
 * event. Simulate counts time and flags removal at Duration, and Remove then restores both
 * immunity values from the hero's base stats.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Immunity : ISkillEffect
    {
        private float _timePassed;
        private IHero _target;
        private BattleAttackType _oldImmunity;
        private IHero _owner;
        private byte _attackIndex;
        private ushort _effectIndex;

        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex { get; set; }


        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            this.Stats = stats;
            this._owner = owner;
            this._attackIndex = attackIndex;
            this._effectIndex = effectIndex;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            this._target = hero;
            // Read from base stats rather than CurrentImmunity, so Remove returns to the hero's
            // default and not to an earlier temporary immunity.
            this._oldImmunity = _target.Stats.Immunity;
            this._target.CurrentImmunity = BattleAttackType.Unblockable;
            this._target.CurrentEffectInvisibility = BattleSkillEffectType.All;
            this._target.RemoveSkillEffects(_target.TeamIndex);
            _owner.Match.RaiseEffectAppliedEvent(hero.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex, _effectIndex, _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {
            this._timePassed += deltaTime;
            if (this._timePassed >= this.Stats.Duration)
            {
                WantsRemove = true;
            }
        }

        public void Remove()
        {
            this._target.CurrentImmunity = _oldImmunity;
            // Effect invisibility likewise goes back to the stats value EffectImmunity.
            _target.CurrentEffectInvisibility = _target.Stats.EffectImmunity;
            _target = null;
            Stats = null;
        }
    }
}
