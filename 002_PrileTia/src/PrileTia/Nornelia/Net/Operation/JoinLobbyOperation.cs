/*
 * Reconnects the Photon client to the lobby server, registers there and reloads the data manager
 * before completing. The chain runs Request, OnDisconnected, LobbyConnect, LobbyRegisterResult and
 * DataLoadedResult. Each handler detaches itself from its shared callback before moving on. When
 * the client is already offline, Request calls OnDisconnected directly instead of waiting for a
 * disconnect. A banned player is shown a message and kicked, and the operation's Callback is not
 * raised in that case.
 */
using System;

using UnityEngine;

using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
		public class JoinLobbyOperation : BaseOperation
		{
				public JoinLobbyOperation (ServerManager parent) : base (parent)
				{
				}
				
				public override void Request ()
				{
						global::Logger.Debug ("JoinLobbyOperation::Request");
			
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
			
						Logger.Debug ("JoinLobbyOperation::OnDisconnected" + result);
			
						Manager.PhotonClient.OnConnectCallback += LobbyConnect;
						// LobbyConnect is hooked to disconnect too, so a failed connection attempt
						// reaches it as a non-success result, which goes straight to Response
						// without a retry.
						Manager.PhotonClient.OnDisconnectCallback += LobbyConnect;
			
						global::Logger.DebugFormat ("LobbyS Connecting to host: {0}", Manager.LobbyServerIp);
			
						Manager.PhotonClient.Connect (Manager.LobbyServerIp, "Lobby");
				}
		
				private void LobbyConnect (ServerResult result, object param)
				{
						Logger.Debug ("JoinLobbyOperation::LobbyConnect");
			
						Manager.PhotonClient.OnConnectCallback -= LobbyConnect;
						Manager.PhotonClient.OnDisconnectCallback -= LobbyConnect;
						
						if (result == ServerResult.Success) {
								Manager.PhotonClient.OnResponseCallback += LobbyRegisterResult;
				
								Manager.PhotonClient.QueueRequest<RegisterRequest, RegisterResponse> (
										ClientRequestCode.Register,
										new RegisterRequest (),
										Manager.Token
								);
						} else {
								Response (result, null);
						}
				}
		
				private void LobbyRegisterResult (ServerResult result, System.Object param)
				{
						Logger.Debug ("JoinLobbyOperation::LobbyRegisterResult" + result);
						// Replies to other requests are left for their own operations.
						if ((param as PhotonResponse).ResponseCode != ClientResponseCode.REGISTER) return;
			
						Manager.PhotonClient.OnResponseCallback -= LobbyRegisterResult;	
      					// The banned case ends here: the loading screen is hidden, and
      					// NotifyAndKick shows the localized banned message.
      					if(result ==  ServerResult.PlayerBanned)
						{
							global::UIManager.ShowLoading(false, false,string.Empty); //Hide Loading Config
							global::APIManager.NotifyAndKick(new DATASET(){ {"message",
							   LanguageManager.GetString(APIManager.Instance.MSGID_AccountBanned, null)} },true);//Show message, then back
						}
						else
						{
							// The handler is attached before Clear and Request so the data
							// manager's completion cannot be missed.
							Manager.DataManager.Callback += DataLoadedResult;
				
							Manager.DataManager.Clear ();
							Manager.DataManager.Request ();
						}
				}
				private void KickUser(DATASET param)
				{
					
				}
				private void DataLoadedResult (ServerResult result, object param)
				{
						// The parameter is taken to be the data manager itself, and it is used to
						// detach the handler.
						PhotonDataManager dataManager = (param as PhotonDataManager);
						dataManager.Callback -= DataLoadedResult;
				
						Response (result, null);
				}
		}
}
