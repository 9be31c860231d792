/*
 * Strikes a hero once for half its current health, rounded up, and then reports the hit through
 * the owner's match. It has no timer: Simulate is empty and WantsRemove always reads true, so the
 * effect is finished as soon as Apply has run.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;
using UnityEngine;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class PeachSplit : ISkillEffect
    {
        public SkillEffectStats Stats { get; private set; }

        public bool WantsRemove
        {
            // The setter throws writes away, so nothing can keep this effect alive after Apply.
            get { return true; }
            set { }
        }

        public int TeamIndex { get; set; }

        private IHero _owner;

        private byte _attackIndex;

        private ushort _effectIndex;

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
            // Health is divided as a float before rounding up. Example: Health 7 gives 3.5, which
            // rounds up to 4, so OnHit receives -4 with the owner as the source.
            hero.OnHit(_owner, -Mathf.CeilToInt(hero.Health / 2.0f));
            _owner.Match.RaiseEffectAppliedEvent(hero.UniqueId, (ushort) _owner.Stats.HeroId,
                _attackIndex, _effectIndex, _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {
        }

        public void Remove()
        {
            _owner = null;
        }
    }
}
