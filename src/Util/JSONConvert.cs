/*
 * Wraps Json.NET. The generic pairs serialise and deserialise directly. DeserializeObject instead
 * reads the text as a token tree and converts it recursively into JSONObject and JSONArray values.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Util
{
    /// <summary>
    /// JSON 序列化/反序列化（均用 Json.NET：普通类按公有属性名，[DataContract] 类按 DataMember）
    /// </summary>
    public static class JSONConvert
    {
        /// <summary>
        /// 对象转 JSON
        /// </summary>
        public static string GetJson<T>(T obj)
        {
            // Gives the same output as Newtonsoft_GetJson, since both use the JsonConvert
            // defaults.
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 对象转 JSON
        /// </summary>
        public static string Newtonsoft_GetJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// JSON 转对象
        /// </summary>
        public static T Newtonsoft_JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// JSON 转对象
        /// </summary>
        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// JSON 文本转 JSONObject；顶层不是对象时返回 null。字符串保持原文（不转日期），小数为 decimal
        /// </summary>
        public static JSONObject DeserializeObject(string json)
        {
            JsonTextReader reader = new JsonTextReader(new StringReader(json));
            // Without DateParseHandling.None an ISO date string would come back as DateTime.
            // Decimal keeps 0.1 exact instead of turning it into a double.
            reader.DateParseHandling = DateParseHandling.None;
            reader.FloatParseHandling = FloatParseHandling.Decimal;
            // A top-level array or scalar converts to something other than JSONObject, so the cast
            // yields null.
            return ToValue(JToken.ReadFrom(reader)) as JSONObject;
        }

        private static object ToValue(JToken token)
        {
            if (token is JObject)
            {
                JSONObject obj = new JSONObject();
                foreach (JProperty p in ((JObject)token).Properties())
                    obj[p.Name] = ToValue(p.Value);
                return obj;
            }
            if (token is JArray)
            {
                JSONArray arr = new JSONArray();
                foreach (JToken t in (JArray)token)
                    arr.Add(ToValue(t));
                return arr;
            }
            // Leaves are the raw JValue contents: integers as long, decimals, strings, booleans,
            // and null for a JSON null.
            return ((JValue)token).Value;
        }
    }
}
