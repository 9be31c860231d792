/*
 * Plain data holder carrying one public float, Delay, with no behavior of its own.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    class ChargeExtra
    {
        public float Delay;
    }
}
