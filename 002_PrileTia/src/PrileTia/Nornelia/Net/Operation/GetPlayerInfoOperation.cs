/*
 * Requests the current user's player info over Photon and passes the raw reply payload to
 * Response. The handler is subscribed before queueing, ignores replies with other codes, and
 * detaches on the GetPlayerInfo reply.
 */
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetPlayerInfoOperation : BaseOperation
		{
				public GetPlayerInfoOperation (ServerManager parent) : base (parent)
				{
				}
		
				public override void Request ()
				{
						Logger.Debug ("GetPlayerInfoOperation::Request");
						Manager.PhotonClient.OnResponseCallback += this.GetPlayerInfoResponseResult;
						// Sends UId -1 instead of a specific id; GetPlayerInfoByUIdOperation uses
						// the same request code with a caller-supplied UId.
						Manager.PhotonClient.QueueRequest<PlayerInfoRequest, PlayerInfoResponse> (
				(byte)ClientRequestCodes.GetPlayerInfo,
				new PlayerInfoRequest () {UId = -1 },
				Manager.Token);
				}
		
				private void GetPlayerInfoResponseResult (Result.ServerResult result, object param)
				{
						PhotonResponse response = param as PhotonResponse;	
						if (response.ResponseCode == ClientResponseCode.GetPlayerInfo) {			
								Manager.PhotonClient.OnResponseCallback -= this.GetPlayerInfoResponseResult;						
								Response (result, response.Payload);
						}
				}
		}
}//End of namespace
