/*
 * Sends raw requests through Ui.Request and checks the resultCode envelope. The handshake with
 * messageId 32 succeeds without a browser. Malformed input, or input lacking metadataFlags, is a
 * parse error with an empty resultJson. An id that names no found browser gives
 * CouldNotFindBrowser.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace UiPath.WebAppDotNetHook.Tests
{
    public class RequestHandlerTests
    {
        [Fact]
        public void HandshakeAnswersWithoutABrowser()
        {
            JObject answer = Ui.Request("{\"messageId\":32,\"metadataFlags\":0}");

            Assert.Equal((int)RequestResultCode.Success, (int)answer["resultCode"]);
            Assert.Equal(1, (int)JObject.Parse((string)answer["resultJson"])["retCode"]);
        }

        /// <summary>
        /// The third case is valid JSON and differs from the handshake only by the missing
        /// metadataFlags.
        /// </summary>
        [Theory]
        [InlineData("not json")]
        [InlineData("")]
        [InlineData("{\"messageId\":32}")]
        public void UnparsableRequestIsAJsonParseError(string request)
        {
            JObject answer = Ui.Request(request);

            Assert.Equal((int)RequestResultCode.InputErrorJsonParse, (int)answer["resultCode"]);
            Assert.Equal("", (string)answer["resultJson"]);
        }

        [Fact]
        public void UnknownBrowserIdIsCouldNotFindBrowser()
        {
            JObject answer = Ui.Request("{\"messageId\":10,\"metadataFlags\":0,\"browserId\":\"4000000000\",\"customId\":\"\",\"attrName\":\"title\"}");

            Assert.Equal((int)RequestResultCode.CouldNotFindBrowser, (int)answer["resultCode"]);
        }
    }
}
