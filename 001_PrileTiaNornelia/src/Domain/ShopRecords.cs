/*
 * Price and offer records for the shop, plus a small colour value. HeroPriceInfo and ItemPriceInfo
 * travel in the latest-price responses, and IAPShopInfo describes one store offer. Color3 is a
 * value type compared channel by channel.
 */
using PrileTia.Nornelia.Domain.Enum;
using System;

namespace PrileTia.Nornelia.Domain
{
    public class HeroPriceInfo
    {
        public int HeroId { get; set; }
        public int Gold { get; set; }
        public int Gem { get; set; }
        public int BuyNowGem { get; set; }
        public int GiftGem { get; set; }
        public bool isLimitedEdition { get; set; }
        public int UnitAvailable { get; set; }
        public DateTime? AvailableBefore { get; set; }
    }

    public class ItemPriceInfo
    {
        public int ItemId { get; set; }
        public int Gold { get; set; }
        public int Gem { get; set; }
        public int GiftGem { get; set; }
        public bool isLimitedEdition { get; set; }
        public int UnitAvailable { get; set; }
        public DateTime? AvailableBefore { get; set; }
    }

    /// <summary>
    /// One in-app purchase offer of the shop data.
    /// </summary>
    public class IAPShopInfo
    {
        public int ItemId { get; set; }
        public string ProductId { get; set; }
        public IAPType IAPType { get; set; }
        /// <summary>
        /// A float cannot hold every decimal exactly, so a price such as 0.99 is stored as the
        /// nearest float value.
        /// </summary>
        public float Price { get; set; }
        public int Gem { get; set; }
        public int Gold { get; set; }
    }

    public class LevelInfo
    {
        public int LevelId { get; set; }
    }

    /// <summary>
    /// An RGB colour with 0-255 channels, compared by value.
    /// </summary>
    public struct Color3
    {
        public int r;
        public int g;
        public int b;

        /// <summary>
        /// A default struct has all three channels at zero, so black equals new Color3() and any
        /// Color3 left unset.
        /// </summary>
        public static readonly Color3 black = new Color3();

        public static bool operator ==(Color3 a, Color3 c)
        {
            // Compares all three channels, so (255,0,0) == (255,0,0) is true, while (255,0,0) and
            // (254,0,0) are unequal.
            return a.r == c.r && a.g == c.g && a.b == c.b;
        }

        public static bool operator !=(Color3 a, Color3 c)
        {
            return !(a == c);
        }
    }
}
