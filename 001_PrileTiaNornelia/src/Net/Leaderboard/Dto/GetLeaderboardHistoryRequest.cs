using System.Collections.Generic;

using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Leaderboard.Dto
{
  /// <summary>
  /// Represents a request to the Leaderboard Service for retrieving the battle leaderboard for any past month.
  /// </summary>
  public class GetLeaderboardHistoryRequest : BaseRequest
  {
    public RoomType RoomType;

    /// <summary>
    /// Token sent with the history request to the Leaderboard Service.
    /// </summary>
    public string Token;

    /// <summary>
    /// Month and year select the past period; both default to zero when not set.
    /// </summary>
    public int Month = 0;

    public int Year = 0;
  }

  /// <summary>
  /// Represents a response from the Leaderboard Service to the user's request for the battle leaderboard.
  /// </summary>
  public class GetLeaderboardHistoryResponse : BaseResponse
  {
    public List<LeaderboardEntry> Leaderboard;
  }
}
