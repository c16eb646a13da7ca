/*
 * Tests of the co.problems.list and co.files.list API methods against the shared running site.
 * Exercises creates two tagged questions once for the whole class and then marks them by SQL.
 * Query restricts every list call to that tag, so other questions in the shared data file do not
 * disturb the expected results. Work builds a competition, a registered author and a file row,
 * plus the stage-user row that points at the file. Files calls co.files.list with one filter set
 * at a time.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JaltaNex.Tests
{
    /// <summary>
    /// Joining the "site" collection gives these tests the one SiteFixture, and xUnit does not run
    /// them in parallel with other tests of the same collection.
    /// </summary>
    [Collection("site")]
    public class ProblemsTests
    {
        /// <summary>Two exercise questions of type 2 with their own tag: one starting with 青 (letter Q), one with 白 (letter B).</summary>
        private static readonly Lazy<Tuple<string, long, long>> Exercises = new Lazy<Tuple<string, long, long>>(() =>
        {
            var admin = Helpers.Admin();
            string tag = Helpers.Unique("ex");
            // Green is added before white, so its id is lower; the expected arrays list it first.
            long green = Helpers.Question(admin, "青" + Helpers.Unique("题"), "2", tag), white = Helpers.Question(admin, "白" + Helpers.Unique("题"), "2", tag);
            SiteFixture.Sql("update questions set exercises=1, read_level=3 where question_id in (@p0,@p1)", green, white);
            // Sets white apart on read level and issue time, so one filter can pick out each
            // question.
            SiteFixture.Sql("update questions set read_level=4, issue_time='2020-06-01 00:00:00' where question_id=@p0", white);
            return Tuple.Create(tag, green, white);
        });

        private static long[] Query(JObject param)
        {
            // Defaults that each case can override; Merge replaces a default when param has the
            // same key.
            var query = new JObject { { "count", "0" }, { "type_enum", "选择题" }, { "is_random", "false" }, { "tags", Exercises.Value.Item1 } };
            query.Merge(param);
            var answer = SiteFixture.Api("Problems", "co.problems.list", query);
            Assert.Equal("200", (string)answer["head"]["code"]);
            // Sorting by id makes the comparison independent of the order the API returns.
            return answer["param"]["data"].Select(q => (long)q["question_id"]).OrderBy(q => q).ToArray();
        }

        [Fact]
        public void ProblemsListAnswersPublishedExercisesWithTitles()
        {
            // With count 1 the call must return exactly one row, which Single checks.
            var answer = SiteFixture.Api("Problems", "co.problems.list", new JObject { { "count", "1" }, { "types", "2" }, { "type_enum", "选择题" }, { "tags", Exercises.Value.Item1 }, { "is_random", "true" } });
            var row = answer["param"]["data"].Single();
            Assert.Equal("历史", (string)row["type_title"]);
            Assert.Equal("已发布", (string)row["status_title"]);
            Assert.Equal("题库", (string)row["catagory_title"]);
            Assert.Equal(4, ((JArray)row["option"]).Count);
        }

        [Fact]
        public void ProblemsListFilters()
        {
            long green = Exercises.Value.Item2, white = Exercises.Value.Item3;
            Assert.Equal(new[] { green, white }, Query(new JObject()));
            Assert.Equal(new[] { green }, Query(new JObject { { "letter", "Q" } }));
            Assert.Equal(new[] { white }, Query(new JObject { { "read_level", "4" } }));
            // Both questions were published with audit 6 through Helpers.Question, so status 6
            // matches both and status 5 matches neither.
            Assert.Equal(new[] { green, white }, Query(new JObject { { "status", "6" } }));
            Assert.Empty(Query(new JObject { { "status", "5" } }));
            // White's issue time of 2020 matches issue_time2 "2021-01-01" and green's does not, so
            // the test treats issue_time2 as the upper bound and issue_time1 as the lower one.
            Assert.Equal(new[] { white }, Query(new JObject { { "issue_time2", "2021-01-01" } }));
            Assert.Equal(new[] { green }, Query(new JObject { { "issue_time1", "2021-01-01" } }));
            // Both questions are type 2, so type 1 returns none.
            Assert.Empty(Query(new JObject { { "types", "1" } }));
            Assert.Equal(new[] { green }, Query(new JObject { { "question", "青" } }));
            // Clearing exercises on white must remove it from the list; the next step restores it
            // so later tests again see both questions.
            SiteFixture.Sql("update questions set exercises=0 where question_id=@p0", white);
            Assert.Equal(new[] { green }, Query(new JObject()));
            SiteFixture.Sql("update questions set exercises=1 where question_id=@p0", white);
        }

        [Fact]
        public void ProblemsListRefusesMalformedFilters()
        {
            // Each malformed call must answer head code 201: a count that is not a number, a
            // letter longer than one character, and a type_enum other than 选择题.
            Func<JObject, string> code = p => (string)SiteFixture.Api("Problems", "co.problems.list", p)["head"]["code"];
            Assert.Equal("201", code(new JObject { { "count", "x" }, { "type_enum", "选择题" }, { "is_random", "false" } }));
            Assert.Equal("201", code(new JObject { { "count", "1" }, { "type_enum", "选择题" }, { "letter", "AB" }, { "is_random", "false" } }));
            Assert.Equal("201", code(new JObject { { "count", "1" }, { "type_enum", "问答" }, { "is_random", "false" } }));
        }

        /// <summary>A contest work of a registered user, with the stage row that points at it.</summary>
        private static Tuple<long, long, string, string> Work(int hits, string addTime)
        {
            var admin = Helpers.Admin();
            // The work belongs to stage 1, with exam_type 1, of a competition created on stages 1
            // and 2.
            long competId = Helpers.Competition(admin, Helpers.Unique("作品赛"), new[] { 1, 2 });
            string user = Helpers.Unique("9"), phone = Helpers.Phone();
            Helpers.Register(user, phone, Helpers.DesId(admin, competId), "作者");
            long cdId = Helpers.Stage(competId, 1);
            // Sql returns last_insert_rowid, so this is the new file's id, which the stage-user
            // row then points at.
            long fileId = SiteFixture.Sql("insert into files(compet_id,cd_id,user_id,name,ext,path,cover,time,size,introduction,hits,score,add_time) values(@p0,@p1,@p2,'我的作品','mp4','/upload/a.mp4','/upload/a.jpg','03:00',1024,'介绍',@p3,90,@p4)", competId, cdId, user, hits, addTime);
            // Rank 2 here is the value FilesListAnswersTheWorksWithTheirRankAndAuthor expects back
            // as ranks.
            SiteFixture.Sql("insert into compet_details_users(user_id,compet_id,cd_id,is_win,score,rank,file_id,paper_id,add_time,used_time,times) values(@p0,@p1,@p2,0,90,2,@p3,0,@p4,0,1)", user, competId, cdId, fileId, addTime);
            return Tuple.Create(competId, fileId, user, phone);
        }

        private static JArray Files(long competId, string name = "", string user = "", string hits = "", string addTime = "")
        {
            // Unused filters are sent as empty strings.
            var answer = SiteFixture.Api("Problems", "co.files.list", new JObject { { "compet_id", competId.ToString() }, { "cd_id", "" }, { "name", name }, { "user_id", user }, { "hits", hits }, { "add_time", addTime } });
            return (JArray)answer["param"]["list"];
        }

        [Fact]
        public void FilesListAnswersTheWorksWithTheirRankAndAuthor()
        {
            var work = Work(5, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            var file = Files(work.Item1).Single();
            Assert.Equal(work.Item2, (long)file["file_id"]);
            Assert.Equal("作者", (string)file["real_name"]);
            Assert.Equal(2, (int)file["ranks"]);
            Assert.Equal("1", (string)file["examtype"]);
            long cdId = Helpers.Stage(work.Item1, 1);
            // A file whose user was never registered must still be listed, carrying its raw
            // user_id.
            long orphan = SiteFixture.Sql("insert into files(compet_id,cd_id,user_id,name,hits,add_time) values(@p0,@p1,'nobody','无主作品',0,@p2)", work.Item1, cdId, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            SiteFixture.Sql("insert into compet_details_users(user_id,compet_id,cd_id,is_win,score,rank,file_id,paper_id,used_time,times) values('nobody',@p0,@p1,0,0,3,@p2,0,0,1)", work.Item1, cdId, orphan);
            Assert.Equal("nobody", (string)Files(work.Item1).Single(f => (long)f["file_id"] == orphan)["user_id"]);
        }

        [Fact]
        public void FilesListFilters()
        {
            // Added two days ago, so the add_time filter values "1" and "2" fall on opposite sides
            // of it.
            var work = Work(5, DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss"));
            // The user filter must match both the author's phone and the author's user id.
            Assert.Single(Files(work.Item1, user: work.Item4));
            Assert.Single(Files(work.Item1, user: work.Item3));
            Assert.Empty(Files(work.Item1, user: "13000000000"));
            Assert.Single(Files(work.Item1, name: "作品"));
            Assert.Empty(Files(work.Item1, name: "别的"));
            Assert.Empty(Files(work.Item1, addTime: "1"));
            Assert.Single(Files(work.Item1, addTime: "2"));
            // The work has 5 hits and the test expects hits "1" to include it.
            Assert.Single(Files(work.Item1, hits: "1"));
        }
    }
}
