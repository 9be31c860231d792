/*
 * Fetches the latest prices for one item type over Photon. Request sends the type in the request
 * and attaches a handler to the shared response callback. Several of these operations can wait at
 * once, and each takes only the reply that echoes its own type or a reply with no payload.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetLatestPriceItemOperation : BaseOperation
    {
        public GetLatestPriceItemOperation(ServerManager server)
            : base(server)
        {
        }

        /// <summary>
        /// Sent with the request and compared with the type echoed back in the reply, so it must
        /// not change while the request is pending.
        /// </summary>
        public ItemType itemType { get; set; }

        public override void Request()
        {
            var req = new GetLatestPriceItemRequest();
            req.itemType = itemType;
            Manager.PhotonClient.OnResponseCallback += GetLatestPriceItemsResult;
            Manager.PhotonClient.QueueRequest<GetLatestPriceItemRequest, GetLatestPriceItemResponse>(
                Photon.Enum.ClientRequestCode.GetLatestPriceItem, req, Manager.Token);

        }

        private void GetLatestPriceItemsResult(ServerResult result, object param)
        {
            var photonResponse = param as PhotonResponse;
            if (photonResponse.ResponseCode == Photon.Enum.ClientResponseCode.GetLatestPriceItem)
            {
                var photonResponsePayload = photonResponse.Payload as GetLatestPriceItemResponse;
                // Responses share one code, so the echoed item type picks the operation that owns
                // it; others keep waiting. A failed reply has no payload and ends every waiting one.
                if (photonResponsePayload == null || photonResponsePayload.itemType == itemType)
                {
                    // For example, with operations for types A and B both waiting, a reply that
                    // echoes B ends only the B operation. The A operation stays attached for its
                    // own reply.
                    Manager.PhotonClient.OnResponseCallback -= GetLatestPriceItemsResult;
                    Response(result, photonResponsePayload != null ? photonResponsePayload.LatestItemPriceInfos : null);
                }
            }
        }
    }
}
