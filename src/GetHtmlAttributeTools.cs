/*
 * Builds the JSON input for a GetHtmlAttribute request and reads its reply. Extraction succeeds
 * only when attrValue is a string and retCode is a long, which is the type whole JSON numbers take
 * in the dictionary parse. Otherwise it returns false with value empty and retCode -1.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace UiPath.WebAppDotNetHook
{
    internal static class GetHtmlAttributeTools
    {
        public static string ToGetHtmlAttributeInput(string id, string attrName)
        {
            // The serializer's success flag is ignored; on failure the returned JSON is empty.
            JsonTools.ObjectToJson(new Dictionary<string, object>
            {
                { "messageId", BrowserNative.ENativeMessage.GetHtmlAttribute },
                { "customId", id },
                { "attrName", attrName },
            }, out string inputJson);

            return inputJson;
        }

        public static bool ExtractGetHtmlAttributeResult(string outputJson, out string value, out long retCode)
        {
            value = "";
            retCode = -1;
            Dictionary<string, object> outputData = JsonTools.JsonToDict(outputJson);
            if (outputData != null && outputData.ContainsKey("attrValue") && outputData.ContainsKey("retCode") &&
                outputData["attrValue"] is string && outputData["retCode"] is long)
            {
                value = outputData["attrValue"] as string;
                retCode = (long)outputData["retCode"];
                return true;
            }

            return false;
        }
    }
}
