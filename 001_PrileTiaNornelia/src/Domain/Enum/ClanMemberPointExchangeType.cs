/*
 * Directions of exchange between gems or gold and clan member points.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
	public enum ClanMemberPointExchangeType
	{
		GEM_TO_CLAN_MEMBER_POINT,
		GOLD_TO_CLAN_MEMBER_POINT,
		CLAN_MEMBER_POINT_TO_GEM,
		CLAN_MEMBER_POINT_TO_GOLD
	}
}
