/*
 * Holds one incoming request both as a raw JSON object and as a typed BaseRequest view parsed from
 * it. CreateFrom returns null when the text is null, is not a JSON object, or does not map onto
 * BaseRequest. AddAdditionalInputs merges into the raw object only, so Timeout and
 * NeedsPositionData keep the values parsed at creation.
 */
using Newtonsoft.Json.Linq;
using UiPath.WebAppDotNetHook.Messaging.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    internal class InputMessage : IScriptInputs
    {
        private InputMessage()
        {
        }

        public static InputMessage CreateFrom(string request)
        {
            JObject inputRaw;
            if (!JsonTools.JsonTo<JObject>(request, out inputRaw))
            {
                return null;
            }

            BaseRequest inputView;
            if (JsonTools.JObjectTo(inputRaw, out inputView) && inputView != null)
            {
                return new InputMessage { RequestRaw = inputRaw, BaseView = inputView };
            }

            return null;
        }

        public bool AddAdditionalInputs(JObject extraData)
        {
            if (extraData == null)
            {
                return false;
            }

            return JsonTools.Merge(RequestRaw, extraData);
        }

        public JObject RequestRaw { get; set; }
        public BaseRequest BaseView { get; set; }

        public string InputJson
        {
            get
            {
                string json;
                // The JSON is serialized fresh on each read, so merged inputs show up; the result
                // is null if serialization fails.
                return JsonTools.ObjectToJson(RequestRaw, out json) ? json : null;
            }
        }

        public System.TimeSpan? Timeout => BaseView.Timeout;

        public bool NeedsPositionData => BaseView.Flags.HasFlag(MetadataFlags.NeedsPositionData);
    }
}
