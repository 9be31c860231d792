/*
 * Kinds of battle objects, stored as a byte, with upper-case aliases for three members.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum BattleObjectType : byte
    {
        Hero,
        Projectile,
        Other,
        Trap,
        HERO = Hero,
        PROJECTILE = Projectile,
        TRAP = Trap
    }
}
