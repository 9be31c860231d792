/*
 * Changes the account password with one web request carrying the old and new passwords and the
 * session token. It reports the server's result code with no payload, and nothing on the manager
 * is updated on success. Transport failures skip ChangePasswordResult and reach the base
 * ErrorCallback, which reports a generic client error.
 */
namespace PrileTia.Nornelia.Net.Operation
{
    using System;
    using PrileTia.Nornelia.Net.Result;
    using PrileTia.Nornelia.Net.Web;
    using PrileTia.Nornelia.Net.Web.Dto;

    /// <summary>
    /// 修改密码操作类
    /// </summary>
    public class ChangePasswordOperation : BaseOperation
    {
        public ChangePasswordOperation(ServerManager parent) : base(parent)
        {
        }

        /// <summary>
        /// 新密码
        /// </summary>
        public string NewPassword { get; set; }

        /// <summary>
        /// 旧密码
        /// </summary>
        public string OldPassword { get; set; }

        /// <summary>
        /// 发起请求
        /// </summary>
        override public void Request()
        {
            Logger.Debug("ChangePasswordOperation::Register Step 0");
            ChangePasswordRequest req = new ChangePasswordRequest { NewPassword = NewPassword, Token = Manager.Token, OldPassword = OldPassword }; ;
            Manager.WebClient.QueueRequest<ChangePasswordRequest, ChangePasswordResponse>("ChangePasswordRequest", req, new WebResponseCallback(ChangePasswordResult), new WebErrorCallback(ErrorCallback));
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void ChangePasswordResult(GenericWebResponse response)
        {
            // This is a direct cast, so a reply object of another type throws rather than becoming
            // null.
            ChangePasswordResponse resp = (ChangePasswordResponse)response.Object;
            Logger.Debug("ChangePasswordOperation::ChangePasswordResult: " + resp.Result);
            Response(resp.Result, null);
        }
    }
}
