/*
 * Replaces a hero with another. Apply spawns the hero given by Stats.SpawnId for the same player,
 * lane and world position, then flags both the old hero and this effect for removal. Nothing is
 * spawned when SpawnId is not positive or when the hero is already being removed.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class ReplaceHeroSE : ISkillEffect
    {
        public SkillEffectStats Stats { get; private set; }

        public bool WantsRemove { get; set; }

        public int TeamIndex { get; set; }

        private IHero _owner;

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner = owner;
            Stats = stats;
        }

        public void Apply(IHero hero)
        {
            if (!hero.WantsRemove && Stats.SpawnId > 0)
                _owner.Match.SpawnHeroById(hero.PlayerIndex, Stats.SpawnId, hero.LaneIndex, false,
                    position: hero.WorldPosition);
            hero.WantsRemove = true;
            WantsRemove = true;
        }

        public void Simulate(float deltaTime)
        {
        }

        public void Remove()
        {
        }
    }
}
