/*
 * Times a scope: the stopwatch starts in the constructor, and Dispose logs the tag with the
 * elapsed milliseconds. It is meant for using declarations, as in BrowserWebView2.
 */
using System;
using System.Diagnostics;

namespace UiPath.WebAppDotNetHook
{
    internal class PerfCounter : IDisposable
    {
        private Stopwatch Counter { get; set; }

        private string Tag { get; set; }

        public PerfCounter(string tag)
        {
            Counter = Stopwatch.StartNew();
            Tag = tag;
        }

        /// <summary>
        /// A second Dispose logs again with the same elapsed time, since the stopwatch is already
        /// stopped.
        /// </summary>
        public void Dispose()
        {
            Counter.Stop();
            WebAppLogger.Info(String.Format("PerfCounter({0}) took {1} ms", Tag, Counter.Elapsed.TotalMilliseconds));
        }
    }
}
