// Nothing in WebAppDotNetHook calls this script.
