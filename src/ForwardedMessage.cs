/*
 * JSON shapes used when calls are forwarded between frames, bound to their wire names through
 * Newtonsoft JsonProperty attributes. ForwardedMessage pairs a message id with a ForwardedInfo
 * describing where the forwarded call came from and its context. ForwardingRequestsArray carries
 * several ForwardingRequest entries under one message id. These are plain property bags with no
 * validation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace UiPath.WebAppDotNetHook
{
    // The output contract between this extension and the js_observer
    internal class ForwardedInfo
    {
        [JsonProperty(PropertyName = "isParentSource")]
        public bool IsParentSource { get; set; }

        [JsonProperty(PropertyName = "isSameFrameCall")]
        public bool IsSameFrameCall { get; set; }

        [JsonProperty(PropertyName = "isNativeFrameSource")]
        public bool IsNativeFrameSource { get; set; } // NOTE - this is our own native frame used in source UiPath.Web.Activities

        /// <summary>
        /// Nullable, so a missing limit stays distinct from a limit of zero.
        /// </summary>
        [JsonProperty(PropertyName = "timeoutMaxLimitMs")]
        public long? TimeoutMaxLimitMs { get; set; }

        /// <summary>
        /// Nullable for the same reason: an absent index is not the same as index 0.
        /// </summary>
        [JsonProperty(PropertyName = "srcChildIndex")]
        public int? SrcChildIndex { get; set; }

        /// <summary>
        /// Kept as a raw JObject, so any JSON object passes through unchanged without a fixed
        /// schema.
        /// </summary>
        [JsonProperty(PropertyName = "customData")]
        public JObject CustomData { get; set; }

        [JsonProperty(PropertyName = "previousResult")]
        public JObject PreviousResult { get; set; }

        [JsonProperty(PropertyName = "mcontext")]
        public JObject MContext { get; set; }
    }

    internal class ForwardedMessage
    {
        [JsonProperty(PropertyName = "messageId")]
        public int MessageId { get; set; }

        [JsonProperty(PropertyName = "coFwdInfo")]
        public ForwardedInfo CoFwdInfo { get; set; }
    }

    internal class ForwardingRequest
    {
        [JsonProperty(PropertyName = "isSameFrame")]
        public bool IsSameFrame { get; set; }

        [JsonProperty(PropertyName = "timeoutMaxLimitMs")]
        public long? TimeoutMaxLimitMs { get; set; }

        [JsonProperty(PropertyName = "customData")]
        public JObject CustomData { get; set; }

        [JsonProperty(PropertyName = "mcontext")]
        public JObject MContext { get; set; }
    }


    // This is a lightweight solution to multiple forwarding.
    // Disclaimer - using it does not give atomicity/transactional behaviors.
    internal class ForwardingRequestsArray
    {
        [JsonProperty(PropertyName = "messageId")]
        public int MessageId { get; set; }

        /// <summary>
        /// Each entry is an independent request. Nothing groups them, so some may succeed while
        /// others fail.
        /// </summary>
        [JsonProperty(PropertyName = "coFwdRequests")]
        public List<ForwardingRequest> Requests { get; set; }

    }
}
