/*
 * Clan visibility modes, stored as a byte with fixed values 0 to 2.
 */
namespace PrileTia.Nornelia.Domain
{
	public enum ClanMode : byte
	{
		Public = 0,
		Protected = 1,
		Private = 2
	}
}
