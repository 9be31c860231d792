/*
 * Plain data shapes for leaderboard calls. Each request class pairs with a response class of the
 * same prefix. Requests carry a Token string plus that query's ids and filters, and every response
 * inherits one ServerResult field from BaseResponse. The classes hold only public fields and no
 * logic, so any checks or defaults must live in the code that builds or reads them.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Leaderboard.Dto
{
    /// <summary>
    /// Empty base that lets code accept any request below as one common type.
    /// </summary>
    public abstract class BaseRequest
    {
    }

    public abstract class BaseResponse
    {
        /// <summary>
        /// Declared once here and inherited by every response type, so callers can read it the same
        /// way on any reply.
        /// </summary>
        public ServerResult Result;
    }

    //=================================================================================================

    // 获得排行榜
    public class GetLeaderboardRequest : BaseRequest
    {
        public string Token;
        public int RoomType;
        /// <summary>
        /// Nullable, unlike RoomType, so a request can leave it unset. The same holds for the
        /// Faction, Month, Year and SeasonId fields here.
        /// </summary>
        public int? RoomId;

        public Faction? Faction;

        public int? Month;
        public int? Year;
        public int? SeasonId;
    }

    public class GetLeaderboardResponse : BaseResponse
    {
        public List<LeaderboardEntry> Leaderboard;
        /// <summary>
        /// Both times are nullable, so readers must check HasValue before using them.
        /// </summary>
        public DateTime? SeasonStartTime;
        public DateTime? SeasonEndTime;
    }

    //=================================================================================================

    // 获得排名
    public class GetRankRequest : BaseRequest
    {
        public string Token;
        public int RoomId;
        public Faction? Faction;
        public int? Month;
        public int? Year;
        public int? SeasonId;
        public Int64 UId;
    }

    public class GetRankResponse : BaseResponse
    {
        public Rank Rank;
    }

    //=================================================================================================

    // 获得指定好友世界排名
    public class GetFriendsWorldRanksRequest : BaseRequest
    {
        public List<Int64> FriendList;
        public string Token;

        public Faction? Faction;
    }

    public class GetFriendsWorldRanksResponse : BaseResponse
    {
        /// <summary>
        /// Keyed by Int64, the same type as the FriendList entries in the request.
        /// </summary>
        public Dictionary<Int64, LeaderboardEntry> RankList;
    }


    // 总BOSS的排行榜
    public class GetBossLeaderboardRequest : BaseRequest
    {
        public int BossId;
        public string Token;
    }

    public class GetBossLeaderboardResponse : BaseResponse
    {
        public List<BossLeaderboardEntry> Leaderboard;
    }

    //=================================================================================================

    // 获得战队排行榜
    public class GetTeamLeaderboardRequest : BaseRequest
    {
        public string Token;

        public int RoomId;
        public int? Month;
        public int? Year;
        public int? SeasonId;
    }

    public class GetTeamLeaderboardResponse : BaseResponse
    {
        public List<TeamLeaderboardEntry> Leaderboard;
    }

    //=================================================================================================

    // 获得战队排名
    public class GetTeamRankRequest : BaseRequest
    {
        public int TeamId;
        public string Token;
        public int RoomId;
        public int? Month;
        public int? Year;
        public int? SeasonId;
    }

    public class GetTeamRankResponse : BaseResponse
    {
        /// <summary>
        /// A plain int here, unlike GetRankResponse, whose Rank field is of the Rank type.
        /// </summary>
        public int Rank;
    }

    //=================================================================================================
}
