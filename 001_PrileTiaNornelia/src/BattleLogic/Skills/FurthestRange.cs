/*
 * Variant of FortuneGodRange whose timed hits spawn through Shoot instead of striking directly.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class FurthestRange : FortuneGodRange
    {
        private List<IHero> _targets = new List<IHero>();
        public override void Apply()
        {
            Shoot(_targets);
        }
    }
}
