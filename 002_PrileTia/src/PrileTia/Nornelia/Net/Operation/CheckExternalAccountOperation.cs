/*
 * Asks the web service whether an account with Id exists for the chosen external provider. Request
 * sends the id, the provider and the manager's session token under the name
 * "CheckExternalAccountRequest". The web client then calls CheckExternalAccountResult on a reply,
 * or the base ErrorCallback on failure. The result step logs the server's Result code and reports
 * it with the Exists flag as the value.
 */
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web.Enum;


namespace PrileTia.Nornelia.Net.Operation
{
    public class CheckExternalAccountOperation : BaseOperation
    {
        public CheckExternalAccountOperation(ServerManager parent)
            : base(parent) { }

        public ExternalProvider ExternalProvider { get; set; }

        public string Id { get; set; }

        public override void Request()
        {
            Logger.Debug("CheckExternalAccountOperation::Request");
            CheckExternalAccountRequest request = new CheckExternalAccountRequest()
            {
                Id = this.Id,
                Token = Manager.Token,
                ExternalProvider = ExternalProvider
            };

            Manager.WebClient.QueueRequest<CheckExternalAccountRequest, CheckExternalAccountResponse>("CheckExternalAccountRequest", request, CheckExternalAccountResult, ErrorCallback);
        }

        private void CheckExternalAccountResult(GenericWebResponse res)
        {
            CheckExternalAccountResponse r = (CheckExternalAccountResponse)res.Object;
            Logger.Debug("CheckExternalAccountOperation::CheckExternalAccountResult: " + r.Result);

            Response(r.Result, r.Exists);

        }
    }
}
