/*
 * Request and response shapes for the clan leaderboard. A request asks for a whole leaderboard or
 * one clan's rank within a room type, optionally narrowed by room, faction, month and year, or
 * season. Other requests list seasons or fetch the current one. The nullable fields let a request
 * leave a filter unset instead of sending 0.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Leaderboard.Dto
{
    public class GetClanLeaderboardRequest : BaseRequest
    {
        public string Token;
        public int RoomType;
        public int? RoomId;
        public Faction? Faction;
        public int? Month;
        public int? Year;
        public int? SeasonId;
    }

    public class GetClanLeaderboardResponse : BaseResponse
    {
        public List<ClanLeaderboardEntry> Leaderboard;
    }

    public class GetClanRankRequest : BaseRequest
    {
        public int ClanId;
        public string Token;
        public int RoomType;
        public int? RoomId;
        public Faction? Faction;
        public int? Month;
        public int? Year;
        public int? SeasonId;
    }

    public class GetClanRankResponse : BaseResponse
    {
        /// <summary>
        /// Rank of the clan named by ClanId in the request.
        /// </summary>
        public int Rank;
    }

    public class GetCurrentSeasonRequest : BaseRequest
    {
        public int RoomType;
        public int? RoomId;
    }

    public class GetCurrentSeasonResponse : BaseResponse
    {
        public Season Season;
    }

    public class GetSeasonsRequest : BaseRequest
    {
        public int RoomType;
        public int? RoomId;
    }

    public class GetSeasonsResponse : BaseResponse
    {
        public List<Season> Seasons;
    }
}
