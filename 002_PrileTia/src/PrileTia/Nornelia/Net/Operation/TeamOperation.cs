/*
 * Team features, with one operation class per server call. Most classes go through Photon: Request
 * copies its properties into a request DTO, attaches a handler to the shared response event and
 * queues the request with the session token. The handler ignores replies with other response
 * codes, detaches on the matching one and forwards the payload through Response. Leaderboard and
 * rank queries instead use the leaderboard web client, whose handler receives one typed reply,
 * substitutes a default value when the result is not Success, and sends call errors to
 * ErrorCallback.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.UserType;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Net.Operation
{
    /// <summary>
    /// Creates a team from Name, Mode and Logo. All three are read only when Request runs, so they
    /// must be set beforehand.
    /// </summary>
    public class CreateTeamOperation : BaseOperation
    {
        public CreateTeamOperation(ServerManager server)
            : base(server)
        {
        }

        /** Request */
        public string Name { get; set; }
        public TeamMode Mode { get; set; }
        public TeamLogo Logo { get; set; }

        public override void Request()
        {
            Logger.Debug("CreateTeamOperation::Request ");
            // Each call builds a new request DTO, so changing the properties after Request does
            // not alter the request already queued.
            CreateTeamRequest request = new CreateTeamRequest();
            request.Name = Name;
            request.Mode = Mode;
            request.Logo = Logo;

            // The subscription comes before queueing, so the handler is listening before any reply
            // is dispatched.
            Manager.PhotonClient.OnResponseCallback += CreateTeamResult;
            Manager.PhotonClient.QueueRequest<CreateTeamRequest, CreateTeamResponse>(ClientOpCode.CreateTeam, request, Manager.Token);

        }
        private void CreateTeamResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            // Until a create-team reply arrives, the handler stays attached, so it also runs,
            // doing nothing, for every unrelated reply in between.
            if (res.ResponseCode == ClientResponseCode.CreateTeam)
            {
                Manager.PhotonClient.OnResponseCallback -= CreateTeamResult;

                Response(result, res.Payload);
            }
        }
    }

    /// <summary>
    /// Disbands the team with TeamID. The payload of the disband reply is passed on unchanged,
    /// whatever the result code.
    /// </summary>
    public class DisbandTeamOperation : BaseOperation
    {
        public DisbandTeamOperation(ServerManager server)
            : base(server)
        {
        }

        public int TeamID { get; set; }

        public override void Request()
        {
            Logger.Debug("DisbandTeamOperation::Request ");
            DisbandTeamRequest request = new DisbandTeamRequest();
            request.TeamID = TeamID;

            // Without the detach in the handler, this method would stay subscribed and run again
            // for later disband replies.
            Manager.PhotonClient.OnResponseCallback += DisbandTeamResult;
            Manager.PhotonClient.QueueRequest<DisbandTeamRequest, DisbandTeamResponse>(ClientOpCode.DisbandTeam, request, Manager.Token);

        }
        private void DisbandTeamResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            if (res.ResponseCode == ClientResponseCode.DisbandTeam)
            {
                Manager.PhotonClient.OnResponseCallback -= DisbandTeamResult;

                Response(result, res.Payload);
            }
        }
    }

    /// <summary>
    /// Declared without an access modifier, so the class is internal and usable only inside its own
    /// assembly. The request has no fields, so only the op code and token identify it.
    /// </summary>
    class GetRecommendedTeamListOperation : BaseOperation
    {
        public GetRecommendedTeamListOperation(ServerManager parent)
            : base(parent)
        {
        }

        public override void Request()
        {
            Logger.Debug("GetRecommendedTeamListOperation::Request");
            GetRecommendedTeamListRequest request = new GetRecommendedTeamListRequest();

            Manager.PhotonClient.OnResponseCallback += GetRecommendedTeamListResult;
            Manager.PhotonClient.QueueRequest<GetRecommendedTeamListRequest, GetRecommendedTeamListResponse>(ClientOpCode.GetRecommendedTeamList, request, Manager.Token);

        }

        private void GetRecommendedTeamListResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            if (res.ResponseCode == ClientResponseCode.GetRecommendedTeamList)
            {
                Manager.PhotonClient.OnResponseCallback -= GetRecommendedTeamListResult;
                Response(result, res.Payload);
            }
        }

    }

    /// <summary>
    /// Looks up a single team by TeamID and forwards the reply payload as is, leaving success
    /// checks to the caller.
    /// </summary>
    public class GetTeamInfoOperation : BaseOperation
    {
        public GetTeamInfoOperation(ServerManager server)
            : base(server)
        {
        }
        public int TeamID { get; set; }

        public override void Request()
        {
            Logger.Debug("GetTeamInfoOperation::Request ");
            GetTeamInfoRequest request = new GetTeamInfoRequest();
            request.TeamID = TeamID;

            Manager.PhotonClient.OnResponseCallback += GetTeamInfoResult;
            Manager.PhotonClient.QueueRequest<GetTeamInfoRequest, GetTeamInfoResponse>(ClientOpCode.GetTeamInfo, request, Manager.Token);

        }
        private void GetTeamInfoResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            // The payload is forwarded even when the result is not Success, so callers must read
            // the result first.
            if (res.ResponseCode == ClientResponseCode.GetTeamInfo)
            {
                Manager.PhotonClient.OnResponseCallback -= GetTeamInfoResult;

                Response(result, res.Payload);
            }
        }
    }

    /// <summary>
    /// Reads the team leaderboard for a room from the leaderboard web service. Month, Year and
    /// SeasonId are nullable and copied as they are, so an unset one is sent as null.
    /// </summary>
    public class GetTeamLeaderboardOperation : BaseOperation
    {
        public GetTeamLeaderboardOperation(ServerManager parent)
           : base(parent)
        {
        }

        public int RoomId { get; set; }
        public int? Month { get; set; }
        public int? Year { get; set; }
        public int? SeasonId { get; set; }
        public string Token { get; set; }

        public override void Request()
        {
            Logger.Debug("GetTeamLeaderboardOperation::Request");

            GetTeamLeaderboardRequest request = new GetTeamLeaderboardRequest
            {
                RoomId = RoomId,
                Month = Month,
                Year = Year,
                SeasonId = SeasonId,
                Token = Manager.Token
            };

            // GetTeamLeaderboardResult handles the typed reply, while failures of the call itself
            // are routed to ErrorCallback.
            Manager.LeaderboardClient.QueueRequest<GetTeamLeaderboardRequest, GetTeamLeaderboardResponse>("GetTeamLeaderboardRequest", request,
                            GetTeamLeaderboardResult, ErrorCallback);
        }

        private void GetTeamLeaderboardResult(GenericWebResponse response)
        {
            // res is read without a null check, so the reply object is expected to be a
            // GetTeamLeaderboardResponse.
            GetTeamLeaderboardResponse res = response.Object as GetTeamLeaderboardResponse;

            // Starts as null so any non-success result reports null instead of a list. For
            // example, a failed lookup calls Response with that result and null.
            List<TeamLeaderboardEntry> leaderboard = null;
            if (res.Result == ServerResult.Success)
            {
                leaderboard = res.Leaderboard;
            }

            Response(res.Result, leaderboard);
        }
    }

    /// <summary>
    /// Lists teams. As with the recommended list, the request is sent empty and is identified only
    /// by its op code.
    /// </summary>
    public class GetTeamListOperation : BaseOperation
    {
        public GetTeamListOperation(ServerManager server)
            : base(server)
        {
        }

        public override void Request()
        {
            Logger.Debug("GetTeamListOperation::Request ");
            GetTeamListRequest request = new GetTeamListRequest();

            Manager.PhotonClient.OnResponseCallback += GetTeamListResult;
            Manager.PhotonClient.QueueRequest<GetTeamListRequest, GetTeamListResponse>(ClientOpCode.GetTeamList, request, Manager.Token);

        }
        private void GetTeamListResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            if (res.ResponseCode == ClientResponseCode.GetTeamList)
            {
                Manager.PhotonClient.OnResponseCallback -= GetTeamListResult;

                Response(result, res.Payload);
            }
        }
    }

    /// <summary>
    /// Looks up one member of a given team by TeamID and TeamMemberID.
    /// </summary>
    public class GetTeamMemberInfoByUIDOperation : BaseOperation
    {
        public GetTeamMemberInfoByUIDOperation(ServerManager server)
            : base(server)
        {
        }
        public int TeamID { get; set; }
        public long TeamMemberID { get; set; }

        public override void Request()
        {
            Logger.Debug("GetTeamMemberInfoOperation::Request ");
            GetTeamMemberInfoRequest request = new GetTeamMemberInfoRequest();
            request.TeamID = TeamID;
            request.TeamMemberID = TeamMemberID;

            Manager.PhotonClient.OnResponseCallback += GetTeamMemberInfoResult;
            Manager.PhotonClient.QueueRequest<GetTeamMemberInfoRequest, GetTeamMemberInfoResponse>(ClientOpCode.GetTeamMemberInfo, request, Manager.Token);

        }
        private void GetTeamMemberInfoResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            // This class and GetTeamMemberInfoOperation send the same op code and wait for the
            // same response code. A reply is therefore taken by whichever matching handler is
            // attached, not tied to the object that sent the request.
            if (res.ResponseCode == ClientResponseCode.GetTeamMemberInfo)
            {
                Manager.PhotonClient.OnResponseCallback -= GetTeamMemberInfoResult;

                Response(result, res.Payload);
            }
        }
    }

    /// <summary>
    /// Looks up the current user's own member info: TeamMemberID is taken from Manager.UId and
    /// TeamID is left at its default value.
    /// </summary>
    public class GetTeamMemberInfoOperation : BaseOperation
    {
        public GetTeamMemberInfoOperation(ServerManager server)
            : base(server)
        {
        }

        public override void Request()
        {
            Logger.Debug("GetTeamMemberInfoOperation::Request ");
            GetTeamMemberInfoRequest request = new GetTeamMemberInfoRequest();
            // Manager.UId is read when Request runs, so it reflects the signed-in user at that
            // moment.
            request.TeamMemberID = Manager.UId;

            Manager.PhotonClient.OnResponseCallback += GetTeamMemberInfoResult;
            Manager.PhotonClient.QueueRequest<GetTeamMemberInfoRequest, GetTeamMemberInfoResponse>(ClientOpCode.GetTeamMemberInfo, request, Manager.Token);

        }
        private void GetTeamMemberInfoResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            if (res.ResponseCode == ClientResponseCode.GetTeamMemberInfo)
            {
                Manager.PhotonClient.OnResponseCallback -= GetTeamMemberInfoResult;

                Response(result, res.Payload);
            }
        }
    }

    /// <summary>
    /// Fetches the pending list for the member given by TeamMemberId, which is copied into the
    /// request's TeamMemberID field.
    /// </summary>
    public class GetTeamPendingListOperation : BaseOperation
    {
        public GetTeamPendingListOperation(ServerManager server)
            : base(server)
        {
        }

        public long TeamMemberId { get; set; }

        public override void Request()
        {
            Logger.Debug("GetTeamPendingListOperation::Request ");
            GetTeamPendingListRequest request = new GetTeamPendingListRequest();
            request.TeamMemberID = TeamMemberId;

            Manager.PhotonClient.OnResponseCallback += GetTeamPendingListResult;
            Manager.PhotonClient.QueueRequest<GetTeamPendingListRequest, GetTeamPendingListResponse>(ClientOpCode.GetTeamPendingList, request, Manager.Token);

        }

        private void GetTeamPendingListResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            // The pending-list reply is recognised only by this code; the payload's contents are
            // not examined here.
            if (res.ResponseCode == ClientResponseCode.GetTeamPendingList)
            {
                Manager.PhotonClient.OnResponseCallback -= GetTeamPendingListResult;

                Response(result, res.Payload);
            }
        }
    }

    /// <summary>
    /// Reads one team's rank from the leaderboard web service, using TeamId and the session token.
    /// </summary>
    public class GetTeamRankOperation : BaseOperation
    {
        public GetTeamRankOperation(ServerManager parent)
           : base(parent)
        {
        }

        public int TeamId { get; set; }

        public override void Request()
        {
            Logger.Debug("GetTeamRankOperation::Request");

            GetTeamRankRequest request = new GetTeamRankRequest();
            // Here the token goes into the request body, unlike the Photon operations, which pass
            // Manager.Token as a separate QueueRequest argument.
            request.TeamId = TeamId;
            request.Token = Manager.Token;

            Manager.LeaderboardClient.QueueRequest<GetTeamRankRequest, GetTeamRankResponse>("GetTeamRankRequest", request,
                            GetTeamRankResult, ErrorCallback);
        }

        private void GetTeamRankResult(GenericWebResponse response)
        {
            GetTeamRankResponse res = response.Object as GetTeamRankResponse;

            // Callers receive 0 whenever the result is not Success. For example, a failed lookup
            // reports that result with rank 0, so the code must be checked before the rank is
            // used.
            int rank = 0;
            if (res.Result == ServerResult.Success)
            {
                rank = res.Rank;
            }

            Response(res.Result, rank);
        }
    }

    /// <summary>
    /// Searches teams by name. TeamName goes into the request with no trimming or length check
    /// here.
    /// </summary>
    public class SearchTeamOperation : BaseOperation
    {
        public SearchTeamOperation(ServerManager server)
            : base(server)
        {
        }

        public string TeamName { get; set; }

        public override void Request()
        {
            Logger.Debug("SearchTeamOperation::Request ");
            SearchTeamRequest request = new SearchTeamRequest();
            request.TeamName = TeamName;

            Manager.PhotonClient.OnResponseCallback += SearchTeamResult;
            Manager.PhotonClient.QueueRequest<SearchTeamRequest, SearchTeamResponse>(ClientOpCode.SearchTeam, request, Manager.Token);

        }
        private void SearchTeamResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            if (res.ResponseCode == ClientResponseCode.SearchTeam)
            {
                Manager.PhotonClient.OnResponseCallback -= SearchTeamResult;

                Response(result, res.Payload);
            }
        }
    }

    /// <summary>
    /// Applies the given TeamAction to member MemberID in team TeamID and returns the reply
    /// payload.
    /// </summary>
    public class TeamMemberOperation : BaseOperation
    {
        public TeamMemberOperation(ServerManager server)
            : base(server)
        {
        }

        public Domain.Enum.TeamAction Action { get; set; }
        public int TeamID { get; set; }
        public long MemberID { get; set; }
        public Faction Faction { get; set; }

        public override void Request()
        {
            Logger.Debug("TeamMemberOperation::Request ");
            TeamMemberRequest request = new TeamMemberRequest();
            // The action value is forwarded as is; the client does not branch on it.
            request.Action = Action;
            request.TeamID = TeamID;
            request.MemberID = MemberID;

            Manager.PhotonClient.OnResponseCallback += TeamMemberResult;
            Manager.PhotonClient.QueueRequest<TeamMemberRequest, TeamMemberResponse>(ClientOpCode.TeamMember, request, Manager.Token);

        }
        private void TeamMemberResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            if (res.ResponseCode == ClientResponseCode.TeamMember)
            {
                Manager.PhotonClient.OnResponseCallback -= TeamMemberResult;

                Response(result, res.Payload);
            }
        }
    }
}
