/*
 * Admin endpoints for quiz questions. They serve the add, edit, list, count and log pages, and
 * return JSON strings for dropdowns, audit changes, deletes and an action log. The add and edit
 * posts copy form fields into a questions model. They then pack up to four answer choices into a
 * JSON array string, kept in a separate question_option row tied to the question by question_id.
 * When the session holds admin info, each add, edit and delete also writes a question_log row.
 * Deletes remove the option row first and the question row only after that succeeds. Status
 * strings differ by action: "0" means success for the deletes and bulk audit, but "1" means
 * success for SetAuditStatic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using JaltaNex.Model;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JaltaNex.Common;

namespace JaltaNex.Web.Controllers.Admin.Content
{
    /// <summary>
    /// 问题相关部分
    /// </summary>
    public class QuestionsController : Controller
    {
        /// <summary>
        /// Shared business object used by the main lookups and saves; several actions still create
        /// their own BLL.questions instances.
        /// </summary>
        private readonly JaltaNex.BLL.questions _questions = new JaltaNex.BLL.questions();

        /// <summary>
        /// 添加or修改问题页
        /// </summary>
        /// <param name="quId"></param>
        /// <returns></returns>
        public ActionResult Index(long quId)
        {
            questions model = new questions();
            // A quId of zero or below keeps the blank model, so the same page serves both adding
            // and editing.
            if (quId > 0)
            {
                model = _questions.GetModel(quId);
                if (model == null)
                {
                    return HttpNotFound();
                }
            }
            // Takes the first option row for the question. When none exists, a placeholder with
            // "[]" is used so the view always gets a parseable option array, and optionId is then
            // that placeholder's default id.
            question_option questionOp = new BLL.question_option().GetModelList("question_id=" + model.question_id).FirstOrDefault() ?? new question_option { option = "[]" };

            ViewBag.option = questionOp.option;
            ViewBag.optionId = questionOp.id;
            return View(model);
           
        }

        /// <summary>
        /// 统计主页
        /// </summary>
        /// <returns></returns>
        public ActionResult Count()
        {

            return View();
        }

        /// <summary>
        /// 题目添加
        /// </summary>
        /// <returns></returns>
        public ActionResult Add()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Add(FormCollection fc)
        {
            questions model = new questions();
            model.question = fc["txt_question"];
            // Formatting to seconds and parsing back drops sub-second precision, e.g. 10:15:07.842
            // is stored as 10:15:07; add_time, issue_time and update_time are all set this way.
            model.add_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            model.category_id = "tiku";
            // int.Parse throws if the field is missing or not numeric, so the request fails before
            // anything is saved; the same holds for the other numeric fields.
            model.type_id = int.Parse(fc["sel_type"]);
            model.hits = 0;
            model.read_level = int.Parse(fc["sel_read_level"]);
            model.issue_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // An empty question stores a single space as its letter; otherwise the first character
            // goes through Utils.GetPinyinCode and is uppercased.
            if (model.question.Length == 0)
            {
                model.letter = " ";
            }
            else
            {
                model.letter = Utils.GetPinyinCode(model.question.Substring(0, 1), true).ToUpper();
            }
            model.score = int.Parse(fc["txt_score"]);
            model.link_url = fc["txt_link_url"];
            model.tags = fc["txt_tags"];
            model.price = decimal.Parse(fc["txt_price"]);
            model.star_level = int.Parse(fc["sel_star_level"]);
            model.update_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // New questions always start as Unsubmitted, whatever the form sends.
            model.status = (int)Common.Enums.StatusEnum.Unsubmitted;
            model.type_enum = fc["sel_type_enum"];

            question_option questionOp = new question_option();
            string rightOption = fc["question_options"];
            string value = "no";
            // Builds the options JSON by hand, one object per non-empty txt_options_N, each
            // keeping its slot number as key. For example, with choices 1 and 3 filled and
            // question_options "3", the result is
            // [{"key":1,"value":"A","isright":"no"},{"key":3,"value":"C","isright":"yes"}].
            string optionvalue = "[";
            if (!string.IsNullOrEmpty(fc["txt_options_1"]))
            {
                value = rightOption == "1" ? "yes" : "no";
                // JavaScriptStringEncode escapes quotes and backslashes in the choice text so the
                // hand-built string still parses as JSON.
                optionvalue += "{\"key\":1,\"value\":\"" + HttpUtility.JavaScriptStringEncode(fc["txt_options_1"]) + "\",\"isright\":\"" + value + "\"},";
            }
            if (!string.IsNullOrEmpty(fc["txt_options_2"]))
            {
                value = rightOption == "2" ? "yes" : "no";
                optionvalue += "{\"key\":2,\"value\":\"" + HttpUtility.JavaScriptStringEncode(fc["txt_options_2"]) + "\",\"isright\":\"" + value + "\"},";
            }
            if (!string.IsNullOrEmpty(fc["txt_options_3"]))
            {
                value = rightOption == "3" ? "yes" : "no";
                optionvalue += "{\"key\":3,\"value\":\"" + HttpUtility.JavaScriptStringEncode(fc["txt_options_3"]) + "\",\"isright\":\"" + value + "\"},";
            }
            if (!string.IsNullOrEmpty(fc["txt_options_4"]))
            {
                value = rightOption == "4" ? "yes" : "no";
                optionvalue += "{\"key\":4,\"value\":\"" + HttpUtility.JavaScriptStringEncode(fc["txt_options_4"]) + "\",\"isright\":\"" + value + "\"},";
            }

            // Removes the comma left after the last object; with no choices filled, the result is
            // "[]".
            optionvalue=optionvalue.Trim(',');
            optionvalue += "]";
            questionOp.option = optionvalue;


            // Add returns the new question's id, and the option row is written only when that id
            // is positive; the log below is written either way, using the same returned id.
            var questionId = _questions.Add(model);
            if (questionId>0)
            {
                questionOp.question_id = questionId;
                new BLL.question_option().Add(questionOp);
            }
            //插入log表
            Dictionary<string, object> userItem = Session["SessionManagerInfo"] as Dictionary<string, object>;
            // The as cast yields null when the session entry is absent or of another type, and
            // logging is then skipped; when present, the AdminId and OrgId keys must both exist or
            // the indexer throws.
            if (userItem != null)
            {
                question_log questionLog = new question_log
                {
                    action = Common.Enums.ActionEnum.Add.ToString(),
                    add_time = DateTime.Now,
                    question_id = questionId.ToString(),
                    description = userItem["AdminId"].ToString() + "添加了" + model.question,
                    user_id=userItem["AdminId"].ToString(),
                    group_id= userItem["OrgId"].ToString()
                };
                new BLL.question_log().Add(questionLog);
            }
                // Redirects to the list whether or not the inserts succeeded.
                return RedirectToAction("List");
        }

        /// <summary>
        /// 问题列表
        /// </summary>
        /// <returns></returns>
        public ActionResult List()
        {
            
            return View();
        }

        /// <summary>
        /// 获取问题数据
        /// </summary>
        /// <returns></returns>
        public string QquestionsData()
        {
            try
            {
                DataTable distTable;
                DataSet ds;
                // Only the first table of the returned DataSet is sent, converted by the ToJson
                // extension with a text/json content type.
                ds = _questions.GetQuestionList("");
                distTable = ds.Tables[0];

                Response.ContentType = "text/json";
                return distTable.ToJson();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        
        }

        /// <summary>
        /// 问题编辑
        /// </summary>
        /// <param name="quId"></param>
        /// <returns></returns>
        public ActionResult Eidts(long quId)
        {
            questions model = new questions();
            if (quId > 0)
            {
                model = _questions.GetModel(quId);
                if (model == null)
                {
                    return HttpNotFound();
                }
            }
            // Same option lookup and placeholder as the Index page.
            question_option questionOp = new BLL.question_option().GetModelList("question_id=" + model.question_id).FirstOrDefault() ?? new question_option { option = "[]" };

            ViewBag.option = questionOp.option;
            ViewBag.optionId = questionOp.id;
            return View(model);
        }

        [HttpPost]
        public ActionResult Eidts(FormCollection fc, questions questions)
        {
            // The model-bound questions object is then overwritten field by field from the form,
            // whose field names here match the model rather than the txt_ and sel_ names used by
            // Add.
            questions.question = fc["question"];
            questions.category_id = "tiku";
            questions.type_id = int.Parse(fc["type_id"]);
            questions.read_level = int.Parse(fc["read_level"]);
            if (questions.question.Length == 0)
            {
                // Unlike Add, an empty question stores an empty letter instead of a space.
                questions.letter = "";
            }
            else
            {
                questions.letter = Utils.GetPinyinCode(questions.question.Substring(0, 1), true).ToUpper();
            }
            questions.score = int.Parse(fc["score"]);
            questions.link_url = fc["link_url"];
            questions.tags = fc["tags"];
            questions.price = decimal.Parse(fc["price"]);
            questions.star_level = int.Parse(fc["star_level"]);
            questions.update_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // Every edit resets the status to Unsubmitted, so an edited question must be audited
            // again.
            questions.status = (int)Common.Enums.StatusEnum.Unsubmitted;
            questions.type_enum= fc["type_enum"];
            // question_id comes from the posted form; long.Parse throws if it is absent.
            questions.question_id = long.Parse(fc["question_id"]);

            string rightOption = fc["question_options"];
            string value = "no";
            string optionvalue = "[";
            if (!string.IsNullOrEmpty(fc["txt_options_1"]))
            {
                value = rightOption == "1" ? "yes" : "no";
                optionvalue += "{\"key\":1,\"value\":\"" + HttpUtility.JavaScriptStringEncode(fc["txt_options_1"]) + "\",\"isright\":\"" + value + "\"},";
            }
            if (!string.IsNullOrEmpty(fc["txt_options_2"]))
            {
                value = rightOption == "2" ? "yes" : "no";
                optionvalue += "{\"key\":2,\"value\":\"" + HttpUtility.JavaScriptStringEncode(fc["txt_options_2"]) + "\",\"isright\":\"" + value + "\"},";
            }
            if (!string.IsNullOrEmpty(fc["txt_options_3"]))
            {
                value = rightOption == "3" ? "yes" : "no";
                optionvalue += "{\"key\":3,\"value\":\"" + HttpUtility.JavaScriptStringEncode(fc["txt_options_3"]) + "\",\"isright\":\"" + value + "\"},";
            }
            if (!string.IsNullOrEmpty(fc["txt_options_4"]))
            {
                value = rightOption == "4" ? "yes" : "no";
                optionvalue += "{\"key\":4,\"value\":\"" + HttpUtility.JavaScriptStringEncode(fc["txt_options_4"]) + "\",\"isright\":\"" + value + "\"},";
            }

            optionvalue = optionvalue.Trim(',');
            optionvalue += "]";

            // The option row is overwritten only when the question update reports success; the
            // opid form field supplies the id of the option row to replace.
            if (_questions.Update(questions))
            {   
                question_option questionOp = new question_option();
                questionOp.id = long.Parse(fc["opid"]);
                questionOp.option = optionvalue;
                questionOp.question_id = questions.question_id;
                new BLL.question_option().Update(questionOp);

            }

            //插入log表
            Dictionary<string, object> userItem = Session["SessionManagerInfo"] as Dictionary<string, object>;
            if (userItem != null)
            {
                question_log questionLog = new question_log
                {
                    action = Common.Enums.ActionEnum.Update.ToString(),
                    add_time = DateTime.Now,
                    question_id=questions.question_id.ToString(),
                    description = userItem["AdminId"].ToString() + "编辑了" + questions.question,
                    user_id = userItem["AdminId"].ToString(),
                    group_id = userItem["OrgId"].ToString()
                };
                new BLL.question_log().Add(questionLog);
            }

            return RedirectToAction("List");
        }

        /// <summary>
        /// 问题删除
        /// </summary>
        /// <param name="quId"></param>
        /// <returns></returns>
        [HttpPost]
        public string Delete(long quId)
        {
            // Only the first option row for the question is used; if there is none, indexing [0]
            // throws before anything is logged or deleted.
            long optionId = new BLL.question_option().GetModelList(" question_id=" + quId + "")[0].id;
            /*插入log*/
            Dictionary<string, object> userItem = Session["SessionManagerInfo"] as Dictionary<string, object>;
            // The log entry is written before either delete runs, so it is recorded even when
            // deletion then fails.
            if (userItem != null)
            {
                question_log questionLog = new question_log
                {
                    action = Common.Enums.ActionEnum.Delete.ToString(),
                    add_time = DateTime.Now,
                    question_id = quId.ToString(),
                    description = userItem["AdminId"].ToString() + "删除了问题" + quId,
                    user_id = userItem["AdminId"].ToString(),
                    group_id = userItem["OrgId"].ToString()
                };
                new BLL.question_log().Add(questionLog);
            }

            // The option row is removed first and the question only after that returns true. "0"
            // means both deletes succeeded; "1" covers either failing, and when only the question
            // delete fails the option row is already gone.
            if (new BLL.question_option().Delete(optionId)) {
                if (_questions.Delete(quId)) {
                    return "0";
                }
                else {
                    return "1";
                }
            }
            else {
                return "1";
            }
              
        }

        /// <summary>
        /// 问题批量删除
        /// </summary>
        /// <param name="guIds"></param>
        /// <returns></returns>
        [HttpPost]
        public string DeleteList(string guIds)
        {
            // guIds is a comma-separated id list; for example ",5,7," is trimmed to "5,7" and
            // split into ["5","7"].
            string[] stsArray = guIds.Trim(',').Split(',');
            // b starts true and is ANDed with each option delete, so one failure makes it false
            // while the loop still deletes the remaining option rows.
            bool b = true;
            for (int i = 0; i <= stsArray.Length-1; i++) {
                long optionId = new BLL.question_option().GetModelList(" question_id=" + long.Parse(stsArray[i]) + "")[0].id;
                /*插入log*/
                Dictionary<string, object> userItem = Session["SessionManagerInfo"] as Dictionary<string, object>;
                if (userItem != null)
                {
                    question_log questionLog = new question_log
                    {
                        action = Common.Enums.ActionEnum.Delete.ToString(),
                        add_time = DateTime.Now,
                        question_id = stsArray[i],
                        description = userItem["AdminId"].ToString() + "删除了问题" + stsArray[i],
                        user_id = userItem["AdminId"].ToString(),
                        group_id = userItem["OrgId"].ToString()
                    };
                    new BLL.question_log().Add(questionLog);
                }
                b &= new BLL.question_option().Delete(optionId);
            }
            if (b)
            {
                // The question rows are deleted in one call with the trimmed id list, and only
                // when every option delete succeeded.
                if (_questions.DeleteList(guIds.Trim(',')))
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
            else {
                return "1";
            }
        }

        /// <summary>
        /// 题目类型
        /// </summary>
        /// <returns></returns>
        public string ProblemType()
        {
            JArray jsonArray = new JArray();
            // Each ProblemTypeEnum member becomes {text: its Description(), value: its member
            // name}, so the value posted back as type_enum is the name, not the number.
            foreach (Common.Enums.ProblemTypeEnum enums in Enum.GetValues(typeof(Common.Enums.ProblemTypeEnum)))
            {
                jsonArray.Add(new JObject(
                   new JProperty("text", enums.Description()),
                   new JProperty("value", enums.ToString())
               ));
            }
            return jsonArray.ToString();
        }

        /// <summary>
        /// 题目难度
        /// </summary>
        /// <returns></returns>
        public string ProblemDifficulty()
        {
            JArray jsonArray = new JArray();
            // Difficulty entries use the member name as text and its integer value as value.
            foreach (Common.Enums.DifficultyEnum enums in Enum.GetValues(typeof(Common.Enums.DifficultyEnum)))
            {
                jsonArray.Add(new JObject(
                   new JProperty("text", enums.ToString()),
                   new JProperty("value", (int)enums)
               ));
            }
            return jsonArray.ToString();
        }

        /// <summary>
        /// 问题类型
        /// </summary>
        /// <returns></returns>
        public string GetQuestionsList()
        {
            JArray jsonArray = new JArray();
            // Lists only types in the 'tiku' category, the same category Add and Eidts assign to
            // every question.
            List<types> list = new BLL.types().GetModelList(" category_id='tiku' ");
            foreach (types enums in list)
            {
                jsonArray.Add(new JObject(
                   new JProperty("text",enums.title),
                   new JProperty("value", enums.type_id)
               ));
            }
            Response.ContentType = "text/json";
            return jsonArray.ToString();
        }

        /// <summary>
        /// 审核状态
        /// </summary>
        /// <returns></returns>
        public string AuditStatic()
        {
            JArray jsonArray = new JArray();
            foreach (Common.Enums.StatusEnum enums in Enum.GetValues(typeof(Common.Enums.StatusEnum)))
            {
                // Only the Published and Unpublished members, matched by name, are offered, each
                // with its integer value.
                if (enums.ToString() == "Published" || enums.ToString() == "Unpublished")
                {
                    jsonArray.Add(new JObject(
                       new JProperty("text", enums.Description()),
                       new JProperty("value", (int)enums)
                   ));
                }
            }
            return jsonArray.ToString();
        }

        /// <summary>
        /// 设置审核状态
        /// </summary>
        /// <param name="question_id"></param>
        /// <returns></returns>
        [HttpPost]
        public string SetAuditStatic(string question_id,string txt_audit)
        {
            // txt_audit must be an integer status value. Unlike the delete endpoints, "1" here
            // means the update succeeded and "0" that it failed.
            questions model = new BLL.questions().GetModel(long.Parse(question_id));
            model.status = int.Parse(txt_audit);
            if(new BLL.questions().Update(model)){
                return "1";
            }
            return "0";
        }

        /// <summary>
        /// 批量审核
        /// </summary>
        /// <param name="guIds"></param>
        /// <returns></returns>
        [HttpPost]
        public string AuditList(string guIds)
        {
            string[] stsArray = guIds.Trim(',').Split(',');
            // b is overwritten by each update of a question that was found, so it ends as the
            // result of the last such update; ids with no matching question leave it unchanged.
            bool b = false;
            for (int i = 0; i <= stsArray.Length - 1; i++)
            {
                questions questionmodel = new BLL.questions().GetModel(long.Parse(stsArray[i]));
                if (questionmodel != null)
                {
                    // Each found question is set to Examined one by one before the bulk
                    // _questions.AuditList call runs on the same id list.
                    questionmodel.status = (int)Common.Enums.StatusEnum.Examined;
                    b = new BLL.questions().Update(questionmodel);
                }
            }
            if (b)
            {
                // "0" is returned only when the per-question updates ended true and the bulk call
                // also succeeded.
                if (_questions.AuditList(guIds.Trim(',')))
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
            else
            {
                return "1";
            }
        }

        /// <summary>
        /// 日志主页
        /// </summary>
        /// <returns></returns>
        public ActionResult Log()
        {
            return View();
        }

        /// <summary>
        /// 获取日志列表
        /// </summary>
        /// <returns></returns>
        public JsonResult GetLogList()
        {
            List<question_log> list = new BLL.question_log().GetModelList("");
            foreach (var item in list)
            {
                // Stored actions hold ActionEnum member names, as written by the add, edit and
                // delete actions, and are swapped for their Description() text for display;
                // Enum.Parse throws on any name not in the enum.
                item.action = ((Common.Enums.ActionEnum)Enum.Parse(typeof(Common.Enums.ActionEnum), item.action)).Description();

            }
            // AllowGet is required for MVC to return JSON to a GET request.
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 删除一条日志
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        public int Deletelog(int id)
        {
            // Returns 1 when the log row was deleted and 0 otherwise.
            Int32 returnresult = 0;
            if (new BLL.question_log().Delete(id))
            {
                returnresult = 1;
                return returnresult;
            }
            else
            {
                return returnresult;
            }
        }

        /// <summary>
        /// 删除日志列表
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string DeleteAllLog(string ids)
        {
            // Each piece is parsed with long.Parse, so a non-numeric id throws partway through,
            // after earlier ids have already been deleted.
            string[] arr = Utils.SplitString(ids, ",");
            int delCount = 0;
            if (arr.Length > 0)
            {
                foreach (var item in arr)
                {
                    long thisId = long.Parse(item);
                    if (new BLL.question_log().Delete(thisId))
                    {
                        delCount++;
                    }
                }
            }
            // Success holds a count rather than a flag; for ids "3,4" with one delete failing, the
            // result is {"Success": 1}.
            JObject jo = new JObject(new JProperty("Success", delCount));
            return jo.ToString();
        }
    }
}
