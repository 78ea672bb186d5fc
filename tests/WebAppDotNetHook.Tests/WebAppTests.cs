/*
 * Checks that WebApp keeps one instance per thread: two CreateInstance calls on a fresh thread
 * return the same object as Instance, and its messaging endpoint name differs from that of the
 * instance on Ui's shared thread. It also checks the product version and the browser-id parse
 * failure.
 */
using System.Threading;
using Xunit;

namespace UiPath.WebAppDotNetHook.Tests
{
    public class WebAppTests
    {
        [Fact]
        public void ProductVersionIsReadFromTheVersionResource()
        {
            Assert.Equal("23_4_81_50665", Product.Version);
        }

        [Fact]
        public void InstanceIsCreatedOncePerThread()
        {
            _ = typeof(CefSharp.WinForms.ChromiumWebBrowser);
            IWebApp first = null, second = null, current = null;
            var thread = new Thread(() =>
            {
                first = WebApp.CreateInstance();
                second = WebApp.CreateInstance();
                current = WebApp.Instance;
            });
            thread.Start();
            thread.Join();

            Assert.Same(first, second);
            Assert.Same(first, current);
            Assert.True(first.IsAppCompatible);
            // The right side runs on Ui's thread, so it compares two separate per-thread
            // instances.
            Assert.NotEqual(first.GetMessagingEndpointName(), Ui.Run(() => WebApp.CreateInstance().GetMessagingEndpointName()));
        }

        [Fact]
        public void BrowserIdThatIsNotANumberFails()
        {
            // The id "browser" cannot be parsed as a number.
            FindBrowserResultCode code = Ui.Run(() => WebApp.CreateInstance().FindBrowserFromId("browser", out _));

            Assert.Equal(FindBrowserResultCode.Fail, code);
        }
    }
}
