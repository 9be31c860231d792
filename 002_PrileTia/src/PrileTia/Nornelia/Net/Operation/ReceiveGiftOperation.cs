/*
 * Asks the Photon server to claim a gift, identified by its position and an optional gift id, and
 * returns the response payload. It listens on the shared Photon response event. It handles the
 * response and detaches only when the code is ReceiveGift.
 */
using UnityEngine;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Operation{
	public class ReceiveGiftOperation : BaseOperation {
		public ReceiveGiftOperation(ServerManager server) : base(server)
		{
			
		}
		
		public int GiftPos {get;set;}
		/// <summary>
		/// Nullable, so a request can be sent with only the position and a null id.
		/// </summary>
		public int? GiftId {get;set;}
		
		public override void Request ()
		{
			Logger.Debug("ReceiveGiftOperation::Request");
			ReceiveGiftRequest request = new ReceiveGiftRequest();
			request.giftPos = GiftPos;
			request.GiftId = GiftId;
			Manager.PhotonClient.OnResponseCallback += ReceiveGiftResponseResult;
			Manager.PhotonClient.QueueRequest<ReceiveGiftRequest, ReceiveGiftResponse>(RequestNumber.ReceiveGift, request, Manager.Token);
		}
		
		private void ReceiveGiftResponseResult(ServerResult result, object param)
		{	
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.ReceiveGift)
			{
				Manager.PhotonClient.OnResponseCallback -= ReceiveGiftResponseResult;
				Response(result, response.Payload);
			}
		}
	}
}
