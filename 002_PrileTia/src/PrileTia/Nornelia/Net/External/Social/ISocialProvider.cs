/*
 * Contracts for linking and unlinking an outside account: each provider call is answered through
 * an event carrying an ISocialResult, whose SocialResult tells whether the bind or unbind
 * succeeded.
 */
using PrileTia.Nornelia.Net.Web.Enum;

namespace PrileTia.Nornelia.Net.External.Social
{
	public enum SocialResult
	{
		BindSuccess,
		BindFailed,
		UnBindSuccess,
		UnBindFailed,
	}

	public interface ISocialData
	{
	}

	/// <summary>
	/// Read-only, unlike IAuthenResult, whose members all have setters.
	/// </summary>
	public interface ISocialResult
	{
		SocialResult Result { get; }
		string UserId { get; }
		string AccessToken { get; }
		ExternalProvider ProviderType { get; }
	}

	public delegate void OnBindAccountResult(ISocialResult result);
	public delegate void OnUnBindAccount(ISocialResult result);
	public delegate void OnUnBindAccountResult(ISocialResult result);

	/// <summary>
	/// Links an outside account: OnUnBindAccount answers UnBindingAccount, OnUnBindAccountResult
	/// answers ExternalUnbind.
	/// </summary>
	public interface ISocialProvider
	{
		event OnBindAccountResult OnBindAccountResult;
		event OnUnBindAccount OnUnBindAccount;
		event OnUnBindAccountResult OnUnBindAccountResult;
		void BindingAccount(ISocialData data);
		void UnBindingAccount(ISocialData data);
		void ExternalUnbind();
	}
}
