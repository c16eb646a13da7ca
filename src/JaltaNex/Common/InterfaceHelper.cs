/*
 * Sends an already encoded form body to an HTTP endpoint and returns the response body as UTF-8
 * text; the request stream is written fully and closed before the response is requested.
 */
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
        /// <param name="data">已编码的表单串，如 "a=1&amp;b=2"</param>
        /// <param name="url">接口地址</param>
        /// <param name="method">请求方式，如 "POST"</param>
        /// <returns>响应内容</returns>
        /// <exception cref="WebException">连接失败或服务器返回错误状态</exception>
        public static string InterMethod(string data, string url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            byte[] body = Encoding.UTF8.GetBytes(data);
            request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            // ContentLength counts UTF-8 bytes, not characters, so it matches the body for
            // non-ASCII text; a null data string throws in GetBytes.
            request.ContentLength = body.Length;
            // A GET request cannot carry a body, so GetRequestStream throws for it; method must be
            // one that sends a body.
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }

            // GetResponse throws WebException for error status codes, so only successful bodies
            // are returned.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (var reader = new StreamReader(responseStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
