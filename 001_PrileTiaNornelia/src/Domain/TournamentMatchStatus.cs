/*
 * Tournament match states; negative values mark cancelled and postponed, and 0 is pending.
 */
namespace PrileTia.Nornelia.Domain
{
    public enum TournamentMatchStatus
    {
        CANCELLED = -2,
        POSTPONED = -1,
        PENDING = 0,
        ONGOING = 1,
        FINISHED = 2
    }
}
