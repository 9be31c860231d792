/*
 * Factions. NONE is -1 and BOTH is 2, and Severe_Winter aliases NONE.
 */
namespace PrileTia.Nornelia.UserType
{
	public enum Faction
	{
		HEAVEN,
		HELL,
		NONE = -1,
		BOTH = 2,
		Severe_Winter = NONE,
		Heaven = HEAVEN,
		Hell = HELL,
		LightSeeker = HEAVEN
	}
}
