/*
 * Requests player info for a given user id over Photon and reports it via Response. Request
 * registers the handler on the shared response event, then queues a PlayerInfoRequest carrying
 * UId. The handler waits for a GetPlayerInfo reply, unsubscribes, and on Success passes on only
 * the PlayerInfo from the payload.
 */
using System;

using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetPlayerInfoByUIdOperation : BaseOperation
		{
				public GetPlayerInfoByUIdOperation (ServerManager parent) : base (parent)
				{
				}
		
				public Int64 UId { get; set; }
		
				public override void Request ()
				{
						Logger.Debug ("GetPlayerInfoByUIdOperation::Request");
						Manager.PhotonClient.OnResponseCallback += this.GetPlayerInfoResponseResult;
						Manager.PhotonClient.QueueRequest<PlayerInfoRequest, PlayerInfoResponse> (
				(byte)ClientRequestCodes.GetPlayerInfo,
				new PlayerInfoRequest () {UId = UId },//Just Pass the UId
				Manager.Token);
				}
		
				private void GetPlayerInfoResponseResult (ServerResult result, object param)
				{
						Logger.Debug ("GetPlayerInfoByUIdOperation::GetPlayerInfoByUIdResponseResult " + result);
						PhotonResponse response = param as PhotonResponse;	
						if (response.ResponseCode == ClientResponseCode.GetPlayerInfo) {			
								Manager.PhotonClient.OnResponseCallback -= this.GetPlayerInfoResponseResult;
								PlayerInfoResponse _response = response.Payload as PlayerInfoResponse;
								if (result == ServerResult.Success) {//send small player info.
										Response (result, _response.PlayerInfo);
								} else {
										// On any non-Success result the whole PhotonResponse, not
										// its payload, is passed on.
										Response (result, param);
								}
						}
				}
		}
}//End of namespace
