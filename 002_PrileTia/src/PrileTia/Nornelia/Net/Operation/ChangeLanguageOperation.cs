/*
 * Sets the player's language code on the server with one Photon request and returns the result
 * with the reply payload. ChangeLanguageResult is attached to the client's shared response event
 * before the request is queued. It ignores replies carrying another response code and unsubscribes
 * when the ChangeLanguage reply comes, so each instance handles at most one matching reply.
 */
namespace PrileTia.Nornelia.Net.Operation
{
    using System;
    using PrileTia.Nornelia.Net.Photon;
    using PrileTia.Nornelia.Net.Photon.Dto;
    using PrileTia.Nornelia.Net.Result;
    using PrileTia.Nornelia.Net.Web;
    using PrileTia.Nornelia.Net.Web.Dto;
    using PrileTia.Nornelia.Net.Photon.Enum;

    /// <summary>
    /// 修改语言请求操作类
    /// </summary>
    public class ChangeLanguageOperation : BaseOperation
    {
        public ChangeLanguageOperation(ServerManager parent) : base(parent)
        {

        }

        /// <summary>
        /// 语言编号
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// 发起请求
        /// </summary>
        override public void Request()
        {
            Logger.Debug("ChangeLanguageOperation::Request");
            ChangeLanguageRequest req = new ChangeLanguageRequest();
            req.Language = Language;
            Manager.PhotonClient.OnResponseCallback += ChangeLanguageResult;
            Manager.PhotonClient.QueueRequest<ChangeLanguageRequest, ChangeLanguageResponse>((byte)ClientMessageCode.ChangeLanguage, req, Manager.Token);
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void ChangeLanguageResult(ServerResult result, Object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            // The log line and the detach happen only for the matching code, and other replies
            // pass without effect.
            if (resp.ResponseCode == ClientResponseCode.ChangeLanguage)
            {
                Logger.Debug("ChangeLanguageOperation::ChangeLanguageResult");
                Manager.PhotonClient.OnResponseCallback -= ChangeLanguageResult;
                Response(result, resp.Payload);
            }
        }
    }
}
