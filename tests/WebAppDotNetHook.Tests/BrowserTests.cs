/*
 * Checks how WebApp finds the two fixture browsers (all in the app, by screen point, by focus and
 * by an issued id) and what requests about a whole browser answer: tab state, title, URL, screen
 * rectangle, focus, and the attribute searches that pick browsers. Each test compares what the
 * library reports with the controls themselves, such as their screen rectangles measured through
 * the fixture.
 */
using System.Drawing;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace UiPath.WebAppDotNetHook.Tests
{
    [Collection("Browsers")]
    public class BrowserTests
    {
        private readonly BrowserFixture _f;

        public BrowserTests(BrowserFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Uses integer division: a rectangle at left 100 with width 320 gives x 260.
        /// </summary>
        private static System.Windows.Point Centre(Rectangle r)
        {
            return new System.Windows.Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
        }

        [Fact]
        public void FindAllBrowsersInAppFindsBoth()
        {
            var browsers = Ui.Run(() => WebApp.CreateInstance().FindAllBrowsersInApp());

            // The expected order is the order in which the fixture added the controls to the
            // panel, and each browser's RawElement must be the control itself.
            Assert.Equal(new object[] { _f.Cef, _f.WebView }, browsers.Select(b => b.VisualElement.RawElement));
            Assert.IsType<BrowserCefSharp>(browsers[0]);
            Assert.IsType<BrowserWebView2>(browsers[1]);
        }

        [Fact]
        public void FindBrowserFromPointFindsTheBrowserUnderThePointOnly()
        {
            foreach (System.Windows.Forms.Control control in new System.Windows.Forms.Control[] { _f.Cef, _f.WebView })
            {
                IBrowser found = null;
                // The centre of each control's screen rectangle must find that control and no
                // other.
                var code = Ui.Run(() => WebApp.CreateInstance().FindBrowserFromPoint(_f.Form.Handle, Centre(_f.ScreenRectOf(control)), out found));

                Assert.Equal(FindBrowserResultCode.Success, code);
                Assert.Same(control, found.VisualElement.RawElement);
            }

            Rectangle cef = _f.ScreenRectOf(_f.Cef);
            // The Cef control ends at x 330 in the panel and the WebView2 starts at 350, so a
            // point 5 pixels right of Cef's right edge falls in the gap and finds no browser.
            var outside = new System.Windows.Point(cef.Right + 5, cef.Top + 5);
            Assert.Equal(FindBrowserResultCode.BrowserNotFound, Ui.Run(() => WebApp.CreateInstance().FindBrowserFromPoint(_f.Form.Handle, outside, out _)));
        }

        [Fact]
        public void FindBrowserFromFocusFindsTheFocusedBrowser()
        {
            IBrowser found = null;
            var code = Ui.Run(() =>
            {
                // Focus and search run in one Ui.Run, so focus is set before FindBrowserFromFocus
                // looks for it.
                _f.WebView.Focus();
                return WebApp.CreateInstance().FindBrowserFromFocus(_f.Form.Handle, out found);
            });

            Assert.Equal(FindBrowserResultCode.Success, code);
            Assert.Same(_f.WebView, found.VisualElement.RawElement);
        }

        [Fact]
        public void FindBrowserFromIdFindsTheBrowserOfAnIssuedId()
        {
            IBrowser found = null;
            // The id comes from GetObjectId; finding by it must return the same control and report
            // the same id.
            string id = _f.IdOf(_f.Cef);
            var code = Ui.Run(() => WebApp.CreateInstance().FindBrowserFromId(id, out found));

            Assert.Equal(FindBrowserResultCode.Success, code);
            Assert.Same(_f.Cef, found.VisualElement.RawElement);
            Assert.Equal(id, found.Id);
        }

        [Fact]
        public void TabContentIsAccessibleAndTheTabActive()
        {
            // Both message ids must succeed with a true result for the WebView2 browser.
            foreach (int messageId in new[] { 37, 35 })
            {
                var (code, result) = _f.Request(_f.WebView, $"\"messageId\":{messageId}");

                Assert.Equal(RequestResultCode.Success, code);
                Assert.True((bool)result["result"]);
            }
        }

        [Fact]
        public void TitleOfTheCefSharpBrowserIsReadWithoutInjection()
        {
            // An empty customId with attrName title asks about the browser itself; the Cef
            // control's page must report First test page.
            var (code, result) = _f.Request(_f.Cef, "\"messageId\":10,\"customId\":\"\",\"attrName\":\"title\"");

            Assert.Equal(RequestResultCode.Success, code);
            Assert.Equal("First test page", (string)result["attrValue"]);
        }

        [Fact]
        public void TitleAndUrlOfTheWebView2BrowserAreReadFromItsCoreWebView2()
        {
            IBrowser browser = null;
            string id = _f.IdOf(_f.WebView);
            // GetTitle and GetURL are called directly on the IBrowser found for the WebView2, and
            // the URL must equal the control's Source.
            Ui.Run(() => WebApp.CreateInstance().FindBrowserFromId(id, out browser));

            Assert.Equal(RequestResultCode.Success, browser.GetTitle(out string title));
            Assert.Equal("Second test page", title);
            Assert.Equal(RequestResultCode.Success, browser.GetURL(out string url));
            Assert.Equal(_f.WebView.Source.AbsoluteUri, url);
        }

        [Fact]
        public void RectangleOfTheBrowserIsItsScreenRectangle()
        {
            Rectangle expected = _f.ScreenRectOf(_f.WebView);

            // With an empty customId the rectangle is the browser control's own, answered as left,
            // top, right and bottom in screen pixels.
            var (code, result) = _f.Request(_f.WebView, "\"messageId\":4,\"customId\":\"\"");

            Assert.Equal(RequestResultCode.Success, code);
            Assert.Equal(new[] { expected.Left, expected.Top, expected.Right, expected.Bottom },
                new[] { (int)result["left"], (int)result["top"], (int)result["right"], (int)result["bottom"] });
        }

        [Fact]
        public void SetFocusedHtmlElementOfTheBrowserFocusesIt()
        {
            // Focus goes to the WebView2 first, so the Cef control can only become focused through
            // the request.
            Ui.Run(() => _f.WebView.Focus());

            var (code, result) = _f.Request(_f.Cef, "\"messageId\":20,\"customId\":\"\"");

            Assert.Equal(RequestResultCode.Success, code);
            Assert.Equal(1, (int)result["retCode"]);
            Assert.True(Ui.Run(() => _f.Cef.Focused));
        }

        [Fact]
        public void FindAllBrowsersWithAttributesWithoutAttributesAnswersBothWithPositions()
        {
            // An empty attrMap matches every browser. The results list both ids in panel order,
            // and each gives an m_position array of left, top, right and bottom.
            JObject answer = Ui.Request("{\"messageId\":42,\"metadataFlags\":0,\"attrMap\":{},\"maxElems\":10}");
            var results = (JArray)JObject.Parse((string)answer["resultJson"])["results"];

            Assert.Equal(new[] { _f.IdOf(_f.Cef), _f.IdOf(_f.WebView) }, results.Select(r => (string)r["m_customId"]));
            Rectangle cef = _f.ScreenRectOf(_f.Cef);
            Assert.Equal(new[] { cef.Left, cef.Top, cef.Right, cef.Bottom }, results[0]["m_position"].Select(v => (int)v));
        }

        [Fact]
        public void FindBrowserWithAttributesTakesTheMatchAtTheIndex()
        {
            // Index 1 takes the first match, the Cef control. Index 3 lies past the two browsers,
            // so retCode is 0.
            JObject first = JObject.Parse((string)Ui.Request("{\"messageId\":41,\"metadataFlags\":0,\"attrMap\":{},\"index\":1}")["resultJson"]);
            JObject pastLast = JObject.Parse((string)Ui.Request("{\"messageId\":41,\"metadataFlags\":0,\"attrMap\":{},\"index\":3}")["resultJson"]);

            Assert.Equal(1, (int)first["retCode"]);
            Assert.Equal(_f.IdOf(_f.Cef), (string)first["browserId"]);
            Assert.Equal(1, (int)first["isBrowserReady"]);
            Assert.Equal(0, (int)pastLast["retCode"]);
        }
    }
}
