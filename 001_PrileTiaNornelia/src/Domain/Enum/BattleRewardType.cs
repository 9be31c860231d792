namespace PrileTia.Nornelia.Domain.Enum
{
    public enum BattleRewardType : byte
    {
        None,
        Gold,
        Gem,
        Hero,
        Skin
    }
}
