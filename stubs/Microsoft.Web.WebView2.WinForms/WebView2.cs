// Stand-in for the WebView2 WinForms control (Microsoft.Web.WebView2.WinForms.WebView2), with only
// the members that the library reaches by reflection. The page is real: a headless Chromium
// started when the control gets its window, and ended with the control.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using HeadlessChromium;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly ChromiumPage _page;

        internal CoreWebView2(ChromiumPage page, string source, string documentTitle)
        {
            _page = page;
            Source = source;
            DocumentTitle = documentTitle;
        }

        public string Source { get; }
        public string DocumentTitle { get; }

        public void OpenDevToolsWindow()
        {
            _page.OpenDevToolsAsync();
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private Task<ChromiumPage> _page;

        /// <summary>
        /// Set before the control gets its window; the page goes there once it has started.
        /// </summary>
        public Uri Source { get; set; }

        /// <summary>
        /// Null until the first page has loaded.
        /// </summary>
        public Core.CoreWebView2 CoreWebView2 { get; private set; }

        /// <summary>
        /// Answers the script's value as JSON text; a script that throws faults the task.
        /// </summary>
        public async Task<string> ExecuteScriptAsync(string script)
        {
            ChromiumPage page = await _page;
            JToken value = await page.EvaluateAsync(script);
            return value == null ? "null" : value.ToString(Formatting.None);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_page == null)
            {
                _page = ChromiumPage.StartAsync(Width, Height);
                Load();
            }
        }

        private async void Load()
        {
            try
            {
                ChromiumPage page = await _page;
                await page.NavigateAsync(Source.AbsoluteUri);
                CoreWebView2 = new Core.CoreWebView2(page, Source.AbsoluteUri, (string)await page.EvaluateAsync("document.title"));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"WebView2 could not load {Source}: {e}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _page != null && _page.Wait(TimeSpan.FromSeconds(30)))
            {
                _page.Result.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
