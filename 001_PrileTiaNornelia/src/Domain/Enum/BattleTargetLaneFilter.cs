/*
 * Lane filters for targeting; Any, None and AllEnemies all equal All (0).
 */
namespace PrileTia.Nornelia.Domain.Enum
{
	public enum BattleTargetLaneFilter
	{
		All,
		Same,
		Different,
		Any = All,
		None = All,
		AllEnemies = All
	}
}
