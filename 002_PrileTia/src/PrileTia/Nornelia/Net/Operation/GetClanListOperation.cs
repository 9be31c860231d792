/*
 * Requests the list of clans from the Photon server. The request takes no arguments apart from the
 * session token. Request attaches GetClanListResult to the shared response event before queueing
 * the request, so the handler is already listening for the reply. The handler ignores every other
 * response code. On GetClanList it detaches itself and passes the result and the raw payload to
 * Response.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetClanListOperation : BaseOperation
    {
        public GetClanListOperation(ServerManager parent) : base(parent) { }

        public override void Request()
        {
            Logger.Debug("GetClanListOperation::Request");
            GetClanListRequest r = new GetClanListRequest(); 

            Manager.PhotonClient.OnResponseCallback += GetClanListResult;
            Manager.PhotonClient.QueueRequest<GetClanListRequest, GetClanListResponse>((byte)ClientRequestCode.GetClanList, r, this.Manager.Token);

        }

        private void GetClanListResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if (response.ResponseCode == ClientResponseCode.GetClanList)
            {
                Manager.PhotonClient.OnResponseCallback -= GetClanListResult;
                Response(result, response.Payload);
            }
        }
    }
}
