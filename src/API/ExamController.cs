/*
 * Serves one POST endpoint for the online answering API. It takes a JSON body with a "head" and a
 * "param" part and stores both in shared controller state. It checks the head, then uses Method to
 * pick a body validator and a handler, and returns the handler's JSON string. Any exception is
 * caught and turned into an error string. GetCompetInfo loads a competition, its stages and the
 * caller's answer records, and builds one JSON entry per stage with timing, attempt count, ranking
 * and a running list of passed stages.
 */
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using ThoughtWorks.QRCode.Codec;

namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// 线上答题API接口
    /// </summary>
    public partial class ExamController : CustomApiController
    {
        /// <summary>
        /// 线上答题接口
        /// </summary>
        /// <returns>接口返回数据</returns>
        public string Express([FromBody]JObject jsonData)
        {
            // Both parts must be stored before any check or handler runs, since the handlers read
            // ParamsBody rather than the request.
            ParamsHead = jsonData["head"];
            ParamsBody = jsonData["param"];
            string result = string.Empty;

            try
            {
                //检查参数头部信息
                CheckParamsOfHead();

                // An unmatched Method leaves result empty, so an empty string is returned. In each
                // case the body check runs first; if it throws, the handler is skipped and the
                // catch below builds the reply.
                switch (Method)
                {
                    case "co.compet.info"://请求比赛说明文案接口
                        CheckParamsOfBody(CheckParamForGetCompetInfo);
                        result = GetCompetInfo();
                        break;
                    case "co.compet.subpaper"://请求保存答题记录接口
                        CheckParamsOfBody(CheckParamForSubmitCompetPaper);
                        result = SubmitCompetPaper();
                        break;
                    case "co.compet.scoreresult"://请求获取结果页面的文案以及具体的记录
                        CheckParamsOfBody(CheckParamForResultCompetScore);
                        result = ResultCompetScore();
                        break;
                    case "co.compet.scoreresult1"://请求获取结果页面的文案以及具体的记录
                        CheckParamsOfBody(CheckParamForResultCompetScore);
                        result = ZsResultCompetScore();
                        break;

                    case "co.compet.examlist"://获取考试场次列表
                        CheckParamsOfBody(CheckParamForExamList);
                        result = ExamList();
                        break;
                    case "co.compet.competuserscheck"://核实报名人员信息
                        CheckParamsOfBody(CheckParamForCompetUsersCheck);
                        result = CompetUsersCheck();
                        break;
                    case "co.compet.paperlist"://得到试题
                        CheckParamsOfBody(CheckParamForPaperList);
                        result = PaperList();
                        break;

                    case "co.compet.calculate":
                        CheckParamsOfBody(CheckParamForRobotTest);
                        result = RobotTest();
                        break;

                    case "co.compet.zstsg":
                        CheckParamsOfBody(CheckParamForGetCompetInfo);
                        result = zstsg();
                        break;
                    case "co.compet.zstsgItem":
                        CheckParamsOfBody(CheckParamForGetCompetInfo);
                        // This handler gets a fixed comma-separated id list instead of a value
                        // from the request.
                        result = zstsgItem("1043,1044,1045");
                        break;

                }

            }
            catch (Exception ex)
            {
                // With no inner exception the reply uses code "505" and the message. Otherwise the
                // outer message goes in as the first argument and the inner message as the second.
                result = ex.InnerException == null ? ErrorMessge("505", ex.Message) : ErrorMessge(ex.Message, ex.InnerException.Message);
            }

            return result;
        }

        [HttpPost]
        public string Express1([FromBody]JObject str)
        {
            // Ignores the posted body and always returns the same fixed string.
            return "1212";
        }
        /// <summary>
        /// 获取比赛信息
        /// </summary>
        /// <returns></returns>
        private string GetCompetInfo()
        {
            string result = string.Empty;
            // compet_id is parsed as an int and then widened to long. A non-numeric value throws,
            // and Express turns that into an error reply.
            long competId = Convert.ToInt32(ParamsBody.compet_id.ToString());
            string uId = ParamsBody.user_id.ToString();
            // user_id may hold either a user id or a mobile phone number; single quotes are
            // doubled before the value goes into the filter text. The first matching row gives the
            // real user_id; with no match the raw value is used as is.
            var users = new BLL.users().GetModelList(" user_id='" + uId.Replace("'", "''") + "' or mobile_phone='" + uId.Replace("'", "''") + "'");
            if (users.Count > 0)
            {
                uId = users[0].user_id;
            }


            var compet = _bCompet.GetModel(competId);
            // Stages are sorted by exam_type, so the pass string builds up in stage order.
            var competDetailsList = _bCompetDetails.GetModelList(" compet_id=" + competId + " order by exam_type");
            var competDetailsUsersList = _bCompetDetailsUsers.GetModelList(" compet_id='" + competId + "' and user_id ='" + uId.Replace("'", "''") + "'");
            // Every user's records for the competition are loaded, for the ranking and head counts
            // below.
            var allCompetDetailsUsersList = _bCompetDetailsUsers.GetModelList(" compet_id='" + competId + "'");
            var detailList = new List<JObject>();
            // If the competition is missing, no response is built and ThrowException is called
            // with code 202.
            if (compet != null)
            {
                // pass, num, num1, takenum, tnum and same carry over from one stage to the next. A
                // stage the user has no record for reports the takenum and tnum left by an earlier
                // stage.
                string pass = string.Empty;
                int num = 1;
                int num1 = 1;
                int takenum = 0;
                int tnum = 0;
                int same = 0;
                foreach (var cd in competDetailsList)
                {
                    var join = 0;
                    var start = 0;
                    var join_time = 0;
                    var times = 0;

                    var competDetailsUser = competDetailsUsersList.Where(a => a.cd_id == cd.cd_id).ToList();

                    // join becomes 1 only when the user has at least one record for this stage.
                    if (competDetailsUsersList.Count() != 0 && competDetailsUser.Count() != 0)
                    {
                        join = 1;

                        if (competId == 70 || competId == 72 || competId == 20474 || competId == 20476 || competId == 82)
                        {
                            if (DateTime.Compare(DateTime.Now, Convert.ToDateTime(cd.begin_time)) > 0)
                            {
                                if (competDetailsUser[0].score >= cd.quantity)//满分
                                {
                                    pass = pass + cd.exam_type + ",";
                                    num1++;
                                }
                            }
                            if (num1 == num)
                            {
                                pass = pass + cd.exam_type + ",";
                            }
                        }
                        else if (competId == 10161)
                        {
                            // For this id, passing raises num1 and num together, so the next stage
                            // is added as well. Passing stage "1" gives "1,2,".
                            if (competDetailsUser[0].score >= cd.quantity)//满分
                            {
                                pass = pass + cd.exam_type + ",";
                                num1++;
                                num++;
                                competDetailsUser[0].times = 10000;//让考试一过了时间，就不会考对应考试，而进入下一场考试。
                                if (num1 == num)
                                {
                                    pass = pass + (Convert.ToInt32(cd.exam_type) + 1).ToString() + ",";
                                }
                            }
                        }
                        else
                        {
                            // Ranks the stage's records by score, highest first; equal scores go
                            // to the lower used_time.
                            var detailsUser = allCompetDetailsUsersList.Where(a => a.cd_id == cd.cd_id).OrderByDescending(a => a.score).ThenBy(a => a.used_time);
                            tnum = detailsUser.Count();
                            if (cd.unit == "Rate" || cd.unit == "People")//按人数，百分比来通关
                            {
                                if (cd.unit == "Rate")
                                {
                                    // Integer division takes a share of the participants. With 37
                                    // participants and quantity 20, 37*20/100 gives 7 places.
                                    takenum = Convert.ToInt32(tnum * Convert.ToInt32(cd.quantity) / 100);
                                }
                                else
                                {
                                    takenum = int.Parse(cd.quantity.ToString());//人
                                }
                                // A nonzero count means uId is among the top takenum ranked
                                // records, so the stage counts as passed.
                                same = detailsUser.Take(takenum).Count(m => m.user_id == uId);//两个人分数一样时，看时间，用时少的胜出。
                                if (same != 0)
                                {
                                    pass = pass + cd.exam_type + ",";
                                    num1++;
                                    num++;
                                    if (num1 == num)
                                    {
                                        // For these ids the next stage added is two steps on:
                                        // passing "3" adds "3,5,".
                                        if (competId == 10169 || competId == 10174 || competId == 10179)//多人副本题数特殊处理
                                        {
                                            pass = pass + (Convert.ToInt32(cd.exam_type) + 2).ToString() + ",";
                                        }
                                        else
                                        {
                                            pass = pass + (Convert.ToInt32(cd.exam_type) + 1).ToString() + ",";
                                        }
                                    }
                                }
                            }
                            else//按分数来通关
                            {
                                // Score mode: the user's first record for the stage must reach
                                // quantity.
                                if (competDetailsUser[0].score >= cd.quantity)//满分
                                {
                                    pass = pass + cd.exam_type + ",";
                                    num1++;
                                    num++;
                                    if (num1 == num)
                                    {
                                        if (competId == 10169 || competId == 10174 || competId == 10179)//多人副本题数特殊处理
                                        {
                                            pass = pass + (Convert.ToInt32(cd.exam_type) + 2).ToString() + ",";
                                        }
                                        else
                                        {
                                            pass = pass + (Convert.ToInt32(cd.exam_type) + 1).ToString() + ",";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // is_start is 0 before begin_time, 1 between the two times and 2 after
                    // end_time. When the time is exactly begin_time or end_time, it stays 0.
                    if (DateTime.Now < cd.end_time && DateTime.Now > cd.begin_time)
                    {
                        start = 1;
                    }
                    if (DateTime.Now > cd.end_time)
                    {
                        start = 2;
                    }
                    // With an attempt limit and an existing record, times becomes the attempts
                    // left. A limit of 3 with 1 used gives join_time 1 and times 2. When attempts
                    // are used up, both are 0.
                    if (cd.join_time != 0 && competDetailsUser.Count != 0)
                    {
                        if (cd.join_time > competDetailsUser[0].times)
                        {
                            join_time = 1;
                            times = Convert.ToInt32(cd.join_time) - Convert.ToInt32(competDetailsUser[0].times);
                        }else
                        {
                            join_time = 0;
                            times = 0;
                        }
                    }
                    else
                    {
                        // With no limit or no record, entry is allowed; times is the limit, or 1
                        // when the limit is 0.
                        join_time = 1;
                        times = cd.join_time != 0 ? Convert.ToInt32(cd.join_time) : 1;
                    }
               


                // Adds one stage entry. "people" counts every record for this stage with a score
                // of 0 or more.
                detailList.Add(new JObject(
                 new JProperty("cd_id", cd.cd_id),
                 new JProperty("category_id", cd.category_id),
                 new JProperty("type_id", cd.type_id),
                 new JProperty("exam_type", cd.exam_type),
                 new JProperty("begin_time", Convert.ToDateTime(cd.begin_time).ToString("yyyy-MM-dd HH:mm")),
                 new JProperty("end_time", Convert.ToDateTime(cd.end_time).ToString("yyyy-MM-dd HH:mm")),
                 new JProperty("unit", cd.unit),
                 new JProperty("quantity", cd.quantity),
                 new JProperty("question_amount", cd.question_amount),//试题多少题
                 new JProperty("join_time", join_time),//试题能进入一次还是多次，1只能进一次	
                 new JProperty("times", times),//同一场比赛考了几次
                 new JProperty("test_time", cd.test_time),//限定时间计算
                 new JProperty("join", join == 1 ? 1 : 0),//有考试记录=1，没有=0
                 new JProperty("is_start", start),//0比赛还没开始，1可以考试，2比赛结束
                 new JProperty("pass", pass),//通过的考试信息
                 new JProperty("takenum", takenum),//通过的考试信息
                 new JProperty("tnum", tnum),
                 new JProperty("people", allCompetDetailsUsersList.Count(m => m.cd_id == cd.cd_id && m.score >= 0))//报名人数
                 ));

                }

                // Wraps the result in the usual envelope: a head with code 200, the message and
                // the version, and a param holding the competition info and the stage list.
                result = new JObject(
                 new JProperty("head",
                  new JObject(
                   new JProperty("code", "200"),
                   new JProperty("msg", "恭喜，获取大赛信息成功！"),
                   new JProperty("version", this.Version)
                  )
                 ),
                 new JProperty("param",
                  new JObject(
                   new JProperty("info",
                    new JObject(
                     new JProperty("compet_id", compet.compet_id),
                     new JProperty("category_id", compet.category_id),
                     new JProperty("type_id", compet.type_id),
                     new JProperty("number", compet.number),
                     new JProperty("title", compet.title),
                     new JProperty("state", compet.state),
                     new JProperty("stage", compet.stage),
                     new JProperty("begin_time", compet.begin_time),
                     new JProperty("end_time", compet.end_time),
                     new JProperty("max_persons", compet.max_persons),
                     new JProperty("region_limit", compet.region_limit),
                     new JProperty("age_limit", compet.age_limit),
                     new JProperty("gender_limit", compet.gender_limit),
                     new JProperty("contents", compet.contents),
                     new JProperty("group_id", compet.group_id),
                     new JProperty("templet_id", compet.templet_id),
                     new JProperty("add_time", compet.add_time)
                    )
                   ),
                   new JProperty("detail", detailList)
                  )
                 )).ToString();
            }
            else
            {
                ThrowException(202, "获取大赛信息失败!");
            }

            return result;
        }
    }

}
