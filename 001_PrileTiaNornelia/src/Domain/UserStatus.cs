/*
 * User presence with explicit values; the mixed-case names alias the upper-case ones.
 */
namespace PrileTia.Nornelia.Domain
{
	public enum UserStatus
	{
		NONE = 0,
		OFFLINE = 1,
		ONLINE = 2,
		Online = ONLINE,
		Offline = OFFLINE
	}
}
