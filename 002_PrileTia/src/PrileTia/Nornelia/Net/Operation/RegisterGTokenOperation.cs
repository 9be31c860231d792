/*
 * Creates a GToken account on the web server from a username, password and profile fields, sent as
 * an external registration with the GToken provider. A successful reply logs the player straight
 * in. The decoded token's user id, the token and the server time are stored on the manager, and
 * the chat client is flagged as registering a new account. A LoginCommonOperation then completes
 * the login, and its result becomes this operation's response.
 */
using UnityEngine;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web.Enum;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Chat;
using PrileTia.Nornelia.Util;
using PrileTia.Nornelia.Security.Token;

namespace PrileTia.Nornelia.Net.Operation
{
	public class RegisterGTokenOperation : BaseOperation
	{
		public RegisterGTokenOperation(ServerManager parent) : base(parent)
		{
		}
		
		public string Username {get;set;}
		public string Password {get;set;}
		public string Email {get;set;}
		public string Nickname {get;set;}
		public string Gender {get;set;}
		public string Referral {get;set;}
		
		override public void Request()
		{
			Logger.Debug("RegisterGTokenOperation::Request");
			RegisterExternalRequest request = new RegisterExternalRequest{
				ExternalProvider = ExternalProvider.GToken,
				Username = this.Username,
				Password = this.Password,
				Email = this.Email,
				Nickname = this.Nickname,
				Gender = this.Gender,
				Referral = this.Referral,
                Platform = PrileTia.Nornelia.Domain.Enum.RuntimePlatform.WP8
			};
			// Reuses the external registration endpoint and DTO; only the provider field marks the
			// request as GToken.
			Manager.WebClient.QueueRequest<RegisterExternalRequest, RegisterExternalResponse>("RegisterExternalRequest",request, RegisterGTokenResult, ErrorCallback);
		}
		
		
		private void RegisterGTokenResult(GenericWebResponse res)
		{
			RegisterExternalResponse response = (RegisterExternalResponse)res.Object;
			Logger.Debug("RegisterGTokenOperation::RegisterGTokenResult: " + response.Result);
			if(response.Result == ServerResult.Success)
			{
				TokenData token = TokenData.DecodeToken(response.Token);
				Manager.ServerTime.SetServerTime(response.ServerTime.FromIso8601String());
				Manager.Token = response.Token;
                Manager.UId = token.UId;

                // The flag is set every time, since this branch runs only after a fresh
                // registration succeeded.
                ChatClient.RegisteringNewAccount = true;

                LoginCommonOperation commonOp = new LoginCommonOperation(Manager);
                commonOp.Callback += LoginCommonResult;
                commonOp.Request();
			}
			else
			{
				//problem
				Response(response.Result, null);
			}
		}
		
		private void LoginCommonResult(ServerResult result, object param)
		{
			Logger.Debug("RegisterGTokenOperation::LoginCommonResult" + result);
			LoginCommonOperation operation = param as LoginCommonOperation;
			operation.Callback -= LoginCommonResult;
			// Forwards the common step's result with no payload.
			Response(result, null);
		}
	}
}
