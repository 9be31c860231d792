/*
 * Sends a change of clan settings to the Photon server and returns the reply through the base
 * operation's Response. The caller sets the properties and then calls Request. Request copies them
 * into a ChangeClanSettingRequest, attaches ChangeClanSettingResult to the client's shared
 * response event, and queues the request with the manager's session token. Flags goes out as it
 * is, so the server decides from it which of the other fields to apply.
 */
using System;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
    public class ChangeClanSettingOperation : BaseOperation
    {
        public ChangeClanSettingOperation(ServerManager parent)
            : base(parent) { }

        public ClanSettingFlags Flags { get; set; }
        public int ClanID { get; set; }
        public ClanMode ClanMode { get; set; }
        public ClanLogo ClanLogo { get; set; }
        public int MinJoinLevel { get; set; }
        public string ClanMessage { get; set; }

        public override void Request()
        {
            Logger.Debug("ChangeClanSettingOperation::Request");
            ChangeClanSettingRequest r = new ChangeClanSettingRequest();
            r.Flags = this.Flags;
            r.ClanID = this.ClanID;
            r.Logo = this.ClanLogo;
            r.Mode = this.ClanMode;
            r.MinJoinLevel = this.MinJoinLevel;
            r.Message = this.ClanMessage;

            // The handler is attached before the request is queued, so it is already listening
            // whenever the reply is dispatched.
            Manager.PhotonClient.OnResponseCallback += ChangeClanSettingResult;
            Manager.PhotonClient.QueueRequest<ChangeClanSettingRequest, ChangeClanSettingResponse>((byte)ClientRequestCode.ChangeClanSetting, r, this.Manager.Token);

        }

        /// <summary>
        /// Every Photon response reaches this handler while it is attached. A reply with another
        /// code is ignored and leaves the handler in place. A ChangeClanSetting reply detaches the
        /// handler and passes the result and the raw payload on.
        /// </summary>
        private void ChangeClanSettingResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if (response.ResponseCode == ClientResponseCode.ChangeClanSetting)
            {
                Manager.PhotonClient.OnResponseCallback -= ChangeClanSettingResult;
                Response(result, response.Payload);
            }
        }
    }
}
