/*
 * Logs in an account identified by a GToken id, which can be linked to a Facebook id, through the
 * web server. Request sends the profile fields the caller set. On success, LoginGTokenResult
 * stores the decoded user id, the token and the server time on the manager and chains a
 * LoginCommonOperation, whose result becomes this operation's response. A failed server result is
 * reported directly.
 */
using UnityEngine;
using PrileTia.Nornelia.Net;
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
	public class LoginGTokenOperation : BaseOperation
	{
		public LoginGTokenOperation(ServerManager parent) : base(parent)
		{
		}

		public string GTokenId { get; set; }
		public string FbId { get; set; }
		public string Username { get; set; }
		/// <summary>
		/// This property is not copied into the request; only the other five fields and the
		/// platform are sent.
		/// </summary>
		[System.Obsolete("Use GoPlay UnitySDK to register so no longer need password", false)]
		public string Password { get; set; }
		public string Nickname { get; set; }
		public string Email { get; set; }
		
		override public void Request()
		{
			Logger.Debug("LoginGTokenOperation::Request");
			GTokenLoginRequest request = new GTokenLoginRequest()
			{
				GTokenId = this.GTokenId,
				FbId = this.FbId,
				Username = this.Username,
                Nickname = this.Nickname,
				Email = this.Email,
                Platform = PrileTia.Nornelia.Domain.Enum.RuntimePlatform.WP8,
			};
			// Transport errors go to the base ErrorCallback, not to LoginGTokenResult.
			Manager.WebClient.QueueRequest<GTokenLoginRequest, GTokenLoginResponse>("GTokenLoginRequest",request, LoginGTokenResult, ErrorCallback);
		}

		private void LoginGTokenResult(GenericWebResponse res)
		{
			// This is a direct cast, so a response object of another type throws rather than
			// giving null.
			GTokenLoginResponse response = (GTokenLoginResponse)res.Object;
			Logger.Debug("LoginGTokenOperation::LoginGTokenResult: " + response.Result);
			if(response.Result == ServerResult.Success)
			{
				TokenData token = TokenData.DecodeToken(response.Token);
				Manager.ServerTime.SetServerTime(response.ServerTime.FromIso8601String());
				Manager.Token = response.Token;
				Manager.UId = token.UId;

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
			LoginCommonOperation operation = param as LoginCommonOperation;
			// Detaches from the finished common operation, then forwards its result with no
			// payload.
			operation.Callback -= LoginCommonResult;
			Response(result, null);
		}
	}
}
