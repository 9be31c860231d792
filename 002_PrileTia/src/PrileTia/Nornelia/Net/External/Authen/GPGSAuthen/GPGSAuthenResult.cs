/*
 * Login outcome filled by GPGSProvider.LoginCallback. There, AccessToken holds GPGSManager's auth
 * code, and AccessTokenExpireDate is never assigned.
 */
using System;

using PrileTia.Nornelia.Net.External.Authen;
using PrileTia.Nornelia.Net.Web.Enum;

namespace PrileTia.Nornelia.Net.External.Authen.GPGSAuthen
{
	public class GPGSAuthenResult : IAuthenResult
	{
		public GPGSAuthenResult()
		{
		}

		public string UserId {get; set;}
		public string AccessToken {get; set;}
		public DateTime AccessTokenExpireDate {get; set;}
		public LoginResult Result {get; set;}
		public ExternalProvider ProviderType {get; set;}
		public string Username {get; set;}
	}
}
