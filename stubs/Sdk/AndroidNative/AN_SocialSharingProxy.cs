// Stand-in for the Android Native plug-in's sharing proxy (AN_SocialSharingProxy): there is no share sheet or mail client; calls do nothing.
public static class AN_SocialSharingProxy
{
	public static void StartShareIntent(string caption, string message, string subject, string filters) { }
	public static void StartShareIntent(string caption, string message, string subject, string media, string filters) { }
	public static void SendMail(string caption, string message, string subject, string recipients) { }
	public static void SendMailWithImage(string caption, string message, string subject, string recipients, string media) { }
}
