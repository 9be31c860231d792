/*
 * Reasons recorded for currency changes, covering purchases, gifts, fees, refunds, rewards and
 * creations.
 */
namespace PrileTia.Nornelia.Domain
{
	public enum CashLogType
	{
		Unknown,
		IAPCash,
		SendGift,
		RecevGift,
		PVPEntrance,
		WinPVE,
		WinPVP,
		LevelUp,
		Donation,
		EventAward,
		SpinAward,
		HeroBuy,
		HeroBuyNow,
		PortraitBuy,
		SkinBuy,
		PVPEntranceRefund,
		BossFight,
		TeamCreation,
		ClanCreation,
		ClanLevelUp,
		ClanExchangeMemberPoint,
		CompletedTutorial
	}
}
