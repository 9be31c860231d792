/*
 * Match lifecycle states; STARTED, ENDED and Completed are aliases, with Completed equal to Ended
 * (3).
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum MatchStatus
    {
        Create,
        Ready,
        Started,
        Ended,
        Unknown,
        STARTED = Started,
        ENDED = Ended,
        Completed = Ended
    }
}
