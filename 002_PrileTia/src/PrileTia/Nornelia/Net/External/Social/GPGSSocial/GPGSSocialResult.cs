/*
 * GPGS unbind outcome, filled by GPGSProvider with GPGSManager's user id and auth code and passed
 * to its unbind events.
 */
using PrileTia.Nornelia.Net.External.Social;
using PrileTia.Nornelia.Net.Web.Enum;

namespace PrileTia.Nornelia.Net.External.Social.GPGSSocial
{
	public class GPGSSocialResult : ISocialResult
	{
		public GPGSSocialResult()
		{
		}

		public SocialResult Result {get; set;}
		public string UserId {get; set;}
		public string AccessToken {get; set;}
		public ExternalProvider ProviderType {get; set;}
	}
}
