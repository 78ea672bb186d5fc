using System;
using Microsoft.Win32;

namespace UiPath.WebAppDotNetHook
{
    internal static class DebugVars
    {
        /// <summary>
        /// Read from the registry on every access, so a change applies without restarting the
        /// process.
        /// </summary>
        static public bool s_EnableScriptTracing
        {
            get
            {
                // performance sensitive - not storing this in a static field to allow changing without restart
                return GetEnableScriptTracing();
            }
        }

        static bool GetEnableScriptTracing()
        {
            try
            {
                var val = Registry.GetValue(@"HKEY_CURRENT_USER\Software\UiPath", "WebExtensionTrace", null);
                // Only a DWORD value counts; a string value leaves tracing off.
                if (val is int iVal) // doc implies we get a String, but that doesn't seem to be the case in practice
                {
                    return iVal > 0;
                }
            }
            catch
            {
            }
            return false;
        }

        static bool GetShouldOpenDevTools()
        {
            try
            {
                var val = Environment.GetEnvironmentVariable("UIPATH_WEB_WIDGET_FORCE_OPEN_DEV_TOOLS");
                // Only the exact value "1" turns this on.
                if (!String.IsNullOrEmpty(val) && val == "1")
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Read once per process on first use, so later changes to the variable are ignored.
        /// </summary>
        static public Lazy<bool> s_ShouldOpenDevTools = new Lazy<bool>(GetShouldOpenDevTools);
    }
}
