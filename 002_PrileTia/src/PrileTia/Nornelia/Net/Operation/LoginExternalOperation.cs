/*
 * Logs a player in through an external identity provider and then into the game's web server.
 * Request subscribes to the provider's login event and starts the provider login. LoggedInResult
 * turns a successful provider result into a LoginExternalRequest queued on the web client.
 * LoginAccountResult stores the returned token, user id and server time on the manager, then
 * chains a LoginCommonOperation whose result becomes this operation's response. On a provider or
 * server failure the provider is logged out and the failure code is reported with no payload.
 * Provider and Data must be set before Request.
 */
using UnityEngine;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.External.Authen;
using PrileTia.Nornelia.Net.Web.Enum;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Security.Token;
using PrileTia.Nornelia.Util;
using PrileTia.Nornelia.Net.Chat;

namespace PrileTia.Nornelia.Net.Operation
{
	public class LoginExternalOperation : BaseOperation
	{
		public LoginExternalOperation(ServerManager parent) : base(parent)
		{
		}

		/// <summary>
		/// Must be assigned before Request, and it must still be set when LoginAccountResult runs,
		/// which reads its ProviderType to decide which account info to record.
		/// </summary>
		public IAuthenProvider Provider {get; set;}
		public IAuthenData Data {get;set;}
		override public void Request()
		{
			Debug.LogWarning("LoginExternalOperation::Request");
			// The handler is attached before Login is called, so a provider that raises the event
			// during Login still reaches LoggedInResult.
			Provider.OnLoggedInResult += LoggedInResult;
			Provider.Login(Data);
		}

		public void LoggedInResult(IAuthenResult result)
		{
			Debug.LogWarning("LoginExternalOperation::LoggedInResult");
            // Detaching first means a provider instance that is reused for a later login will not
            // call back into this finished operation.
            Provider.OnLoggedInResult -= LoggedInResult;
			if(result.Result == AuthenResultCode.Success)
			{
                LoginExternalRequest request = new LoginExternalRequest
				{
					UserId = result.UserId,
					AccessToken = result.AccessToken,
					ExternalProvider = result.ProviderType,
					Platform = PrileTia.Nornelia.Domain.Enum.RuntimePlatform.WP8
				};
				// Only Google Play results copy the username into the request; for other providers
				// Username stays unset.
				if(result.ProviderType == ExternalProvider.GooglePlay)
				{
					request.Username = result.Username;
				}
				Manager.WebClient.QueueRequest<LoginExternalRequest, LoginExternalResponse>("LoginExternalRequest",request, LoginAccountResult, ErrorCallback);
			}
			else
			{
				//logged in result fail
				Provider.LogOut(null);
				// The provider session is logged out before the failure is reported, so no
				// provider login is left open.
				Response(ServerResult.LoginProviderFail, null);
			}
		}

		/// <summary>
		/// Handles the GoPlay SDK login event and first removes itself from OnLogin. On success it
		/// hands off to LoginGTokenOperation with the profile email, id and nickname and the
		/// current Facebook user id. Otherwise it falls back to a plain Facebook external login
		/// using the current Facebook access token.
		/// </summary>
		private void _onGtokenLogin(GoPlaySDK.IResult callback)
		{
			GoPlaySDK.GoPlaySdk.Instance.OnLogin -= _onGtokenLogin;
			GoPlaySDK.LoginResult result = callback as GoPlaySDK.LoginResult;
			if(result != null && result.Succeeded)
			{
				Debug.Log("GTOKEN LOGIN BY FB SUCCESS : " + result.Profile.UserName + " : " + result.Profile.Id);
				//check if gtoken login
				LoginGTokenOperation login = new LoginGTokenOperation(Manager);
				login.Callback += LoginGTokenAccountResult;
				login.Username = null;
				login.Email = result.Profile.Email;
				login.FbId = Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
				login.GTokenId = result.Profile.Id.ToString();
				login.Nickname = result.Profile.NickName;
				login.Request();
			}
			else
			{
				//normal login via fb
				LoginExternalRequest request = new LoginExternalRequest
				{
					UserId = Facebook.Unity.AccessToken.CurrentAccessToken.UserId,
					AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString,
					ExternalProvider = ExternalProvider.Facebook,

				};
				Manager.WebClient.QueueRequest<LoginExternalRequest, LoginExternalResponse>("LoginExternalRequest",request, LoginAccountResult, ErrorCallback);
			}
		}

		public void LoginAccountResult(GenericWebResponse response)
		{
			LoginExternalResponse tokenResponse = response.Object as LoginExternalResponse;
			Debug.LogWarning("LoginExternalOperation::LoginAccountResult:" + tokenResponse.Result);
			if(tokenResponse.Result == ServerResult.Success)
			{
				// The token is decoded only to read the user id; the raw token string is what is
				// kept on the manager and passed with later Photon requests.
				TokenData token = TokenData.DecodeToken(tokenResponse.Token);
				Manager.ServerTime.SetServerTime(tokenResponse.ServerTime.FromIso8601String());
				Manager.Token = tokenResponse.Token;
				Manager.UId = token.UId;
				// Uses the configured provider's type, not the type in the server response, to
				// choose the account info to store; any other provider type stores nothing.
				switch(Provider.ProviderType)
				{
                case PrileTia.Nornelia.Net.Web.Enum.ExternalProvider.Facebook:
						Manager.SetFacebookInfo();
						break;
					case PrileTia.Nornelia.Net.Web.Enum.ExternalProvider.GooglePlay:
						Manager.SetGPGSInfo();
						break;
				}
                // The static chat flag is set only when the server reports a new account, and it
                // is not cleared here.
                if (tokenResponse.IsNewAccount)
                {
                	ChatClient.RegisteringNewAccount = true;
                }

                LoginCommonOperation commonOp = new LoginCommonOperation(Manager);
                commonOp.Callback += LoginCommonResult;
                commonOp.Request();
			}
			else
			{
				//problem
				Provider.LogOut(null);
				Response(tokenResponse.Result, null);
			}
		}

		/// <summary>
		/// Ends the GToken path: it records the Facebook info whatever the result, then forwards
		/// that result with no payload.
		/// </summary>
		private void LoginGTokenAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= LoginGTokenAccountResult;
			Manager.SetFacebookInfo();
			Response(result, null);
		}

		private void LoginCommonResult(ServerResult result, object param)
		{
			Debug.LogWarning("LoginExternalOperation::LoginCommonResult");
			BaseOperation op = param as BaseOperation;
			op.Callback -= LoginCommonResult;
			Response(result, null);
		}
	}
}
