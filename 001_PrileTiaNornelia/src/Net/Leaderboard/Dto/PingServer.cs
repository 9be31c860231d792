
namespace PrileTia.Nornelia.Net.Leaderboard.Dto
{
  /// <summary>
  /// Represents a request to the Leaderboard Service to "warm up" the server.
  /// </summary>
  public class PingRequest : BaseRequest
  {
  }

  /// <summary>
  /// Represents a response from the Leaderboard Service to the user's ping request.
  /// </summary>
  public class PingResponse : BaseResponse
  {
  }
}
