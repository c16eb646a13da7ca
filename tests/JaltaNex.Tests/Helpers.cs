/*
 * Test helpers that set up data by driving the running site over HTTP, then read the data file
 * through SiteFixture.Rows to learn the ids the site gave. Admin logs a fresh client in, and
 * Competition and Question post the admin forms with that client. Each then finds its new row by
 * title or question text, so that text must be unique, which Unique provides. Register calls the
 * account API with the des_compet_id that DesId reads from the admin competition list. Every call
 * blocks on .Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;

namespace JaltaNex.Tests
{
    /// <summary>
    /// Sets up, through the admin site's own actions, what the API jobs need.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Shared by Unique and Phone and incremented with Interlocked, so concurrent callers never
        /// get the same value; each call to either one advances it for both.
        /// </summary>
        private static int _counter;

        public static string Unique(string prefix)
        {
            // Time of day to the second plus the counter: prefix "ex" at 14:03:05 with counter 7
            // gives "ex1403057". The counter keeps two calls made in the same second apart.
            return prefix + DateTime.Now.ToString("HHmmss") + System.Threading.Interlocked.Increment(ref _counter);
        }

        public static HttpClient Admin(string code = "sysadmin-code")
        {
            var client = SiteFixture.Client();
            // EnsureSuccessStatusCode throws unless the login answers success. Any cookie the
            // login sets stays in this client's own container, so later admin requests must use
            // this same client.
            client.GetAsync("/Home/CheckLogin?ACode=" + code).Result.EnsureSuccessStatusCode();
            return client;
        }

        public static string Get(HttpClient client, string url)
        {
            // Returns the body whatever the status code is; callers check the content themselves.
            return client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Each admin page answers a layui page.</summary>
        public static void PagesRender(HttpClient admin, params string[] pages)
        {
            foreach (var page in pages)
            {
                var response = admin.GetAsync(page).Result;
                // The page path is the assertion message, so a failure names the page.
                Xunit.Assert.True(response.IsSuccessStatusCode, page);
                Xunit.Assert.Contains("layui", response.Content.ReadAsStringAsync().Result);
            }
        }

        public static string Post(HttpClient client, string url, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            // Fields come as name, value, name, value; an odd count makes fields[i + 1] throw.
            for (int i = 0; i < fields.Length; i += 2) form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return client.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Creates a competition of organisation 1001 on the given stages, open now; returns its id.</summary>
        public static long Competition(HttpClient admin, string title, int[] stages, int questionAmount = 4, int joinTime = 3, int rankNum = 2, string tags = "")
        {
            var content = new MultipartFormDataContent();
            Action<string, string> add = (name, value) => content.Add(new StringContent(value, Encoding.UTF8), name);
            // Repeats one value four times, comma-joined: row("60") gives "60,60,60,60", one entry
            // per stage item whatever the number of stages.
            string row(string v) => string.Join(",", Enumerable.Repeat(v, 4));
            add("number", title); add("title", title); add("sub_title", "测试"); add("select_stage", string.Join(",", stages));
            // The dates enclose the present, so the competition is open while the tests run.
            add("begin_time", "2026-01-01 00:00:00"); add("end_time", "2099-01-01 00:00:00"); add("max_persons", "100");
            add("region_limit", "0"); add("age_limit", ""); add("gender_limit", ""); add("contents", "说明"); add("group_id", "1001");
            add("is_forged", "1"); add("is_rank", "1"); add("is_qbank", "0");
            add("item.begin_time", row("2026-01-01 00:00:00")); add("item.end_time", row("2099-01-01 00:00:00"));
            add("item.unit", row("Score")); add("item.quantity", row("60")); add("item.question_amount", row(questionAmount.ToString()));
            add("item.test_time", row("10")); add("item.join_time", row(joinTime.ToString())); add("item.tags", row(tags));
            add("item.rank_num", row(rankNum.ToString()));
            admin.PostAsync("/WisdomCompet/Add/0", content).Result.EnsureSuccessStatusCode();
            // Reads the id back by title and takes the first match, so callers pass a unique
            // title.
            return Convert.ToInt64(SiteFixture.Rows("select compet_id from compet where title=@p0", title)[0]["compet_id"]);
        }

        public static long Stage(long competId, int examType)
        {
            // Throws ArgumentOutOfRangeException on the empty list if the competition has no stage
            // of that exam type.
            return Convert.ToInt64(SiteFixture.Rows("select cd_id from compet_details where compet_id=@p0 and exam_type=@p1", competId, examType.ToString())[0]["cd_id"]);
        }

        /// <summary>Adds a question with four options (the second right) through the admin form and publishes it.</summary>
        public static long Question(HttpClient admin, string text, string type = "1", string tags = "", string first = "甲")
        {
            Post(admin, "/Questions/Add", "txt_question", text, "sel_type", type, "sel_read_level", "1", "txt_score", "10", "txt_link_url", "",
                "txt_tags", tags, "txt_price", "0", "sel_star_level", "1", "sel_type_enum", "选择题", "question_options", "2",
                "txt_options_1", first, "txt_options_2", "乙", "txt_options_3", "丙", "txt_options_4", "丁");
            long id = Convert.ToInt64(SiteFixture.Rows("select question_id from questions where question=@p0", text)[0]["question_id"]);
            // Audit status 6 is the status value ProblemsListFilters expects these questions to
            // match.
            Post(admin, "/Questions/SetAuditStatic", "question_id", id.ToString(), "txt_audit", "6");
            return id;
        }

        public static string DesId(HttpClient admin, long competId)
        {
            // First throws if the competition is missing from the list; the returned des_compet_id
            // is the form Register sends as compet_id.
            return (string)JArray.Parse(Get(admin, "/WisdomCompet/GetCompetList")).First(c => (long)c["compet_id"] == competId)["des_compet_id"];
        }

        /// <summary>Registers a user for a competition through co.users.add; returns the answer.</summary>
        public static JObject Register(string userId, string phone, string desCompetId, string realName = "张三")
        {
            return SiteFixture.Api("Account", "co.users.add", new JObject {
                { "user_id", userId }, { "mobile_phone", phone }, { "password", "secret1" }, { "group_id", "reader" }, { "realName", realName },
                { "gender", "男" }, { "avatar", "" }, { "province_id", 9 }, { "city_id", 73 }, { "school", "一中" }, { "grade", "初一" },
                { "classes", "1班" }, { "address", "中山路1号" }, { "units", "示例图书馆" }, { "form", "1#blue#1" }, { "compet_id", desCompetId } });
        }

        public static string Phone()
        {
            // Multiplication comes before the modulo: counter 3 gives 3 * 7919 = 23757, plus
            // 10000000, so "13810023757". The sum stays between 10000000 and 99999998, so the
            // number always has eleven digits.
            return "138" + (10000000 + System.Threading.Interlocked.Increment(ref _counter) * 7919 % 89999999).ToString();
        }
    }
}
