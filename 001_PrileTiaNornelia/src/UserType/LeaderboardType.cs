/*
 * Leaderboard scopes: SOLO, TEAM and CLAN, numbered 0 to 2.
 */
namespace PrileTia.Nornelia.UserType
{
    public enum LeaderboardType
    {
        SOLO,
        TEAM,
        CLAN
    }
}
