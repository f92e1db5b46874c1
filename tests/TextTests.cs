/*
 * Pins down two text helpers with exact strings. EscapeHex turns NUL, quotes, tab, CR, LF, comma,
 * closing parenthesis, semicolon and backslash into HEX(xx) and leaves spaces alone, and
 * UnescapeHex undoes it. createUri rewrites strings that would not parse as a Uri and joins a base
 * with a relative part.
 */
using AppScan.Utilities;
using Xunit;

namespace Tests
{
    public class TextTests
    {
        [Fact]
        public void EscapeHexRoundTrips()
        {
            string input = "\0\"'\t\n\r,);\\ HEX(41)";
            string escaped = RuleUtilities.EscapeHex(input);
            // The literal HEX(41) survives because only its ')' is escaped, which keeps the round
            // trip exact.
            Assert.Equal("HEX(00)HEX(22)HEX(27)HEX(09)HEX(0A)HEX(0D)HEX(2C)HEX(29)HEX(3B)HEX(5C) HEX(41HEX(29)", escaped);
            Assert.Equal(input, RuleUtilities.UnescapeHex(escaped));
            // Only two-digit forms are unescaped; one or three digits pass through unchanged.
            Assert.Equal("HEX(1) HEX(123)", RuleUtilities.UnescapeHex("HEX(1) HEX(123)"));
        }

        [Fact]
        public void CreateUriRewritesWhatDoesNotParse()
        {
            Assert.Equal("http://host/a?b=1", UriFactory.createUri("http://host/a?b=1").OriginalString);
            Assert.Equal("file://server/share/f.txt", UriFactory.createUri("file://server:445/share/f.txt").OriginalString);
            Assert.Equal("http://host_8080:8080/login.jsp", UriFactory.createUri("http://host:8080:8080/login.jsp").OriginalString);
            Assert.Equal("http://x-invalid-url/?not a url", UriFactory.createUri("not a url").OriginalString);
            Assert.Equal("http://x.com/foo", UriFactory.createUri("http://x.com", "foo").OriginalString);
            Assert.Equal("http://x.com/foo", UriFactory.createUri("http://x.com/", "foo").OriginalString);
        }
    }
}
