/*
 * Handles a contest answer-sheet submission: it parses the submitted answers, checks the user's
 * attempt history for the stage, saves a scored paper with its answer rows, and returns the score,
 * rank and remaining attempts. The user's record in compet_details_users keeps the best score, its
 * paper and a running attempt count. getTemporaryRank reads that table after the write, so the
 * rank returned already reflects this submission. EscapeSql doubles quotes in user text before it
 * is concatenated into the filter strings.
 */
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace JaltaNex.Web.Controllers.API
{
    public partial class ExamController : CustomApiController
    {
        /// <summary>
        ///     提交答卷
        /// </summary>
        /// <returns></returns>
        private string SubmitCompetPaper()
        {
            string result;
            string strCompetId = ParamsBody.compet_id;
            string strCdId = ParamsBody.cd_id;

            string userId = ParamsBody.user_id;

            decimal usedTime = ParamsBody.used_time;

            // The submitted value may be a user_id or a mobile phone number; when a user matches,
            // the stored user_id replaces it for all later queries and inserts.
            List<users> users = new JaltaNex.BLL.users().GetModelList(" user_id='" + EscapeSql(userId) + "' or mobile_phone='" + EscapeSql(userId) + "'");
            if (users.Count > 0)
            {
                userId = users[0].user_id;
            }

            string beginTime = ParamsBody.begin_time;
            string endTime = ParamsBody.end_time;
            JArray jArray = JArray.Parse(ParamsBody.paper_answer.ToString());

            // A "true" is_right, in any letter case, becomes 1 and anything else becomes 0;
            // paper_id stays 0 until the paper is saved and its id is known.
            List<paper_details> lPaperDetails = jArray.Select(t => new paper_details
            {
                my_answer = Convert.ToInt32(t["my_answer"].ToString()),
                is_right = (t["is_right"].ToString().ToLower() == "true") ? 1 : 0,
                question_id = Convert.ToInt64(t["question_id"].ToString()),
                paper_id = 0
            }).ToList();
            var comModel = _bCompetDetails.GetModel(Convert.ToInt64(strCdId));

            // 参加考试表查询 - 考试是否已经参加过
            List<compet_details_users> cuList = _bCompetDetailsUsers.GetModelList("score>=0 and user_id='" + EscapeSql(userId) + "' and compet_id=" + Convert.ToInt64(strCompetId) + " and cd_id=" + Convert.ToInt64(strCdId));

            // join_time is the attempt limit: with join_time 3 and times 3 the submission is
            // refused before anything is written.
            if (cuList.Count > 0 && cuList[0].times >= comModel.join_time)
            {
                result = this.ErrorMessge("202", "答题次数上限!");
                return result;
            }

            if (cuList.Count != 0 && comModel.join_time == 0)
            {
                result = this.ErrorMessge("202", "您已参加过本场考试，提交试卷失败!");
            }
            else
            {
                // 试卷表添加
                papers papers = new papers
                {
                    user_id = userId,
                    cd_id = Convert.ToInt64(strCdId),
                    score = GetScore(Convert.ToInt64(strCdId), lPaperDetails),
                    begin_time = Convert.ToDateTime(beginTime),
                    end_time = Convert.ToDateTime(endTime),
                    compet_id = Convert.ToInt64(strCompetId)
                };
                // When the new score ties or beats the stored best, the old record is removed so
                // the else branch below inserts a fresh one that points at the new paper.
                if (cuList.Count != 0 && cuList[0].score <= papers.score)
                {
                    _bCompetDetailsUsers.Delete(cuList[0].id);
                }
                papers.paper_id = _bPapers.Add(papers);
                if (papers.paper_id > 0)
                {
                    #region 更新参加考试表

                    // Attempts continue from the stored count, so with 80 stored after one
                    // attempt, a 90 gives a new row with times 2, while a 70 only raises the old
                    // row's times to 2.
                    int? times = cuList.Count != 0 ? cuList[0].times : 0;
                    string strRank = string.Empty;
                    if (cuList.Count != 0 && cuList[0].score > papers.score)
                    {
                        cuList[0].times = times + 1;
                        _bCompetDetailsUsers.Update(cuList[0]);
                    }
                    else
                    {
                        compet_details_users model = new compet_details_users
                        {
                            used_time = Math.Round(usedTime, 1),
                            add_time = DateTime.Now,
                            cd_id = Convert.ToInt64(strCdId),
                            compet_id = Convert.ToInt64(strCompetId),
                            file_id = 0,
                            is_win = 0,
                            paper_id = papers.paper_id,
                            rank = 0,
                            score = papers.score,
                            user_id = userId,
                            times = (times + 1)
                        };
                        _bCompetDetailsUsers.Add(model);
                    }
                    // Answer rows are saved only after the paper insert, because each needs the
                    // new paper_id.
                    foreach (paper_details current in lPaperDetails)
                    {
                        current.paper_id = papers.paper_id;
                        _bPaperDetails.Add(current);
                    }

                    #endregion

                    JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                    Hashtable ht = new Hashtable();
                    ht["unit"] = comModel.unit;
                    ht["score"] = papers.score;
                    ht["rank"] = getTemporaryRank(Convert.ToInt64(strCdId), userId);
                    // Attempts left after this one: join_time 3 and a previous count of 1 give 3 -
                    // 2 = 1.
                    ht["lastnum"] = comModel.join_time - (times + 1);
                    ht["sillscore"] = comModel.quantity;
                    ht["jointime"] = comModel.join_time;
                    // True when this stage has the highest cd_id in the contest, meaning it is the
                    // last stage.
                    ht["nextflag"] = _bCompetDetails.GetModelList(" compet_id=" + Convert.ToInt64(strCompetId)).Max(c => c.cd_id) == Convert.ToInt64(strCdId);
                    // The whole table is serialized to a JSON string that is then placed in the
                    // msg field.
                    strRank = jsSerializer.Serialize(ht);
                    return new JObject(
                        new JProperty("head",
                            new JObject(
                                new JProperty("code", "200"),
                                new JProperty("msg", strRank),
                                new JProperty("version", Version)))).ToString();
                }
                result = this.ErrorMessge("202", "很遗憾，提交试卷失败!");
            }
            return result;
        }

        public int getTemporaryRank(long cdid, string userId)
        {
            // 当前关卡中每次提交后的排名次序
            List<compet_details_users> myranklist = _bCompetDetailsUsers.GetModelList("score>=0 and cd_id=" + cdid + " order by score desc,used_time ");
            // Rows are ordered by score descending, then used_time ascending, so the user's first
            // row gives a 1-based position; a user with no row gets 0.
            return myranklist.FindIndex(s => s.user_id == userId) + 1;
        }

        private static string EscapeSql(string value)
        {
            // A null value becomes empty, and each single quote is doubled so it cannot close the
            // quoted SQL literal.
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
