/*
 * Changes the account's email in two web calls. ChangeEmailRequest carries the new address, the
 * password and the session token, and on success GetAccountInfoRequest fetches the updated
 * account. A failure at either step ends the operation with that step's result and no payload, and
 * transport errors go to the base ErrorCallback.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using System;

namespace PrileTia.Nornelia.Net.Operation
{
    /// <summary>
    /// 修改绑定邮箱操作类
    /// </summary>
    public class ChangeEmailOperation : BaseOperation
    {
        public ChangeEmailOperation(ServerManager parent) : base(parent)
        {
        }

        /// <summary>
        /// 昵称
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 发起请求
        /// </summary>
        override public void Request()
        {
            Logger.Debug("ChangeEmailOperation::ChangeEmailRequest");
            ChangeEmailRequest req = new ChangeEmailRequest { NewEmail = Email, Password = Password, Token = Manager.Token };
            Manager.WebClient.QueueRequest<ChangeEmailRequest, ChangeEmailResponse>("ChangeEmailRequest", req, new WebResponseCallback(ChangeEmailResult), new WebErrorCallback(ErrorCallback));
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void ChangeEmailResult(GenericWebResponse response)
        {
            ChangeEmailResponse resp = response.Object as ChangeEmailResponse;
            // The account fetch starts only after the email change succeeds, and the operation is
            // then finished by GetAccountInfoResult, not here.
            if (resp.Result == ServerResult.Success)
            {
                GetAccountInfoRequest reqInfo = new GetAccountInfoRequest { UId = 0, Token = Manager.Token }; ;
                Manager.WebClient.QueueRequest<GetAccountInfoRequest, GetAccountInfoResponse>("GetAccountInfoRequest", reqInfo, new WebResponseCallback(GetAccountInfoResult), new WebErrorCallback(ErrorCallback));
            }
            else
            {
                Response(resp.Result, null);
            }
        }

        /// <summary>
        /// GetAccountInfo回调
        /// </summary>
        void GetAccountInfoResult(GenericWebResponse response)
        {
            Logger.Debug("ChangeEmailOperation::GetAccountInfoResult");
            GetAccountInfoResponse resp = response.Object as GetAccountInfoResponse;
            // UserInfo is replaced and the listener notified only when a listener is registered.
            // With none, even a successful reply finishes with no payload and leaves the manager's
            // UserInfo as it was.
            if (resp.Result == ServerResult.Success && Manager.OnUserInfoUpdatedCallback != null)
            {
                Manager.UserInfo = resp.userInfo;
                // Listeners are told about the update before Response queues the operation's own
                // result.
                Manager.OnUserInfoUpdatedCallback.Invoke(ServerResult.Success, null);
                Response(resp.Result, response.Object);
            }
            else
            {
                Response(resp.Result, null);
            }
        }
    }
}
