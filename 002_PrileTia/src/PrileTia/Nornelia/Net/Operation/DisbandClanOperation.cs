/*
 * Asks the Photon server to disband the clan with ClanID and returns the reply through Response.
 * Request builds a DisbandClanRequest and attaches DisbandClanResult to the shared response event
 * before queueing the request with the session token. The handler ignores replies with other
 * codes. A DisbandClan reply detaches it and passes the result and the raw payload on.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;


namespace PrileTia.Nornelia.Net.Operation
{
    public class DisbandClanOperation : BaseOperation
    {
        public DisbandClanOperation(ServerManager parent)
            : base(parent) { }

        public int ClanID { get; set; }
        public override void Request()
        {
            Logger.Debug("DisbandClanOperation::Request");
            DisbandClanRequest r = new DisbandClanRequest();

            r.ClanID = this.ClanID;

            Manager.PhotonClient.OnResponseCallback += DisbandClanResult;
            Manager.PhotonClient.QueueRequest<DisbandClanRequest, DisbandClanResponse>((byte)ClientRequestCode.DisbandClan, r, this.Manager.Token);

        }

        private void DisbandClanResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if (response.ResponseCode == ClientResponseCode.DisbandClan)
            {
                Manager.PhotonClient.OnResponseCallback -= DisbandClanResult;
                Response(result, response.Payload);
            }
        }
    }
}
