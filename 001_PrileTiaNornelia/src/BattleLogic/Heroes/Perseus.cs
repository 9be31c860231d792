using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    /// <summary>
    /// Hero with a Deflect skill, which records here the time until a pending deflect lands.
    /// </summary>
    public class Perseus : Hero
    {
        public float DeflecthEta;
        public bool PendingDeflect;

        public Perseus(HeroStats stats) : base(stats)
        {
        }
    }
}
