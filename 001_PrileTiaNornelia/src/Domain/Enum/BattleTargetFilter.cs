/*
 * Target filters; Any, Both, None and SelfTeam all equal All (0), so comparisons cannot tell them
 * apart.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum BattleTargetFilter
    {
        All,
        Enemy,
        Ally,
        Self,
        Team,
        AllExceptSelf,
        Any = All,
        Both = All,
        None = All,
        SelfTeam = All
    }
}
