/*
 * Holds the parameters of one HTTP POST as plain properties for serialisation. It also offers two
 * static helpers that do not use those properties. Post sends form-encoded UTF-8 data and returns
 * the response text. ParseUrl splits a URL into its base part and its decoded query pairs.
 */
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Util
{
    /// <summary>
    /// HTTP POST 请求参数（序列化后交给服务端代为请求），及 POST、URL 解析方法
    /// </summary>
    public class HttpPostInfo
    {
        /// <summary>
        /// 请求地址
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 请求数据
        /// </summary>
        public string dataStr { get; set; }

        /// <summary>
        /// 连接超时（毫秒）
        /// </summary>
        public int timeOut { get; set; }

        /// <summary>
        /// 读写超时（毫秒）
        /// </summary>
        public int RecviceWritetimeOut { get; set; }

        /// <summary>
        /// 请求头
        /// </summary>
        public string headers { get; set; }

        /// <summary>
        /// 内容类型
        /// </summary>
        public string ContentType { get; set; }

        public HttpPostInfo(string url, string dataStr, int timeOut, int RecviceWritetimeOut, string headers, string ContentType)
        {
            this.url = url;
            this.dataStr = dataStr;
            this.timeOut = timeOut;
            this.RecviceWritetimeOut = RecviceWritetimeOut;
            this.headers = headers;
            this.ContentType = ContentType;
        }

        /// <summary>
        /// 以 UTF-8、application/x-www-form-urlencoded 向 url POST data，返回响应正文
        /// </summary>
        public static string Post(string url, string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // Uses the UTF-8 byte count, not the character count: "停车" is 2 characters but 6
            // bytes.
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            // The body is always decoded as UTF-8, whatever charset the server names. The timeOut
            // values of this class are not applied to this request.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 拆分 URL：baseUrl 为 ? 之前部分，nvc 为查询参数；url 为空返回 false
        /// </summary>
        public static bool ParseUrl(string url, ref string baseUrl, ref NameValueCollection nvc)
        {
            // When false is returned, the ref arguments are left as they were.
            if (string.IsNullOrEmpty(url))
                return false;
            int index = url.IndexOf('?');
            if (index < 0)
            {
                baseUrl = url;
                nvc = new NameValueCollection();
                return true;
            }
            baseUrl = url.Substring(0, index);
            // 不用 HttpUtility.ParseQueryString：在 Mono 的测试宿主里它会使 ConfigurationManager.AppSettings 变空
            nvc = new NameValueCollection();
            // Pairs are split on '&' only, and the empty pair in "a=1&&b=2" is skipped. A fragment
            // after '#' stays inside the last value.
            foreach (string pair in url.Substring(index + 1).Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                // A pair without '=' goes under a null key with the whole pair as its value, so
                // "flag" gives (null, "flag"). A repeated key is added again, not replaced.
                nvc.Add(eq < 0 ? null : UrlDecode(pair.Substring(0, eq)), UrlDecode(pair.Substring(eq + 1)));
            }
            return true;
        }

        private static string UrlDecode(string s)
        {
            // '+' becomes a space before unescaping, so an encoded "%2B" still decodes to a
            // literal '+'.
            return System.Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
