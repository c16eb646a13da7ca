// Plain stand-in for the outside IDS user service, not the real thing.
// It replaces ajaxhandler.ashx's HasUserId check and SendPhoneVerifyCode action used by the API's
// account code. Its users are the short list below; "sent" codes are only written to the console.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Ids
{
    class Program
    {
        // user ids
        static readonly HashSet<string> users = new HashSet<string> { "10001", "10002", "10003" };

        static readonly Random random = new Random();

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8093;

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Ids stand-in on http://127.0.0.1:" + port + "/ (" + users.Count + " users)");

            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Handle(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    try { Send(ctx, 500, "error"); } catch { }
                }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
            if (!path.Equals("/ajaxhandler.ashx", StringComparison.OrdinalIgnoreCase))
            {
                Send(ctx, 404, "not found");
                return;
            }

            NameValueCollection query = HttpUtility.ParseQueryString(ctx.Request.Url.Query, Encoding.UTF8);
            string action = query["action"];

            if (action == "HasUserId")
            {
                string id = query["param"] ?? "";
                Send(ctx, 200, users.Contains(id)
                    ? "{\"status\":\"y\",\"info\":\"用户已存在\"}"
                    : "{\"status\":\"n\",\"info\":\"用户不存在\"}");
            }
            else if (action == "SendPhoneVerifyCode" && ctx.Request.HttpMethod == "POST")
            {
                string body;
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                NameValueCollection form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
                string phone = form["param"] ?? "";
                if (Regex.IsMatch(phone, "^1[0-9]{10}$"))
                {
                    string code = random.Next(0, 1000000).ToString("000000");
                    Console.WriteLine("verify code for " + phone + " (" + form["title"] + "): " + code);
                    Send(ctx, 200, "{\"status\":\"y\",\"info\":\"验证码已发送\"}");
                }
                else
                {
                    Send(ctx, 200, "{\"status\":\"n\",\"info\":\"手机号码格式不正确\"}");
                }
            }
            else
            {
                Send(ctx, 200, "{\"status\":\"n\",\"info\":\"未知操作\"}");
            }
        }

        static void Send(HttpListenerContext ctx, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }
    }
}
