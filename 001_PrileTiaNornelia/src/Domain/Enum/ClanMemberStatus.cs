/*
 * Clan membership states stored as short. None is 0 and Active is 5, while departures are negative
 * (Left -1, Kicked -2), so DELETED equals Left.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum ClanMemberStatus : short
    {
        None,
        InvitePending,
        InviteRejected,
        RequestPending,
        RequestRejected,
        Active,
        Left = -1,
        Kicked = -2,
        Joined = Active,
        ACTIVE = Active,
        NOT_MEMBER = None,
        UNKNOWN = None,
        DELETED = Left
    }
}
