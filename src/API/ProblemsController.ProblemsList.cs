/*
 * Builds and runs a filtered query for published exercise questions from the JSON request body,
 * then returns the matching rows as a JSON string. GetListOfProblems reads optional fields from
 * ParamsBody and appends one SQL condition for each non-empty field to a shared filter string. It
 * passes that filter, a row count and a sort order to bll.GetListOfQuestionsAndAnswer, then maps
 * each returned row into a JSON object inside a head/param envelope.
 */
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Common.Enums;
using JaltaNex.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;

namespace JaltaNex.Web.Controllers.API
{
    public partial class ProblemsController : CustomApiController
    {
        /// <summary>
        /// 获取问题列表信息
        /// </summary>
        /// <returns></returns>
        private string GetListOfProblems()
        {
            // Missing fields fall back to 0 or an empty string, so their ToString() is empty and
            // the IsNullOrEmpty checks below skip those conditions.
            dynamic count = ParamsBody.count ?? 0;
            dynamic types = ParamsBody.types ?? "";
            dynamic type_enum = ParamsBody.type_enum ?? "";
            dynamic question = ParamsBody.question ?? "";
            dynamic tags = ParamsBody.tags ?? "";
            dynamic letter = ParamsBody.letter ?? "";
            dynamic read_level = ParamsBody.read_level ?? "";
            dynamic status = ParamsBody.status ?? "";
            dynamic issue_time1 = ParamsBody.issue_time1 ?? "";
            dynamic issue_time2 = ParamsBody.issue_time2 ?? "";
            dynamic is_random = ParamsBody.is_random;

            //条件
            StringBuilder filter = new StringBuilder();
            // Every filter starts with this clause, so the filter is never empty even when no
            // optional field is sent, and each clause ends in " and ".
            filter.Append(string.Format(" exercises = 1 and status={0} and ", (int)StatusEnum.Published));
            if (!string.IsNullOrEmpty(types.ToString()))
                filter.Append(string.Format(" [type_id] in ({0}) and ", Regex.Replace(types.ToString(), "[^0-9,]", "")));
            if (!string.IsNullOrEmpty(type_enum.ToString()))
                filter.Append(string.Format(" [type_enum] = '{0}' and ", type_enum.ToString().Replace("'", "''")));
            if (!string.IsNullOrEmpty(question.ToString()))
                filter.Append(string.Format(" [question] like '%{0}%' and ", question.ToString().Replace("'", "''")));
            if (!string.IsNullOrEmpty(tags.ToString()))
            {
                // Each comma-separated tag becomes its own LIKE term, and the terms are joined
                // with OR. For example, "a,b" gives ([tags] like '%a%' or [tags] like '%b%'), so a
                // row matches if it has any one of the tags.
                string[] ListTags = Utils.SplitString(tags.ToString(), ",");
                string filterTags = string.Empty;
                foreach (string t in ListTags)
                {
                    filterTags += string.Format(" [tags] like '%{0}%' or ", t.Replace("'", "''"));
                }
                filter.Append(string.Format(" ({0}) and ", Utils.DelLastChar(filterTags, " or ")));
            }
            if (!string.IsNullOrEmpty(letter.ToString()))
            {
                // Each letter is quoted and joined with commas. For example, "A,B" gives [letter]
                // in ('A','B').
                string[] ListLetter = Utils.SplitString(letter.ToString(), ",");
                string filterTags = string.Empty;
                foreach (string t in ListLetter)
                {
                    filterTags += string.Format("'{0}',", t.Replace("'", "''"));
                }
                filter.Append(string.Format(" [letter] in ({0}) and ", Utils.DelLastComma(filterTags)));
            }

            // Digits are kept and everything else is removed, so "2x" becomes 2.
            if (!string.IsNullOrEmpty(read_level.ToString()))
                filter.Append(string.Format(" [read_level] = {0} and ", Regex.Replace(read_level.ToString(), "[^0-9]", "")));
            if (!string.IsNullOrEmpty(status.ToString()))
                filter.Append(string.Format(" [status] = {0} and ", Regex.Replace(status.ToString(), "[^0-9]", "")));
            // The two issue_time bounds are inclusive and can be used together or one at a time.
            if (!string.IsNullOrEmpty(issue_time1.ToString()))
                filter.Append(string.Format(" [issue_time] >= '{0}' and ", issue_time1.ToString().Replace("'", "''")));
            if (!string.IsNullOrEmpty(issue_time2.ToString()))
                filter.Append(string.Format(" [issue_time] <= '{0}' and ", issue_time2.ToString().Replace("'", "''")));

            // Any value other than "true" gives newest-first order. NEWID() returns the rows in
            // random order on SQL Server.
            string sort = is_random == "true" ? "NEWID()" : "issue_time desc";
            // The trailing " and " left by the last clause is trimmed off the filter. The count
            // field must convert to an integer, or Convert.ToInt32 throws.
            DataTable dt = bll.GetListOfQuestionsAndAnswer(Convert.ToInt32(count.ToString()), Utils.DelLastChar(filter.ToString(), " and "), sort).Tables[0];

            JArray json = new JArray();
            foreach (DataRow row in dt.Rows)
            {
                // Each row becomes one object of string fields plus enum description titles. The
                // option column must hold JSON array text, because JArray.Parse throws on any
                // other text.
                json.Add(new JObject(
                            new JProperty("question_id", row["question_id"].ToString()),
                            new JProperty("category_id", row["category_id"].ToString()),
                            new JProperty("type_id", row["type_id"].ToString()),
                            new JProperty("type_enum", row["type_enum"].ToString()),
                            new JProperty("type_enum_title", ExpandMethod.ToEnum<ProblemTypeEnum>(row["type_enum"].ToString()).Description()),
                            new JProperty("question", row["question"].ToString()),
                            new JProperty("link_url", row["link_url"].ToString()),
                            new JProperty("tags", row["tags"].ToString()),
                            new JProperty("letter", row["letter"].ToString()),
                            new JProperty("read_level", row["read_level"].ToString()),
                            new JProperty("hits", row["hits"].ToString()),
                            new JProperty("price", row["price"].ToString()),
                            new JProperty("star_level", row["star_level"].ToString()),
                            new JProperty("status", row["status"].ToString()),
                            new JProperty("status_title", ExpandMethod.ToEnum<StatusEnum>(row["status"].ToString()).Description()),
                            new JProperty("score", row["score"].ToString()),
                            new JProperty("issue_time", row["issue_time"].ToString()),
                            new JProperty("add_time", row["add_time"].ToString()),
                            new JProperty("update_time", row["update_time"].ToString()),
                            new JProperty("catagory_title", row["catagory_title"].ToString()),
                            new JProperty("type_title", row["type_title"].ToString()),
                            new JProperty("option", JArray.Parse(row["option"].ToString()))
                    ));
            }

            // The count in param is the number of rows actually returned, which can be lower than
            // the count requested.
            JObject jsonObj = new JObject(
                            new JProperty("head", new JObject(
                                new JProperty("code", "200"),
                                new JProperty("msg", "获取数据成功！"),
                                new JProperty("version", Version)
                                )), new JProperty("param", new JObject(
                                new JProperty("count", dt.Rows.Count),
                                new JProperty("data", json))));

            return jsonObj.ToString();
        }

    }
}
