/*
 * Describes the JSON shape of requests from the browser side: any request may name a browser id,
 * while a base request must also carry a message id and metadata flags, plus an optional timeout.
 */
using System;
using Newtonsoft.Json;

namespace UiPath.WebAppDotNetHook.Messaging.BrowserRequests
{
    internal class EmbeddedDotNetRequest
    {
        [JsonProperty(PropertyName = "browserId")]
        public string BrowserId { get; set; }
    }

    internal class BaseRequest : EmbeddedDotNetRequest
    {
        /// <summary>
        /// Required.Always makes Json.NET deserialization throw when messageId is missing or null.
        /// </summary>
        [JsonProperty(PropertyName = "messageId", Required = Required.Always)]
        public BrowserNative.ENativeMessage MessageId { get; set; }

        [JsonProperty(PropertyName = "metadataFlags", Required = Required.Always)]
        public MetadataFlags Flags { get; set; }

        /// <summary>
        /// Stays null when the JSON omits requestTimeout; TimeSpanConverter handles the conversion
        /// to and from JSON.
        /// </summary>
        [JsonProperty(PropertyName = "requestTimeout")]
        [JsonConverter(typeof(TimeSpanConverter))]
        public TimeSpan? Timeout { get; set; } = null;
    }
}
