/*
 * Decides whether a web widget matches a set of wanted attributes. A browser script compares them
 * and returns a match flag with a matching score. Attributes that can be read without injection
 * are read first and sent along under noInjectionValues, merged into a new object with the
 * request. Script failures and malformed replies are reported as a successful check with no match
 * and no score.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    internal static class WebWidgetMatcher
    {
        public struct MatchInfo
        {
            public readonly RequestResultCode Status;
            public readonly bool IsMatch;
            public readonly JObject MatchingScore;

            public MatchInfo(RequestResultCode status, bool isMatch, JObject matchingScore)
            {
                Status = status;
                IsMatch = isMatch;
                MatchingScore = matchingScore;
            }
        };

        /// <summary>
        /// Score returned when there are no attributes to compare, with every statistic set to 1.
        /// </summary>
        private static readonly JObject NoAttributesMatchingScore = new JObject()
        {
            { "max", 1 },
            { "min", 1 },
            { "average", 1 },
            { "sum", 1 },
            { "count", 1 },
        };

        public static async Task<MatchInfo> CheckWebWidgetMatch(InputMessage msg, IBrowser widget)
        {
            JToken attrMapContainer = msg.RequestRaw.GetValue("attrMap");
            if (attrMapContainer == null)
            {
                return Error(RequestResultCode.InputErrorJsonParse, "could not extract attrMap from input.");
            }

            // An attrMap that is not an object, or an empty one, matches trivially.
            if (!(attrMapContainer is JObject attrMap) || !attrMap.HasValues)
            {
                return new MatchInfo(RequestResultCode.Success, true, NoAttributesMatchingScore);
            }

            // extract attributes that can be read directly
            JObject modifiedMsg = new JObject();
            var noInjectionAttributes = new JObject();
            modifiedMsg.Add("noInjectionValues", noInjectionAttributes);
            foreach (var attrEntry in attrMap)
            {
                string attrName = attrEntry.Key;
                // Keys are passed as written, so only exact lowercase names such as title, url or
                // readystate can be read this way.
                RequestResultRaw attrValueResult = GetHtmlAttributeHandler.GetBrowserAttributeNoInjection(widget, attrName);
                if (attrValueResult.Status == RequestResultCode.Success && attrValueResult.Data is Dictionary<string, object> attrValueMap)
                {
                    // A successful direct read always carries a string attrValue in its map.
                    noInjectionAttributes.Add(attrName, new JValue(attrValueMap["attrValue"]));
                }
            }

            string scriptInputsJson = null;
            if (noInjectionAttributes.HasValues)
            {
                // The new object starts with noInjectionValues, and every request field is merged
                // on top of it.
                if (!JsonTools.Merge(modifiedMsg, msg.RequestRaw) ||
                    !JsonTools.ObjectToJson(modifiedMsg, out scriptInputsJson))
                {
                    return Error(RequestResultCode.Fail, "could not generate inputs with noInjectionValues.");
                }
            }
            else if (!JsonTools.ObjectToJson(msg.RequestRaw, out scriptInputsJson))
            {
                return Error(RequestResultCode.Fail, "could not generate inputs.");
            }

            RequestResultRaw scriptResult = await widget.Handle(new BaseScriptInputs(scriptInputsJson, msg.Timeout, false));
            // isMatch must be a whole number and matchingScore a JSON object. Any positive isMatch
            // counts as a match.
            if (scriptResult.Status == RequestResultCode.Success &&
                scriptResult.Data is string scriptResultString &&
                JsonTools.JsonToDict(scriptResultString) is Dictionary<string, object> scriptResultAsMap &&
                JsonTools.ExtractInteger(scriptResultAsMap, "isMatch", out int isMatch) == RequestResultCode.Success &&
                JsonTools.ExtractObject(scriptResultAsMap, "matchingScore", out JObject matchingScore) == RequestResultCode.Success)
            {
                return new MatchInfo(RequestResultCode.Success, isMatch > 0, matchingScore);
            }

            // Status stays Success here, so callers tell a failed script from a mismatch only by
            // the null score.
            return new MatchInfo(RequestResultCode.Success, false, null);
        }

        private static MatchInfo Error(RequestResultCode code, string errorMsg)
        {
            WebAppLogger.Error("WebWidgetMatcher: returning " + code + " because: " + errorMsg);
            return new MatchInfo(code, false, null);
        }
    }
}
