/*
 * Checks that a clan logo survives being written to and read back from its JSON string, and how
 * that string property handles a missing logo, null and malformed text.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;
using Xunit;

namespace PrileTia.Tests.Domain
{
    public class ClanInfoTests
    {
        [Fact]
        public void LogoJsonRoundTrips()
        {
            // Background_Color is left unset, so the copy can show that an unset colour stays null
            // after the round trip.
            var clan = new ClanInfo { Logo = new ClanLogo { Foreground = 2, Foreground_Color = "#ff0000", Background = 5, Symbol = 9, Symbol_Color = "#00ff00" } };

            var copy = new ClanInfo { LogoJSON = clan.LogoJSON };

            Assert.Equal(2, copy.Logo.Foreground);
            Assert.Equal("#ff0000", copy.Logo.Foreground_Color);
            Assert.Equal(5, copy.Logo.Background);
            Assert.Null(copy.Logo.Background_Color);
            Assert.Equal(9, copy.Logo.Symbol);
            Assert.Equal("#00ff00", copy.Logo.Symbol_Color);
            Assert.Equal(clan.LogoJSON, copy.LogoJSON);
        }

        [Fact]
        public void NoLogoReadsEmptyAndNullGivesADefaultLogo()
        {
            var clan = new ClanInfo();
            // A clan with no logo reads as an empty string, not null.
            Assert.Equal(string.Empty, clan.LogoJSON);

            // Assigning null yields a default logo with a zero Symbol rather than a null Logo,
            // while text that is not JSON throws a JsonException.
            clan.LogoJSON = null;
            Assert.NotNull(clan.Logo);
            Assert.Equal(0, clan.Logo.Symbol);

            Assert.ThrowsAny<JsonException>(() => clan.LogoJSON = "{ not json");
        }
    }
}
