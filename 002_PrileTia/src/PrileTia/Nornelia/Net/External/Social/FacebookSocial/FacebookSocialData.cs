/*
 * Empty ISocialData for Facebook social calls; it carries no fields.
 */
using PrileTia.Nornelia.Net.External.Social;

namespace PrileTia.Nornelia.Net.External.Social.FacebookSocial
{
	public class FacebookSocialData : ISocialData
	{
		public FacebookSocialData(){
		}
	}
}
