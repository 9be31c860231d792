namespace PrileTia.Nornelia.Domain.Enum
{
    public enum HeroStatus
    {
        /// <summary>
        /// Spawn is zero, so a default value reads as Spawn; Stun follows None at 6.
        /// </summary>
        Spawn,
        Move,
        Attacking,
        Dead,
        Idle,
        None,
        Stun
    }
}
