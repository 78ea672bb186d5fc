/*
 * Inputs for one script run: JSON text, optional timeout, position-data need, and merging of extra
 * JSON data.
 */
using Newtonsoft.Json.Linq;
using System;

namespace UiPath.WebAppDotNetHook
{
    interface IScriptInputs
    {
        string InputJson { get; }
        TimeSpan? Timeout { get; }
        bool NeedsPositionData { get; }

        bool AddAdditionalInputs(JObject extraData);
    }
}
