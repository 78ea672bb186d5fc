using System.Collections.Generic;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Normalizes a raw result into a dictionary, whether it arrived as a map or as serialized
    /// JSON.
    /// </summary>
    internal struct RequestResult
    {
        public readonly RequestResultCode Status;
        public readonly Dictionary<string, object> Data;

        public RequestResult(RequestResultRaw rawResult)
        {
            Status = rawResult.Status;
            Data = null;

            // Data is already populated as a map
            Dictionary<string, object> asMap = rawResult.Data as Dictionary<string, object>;
            if (asMap != null)
            {
                Data = asMap;
                return;
            }

            // Data contains a map as a serialized json string 
            string asSerializedMap = rawResult.Data as string;
            if (asSerializedMap != null)
            {
                Data = JsonTools.JsonToDict(asSerializedMap);
            }

            // Data that is neither a map nor a string that parses as one, including null, marks a
            // successful result as having the wrong format; a failed one keeps its own status.
            if (Data == null && Status == RequestResultCode.Success)
            {
                Status = RequestResultCode.ScriptResultDoesNotHaveExpectedFormat;
            }
        }
    }

    internal struct RequestResultRaw
    {
        public readonly RequestResultCode Status;
        public readonly object Data;

        public RequestResultRaw(RequestResultCode s)
        {
            Status = s;
            Data = null;
        }

        public RequestResultRaw(RequestResultCode s, object d)
        {
            Status = s;
            Data = d;
        }
    }
}
