/*
 * Sends the referral ID together with the session token to the web server and reports the server's
 * result code back through the shared operation callback. Request queues the web call,
 * AddReferralResult receives the reply, and transport failures go to the base ErrorCallback, which
 * reports a generic client error.
 */
using System;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net;

namespace Assets.Scripts.WebServer.Net.Operation
{
    public class AddReferralOperation : BaseOperation
    {
        public AddReferralOperation(ServerManager parent) : base(parent)
        {
        }

        public string ReferralId { get; set; }

        override public void Request()
        {
            Logger.Debug("AddReferralOperation::Request");
            var req = new AddReferralRequest { ReferralId = ReferralId, Token = Manager.Token };
            // The string key names the request for the web client. A reply lands in
            // AddReferralResult and a transport error lands in ErrorCallback.
            Manager.WebClient.QueueRequest<AddReferralRequest, AddReferralResponse>("AddReferralRequest", req, new WebResponseCallback(AddReferralResult), new WebErrorCallback(ErrorCallback));
        }

        void AddReferralResult(GenericWebResponse webResponse)
        {
            AddReferralResponse resp = webResponse.Object as AddReferralResponse;
            if (resp != null)
            {
                Logger.Debug("AddReferralOperation::AddReferralResult: " + resp.Result);
                if (resp.Result == PrileTia.Nornelia.Net.Result.ServerResult.Success)
                {

                }
            }
            // Answers with the server's own result code; a missing response is a client error.
            Response(resp != null ? resp.Result : PrileTia.Nornelia.Net.Result.ServerResult.GenericClientError, null);
        }
    }
}
