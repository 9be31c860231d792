using PrileTia.Nornelia;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Combat.Dto;


/// <summary>
/// SUCESS is spelled as stored; ONGOING means a node has not finished.
/// </summary>
public enum AINODE_RESULT
{
	FAIL,
	SUCESS,
	ONGOING,
}

/// <summary>
/// Names must match "spawnType" values exactly for Enum.Parse.
/// </summary>
public enum AI_SPAWN_TYPE
{
	NONE,
	ON_MOST_ENEMIES,
	ON_MOST_ALLIES,
	ON_OPEN_LANE,
	INTERCEPT_NEAREST_ENEMY,
}
