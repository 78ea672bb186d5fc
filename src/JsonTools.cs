/*
 * Wraps Newtonsoft JSON conversions so that failures are logged and returned as values instead of
 * thrown. Parsing helpers treat null input as an empty success. The Extract helpers pull one typed
 * field from a parsed map and report a RequestResultCode. A TimeSpan converter stores durations as
 * millisecond strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UiPath.WebAppDotNetHook
{
    internal static class JsonTools
    {
        public static bool JsonTo<T>(string json, out T obj) where T : class
        {
            obj = null;
            // Null text counts as success with a null object, so callers must check both the flag
            // and the object.
            if (json == null)
            {
                return true;
            }

            try
            {
                obj = JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"JsonTo exception. {e}");
                return false;
            }

            return true;
        }

        public static bool JObjectTo<T>(JObject jsonObj, out T obj) where T : class
        {
            obj = null;
            if (jsonObj == null)
            {
                return true;
            }

            try
            {
                obj = jsonObj.ToObject<T>();
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"JObjectTo exception. {e}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the JObject.Merge defaults: arrays are concatenated, and non-null values from
        /// 'from' overwrite matching ones. A null 'into' throws inside the try and ends as false.
        /// </summary>
        public static bool Merge(JObject into, JObject from)
        {
            try
            {
                into.Merge(from);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null both for null text and for text that fails to parse, so callers cannot tell
        /// the two apart. Nested objects and arrays stay JObject and JArray, and whole numbers come
        /// back as long.
        /// </summary>
        public static Dictionary<string, object> JsonToDict(string json)
        {
            if (json == null)
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"JsonToDict exception. {e}");
            }

            return null;
        }

        /// <summary>
        /// A null object yields true with json left empty.
        /// </summary>
        public static bool ObjectToJson(object obj, out string json)
        {
            json = "";
            if (obj == null)
            {
                return true;
            }

            try
            {
                json = JsonConvert.SerializeObject(obj);
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"ObjectToJson exception. {e}");
                return false;
            }

            return true;
        }

        public static RequestResultCode ExtractInteger(string inputJson, string name, out int value)
        {
            // The out value is reset here and then filled by the map overload, which reports text
            // that does not parse as InputErrorJsonParse.
            value = 0;
            return ExtractInteger(JsonToDict(inputJson), name, out value);
        }

        public static RequestResultCode ExtractInteger(Dictionary<string, object> jsonDict, string name, out int value)
        {
            value = 0;
            try
            {
                if (jsonDict == null)
                {
                    WebAppLogger.Error("ExtractInteger failed - input jsonDict is null.");
                    return RequestResultCode.InputErrorJsonParse;
                }

                object jsonVal;
                // Only whole JSON numbers qualify. A value such as 1.0 parses as a double and is
                // reported as missing, just like a string.
                if (!jsonDict.TryGetValue(name, out jsonVal) || jsonVal == null || (!(jsonVal is Int32) && !(jsonVal is Int64)))
                {
                    WebAppLogger.Error("ExtractInteger failed - target=" + name + " missing from request.");
                    return RequestResultCode.InputErrorFieldMissing;
                }

                // Values outside the int range make Convert.ToInt32 throw, so 3000000000 ends as
                // InputErrorJsonParse rather than a wrapped number.
                value = Convert.ToInt32(jsonVal);
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"ExtractInteger exception. {e}");
                return RequestResultCode.InputErrorJsonParse;
            }

            return RequestResultCode.Success;
        }

        public static RequestResultCode ExtractObject(string inputJson, string name, out JObject value)
        {
            value = null;
            return ExtractObject(JsonToDict(inputJson), name, out value);
        }

        public static RequestResultCode ExtractObject(Dictionary<string, object> jsonDict, string name, out JObject value)
        {
            value = null;
            try
            {
                if (jsonDict == null)
                {
                    WebAppLogger.Error("ExtractObject failed - input jsonDict is null.");
                    return RequestResultCode.InputErrorJsonParse;
                }

                object jsonVal;
                // Only a nested JSON object qualifies, which the dictionary parse leaves as a
                // JObject.
                if (!jsonDict.TryGetValue(name, out jsonVal) || jsonVal == null || !(jsonVal is JObject))
                {
                    WebAppLogger.Error("ExtractObject failed - target=" + name + " missing from request.");
                    return RequestResultCode.InputErrorFieldMissing;
                }

                value = jsonVal as JObject;
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"ExtractObject exception. {e}");
                return RequestResultCode.InputErrorJsonParse;
            }

            return RequestResultCode.Success;
        }

        public static RequestResultCode ExtractString(Dictionary<string, object> jsonDict, string name, out string value)
        {
            value = string.Empty;
            try
            {
                if (jsonDict == null)
                {
                    WebAppLogger.Error("ExtractString failed - input jsonDict is null.");
                    return RequestResultCode.InputErrorJsonParse;
                }

                object jsonVal;
                // An empty string is accepted; only a missing, null or non-string value fails.
                if (!jsonDict.TryGetValue(name, out jsonVal) || jsonVal == null || !(jsonVal is String))
                {
                    WebAppLogger.Error("ExtractString failed - target=" + name + " missing from request.");
                    return RequestResultCode.InputErrorFieldMissing;
                }

                value = jsonVal as String;
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"ExtractString exception. {e}");
                return RequestResultCode.InputErrorJsonParse;
            }

            return RequestResultCode.Success;
        }

    }

    // Custom conversion for TimeSpan
    internal class TimeSpanConverter : JsonConverter<TimeSpan>
    {
        public override void WriteJson(JsonWriter writer, TimeSpan value, JsonSerializer serializer)
        {
            // Writes total milliseconds as a string in invariant culture, so 1.5 seconds becomes
            // "1500" and fractions keep their digits.
            string converted = string.Format(CultureInfo.InvariantCulture, "{0}", value.TotalMilliseconds);
            writer.WriteValue(converted);
        }

        public override TimeSpan ReadJson(JsonReader reader, Type objectType, TimeSpan existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Accepts a number or a numeric string and rounds to whole milliseconds.
            // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 1500.6 becomes 1501.
            // Values beyond the int range throw.
            Int32 intValue = Convert.ToInt32(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
            return new TimeSpan(0, 0, 0, 0, intValue);
        }
    }
}
