using System;

using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
	/// <summary>
	/// Sends a matchmaking-leave request and forwards the first response to the caller.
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
			
			// No response code is checked, so any response arriving on this callback completes the
			// operation.
			Manager.PhotonClient.OnResponseCallback -= LeaveMatchMakingResponseResult;
			
			Response(result, payload);
			
		}
	}
}
