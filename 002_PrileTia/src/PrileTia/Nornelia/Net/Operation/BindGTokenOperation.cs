/*
 * Binds a GToken invite code to the signed-in account through one web request carrying the code
 * and the session token. It reports the server's result code with no payload, and a transport
 * failure goes to the base ErrorCallback, which reports a generic client error.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using System;

namespace PrileTia.Nornelia.Net.Operation
{
    /// <summary>
    /// 绑定GToken邀请码类
    /// </summary>
    public class BindGTokenOperation : BaseOperation
    {
        public BindGTokenOperation(ServerManager parent) : base(parent)
        {

        }
        public string GTokenId
        {
            get;
            set;
        }

        public override void Request()
        {
            Logger.Debug("BindGTokenOperation::Request");
            GTokenBindRequest req = new GTokenBindRequest { GTokenId = GTokenId, Token = Manager.Token };
            Manager.WebClient.QueueRequest<GTokenBindRequest, GTokenBindResponse>("GTokenBindRequest", req, new WebResponseCallback(BindGTokenResult), new WebErrorCallback(ErrorCallback));
        }

        void BindGTokenResult(GenericWebResponse res)
        {
            // This is a direct cast, unlike the as-casts elsewhere, so a reply of another type
            // throws here instead of yielding null.
            GTokenBindResponse resp = (GTokenBindResponse)res.Object;
            Logger.Debug("BindGTokenOperation::BindGTokenResult: " + resp.Result);
            Response(resp.Result, null);
        } 
    }   
}
