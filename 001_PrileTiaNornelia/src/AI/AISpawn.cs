/*
 * Lane-selection modes for spawn nodes. AI_SPAWN_TYPE supplies the names parsed from node data,
 * which map by position onto AiSpawnType.
 */
namespace PrileTia.Nornelia.AI
{
    public enum AiSpawnType
    {
        None,
        OnMostEnemies,
        OnMostAllies,
        OnOpenLane,
        InterceptNearestEnemy,
        Intercept,
        Avoid
    }

    public enum AI_SPAWN_TYPE
    {
        NONE,
        ON_MOST_ENEMIES,
        ON_MOST_ALLIES,
        ON_OPEN_LANE,
        INTERCEPT_NEAREST_ENEMY,
        INTERCEPT,
        AVOID
    }
}
