/*
 * Request and response messages for clan lookups: a member's info, clan lists, pending lists,
 * search by name, recommendations, and exchanging member points. Each type derives from
 * BaseRequestMsg or BaseResponseMsg and adds only its own payload. Results come back as lists of
 * ClanInfo or ClanMemberInfo.
 */
using PrileTia.Nornelia.Domain;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    public class GetClanMemberInfoRequest : BaseRequestMsg
    {
        public Int64 ClanMemberID { get; set; }
    }

    public class GetClanMemberInfoResponse : BaseResponseMsg
    {
        public ClanMemberInfo clanMemberInfo { get; set; }
    }

    public class GetClanListRequest : BaseResponseMsg
    {
    }

    public class GetClanListResponse : BaseResponseMsg
    {
        public List<ClanInfo> ClanList { get; set; }
    }

    public class GetClanPendingListRequest : BaseResponseMsg
    {
        public Int64 UserID { get; set; }
    }

    public class GetClanPendingListResponse : BaseResponseMsg
    {
        public List<ClanMemberInfo> ClanPendingList { get; set; }
    }

    public class ExchangeClanMemberPointsRequest : BaseRequestMsg
    {
        /// <summary>
        /// The enum picks which currency the points are exchanged into. Amount is a plain 32-bit
        /// count.
        /// </summary>
        public Domain.Enum.ClanMemberPointExchangeType CurrencyType { get; set; }
        public Int32 Amount { get; set; }
    }

    public class ExchangeClanMemberPointsResponse : BaseResponseMsg
    {
        /// <summary>
        /// An empty constructor; the response adds no fields to what BaseResponseMsg holds.
        /// </summary>
        public ExchangeClanMemberPointsResponse()
        {
        }
    }

    public class SearchClanRequest : BaseRequestMsg
    {
        public string ClanName { get; set; }
    }

    public class SearchClanResponse : BaseResponseMsg
    {
        public List<ClanInfo> ClanList { get; set; }
    }

    public class GetRecommendedClanListRequest : BaseRequestMsg
    {
    }

    public class GetRecommendedClanListResponse : BaseResponseMsg
    {
        public List<ClanInfo> ClanList { get; set; }
    }
}
