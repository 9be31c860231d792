/*
 * Bit flags naming which user data groups to update. Each base value is one bit from 1 to 128, and
 * ALLINFO (255) sets all eight. The mixed-case names alias single bits, and no member is zero.
 */
using System;

namespace PrileTia.Nornelia.UserType
{
    [Flags]
    public enum UpdateDataType
    {
        USERINFO = 1,
        PROFILEINFO = 2,
        PLAYERINFO = 4,
        GAMEINFO = 8,
        HISTORYRECORDINFO = 16,
        TEAMMEMBERINFO = 32,
        CLANMEMBERINFO = 64,
        CLANINFO = 128,
        ALLINFO = 255,
        AccountInfo = USERINFO,
        ProfileInfo = PROFILEINFO,
        PlayerInfo = PLAYERINFO,
        GameInfo = GAMEINFO,
        HistoryRecord = HISTORYRECORDINFO,
        TeamMemberInfo = TEAMMEMBERINFO,
        ClanMemberInfo = CLANMEMBERINFO
    }
}
