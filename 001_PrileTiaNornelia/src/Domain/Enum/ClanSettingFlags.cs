/*
 * Bit flags naming clan settings. AllSettings (63) is the union of the six single bits, and Logo,
 * Message and JoinMode are aliases.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    [System.Flags]
    public enum ClanSettingFlags
    {
        None = 0,
        ClanMode = 1,
        ClanLogo = 2,
        JoinLevel = 4,
        Slogan = 8,
        Description = 16,
        ClanLevelUp = 32,
        AllSettings = 63,
        Logo = ClanLogo,
        Message = Slogan,
        JoinMode = ClanMode
    }
}
