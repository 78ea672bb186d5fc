/*
 * Holds the JSON input for a script together with an optional timeout and a flag saying whether
 * position data is needed. Callers can also fold extra JSON fields into that input.
 * AddAdditionalInputs parses InputJson into a fresh JObject, merges extraData into it and
 * serializes the result back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace UiPath.WebAppDotNetHook
{
    // The input contract between this extension and the runtime
    internal class BaseScriptInputs : IScriptInputs
    {
        public System.TimeSpan? Timeout { get; set; } = null;
        public string InputJson { get; set; }

        public bool NeedsPositionData { get; set; } = false;

        public BaseScriptInputs(string inputJson, System.TimeSpan? timeout = null, bool needsPositionData = false)
        {
            InputJson = inputJson;
            Timeout = timeout;
            NeedsPositionData = needsPositionData;
        }

        /// <summary>
        /// Returns false on null extraData, a parse failure, a merge failure or a serialization
        /// failure. The merge works on a freshly parsed copy, so InputJson is replaced only when
        /// ObjectToJson succeeds and stays untouched on every failure path.
        /// </summary>
        public bool AddAdditionalInputs(JObject extraData)
        {
            if (extraData == null)
            {
                return false;
            }
            if (!JsonTools.JsonTo<JObject>(InputJson, out var inputJObject))
            {
                WebAppLogger.Error("AddAdditionalInputs - could not deserialize input");
                return false;
            }
            if (!JsonTools.Merge(inputJObject, extraData))
            {
                WebAppLogger.Error("AddAdditionalInputs - could not merge");
                return false;
            }
            var mergedString = "";
            var res = JsonTools.ObjectToJson(inputJObject, out mergedString);
            if (res)
            {
                InputJson = mergedString;
            }
            return res;
        }
    }
}
