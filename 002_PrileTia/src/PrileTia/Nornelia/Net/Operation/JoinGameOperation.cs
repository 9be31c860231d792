/*
 * Moves the Photon client from its current server to a game server and registers it for a match.
 * Request disconnects first, or calls OnDisconnected directly when the client is already offline.
 * OnDisconnected connects to GameServerHost, GameConnect sends the register request with MatchId,
 * and GameRegisterResult completes the operation. Failed connects are retried after a delay, up to
 * Manager.SwitchServerMaxRetries times, and then the failure is reported.
 */
using UnityEngine;
using System.Collections;

using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
	public class JoinGameOperation : BaseOperation
	{
		public JoinGameOperation (ServerManager parent) : base (parent)
		{
		}
		
		public string GameServerHost { 
			get; 
			set; 
		}
		
		public long MatchId {
			get;
			set;
		}
		
		/// <summary>
		/// This counter is not reset in the shown code, so one instance gets at most
		/// SwitchServerMaxRetries retries in total.
		/// </summary>
		private int SwitchServerRetries = 0;
		
		public override void Request ()
		{
			global::Logger.Debug ("JoinGameOperation::Request");
				
			Manager.PhotonClient.OnDisconnectCallback += OnDisconnected;
			
			if (Manager.PhotonClient.IsOffline) {
				OnDisconnected (ServerResult.Success, null);
			} else {
				Manager.PhotonClient.Disconnect ();
			}
		}
		
		private void OnDisconnected (ServerResult result, object param)
		{
			Manager.PhotonClient.OnDisconnectCallback -= OnDisconnected;
			
			Logger.Debug ("JoinGameOperation::OnDisconnected" + result);
			
			Manager.PhotonClient.OnConnectCallback += GameConnect;
			// GameConnect is hooked to disconnect as well as connect, so a disconnect during the
			// attempt also reaches it with a non-success result, which leads to a retry or to
			// failure.
			Manager.PhotonClient.OnDisconnectCallback += GameConnect;
			
			global::Logger.DebugFormat ("Game Connecting to host: {0}", GameServerHost);
			
			Manager.PhotonClient.Connect (GameServerHost, "Game");
		}
		
		private void GameConnect (ServerResult result, object param)
		{
			Logger.Debug ("JoinGameOperation::GameConnect");
					
			// Both hooks are removed first, so only one outcome per attempt is handled. The retry
			// coroutine adds them again.
			Manager.PhotonClient.OnConnectCallback -= GameConnect;
			Manager.PhotonClient.OnDisconnectCallback -= GameConnect;
			
			if (result == ServerResult.Success) {
				Manager.PhotonClient.OnResponseCallback += GameRegisterResult;
			
				Manager.PhotonClient.QueueRequest<ClientGameRegisterRequest, ClientGameRegisterResponse> (
					  ClientRequestCode.ClientGameRegister,
					  new ClientGameRegisterRequest () {
							MatchId = MatchId
					  },
					  Manager.Token
				);
			} else if (SwitchServerRetries < Manager.SwitchServerMaxRetries) {
				SwitchServerRetries++;
				
				Logger.Debug ("JoinGameOperation::GameConnect retry attempt " + SwitchServerRetries);
				
				// The delay doubles with each retry: 1s, 2s, 4s for retries 1, 2 and 3. The
				// coroutine runs on Manager.
				Manager.StartCoroutine (RetryServerConnect (Mathf.Pow (2, SwitchServerRetries - 1)));
			} else {
				Response (result, null);
			}
		}
		
		private void GameRegisterResult (ServerResult result, System.Object param)
		{
			Logger.Debug ("JoinGameOperation::GameRegisterResult" + result);
			
			// Replies to other requests on the shared callback are ignored, and the handler stays
			// attached until the register reply arrives.
			if ((param as PhotonResponse).ResponseCode == ClientResponseCode.BATTLE_REGISTER) {
				Manager.PhotonClient.OnResponseCallback -= GameRegisterResult;
				Response (result, param);
			}
		}
						
		private IEnumerator RetryServerConnect (float delay)
		{
			yield return new WaitForSeconds (delay);
			
			Manager.PhotonClient.OnConnectCallback += GameConnect;
			Manager.PhotonClient.OnDisconnectCallback += GameConnect;
			
			global::Logger.DebugFormat ("Game Connecting to host: {0}", GameServerHost);
			
			Manager.PhotonClient.Connect (GameServerHost, "Game");
		}
	}
}
