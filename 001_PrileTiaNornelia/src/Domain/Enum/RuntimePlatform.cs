/*
 * Byte platform codes with gaps: IPhonePlayer follows WindowsEditor as 8, and WP8 and WIN8Store
 * follow Android as 12 and 13.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum RuntimePlatform : byte
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer,
        Android = 11,
        WP8,
        WIN8Store
    }
}
