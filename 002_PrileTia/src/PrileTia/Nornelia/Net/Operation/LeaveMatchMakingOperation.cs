using System;

using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
	/// <summary>
	/// Sends a matchmaking-leave request and forwards its response to the caller.
	/// </summary>
	public class LeaveMatchMakingOperation : BaseOperation
	{
		public LeaveMatchMakingOperation (ServerManager parent) : base (parent)
		{
		}
				
		public override void Request ()
		{
			global::Logger.Debug ("LeaveMatchMakingOperation::Request");
			
			Manager.PhotonClient.OnResponseCallback += LeaveMatchMakingResponseResult;
			
			Manager.PhotonClient.QueueRequest<BaseRequestMsg, BaseResponseMsg> (
				  (byte)ClientRequestCode.MatchMakingLeave,
				  new BaseRequestMsg (),
				  Manager.Token
			);
		}
		
		private void LeaveMatchMakingResponseResult(ServerResult result, Object payload)
		{
			Logger.Debug ("LeaveMatchMakingResponseResult::result" + result);
			
			// Responses to other requests are ignored; only the leave response completes the
			// operation.
			if ((payload as PhotonResponse).ResponseCode != ClientResponseCode.LeaveMatchMakingResponse)
				return;
			Manager.PhotonClient.OnResponseCallback -= LeaveMatchMakingResponseResult;
			
			Response(result, payload);
			
		}
	}
}
