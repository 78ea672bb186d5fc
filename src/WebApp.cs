using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;



namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Implementation that serves as the entry point into WebAppDotNetHook functionality.
    /// This class should be the only way that client code should interact with WebAppDotNetHook.
    /// </summary>
    class WebApp : IWebApp
    {
        #region Static object factory

        /// <summary>
        /// ThreadStatic gives each thread its own instance, so a WebApp created on one UI thread is
        /// never seen from another; on a thread that never called CreateInstance, Instance is null.
        /// </summary>
        [ThreadStatic] /// Avoid concurrent access to the static instance.
        private static IWebApp s_webAppInstance;

        public static IWebApp Instance
        {
            get { return s_webAppInstance; }
        }

        /// <summary>
        /// Creates and returns an instance of this class.
        /// The class should be instantiated only through this method.
        /// </summary>
        public static IWebApp CreateInstance()
        {
            // Reuses this thread's instance if one exists, and calls EnsureMessagingIsActive again
            // on every call, so a caller can repeat CreateInstance to reopen messaging.
            if (s_webAppInstance == null)
                s_webAppInstance = new WebApp();

            s_webAppInstance.EnsureMessagingIsActive();
            return s_webAppInstance;
        }

        #endregion

        /// <summary>
        /// Ids handed out by GetObjectId come from this tracker, and FindBrowserFromId can only
        /// resolve ids issued by the same instance, which is per thread.
        /// </summary>
        private readonly WeakRefObjectIDGenerator _browserIdTracker = new WeakRefObjectIDGenerator();
        private readonly RequestHandler _requestHandler = new RequestHandler();
        private readonly MessagePipe _messagePipe;

        public WebApp()
        {
            // The pipe is built before the compatibility check, but it is only activated when the
            // process could contain browsers.
            _messagePipe = new MessagePipe(_requestHandler.ProcessRawRequest, WebAppLogger.Logger, null);
            IBrowserDefinition browserDef = BrowserDefRegistry.GetBrowserDefinition();
            // Compatibility is read once here; the Find methods ask the browser definition again
            // on each call instead of using this field.
            _isAppCompatible = browserDef.ProcessCouldContainBrowsers();
            WebAppLogger.Info(string.Format("WebApp creation - app is compatible {0}.", IsAppCompatible));
            EnsureMessagingIsActive();
        }

        private bool _isAppCompatible;
        public bool IsAppCompatible { get { return _isAppCompatible; } }

        /// <summary>
        /// Ensures that the WebAppHook messaging is active.
        /// </summary>
        public void EnsureMessagingIsActive()
        {
            // Does nothing in an incompatible process, so no messaging endpoint is opened there.
            if (IsAppCompatible)
                _messagePipe.EnsureMessagingIsActive();
        }

        /// <summary>
        /// Finds a browser in application window that has the provided HWND.
        /// First checks if hWnd is the parent of the found browser object.
        /// Second checks if the framework tools object - which represents pretty much
        /// everything that we do when we find a browser - is the child of hWnd.
        /// This is important for WinForms apps that host a WPF page. We still find the browser
        /// but it doesn't related at all to the hWnd that is given to us by UiPath.
        /// </summary>
        /// <param name="pt">The location of the mouse pointer in the screen coordinate space.</param>
        /// <param name="hWnd">The application window handle.</param>
        /// <param name="browser">
        /// The browser instance that was found. Null if not found, or if any other
        /// error occurred during the search process.
        /// </param>
        /// <returns>One of the value of <see cref="FindBrowserResultCode"/>.</returns>
        public FindBrowserResultCode FindBrowserFromPoint(IntPtr hWnd, Point pt, out IBrowser browser)
        {
            browser = null;

            IBrowserDefinition browserDef = BrowserDefRegistry.GetBrowserDefinition();
            if (!browserDef.ProcessCouldContainBrowsers())
            {
                WebAppLogger.Error("FindBrowserFromPoint failed - app not compatible with known browsers.");
                return FindBrowserResultCode.AppNotCompatible;
            }

            IFrameworkTools frameworkTools = FrameworkToolsFactory.CreateTools(hWnd);
            if (frameworkTools == null)
            {
                WebAppLogger.Error("FindBrowserFromPoint failed - could not create framework tools.");
                return FindBrowserResultCode.Fail;
            }

            // browserDef.Matches picks which element counts as a browser; the point is in screen
            // coordinates.
            IVisual foundBrowserVisual = frameworkTools.FindElementFromPoint(pt, browserDef.Matches);
            if (foundBrowserVisual == null)
            {
                WebAppLogger.Error("FindBrowserFromPoint failed - no browser found.");
                return FindBrowserResultCode.BrowserNotFound;
            }
            
            IntPtr elemHWnd = foundBrowserVisual.GetElementHWnd();
            // The browser is accepted when its window is hWnd itself, a descendant of hWnd, or an
            // ancestor of hWnd. Any other window, such as an open dialog, yields BrowserNotFound.
            if (elemHWnd != hWnd
                && !Win32NativeHelpers.IsAncestor(hWnd, elemHWnd)
                && !Win32NativeHelpers.IsAncestor(elemHWnd, hWnd))
            {
                WebAppLogger.Error("FindBrowserFromPoint failed - found browser is not in the expected window. Is a dialog open? hWnd=" + hWnd.ToString("X") + " elemHWnd=" + elemHWnd.ToString("X"));
                return FindBrowserResultCode.BrowserNotFound;
            }

            browser = browserDef.CreateBrowser(foundBrowserVisual);
            if (browser == null)
            {
                WebAppLogger.Error("FindBrowserFromPoint failed - could not create browser instance from visual element.");
                return FindBrowserResultCode.Fail;
            }

            return FindBrowserResultCode.Success;
        }

        /// <summary>
        /// Finds a browser in application window that is in focus.
        /// </summary>
        /// <param name="hWnd">The application window handle.</param>
        /// <param name="browser">
        /// Null if not found, or if any other error occurred during the search process.
        /// </param>
        /// <returns>One of the value of <see cref="FindBrowserResultCode"/>.</returns>
        public FindBrowserResultCode FindBrowserFromFocus(IntPtr hWnd, out IBrowser browser)
        {
            browser = null;

            IBrowserDefinition browserDef = BrowserDefRegistry.GetBrowserDefinition();
            if (!browserDef.ProcessCouldContainBrowsers())
            {
                WebAppLogger.Error("FindBrowserFromFocus failed - app not compatible with known browsers.");
                return FindBrowserResultCode.AppNotCompatible;
            }

            IFrameworkTools frameworkTools = FrameworkToolsFactory.CreateTools(hWnd);
            if (frameworkTools == null)
            {
                WebAppLogger.Error("FindBrowserFromFocus failed - could not create framework tools.");
                return FindBrowserResultCode.Fail;
            }

            // Unlike FindBrowserFromPoint, the window of the focused element is not checked
            // against hWnd.
            IVisual foundBrowserVisual = frameworkTools.FindElementFromFocus(browserDef.Matches);
            if (foundBrowserVisual == null)
            {
                WebAppLogger.Error("FindBrowserFromFocus failed - no browser found.");
                return FindBrowserResultCode.BrowserNotFound;
            }

            browser = browserDef.CreateBrowser(foundBrowserVisual);
            if (browser == null)
            {
                WebAppLogger.Error("FindBrowserFromFocus failed - could not create browser instance from visual element.");
                return FindBrowserResultCode.Fail;
            }

            return FindBrowserResultCode.Success;
        }

        /// <summary>
        /// Finds a browser object by its ID.
        /// </summary>
        /// <param name="browserId">The browser ID.</param>
        /// <param name="browser">The browser instance that was found. Null if not found.</param>
        /// <returns>One of the value of <see cref="FindBrowserResultCode"/>.</returns>
        public FindBrowserResultCode FindBrowserFromId(string browserId, out IBrowser browser)
        {
            using (new PerfCounter("WebApp.FindBrowserFromId"))
            {

                browser = null;

                ObjectID id;
                try
                {
                    // A text that does not parse is reported as Fail, not BrowserNotFound.
                    id = ObjectID.Parse(browserId);
                }
                catch (Exception e)
                {
                    WebAppLogger.Error($"FindBrowserFromId failed - browser id={browserId} could not be converted to integer. Reason: {e}");
                    return FindBrowserResultCode.Fail;
                }

                // A null result has two causes: the id was never issued, or the element was
                // collected since then. Both return BrowserNotFound, and ContainsId only changes
                // the log message.
                var foundObject = _browserIdTracker.GetObjectFromId(id);
                if (foundObject == null)
                {
                    if (_browserIdTracker.ContainsId(id))
                        WebAppLogger.Error("FindBrowserFromId failed - browser with id=" + browserId + " was not found. " +
                                "_browserIdTracker contains the id, but the visual element was destroyed.");
                    else
                        WebAppLogger.Error("FindBrowserFromId failed - browser with id=" + browserId + " was not found. " +
                                "_browserIdTracker does not contain the given id.");
                    return FindBrowserResultCode.BrowserNotFound;
                }

                IBrowserDefinition browserDef = BrowserDefRegistry.GetBrowserDefinition();
                // The stored raw object is wrapped again on every lookup, so each call returns a
                // new IBrowser over the same element.
                IVisual foundBrowserVisual = FrameworkToolsFactory.CreateVisualFromRaw(foundObject);
                if (foundBrowserVisual == null)
                {
                    WebAppLogger.Error("FindBrowserFromId failed - raw object browser stored in _browserIdTracker is not compatible with framework tools.");
                    return FindBrowserResultCode.BrowserNotFound;
                }

                browser = browserDef.CreateBrowser(foundBrowserVisual);
                if (browser == null)
                {
                    WebAppLogger.Error("FindBrowserFromId failed - could not create browser instance from visual element.");
                    return FindBrowserResultCode.Fail;
                }

                return FindBrowserResultCode.Success;
            }
        }

        /// <summary>
        /// Gets the ID of the browser object.
        /// If the browser has never been assigned an ID, 
        /// it will create a new one.
        /// </summary>
        public String GetObjectId(object obj)
        {
            ObjectID id;
            bool create;
            // Returns null when the tracker cannot give an id; 'create' reports whether the id is
            // new and is not used here.
            if (_browserIdTracker.GetId(obj, out id, out create))
                return id.ToString();
            return null;
        }

        public string GetMessagingEndpointName()
        {
            return _messagePipe.PipeEndpointName;
        }

        /// <summary>
        /// Shared state for one FindAllBrowsersInApp run, passed to the native enum callback
        /// through a GCHandle.
        /// </summary>
        private class FindAllBrowsersResult
        {
            public List<IBrowser> Browsers { get; set; } = new List<IBrowser>();
            public uint TargetThreadId { get; set; }
            /// <summary>
            /// Holds tools windows already searched, so a visual tree reached from several HWNDs is
            /// scanned once and its browsers are not added twice.
            /// </summary>
            public HashSet<IntPtr> VisitedVisualTreeWnds { get; set; } = new HashSet<IntPtr>();
        }

        public List<IBrowser> FindAllBrowsersInApp()
        {
            using (new PerfCounter("WebApp.FindAllBrowsersInApp"))
            {
                // Rules:
                // 1. Must be in the current process
                // 2. Must be in the current thread

                uint processId = Win32Native.GetCurrentProcessId();
                // Only windows owned by the calling thread are searched. Visual trees have thread
                // affinity, so elements on other threads cannot be walked from here.
                uint threadId = Win32Native.GetCurrentWin32ThreadId();

                var topLevelWnds = Win32NativeHelpers.GetProcessTopLevelWindows(processId);

                var result = new FindAllBrowsersResult();
                result.TargetThreadId = threadId;
                // The handle keeps 'result' reachable and gives it a stable IntPtr for lParam; it
                // must be freed in the finally block below.
                var resultHandle = GCHandle.Alloc(result);

                try
                {
                    foreach (var topLevelWnd in topLevelWnds)
                    {
                        // EnumChildWindows does not visit the top-level window itself, so that
                        // window is checked first.
                        FindBrowsersInWindow(topLevelWnd, result);

                        // The delegate stays referenced until EnumChildWindows returns, which is
                        // the only time native code calls it.
                        Win32Native.EnumWindowsProc callback = new Win32Native.EnumWindowsProc(FindBrowsersInWindowProc);
                        Win32Native.EnumChildWindows(topLevelWnd, callback, GCHandle.ToIntPtr(resultHandle));
                    }
                }
                finally
                {
                    resultHandle.Free();
                }

                return result.Browsers;
            }
        }

        /// <summary>
        /// Native callback; lParam is the GCHandle made in FindAllBrowsersInApp.
        /// </summary>
        private static bool FindBrowsersInWindowProc(IntPtr hWnd, IntPtr lParam)
        {
            var resultHandle = GCHandle.FromIntPtr(lParam);
            var result = resultHandle.Target as FindAllBrowsersResult;
            return FindBrowsersInWindow(hWnd, result);
        }

        /// <summary>
        /// Always returns true so the enumeration goes on past filtered or failing windows.
        /// </summary>
        private static bool FindBrowsersInWindow(IntPtr hWnd, FindAllBrowsersResult res)
        {
            WebAppLogger.Info("FindBrowsersInWindow - start processing hWnd=" + hWnd.ToString("X"));

            uint tid = Win32Native.GetWindowThreadProcessId(hWnd, out uint _);
            if (tid != res.TargetThreadId)
            {
                WebAppLogger.Info($"FindBrowsersInWindow - hwnd={hWnd.ToString("X")} was filtered because tid={tid} != TargetTid={res.TargetThreadId}.");
                return true;
            }

            IBrowserDefinition browserDef = BrowserDefRegistry.GetBrowserDefinition();

            IFrameworkTools frameworkTools = FrameworkToolsFactory.CreateTools(hWnd);
            if (frameworkTools == null)
            {
                WebAppLogger.Info("FindBrowsersInWindow - could not create framework tools for hwnd=" + hWnd.ToString("X") + ".");
                return true;
            }

            // The tools window can belong to a different HWND than the one being enumerated, so
            // its thread is checked separately.
            uint toolsWindowTid = Win32Native.GetWindowThreadProcessId(frameworkTools.ToolsWindow, out uint _);
            if (toolsWindowTid != res.TargetThreadId)
            {
                WebAppLogger.Info($"FindBrowsersInWindow - hwnd={hWnd.ToString("X")} was filtered because toolsWindow={frameworkTools.ToolsWindow.ToString("X")} has tid={toolsWindowTid} != TargetTid={res.TargetThreadId}.");
                return true;
            }

            if (res.VisitedVisualTreeWnds.Contains(frameworkTools.ToolsWindow))
            {
                WebAppLogger.Info("FindBrowsersInWindow - already visited");
                return true;
            }

            // Collects every browser and returns false on purpose so FindElement never stops at a
            // match and walks the whole tree.
            Func<IVisual, bool> matchFunc = e =>
            {
                IBrowser foundBrowser = browserDef.CreateBrowser(e);
                if (foundBrowser != null)
                {
                    WebAppLogger.Info("FindBrowsersInWindow - match func found a browser!");
                    res.Browsers.Add(foundBrowser);
                }
                return false;
            };

            frameworkTools.FindElement(matchFunc);

            // Marked visited only after a full scan; skipped windows are left unmarked and can be
            // tried again.
            res.VisitedVisualTreeWnds.Add(frameworkTools.ToolsWindow);

            return true;
        }
    }
}
