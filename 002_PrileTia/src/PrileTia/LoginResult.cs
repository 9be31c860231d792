namespace PrileTia
{
	/// <summary>
	/// Outcome of an outside sign-in (IAuthenResult.Result).
	/// </summary>
	public enum LoginResult
	{
		SUCCESS,
		FAIL,
	}
}
