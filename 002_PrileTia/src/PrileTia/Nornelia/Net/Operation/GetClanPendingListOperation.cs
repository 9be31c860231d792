/*
 * Requests the pending list for the user with ClanMemberId from the Photon server. Request sends
 * that id as UserID, attaches GetClanPendingListResult to the shared response event and then
 * queues the request with the session token. The handler ignores replies with other codes. On the
 * GetClanPendingList code it detaches itself and forwards the result and the raw payload to
 * Response.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetClanPendingListOperation : BaseOperation
    {
        public GetClanPendingListOperation(ServerManager parent)
            : base(parent) { }
        public long ClanMemberId { get; set; }

        public override void Request()
        {
            Logger.Debug("GetClanPendingListOperation::Request");
            GetClanPendingListRequest r = new GetClanPendingListRequest();
            // The property ClanMemberId fills the request field named UserID.
            r.UserID = this.ClanMemberId;

            Manager.PhotonClient.OnResponseCallback += GetClanPendingListResult;
            Manager.PhotonClient.QueueRequest<GetClanPendingListRequest, GetClanPendingListResponse>((byte)ClientRequestCode.GetClanPendingList, r, this.Manager.Token);
        }

        private void GetClanPendingListResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if (response.ResponseCode == ClientResponseCode.GetClanPendingList)
            {
                Manager.PhotonClient.OnResponseCallback -= GetClanPendingListResult;
                Response(result, response.Payload);

            }
        }
    }
}
