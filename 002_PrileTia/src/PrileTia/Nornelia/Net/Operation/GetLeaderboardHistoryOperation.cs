/*
 * Requests the leaderboard for one room type, month and year through the leaderboard web client
 * and hands the result to the base operation. Request copies the properties and the session token
 * into a request object, then queues it with a success callback and the base ErrorCallback. The
 * success callback passes the entry list on only when the server reports SUCCESS.
 */
using System;
using PrileTia.Nornelia.Net.Web;
using System.Collections.Generic;

using PrileTia.Nornelia;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Leaderboard.Dto;

using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Operation;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetLeaderboardHistoryOperation : BaseOperation
    {
        /// <summary>
        /// Set these before calling Request, which copies them into the outgoing request at that
        /// moment.
        /// </summary>
        public RoomType RoomType { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }

        public GetLeaderboardHistoryOperation(ServerManager parent) : base(parent){}

        public override void Request()
        {
            Logger.Debug("GetLeaderboardHistoryOperation::Request");
            GetLeaderboardHistoryRequest request = new GetLeaderboardHistoryRequest();
            request.RoomType = this.RoomType;
            request.Month = Month;
            request.Year = Year;
            request.Token = Manager.Token;
            Manager.LeaderboardClient.QueueRequest<GetLeaderboardHistoryRequest,
                                 GetLeaderboardHistoryResponse>(
                                 "GetLeaderboardHistoryRequest",
                                 request,
                                 new WebResponseCallback(GetLeaderboardHistoryResult),
                                 new WebErrorCallback(ErrorCallback));
        }

        private void GetLeaderboardHistoryResult(GenericWebResponse response)
        {
            GetLeaderboardHistoryResponse getLeaderboardHistoryResponse = response.Object as GetLeaderboardHistoryResponse;
            // Stays null for any result other than SUCCESS, so callers get a list only on success;
            // the result code is passed on either way.
            List<LeaderboardEntry> arLeaderboard = null;
            if(getLeaderboardHistoryResponse.Result   == PrileTia.Nornelia.Net.Result.ServerResult.SUCCESS)
            {
                arLeaderboard = getLeaderboardHistoryResponse.Leaderboard;
            }
            Response(getLeaderboardHistoryResponse.Result, arLeaderboard);
        }
    }
} 
