using System;
using PrileTia.Nornelia.Util;
using Xunit;

namespace PrileTia.Tests.Net
{
    public class ServerTimeTests
    {
        [Theory]
        [InlineData("2024-03-05T10:20:30")]
        [InlineData("2024-03-05T10:20:30Z")]
        [InlineData("2024-03-05T12:20:30+02:00")]
        public void Iso8601ServerTimeIsReadAsUtc(string text)
        {
            DateTime time = text.FromIso8601String();

            Assert.Equal(DateTimeKind.Utc, time.Kind);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30, DateTimeKind.Utc), time);
        }

        [Fact]
        public void TextThatIsNoTimeIsRefused()
        {
            Assert.Throws<FormatException>(() => "yesterday".FromIso8601String());
        }
    }
}
