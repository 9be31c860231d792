using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    /// <summary>
    /// Hero that lays traps; its final skill waits until it has finished spawning and none of its
    /// player's traps is left on the field.
    /// </summary>
    public class Zeus : Hero
    {
        public Zeus(HeroStats stats) : base(stats)
        {
        }

        public int ActiveTraps
        {
            get { return Match.ActiveTraps.FindAll(t => t.PlayerIndex == PlayerIndex).Count; }
        }

        public bool IsReady
        {
            get { return CurrentState != HeroStatus.Spawn && CurrentState != HeroStatus.None; }
        }
    }
}
