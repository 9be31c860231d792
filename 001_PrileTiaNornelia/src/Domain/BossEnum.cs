/*
 * Boss log entry kinds and boss lifecycle states. Disabled is -1, so None is 0.
 */
namespace PrileTia.Nornelia.Domain
{
	public enum BossLogType
	{
		Begin,
		End,
		HackDamage
	}

	public enum BossStatus
	{
		Disabled = -1,
		None,
		Alive,
		Dead,
		Rewarded
	}
}
