// Plain stand-in for the outside sign-in service (the platform's "account centre"), not the real thing.
// It replaces the remote /Api/GetAccountInfo call made by the admin site's Home/CheckLogin, and the
// sign-in page that sends a browser back to the admin site with an ACode.
// Accounts, their codes and menus come from accounts.json beside the exe.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SignIn
{
    class AccountEntry
    {
        public string Code { get; set; }
        public string AccId { get; set; }
        public string Account { get; set; }
        public string IsSysAdmin { get; set; }
        public string Name { get; set; }
        public string OrgId { get; set; }
        public JArray Menus { get; set; }
    }

    class Program
    {
        static List<AccountEntry> accounts;
        static string siteBase;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8092;
            siteBase = (args.Length > 1 ? args[1] : "http://127.0.0.1:8080").TrimEnd('/');

            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
            JObject data = JObject.Parse(File.ReadAllText(dataFile, Encoding.UTF8));
            accounts = data["Accounts"].ToObject<List<AccountEntry>>();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("SignIn stand-in on http://127.0.0.1:" + port + "/ (admin site " + siteBase + ", " + accounts.Count + " accounts)");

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
                    try { Send(ctx, 500, "text/plain", "error"); } catch { }
                }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);

            if (ctx.Request.HttpMethod == "POST" && path.Equals("/Api/GetAccountInfo", StringComparison.OrdinalIgnoreCase))
            {
                string body;
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                NameValueCollection form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
                Send(ctx, 200, "application/json", AccountInfo(form["ACode"]));
            }
            else if (ctx.Request.HttpMethod == "GET" && (path == "" || path.Equals("/Login", StringComparison.OrdinalIgnoreCase)))
            {
                Send(ctx, 200, "text/html", LoginPage());
            }
            else
            {
                Send(ctx, 404, "text/plain", "not found");
            }
        }

        static string AccountInfo(string code)
        {
            AccountEntry acc = accounts.Find(a => a.Code == code);
            if (acc == null)
            {
                return "{\"AccInfo\":null}";
            }
            JObject info = new JObject
            {
                { "AccId", acc.AccId },
                { "Account", acc.Account },
                { "IsSysAdmin", acc.IsSysAdmin },
                { "Name", acc.Name },
                { "OrgId", acc.OrgId },
                // The caller reads AuthMenu as a JSON text and deserializes it itself.
                { "AuthMenu", acc.Menus.ToString(Formatting.None) }
            };
            return new JObject { { "AccInfo", info } }.ToString(Formatting.None);
        }

        static string LoginPage()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>登录 (stand-in)</title></head><body>");
            sb.Append("<h1>登录 (stand-in sign-in service)</h1><ul>");
            foreach (AccountEntry acc in accounts)
            {
                string href = siteBase + "/Home/CheckLogin?ACode=" + Uri.EscapeDataString(acc.Code);
                sb.Append("<li><a href=\"" + HttpUtility.HtmlAttributeEncode(href) + "\">" + HttpUtility.HtmlEncode(acc.Name) + "</a></li>");
            }
            sb.Append("</ul></body></html>");
            return sb.ToString();
        }

        static void Send(HttpListenerContext ctx, int status, string type, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }
    }
}
