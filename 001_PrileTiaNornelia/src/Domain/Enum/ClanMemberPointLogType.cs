/*
 * Categories for clan member point log entries, numbered 0 to 3.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
	public enum ClanMemberPointLogType
	{
		Battle,
		Chat,
		DailyLogin,
		Exchange
	}
}
