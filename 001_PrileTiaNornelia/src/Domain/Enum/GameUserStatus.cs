/*
 * Account restriction flags; All (3) combines BanAccount and BanChat.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
	[System.Flags]
	public enum GameUserStatus
	{
		None = 0,
		BanAccount = 1,
		BanChat = 2,
		All = 3
	}
}
