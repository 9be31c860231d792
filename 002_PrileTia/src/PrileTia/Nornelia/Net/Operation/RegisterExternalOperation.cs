/*
 * Registers a Facebook account on the web server from a Facebook user id and access token, then
 * logs it in. After a successful registration it marks the chat client as registering a new
 * account. It then runs LoginExternalOperation with the shared Facebook provider and the same id
 * and token. When that login succeeds it asks the provider for the friend list. It then reports
 * the result with the login operation as payload. A failed registration is reported at once with
 * no payload.
 */
using UnityEngine;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web.Enum;
using PrileTia.Nornelia.Net.Chat;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Security.Token;
using PrileTia.Nornelia.Util;
using PrileTia.Nornelia.Net.External.Authen;
using PrileTia.Nornelia.Net.External;
using PrileTia.Nornelia.Net.External.Authen.FaceBookAuthen;
using PrileTia.Nornelia.Net.External.FacebookExternal;

namespace PrileTia.Nornelia.Net.Operation
{
	public class RegisterExternalOperation : BaseOperation
	{
		public RegisterExternalOperation(ServerManager parent) : base(parent)
		{
		}

		public string UserId {get;set;}
		public string AccessToken {get;set;}
		public string FBName {get;set;}
		/// <summary>
		/// Keeps the registration token; the login that follows gets and stores its own token
		/// through LoginExternalOperation.
		/// </summary>
		string Token {get;set;}
		
		override public void Request()
		{
			Logger.Debug("RegisterExternalOperation::Register Step 1");
            var request = new RegisterExternalRequest
			{
				UserId = this.UserId,
				AccessToken = this.AccessToken,
                ExternalProvider = ExternalProvider.Facebook,
                Platform = PrileTia.Nornelia.Domain.Enum.RuntimePlatform.WP8
			};
			Manager.WebClient.QueueRequest<RegisterExternalRequest, RegisterExternalResponse>("RegisterExternalRequest",request, LoginAccountResult, ErrorCallback);
		}
		
		
		private void LoginAccountResult(GenericWebResponse response)
		{
			RegisterExternalResponse tokenResponse = (RegisterExternalResponse)response.Object;
			Logger.Debug("RegisterExternalOperation::Register Step 1: " + tokenResponse.Result);
			if(tokenResponse.Result == ServerResult.Success)
			{
				Token = tokenResponse.Token;
				Logger.Debug("RegisterExternalOperation::Register Step 2: START");

                LoginExternalOperation login = new LoginExternalOperation(Manager);
                // The external login authenticates again with the UserId and AccessToken given to
                // this operation, through the provider's shared instance.
                login.Provider = FacebookProvider.Instance;
                FacebookAuthenData data = new FacebookAuthenData
                {
                    UserId = this.UserId,
                    Token = this.AccessToken
                };
                login.Data = data;

                // Set here whether or not the later login response flags the account as new.
                ChatClient.RegisteringNewAccount = true;
                
                login.Callback += LoginGuestAccountResult;
                login.Request();
			}
			else
			{
				//problem
				Response(tokenResponse.Result, null);
			}
		}
		
		/// <summary>
		/// Chat registration handler that detaches itself and reports only failures.
		/// </summary>
		private void XMPPRegisterResult(ServerResult result, object obj)
		{
			Manager.ChatClient.OnRegisterCallback -= XMPPRegisterResult;
			Logger.Debug("RegisterExternalOperation::XMPPRegisterResult: " + result);
			if(result != ServerResult.Success)
			{
				Response(result, obj);
			}
		}
		
		/// <summary>
		/// On a successful chat roster end, starts the same Facebook external login used after web
		/// registration; on failure, reports the chat result.
		/// </summary>
		private void XMPPLoginResult(ServerResult result, object obj)
		{
			Manager.ChatClient.OnRosterEndCallback -= XMPPLoginResult;
			Logger.Debug("RegisterExternalOperation::XMPPLoginResult: " + result);
			if(result == ServerResult.Success)
			{
                LoginExternalOperation login = new LoginExternalOperation(Manager);
                login.Provider = FacebookProvider.Instance;
                FacebookAuthenData data = new FacebookAuthenData
                {
                    UserId = this.UserId,
                    Token = this.AccessToken
                };
                login.Data = data;
                login.Callback += LoginGuestAccountResult;
                login.Request();
			}
			else
			{
				Response(result, obj);
			}
		}
		
		private void LoginGuestAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= LoginGuestAccountResult;
            // Friends are requested only when the login succeeded, and the result is still
            // forwarded either way.
            if (result == ServerResult.Success)
                FacebookProvider.Instance.GetFriends(null);
			Response(result, obj);
		}
	}
}
