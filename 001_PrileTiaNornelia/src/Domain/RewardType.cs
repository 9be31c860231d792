/*
 * PvP reward doublers; EXP, GOLD and GEMS alias them.
 */
namespace PrileTia.Nornelia.Domain
{
	public enum RewardType
	{
		PvPx2Exp,
		PvPx2Gold,
		PvPx2Gem,
		EXP = PvPx2Exp,
		GOLD = PvPx2Gold,
		GEMS = PvPx2Gem
	}
}
