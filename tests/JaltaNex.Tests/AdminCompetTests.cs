/*
 * Exercises the admin pages and JSON endpoints for competitions, organisations, participant
 * statistics, workbook exports, QR codes and logs through an HTTP client signed in as admin,
 * checking each result both in the answer and in the tables read with SiteFixture.Rows. Tests that
 * need a competition build their own with a unique title, and two of them share
 * CompetitionWithAParticipant, which adds one registered user with a fixed score. The one test
 * that changes a shared organisation row puts it back in a finally block so the other tests of the
 * collection still see it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using Xunit;

namespace JaltaNex.Tests
{
    [Collection("site")]
    public class AdminCompetTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own admin client
        /// from Helpers.Admin.
        /// </summary>
        private readonly HttpClient _admin = Helpers.Admin();

        /// <summary>
        /// Fetches a URL with the admin client and parses the body as a JSON array; a body that is
        /// not an array makes JArray.Parse throw.
        /// </summary>
        private JArray List(string url)
        {
            return JArray.Parse(Helpers.Get(_admin, url));
        }

        /// <summary>A competition on stages 1 and 2 with one user who answered stage 1.</summary>
        private long CompetitionWithAParticipant(out string user)
        {
            long competId = Helpers.Competition(_admin, Helpers.Unique("统计赛"), new[] { 1, 2 });
            user = Helpers.Unique("9");
            Helpers.Register(user, Helpers.Phone(), Helpers.DesId(_admin, competId), "参赛者");
            // Sets score, used time and rank straight in the database so statistics and exports
            // have known values without the user answering; the where clause matches every stage
            // row of the user, which registration makes for the first stage only.
            SiteFixture.Sql("update compet_details_users set score=80, used_time=70, rank=1 where user_id=@p0", user);
            return competId;
        }

        [Fact]
        public void CompetPagesRender()
        {
            long competId = Helpers.Competition(_admin, Helpers.Unique("页面赛"), new[] { 1, 2 });
            // Helpers.PagesRender gets the list pages plus the edit, details and stage pages for
            // the new competition's id.
            Helpers.PagesRender(_admin, "/WisdomCompet/List", "/WisdomCompet/Recycle", "/WisdomCompet/Add/0", "/WisdomCompet/Add/" + competId, "/WisdomCompet/UserList",
                "/WisdomCompet/UserPaper", "/WisdomCompet/Mark", "/WisdomCompet/UserDetails?competId=" + competId + "&exam_type=1",
                "/WisdomCompet/StageDetails?competId=" + competId, "/SysLog/List", "/CompetLog/List", "/QrCode/Index");
        }

        [Fact]
        public void CompetitionIsAddedWithCoverAndEditedStageByStage()
        {
            string title = Helpers.Unique("编辑赛");
            long competId = Helpers.Competition(_admin, title, new[] { 1, 2 });
            // Reads the exam_type of every stage row of the competition, in order and as strings,
            // so each edit can be compared with the select_stage list it sent.
            Func<string[]> stages = () => SiteFixture.Rows("select exam_type from compet_details where compet_id=@p0 order by exam_type", competId).Select(r => (string)r["exam_type"]).ToArray();
            Assert.Equal(new[] { "1", "2" }, stages());
            // Posts the full edit form for the competition: select_stage picks the stages, each
            // item.* field carries four comma-separated values, and a three-byte cover file goes
            // with the given file name.
            Action<string, string, string> edit = (select, newTitle, coverName) =>
            {
                var form = new MultipartFormDataContent();
                Action<string, string> add = (n, v) => form.Add(new StringContent(v, Encoding.UTF8), n);
                add("number", "bj"); add("title", newTitle); add("sub_title", ""); add("select_stage", select); add("begin_time", "2026-01-01 00:00:00"); add("end_time", "2099-01-01 00:00:00");
                // contents is sent HTML-escaped; the stored value must come back unescaped as
                // <p>说明</p>.
                add("max_persons", "50"); add("region_limit", "0"); add("age_limit", ""); add("gender_limit", ""); add("contents", "&lt;p&gt;说明&lt;/p&gt;"); add("group_id", "1001");
                add("is_forged", "0"); add("is_rank", "0"); add("is_qbank", "0");
                foreach (var f in new[] { "item.begin_time", "item.end_time" }) add(f, "2026-02-01 00:00:00,2026-02-01 00:00:00,2026-02-01 00:00:00,2026-02-01 00:00:00");
                foreach (var f in new[] { "item.quantity", "item.question_amount", "item.test_time", "item.join_time", "item.rank_num" }) add(f, "5,5,5,5");
                add("item.unit", "Rate,Rate,Rate,Rate"); add("item.tags", ",,,");
                var cover = new ByteArrayContent(new byte[] { 1, 2, 3 });
                form.Add(cover, "cover", coverName);
                _admin.PostAsync("/WisdomCompet/Add/" + competId, form).Result.EnsureSuccessStatusCode();
            };
            edit("1,2,3", title + "改", "cover.jpg");
            Assert.Equal(new[] { "1", "2", "3" }, stages());
            var compet = SiteFixture.Rows("select title, max_persons, contents, cover from compet where compet_id=@p0", competId).Single();
            Assert.Equal(title + "改", compet["title"]);
            Assert.Equal("<p>说明</p>", compet["contents"]);
            // Joining the stored cover path straight onto the src folder must give an existing
            // file, so the path starts with a separator.
            Assert.True(File.Exists(Path.Combine(SiteFixture.Root, "src") + (string)compet["cover"]));
            Assert.Equal("Rate", SiteFixture.Rows("select unit from compet_details where compet_id=@p0 and exam_type='1'", competId)[0]["unit"]);
            // A cover named .aspx must be refused: the cover column keeps the jpg path from the
            // first edit and no .aspx file appears anywhere under Upload, while the stage change
            // still applies.
            edit("1,2,4", title + "改", "cover.aspx");
            Assert.Equal(new[] { "1", "2", "4" }, stages());
            Assert.Equal(compet["cover"], SiteFixture.Rows("select cover from compet where compet_id=@p0", competId).Single()["cover"]);
            Assert.Empty(Directory.GetFiles(Path.Combine(SiteFixture.Root, "src", "Upload"), "*.aspx", SearchOption.AllDirectories));
            // Dropping back to stage 1 alone removes stages 2 and 4.
            edit("1", title, "cover.jpg");
            Assert.Equal(new[] { "1" }, stages());
            // Creation and the three edits leave four log rows, read in id order.
            Assert.Equal(new object[] { "Add", "Edit", "Edit", "Edit" }, SiteFixture.Rows("select action from cy_compet_log where compet_id=@p0 order by id", competId).Select(r => r["action"]));
        }

        [Fact]
        public void CompetitionIsCancelledRestoredAndDeletedFromTheRecycleBin()
        {
            long competId = Helpers.Competition(_admin, Helpers.Unique("回收赛"), new[] { 1 });
            // Delete answers 0 while the competition is still live; it must be cancelled first.
            Assert.Equal("0", Helpers.Get(_admin, "/WisdomCompet/Delete?id=" + competId));
            // state=0 moves the competition from the live list to the recycle bin and state=1
            // moves it back.
            Assert.Equal("1", Helpers.Get(_admin, "/WisdomCompet/Cancle?id=" + competId + "&state=0"));
            Assert.DoesNotContain(List("/WisdomCompet/GetCompetList"), c => (long)c["compet_id"] == competId);
            Assert.Contains(List("/WisdomCompet/GetRecycleCompetList"), c => (long)c["compet_id"] == competId);
            Assert.Equal("1", Helpers.Get(_admin, "/WisdomCompet/Cancle?id=" + competId + "&state=1"));
            Assert.Contains(List("/WisdomCompet/GetCompetList"), c => (long)c["compet_id"] == competId && (string)c["group_name"] == "示例图书馆");
            // Cancelled again, with the answer unchecked, so that Delete is allowed.
            Helpers.Get(_admin, "/WisdomCompet/Cancle?id=" + competId + "&state=0");
            Assert.Equal("1", Helpers.Get(_admin, "/WisdomCompet/Delete?id=" + competId));
            Assert.Empty(SiteFixture.Rows("select * from compet where compet_id=@p0", competId));
            // The three Cancle calls and the Delete are logged, and the log rows stay after the
            // competition row is gone.
            Assert.Equal(new object[] { "Add", "Cancle", "Cancle", "Cancle", "Delete" }, SiteFixture.Rows("select action from cy_compet_log where compet_id=@p0 order by id", competId).Select(r => r["action"]));
        }

        [Fact]
        public void FormListsForTheCompetition()
        {
            // Adds an organisation with status 0 and an expiry in the past; insert or ignore skips
            // the row instead of failing when it clashes with a key already present. GetLibrary
            // must still list only 1001.
            SiteFixture.Sql("insert or ignore into library(OrgId,OrgName,Status,Expiry) values('1009','过期图书馆',0,'2020-01-01 00:00:00')");
            Assert.Equal(new[] { "1001" }, List("/WisdomCompet/GetLibrary").Select(l => (string)l["value"]));
            Assert.Equal(new[] { "初赛", "复赛", "半决赛", "决赛" }, List("/WisdomCompet/ExamType?ssOrganization=1001").Select(s => (string)s["text"]));
            Assert.Contains(List("/WisdomCompet/Getstages?competId=0"), s => (string)s["text"] == "决赛");
            long competId = Helpers.Competition(_admin, Helpers.Unique("表单赛"), new[] { 2, 4 });
            // Megagame names only the competition's own stages: with ExamType listing 初赛, 复赛, 半决赛
            // and 决赛, stages 2 and 4 come out as 复赛 and 决赛.
            Assert.Equal(new[] { "复赛", "决赛" }, List("/WisdomCompet/Megagame?competId=" + competId).Select(s => (string)s["text"]));
            Assert.Contains("编辑大赛", Helpers.Post(_admin, "/WisdomCompet/GetCdlist/" + competId, "userGroupName", "1001"));
            Assert.Equal(3, List("/WisdomCompet/AdmitUnit").Count);
            Assert.Contains(List("/WisdomCompet/RegionType"), r => (int)r["value"] == 0);
            // The answer is a JSON string with its quotes: "1" for the known group 1001 and "0"
            // for an unknown one.
            Assert.Equal("\"1\"", Helpers.Post(_admin, "/WisdomCompet/GetUserGroup", "userGroupName", "1001"));
            Assert.Equal("\"0\"", Helpers.Post(_admin, "/WisdomCompet/GetUserGroup", "userGroupName", "9999"));
            Assert.Equal("True", Helpers.Post(_admin, "/WisdomCompet/Back"));
            // Counts the select_stage fields in the returned HTML by splitting on their name
            // attribute: four fields give five pieces, and five minus one is four, one field per
            // stage name.
            Assert.Equal(4, Helpers.Post(_admin, "/WisdomCompet/GetCdlist", "userGroupName", "1001").Split(new[] { "name=\"select_stage\"" }, StringSplitOptions.None).Length - 1);
            string letters = Helpers.Post(_admin, "/WisdomCompet/GetLetter", "word", "长江读书", "word1", "赛");
            // The answer must begin with the initials of both words: 长江读书 gives cjds and 赛 gives
            // s.
            Assert.StartsWith("cjdss", letters);
        }

        [Fact]
        public void OrganisationAdminSeesOnlyItsUnexpiredOrganisation()
        {
            // An admin signed in with another code must see only organisation 1001.
            var orgAdmin = Helpers.Admin("orgadmin-code");
            Assert.Equal(new[] { "1001" }, JArray.Parse(Helpers.Get(orgAdmin, "/WisdomCompet/GetLibrary")).Select(l => (string)l["value"]));
            // Expiring 1001 must empty the list; the finally block restores a far-future expiry so
            // other tests still see 1001 even when the assertion fails.
            SiteFixture.Sql("update library set Expiry='2020-01-01 00:00:00' where OrgId='1001'");
            try
            {
                Assert.Empty(JArray.Parse(Helpers.Get(orgAdmin, "/WisdomCompet/GetLibrary")));
            }
            finally
            {
                SiteFixture.Sql("update library set Expiry='2099-01-01 00:00:00' where OrgId='1001'");
            }
        }

        [Fact]
        public void ParticipantsAndStageStatistics()
        {
            string user;
            long competId = CompetitionWithAParticipant(out user);
            Assert.Contains(JArray.Parse(Helpers.Get(_admin, "/WisdomCompet/CompetUsers")), c => (long)c["compet_id"] == competId);
            // Posted with the query parameters only; the single row must carry the name given at
            // registration and the score of 80 set by CompetitionWithAParticipant.
            var details = JArray.Parse(Helpers.Post(_admin, "/WisdomCompet/CompetUsersDetails?competId=" + competId + "&exam_type=1"));
            var row = details.Single();
            Assert.Equal(user, (string)row["userId"]);
            Assert.Equal("参赛者", (string)row["name"]);
            Assert.Equal("初赛", (string)row["exam_type"]);
            Assert.Equal(80m, (decimal)row["score"]);
            // Nobody is in stage 2, so its list is empty.
            Assert.Empty(JArray.Parse(Helpers.Post(_admin, "/WisdomCompet/CompetUsersDetails?competId=" + competId + "&exam_type=2")));
            var stages = JArray.Parse(Helpers.Get(_admin, "/WisdomCompet/CompetStageDetails?competId=" + competId));
            // One row per stage followed by a 总计 row: counts 1 and 0, then a total of 1.
            Assert.Equal(new[] { "初赛", "复赛", "总计" }, stages.Select(s => (string)s["title"]));
            Assert.Equal(new[] { 1, 0, 1 }, stages.Select(s => (int)s["count"]));
        }

        [Fact]
        public void ExportsAnswerWorkbooks()
        {
            string user;
            long competId = CompetitionWithAParticipant(out user);
            // exam_type is sent empty; the reply is read as an .xls workbook with NPOI's HSSF,
            // headers on row 0 and the participant on row 1.
            var result = new HSSFWorkbook(_admin.GetAsync("/WisdomCompet/ExportReulst?competId=" + competId + "&exam_type=").Result.Content.ReadAsStreamAsync().Result);
            var sheet = result.GetSheetAt(0);
            Assert.Equal("用户名", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal(user, sheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal("初赛", sheet.GetRow(1).GetCell(5).StringCellValue);
            // The info export has two sheets; on the first, headers are on row 1 and data starts
            // on row 2, one row lower than in the result export.
            var info = new HSSFWorkbook(_admin.GetAsync("/WisdomCompet/ExportCompetInfo?compet_id=" + competId).Result.Content.ReadAsStreamAsync().Result);
            Assert.Equal(2, info.NumberOfSheets);
            var all = info.GetSheetAt(0);
            Assert.Equal("姓名", all.GetRow(1).GetCell(2).StringCellValue);
            Assert.Equal(user, all.GetRow(2).GetCell(1).StringCellValue);
            Assert.Equal("初赛", all.GetRow(2).GetCell(4).StringCellValue);
        }

        [Fact]
        public void QrCodesAreWrittenAndDeleted()
        {
            // InfoCode answers with a site path which, joined onto src, must be an existing image
            // wider than 20 pixels.
            string path = Helpers.Post(_admin, "/WisdomCompet/InfoCode", "code", "http://127.0.0.1:8080/contest?id=1");
            string file = Path.Combine(SiteFixture.Root, "src") + path;
            Assert.True(File.Exists(file));
            using (var image = System.Drawing.Image.FromFile(file)) Assert.True(image.Width > 20);
            // The QrCode page stores its image as Upload/QRImages/<co>.jpg, so co=qr2 gives
            // qr2.jpg, and the page must show that path and the competition name.
            string page = Helpers.Get(_admin, "/QrCode/Index?qrcode=" + Uri.EscapeDataString("http://127.0.0.1:8080/contest?id=2") + "&co=qr2&type=wechat&competName=二维码赛");
            Assert.Contains("/Upload/QRImages/qr2.jpg", page);
            Assert.Contains("二维码赛", page);
            Assert.True(File.Exists(Path.Combine(SiteFixture.Root, "src", "Upload", "QRImages", "qr2.jpg")));
            // A co value that climbs out of the folder with ../ (%2F is /) must be turned away
            // with 400.
            Assert.Equal(400, (int)_admin.GetAsync("/QrCode/Index?qrcode=x&co=..%2F..%2Fescape&type=t").Result.StatusCode);
            // DeleteCode must remove the whole QRImages folder, not just the files in it.
            Helpers.Post(_admin, "/WisdomCompet/DeleteCode");
            Assert.False(Directory.Exists(Path.Combine(SiteFixture.Root, "src", "Upload", "QRImages")));
        }

        [Fact]
        public void SystemLogListsAndDeletes()
        {
            // The value Sql gives back is used as the new row's id; the stored action_type Edit
            // must be listed as 编辑.
            long id = SiteFixture.Sql("insert into sys_log(action_type,admin_id,description,login_ip,add_time) values('Edit','sysadmin','编辑了东西','127.0.0.1','2026-01-01 00:00:00')");
            var entry = List("/SysLog/GetSysLog").Single(l => (long)l["id"] == id);
            Assert.Equal("编辑", (string)entry["action_type"]);
            // Deleted from another loopback address: the new log entry records the client's address.
            var cookies = new CookieContainer();
            // Signs in as sysadmin with a separate cookie container so its cookies can be copied
            // into the raw request below.
            SiteFixture.Client(cookies).GetAsync("/Home/CheckLogin?ACode=sysadmin-code").Result.EnsureSuccessStatusCode();
            string answer;
            using (var tcp = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
            {
                tcp.Connect("127.0.0.1", 8080);
                // HTTP/1.0 has the server close the connection after the answer, so ReadToEnd
                // returns once the whole answer has arrived.
                byte[] request = Encoding.ASCII.GetBytes("GET /SysLog/AllDelele?ids=" + id + " HTTP/1.0\r\nHost: 127.0.0.1\r\nCookie: " + cookies.GetCookieHeader(new Uri(SiteFixture.Site)) + "\r\n\r\n");
                tcp.GetStream().Write(request, 0, request.Length);
                answer = new StreamReader(tcp.GetStream()).ReadToEnd();
            }
            // The body starts after the blank line that ends the headers, so 4 is added to the
            // index of CR LF CR LF to skip it.
            Assert.Equal(1, (int)JObject.Parse(answer.Substring(answer.IndexOf("\r\n\r\n") + 4))["Succsee"]);
            Assert.Empty(SiteFixture.Rows("select * from sys_log where id=@p0", id));
            // The deletion is itself logged, under the address the request came from.
            Assert.Contains(List("/SysLog/GetSysLog"), l => (string)l["description"] == "sysadmin删除了系统日志" && (string)l["login_ip"] == "127.0.0.2");
        }

        [Fact]
        public void CompetitionLogListsAndDeletes()
        {
            string title = Helpers.Unique("日志赛");
            long competId = Helpers.Competition(_admin, title, new[] { 1 });
            var entry = List("/CompetLog/GetCompetLogTojson").Single(l => (long)l["compet_id"] == competId);
            Assert.Equal(title, (string)entry["title"]);
            Assert.Equal("添加", (string)entry["action"]);
            // The id is sent with a trailing comma, and the entry must still be deleted.
            Assert.Equal(1, (int)JObject.Parse(Helpers.Get(_admin, "/CompetLog/AllDelele?ids=" + (long)entry["id"] + ","))["Succsee"]);
            Assert.Empty(SiteFixture.Rows("select * from cy_compet_log where compet_id=@p0", competId));
        }
    }
}
