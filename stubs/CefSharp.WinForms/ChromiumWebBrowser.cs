// Stand-in for CefSharp's WinForms browser control (CefSharp.WinForms.ChromiumWebBrowser), with
// only the members that the library reaches by reflection. The page is real: a headless Chromium
// started when the control gets its window, and ended with the control.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using HeadlessChromium;
using Newtonsoft.Json.Linq;

namespace CefSharp
{
    /// <summary>
    /// The outcome of a script: its value, or the exception's text.
    /// </summary>
    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class Frame
    {
        private readonly Task<ChromiumPage> _page;

        internal Frame(Task<ChromiumPage> page)
        {
            _page = page;
        }

        /// <summary>
        /// Evaluates the script in the page; the timeout is left to the caller.
        /// </summary>
        public async Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null, bool useImmediatelyInvokedFuncExpression = false)
        {
            ChromiumPage page = await _page;
            try
            {
                JToken value = await page.EvaluateAsync(script);
                return new JavascriptResponse { Success = true, Result = value is JValue plain ? plain.Value : value };
            }
            catch (ScriptException e)
            {
                return new JavascriptResponse { Success = false, Message = e.Message };
            }
        }
    }

    public class BrowserHost
    {
        private readonly Task<ChromiumPage> _page;

        internal BrowserHost(Task<ChromiumPage> page)
        {
            _page = page;
        }

        /// <summary>
        /// Opens the page's developer tools once it has started; where and at which element is left to Chromium.
        /// </summary>
        public async Task ShowDevTools(object windowInfo = null, int inspectElementAtX = 0, int inspectElementAtY = 0)
        {
            await (await _page).OpenDevToolsAsync();
        }
    }

    public class Browser
    {
        private readonly BrowserHost _host;

        internal Browser(Task<ChromiumPage> page)
        {
            MainFrame = new Frame(page);
            _host = new BrowserHost(page);
        }

        public Frame MainFrame { get; }

        public BrowserHost GetHost()
        {
            return _host;
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control
    {
        private Task<ChromiumPage> _page;
        private Browser _browser;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            IsLoading = true;
        }

        public string Address { get; }
        public string Title { get; private set; }
        public bool IsLoading { get; private set; }

        /// <summary>
        /// Null until the control has its window.
        /// </summary>
        public Browser GetBrowser()
        {
            return _browser;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_page == null)
            {
                _page = ChromiumPage.StartAsync(Width, Height);
                _browser = new Browser(_page);
                Load();
            }
        }

        private async void Load()
        {
            try
            {
                ChromiumPage page = await _page;
                await page.NavigateAsync(Address);
                Title = (string)await page.EvaluateAsync("document.title");
                IsLoading = false;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"ChromiumWebBrowser could not load {Address}: {e}");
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
