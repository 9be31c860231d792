/*
 * Fetches the clan member info of the signed-in user from the Photon server. Request sends -1 as
 * ClanMemberID, attaches GetClanMemberInfoResult to the shared response event and queues the
 * request with the session token. The handler accepts a reply when its member id equals the
 * manager's UId, or when it carries no member info. It then detaches itself and returns the whole
 * payload.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetClanMemberInfoOperation : BaseOperation
    {
        public GetClanMemberInfoOperation(ServerManager parent)
            : base(parent) { }

        public override void Request()
        {
            Logger.Debug("GetClanMemberInfoOperation::Request");
            // -1 goes out in place of a user's id, and the reply is matched against Manager.UId in
            // the handler.
            GetClanMemberInfoRequest r = new GetClanMemberInfoRequest() { ClanMemberID = -1 };
            Manager.PhotonClient.OnResponseCallback += GetClanMemberInfoResult;
            Manager.PhotonClient.QueueRequest<GetClanMemberInfoRequest, GetClanMemberInfoResponse>((byte)ClientRequestCode.GetClanMemberInfo, r, this.Manager.Token);

        }

        private void GetClanMemberInfoResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            GetClanMemberInfoResponse r = response.Payload as GetClanMemberInfoResponse;
            // A reply that carries another member's info belongs to a by-id lookup queued at the
            // same time; a reply with no member info can't be told apart and is taken.
            if (response.ResponseCode == ClientResponseCode.GetClanMemberInfo
                && (r == null || r.clanMemberInfo == null || r.clanMemberInfo.MemberID == Manager.UId))
            {
                Manager.PhotonClient.OnResponseCallback -= GetClanMemberInfoResult;
                // Unlike the by-id lookup, this passes the whole payload, not only clanMemberInfo.
                Response(result, response.Payload);
            }
        }
    }
}
