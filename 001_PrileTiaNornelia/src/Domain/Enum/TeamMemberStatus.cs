/*
 * Team membership states. Unlike the clan statuses, Left (2) and Kicked (3) are positive here, and
 * INACTIVE and DISBAND alias them.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum TeamMemberStatus
    {
        None,
        Active,
        Left,
        Kicked,
        RequestPending,
        InvitePending,
        RequestRejected,
        Approved = Active,
        ACTIVE = Active,
        INACTIVE = Left,
        DISBAND = Kicked,
        INVITED = InvitePending,
        REQUEST = RequestPending
    }
}
