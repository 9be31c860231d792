namespace PrileTia.Nornelia.Domain
{
	public enum RewardType
	{
		PvPx2Exp,
		PvPx2Gold,
		PvPx2Gem
	}
}
