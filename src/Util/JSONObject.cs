using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// JSON 对象：键为字符串；值为 string/数值/bool/null，嵌套对象为 JSONObject，数组为 JSONArray
    /// </summary>
    public class JSONObject : Dictionary<string, object>
    {
        /// <summary>
        /// 按键取值，键不存在返回 null
        /// </summary>
        public new object this[string key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }
}
