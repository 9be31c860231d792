/*
 * Requests a verification email for the signed-in session and then refreshes the account data in
 * two chained web calls. If the first reply succeeds, it triggers a GetAccountInfo request. Only
 * when that also succeeds are Manager.UserInfo replaced and the user-info-updated callback raised.
 * Response is called once, at whichever step ends the chain. A reply whose object is not the
 * expected DTO type ends the chain with InvalidData, and transport errors at either step go to
 * ErrorCallback.
 */
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;

namespace PrileTia.Nornelia.Net.Operation
{
    public class SendVerificationEmailOperation : BaseOperation {
        public SendVerificationEmailOperation(ServerManager parent) : base(parent)
        {
            
        }

        /** Request */
        public override void Request()
        {
            Logger.Debug("SendVerificationEmailOperation::Request");

            SendVerificationEmailRequest request = new SendVerificationEmailRequest {
                Token = Manager.Token,
            };

            Manager.WebClient.QueueRequest<SendVerificationEmailRequest, SendVerificationEmailResponse>(
                        "SendVerificationEmailRequest", request, SendVerificationEmailResult, ErrorCallback);
        }

        private void SendVerificationEmailResult(GenericWebResponse response)
        {
            SendVerificationEmailResponse resposne = response.Object as SendVerificationEmailResponse;
            if (resposne != null) {
                Logger.Debug("SendVerificationEmailOperation::SendVerificationEmailResult: " + resposne.Result.ToString());

                if (resposne.Result == ServerResult.Success) {
                    // The account lookup reuses the session token with UId 0, and its reply goes
                    // to GetAccountInfoResult instead of answering the caller directly.
                    Manager.WebClient.QueueRequest<GetAccountInfoRequest, GetAccountInfoResponse>("GetAccountInfoRequest", new GetAccountInfoRequest { UId = 0, Token = Manager.Token }, GetAccountInfoResult, ErrorCallback);
                }
                else {
                    Response(resposne.Result, null);
                }
            }
            else {
                Response(ServerResult.InvalidData, null);
            }
        }

        private void GetAccountInfoResult(GenericWebResponse response)
        {
            GetAccountInfoResponse res = response.Object as GetAccountInfoResponse;
            if (res != null) {
                Logger.Debug("SendVerificationEmailOperation::GetAccountInfoResult: " + res.Result);
                if (res.Result == ServerResult.Success) {
                    // UserInfo is set before the callback runs, so listeners read the refreshed
                    // data.
                    Manager.UserInfo = res.userInfo;

                    if (Manager.OnUserInfoUpdatedCallback != null) {
                        Manager.OnUserInfoUpdatedCallback(ServerResult.Success, null);
                    }

                    Response(res.Result, response.Object);
                }
                else {
                    Response(res.Result, null);
                }
            }
            else {
                Response(ServerResult.InvalidData, null);
            }
        }
    }
}
