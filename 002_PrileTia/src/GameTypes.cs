using PrileTia.Nornelia;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Result;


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

/// <summary>
/// Repo "faction" values: 0 heaven, 1 hell; NONE mirrors UserType.Faction.NONE.
/// </summary>
public enum GAMEFACTION
{
	NONE = -1,
	HEAVEN = 0,
	HELL = 1,
	Heaven = HEAVEN,
	Hell = HELL,
}

/// <summary>
/// Stored as int in replays; LOCAL must stay 1 (InGameManager pauses only game type 1).
/// </summary>
public enum GAMETYPE
{
	NONE = 0,
	LOCAL = 1,
	PVP = 2,
	FPVP = 3,
	BOSS = 4,
}

/// <summary>
/// Data contract: the "type" column of repo rows and gift lists holds these numbers
/// (0 NONE, 1 HERO, 2 SKIN, 3 PORTRAIT, 4 CRYSTALS, 5 GOLD, 6 INAPP).
/// </summary>
public enum ITEM_TYPE
{
	NONE = 0,
	HERO = 1,
	SKIN = 2,
	PORTRAIT = 3,
	CRYSTALS = 4,
	GOLD = 5,
	INAPP = 6,
}

public enum STRING_FUNCTION_TYPE
{
	COMPARE, COMPARE_IGNORE_CASE, CONCAT, CONTAINS, ENDS_WITH, FIRST_CHARACTER_UPPER_CASE, FORMAT, INDEX_OF, INSERT,
	LAST_INDEX_OF, LENGTH, PAD_LEFT, PAD_RIGHT, REGEX_IS_MATCH, REGEX_MATCHES, REGEX_REPLACE, REGEX_SPLIT, REPLACE, SPLIT,
	STARTS_WITH, SUBSTRING, SUBSTRING_INDEX, TITLE_CASE, TO_LOWER, TO_UPPER, TRIM, TRIM_END, TRIM_START,
}

public enum OPERATION_TYPE
{
	ABS, ADD, ARCCOS, ARCSIN, ARCTAN, ARCTAN2, CEIL, COS, DEGTORAD, DIVIDE, FLOOR, LOG, LOGNAT, MAX, MIN, MOD, MULTIPLY,
	POWER, RADTODEG, SIGN, SIN, SUBTRACT, TAN, TRUNCATE,
}

public enum DATA_TYPE
{
	STRING,
	INT,
	FLOAT,
}

public enum PLATFORM_TYPE
{
}

/// <summary>
/// The codes ResourceManager.ReadBundleInfo returns.
/// </summary>
public enum ReadBundleInfoError
{
	None = 0,
	UnableToReadBundleInfo = 1,
	ClientOutdated = 2,
	NewBundleOnly = 3,
}

/// <summary>
/// UISetFlag ids named in code; the other ids live in the managers' fields.
/// </summary>
public enum DATAFLAG
{
	REQUESTMATCH_WAITING = 6,
}

public enum TELETEXT_SCROLLDIR
{
	HORIZONTAL,
	VERTICAL,
}

/// <summary>
/// Values run from 0 without gaps and equal the parts repo "part_type".
/// </summary>
public enum PART_ID
{
	BODY, HAIR, HAT, SHOULDER, ARM, LEG, BACKPACK, TAIL, HAIR_COLOR, SKIN_COLOR, OVERALL_COLOR,
}

public delegate void GameClientMgrCallback(ServerResult result, object obj, object callbackParam);
