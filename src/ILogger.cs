/*
 * Logging sink with error, info and warning levels for plain strings.
 */
namespace UiPath.WebAppDotNetHook
{
    interface ILogger
    {
        void DTError(string msg);
        void DTInfo(string msg);
        void DTWarning(string msg);
    }
}
