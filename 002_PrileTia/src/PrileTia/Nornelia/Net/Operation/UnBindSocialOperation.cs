/*
 * Unbinds an external social account in three stages: the provider unbinds locally, the server is
 * asked to unbind through a queued web request, and then the provider runs its external unbind
 * before the operation reports RESULT_OK. Each stage attaches a provider event handler just before
 * triggering that event, and the handler detaches itself, so every handler runs once per request.
 * Provider and Data must be set before Request; Username and Password are sent to the server and
 * are optional. A failed local unbind ends with GenericClientError, and a failed server call
 * forwards the server's own result.
 */
using System;
using PrileTia.Nornelia.Net.Result;

using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.External.Social;
using PrileTia.Nornelia.Net.Web;

namespace PrileTia.Nornelia.Net.Operation
{
    public class UnBindSocialOperation : BaseOperation
    {
        public UnBindSocialOperation(ServerManager parent) : base(parent) { }

        public ISocialProvider Provider { get; set; }
        public ISocialData Data { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public override void Request()
        {
            Logger.Debug("UnBindSocialOperation::Request");
            // The handler is attached before UnBindingAccount is called, so a result raised during
            // that call is still caught.
            Provider.OnUnBindAccount += HandleOnUnBindAccount;
            Provider.UnBindingAccount(Data);
        }

        /// <summary>
        /// First stage: the external provider unbinds locally, and only on UnBindSuccess is the
        /// server told; any other result ends with GenericClientError.
        /// </summary>
        private void HandleOnUnBindAccount(ISocialResult result)
        {
            Logger.Debug("UnBindSocialOperation::HandleOnUnBindAccount");
            Provider.OnUnBindAccount -= HandleOnUnBindAccount;
            if (result.Result == SocialResult.UnBindSuccess)
            {
                var request = new UnBindExternalAccountRequest()
                {
                    UId = Manager.UId,
                    UserId = result.UserId,
                    Username = Username,
                    Password = Password,
                    AccessToken = result.AccessToken,
                    ExternalProvider = result.ProviderType,
                };

                Manager.WebClient.QueueRequest<UnBindExternalAccountRequest, UnBindExternalAccountResponse>(
                    "UnBindExternalAccountRequest", request, UnBindSocialResult, ErrorCallback);
            }
            else
            {
                Response(ServerResult.GenericClientError, null);
            }
        }

        public void UnBindSocialResult(GenericWebResponse response)
        {
            var responseobj = response.Object as UnBindExternalAccountResponse;
            Logger.Debug("UnBindSocialOperation::BindSocialResult:" + responseobj.Result);

            if (responseobj.Result == ServerResult.RESULT_OK)
            {
                if (responseobj.UserInfo != null)
                {
                    // The cached UserInfo is replaced only when the server sends one; a null
                    // UserInfo keeps the current value.
                    Manager.UserInfo = responseobj.UserInfo;
                }
                // The handler is attached before ExternalUnbind is called, so a result raised
                // synchronously is not missed.
                Provider.OnUnBindAccountResult += HandleOnUnBindAccountResult;
                Provider.ExternalUnbind();
            }
            else
            {
                Response(responseobj.Result, null);
            }
        }

        private void HandleOnUnBindAccountResult(ISocialResult result)
        {
            // Stored account credentials are replaced only when both strings are non-empty. For
            // example, an empty Password leaves the previous credentials in place.
            if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
            {
                Manager.SetActualAccountInfo(Username, Password);
            }
            Logger.Debug("UnBindSocialOperation::HandleOnUnBindAccountResult:" + result);
            Provider.OnUnBindAccountResult -= HandleOnUnBindAccountResult;
            // The external unbind result is only logged; the operation reports RESULT_OK whatever
            // that result holds.
            Response(ServerResult.RESULT_OK, null);
        }
    }
}
