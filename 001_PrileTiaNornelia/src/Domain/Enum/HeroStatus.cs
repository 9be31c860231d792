/*
 * Hero states. The alias names share values with the base states: Dying, Death and Die all equal
 * Dead (3), and Stunned equals Stun (6).
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum HeroStatus
    {
        Spawn,
        Move,
        Attacking,
        Dead,
        Idle,
        None,
        Stun,
        Casting,
        CastAfterBombed,
        CastTeleport,
        Spawning = Spawn,
        Init = Spawn,
        Moving = Move,
        Launching = Attacking,
        Fighting = Attacking,
        Dying = Dead,
        Death = Dead,
        Die = Dead,
        Stunned = Stun
    }
}
