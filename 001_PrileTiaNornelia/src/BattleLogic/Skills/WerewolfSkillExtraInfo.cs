/*
 * Typed settings that the werewolf skills read from Extra through JSON.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class WerewolfSkillExtraInfo
    {
        public bool LifeSteal;
        public bool ManaSteal;
        public int ManaStealAmount;
        public float TranformDelay;
        public float ReverseTranformDelay;
    }
}
