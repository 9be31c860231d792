namespace PrileTia.Nornelia.UserType
{
    public enum ItemType
    {
        /// <summary>
        /// HERO is zero and is the default value.
        /// </summary>
        HERO,
        SKIN,
        PORTRAIT,
        GEM,
        GOLD,
        FRAME
    }
}
