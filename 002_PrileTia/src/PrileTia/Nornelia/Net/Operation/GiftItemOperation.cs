/*
 * Sends a gift of one item to another user over Photon. Request copies the receiver id, item id
 * and item type into a GiftItemRequest, hooks the handler onto the shared response event, and
 * queues the request with the manager's token. The handler ignores replies with other codes,
 * unsubscribes on the GiftItem reply, and passes that reply's payload and result to Response.
 */
using System;

using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

using PrileTia.Nornelia;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GiftItemOperation : BaseOperation
		{
				public GiftItemOperation (ServerManager server) : base (server) {}
				public Int64 RecieverUId { get; set; }
				public int ItemId { get; set; }
				public ItemType ItemType { get; set; }
				
				public override void Request ()
				{
						Logger.Debug ("GiftItemOperation::Request");
						GiftItemRequest request = new GiftItemRequest();
				request.ReceiverUId = RecieverUId;
				request.ItemId = ItemId;
				request.ItemType = ItemType;
						Manager.PhotonClient.OnResponseCallback += this.GiftItemResponseResult;
						Manager.PhotonClient.QueueRequest<GiftItemRequest, GiftItemResponse> (
				(byte)ClientRequestCodes.GiftItem,
				request,
				Manager.Token);
				}//End of request method
		
				private void GiftItemResponseResult (ServerResult result, object param)
				{
						PhotonResponse response = param as PhotonResponse;	
						if (response.ResponseCode == ClientResponseCode.GiftItem) {
								Manager.PhotonClient.OnResponseCallback -= this.GiftItemResponseResult;
								Response (result, response.Payload);
						}
				}
		}
}//End of namespace
