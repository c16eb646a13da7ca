/*
 * Builds the JSON response for a question-list request. It reads the competition id, exam type,
 * user id and dash-separated tags from the request body, loads the matching competition detail and
 * draws a random set of status-6 questions for it. Questions on the user's earlier papers are
 * excluded unless the tags equal one specific value. If too few questions match, it tops up from
 * questions with any tag. The competition settings and the question list are wrapped in a
 * head/param envelope, and ThrowException is called with code 202 when no competition detail
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json.Linq;

namespace JaltaNex.Web.Controllers.API
{
    public partial class ExamController : CustomApiController
    {
       private string ExamList()
       {
           string result = "";

           string compet_id = ParamsBody.compet_id.ToString(), exam_type = ParamsBody.exam_type.ToString(), user_id = ParamsBody.user_id.ToString(), tags = ParamsBody.tags.ToString();

           long competId;
           // A failed parse leaves competId at 0, so a non-numeric id such as "abc" is written
           // into the filter as the number 0.
           long.TryParse(compet_id, out competId);
           compet_id = competId.ToString();

           List<compet_details> modelList =
               _bCompetDetails.GetModelList(" compet_id=" + compet_id + " and exam_type='" + exam_type.Replace("'", "''") + "'");

           if (modelList.Count > 0)
           {
               // Only the first matching detail row supplies the settings and the question amount.
               compet_details model = modelList[0];

               List<compet_details_users> cdu =
                   _bCompetDetailsUsers.GetModelList(" compet_id=" + compet_id + " and user_id='" + user_id.Replace("'", "''") + "'");

               
               string where = "";
               if (!string.IsNullOrEmpty(tags))
               {
                   string tag = "";
                   // Tags "a-b" become "'a','b'", giving the filter tags in ('a','b'), with any
                   // single quotes doubled.
                   foreach (string s in tags.Split('-'))
                   {
                       tag += "'" + s.Replace("'", "''") + "',";
                   }
                   where = " tags in (" + tag.TrimEnd(',') + ")";

               }
               else
               {
                   where = " 1=1 ";
               }

               string done = "";
               //判断如果该用户有试卷，以前做过的试题不再做；
               if (cdu.Count > 0)
               {
                   // Ids are joined with a trailing comma, for example "3,8,", which is trimmed
                   // before the IN list is built.
                   string paper_ids = cdu.Aggregate("", (current, cdu1) => current + (cdu1.paper_id + ","));

                  BLL.paper_details pdDal = new BLL.paper_details();
                  List<paper_details> pdList= pdDal.GetModelList(" paper_id in (" + paper_ids.TrimEnd(',') + ")");

                  string question_ids = pdList.Aggregate("", (current, pd) => current + (pd.question_id + ",")); 

                   // question_ids ends with a comma, so the appended 0 closes the list, as in
                   // "12,15,0", and also keeps the list valid when no ids were found.
                   if (tags != "东莞图书馆")
                   {
                       //这里为了大赛方便 修改的 一种后门方式 所以在这里做硬编码 该标签的比赛，可以修改之前做过的题目
                       done = " and q.question_id not in (" + question_ids + "0)";
                       where += done;
                   }


               }

               BLL.questions questionsBll = new BLL.questions();
               // A null question_amount is passed as 0. The NEWID() ordering gives a random order
               // on SQL Server.
               DataTable questions = questionsBll.GetListOfQuestionsAndAnswer(model.question_amount ?? 0, " status=6 and " + where, " NEWID()").Tables[0];

               int rows = questions.Rows.Count;

               // With a null question_amount this lifted comparison is false, so no top-up runs.
               if (rows < model.question_amount)
               {
                   BLL.questions topUpBll = new BLL.questions();
                   string picked = questions.Rows.Cast<DataRow>().Aggregate("", (current, dr) => current + (dr["question_id"] + ","));
                   // The top-up drops the tag filter but keeps the earlier-paper exclusion and
                   // skips ids already picked. For example, with an amount of 10 and 7 rows found,
                   // it asks for 3 more.
                   DataTable topUpQuestions = topUpBll.GetListOfQuestionsAndAnswer(System.Convert.ToInt32(modelList[0].question_amount) - (questions.Rows.Count), " status=6 " + done + " and q.question_id not in (" + picked + "0)", " NEWID()").Tables[0];
                   foreach (DataRow dataRow in topUpQuestions.Rows)
                   {
                       questions.ImportRow(dataRow);
                   }
               }

               JArray docs = new JArray();
               

               foreach (DataRow dr in questions.Rows)
               {
                   // The option column must hold a JSON array text, or JArray.Parse throws.
                   docs.Add(new JObject()
                       {
                           {"question_id",dr["question_id"].ToString()},
                           {"question",dr["question"].ToString()},
                           {"option",JArray.Parse(dr["option"].ToString())}
                       });
               }

               JObject jbody = new JObject();

               jbody.Add(new JProperty("cd_id", model.cd_id));
               jbody.Add(new JProperty("category_id", model.category_id));
               jbody.Add(new JProperty("compet_id", model.compet_id));
               jbody.Add(new JProperty("type_id", model.type_id));
               jbody.Add(new JProperty("unit", model.unit));
               jbody.Add(new JProperty("quantity", model.quantity));
               jbody.Add(new JProperty("question_amount", model.question_amount));
               jbody.Add(new JProperty("test_time", model.test_time));
               jbody.Add(new JProperty("qlist", docs));

         

               result = new JObject
                   {
                       new JProperty("head", new JObject
                           {
                               new JProperty("code", "200"),
                               new JProperty("msg", "恭喜，获取试题成功！"),
                               new JProperty("version", Version)
                           }),
                       new JProperty("param",jbody )
                   }.ToString();
           }else
           {
               ThrowException(202, "获取试题失败!");
           }
           

            // On the 202 path, result is still the empty string here.
            return result;
       }

       
    }
}
