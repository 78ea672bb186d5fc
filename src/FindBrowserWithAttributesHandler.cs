using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    internal static class FindBrowserWithAttributesHandler
    {
        private class FindRequestPart
        {
            [JsonProperty(PropertyName = "index")]
            public int Index { get; set; }


        }

        /// <summary>
        /// Index is one-based: the first matching browser has index 1, so an index of 0 or less
        /// never matches.
        /// </summary>
        public static async Task<RequestResultRaw> Handle(InputMessage msg)
        {
            if (!JsonTools.JObjectTo<FindRequestPart>(msg.RequestRaw, out var findReq))
            {
                return Error(RequestResultCode.InputErrorJsonParse);
            }

            var allBrowsers = WebApp.Instance.FindAllBrowsersInApp();
            var cIndex = 0;
            IBrowser targetBrowser = null;
            WebAppLogger.Info("FindBrowserWithAttributesHandler: Testing " + allBrowsers.Count + " browsers.");
            foreach (var browser in allBrowsers)
            {
                var matchInfo = await WebWidgetMatcher.CheckWebWidgetMatch(msg, browser);
                if (matchInfo.Status != RequestResultCode.Success)
                {
                    continue;
                }
                if (!matchInfo.IsMatch)
                {
                    continue;
                }
                cIndex++;
                if (cIndex == findReq.Index)
                {
                    targetBrowser = browser;
                    break;
                }
            }
            if (targetBrowser == null)
            {
                // no match is not an error, we want resultCode = 1
                WebAppLogger.Info("FindBrowserWithAttributesHandler: no browser found with given attributes and index.");
                // Success code with retCode 0 and empty fields signals "not found" without an
                // error.
                return Error(RequestResultCode.Success);
            }

            var isBrowserLoading = await IsBrowserLoading(targetBrowser, msg.Timeout);
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                {"retCode", 1 },
                {"browserId", targetBrowser.Id },
                {"isBrowserReady", !isBrowserLoading ? 1 : 0 },
                // Observer requires this to be an int in this case. It can't parse an UInt, so let's make sure to give it an int.
                {"browserHWnd", targetBrowser.BrowserWindow.ToInt32() }
            };

            return new RequestResultRaw(RequestResultCode.Success, result);
        }


        // Empty string + 0
        static private RequestResultRaw Error(RequestResultCode code)
        {
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                {"retCode", 0 },
                {"browserId", "" },
                {"isBrowserReady", 0 },
                {"browserHWnd", 0 }
            };
            return new RequestResultRaw(code, result);
        }

        /// <summary>
        /// Prefers the control's own loading flag and only runs a readystate script when that is
        /// unavailable.
        /// </summary>
        static private async Task<bool> IsBrowserLoading(IBrowser browser, TimeSpan? timeout)
        {
            var loadingStatus = browser.IsLoading(out var isLoading);
            if (loadingStatus == RequestResultCode.Success)
            {
                return isLoading;
            }

            // some browsers/pages frequently do not meet the above condition, fall back to js eval
            string scriptInputJson = GetHtmlAttributeTools.ToGetHtmlAttributeInput("", "readystate");
            var scriptInputs = new BaseScriptInputs(scriptInputJson, timeout, false);
            var result = await browser.Handle(scriptInputs);
            string loadState;
            long retCode;
            if (result.Status != RequestResultCode.Success ||
                !GetHtmlAttributeTools.ExtractGetHtmlAttributeResult(result.Data as String, out loadState, out retCode) ||
                    retCode <= 0)
            {
                // Any failure to read the state is reported as still loading, so the caller sees
                // isBrowserReady 0.
                return true; // after max retries and such - declare as not loaded
            }
            // The script reports readystate as a string, and "0" here means the page has not
            // finished loading.
            return loadState == "0";
        }
    }
}
