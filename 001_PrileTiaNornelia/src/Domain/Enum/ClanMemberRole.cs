/*
 * Byte-sized clan roles; CoLeader equals Officer (1), and None is 3.
 */
using System;

namespace PrileTia.Nornelia.Domain.Enum
{
    public enum ClanMemberRole : byte
    {
        Leader,
        Officer,
        Member,
        None,
        CoLeader = Officer
    }
}
