/*
 * Lists every browser in the app that matches the message's attributes. It reads maxElems from the
 * raw request and checks each browser from WebApp.Instance.FindAllBrowsersInApp with
 * WebWidgetMatcher. For each match with position data it collects the id, matching score, window
 * handle and render rectangle. The reply always contains retCode and results: 1 with the collected
 * list on success, or 0 with an empty list when the request cannot be parsed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    internal static class FindAllBrowsersWithAttributesHandler
    {
        /// <summary>
        /// Only the maxElems field is read from the request here; the full message is passed to the
        /// matcher separately.
        /// </summary>
        private class FindAllRequestPart
        {
            [JsonProperty(PropertyName = "maxElems")]
            public int MaxElems { get; set; }
        }


        public static async Task<RequestResultRaw> Handle(InputMessage msg)
        {
            if (!JsonTools.JObjectTo<FindAllRequestPart>(msg.RequestRaw, out var findReq))
            {
                return Error(RequestResultCode.InputErrorJsonParse, "could not parse input json.");
            }

            var allBrowsers = WebApp.Instance.FindAllBrowsersInApp();
            var resultBrowsers = new List<Dictionary<string, object>>();
            // Browsers are matched one at a time, each check awaited before the next. A failed
            // check, a non-match or missing position data skips that browser rather than failing
            // the request.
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
                var posData = browser.GetBrowserPositionData();
                if (posData == null)
                {
                    WebAppLogger.Info("FindAllBrowsersWithAttributesHandler: Could not get position data for browser. Skipping.");
                    continue;
                }
                resultBrowsers.Add(BrowserAsWebAppSerializableSearchResult(browser, matchInfo.MatchingScore, posData));
                // The limit is tested after adding, so a maxElems of 0 or less still returns one
                // result when a match exists. With maxElems 2, the loop stops right after the
                // second match.
                if (resultBrowsers.Count >= findReq.MaxElems)
                {
                    break;
                }
            }

            // Success replies carry retCode 1 even when the list is empty.
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                {"retCode", 1 }, // always returned even if 0 browsers are found
                {"results", resultBrowsers}
            };

            return new RequestResultRaw(RequestResultCode.Success, result);
        }

        static private Dictionary<string, object> BrowserAsWebAppSerializableSearchResult(IBrowser browser, JObject matchScore, BrowserPositionData posData)
        {
            // The position list is ordered Left, Top, Right, Bottom. In a 64-bit process,
            // IntPtr.ToInt32 throws OverflowException if the handle value exceeds the int range.
            var renderRect = posData.GetRenderRect();
            return new Dictionary<string, object>()
                {
                    { "m_customId", browser.Id },
                    { "m_matchingScore", matchScore },
                    // Observer requires this to be an int in this case. It can't parse an UInt, so let's make sure to give it an int.
                    { "m_hWnd", browser.BrowserWindow.ToInt32() },
                    { "m_position", new List<int>() { renderRect.Left,
                                                        renderRect.Top,
                                                        renderRect.Right,
                                                        renderRect.Bottom} }
                };
        }

        // Empty array
        static private RequestResultRaw Error(RequestResultCode code, string errorMsg)
        {
            // Logs the reason, then returns the given code with retCode 0 and an empty results
            // list.
            WebAppLogger.Error("FindAllBrowsersWithAttributesHandler: returning " + code + " because " + errorMsg);
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                {"retCode", 0 },
                {"results", new List<int>()}
            };
            return new RequestResultRaw(code, result);
        }
    }
}
