/*
 * Exercises the hook against a live window and prints what each lookup returns. The timer is a
 * WinForms one, so its ticks, Start, WebApp.CreateInstance and the MessagePipe constructor all run
 * on the UI thread, and the pipe captures that thread's SynchronizationContext for its requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;
using Microsoft.Web.WebView2.WinForms;

namespace UiPath.WebAppDotNetHook.Example
{
    /// <summary>
    /// Does what the injecting host does: a Form with a CefSharp and a WebView2 browser on a page;
    /// once both have loaded, WebApp.CreateInstance() on the UI thread, a few finds, and then the
    /// client's requests, one per line of standard input, until the input ends.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // Points both browsers at the HTML file beside the executing assembly, as a file URI.
            string page = new Uri(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "ExamplePage.html")).AbsoluteUri;
            var form = new Form { Text = "WebAppDotNetHook example", ClientSize = new System.Drawing.Size(680, 280) };
            var cef = new ChromiumWebBrowser(page) { Left = 10, Top = 10, Width = 320, Height = 260 };
            // The same file with a query appended, so the two browsers hold different addresses.
            var webView = new WebView2 { Left = 350, Top = 10, Width = 320, Height = 260, Source = new Uri(page + "?webview2") };
            form.Controls.Add(cef);
            form.Controls.Add(webView);

            var loaded = new Timer { Interval = 100 };
            loaded.Tick += (sender, e) =>
            {
                // CoreWebView2 stays null until the WebView2 control has finished initialising.
                if (!cef.IsLoading && webView.CoreWebView2 != null)
                {
                    // Stopped before Start so that later ticks cannot run the finds a second time.
                    loaded.Stop();
                    Start(form, new Control[] { cef, webView });
                }
            };
            form.Load += (sender, e) => loaded.Start();
            Application.Run(form);
        }

        private static void Start(Form form, Control[] browsers)
        {
            IWebApp webApp = WebApp.CreateInstance();
            Console.WriteLine("IsAppCompatible: " + webApp.IsAppCompatible);
            Console.WriteLine("Endpoint: " + webApp.GetMessagingEndpointName());

            List<IBrowser> all = webApp.FindAllBrowsersInApp();
            Console.WriteLine("FindAllBrowsersInApp: " + string.Join(" ", all.Select(b => b.Id)));

            foreach (Control browser in browsers)
            {
                // Takes the screen centre of each client area. For the CefSharp control at
                // (10,10), 320 by 260, it is the form's client origin on screen plus (170,140).
                var rect = browser.RectangleToScreen(browser.ClientRectangle);
                var centre = new System.Windows.Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
                FindBrowserResultCode code = webApp.FindBrowserFromPoint(form.Handle, centre, out IBrowser found);
                Console.WriteLine($"FindBrowserFromPoint {centre}: {code} {found?.Id}");
            }

            // Gives focus to the WebView2 control so that the focus lookup has a browser to find.
            browsers[1].Focus();
            FindBrowserResultCode focusCode = webApp.FindBrowserFromFocus(form.Handle, out IBrowser focused);
            Console.WriteLine($"FindBrowserFromFocus: {focusCode} {focused?.Id}");

            FindBrowserResultCode idCode = webApp.FindBrowserFromId(all.First().Id, out IBrowser byId);
            Console.WriteLine($"FindBrowserFromId {all.First().Id}: {idCode} {byId?.Id}");

            // The callback may arrive off the UI thread, so Close is posted with BeginInvoke, and
            // closing the form ends Application.Run.
            var pipe = new MessagePipe(new RequestHandler().ProcessRawRequest, WebAppLogger.Logger,
                new StdioServerPipeFactory(() => form.BeginInvoke((Action)form.Close)));
            // Returns at once with a background listener. The UI loop must keep running, because
            // each request is sent to this thread to be handled.
            pipe.EnsureMessagingIsActive();
        }
    }
}
