/*
 * Turns a guest account into a registered one through a chain of three queued web requests. The
 * first sends the username, password, referral id, email and the manager's token. After each
 * RESULT_OK, the next handler stores the returned data on the manager and queues the following
 * request: account info, then profile info. Once the profile arrives, the credentials are saved as
 * the actual account and the profile response is returned. A non-OK result at any stage ends the
 * chain with that result and a null payload, and transport errors go to ErrorCallback. Each
 * request carries Manager.Token, so a valid token is needed before Request.
 */
using System;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;

namespace PrileTia.Nornelia.Net.Operation
{
    public class UpgradeGuestOperation : BaseOperation
    {
        public UpgradeGuestOperation(ServerManager parent) : base(parent) { }

        public string Username { get; set; }
        public string Password { get; set; }
        public string ReferralId { get; set; }
        public string Email { get; set; }

        public override void Request()
        {
            Logger.Debug("UpgradeGuestOperation::Register Step 0");

            var request = new UpgradeGuestRequest()
            {
                Username = this.Username,
                Password = this.Password,
                ReferralId = ReferralId,
                UserEmail = Email,
                Token = Manager.Token
            };

            Manager.WebClient.QueueRequest<UpgradeGuestRequest, UpgradeGuestResponse>(
                "UpgradeGuestRequest", request, LoginAccountResult, ErrorCallback);
        }

        private void LoginAccountResult(GenericWebResponse response)
        {
            // A direct cast throws InvalidCastException if the object is of another type, whereas
            // the later handlers use `as`.
            var responseobj = (UpgradeGuestResponse)response.Object;
            Logger.Debug("UpgradeGuestOperation::Register Step 1: " + responseobj.Result);
            if (responseobj.Result == ServerResult.RESULT_OK)
            {
                Logger.Debug("UpgradeGuestOperation::Register Step 2: START");

                // Guest info is cleared before the follow-up fetches. If a later stage fails, the
                // guest info is already gone and the new credentials have not yet been saved.
                Manager.ClearGuestAccountInfo();

                Logger.Debug("UpgradeGuestOperation::Register Step 4: END");

                // Sends UId 0 together with the session token.
                var request = new GetAccountInfoRequest()
                {
                    UId = 0,
                    Token = Manager.Token,
                };
                Manager.WebClient.QueueRequest<GetAccountInfoRequest, GetAccountInfoResponse>(
                    "GetAccountInfoRequest", request, GetAccountInfoResult, ErrorCallback);
            }
            else
            {
                Response(responseobj.Result, null);
            }
        }

        private void GetAccountInfoResult(GenericWebResponse response)
        {
            var responseobj = response.Object as GetAccountInfoResponse;
            Logger.Debug("UpgradeGuestOperation::Register Step 3: " + responseobj.Result);
            // The user-info listener is optional; the profile is fetched whenever the result is RESULT_OK.
            if (responseobj.Result == ServerResult.RESULT_OK)
            {
                Logger.Debug("UpgradeGuestOperation::Register Step 3: START");
                // UserInfo is assigned before the listener is invoked, so the listener reads the
                // new value.
                Manager.UserInfo = responseobj.userInfo;
                if (Manager.OnUserInfoUpdatedCallback != null)
                    Manager.OnUserInfoUpdatedCallback(ServerResult.RESULT_OK, null);

                var request = new GetProfileInfoRequest()
                {
                    UId = 0L,
                    Token = Manager.Token,
                };
                Manager.WebClient.QueueRequest<GetProfileInfoRequest, GetProfileInfoResponse>(
                    "GetProfileInfoRequest", request, GetProfileInfoResult, ErrorCallback);
            }
            else
            {
                Response(responseobj.Result, null);
            }
        }

        private void GetProfileInfoResult(GenericWebResponse response)
        {
            var responseobj = response.Object as GetProfileInfoResponse;
            Logger.Debug("UpgradeGuestOperation::Register Step 4: " + responseobj.Result);
            // Likewise, the profile listener is optional.
            if (responseobj.Result == ServerResult.RESULT_OK)
            {
                Logger.Debug("UpgradeGuestOperation::Register Step 4: START");
                // ProfileInfo is assigned before the listener fires, for the same reason as
                // UserInfo above.
                Manager.ProfileInfo = responseobj.profileInfo;
                if (Manager.OnPlayerProfileUpdatedCallback != null)
                    Manager.OnPlayerProfileUpdatedCallback(ServerResult.RESULT_OK, null);

                // Credentials become the actual account only after all three requests have
                // succeeded.
                Manager.SetActualAccountInfo(Username, Password);

                // The final payload is the GetProfileInfoResponse object itself.
                Response(responseobj.Result, response.Object);
            }
            else
            {
                Response(responseobj.Result, null);
            }
        }
    }
}
