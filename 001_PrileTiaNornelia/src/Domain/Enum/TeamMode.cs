/*
 * Team modes; OPEN and TEAM_NOT_LOCKED both equal Public (0).
 */
using System;

namespace PrileTia.Nornelia.Domain.Enum
{
    public enum TeamMode
    {
        Public,
        Private,
        Protected,
        OPEN = Public,
        TEAM_NOT_LOCKED = Public
    }
}
