/*
 * Spawnable battle object kinds; PROJECTILE and TRAP equal Projectile and Trap.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum BattleSpawnType
    {
        Projectile,
        Trap,
        Hero,
        ARTIFACT,
        PROJECTILE = Projectile,
        TRAP = Trap
    }
}
