using System.IO;
using System.Net;
using System.Text;

namespace JaltaNex.Common
{
    /// <summary>
    /// 调用外部 HTTP 接口
    /// </summary>
    public static class InterfaceHelper
    {
        /// <summary>
        /// 以表单方式（application/x-www-form-urlencoded，UTF-8）请求接口，返回响应文本（UTF-8）
        /// </summary>
        /// <param name="data">已编码的表单串，如 "a=1&amp;b=2"；GET 时拼到地址后面</param>
        /// <param name="url">接口地址</param>
        /// <param name="method">请求方式，如 "POST"、"GET"；为空按 POST</param>
        /// <returns>响应内容</returns>
        /// <exception cref="WebException">连接失败、超时（30 秒）或服务器返回错误状态</exception>
        public static string InterMethod(string data, string url, string method)
        {
            method = string.IsNullOrEmpty(method) ? "POST" : method.Trim().ToUpperInvariant();
            bool isGet = method == "GET" || method == "HEAD";
            if (isGet && !string.IsNullOrEmpty(data))
            {
                url += (url.IndexOf('?') >= 0 ? "&" : "?") + data;
            }

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = 30000;
            if (!isGet)
            {
                byte[] body = Encoding.UTF8.GetBytes(data ?? string.Empty);
                request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (var reader = new StreamReader(responseStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
