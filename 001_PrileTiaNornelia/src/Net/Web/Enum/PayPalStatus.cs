/*
 * PayPal payment states: Verified (0), Completed (1) or Invalid (2).
 */
namespace PrileTia.Nornelia.Net.Web.Enum
{
	public enum PayPalStatus
	{
		Verified,
		Completed,
		Invalid
	}
}
