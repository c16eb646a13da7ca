/*
 * One running site shared by every test class in the "site" collection. The constructor deletes
 * the data file and runs start.sh under bash. It polls port 8080 every half second up to 600
 * times, about five minutes, and then makes a warm-up API call. Only after that does it insert the
 * organisation and the four stages. The static helpers post to the site or open a new SQLite
 * connection on the data file for each call. Dispose sends SIGTERM to the started process and
 * waits up to 30 seconds for it to end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JaltaNex.Tests
{
    /// <summary>
    /// Starts the site with a new data file through start.sh, and ends what it started.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public const string Site = "http://127.0.0.1:8080";
        /// <summary>
        /// Static readonly fields initialise in textual order, so Root must stay above DataFile,
        /// which uses it.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static readonly string DataFile = Path.Combine(Root, "src", "App_Data", "JaltaNex.db");
        private readonly Process _start;

        public SiteFixture()
        {
            // Removing the data file before start makes every run begin on an empty database.
            File.Delete(DataFile);
            _start = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(Root, "start.sh") + "\"") { UseShellExecute = false });
            try
            {
                // If the port never opens the loop still ends, and the warm-up call below fails
                // into the catch.
                for (int i = 0; i < 600 && !PortOpen(8080); i++) Thread.Sleep(500);
                // The first request compiles and starts the application, and creates the data file.
                Api("Account", "co.users.userinfo", new JObject { { "user_id", "warmup" } });
                // What no job makes: the organisation (a customer whose service has not expired) and its
                // stages 1 to 4, the exam types that the results boards know.
                Sql("insert into library(OrgId,OrgName,Status,Expiry) values('1001','示例图书馆',0,'2099-01-01 00:00:00')");
                // The sort is count + 1 of the table, so an empty stage table gets sorts 1 to 4 in
                // this order.
                foreach (var title in new[] { "初赛", "复赛", "半决赛", "决赛" })
                    Sql("insert into stage(ssCompet,ssOrganization,title,isUse,sort,isDel) values('Wisdom','1001',@p0,0,(select count(*)+1 from stage),0)", title);
            }
            catch
            {
                // Stops the started process so a failed start does not leave it running, then
                // rethrows.
                Dispose();
                throw;
            }
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        private static bool PortOpen(int port)
        {
            // A successful connection means something is listening on the port.
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        public static HttpClient Client(CookieContainer cookies = null)
        {
            // Each client gets its own cookie container unless one is passed, so separate clients
            // hold separate sessions. The three-minute timeout leaves room for the first request,
            // which starts the application.
            return new HttpClient(new HttpClientHandler { CookieContainer = cookies ?? new CookieContainer(), AllowAutoRedirect = true }) { BaseAddress = new Uri(Site), Timeout = TimeSpan.FromMinutes(3) };
        }

        /// <summary>Posts an API call as the contest front end does; the answer is a JSON text inside a JSON string.</summary>
        public static JObject Api(string controller, string method, JObject param, HttpClient client = null)
        {
            var head = new JObject { { "method", method }, { "app_id", "web" }, { "timestamp", "2026-01-01 00:00:00" }, { "format", "json" }, { "version", "1.0" }, { "terminal_type", "pc" } };
            string text = PostJson(client ?? Client(), "/api/" + controller + "/Express", new JObject { { "head", head }, { "param", param } });
            // The body is a JSON string whose value is JSON text. Parsing it gives a string token
            // whose ToString yields that inner text unquoted.
            string inner = JToken.Parse(text).ToString();
            // An answer that is not an object is wrapped as { "text": ... } so callers always get
            // a JObject.
            return inner.StartsWith("{") ? JObject.Parse(inner) : new JObject { { "text", inner } };
        }

        public static string PostJson(HttpClient client, string url, JToken body)
        {
            var response = client.PostAsync(url, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Runs SQL straight on the data file, for what no job makes.</summary>
        public static long Sql(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection("Data Source=" + DataFile))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Appending last_insert_rowid lets one method return a new row's id after an
                // insert. On this fresh connection an update or delete returns 0.
                command.CommandText = sql + ";select last_insert_rowid()";
                // Values bind to @p0, @p1 and so on, in the order given.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        public static List<Dictionary<string, object>> Rows(string sql, params object[] values)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var connection = new SqliteConnection("Data Source=" + DataFile))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        // Keys are column names; a repeated name keeps the later column's value.
                        for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.GetValue(i);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        public void Dispose()
        {
            // Signals the bash process started by the constructor and waits for kill to finish
            // before waiting on the process.
            Process.Start("kill", "-TERM " + _start.Id).WaitForExit();
            _start.WaitForExit(30000);
        }
    }

    /// <summary>
    /// xUnit creates one SiteFixture for every class in the "site" collection and disposes it after
    /// they all finish.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
