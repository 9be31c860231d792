/*
 * Looks up one clan member's info on the Photon server by user id. Request sends UId as
 * ClanMemberID, attaches GetClanMemberInfoResult to the shared response event and queues the
 * request with the session token. The handler accepts a reply only when it fits this lookup. It
 * then detaches itself and returns just the member info.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetClanMemberInfoByUIdOperation : BaseOperation
    {
        public GetClanMemberInfoByUIdOperation(ServerManager parent)
            : base(parent) { }

        public long UId { get; set; }
        public override void Request()
        {
            Logger.Debug("GetClanMemberInfoByUIdOperation::Request");
            // UId is sent as the member id and is also the value the handler checks the reply's
            // MemberID against.
            GetClanMemberInfoRequest r = new GetClanMemberInfoRequest() { ClanMemberID = this.UId };
            Manager.PhotonClient.OnResponseCallback += GetClanMemberInfoResult;
            Manager.PhotonClient.QueueRequest<GetClanMemberInfoRequest, GetClanMemberInfoResponse>((byte)ClientRequestCode.GetClanMemberInfo, r, this.Manager.Token);

        }

        private void GetClanMemberInfoResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            GetClanMemberInfoResponse r = response.Payload as GetClanMemberInfoResponse;
            // Shares the GetClanMemberInfo code with GetClanMemberInfoOperation, so a reply that
            // carries another member's info is left for that lookup; a reply with no member info
            // can't be told apart and is taken.
            if (response.ResponseCode == ClientResponseCode.GetClanMemberInfo
                && (r == null || r.clanMemberInfo == null || r.clanMemberInfo.MemberID == UId))
            {
                Manager.PhotonClient.OnResponseCallback -= GetClanMemberInfoResult;
                // Only clanMemberInfo is passed on. It is null when the payload has no member info
                // or is not a GetClanMemberInfoResponse.
                Response(result, r != null ? r.clanMemberInfo : null);
            }
        }

    }
}
