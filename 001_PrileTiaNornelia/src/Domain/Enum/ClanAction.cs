/*
 * Byte-sized clan action codes. The later names reuse earlier values, so JoinRequest equals Apply
 * (2) and PromoteLeader equals Transfer (11).
 */
using System;

namespace PrileTia.Nornelia.Domain.Enum
{
    public enum ClanAction : byte
    {
        None,
        Invite,
        Apply,
        Accept,
        Reject,
        Block,
        Donate,
        Kick,
        Leave,
        Promote,
        Demote,
        Transfer,
        JoinRequest = Apply,
        JoinAccept = Accept,
        JoinReject = Reject,
        PromoteLeader = Transfer,
        Clan_Invite = Invite
    }
}
