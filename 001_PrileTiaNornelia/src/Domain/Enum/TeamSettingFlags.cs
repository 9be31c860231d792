/*
 * Bit flags for team settings; AllSettings (3) covers both bits, and Logo and Mode are aliases.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    [System.Flags]
    public enum TeamSettingFlags
    {
        None = 0,
        TeamMode = 1,
        TeamLogo = 2,
        AllSettings = 3,
        Logo = TeamLogo,
        Mode = TeamMode
    }
}
