// Stand-in for the host's logger, which the injecting host provides to the library.
// Writes each line, with its level, to standard error.
using System;

namespace UiPath.ManagedDotNetHook
{
    public static class Logger
    {
        public static void DTError(string msg)
        {
            Write("ERROR", msg);
        }

        public static void DTInfo(string msg)
        {
            Write("INFO", msg);
        }

        public static void DTWarning(string msg)
        {
            Write("WARNING", msg);
        }

        static void Write(string level, string msg)
        {
            Console.Error.WriteLine(level + ": " + msg);
        }
    }
}
