/*
 * Recognises CefSharp WPF and WinForms browser controls and produces BrowserCefSharp wrappers for
 * them through the base class's CreateBrowser.
 */
using System;
using System.Linq;

namespace UiPath.WebAppDotNetHook
{
    class BrowserDefCefSharp: BrowserDefBase
    {
        // CefSharp browser type information.
        const string CefSharpWpfTypeName = "CefSharp.Wpf.ChromiumWebBrowser";
        const string CefSharpWpfAssemblyName = "CefSharp.Wpf";

        const string CefSharpWinFormsTypeName = "CefSharp.WinForms.ChromiumWebBrowser";
        const string CefSharpWinFormsAssemblyName = "CefSharp.WinForms";
        const string NwbcCefWrapperAssemblyName = "NwbcCefWrapper";

        /// <summary>
        /// Returns true when any of the CefSharp WPF, CefSharp WinForms or NwbcCefWrapper
        /// assemblies is loaded in the current domain. The control types themselves are checked
        /// only in Matches.
        /// </summary>
        public override bool ProcessCouldContainBrowsers()
        {
            return CSharpTools.CurrentDomainContainsAnyAssembly(new string[]
            {
                CefSharpWpfAssemblyName,
                CefSharpWinFormsAssemblyName,
                NwbcCefWrapperAssemblyName
            });
        }

        public override bool Matches(IVisual element)
        {
            if (element.RawElement == null)
            {
                return false;
            }

            // Contains is a substring test on each FullName handed to the predicate, so a type
            // whose full name merely includes one of the ChromiumWebBrowser names also matches.
            return CSharpTools.TypeOrAncestorsMatch(element.RawElement.GetType(), type =>
            {
                var typeName = type.FullName;
                return typeName.Contains(CefSharpWpfTypeName) || typeName.Contains(CefSharpWinFormsTypeName);
            });
        }

        protected override IBrowser CreateBrowserInternal(IVisual element, string id)
        {
            return new BrowserCefSharp(element, id);
        }
    }
}
