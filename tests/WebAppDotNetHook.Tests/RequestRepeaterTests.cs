/*
 * Checks RequestRepeater against a browser double whose page answers scripts from a list. A page
 * answer with one same-frame entry in coFwdRequests makes the repeater run the script again,
 * wrapped in the same prefix and suffix, with the forwarded customData and the previous result.
 * Two entries are a parse error, and a page that keeps forwarding is repeated until the timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace UiPath.WebAppDotNetHook.Tests
{
    public class RequestRepeaterTests
    {
        /// <summary>
        /// A browser whose page answers each script with the next of the given answers, the last
        /// one repeated.
        /// </summary>
        private class BrowserDouble : IBrowser
        {
            private readonly string[] _answers;

            public BrowserDouble(params string[] answers)
            {
                _answers = answers;
            }

            public List<string> Scripts { get; } = new List<string>();

            public string Id => "1";
            public IntPtr BrowserWindow => IntPtr.Zero;
            public IVisual VisualElement => null;

            public Task<RequestResultRaw> ExecuteScript(string script, TimeSpan? timeout = null)
            {
                Scripts.Add(script);
                // Each call takes at least 5 ms, so a one-second timeout allows at most about 200
                // repeats.
                Thread.Sleep(5);
                // Scripts.Count has already grown, so the first call answers _answers[0]. With two
                // answers, the third call takes index min(3, 2) - 1 = 1, which keeps the last
                // answer repeating.
                return Task.FromResult(new RequestResultRaw(RequestResultCode.Success, _answers[Math.Min(Scripts.Count, _answers.Length) - 1]));
            }

            public bool IsActive() => true;
            public bool SetFocus() => true;
            public RequestResultCode IsLoading(out bool isLoading) { isLoading = false; return RequestResultCode.Success; }
            public RequestResultCode GetTitle(out string title) { title = ""; return RequestResultCode.Success; }
            public RequestResultCode GetURL(out string url) { url = ""; return RequestResultCode.Success; }
        }

        /// <summary>
        /// A page answer that asks for one same-frame repeat with customData step 2; as the only
        /// answer it forwards on every call.
        /// </summary>
        private const string SameFrameForward = "{\"messageId\":9,\"retCode\":0,\"coFwdRequests\":[{\"isSameFrame\":true,\"customData\":{\"step\":2}}]}";

        [Fact]
        public void SingleSameFrameForwardIsRepeatedWithTheForwardedMessage()
        {
            var browser = new BrowserDouble(SameFrameForward, "{\"retCode\":1}");

            RequestResultRaw result = RequestRepeater.ExecuteScript(browser, "before(", ")after", "{messageId: 9}").Result;

            Assert.Equal("{\"retCode\":1}", result.Data);
            Assert.Equal(2, browser.Scripts.Count);
            Assert.StartsWith("before(", browser.Scripts[1]);
            Assert.Contains("\"isSameFrameCall\":true", browser.Scripts[1]);
            Assert.Contains("\"customData\":{\"step\":2}", browser.Scripts[1]);
            // previousResult is the first answer without its coFwdRequests array.
            Assert.Contains("\"previousResult\":{\"messageId\":9,\"retCode\":0}", browser.Scripts[1]);
        }

        [Fact]
        public void TwoForwardsAreAnError()
        {
            var browser = new BrowserDouble("{\"messageId\":9,\"coFwdRequests\":[{\"isSameFrame\":true},{\"isSameFrame\":true}]}");

            RequestResultRaw result = RequestRepeater.ExecuteScript(browser, "", "", "{}").Result;

            Assert.Equal(RequestResultCode.RequestRepeatJsonParseError, result.Status);
            Assert.Equal(RequestResultCode.RequestRepeatJsonParseError, new RequestResult(result).Status);
            // No second script runs once the forward list is rejected, and RequestResult keeps the
            // status of the raw result.
            Assert.Single(browser.Scripts);
        }

        [Fact]
        public void RepeatsStopAtTheTimeout()
        {
            var browser = new BrowserDouble(SameFrameForward);
            var elapsed = System.Diagnostics.Stopwatch.StartNew();

            RequestResultRaw result = RequestRepeater.ExecuteScript(browser, "", "", "{}", TimeSpan.FromSeconds(1)).Result;

            Assert.Equal(SameFrameForward, result.Data);
            // At least the one-second timeout passes and the repeats stop within 3 seconds; the
            // last answer, still a forward, comes back as the data.
            Assert.InRange(elapsed.Elapsed.TotalSeconds, 1, 3);
            Assert.True(browser.Scripts.Count > 1);
        }
    }
}
