/*
 * A Charge that is always allowed and is wanted only right after the owner's attack whose index
 * matches RequiteSkillIndex from the stats' Extra data.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    internal class Ogre2BirdExtra { 
        public int RequiteSkillIndex;
    }

    public class Ogre2Bird : Charge
    {
        private Ogre2BirdExtra _extra;

        public override void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            base.Setup(index, stats, owner);

            if (Stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<Ogre2BirdExtra>(JsonConvert.SerializeObject(Stats.Extra));
        }

        public override bool CanExecute()
        {
            return true;
        }

        public override bool WantsExecute()
        {
            // Relies on Extra having been present in Setup and on the owner being of the Hero
            // class.
            return (this.Owner as Hero).LastAttackIndex == _extra.RequiteSkillIndex;
        }
    }
}
