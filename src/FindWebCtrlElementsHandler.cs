/*
 * Finds web control elements and moves their rectangles into page coordinates by adding the page's
 * own offset. It first asks the browser for the HTML rectangle of the whole page, then runs the
 * caller's request, then adds that rectangle's left and top to each result's m_position in place.
 * Both requests must succeed in that order. On any failure it returns an empty results list with
 * retCode 0.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UiPath.WebAppDotNetHook
{
    internal static class FindWebCtrlElementsHandler
    {
        public static async Task<RequestResultRaw> Handle(IBrowser browser, InputMessage msg)
        {
            // An empty customId refers to the browser itself, as in GetHtmlAttributeHandler, so
            // left and top in the reply are the offset added to every element position.
            RequestResultRaw offsetsResult = await browser.Handle(new BaseScriptInputs("{ customId : \"\", scrollIntoView : 0, useClientCoordinates : 0, messageId : " +
                (int)BrowserNative.ENativeMessage.GetHtmlRectangle + " }", null, true));
            Dictionary<string, object> offsetsRawResult = JsonTools.JsonToDict(offsetsResult.Data as string);
            int offsetX;
            int offsetY;
            if (offsetsResult.Status != RequestResultCode.Success || offsetsRawResult == null ||
                JsonTools.ExtractInteger(offsetsRawResult, "retCode", out int retCode) != RequestResultCode.Success || retCode <= 0 ||
                JsonTools.ExtractInteger(offsetsRawResult, "left", out offsetX) != RequestResultCode.Success ||
                JsonTools.ExtractInteger(offsetsRawResult, "top", out offsetY) != RequestResultCode.Success)
            {
                // As in RequestResult, a successful reply that does not parse into a map reports
                // ScriptResultDoesNotHaveExpectedFormat rather than Success.
                return Error(new RequestResult(offsetsResult).Status, "could not extract valid offsetX & offsetY.");
            }

            RequestResultRaw rawResult = await browser.Handle(new BaseScriptInputs(msg.InputJson, null, true));
            Dictionary<string, object> result = JsonTools.JsonToDict(rawResult.Data as string);
            // A reply can parse but lack a positive retCode or a results array. It also lands
            // here, and the derived status then stays Success, so callers see the failure only
            // through retCode 0.
            if (rawResult.Status != RequestResultCode.Success || result == null ||
                JsonTools.ExtractInteger(result, "retCode", out retCode) != RequestResultCode.Success ||
                retCode <= 0 || !result.ContainsKey("results") || !(result["results"] is JArray))
            {
                return Error(new RequestResult(rawResult).Status, "could not parse result json.");
            }

            try
            {
                // offset XY values
                foreach (JToken jEntry in (JArray)result["results"])
                {
                    if (jEntry is JObject jObjEntry && jObjEntry.ContainsKey("m_position"))
                    {
                        JArray jPos = jObjEntry["m_position"] as JArray;
                        // Entries without a four-item m_position are left as they are. Items that
                        // are not integers throw, and the catch below handles them.
                        if (jPos != null && jPos.Count == 4)
                        {
                            // Items 0 and 2 get offsetX, and items 1 and 3 get offsetY. With
                            // left=10 and top=20, [5, 6, 50, 60] becomes [15, 26, 60, 80].
                            jPos[0] = jPos[0].Value<int>() + offsetX;
                            jPos[1] = jPos[1].Value<int>() + offsetY;
                            jPos[2] = jPos[2].Value<int>() + offsetX;
                            jPos[3] = jPos[3].Value<int>() + offsetY;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"FindWebCtrlElementsHandler.Handle exception. {e}");
                return Error(offsetsResult.Status, e.Message);
            }

            // The JArray items were changed in place, so the returned map carries the shifted
            // positions.
            return new RequestResultRaw(RequestResultCode.Success, result);
        }

        private static RequestResultRaw Error(RequestResultCode code, string errorMsg)
        {
            WebAppLogger.Error("GetHtmlCollectionByIdHandler: returning " + code + " because " + errorMsg);
            return new RequestResultRaw(code, new Dictionary<string, object>
            {
                { "results", new List<Object>() },
                { "retCode", 0 },
                { "repeatRequest", "" },
            });
        }
    }
}
