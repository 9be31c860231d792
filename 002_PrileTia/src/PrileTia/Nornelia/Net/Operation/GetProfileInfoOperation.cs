/*
 * Requests the current user's profile info over Photon and passes the reply's payload, unchanged,
 * to Response. Subscribing before queueing lets the handler see the reply; it filters on the
 * GetProfileInfo code and then detaches.
 */
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetProfileInfoOperation : BaseOperation
		{
				public GetProfileInfoOperation (ServerManager parent) : base (parent)
				{
				}
		
				public override void Request ()
				{
						Logger.Debug ("GetProfileInfoOperation::Request");
						Manager.PhotonClient.OnResponseCallback += this.GetProfileInfoResponseResult;
						// UId -1 is sent instead of a specific id, unlike
						// GetProfileInfoByUIdOperation, which sends its UId property.
						Manager.PhotonClient.QueueRequest<ProfileInfoRequest, ProfileInfoResponse> (
				(byte)ClientRequestCodes.GetProfileInfo,
				new ProfileInfoRequest () {UId = -1 },
				Manager.Token);
				}
		
				private void GetProfileInfoResponseResult (Result.ServerResult result, object param)
				{
						PhotonResponse response = param as PhotonResponse;	
						if (response.ResponseCode == ClientResponseCode.GetProfileInfo) {			
								Manager.PhotonClient.OnResponseCallback -= this.GetProfileInfoResponseResult;						
								Response (result, response.Payload);
						}
				}
		}
}//End of namespace
