/*
 * External account providers; FACEBOOK aliases Facebook, and GPGS and Google alias GooglePlay.
 */
namespace PrileTia.Nornelia.Net.Web.Enum
{
	public enum ExternalProvider
	{
		Facebook,
		GToken,
		GooglePlay,
		FACEBOOK = Facebook,
		GPGS = GooglePlay,
		Google = GooglePlay
	}
}
