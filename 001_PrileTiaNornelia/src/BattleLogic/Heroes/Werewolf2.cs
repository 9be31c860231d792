using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    /// <summary>
    /// Hero whose skills switch it into wolf form and read that form back.
    /// </summary>
    public class Werewolf2 : Hero
    {
        public bool IsInWolfForm { get; set; }

        public Werewolf2(HeroStats stats) : base(stats)
        {
        }
    }
}
