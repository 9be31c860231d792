/*
 * Requests profile info for a given user id over Photon and reports it via Response. Request
 * subscribes the handler to the shared response event and queues a ProfileInfoRequest carrying
 * UId. The handler ignores replies with other codes and detaches on the GetProfileInfo reply. On
 * Success it passes only the ProfileInfo from the payload.
 */
using System;

using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetProfileInfoByUIdOperation : BaseOperation
		{
				public GetProfileInfoByUIdOperation (ServerManager parent) : base (parent)
				{
				}
		
				public Int64 UId { get; set; }
		
				public override void Request ()
				{
						Logger.Debug ("GetProfileInfoByUIdOperation::Request");
						Manager.PhotonClient.OnResponseCallback += this.GetProfileInfoByUIdResponseResult;
						Manager.PhotonClient.QueueRequest<ProfileInfoRequest, ProfileInfoResponse> (
				(byte)ClientRequestCodes.GetProfileInfo,
				new ProfileInfoRequest () {UId = UId },//Just Pass the UId
				Manager.Token);
				}
		
				private void GetProfileInfoByUIdResponseResult (ServerResult result, object param)
				{
						Logger.Debug ("GetProfileInfoByUIdOperation::GetProfileInfoByUIdResponseResult" + result);
						PhotonResponse response = param as PhotonResponse;	
						if (response.ResponseCode == ClientResponseCode.GetProfileInfo) {			
								Manager.PhotonClient.OnResponseCallback -= this.GetProfileInfoByUIdResponseResult;
								ProfileInfoResponse _response = response.Payload as ProfileInfoResponse;
								if (result == ServerResult.Success) {//send only small profile info.
										Response (result, _response.ProfileInfo);
								} else {
										// Failures pass the whole PhotonResponse through, so
										// callers get the reply and its code rather than a profile
										// object.
										Response (result, param);
								}
						}
				}
		}
}//End of namespace
