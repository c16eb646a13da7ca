/*
 * Builds a filtered, sorted list of uploaded files and returns it as a JSON string. GetListOfFiles
 * reads filter values from ParamsBody and turns each non-empty one into a quoted SQL condition,
 * with quotes escaped by EscapeSqlLiteral. It passes the joined conditions and an order clause to
 * the files business layer. For each file found it resolves the owner by id or by mobile phone,
 * and keeps only files that have a compet_details_users row. Kept files go into a JArray inside a
 * head/param envelope.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JaltaNex.Model;
using JaltaNex.BLL;
using JaltaNex.Common;
using System.Data.SqlTypes;
using System.Data.SqlClient;


namespace JaltaNex.Web.Controllers.API
{
    public partial class ProblemsController : CustomApiController
    {
        private string GetListOfFiles()
        {
            // compet_id and cd_id stay dynamic and are tested through ToString(), while the other
            // parameters are read as strings.
            dynamic compet_id = ParamsBody.compet_id;
            dynamic cd_id = ParamsBody.cd_id;
            string name = ParamsBody.name;
            string user_id = ParamsBody.user_id;
            string hits = ParamsBody.hits;
            string add_time = ParamsBody.add_time;
            // Each condition ends in " and " so the next one can be appended. Before the query
            // runs, the text goes through Utils.DelLastChar with " and ", and the order clause is
            // added after it.
            StringBuilder strSql = new StringBuilder();
            if (!string.IsNullOrEmpty(compet_id.ToString()))
            {
                strSql.Append(" compet_id='" + EscapeSqlLiteral(compet_id.ToString()) + "' and ");
            }
            if (!string.IsNullOrEmpty(cd_id.ToString()))
            {
                strSql.Append(" cd_id='" + EscapeSqlLiteral(cd_id.ToString()) + "' and ");
            }
            if (!string.IsNullOrEmpty(name))
            {
                // The name filter is a substring match, so "demo" becomes name like '%demo%'.
                strSql.Append(" name like '%" + EscapeSqlLiteral(name) + "%' and ");
            }
            if (!string.IsNullOrEmpty(user_id))
            {
                // The pattern is not anchored, so any value containing an 11-digit run starting
                // 13, 14, 15, 17 or 18 (optionally after a 0) counts as a phone number, for
                // example "13812345678". If no user has that mobile_phone, id stays "" and the
                // condition becomes user_id=''.
                if (System.Text.RegularExpressions.Regex.IsMatch(user_id, "0?(13|14|15|17|18)[0-9]{9}"))
                {
                    string id = "";
                    DataTable dt = new JaltaNex.BLL.users().GetList(" mobile_phone='" + EscapeSqlLiteral(user_id) + "'").Tables[0];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        id = dt.Rows[0]["user_id"].ToString();
                    }
                    strSql.Append(" user_id='" + EscapeSqlLiteral(id) + "'  and ");
                }
                else
                {
                    strSql.Append(" user_id='" + EscapeSqlLiteral(user_id) + "'  and ");
                }
            }
            // add_time selects a window in hours: "1" gives 24, "2" gives 72, "3" gives 168, "4"
            // gives 720 and "5" gives 2160. Any other value adds no time condition.
            switch (add_time)
            {
                case "1":
                    strSql.Append(" DATEDIFF(HOUR,add_time,GETDATE())<=24*1 and ");
                    break;
                case "2":
                    strSql.Append(" DATEDIFF(HOUR,add_time,GETDATE())<=24*3 and ");
                    break;
                case "3":
                    strSql.Append(" DATEDIFF(HOUR,add_time,GETDATE())<=24*7 and ");
                    break;
                case "4":
                    strSql.Append(" DATEDIFF(HOUR,add_time,GETDATE())<=24*30 and ");
                    break;
                case "5":
                    strSql.Append(" DATEDIFF(HOUR,add_time,GETDATE())<=24*30*3 and ");
                    break;
            }
            string orderby = "";
            // An empty hits sorts newest first. "1" sorts by hits descending, and any other value,
            // including null (which is not equal to ""), sorts by hits ascending.
            if (hits == "")
            {
                orderby += " order by add_time desc ";
            }
            else
            {
                orderby += " order by " + (hits == "1" ? "hits desc" : "hits");
            }
            List<JaltaNex.Model.files> list = new JaltaNex.BLL.files().GetModelList(Utils.DelLastChar(strSql.ToString(), " and ") + orderby);
            JArray jArray = new JArray();
            foreach (JaltaNex.Model.files model in list)
            {
                // If no user has this id, the same user_id value is tried as a mobile_phone. If
                // that also fails, a placeholder user carrying only the id is used.
                JaltaNex.Model.users users = new JaltaNex.BLL.users().GetModel(model.user_id);
                if (users == null)
                {
                    List<JaltaNex.Model.users> userslist = new JaltaNex.BLL.users().GetModelList("mobile_phone='" + EscapeSqlLiteral(Convert.ToString(model.user_id)) + "'");
                    if (userslist != null && userslist.Count > 0)
                    {
                        users = userslist[0];
                    }
                    else
                    {
                        // Neither: the file keeps its stored user_id, with no name.
                        users = new JaltaNex.Model.users { user_id = model.user_id };
                    }
                }
                // Files with no compet_details_users row are left out. Otherwise the first row
                // supplies rank and the cd_id used to find exam_type, which is null when no
                // compet_details row matches.
                List<JaltaNex.Model.compet_details_users> competUsers = new JaltaNex.BLL.compet_details_users().GetModelList(" file_id=" + model.file_id + "");
                if (competUsers != null && competUsers.Count > 0)
                {
                    int? rank = competUsers[0].rank;
                    var competDetail = new JaltaNex.BLL.compet_details().GetModelList(" cd_id=" + competUsers[0].cd_id + "").FirstOrDefault();
                    string examtype = competDetail?.exam_type;
                    // When a user has no real_name, the mobile phone is shown in its place.
                    if (string.IsNullOrEmpty(users.real_name))
                    {
                        users.real_name = users.mobile_phone;
                    }
                    // add_time is reduced to a yyyy-MM-dd date string.
                    jArray.Add(new JObject(
                        new JProperty("file_id", model.file_id),
                        new JProperty("compet_id", model.compet_id),
                        new JProperty("user_id", users.user_id),
                        new JProperty("real_name", users.real_name),
                        new JProperty("cd_id", model.cd_id),
                        new JProperty("name", model.name),
                        new JProperty("ext", model.ext),
                        new JProperty("examtype", examtype),
                        new JProperty("path", model.path),
                        new JProperty("cover", model.cover),
                        new JProperty("time", model.time),
                        new JProperty("size", model.size),
                        new JProperty("introduction", model.introduction),
                        new JProperty("ranks", rank),
                        new JProperty("hits", model.hits),
                        new JProperty("score", model.score),
                        new JProperty("add_time", Convert.ToDateTime(model.add_time).ToString("yyyy-MM-dd"))));
                }
            }
            // The array is placed under param.list, next to a head holding code "200", a message
            // and Version. JObject.ToString() writes indented JSON.
            return new JObject(
                new JProperty("head",
                    new JObject(
                        new JProperty("code", "200"),
                        new JProperty("msg", "获取数据成功！"),
                        new JProperty("version", Version))),
                new JProperty("param", new JObject(
                    new JProperty("list", jArray)))).ToString();
        }

        /// <summary>
        /// Doubling single quotes keeps a value inside its quoted SQL literal, so O'Neil becomes
        /// O''Neil. A null value becomes "".
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

    }
}
