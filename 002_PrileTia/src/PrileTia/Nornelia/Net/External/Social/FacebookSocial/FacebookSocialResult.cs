/*
 * Facebook outcome of a bind or unbind attempt, filled by FacebookProvider and raised through its
 * bind and unbind events.
 */
using PrileTia.Nornelia.Net.External.Social;
using PrileTia.Nornelia.Net.Web.Enum;

namespace PrileTia.Nornelia.Net.External.Social.FacebookSocial
{
	public class FacebookSocialResult : ISocialResult
	{
		public FacebookSocialResult()
		{
		}

		public SocialResult Result {get; set;}
		public string UserId {get; set;}
		public string AccessToken {get; set;}
		public ExternalProvider ProviderType {get; set;}
	}
}
