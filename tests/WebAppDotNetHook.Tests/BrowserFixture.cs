/*
 * Builds one window with two browser controls side by side, a ChromiumWebBrowser and a WebView2,
 * each pointed at TestPage.html next to the test assembly, and waits until both have loaded. Tests
 * reach the controls through its properties and send requests through Request, which wraps the
 * caller's fields in a JSON envelope carrying the browser's id. BrowserCollection lets every class
 * marked with the Browsers collection share one fixture, so the form is built once and closed
 * once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CefSharp.WinForms;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace UiPath.WebAppDotNetHook.Tests
{
    /// <summary>
    /// A Form on the UI thread with a CefSharp stand-in, then a WebView2 stand-in, side by side in a
    /// panel, each on the test page once it has loaded.
    /// </summary>
    public sealed class BrowserFixture : IDisposable
    {
        public BrowserFixture()
        {
            string page = new Uri(Path.Combine(Path.GetDirectoryName(typeof(BrowserFixture).Assembly.Location), "TestPage.html")).AbsoluteUri;
            Ui.Run(() =>
            {
                Form = new Form { ClientSize = new System.Drawing.Size(700, 300) };
                var panel = new Panel { Dock = DockStyle.Fill };
                Cef = new ChromiumWebBrowser(page) { Left = 10, Top = 20, Width = 320, Height = 240 };
                // The query gives the WebView2 a different address from the Cef control;
                // BrowserTests compares GetURL against this Source.
                WebView = new WebView2 { Left = 350, Top = 20, Width = 320, Height = 240, Source = new Uri(page + "?second") };
                panel.Controls.Add(Cef);
                panel.Controls.Add(WebView);
                Form.Controls.Add(panel);
                Form.Show();
            });

            var waited = Stopwatch.StartNew();
            // Polls every 100 ms until Cef has stopped loading and the WebView2 has a
            // CoreWebView2, which it gets only after its first page has loaded; the assert fails
            // construction after 60 seconds.
            while (Ui.Run(() => Cef.IsLoading || WebView.CoreWebView2 == null))
            {
                Assert.True(waited.Elapsed < TimeSpan.FromSeconds(60), "the test pages did not load");
                Thread.Sleep(100);
            }
        }

        public Form Form { get; private set; }
        public ChromiumWebBrowser Cef { get; private set; }
        public WebView2 WebView { get; private set; }

        public string IdOf(Control browser)
        {
            return Ui.Run(() => WebApp.CreateInstance().GetObjectId(browser));
        }

        public System.Drawing.Rectangle ScreenRectOf(Control control)
        {
            return Ui.Run(() => control.RectangleToScreen(control.ClientRectangle));
        }

        /// <summary>
        /// Processes a request for the browser and answers its resultCode and the parsed resultJson.
        /// </summary>
        public (RequestResultCode code, JObject result) Request(Control browser, string fields)
        {
            JObject answer = Ui.Request($"{{\"browserId\":\"{IdOf(browser)}\",\"metadataFlags\":0,{fields}}}");
            string resultJson = (string)answer["resultJson"];
            // An empty resultJson, as answered for unparsable requests, becomes a null result
            // instead of a parse exception.
            return ((RequestResultCode)(int)answer["resultCode"], resultJson == "" ? null : JObject.Parse(resultJson));
        }

        public void Dispose()
        {
            Ui.Run(() => Form.Close());
        }
    }

    [CollectionDefinition("Browsers")]
    public class BrowserCollection : ICollectionFixture<BrowserFixture>
    {
    }
}
