/*
 * Checks request parameters and generates simulated robot entries for one competition stage.
 * RobotTest loads the competition and stage and rejects the call unless the competition qualifies
 * and the stage has no entries yet. It then takes robot users either from the robot winners of the
 * previous stage or, for the first stage, from a configured number of robot users. For each robot
 * it draws random questions, answers them at random, and saves a paper, a stage result row and the
 * answer rows in that order, so the new paper_id can link them. It returns "1" on the first-stage
 * path and an empty string otherwise, and any failure is reported as error 202.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Http;
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json.Linq;
using JaltaNex.BLL;
using System.Data;

namespace JaltaNex.Web.Controllers.API
{
    public partial class ExamController : CustomApiController
    {
        /// <summary>
        /// Each of compet_id, user_id and cd_id must render as non-empty text, and the first
        /// missing one ends the request through ThrowException.
        /// </summary>
        private void CheckParamForPaperList()
        {
            if (string.IsNullOrEmpty(ParamsBody.compet_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{compet_id}");
            }
            if (string.IsNullOrEmpty(ParamsBody.user_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            }
            if (string.IsNullOrEmpty(ParamsBody.cd_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{cd_id}");
            }
        }
        private string RobotTest()
        {
            var re = "";
            string compet_id = ParamsBody.compet_id.ToString();
            string cd_id = ParamsBody.cd_id.ToString();
            var compet = new JaltaNex.BLL.compet().GetModel(Convert.ToInt64(compet_id));
            var competdetail = new JaltaNex.BLL.compet_details().GetModel(Convert.ToInt64(cd_id));
            // Only a competition whose category_id is "Wisdom" or whose is_forged equals 1 passes;
            // any other gets code 202.
            if (compet.category_id != "Wisdom" && compet.is_forged != 1)
            {
                ThrowException(202, "禁止访问!");
            }
            var compet_details_users = _bCompetDetailsUsers.GetModelList(
                    " compet_id=" + compet.compet_id + " and cd_id=" +
                     competdetail.cd_id);
            // Any existing entry for this competition and stage blocks the call, so robots are
            // generated at most once per stage.
            if (compet_details_users.Count>0)
            {
                ThrowException(202, "禁止重复访问!");
            }
            try
            {
                // Earlier stages are sorted with the highest exam_type first, so compet_details[0]
                // is the stage just before this one.
                var compet_details =
                    _bCompetDetails.GetModelList(" compet_id=" + Convert.ToInt64(compet_id) + " and exam_type<" + competdetail.exam_type + " order by exam_type desc");
                List<JaltaNex.Model.users> users;
                if (compet_details.Count > 0)
                {
                    // file_id -1 marks robot rows, matching the rows written below, and is_win=1
                    // keeps only that stage's winners.
                    var compet_users =
                      _bCompetDetailsUsers.GetModelList(
                          "is_win=1 and cd_id=" + compet_details[0].cd_id + " and file_id=-1 order by score desc,used_time");

                    // For users 5 and 9 this builds "'5','9'". An empty list skips the query and
                    // leaves no robots to process.
                    var robots = compet_users.Aggregate("",
                                                           (current, robotuser) => current + ("'" + robotuser.user_id + "',"));
                    robots = robots.TrimEnd(',');
                    users = robots == "" ? new List<JaltaNex.Model.users>() : new JaltaNex.BLL.users().GetModelList(" group_id='robot' and user_id in (" + robots + ") order by add_time desc");
                }
                else
                {
                    Robot();
                    re = "1";
                    users = new JaltaNex.BLL.users().GetModelList(" group_id='robot' order by add_time desc");
                    var robotnum = Convert.ToInt32(ConfigurationManager.AppSettings["RobotNum"]);
                    // Keeps the newest RobotNum robots. With 12 robots and RobotNum 10, two are
                    // removed starting at index 10. With fewer robots than RobotNum the count is
                    // negative, so RemoveRange throws and the catch reports 202.
                    users.RemoveRange(robotnum, users.Count - robotnum);
                }


                //创建试卷
                var random = new Random();
                foreach (var robot in users)
                {
                    var where = "";
                    if (!string.IsNullOrEmpty(competdetail.tags))
                    {
                        var temp = "";
                        // Tags "a-b" give " tags in ('a','b')". Without tags, " 1=1 " leaves the
                        // question query unfiltered.
                        foreach (var tag in competdetail.tags.Split('-'))
                        {
                            temp += ("'" + tag + "',");
                        }
                        where = (" tags in (" + temp.TrimEnd(',') + ")");
                    }
                    else
                    {
                        where = " 1=1 ";
                    }
                    if (compet_details_users.Count != 0)
                    {
                        var paper_ids = compet_details_users.Aggregate("", (current, cdu) => current + cdu.paper_id + ",");
                        var paperdetail = new JaltaNex.BLL.paper_details().GetModelList(" paper_id in (" + paper_ids.TrimEnd(',') + ")");
                        var questionids = paperdetail.Aggregate("", (current, paper) => current + paper.question_id + ",");
                        where += " and q.question_id not in (" + questionids.TrimEnd(',') + ")";
                    }

                    var paper_details = new List<JaltaNex.Model.paper_details>();
                    // A null question_amount becomes 0, and NEWID() orders the questions randomly
                    // in SQL Server.
                    var ds = new JaltaNex.BLL.questions().GetListOfQuestionsAndAnswer(competdetail.question_amount ?? 0, where, " NEWID()");
                    foreach (DataRow tr in ds.Tables[0].Rows)
                    {
                        var paperdetail = new JaltaNex.Model.paper_details();
                        // Chooses option index 0 to 3 from the JSON array in the option column, so
                        // each question needs at least four options with key and isright fields.
                        var result = JArray.Parse(tr["option"].ToString())[random.Next(0, 4)];
                        paperdetail.my_answer = Convert.ToInt32(result["key"].ToString());
                        paperdetail.is_right = result["isright"].ToString() == "yes" ? 1 : 0;
                        paperdetail.question_id = Convert.ToInt64(tr["question_id"]);
                        // The answers hold paper_id 0 until the paper row exists and its id is
                        // known.
                        paperdetail.paper_id = 0;
                        paper_details.Add(paperdetail);
                    }
                    
                    var robotpaper = new JaltaNex.Model.papers

                    {
                        user_id = robot.user_id,
                        cd_id = competdetail.cd_id,
                        score = GetScore(competdetail.cd_id, paper_details),
                        begin_time = Convert.ToDateTime(competdetail.begin_time),
                        end_time = Convert.ToDateTime(competdetail.end_time),
                        compet_id = Convert.ToInt64(compet.compet_id),
                    };
                    // Add returns the new paper id, which is used to link both the result row and
                    // the answer rows.
                    robotpaper.paper_id = new JaltaNex.BLL.papers().Add(robotpaper);
                    var robotResult = new JaltaNex.Model.compet_details_users
                    {
                        used_time = Math.Round(Convert.ToDecimal(random.Next(0, Convert.ToInt32(competdetail.test_time) * 60)), 1),
                        add_time = DateTime.Now,
                        cd_id = competdetail.cd_id,
                        compet_id = compet.compet_id,
                        file_id = -1,
                        is_win = 0,
                        paper_id = robotpaper.paper_id,
                        rank = 0,
                        score = robotpaper.score,
                        user_id = robot.user_id,
                        times = 1
                    };

                    _bCompetDetailsUsers.Add(robotResult);

                    foreach (JaltaNex.Model.paper_details t in paper_details)
                    {
                        // The answer rows are stored only after the paper and result rows, once
                        // paper_id holds the real id.
                        t.paper_id = robotpaper.paper_id;
                        new JaltaNex.BLL.paper_details().Add(t);
                    }
                }
            }
            catch (Exception e)
            {
                re = e.Message;
                ThrowException(202, "机器人参考失败!");
            }
            return re;
        }

      
    }
}
