/*
 * Holds an array of special hero IDs as a public field, with no behavior.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    internal class DeflectExtraInfo
    {
        public int[] SpecialHeroId;
    }
}
