/*
 * Purchase result states and store platforms; Inprogress aliases PENDING, and UnityAndroid aliases
 * GOOGLE_PLAY.
 */
namespace PrileTia.Nornelia.IAP
{
	public enum IAPStatusEnums
	{
		SUCCESS,
		INVALID,
		PENDING,
		FAILED,
		PAID,
		Inprogress = PENDING
	}

	public enum IAPPlatforms
	{
		GOOGLE_PLAY,
		APPLE_STORE,
		PAYPAL,
		GTOKEN,
		UNKNOWN,
		IAPPPAY,
		UnityAndroid = GOOGLE_PLAY
	}
}
