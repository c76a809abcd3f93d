using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// JSON 数组：元素同 JSONObject 的值
    /// </summary>
    public class JSONArray : List<object>
    {
    }
}
