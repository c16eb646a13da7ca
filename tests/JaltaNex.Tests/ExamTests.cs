/*
 * Exercises the exam API methods, each called through SiteFixture.Api with a method name and a
 * param object. One shared contest with three stages, two tagged questions and eight plain ones is
 * built lazily on first use and reused across this class. Some tests build their own contests.
 * Players register, draw question lists and submit answer sheets. The tests then check scores,
 * attempt limits, rankings, awards, robot players and the carry-over of winners to the next stage,
 * using both API answers and database rows.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JaltaNex.Tests
{
    [Collection("site")]
    public class ExamTests
    {
        /// <summary>
        /// Holds the shared contest's ids and tag. Tagged holds the two questions that carry Tag.
        /// </summary>
        private class Setup
        {
            public long CompetId;
            public string Des;
            public string Tag = Helpers.Unique("tag");
            public long[] Tagged;
        }

        /// <summary>
        /// Lazy builds the contest once, on the first read of Contest.Value, and later reads return
        /// the same setup. Tests that need its published questions read the value first just for
        /// that side effect.
        /// </summary>
        private static readonly Lazy<Setup> Contest = new Lazy<Setup>(() =>
        {
            var admin = Helpers.Admin();
            var setup = new Setup();
            setup.CompetId = Helpers.Competition(admin, Helpers.Unique("考试赛"), new[] { 1, 2, 3 });
            setup.Des = Helpers.DesId(admin, setup.CompetId);
            // Two questions carry the setup's tag and eight more have none, so tagged and untagged
            // draws both have questions to pick from.
            setup.Tagged = new[] { Helpers.Question(admin, Helpers.Unique("带标签题"), "1", setup.Tag), Helpers.Question(admin, Helpers.Unique("带标签题"), "1", setup.Tag) };
            for (int i = 0; i < 8; i++) Helpers.Question(admin, Helpers.Unique("普通题"));
            return setup;
        });

        private static JObject Call(string method, JObject param)
        {
            return SiteFixture.Api("Exam", method, param);
        }

        private static string NewUser(string name = "张三")
        {
            string user = Helpers.Unique("9");
            // Registering under Contest.Value.Des also forces the shared contest to be built
            // first.
            Helpers.Register(user, Helpers.Phone(), Contest.Value.Des, name);
            return user;
        }

        private static long[] Draw(string user, string tags)
        {
            // exam_type 1 asks for the first stage's list, and the ids come from param.qlist.
            var answer = Call("co.compet.examlist", new JObject { { "compet_id", Contest.Value.CompetId.ToString() }, { "exam_type", "1" }, { "user_id", user }, { "tags", tags } });
            return answer["param"]["qlist"].Select(q => (long)q["question_id"]).ToArray();
        }

        /// <summary>Submits an answer sheet for stage 1 with the given questions, the first `right` of them right.</summary>
        private static JObject Submit(string user, long[] questions, int right, decimal usedTime, long competId = 0)
        {
            // A competId of 0 means the shared contest.
            competId = competId == 0 ? Contest.Value.CompetId : competId;
            // my_answer 2 with is_right true is sent for the first right questions, and 1 with
            // false for the rest. For example, right = 2 over four questions gives two right and
            // two wrong.
            var sheet = new JArray(questions.Select((q, i) => new JObject { { "question_id", q.ToString() }, { "my_answer", i < right ? "2" : "1" }, { "is_right", i < right } }));
            return Call("co.compet.subpaper", new JObject { { "compet_id", competId.ToString() }, { "cd_id", Helpers.Stage(competId, 1).ToString() }, { "user_id", user },
                { "used_time", usedTime.ToString() }, { "begin_time", "2026-12-01 10:00:00" }, { "end_time", "2026-12-01 10:05:00" }, { "paper_answer", sheet.ToString() } });
        }

        [Fact]
        public void CompetInfoShowsEachStageForTheUser()
        {
            string user = NewUser();
            var answer = Call("co.compet.info", new JObject { { "compet_id", Contest.Value.CompetId.ToString() }, { "user_id", user } });
            Assert.Equal("200", (string)answer["head"]["code"]);
            var detail = (JArray)answer["param"]["detail"];
            // After registering, the user has joined stage 1 only, and stage 1 has started.
            Assert.Equal(new[] { "1", "2", "3" }, detail.Select(d => (string)d["exam_type"]));
            Assert.Equal(1, (int)detail[0]["join"]);
            Assert.Equal(0, (int)detail[1]["join"]);
            Assert.Equal(1, (int)detail[0]["is_start"]);
        }

        [Fact]
        public void ExamListDrawsTaggedQuestionsFirstAndNewOnesAfterAnAnswer()
        {
            string user = NewUser();
            long[] first = Draw(user, Contest.Value.Tag);
            // Four questions are drawn and the two tagged ones come first. They are compared as
            // sets because their order within the pair is not fixed.
            Assert.Equal(4, first.Length);
            Assert.Equal(Contest.Value.Tagged.OrderBy(q => q), first.Take(2).OrderBy(q => q));
            Submit(user, first, 2, 100);
            long[] second = Draw(user, "");
            Assert.Equal(4, second.Length);
            // After answering, an untagged draw must share no id with the first draw.
            Assert.Empty(second.Intersect(first));
        }

        [Fact]
        public void ExamListTopsUpWithoutRepeatsOrAnsweredQuestions()
        {
            var admin = Helpers.Admin();
            Assert.NotNull(Contest.Value); // two tagged questions among the published ones
            // The count of published questions is passed to Helpers.Competition. The first draw
            // must then hold that many distinct ids, and once they are submitted the next draw is
            // empty.
            int all = SiteFixture.Rows("select question_id from questions where status=6").Count;
            long competId = Helpers.Competition(admin, Helpers.Unique("补题赛"), new[] { 1 }, all);
            string user = Helpers.Unique("9");
            Helpers.Register(user, Helpers.Phone(), Helpers.DesId(admin, competId));
            Func<long[]> draw = () => Call("co.compet.examlist", new JObject { { "compet_id", competId.ToString() }, { "exam_type", "1" }, { "user_id", user }, { "tags", Contest.Value.Tag } })["param"]["qlist"].Select(q => (long)q["question_id"]).ToArray();
            long[] first = draw();
            Assert.Equal(all, first.Distinct().Count());
            Submit(user, first, 1, 100, competId);
            Assert.Empty(draw());
        }

        [Fact]
        public void SubPaperScoresCountsAttemptsAndStopsAtTheLimit()
        {
            string user = NewUser();
            long[] questions = Draw(user, "");
            var first = Submit(user, questions, 2, 100);
            // The subpaper result arrives as a JSON string in head.msg. Two right out of four
            // gives 50.
            var msg = JObject.Parse((string)first["head"]["msg"]);
            Assert.Equal(50m, (decimal)msg["score"]);
            Assert.Equal(2, (int)msg["lastnum"]);
            Assert.True((int)msg["rank"] >= 1);
            // Two more attempts with one right each score 25, yet the stored score must stay 50
            // while times reaches 3.
            Submit(user, questions, 1, 100);
            Submit(user, questions, 1, 100);
            var row = SiteFixture.Rows("select score, times from compet_details_users where user_id=@p0 and score>=0", user).Single();
            Assert.Equal(50m, Convert.ToDecimal(row["score"]));
            Assert.Equal(3L, Convert.ToInt64(row["times"]));
            // Three papers of four questions leave 12 detail rows. A fourth submission is then
            // refused with 202.
            Assert.Equal(12, SiteFixture.Rows("select d.id from paper_details d join papers p on p.paper_id=d.paper_id where p.user_id=@p0", user).Count);
            var refused = Submit(user, questions, 4, 100);
            Assert.Equal("202", (string)refused["head"]["code"]);
        }

        [Fact]
        public void PaperListShowsTheChosenAnswers()
        {
            string user = NewUser();
            long[] questions = Draw(user, "");
            // Three right out of four scores 75. A used_time of 75 seconds is shown as 1分15.
            Submit(user, questions, 3, 75);
            var answer = Call("co.compet.paperlist", new JObject { { "compet_id", Contest.Value.CompetId.ToString() }, { "cd_id", Helpers.Stage(Contest.Value.CompetId, 1).ToString() }, { "user_id", user } });
            Assert.Equal("200", (string)answer["head"]["code"]);
            Assert.Equal(75m, (decimal)answer["param"]["score"]);
            Assert.Equal("1分15", (string)answer["param"]["used_time"]);
            var qlist = (JArray)answer["param"]["qlist"];
            Assert.Equal(questions.OrderBy(q => q), qlist.Select(q => (long)q["question_id"]).OrderBy(q => q));
            // myoption echoes the submitted answer, so it is 2 for the three right ones.
            Assert.Equal(3, qlist.Count(q => (int)q["myoption"] == 2));
            Assert.Equal(4, ((JArray)qlist[0]["option"]).Count);
        }

        [Fact]
        public void CompetUsersCheckCountsMaxPersons()
        {
            var admin = Helpers.Admin();
            long competId = Helpers.Competition(admin, Helpers.Unique("满员赛"), new[] { 1, 2 });
            string user = Helpers.Unique("9");
            Helpers.Register(user, Helpers.Phone(), Helpers.DesId(admin, competId));
            string cdId = Helpers.Stage(competId, 1).ToString();
            Func<string, string> check = u => (string)Call("co.compet.competuserscheck", new JObject { { "compet_id", competId.ToString() }, { "cd_id", cdId }, { "user_id", u } })["text"];
            // With no limit a stranger passes. Once max_persons is 1, a stranger is refused while
            // the registered user still passes.
            Assert.Equal("True", check("stranger"));
            SiteFixture.Sql("update compet set max_persons=1 where compet_id=@p0", competId);
            Assert.Equal("False", check("stranger"));
            Assert.Equal("True", check(user));
        }

        [Fact]
        public void ScoreResultRanksByScoreThenTimeWithTheStageAward()
        {
            var admin = Helpers.Admin();
            long competId = Helpers.Competition(admin, Helpers.Unique("发榜赛"), new[] { 1, 2 });
            string des = Helpers.DesId(admin, competId);
            long cdId = Helpers.Stage(competId, 1);
            var users = new[] { Helpers.Unique("9"), Helpers.Unique("9"), Helpers.Unique("9") };
            // Worked case: scores 50, 75, 75 with times 10, 90, 30. The higher score ranks first
            // and equal scores go to the shorter time, so user 2 (75, 30) leads user 1 (75, 90).
            // User 0 is left off the list and keeps is_win 0, while user 1 gets is_win 1.
            var scores = new[] { 50m, 75m, 75m };
            var times = new[] { 10m, 90m, 30m };
            for (int i = 0; i < 3; i++)
            {
                Helpers.Register(users[i], Helpers.Phone(), des, "选手" + i);
                SiteFixture.Sql("insert into compet_details_users(user_id,compet_id,cd_id,is_win,score,rank,file_id,paper_id,add_time,used_time,times) values(@p0,@p1,@p2,0,@p3,0,0,0,'2026-12-01 10:00:00',@p4,1)", users[i], competId, cdId, scores[i], times[i]);
            }
            var answer = Call("co.compet.scoreresult", new JObject { { "compet_id", competId.ToString() }, { "cd_id", cdId.ToString() }, { "real_name", "" } });
            var list = (JArray)answer["param"]["detail"].Single(d => (string)d["exam_type"] == "1")["list"];
            Assert.Equal(new[] { users[2], users[1] }, list.Select(u => (string)u["user_id"]));
            // The leader gets the stage award title and the second player an empty title.
            Assert.Equal("新秀奖", (string)list[0]["title"]);
            Assert.Equal("", (string)list[1]["title"]);
            Assert.Equal(1L, Convert.ToInt64(SiteFixture.Rows("select is_win from compet_details_users where user_id=@p0 and score>=0", users[1])[0]["is_win"]));
            Assert.Equal(0L, Convert.ToInt64(SiteFixture.Rows("select is_win from compet_details_users where user_id=@p0 and score>=0", users[0])[0]["is_win"]));
            // A real_name filter returns user 0 even though that player is missing from the
            // unfiltered list.
            var named = Call("co.compet.scoreresult", new JObject { { "compet_id", competId.ToString() }, { "cd_id", cdId.ToString() }, { "real_name", "选手0" } });
            Assert.Equal(new[] { users[0] }, named["param"]["detail"].Single(d => (string)d["exam_type"] == "1")["list"].Select(u => (string)u["user_id"]));
        }

        [Fact]
        public void ScoreResult1ShowsTheOrganisationAndFinalTitles()
        {
            string user = NewUser();
            // All four right in 5 seconds puts this user first for the whole contest (cd_id 0),
            // with title 冠军 and hostname 示例图书馆.
            Submit(user, Draw(user, ""), 4, 5);
            var answer = Call("co.compet.scoreresult1", new JObject { { "compet_id", Contest.Value.CompetId.ToString() }, { "cd_id", "0" }, { "real_name", "" } });
            Assert.Equal("200", (string)answer["head"]["code"]);
            var list = (JArray)answer["param"]["detail"][0]["list"];
            Assert.Equal(user, (string)list[0]["user_id"]);
            Assert.Equal("冠军", (string)list[0]["title"]);
            Assert.Equal("示例图书馆", (string)list[0]["hostname"]);
        }

        [Fact]
        public void CalculateMakesRobotsAndSendsTheWinnersOn()
        {
            var admin = Helpers.Admin();
            long competId = Helpers.Competition(admin, Helpers.Unique("机器人赛"), new[] { 1, 2 });
            Assert.NotNull(Contest.Value); // robots answer the published questions
            string first = Helpers.Stage(competId, 1).ToString(), second = Helpers.Stage(competId, 2).ToString();
            Func<string, JObject> calculate = cd => Call("co.compet.calculate", new JObject { { "compet_id", competId.ToString() }, { "cd_id", cd } });
            // The first calculation of stage 1 adds five robot players, stored with file_id -1 and
            // group robot. A second calculation for the same stage is refused with 202.
            Assert.Equal("1", (string)calculate(first)["text"]);
            var robots = SiteFixture.Rows("select u.user_id, u.group_id from compet_details_users c join users u on u.user_id=c.user_id where c.cd_id=@p0 and c.file_id=-1", first);
            Assert.Equal(5, robots.Count);
            Assert.All(robots, r => Assert.Equal("robot", r["group_id"]));
            Assert.Equal("202", (string)calculate(first)["head"]["code"]);
            // scoreresult must run before the stage 2 calculation, since ranking the stage is what
            // sets is_win. Stage 2 then receives exactly the two stage 1 winners.
            Call("co.compet.scoreresult", new JObject { { "compet_id", competId.ToString() }, { "cd_id", first }, { "real_name", "" } });
            calculate(second);
            var winners = SiteFixture.Rows("select user_id from compet_details_users where cd_id=@p0 and is_win=1", first).Select(r => r["user_id"]).OrderBy(u => u);
            var next = SiteFixture.Rows("select user_id from compet_details_users where cd_id=@p0", second).Select(r => r["user_id"]).OrderBy(u => u);
            Assert.Equal(2, next.Count());
            Assert.Equal(winners, next);
        }

        [Fact]
        public void ZstsgTellsWhetherTheUserTookPartInTheGroup()
        {
            string user = Helpers.Unique("9");
            // A row with score -1 for contest 2 and stage 0 is enough to get code 102 when asking
            // about contest 1. A user with no row gets 101.
            SiteFixture.Sql("insert into compet_details_users(user_id,compet_id,cd_id,score) values(@p0,2,0,-1)", user);
            Func<string, string> ask = u => (string)Call("co.compet.zstsg", new JObject { { "compet_id", "1" }, { "user_id", u } })["head"]["code"];
            Assert.Equal("102", ask(user));
            Assert.Equal("101", ask(Helpers.Unique("9")));
        }

        [Fact]
        public void ZstsgItemListsThePublishedQuestionsOfTheGroupTypes()
        {
            string text = Helpers.Unique("诗词题");
            // The question is added with type 1044. The item list is expected to show it as 成语,
            // with four options parsed from the stored JSON.
            Helpers.Question(Helpers.Admin(), text, "1044");
            var items = JArray.Parse((string)Call("co.compet.zstsgItem", new JObject { { "compet_id", "1" }, { "user_id", "x" } })["head"]["msg"]);
            var item = items.Single(i => (string)i["question"] == text);
            Assert.Equal("成语", (string)item["typetitle"]);
            Assert.Equal(4, JArray.Parse((string)item["option"]).Count);
        }
    }
}
