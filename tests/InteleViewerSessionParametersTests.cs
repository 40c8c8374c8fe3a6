/*
 * Checks how InteleViewerSessionParameters reads a single link argument: the host becomes Server,
 * the query pairs fill User, SID and SessionId, and GetArguments builds the viewer's command line
 * from every value but SessionId.
 */
using Xunit;

namespace WelneTor.Tests
{
    public class InteleViewerSessionParametersTests
    {
        private const string Link = "pacs://pacs.example.org/InteleBrowser?user=jdoe&sid=ABC123&sessionId=42";

        [Fact]
        public void ReadsTheLinkAndPassesAllButSessionIdOn()
        {
            var parameters = new InteleViewerSessionParameters(new[] { Link });

            Assert.Equal("pacs.example.org", parameters.Server);
            Assert.Equal("jdoe", parameters.User);
            Assert.Equal("ABC123", parameters.SID);
            Assert.Equal("42", parameters.SessionId);
            Assert.True(parameters.IsValid);
            Assert.Equal("-baseURL:https://pacs.example.org -user:jdoe -sid:ABC123 ", parameters.GetArguments());
        }

        /// <summary>
        /// Each case lacks one of the three values IsValid needs; the first has no scheme or host,
        /// so no server is read.
        /// </summary>
        [Theory]
        [InlineData("InteleBrowser?user=jdoe&sid=ABC123")]
        [InlineData("pacs://pacs.example.org/InteleBrowser?sid=ABC123")]
        [InlineData("pacs://pacs.example.org/InteleBrowser?user=jdoe")]
        public void IsInvalidWithoutServerUserOrSid(string link)
        {
            Assert.False(new InteleViewerSessionParameters(new[] { link }).IsValid);
        }

        [Fact]
        public void SkipsAPairWithACharacterOutsideThePattern()
        {
            // The space puts the user pair outside the accepted characters, so only that pair is
            // skipped and the sid pair after it is still read.
            var parameters = new InteleViewerSessionParameters(new[] { "pacs://pacs.example.org/InteleBrowser?user=j doe&sid=ABC123" });

            Assert.Null(parameters.User);
            Assert.Equal("ABC123", parameters.SID);
        }
    }
}
