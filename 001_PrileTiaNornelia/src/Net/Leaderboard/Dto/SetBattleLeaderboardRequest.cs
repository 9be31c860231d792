using System.Collections.Generic;

using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Leaderboard.Dto
{
  public class SetLeaderboardRequest : BaseRequest
  {
    /// <summary>
    /// Full list of entries sent for the leaderboard being set.
    /// </summary>
    public List<LeaderboardEntry> Leaderboard;
  }

  /// <summary>
  /// Represents a response from the Leaderboard Service to a request to set the leaderboard.
  /// </summary>
  public class SetLeaderboardResponse : BaseResponse
  {
  }
}
