/*
 * Kind of a combo, either a hero or a trap, with Hero fixed at 0.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum BattleComboType : int
    {
        Hero = 0,
        Trap
    }
}
