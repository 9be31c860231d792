/*
 * Reports a finished PVE battle to the Photon server, with its result, stage id and duration, and
 * completes with the server's payload. LogPVEResult listens on the shared response callback and
 * ignores replies with other codes. It detaches only when the log reply arrives.
 */
using System;
using UnityEngine;

using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
	public class LogPVEOperation : BaseOperation
	{
		public LogPVEOperation (ServerManager server) : base (server)
		{
		}
		
		public BattleResult Result {
			get;
			set;
		}
		
		public int StageId {
			get;
			set;
		}
		
		public int Duration {
			get;
			set;
		}
		
		public override void Request ()
		{
			Logger.Debug ("LogPVEOperation::Request");
			
			Manager.PhotonClient.OnResponseCallback += LogPVEResult;
			
			Manager.PhotonClient.QueueRequest<LogPVERequest, LogPVEResponse> (
				(byte)ClientRequestCode.MatchMakingLogPVE,
				new LogPVERequest () {
					Result = Result,
					StageId = StageId,
					Duration = Duration
				},
				Manager.Token
			);
				
		}
		
		private void LogPVEResult (ServerResult result, System.Object param)
		{
			PhotonResponse response = param as PhotonResponse;
			
			if (response.ResponseCode == ClientResponseCode.MatchMakingLogPVE) {
				Logger.Debug ("LogPVEOperation::LogPVEResult");
						
				Manager.PhotonClient.OnResponseCallback -= LogPVEResult;
						
				// The caller receives the response payload rather than the response wrapper.
				Response (result, response.Payload);
			}
		}
	}
}
