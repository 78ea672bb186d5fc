/*
 * Entry point into a hosting application. It reports compatibility, finds a browser by point,
 * focus or id through a result code plus an out parameter, lists every browser, and names and
 * activates the messaging endpoint.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace UiPath.WebAppDotNetHook
{
    interface IWebApp
    {
        bool IsAppCompatible { get; }
        FindBrowserResultCode FindBrowserFromPoint(IntPtr hWnd, Point pt, out IBrowser browser);
        FindBrowserResultCode FindBrowserFromFocus(IntPtr hWnd, out IBrowser browser);
        FindBrowserResultCode FindBrowserFromId(string browserId, out IBrowser browser);

        List<IBrowser> FindAllBrowsersInApp();

        string GetObjectId(object browser);
        string GetMessagingEndpointName();
        void EnsureMessagingIsActive();
    }
}
