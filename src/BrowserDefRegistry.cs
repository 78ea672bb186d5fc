namespace UiPath.WebAppDotNetHook
{
    // This class is a central registry for all currently support browsers and their definitions.
    class BrowserDefRegistry
    {
        /// <summary>
        /// A new composite is built on every call. The order CefSharp then WebView2 decides which
        /// definition wins if both match.
        /// </summary>
        public static IBrowserDefinition GetBrowserDefinition()
        {
            var cefDefs = new BrowserDefCefSharp();
            var webView2 = new BrowserDefWebView2();

            var mDefs = new BrowserDefMultiple(new IBrowserDefinition[]
            {
                cefDefs,
                webView2
            });

            return mDefs;
        }
    }
}
