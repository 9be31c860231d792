using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    /// <summary>
    /// Hero that lays traps; its final skill waits until it has finished spawning and none of its
    /// player's traps remains on the field.
    /// </summary>
    public class Hades : Hero
    {
        public Hades(HeroStats stats) : base(stats)
        {
        }

        public int RemainingTraps
        {
            get { return Match.ActiveTraps.FindAll(t => t.PlayerIndex == PlayerIndex).Count; }
        }

        public bool IsReady
        {
            get { return CurrentState != HeroStatus.Spawn && CurrentState != HeroStatus.None; }
        }
    }
}
