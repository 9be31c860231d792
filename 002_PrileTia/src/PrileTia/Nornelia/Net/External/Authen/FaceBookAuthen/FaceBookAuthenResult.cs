/*
 * Carries the outcome of a Facebook sign-in as an IAuthenResult: the user id, the access token and
 * its expiry date, a LoginResult, the external provider type and a user name.
 */
using System;


namespace PrileTia.Nornelia.Net.External.Authen.FacebookAuthen
{
    public class FacebookAuthenResult : IAuthenResult
    {


        public FacebookAuthenResult()
        {
        }

		public string UserId{ get; set; }
        public string AccessToken { get; set; }
        public DateTime AccessTokenExpireDate { get; set; }
        public LoginResult Result { get; set; }
        
        public Web.Enum.ExternalProvider ProviderType { get; set; }
        public string Username { get; set; }
   
    }
}
