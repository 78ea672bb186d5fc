/*
 * Recognises WebView2 WPF and WinForms controls the same way the CefSharp definition does, and
 * produces BrowserWebView2 wrappers for them.
 */
using System;
using System.Linq;

namespace UiPath.WebAppDotNetHook
{
    class BrowserDefWebView2 : BrowserDefBase
    {
        // WebView2 browser type information.
        const string WebView2WpfAssemblyName = "Microsoft.Web.WebView2.Wpf";
        const string WebView2WpfTypeName = "Microsoft.Web.WebView2.Wpf.WebView2";

        const string WebView2WinFormsTypeName = "Microsoft.Web.WebView2.WinForms.WebView2";
        const string WebView2WinFormsAssemblyName = "Microsoft.Web.WebView2.WinForms";

        /// <summary>
        /// Returns true when either the WebView2 WinForms or the WebView2 WPF assembly is loaded.
        /// Control types are checked later, in Matches.
        /// </summary>
        public override bool ProcessCouldContainBrowsers()
        {
            return CSharpTools.CurrentDomainContainsAnyAssembly(new string[]
            {
                WebView2WinFormsAssemblyName,
                WebView2WpfAssemblyName,
            });
        }

        public override bool Matches(IVisual element)
        {
            if (element.RawElement == null)
            {
                return false;
            }

            // A null RawElement is rejected above because calling GetType on it would throw. The
            // predicate does a substring test on each type's full name.
            return CSharpTools.TypeOrAncestorsMatch(element.RawElement.GetType(), type =>
            {
                var typeName = type.FullName;
                return typeName.Contains(WebView2WpfTypeName) || typeName.Contains(WebView2WinFormsTypeName);
            });
        }

        protected override IBrowser CreateBrowserInternal(IVisual element, string id)
        {
            return new BrowserWebView2(element, id);
        }
    }
}
