/*
 * Runs the login steps that follow authentication: it tags the analytics session with the user's
 * ids and account type, then joins the lobby and completes with the lobby's result. Request starts
 * JoinLobbyOperation. LobbyConnectResult detaches from that operation, sets the server flag on
 * success and forwards the result.
 */
namespace PrileTia.Nornelia.Net.Operation
{
	using PrileTia.Nornelia.Net.Result;

	public class LoginCommonOperation : BaseOperation
	{
		public LoginCommonOperation (ServerManager parent) : base (parent)
		{
		}
		
		public override void Request ()
		{
			// Manager.UserInfo must already be set before Request is called. Each optional
			// external id is sent to analytics only when it is non-empty.
			global::AnalyticsManager.Instance.SetCustomUserID(Manager.UserInfo.UId.ToString());
			
			if(!string.IsNullOrEmpty(Manager.UserInfo.FbUserId))
			{
				global::AnalyticsManager.Instance.SetFacebookUserID(Manager.UserInfo.FbUserId.ToString());
			}
			
			if(!string.IsNullOrEmpty(Manager.UserInfo.GTokenId))
			{
				global::AnalyticsManager.Instance.SetGTokenUserID(Manager.UserInfo.GTokenId.ToString());
			}
			
			if(!string.IsNullOrEmpty(Manager.UserInfo.GoogleId))
			{
				global::AnalyticsManager.Instance.SetGooglePlayGamesUserID(Manager.UserInfo.GoogleId.ToString());
			}
			
			global::AnalyticsManager.Instance.SetAccountType(Manager.UserInfo.AccountType.ToString());
			
			JoinLobbyOperation joinLobby = new JoinLobbyOperation (Manager);
			
			joinLobby.Callback += LobbyConnectResult;
			joinLobby.Request ();
		}
		
		private void LobbyConnectResult (ServerResult result, object param)
		{
			Logger.Debug ("LoginCommonOperation::LobbyConnectResult:" + result);
			
			BaseOperation op = param as BaseOperation;
			op.Callback -= LobbyConnectResult;
			
			if (result == ServerResult.Success) {
				// The server flag is raised only on success, but the result is forwarded either
				// way.
				global::UISetFlag.SetFlag(Manager.FlagID_Server, true, string.Empty);
			}
			
			Response (result);
		}

		private void LoginChatResult (ServerResult result, object param)
		{
			BaseOperation op = param as BaseOperation;
			op.Callback -= LoginChatResult;
			
			Response (result);
		}
	}
}
