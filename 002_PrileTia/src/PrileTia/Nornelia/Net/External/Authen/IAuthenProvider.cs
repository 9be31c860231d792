/*
 * Contracts for an outside sign-in: after Login, a provider raises OnLoggedInResult with an
 * IAuthenResult holding the outcome, account id, access token and its expiry.
 */
using System;
using PrileTia.Nornelia.Net.Web.Enum;

namespace PrileTia.Nornelia.Net.External.Authen
{
	public interface IAuthenData
	{
	}

	public interface IAuthenResult
	{
		string UserId { get; set; }
		string AccessToken { get; set; }
		DateTime AccessTokenExpireDate { get; set; }
		LoginResult Result { get; set; }
		ExternalProvider ProviderType { get; set; }
		string Username { get; set; }
	}

	public delegate void OnLoggedInResult(IAuthenResult result);

	/// <summary>
	/// An outside sign-in service; it raises OnLoggedInResult after Login, on failure too.
	/// </summary>
	public interface IAuthenProvider
	{
		event OnLoggedInResult OnLoggedInResult;
		ExternalProvider ProviderType { get; }
		void Login(IAuthenData data);
		void LogOut(IAuthenData data);
	}

	public static class AuthenResultCode
	{
		/// <summary>
		/// Alias of LoginResult.SUCCESS, to compare with IAuthenResult.Result.
		/// </summary>
		public const LoginResult Success = LoginResult.SUCCESS;
	}
}
