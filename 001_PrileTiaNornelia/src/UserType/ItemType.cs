/*
 * Item kinds. Every later name aliases one of the six base values, so IT_ITEM and HeroSkin equal
 * SKIN (1) and Crystals equals GEM (3); FRAME has no alias.
 */
namespace PrileTia.Nornelia.UserType
{
    public enum ItemType
    {
        HERO,
        SKIN,
        PORTRAIT,
        GEM,
        GOLD,
        FRAME,
        Hero = HERO,
        IT_HERO = HERO,
        Skin = SKIN,
        HeroSkin = SKIN,
        IT_SKIN = SKIN,
        IT_ITEM = SKIN,
        Portrait = PORTRAIT,
        IT_PORTRAIT = PORTRAIT,
        ITEM_PORTRAIT = PORTRAIT,
        Crystals = GEM,
        CRYSTALS = GEM,
        Gold = GOLD
    }
}
