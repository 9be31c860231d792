/*
 * Fetches the details of the clan with ClanID from the Photon server. Request builds a
 * GetClanInfoRequest and attaches GetClanInfoResult to the shared response event before queueing
 * the request with the session token. The handler ignores replies with other codes. On the
 * GetClanInfo code it detaches itself and passes back only the clanInfo inside the response, not
 * the whole payload.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetClanInfoOperation : BaseOperation
    {
        public GetClanInfoOperation(ServerManager parent)
            : base(parent) { }

        public int ClanID { get; set; }
        public override void Request()
        {
            Logger.Debug("GetClanInfoOperation::Request " + ClanID.ToString());
            GetClanInfoRequest r = new GetClanInfoRequest();
            r.ClanID = this.ClanID;

            Manager.PhotonClient.OnResponseCallback += GetClanInfoResult;
            Manager.PhotonClient.QueueRequest<GetClanInfoRequest, GetClanInfoResponse>((byte)ClientRequestCode.GetClanInfo, r, this.Manager.Token);

        }

        private void GetClanInfoResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if (response.ResponseCode == ClientResponseCode.GetClanInfo)
            {
                Manager.PhotonClient.OnResponseCallback -= GetClanInfoResult;
                GetClanInfoResponse r = response.Payload as GetClanInfoResponse;
                // If the payload is not a GetClanInfoResponse, the as cast gives null and Response
                // receives null instead of clan info.
                Response(result, r != null ? r.clanInfo : null);
            }
        }



    }
}
