/*
 * Sends a clan member action to the Photon server and returns the reply payload through Response.
 * Request copies Action, ClanID, ClanMemberID, Gold and Gem into a ClanMemberModRequest. It
 * attaches ClanMemberModResult to the shared response event and then queues the request with the
 * manager's token. The handler waits for a reply carrying the ClanMemberMod code.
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
    public class ClanMemberModOperation : BaseOperation
    {
        public ClanMemberModOperation(ServerManager parent)
            : base(parent) { }
        public ClanAction Action { get; set; }
        public int ClanID { get; set; }
        public long ClanMemberID { get; set; }
        public ClanMemberRole Role { get; set; }
        public int Gold { get; set; }
        public int Gem { get; set; }

        public override void Request()
        {
            Logger.Debug("ClanMemberModOperation::Request " + ClanID.ToString());
            ClanMemberModRequest r = new ClanMemberModRequest();
            r.Action = this.Action;
            r.ClanID = this.ClanID;
            // The request names this field MemberID, and it is filled from ClanMemberID.
            r.MemberID = this.ClanMemberID;
            r.Gold = this.Gold;
            r.Gem = this.Gem;

            Manager.PhotonClient.OnResponseCallback += ClanMemberModResult;
            Manager.PhotonClient.QueueRequest<ClanMemberModRequest, ClanMemberModResponse>((byte)ClientRequestCode.ClanMemberMod, r, this.Manager.Token);

        }

        /// <summary>
        /// Every Photon response passes through here while the handler is attached. A reply with
        /// another code is ignored and keeps the handler attached. Only a ClanMemberMod reply
        /// detaches it and reports the result and the payload, without converting either.
        /// </summary>
        private void ClanMemberModResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if (response.ResponseCode == ClientResponseCode.ClanMemberMod)
            {
                Manager.PhotonClient.OnResponseCallback -= ClanMemberModResult;
                Response(result, response.Payload);
            }
        }
    }
}
