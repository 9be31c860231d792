/*
 * Team action codes. The later names are aliases, so JOIN_REQUEST and SendRequest both equal Apply
 * (2) and PromotedAsLeader equals Transfer (8).
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum TeamAction
    {
        None,
        Invite,
        Apply,
        Accept,
        Reject,
        Block,
        Kick,
        Leave,
        Transfer,
        JOIN_REQUEST = Apply,
        SendInvitation = Invite,
        SendRequest = Apply,
        ApproveRequest = Accept,
        RejectRequest = Reject,
        PromotedAsLeader = Transfer
    }
}
