/*
 * Builds the score leaderboard JSON for one competition. ZsResultCompetScore loads the competition
 * and an optional session by cd_id, then chooses which sessions to list: those already begun when
 * the competition is ranked, or those already ended otherwise. For each session it gathers the
 * scored users, optionally filtered by real name, and adds each user's display name, masked phone,
 * avatar, rank title and organization name. CheckParamForResultCompetScore only tests that
 * compet_id and cd_id are present.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JaltaNex.Web.Controllers.API
{
    public partial class ExamController : CustomApiController
    {
        /// <summary>
        /// 成绩榜
        /// </summary>
        /// <returns></returns>
        private string ZsResultCompetScore()
        {
            // When cd_id does not resolve to a session, GetModel's result is null and the first
            // listed session is used in its place.
            string compet_id = ParamsBody.compet_id.ToString();
            string cd_id = ParamsBody.cd_id.ToString();
            string realName = ParamsBody.real_name.ToString();
            Model.compet_details details = _bCompetDetails.GetModel(Convert.ToInt64(cd_id));
            Model.compet competModel = _bCompet.GetModel(long.Parse(compet_id));
            if (competModel == null)
            {
                ThrowException(202, "获取大赛信息失败!");
            }
          
            List<Model.compet_details> listDetails = new List<Model.compet_details>();

            // These listed ids, or any competition with is_rank above zero, show sessions as soon
            // as they begin. All others show only finished sessions, newest exam_type first.
            if (compet_id == "70" || compet_id == "72" || compet_id == "20474" || compet_id == "10176" || compet_id == "10177" || compet_id == "10178" || competModel.is_rank > 0)
            {
                // A DATEDIFF in seconds above zero means begin_time is strictly earlier than the
                // database server's current time.
                listDetails = _bCompetDetails.GetModelList(" compet_id=" + compet_id + " and DATEDIFF([second],begin_time,GETDATE())>0 order by exam_type asc");
                if (listDetails.Count == 0)
                {
                    ThrowException(202, "科考还未开始,暂无榜单信息!");
                }
                if (details == null)
                {
                    details = listDetails[0];
                }
            }
            else
            {
                // Same test on end_time, so only sessions that have already closed are listed, in
                // descending exam_type order.
                listDetails = _bCompetDetails.GetModelList(" compet_id=" + compet_id + " and DATEDIFF([second],end_time,GETDATE())>0 order by exam_type desc");

                if (listDetails.Count == 0)
                {
                    ThrowException(202, "科考还未结束,暂无榜单信息!");
                }

                if (details == null)
                {
                    details = listDetails[0];
                }
                // details may be a session picked by cd_id that is not in listDetails. This checks
                // whether that session is running now (begun but not ended); both inner branches
                // report the same message.
                if (Convert.ToDateTime(details.end_time).CompareTo(DateTime.Now) > 0 && Convert.ToDateTime(details.begin_time).CompareTo(DateTime.Now) < 0)
                {
                    if (cd_id != "0" && !string.IsNullOrEmpty(realName))
                    {
                        ThrowException(202, "正在科考中,暂无榜单信息!");
                    }
                    else
                    {
                        ThrowException(202, "正在科考中,暂无榜单信息!");
                    }
                }
                // A session selected by cd_id that has not started yet gets no leaderboard.
                if (Convert.ToDateTime(details.begin_time).CompareTo(DateTime.Now) > 0)
                {
                    ThrowException(202, "科考还未开始,暂无榜单信息!");
                }
            }

            JArray ListDetailsArray = new JArray();

            BLL.library bLibrary = new BLL.library();
            // The organization name comes from the competition's group_id, and row 0 supplies the
            // hostname for every entry.
            DataTable dtLibOrgName = bLibrary.GetLibOrgName("OrgId=" + competModel.group_id);

            foreach (var cdDetails in listDetails)
            {
                // ResultScroe returns the ranked user records for the session, with is_rank passed
                // along to shape the ranking.
                List<Model.compet_details_users> cds = _bCompetDetailsUsers.ResultScroe(cdDetails, competModel.is_rank);
                // A name filter discards the ranked list. It joins this session's non-negative
                // scores, ordered by score descending then used_time ascending, with users whose
                // real_name contains realName. The join keeps cdList's order, and rank comes from
                // each stored record.
                if (!string.IsNullOrEmpty(realName))
                {
                    BLL.users bUser = new BLL.users();
                    List<Model.users> userList = bUser.GetModelList("real_name like '%" + realName.Replace("'", "''") + "%'");
                    List<Model.compet_details_users> cdList = _bCompetDetailsUsers.GetModelList("score>=0 and cd_id=" + cdDetails.cd_id + " order by score desc,used_time");
                    cds.Clear();
                    cds = (from co in cdList join us in userList on co.user_id equals us.user_id where us.real_name.Contains(realName) select co).ToList();
                }
                // The Final setting is split on commas, and its first three entries are the titles
                // for ranks 1, 2 and 3; any other rank gets an empty title.
                string[] arrFinal = ConfigurationManager.AppSettings["Final"].Split(',');
                List<JObject> ObjUserDetails = new List<JObject>();
                if (cds.Count > 0)
                {
                    foreach (var fc in cds)
                    {
                        BLL.compet_details_users bllDetailsUsers = new BLL.compet_details_users();
                        // Only the first row of the first table from GetUserMes is read, for name,
                        // phone and avatar.
                        DataTable dtDetails = bllDetailsUsers.GetUserMes(fc.user_id).Tables[0];
                        string title = "";
                        if (fc.rank == 1) title = arrFinal[0];
                        if (fc.rank == 2) title = arrFinal[1];
                        if (fc.rank == 3) title = arrFinal[2];
                        string name = dtDetails.Rows[0]["Name"].ToString();
                        // With no Name, the display name is the last four characters of Phone, so
                        // "13812345678" becomes "5678".
                        if (string.IsNullOrEmpty(dtDetails.Rows[0]["Name"].ToString()))
                        {
                            name = dtDetails.Rows[0]["Phone"].ToString().Substring(dtDetails.Rows[0]["Phone"].ToString().Length - 4, 4);
                        }
                        // The phone regex replaces at most four digits starting from index 3, so
                        // "13812345678" becomes "138****5678". time is used_time converted by
                        // GetMinuteForSecond.
                        ObjUserDetails.Add(new JObject(
                            new JProperty("cd_id", fc.cd_id),
                            new JProperty("add_time", fc.add_time),
                            new JProperty("compet_id", fc.compet_id),
                            new JProperty("file_id", fc.file_id),
                            new JProperty("is_win", fc.is_win),
                            new JProperty("paper_id", fc.paper_id),
                            new JProperty("rank", fc.rank),
                            new JProperty("score", fc.score),
                            new JProperty("phone", new Regex(@"\d").Replace(dtDetails.Rows[0]["Phone"].ToString(), "*", 4, 3)),
                            new JProperty("address", ""),
                            new JProperty("time", GetMinuteForSecond(fc.used_time)),
                            new JProperty("name", name),
                            new JProperty("avatar", dtDetails.Rows[0]["Avatar"].ToString()),
                            new JProperty("title", title),
                            new JProperty("user_id", fc.user_id),
                            new JProperty("hostname", dtLibOrgName.Rows[0]["OrgName"].ToString()),
                            new JProperty("id", fc.id)));
                    }
                }
                // Each session yields one entry with its exam_type, a user list that is empty when
                // no records matched, and dates formatted as yyyy.MM.dd.
                ListDetailsArray.Add(new JObject(
                    new JProperty("exam_type", cdDetails.exam_type),
                    new JProperty("list", ObjUserDetails),
                    new JProperty("begin_time", DateTime.Parse(cdDetails.begin_time.ToString()).ToString("yyyy.MM.dd")),
                    new JProperty("end_time", DateTime.Parse(cdDetails.end_time.ToString()).ToString("yyyy.MM.dd"))

                    ));
            }
            // Success envelope: head carries code "200", a message and Version, and param.detail
            // carries one element per listed session.
            return new JObject(
                     new JProperty("head", new JObject(
                     new JProperty("code", "200"),
                     new JProperty("msg", "恭喜，发榜成功！"),
                     new JProperty("version", Version))),
                     new JProperty("param", new JObject(
                    new JProperty("detail", ListDetailsArray)
                    ))).ToString();
        }

        /// <summary>
        /// 成绩榜
        /// </summary>
        private void CheckParamForResultCompetScore()
        {
            #region 校验：缺少参数
            // The value is only checked for emptiness after ToString. Format and existence are
            // left to ZsResultCompetScore, where compet_id is parsed as a long and looked up.
            if (string.IsNullOrEmpty(ParamsBody.compet_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{compet_id}");
            }
            #endregion
            #region 校验：缺少参数
            if (string.IsNullOrEmpty(ParamsBody.cd_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{cd_id}");
            }
            #endregion
        }
    }
}
