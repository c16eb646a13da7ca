/*
 * Drives the admin content screens over HTTP as a signed-in administrator and checks both the
 * responses and the database rows they leave behind. Each test creates its own categories, stages,
 * questions or log rows through the site's endpoints. It reads them back through list endpoints or
 * SiteFixture.Rows queries, then removes them through the delete endpoints. The question tests
 * also cover audit status changes and the question log. They also cover the spreadsheet import,
 * which has to go through upload, cached preview, removal and save in that order.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;

namespace JaltaNex.Tests
{
    /// <summary>
    /// Tests in the "site" collection run one at a time rather than in parallel with each other.
    /// This matters because they all work against one site and database.
    /// </summary>
    [Collection("site")]
    public class AdminContentTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own admin client
        /// from Helpers.Admin.
        /// </summary>
        private readonly HttpClient _admin = Helpers.Admin();

        [Fact]
        public void ContentPagesRender()
        {
            // Every listed admin page goes through Helpers.PagesRender, including the question
            // page for quId=0. The unknown quId below must answer 404 instead.
            Helpers.PagesRender(_admin, "/Category/Index", "/Category/List", "/Category/Add", "/Category/Edit/tiku", "/Stage/Add", "/Stage/List", "/Stage/Recycle",
                "/Questions/Add", "/Questions/List", "/Questions/Count", "/Questions/Log", "/Import/ImportQuestion", "/Questions/Index?quId=0");
            Assert.Equal(404, (int)_admin.GetAsync("/Questions/Index?quId=999999").Result.StatusCode);
        }

        [Fact]
        public void CategoriesAreAddedEditedSavedAndDeleted()
        {
            string id = Helpers.Unique("cat");
            // is_albums is posted as 1 but is_attach is not posted at all, so the list row below
            // is expected to show 1 and 0 for them.
            Helpers.Post(_admin, "/Category/DoPost/Add", "category_id", id, "title", "新分类", "is_albums", "1", "page_size", "20", "sort", "5");
            var row = JArray.Parse(Helpers.Get(_admin, "/Category/GetCateList")).Single(c => (string)c["category_id"] == id);
            Assert.Equal(1, (int)row["is_albums"]);
            Assert.Equal(0, (int)row["is_attach"]);
            Assert.Contains("新分类", Helpers.Get(_admin, "/Category/Edit/" + id));
            // The edit posts a new title without is_albums. The grid save that follows then
            // overwrites title and sort from the modified list row.
            Helpers.Post(_admin, "/Category/DoPost/Edit", "category_id", id, "title", "改名分类", "page_size", "20", "sort", "5");
            // The row fetched from GetCateList is changed in place and sent back as a one-element
            // JSON array in jsonData. AllSave therefore receives every column the list returned,
            // with title and sort changed to the new title and 9.
            row["title"] = "改名分类"; row["sort"] = 9;
            Helpers.Post(_admin, "/Category/AllSave", "jsonData", new JArray(row).ToString());
            // The database row, not the response, proves that AllSave stored sort 9.
            // Convert.ToInt64 accepts whatever integer type the provider returns.
            var saved = SiteFixture.Rows("select title, sort from category where category_id=@p0", id).Single();
            Assert.Equal("改名分类", saved["title"]);
            Assert.Equal(9L, Convert.ToInt64(saved["sort"]));
            Assert.Equal("1", Helpers.Get(_admin, "/Category/Delete?cateId=" + id));
            string other = Helpers.Unique("cat");
            Helpers.Post(_admin, "/Category/DoPost/Add", "category_id", other, "title", "另一个", "page_size", "10", "sort", "1");
            // AllDel takes a comma-separated id list and counts each id on its own. The real
            // category counts as one success and the unknown id as one failure, instead of failing
            // the whole call.
            var result = JObject.Parse(Helpers.Get(_admin, "/Category/AllDel?cateIds=" + other + ",nosuchcategory"));
            Assert.Equal(1, (int)result["Success"]);
            Assert.Equal(1, (int)result["Failure"]);
            // Both categories, the one from the single delete and the one from AllDel, must be
            // gone.
            Assert.Empty(SiteFixture.Rows("select * from category where category_id in (@p0,@p1)", id, other));
        }

        [Fact]
        public void GetCateIdGivesThePinyinOfTheTitle()
        {
            // Example: the title 智慧大赛A1 turns into its pinyin syllables joined without spaces,
            // zhihuidasai. The Latin letter and digit A1 are kept as they are.
            Assert.Equal("zhihuidasaiA1", Helpers.Post(_admin, "/Category/GetCateId", "mytitle", "智慧大赛A1"));
        }

        /// <summary>
        /// Fetches a stage list by action name. It serves both the active list and the recycle
        /// list.
        /// </summary>
        private static JArray Stages(HttpClient admin, string list)
        {
            return JArray.Parse(Helpers.Get(admin, "/Stage/" + list));
        }

        [Fact]
        public void StagesAreAddedEditedRecycledRestoredAndDeleted()
        {
            string title = Helpers.Unique("阶段");
            // Adding uses actionEnum Add with id 0, and the new id is then found by its title in
            // the list.
            Helpers.Post(_admin, "/Stage/Add", "actionEnum", "Add", "id", "0", "title", title, "sort", "50", "isUse", "0", "ssOrganization", "2002");
            var stage = Stages(_admin, "GetStageList").Single(s => (string)s["title"] == title);
            string id = (string)stage["id"];
            // The list's group_name is expected to read 未知 for a stage added under organization
            // 2002.
            Assert.Equal("未知", (string)stage["group_name"]);
            Assert.Contains(title, Helpers.Get(_admin, "/Stage/Add/" + id));
            // Editing posts the same form with actionEnum Edit and the real id.
            Helpers.Post(_admin, "/Stage/Add", "actionEnum", "Edit", "id", id, "title", title + "改", "sort", "51", "isUse", "1", "ssOrganization", "2002");
            Assert.Equal(title + "改", (string)Stages(_admin, "GetStageList").Single(s => (string)s["id"] == id)["title"]);
            // LjDelete with isDel=1 moves the stage to the recycle list, and with isDel=0 brings
            // it back. Both calls answer True.
            Assert.Equal("True", Helpers.Get(_admin, "/Stage/LjDelete?ids=" + id + "&isDel=1"));
            Assert.DoesNotContain(Stages(_admin, "GetStageList"), s => (string)s["id"] == id);
            Assert.Contains(Stages(_admin, "GetRecycleStageList"), s => (string)s["id"] == id);
            Assert.Equal("True", Helpers.Get(_admin, "/Stage/LjDelete?ids=" + id + "&isDel=0"));
            Assert.Contains(Stages(_admin, "GetStageList"), s => (string)s["id"] == id);
            // Delete removes the row for good. An ids value that is not a plain id list, 1;drop,
            // answers False.
            Assert.Equal("True", Helpers.Get(_admin, "/Stage/Delete?ids=" + id));
            Assert.Equal("False", Helpers.Get(_admin, "/Stage/Delete?ids=1;drop"));
            Assert.Empty(SiteFixture.Rows("select * from stage where id=@p0", id));
        }

        [Fact]
        public void StageWithADuplicateTitleOrSortIsRefused()
        {
            string title = Helpers.Unique("重复");
            Helpers.Post(_admin, "/Stage/Add", "actionEnum", "Add", "id", "0", "title", title, "sort", "70", "isUse", "0", "ssOrganization", "2003");
            // A second stage in organization 2003 with the same title is refused, even though its
            // sort differs.
            Assert.Contains("阶段名称已存在", Helpers.Post(_admin, "/Stage/Add", "actionEnum", "Add", "id", "0", "title", title, "sort", "71", "isUse", "0", "ssOrganization", "2003"));
            // A different title with a sort already used in 2003 is refused too.
            Assert.Contains("此排序已存在", Helpers.Post(_admin, "/Stage/Add", "actionEnum", "Add", "id", "0", "title", title + "2", "sort", "70", "isUse", "0", "ssOrganization", "2003"));
            // The same title and sort under organization 2004 are accepted, so both checks apply
            // within one ssOrganization. The counts below expect one stage in each organization.
            Helpers.Post(_admin, "/Stage/Add", "actionEnum", "Add", "id", "0", "title", title, "sort", "70", "isUse", "0", "ssOrganization", "2004");
            Assert.Equal(1, SiteFixture.Rows("select id from stage where ssOrganization='2003'").Count);
            Assert.Equal(1, SiteFixture.Rows("select id from stage where ssOrganization='2004'").Count);
        }

        [Fact]
        public void QuestionsAreAddedEditedAuditedAndDeleted()
        {
            string text = Helpers.Unique("编辑题");
            // A stray option row under question id 0 is in the table before the question is made.
            // Lookups by the new id must still find the question's own row.
            SiteFixture.Sql("insert into question_option(question_id,[option]) values(0,'[]')");
            // The first option holds a double quote, a backslash and a newline. The check below
            // reads the stored JSON back and expects exactly the same text.
            long id = Helpers.Question(_admin, text, first: "引\"号\\\n行");
            Assert.Equal("引\"号\\\n行", (string)JArray.Parse((string)SiteFixture.Rows("select [option] from question_option where question_id=@p0", id)[0]["option"])[0]["value"]);
            var listed = JArray.Parse(Helpers.Get(_admin, "/Questions/QquestionsData")).Single(q => (long)q["question_id"] == id);
            Assert.Equal("文学", (string)listed["type_title"]);
            Assert.Contains(text, Helpers.Get(_admin, "/Questions/Index?quId=" + id));
            string edit = Helpers.Get(_admin, "/Questions/Eidts?quId=" + id);
            Assert.Contains(text, edit);
            // The option row id is posted as opid. The join below expects exactly one option row
            // for the question afterwards.
            long optionId = Convert.ToInt64(SiteFixture.Rows("select id from question_option where question_id=@p0", id)[0]["id"]);
            // The edit marks option 1 right through question_options and sends its text wrapped in
            // quotes. It also posts status 6, yet the stored status is expected to be 1 and letter
            // to be B.
            Helpers.Post(_admin, "/Questions/Eidts", "question", text + "改", "type_id", "2", "read_level", "2", "score", "10", "link_url", "", "tags", "t", "price", "0",
                "star_level", "3", "type_enum", "是非题", "question_id", id.ToString(), "opid", optionId.ToString(), "question_options", "1", "txt_options_1", "\"对\"", "txt_options_2", "错",
                "category_id", "tiku", "hits", "0", "status", "6", "exercises", "1", "issue_time", "2026-01-01 00:00:00", "add_time", "2026-01-01 00:00:00");
            var row = SiteFixture.Rows("select q.question, q.type_id, q.status, q.letter, o.[option] from questions q join question_option o on o.question_id=q.question_id where q.question_id=@p0", id).Single();
            Assert.Equal(text + "改", row["question"]);
            Assert.Equal(2L, Convert.ToInt64(row["type_id"]));
            Assert.Equal(1L, Convert.ToInt64(row["status"]));
            Assert.Equal("B", row["letter"]);
            // The stored option JSON must mark the first option with isright yes and keep the
            // quotes in its value.
            Assert.Equal("yes", (string)JArray.Parse((string)row["option"])[0]["isright"]);
            Assert.Equal("\"对\"", (string)JArray.Parse((string)row["option"])[0]["value"]);
            Assert.Equal("1", Helpers.Post(_admin, "/Questions/SetAuditStatic", "question_id", id.ToString(), "txt_audit", "6"));
            long other = Helpers.Question(_admin, Helpers.Unique("审核题"));
            // AuditList takes comma-separated ids with a trailing comma, answers 0, and must set
            // both questions to status 3.
            Assert.Equal("0", Helpers.Post(_admin, "/Questions/AuditList", "guIds", id + "," + other + ","));
            Assert.All(SiteFixture.Rows("select status from questions where question_id in (@p0,@p1)", id, other), r => Assert.Equal(3L, Convert.ToInt64(r["status"])));
            // Delete and DeleteList also answer 0. Deleting must remove the option rows and write
            // one Delete log entry per question, which the last three checks count.
            Assert.Equal("0", Helpers.Post(_admin, "/Questions/Delete", "quId", id.ToString()));
            Assert.Equal("0", Helpers.Post(_admin, "/Questions/DeleteList", "guIds", other + ","));
            Assert.Empty(SiteFixture.Rows("select * from questions where question_id in (@p0,@p1)", id, other));
            Assert.Empty(SiteFixture.Rows("select * from question_option where question_id in (@p0,@p1)", id, other));
            Assert.Equal(2, SiteFixture.Rows("select id from question_log where action='Delete' and question_id in (@p0,@p1)", id.ToString(), other.ToString()).Count);
        }

        [Fact]
        public void QuestionFormListsComeFromEnumsAndTypes()
        {
            // Question types must come in this fixed order. ProblemDifficulty must give 1 to 5 and
            // GetQuestionsList 1 to 3.
            Assert.Equal(new[] { "选择题", "是非题", "连线题", "填空题" }, JArray.Parse(Helpers.Get(_admin, "/Questions/ProblemType")).Select(t => (string)t["value"]));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, JArray.Parse(Helpers.Get(_admin, "/Questions/ProblemDifficulty")).Select(t => (int)t["value"]));
            Assert.Equal(new[] { 1, 2, 3 }, JArray.Parse(Helpers.Get(_admin, "/Questions/GetQuestionsList")).Select(t => (int)t["value"]));
            // Only the set of audit values, 5 and 6, is checked, so they are sorted before
            // comparing.
            Assert.Equal(new[] { 5, 6 }, JArray.Parse(Helpers.Get(_admin, "/Questions/AuditStatic")).Select(t => (int)t["value"]).OrderBy(v => v));
        }

        [Fact]
        public void QuestionLogListsAndDeletesEntries()
        {
            string text = Helpers.Unique("日志题");
            Helpers.Question(_admin, text);
            // Adding a question writes a log entry whose description contains the question text
            // and whose action reads 添加.
            var entry = JArray.Parse(Helpers.Get(_admin, "/Questions/GetLogList")).Single(l => ((string)l["description"]).Contains(text));
            Assert.Equal("添加", (string)entry["action"]);
            // Deletelog over GET must not answer 1, and the entry must still exist afterwards.
            // Only the POST below deletes it.
            Assert.NotEqual("1", Helpers.Get(_admin, "/Questions/Deletelog?id=" + (long)entry["id"]));
            Assert.Single(SiteFixture.Rows("select * from question_log where id=@p0", (long)entry["id"]));
            Assert.Equal("1", Helpers.Post(_admin, "/Questions/Deletelog", "id", ((long)entry["id"]).ToString()));
            // The value SiteFixture.Sql returns is used here as the new log row's id.
            long a = SiteFixture.Sql("insert into question_log(question_id,action,description,user_id,group_id,add_time) values('1','Edit','x','sysadmin','','2026-01-01 00:00:00')");
            long b = SiteFixture.Sql("insert into question_log(question_id,action,description,user_id,group_id,add_time) values('1','Edit','y','sysadmin','','2026-01-01 00:00:00')");
            // DeleteAllLog takes comma-separated ids with a trailing comma and must report two
            // successes.
            Assert.Equal(2, (int)JObject.Parse(Helpers.Post(_admin, "/Questions/DeleteAllLog", "ids", a + "," + b + ","))["Success"]);
            Assert.Empty(SiteFixture.Rows("select * from question_log where id in (@p0,@p1,@p2)", (long)entry["id"], a, b));
        }

        [Fact]
        public void ImportPreviewsRemovesAndSavesQuestionsWithTheRightOptionMarked()
        {
            string tag = Helpers.Unique("导入");
            // Builds an xlsx workbook in memory. Row 0 is the header and rows 1 to 4 are
            // questions, with options separated by | and the right answer repeated in the last
            // column.
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("题目");
            string[][] rows =
            {
                new[] { "题干", "类型", "题型", "相关标签", "难度", "习题显示", "答案(用|符号隔开)", "正确答案" },
                new[] { "长城在哪个国家", "历史", "选择题", tag, "简单", "是", "中国|日本|美国|英国", "中国" },
                new[] { "要删掉的题", "国学", "是非题", tag, "入门", "否", "对|错", "对" },
                new[] { "孔子是哪国人", "国学", "选择题", tag, "专业", "否", "齐|鲁'国|楚|燕", "鲁'国" },
                new[] { "", "国学", "是非题", tag, "入门", "否", "对|错", "对" },
            };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                // Cells start in column B, leaving column A empty, and the import is expected to
                // read them there.
                for (int c = 0; c < rows[r].Length; c++) row.CreateCell(c + 1).SetCellValue(rows[r][c]);
            }
            byte[] bytes;
            // The workbook is written to bytes first, and those bytes are uploaded as the
            // multipart field named file.
            using (var ms = new MemoryStream()) { workbook.Write(ms); bytes = ms.ToArray(); }
            var upload = new MultipartFormDataContent();
            upload.Add(new ByteArrayContent(bytes), "file", "questions.xlsx");
            _admin.PostAsync("/Import/ImportQuestion", upload).Result.EnsureSuccessStatusCode();
            // ImportQuestion only caches the rows, and BindCacheData returns that preview. All
            // four data rows must appear in it, including the one with an empty stem.
            var preview = JArray.Parse(Helpers.Get(_admin, "/Import/BindCacheData"));
            Assert.Equal(4, preview.Count);
            string removeId = (string)preview.Single(p => (string)p["question"] == "要删掉的题")["id"];
            // RemoveData takes preview ids in the Querstion field with a trailing comma. It drops
            // one row from the cache before saving.
            Assert.Equal(1, (int)JObject.Parse(Helpers.Post(_admin, "/Import/RemoveData", "Querstion", removeId + ","))["Success"]);
            var saved = JObject.Parse(Helpers.Post(_admin, "/Import/SaveData"));
            // SaveData stores the three remaining rows. The query then finds them by the test's
            // tag, ordered by question_id.
            Assert.Equal(3, (int)saved["Success"]);
            var questions = SiteFixture.Rows("select q.question, q.type_id, q.star_level, q.exercises, q.status, q.letter, o.[option] from questions q join question_option o on o.question_id=q.question_id where q.tags=@p0 order by q.question_id", tag);
            // The row with an empty stem is saved with an empty question text.
            Assert.Equal(new object[] { "长城在哪个国家", "孔子是哪国人", "" }, questions.Select(q => q["question"]));
            // For the first row, difficulty 简单 is expected as star_level 2, and 是 in the exercise
            // column as exercises 1.
            Assert.Equal(2L, Convert.ToInt64(questions[0]["star_level"]));
            Assert.Equal(1L, Convert.ToInt64(questions[0]["exercises"]));
            // The imported 孔子 question is expected with status 6 and letter K.
            Assert.Equal(6L, Convert.ToInt64(questions[1]["status"]));
            Assert.Equal("K", questions[1]["letter"]);
            var options = JArray.Parse((string)questions[1]["option"]);
            // Only the second option, 鲁'国, matches the right-answer column, so only it is marked
            // yes. Its apostrophe must be kept.
            Assert.Equal(new[] { "no", "yes", "no", "no" }, options.Select(o => (string)o["isright"]));
            Assert.Equal("鲁'国", (string)options[1]["value"]);
        }
    }
}
