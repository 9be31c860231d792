/*
 * Requests world ranks for the player's friends and for the player, through the leaderboard web
 * client, and reports them as a flat list.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Web;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetFriendLeaderboardOperation : BaseOperation
    {
        public GetFriendLeaderboardOperation(ServerManager parent)
            : base(parent)
        {

        }

        public override void Request()
        {
            Logger.Debug("GetLeaderboardOperation::Request" + Manager.FriendList.Count);

            var req = new GetFriendsWorldRanksRequest();
            // Ids come from the keys of the manager's friend list, and the player's own id is
            // appended so the player's rank is requested too. With no friends, the list holds only
            // that one id.
            req.FriendList = new List<long>(Manager.FriendList.Keys);
            req.FriendList.Add(Manager.UserInfo.UId);
            req.Token = Manager.Token;
            Manager.LeaderboardClient.QueueRequest<GetFriendsWorldRanksRequest, GetFriendsWorldRanksResponse>(
                "GetFriendsWorldRanksRequest", req, this.GetFriendLeaderboardResult, this.ErrorCallback);
        }

        private void GetFriendLeaderboardResult(GenericWebResponse response)
        {
            var resp = response.Object as GetFriendsWorldRanksResponse;
            List<LeaderboardEntry> payload = null;
            if (resp.Result == Net.Result.ServerResult.SUCCESS)
            {
                // The rank map's values are copied into a new list, so the keys are dropped and
                // the order follows the map's enumeration.
                payload = new List<LeaderboardEntry>(resp.RankList.Values);
            }
            Response(resp.Result, payload);
        }

    }
}
