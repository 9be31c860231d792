/*
 * GAPlatform has None at 0, so its iOS value is 1, while GAPlatformSignUp's iOS value is 0.
 */
namespace GameAnalyticsSDK
{
	public enum GAPlatform
	{
		None,
		iOS,
		Android	
	}
	
	public enum GAPlatformSignUp
	{
		iOS,
		Android		
	}
}
