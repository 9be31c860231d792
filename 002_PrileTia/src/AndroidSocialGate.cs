using UnityEngine;

public class AndroidSocialGate
{


	public static void StartShareIntent (string caption, string message, string packageNamePattern = "")
	{
		// These overloads forward with an empty subject. An empty packageNamePattern is passed on
		// as is.
		StartShareIntentWithSubject (caption, message, string.Empty, packageNamePattern);
	}

	public static void StartShareIntent (string caption, string message, Texture2D texture, string packageNamePattern = "")
	{
		StartShareIntentWithSubject (caption, message, string.Empty, texture, packageNamePattern);
	}


	public static void StartShareIntentWithSubject (string caption, string message, string subject, string packageNamePattern = "")
	{
		AN_SocialSharingProxy.StartShareIntent (caption, message, subject, packageNamePattern);
	}


	public static void StartShareIntentWithSubject (string caption, string message, string subject, Texture2D texture, string packageNamePattern = "")
	{
		// The texture must be readable for EncodeToPNG. The PNG bytes go to the proxy as a Base64
		// string. A null texture throws here.
		byte[] val = texture.EncodeToPNG();
		string bytesString = System.Convert.ToBase64String(val);
		AN_SocialSharingProxy.StartShareIntent (caption, message, subject, bytesString, packageNamePattern);
	}

	/// <summary>
	/// Send mail. (BLOCKING MODE)
	/// in blocking mode it means that you have to wait 
	/// before the next call until you got the result for the current one.
	/// </summary>
	/// 
	/// Example:  
	/// string bodyMessage = "Message Body";
	/// Texture2D tex = Resources.Load("screen") as Texture2D;
	/// AndroidSocialGate.SendMail(string.Empty, bodyMessage, string.Empty, string.Empty, tex);
	public static void SendMail (string caption, string message, string subject, string recipients, Texture2D texture = null)
	{
		// Without a texture, a plain mail with no image is sent.
		if (texture != null) {
			byte[] val = texture.EncodeToPNG ();
			string bytesString = System.Convert.ToBase64String (val);
			AN_SocialSharingProxy.SendMailWithImage (caption, message, subject, recipients, bytesString);
		} else {
			AN_SocialSharingProxy.SendMail (caption, message, subject, recipients);
		}
	}
}
