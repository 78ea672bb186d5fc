/*
 * Adapts the static Logger to the ILogger interface, passing each error, info and warning message
 * through unchanged.
 */
using UiPath.ManagedDotNetHook;

namespace UiPath.WebAppDotNetHook
{
    class DefaultLogger : ILogger
    {
        public void DTError(string msg)
        {
            Logger.DTError(msg);
        }

        public void DTInfo(string msg)
        {
            Logger.DTInfo(msg);
        }

        public void DTWarning(string msg)
        {
            Logger.DTWarning(msg);
        }
    }
}
