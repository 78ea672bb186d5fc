/*
 * Runs page-side requests in each browser. They cover finding elements by attributes, reading an
 * attribute, locating and checking an element, and focusing it. Other requests cover the answers
 * for missing elements, missing fields and messages the page does not handle. The theory repeats
 * one sequence for both controls, chosen by name, so both kinds of browser must give the same
 * answers for the same page.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace UiPath.WebAppDotNetHook.Tests
{
    /// <summary>
    /// Requests that run the page scripts, in both browser stand-ins.
    /// </summary>
    [Collection("Browsers")]
    public class PageScriptTests
    {
        private readonly BrowserFixture _f;

        public PageScriptTests(BrowserFixture fixture)
        {
            _f = fixture;
        }

        private Control Browser(string name)
        {
            // Any name other than Cef gives the WebView2.
            return name == "Cef" ? (Control)_f.Cef : _f.WebView;
        }

        [Theory]
        [InlineData("Cef")]
        [InlineData("WebView")]
        public void ElementFoundByTagIsReadLocatedCheckedAndFocused(string name)
        {
            Control browser = Browser(name);

            // Tag p must match exactly two elements; the first one's customId is reused by the
            // later requests.
            var (code, found) = _f.Request(browser, "\"messageId\":9,\"attrMap\":{\"tag\":\"p\"},\"maxElems\":10");
            Assert.Equal(RequestResultCode.Success, code);
            var results = (JArray)found["results"];
            Assert.Equal(2, results.Count);
            string first = (string)results[0]["m_customId"];
            // The first input element's customId is the target of the focus request.
            string input = (string)_f.Request(browser, "\"messageId\":9,\"attrMap\":{\"tag\":\"input\"},\"maxElems\":10").result["results"][0]["m_customId"];

            var (_, attribute) = _f.Request(browser, $"\"messageId\":10,\"customId\":\"{first}\",\"attrName\":\"id\"");
            Assert.Equal("first", (string)attribute["attrValue"]);

            Rectangle inBrowser = _f.ScreenRectOf(browser);
            // The element's screen rectangle must have height, lie inside the browser's rectangle
            // and equal the m_position the search reported for it.
            var (_, rect) = _f.Request(browser, $"\"messageId\":4,\"metadataFlags\":1,\"customId\":\"{first}\",\"scrollIntoView\":0,\"useClientCoordinates\":0");
            var elementRect = Rectangle.FromLTRB((int)rect["left"], (int)rect["top"], (int)rect["right"], (int)rect["bottom"]);
            Assert.True(elementRect.Height > 0 && inBrowser.Contains(elementRect), $"{elementRect} in {inBrowser}");
            Assert.Equal(new[] { elementRect.Left, elementRect.Top, elementRect.Right, elementRect.Bottom }, results[0]["m_position"].Select(v => (int)v));

            var (_, elem) = _f.Request(browser, $"\"messageId\":3,\"customId\":\"{first}\"");
            Assert.Equal(1, (int)elem["retCode"]);
            Assert.Equal(1, (int)elem["isBrowserReady"]);

            var (_, focus) = _f.Request(browser, $"\"messageId\":20,\"customId\":\"{input}\"");
            Assert.Equal(1, (int)focus["retCode"]);
            string id = _f.IdOf(browser);
            // Reads document.activeElement.id through the browser's own ExecuteScript; the focused
            // input's id is expected to be name.
            var active = Ui.Await(() =>
            {
                WebApp.CreateInstance().FindBrowserFromId(id, out IBrowser b);
                return b.ExecuteScript("document.activeElement.id");
            });
            Assert.Equal("name", active.Data);
        }

        [Fact]
        public void FindBrowserWithAttributesMatchesThePageTitle()
        {
            // A title in attrMap matches only the WebView2 page, so index 1 gives the WebView2
            // although Cef comes first without attributes.
            JObject answer = Ui.Request("{\"messageId\":41,\"metadataFlags\":0,\"attrMap\":{\"title\":\"Second test page\"},\"index\":1}");
            JObject result = JObject.Parse((string)answer["resultJson"]);

            Assert.Equal(1, (int)result["retCode"]);
            Assert.Equal(_f.IdOf(_f.WebView), (string)result["browserId"]);
            Assert.Equal(1, (int)result["isBrowserReady"]);
        }

        [Fact]
        public void ElementThatIsNotThereIsAnsweredWithRetCodeZero()
        {
            // customId 999 names no element on the page, and both requests report retCode 0.
            var (_, attribute) = _f.Request(_f.WebView, "\"messageId\":10,\"customId\":\"999\",\"attrName\":\"id\"");
            var (_, elem) = _f.Request(_f.WebView, "\"messageId\":3,\"customId\":\"999\"");

            Assert.Equal(0, (int)attribute["retCode"]);
            Assert.Equal(0, (int)elem["retCode"]);
        }

        [Fact]
        public void RectangleOrFocusWithoutCustomIdIsAParseError()
        {
            // Without customId these two messages fail to parse, unlike messageId 4 with an empty
            // customId in BrowserTests.
            Assert.Equal(RequestResultCode.InputErrorJsonParse, _f.Request(_f.Cef, "\"messageId\":4").code);
            Assert.Equal(RequestResultCode.InputErrorJsonParse, _f.Request(_f.Cef, "\"messageId\":20").code);
        }

        [Fact]
        public void MessageWithoutAPageHandlerIsRefusedByThePage()
        {
            // The request is answered with Success, but the page refuses it with retCode 0 and an
            // error mentioning no handler.
            var (code, result) = _f.Request(_f.Cef, "\"messageId\":5,\"customId\":\"1\"");

            Assert.Equal(RequestResultCode.Success, code);
            Assert.Equal(0, (int)result["retCode"]);
            Assert.Contains("no handler", (string)result["error"]);
        }
    }
}
