/*
 * Sends a free-form action, as a Type string and a Data string, to the Photon server and hands the
 * reply back through Response. Request builds a CustomActionRequest from the two properties,
 * attaches CustomActionResult to the shared response event and queues the request with the session
 * token. Neither string is inspected here. The handler ignores replies with other codes, and on
 * the CustomAction code it logs, detaches itself and forwards the result and the payload.
 */
using System;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class CustomActionOperation : BaseOperation
    {
        public CustomActionOperation(ServerManager parent)
            : base(parent) { }

        public string Type { get; set; }
        public string Data { get; set; }

        public override void Request()
        {

            Logger.Debug("CustomActionOperation::Request");
            CustomActionRequest r = new CustomActionRequest()
            {
                Type = this.Type,
                Data = this.Data
            };

            Manager.PhotonClient.OnResponseCallback += CustomActionResult;
            Manager.PhotonClient.QueueRequest<CustomActionRequest, CustomActionResponse>((byte)ClientRequestCode.CustomAction, r, this.Manager.Token);

        }

        private void CustomActionResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse );
            if ( response.ResponseCode == ClientResponseCode.CustomAction )
            {
                Logger.Debug("CustomActionOperation::CustomActionResult");
                Manager.PhotonClient.OnResponseCallback -= CustomActionResult;
                Response(result, response.Payload);
            }
        }
    }
}
