using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OTH.Common
{
    public static class StringExtensions
    {
        public static string ToJsonNewtonSerialize(this object obj) => JsonConvert.SerializeObject(obj);

        /// <summary>
        /// A top-level field of a JSON object as text; "" when the field is missing, not a plain
        /// value, or the text is not a JSON object.
        /// </summary>
        public static string JSON_GetStringValueOrEmpty(this string json, string key)
        {
            try
            {
                return Convert.ToString((JObject.Parse(json)[key] as JValue)?.Value, CultureInfo.InvariantCulture);
            }
            catch (JsonException)
            {
                return "";
            }
        }

        /// <summary>Contains that gives false for a null string.</summary>
        public static bool forceContains(this string str, string value) => str != null && str.Contains(value);
    }
}
