/*
 * Battle reward kinds, stored as a byte; GEM and CRYSTAL both alias Gem.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum BattleRewardType : byte
    {
        None,
        Gold,
        Gem,
        Hero,
        Skin,
        GOLD = Gold,
        GEM = Gem,
        CRYSTAL = Gem,
        HERO = Hero,
        SKIN = Skin
    }
}
