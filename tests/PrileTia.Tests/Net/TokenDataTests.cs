/*
 * Checks that a token built from a user id and password decodes back to the same values, that
 * malformed, empty, null or unrelated Base64 input decodes to null, and that server time follows a
 * server clock set behind the local one.
 */
using System;
using System.Text;
using PrileTia.Nornelia.Net.Util;
using PrileTia.Nornelia.Security.Token;
using Xunit;

namespace PrileTia.Tests.Net
{
    public class TokenDataTests
    {
        [Fact]
        public void EncodedTokenDecodesToTheSameData()
        {
            // The id is larger than an int can hold, so the round trip also shows UId keeps its
            // full long value.
            string token = new TokenData { UId = 123456789012, TokenPass = "s3cret" }.EncodeToken();

            TokenData data = TokenData.DecodeToken(token);

            Assert.Equal(123456789012, data.UId);
            Assert.Equal("s3cret", data.TokenPass);
        }

        [Theory]
        [InlineData("not a token!")]
        [InlineData("")]
        [InlineData(null)]
        public void BadTokenDecodesToNull(string token)
        {
            Assert.Null(TokenData.DecodeToken(token));
        }

        [Fact]
        public void Base64OfSomethingElseDecodesToNull()
        {
            // Valid Base64 alone is not enough: the decoded bytes of plain text still give null.
            Assert.Null(TokenData.DecodeToken(Convert.ToBase64String(Encoding.UTF8.GetBytes("hello"))));
        }

        [Fact]
        public void ServerTimeRunsBehindAFastLocalClock()
        {
            ServerTime time = new ServerTime();
            // The server time is set one hour behind the local clock, and Now must follow it
            // within five seconds.
            DateTime server = DateTime.UtcNow.AddHours(-1);

            time.SetServerTime(server);

            Assert.InRange((time.Now - server).TotalSeconds, -5, 5);
        }
    }
}
