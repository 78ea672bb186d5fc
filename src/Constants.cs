/*
 * Shared string keys for JSON message fields, such as message and browser ids, return code,
 * timeouts, frame routing and forwarding data, plus the string forms used for boolean attribute
 * values.
 */
namespace UiPath.WebAppDotNetHook
{
    static class Constants
    {
        public const string MessageId = "messageId";
        public const string BrowserId = "browserId";
        public const string CustomId = "customId";
        public const string AttrName = "attrName";
        public const string AttrValue = "attrValue";
        public const string RetCode = "retCode";
        public const string MetadataFlags = "metadataFlags";
        public const string RequestTimeout = "requestTimeout";
        /// <summary>
        /// Unlike the camel-case keys around it, this key is all lower case, so a case-sensitive
        /// lookup has to use exactly this spelling.
        /// </summary>
        public const string ReadyState = "readystate";
        /// <summary>
        /// Boolean attribute values travel as the strings "1" and "0", not as JSON true or false.
        /// </summary>
        public const string AttrValueTrue = "1";
        public const string AttrValueFalse = "0";
        public const string IsSameFrameField = "isSameFrame";
        public const string TimeoutMaxLimitMsField = "timeoutMaxLimitMs";
        public const string CustomDataField = "customData";
        public const string MContextField = "mcontext";
        public const string IsParentSourceField = "isParentSource";
        public const string IsSameFrameCallField = "isSameFrameCall";
        public const string IsNativeFrameSourceField = "isNativeFrameSource";
        public const string SrcChildIndexField = "srcChildIndex";
        public const string PreviousResultField = "previousResult";
        public const string CoFwdRequestsField = "coFwdRequests";
        public const string CoFwdInfoField = "coFwdInfo";
    }
}
