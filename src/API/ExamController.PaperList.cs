/*
 * Returns a user's saved exam paper for one competition item as a JSON string. PaperList reads
 * compet_id, cd_id and user_id from ParamsBody, looks up the user's scored record and rebuilds
 * every question with its options and the user's saved answer. The response holds the used time,
 * score, rank and the question list. CheckParamForCompetUsersCheck checks that the same three
 * parameters are non-empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json.Linq;
using JaltaNex.Model;
using JaltaNex.Common;
namespace JaltaNex.Web.Controllers.API
{
    //考试相关
    public partial class ExamController : CustomApiController
    {

        #region 获取试卷
        /// <summary>
        /// 检测获取试卷接口请求参数是否符合要求
        /// </summary>
        private void CheckParamForCompetUsersCheck()
        {
            //检测是否传本次比赛的id
            if (string.IsNullOrEmpty((ParamsBody.compet_id).ToString()))
            {
                // Each missing parameter is reported with ParamError and a message naming that
                // parameter.
                ThrowException(ErrorCode.ParamError, "缺少参数-{compet_id}");
            }
            //检测是否传用户id
            if (string.IsNullOrEmpty((ParamsBody.user_id).ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            }
            //检测是否传大项的id
            if (string.IsNullOrEmpty((ParamsBody.cd_id).ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{cd_id}");
            }
        }

        /// <summary>
        /// 根据参数查询指定的试卷
        /// </summary>
        /// <returns></returns>
        private string PaperList()
        {
            string re = "";
            string user_id = ParamsBody.user_id.ToString();
            string compet_id = ParamsBody.compet_id.ToString();
            // Unlike the other two parameters, cd_id is assigned without ToString, so it depends
            // on the dynamic value converting to string.
            string cd_id = ParamsBody.cd_id;
            long competId = 0;
            long cdId = 0;
            // The non-short-circuit | runs both TryParse calls; if either id is not numeric (for
            // example "12a"), error 202 is raised.
            if (!long.TryParse(compet_id, out competId) | !long.TryParse(cd_id, out cdId))
            {
                ThrowException(202, "获取试题失败!");
            }
            // Doubling single quotes lets the user id sit inside the quoted SQL literal below; for
            // example, O'Neil becomes O''Neil.
            string safeUserId = (user_id ?? "").Replace("'", "''");
            //检测此用户是否已参加过考试，如果参加过，则再次查找时，会返回上次保存的答案
            List<compet_details_users> list_cdu = _bCompetDetailsUsers.GetModelList("score>=0 and compet_id=" + competId + " and cd_id=" + cdId + " and user_id='" + safeUserId + "'");
            JObject data = new JObject();
            if (list_cdu.Count > 0)//此用户已参加过考试
            {
                compet_details_users cdu = list_cdu[0];
                // The paper is rebuilt from the paper id stored on the user's record.
                List<paper_details> list_detail = new JaltaNex.BLL.paper_details().GetModelList("paper_id=" + cdu.paper_id);//此试卷下的详情
                JArray arr = new JArray();

                foreach (paper_details detail in list_detail)
                {
                    questions q = new JaltaNex.BLL.questions().GetModel(Convert.ToInt64(detail.question_id));//问题详情
                    // Only the first option row is read, and its option text must be a JSON array
                    // for JArray.Parse.
                    List<question_option> list_option = new JaltaNex.BLL.question_option().GetModelList("question_id=" + q.question_id);//问题选择项
                    arr.Add(
                        new JObject(
                            new JProperty("question_id", q.question_id),//问题ID
                            new JProperty("question", q.question),//问题
                            new JProperty("option", JArray.Parse(list_option[0].option)),//选择项列表
                            new JProperty("myoption", detail.my_answer) //答案
                            )
                        );
                }
                //搭建返回的数据对象
                data.Add(new JProperty("used_time", GetMinuteForSecond(cdu.used_time)));//用时
                // Score and rank come straight from the stored record.
                data.Add(new JProperty("score", cdu.score));//分值
                data.Add(new JProperty("rank", cdu.rank));//排名
                data.Add(new JProperty("qlist", arr));//试卷列表

                re = new JObject(
                    new JProperty("head", new JObject(new JProperty("code", "200"), new JProperty("msg", "恭喜，获取试卷成功！"), new JProperty("version", Version))),
                    new JProperty("param", data)
                    ).ToString();
            }
            else
            {
                // With no scored record, the caller gets the same error 202 as for bad ids.
                ThrowException(202, "获取试题失败!");
            }


            return re;
        }
        #endregion
    }
}
