/*
 * Links an external social account to the player in two stages. First the social provider performs
 * its own bind, then the returned user ID, access token and provider type are sent to the web
 * server under the player's UID. Any provider outcome other than BindSuccess ends with a generic
 * client error. On server success the reply's UserInfo, when present, replaces the manager's copy,
 * and the whole response object becomes the payload.
 */
using System;
using PrileTia.Nornelia.Net.External.Social;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;

namespace PrileTia.Nornelia.Net.Operation
{
    public class BindSocialOperation : BaseOperation
    {
        public BindSocialOperation(ServerManager parent) : base(parent)
        {
        }

        public ISocialProvider Provider
        {
            set;
            get;
        }

        public ISocialData Data
        {
            set;
            get;
        }

        override public void Request()
        {
            Logger.Debug("BindSocialOperation::Request");
            // Attached before BindingAccount is called so that the provider's result reaches this
            // operation.
            Provider.OnBindAccountResult += OnBindAccountResult;
            Provider.BindingAccount(Data);
        }

        void OnBindAccountResult(ISocialResult result)
        {
            Logger.Debug("BindSocialOperation::OnBindAccountResult");
            Provider.OnBindAccountResult -= OnBindAccountResult;
            if (result.Result == SocialResult.BindSuccess)
            {
                BindExternalAccountRequest req = new BindExternalAccountRequest
                {
                    UId = Manager.UId,
                    UserId = result.UserId,
                    AccessToken = result.AccessToken,
                    ExternalProvider = result.ProviderType
                };
                Manager.WebClient.QueueRequest<BindExternalAccountRequest, BindExternalAccountResponse>("BindExternalAccountRequest", req, new WebResponseCallback(BindSocialResult), new WebErrorCallback(ErrorCallback));
            }
            else
            {
                Response(ServerResult.GenericClientError, null);
            }
        }

        public void BindSocialResult(GenericWebResponse response)
        {
            BindExternalAccountResponse resp = response.Object as BindExternalAccountResponse;
            Logger.Debug("BindSocialOperation::BindSocialResult:" + resp.Result);
            if (resp.Result == ServerResult.Success)
            {
                if (resp.UserInfo != null)
                {
                    Manager.UserInfo = resp.UserInfo;
                }
            }
            // The full response object is the payload for failures too, not only on success.
            Response(resp.Result, response.Object);
        }
    }
}
