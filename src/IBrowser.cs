using System;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// 0 is reserved for Invalid, so a default-initialized value never reads as Success.
    /// </summary>
    public enum FindBrowserResultCode
    {
        Invalid = 0,
        Success = 1,
        Fail = 2,
        AppNotCompatible = 3,
        BrowserNotFound = 4
    }

    /// <summary>
    /// Wraps one embedded browser control found inside the host application.
    /// </summary>
    interface IBrowser
    {
        string Id { get; }                  // string identifying this browser
        IntPtr BrowserWindow { get; }       // a window containing browser content
        IVisual VisualElement { get; }      // an object to (indirectly) inject into to run web app stuff - (0,0) usually

        /// <summary>
        /// With a null timeout, any limit is left to the implementation.
        /// </summary>
        Task<RequestResultRaw> ExecuteScript(string script, TimeSpan? timeout = default(TimeSpan?));

        bool IsActive();
        bool SetFocus();
        /// <summary>
        /// Reports the status through the return code. The out value is only meaningful on Success.
        /// </summary>
        RequestResultCode IsLoading(out bool isLoading);
        RequestResultCode GetTitle(out string title);
        RequestResultCode GetURL(out string url);
    }
}
