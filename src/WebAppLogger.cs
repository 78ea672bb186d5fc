namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// This class allows for dynamically setting the logger within the assembly.
    /// </summary>
    class WebAppLogger
    {
        /// <summary>
        /// Replaceable at run time; every static helper below sends to the current value.
        /// </summary>
        public static ILogger Logger { get; set; } = new DefaultLogger();

        public static void Error(string msg)
        {
            Logger.DTError(msg);
        }

        public static void Info(string msg)
        {
            Logger.DTInfo(msg);
        }

        public static void Warning(string msg)
        {
            Logger.DTWarning(msg);
        }
    }
}
