// Stand-in for the MobileAppTracking plug-in (MATSDK): measures nothing.
namespace MATSDK
{
	public class MATEvent
	{
		public MATEvent(string name) { this.name = name; }

		public string name;
		public string attribute1;
		public string contentType;
		public string currencyCode;
		public double? revenue;
	}

	public static class MATBinding
	{
		public static void Init(string advertiserId, string conversionKey) { }
		public static void MeasureSession() { }
		public static void MeasureEvent(MATEvent matEvent) { }
		public static void SetUserId(string userId) { }
		public static void SetFacebookUserId(string facebookUserId) { }
	}
}
