/*
 * Builds the published ranking list of a competition as a JSON string. Each exam detail of the
 * competition, ordered by exam_type descending, yields its ranked participants, optionally
 * narrowed to a name fragment. Each participant gets a rank title taken from app settings and a
 * masked phone number. Per-exam objects are collected into one JArray inside a head/param
 * envelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using JaltaNex.Common;
using JaltaNex.Common.Enums;
using JaltaNex.Model;
using JaltaNex.BLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.UI;
using ThoughtWorks.QRCode.Codec;
using System.Data;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Web.Script.Serialization;
using System.Configuration;
using System.Text.RegularExpressions;

namespace JaltaNex.Web.Controllers.API
{
   public partial class ExamController : CustomApiController
    {
       #region 展示发榜

       /// <summary>
       /// 展示发榜
       /// </summary>
       /// <returns></returns>
       private string ResultCompetScore()
        {
            // compet_id, cd_id and real_name are read from the request body as strings; cd_id must
            // convert to a long for the GetModel call below.
            string competId = ParamsBody.compet_id.ToString();
            string cdId = ParamsBody.cd_id.ToString();
            string realName = ParamsBody.real_name.ToString();
            long competIdValue;
            // If compet_id is not numeric, TryParse leaves competIdValue at 0, so the queries
            // below filter on compet_id=0.
            long.TryParse(competId, out competIdValue);
            //根据竞赛id和用户id去查找，竞赛详情表和竞赛用户表;
            //计算用户的发榜名次
            var model = _bCompetDetails.GetModel(Convert.ToInt64(cdId));
            var list = new List<Model.compet_details>();
            // Only these two competition ids fall back to a detail when cd_id matched nothing;
            // list[0] is the detail with the highest exam_type after the descending sort.
            if (competId == "82" || competId == "20476")
            {
                list = _bCompetDetails.GetModelList(" compet_id=" + competIdValue + "  order by exam_type desc");
                //如果没有传cd_id下载最后一个考试的榜单;
                if (model == null)
                { model = list[0]; }
            }
            else
            {
                // Both branches load the same list, ordered by exam_type descending.
                list = _bCompetDetails.GetModelList(" compet_id=" + competIdValue + "  order by exam_type desc");
            }
            
            var jaList = new JArray();
            foreach (var li in list)
            {
                List<Model.compet_details_users> userslist = _bCompetDetailsUsers.ResultScroe(li, 0);
                if (!string.IsNullOrEmpty(realName))
                {
                    // The name fragment is matched with a SQL LIKE, with single quotes doubled so
                    // they stay inside the string literal.
                    var userlist = new BLL.users().GetModelList("real_name like '%" + realName.Replace("'", "''") + "%'");
                    // Only rows with score>=0 are kept, ordered by score descending and then
                    // used_time ascending, so on equal scores the shorter time comes first.
                    var scoredList = _bCompetDetailsUsers.GetModelList("score>=0 and cd_id=" + li.cd_id + " order by score desc,used_time");
                    userslist.Clear();
                    // The join keeps scoredList order and replaces the ranked list with only those
                    // scored users whose real_name contains the fragment.
                    userslist = scoredList.Join(userlist, co => co.user_id, us => us.user_id,
                (co, us) => new { co, us }).Where(a => a.us.real_name.Contains(realName)).Select(a => a.co).ToList();
                }
                string[] ranks = new string[] { };
                // exam_type is stored as a string and parsed by name or numeric value into
                // ExamTypeEnum; a value that cannot be parsed throws.
                switch (((ExamTypeEnum)(Enum.Parse(typeof(ExamTypeEnum), li.exam_type))))
                {
                    // Each setting is a comma-separated list of titles by rank position; for
                    // example "A,B,C" gives ranks[0]="A".
                    case ExamTypeEnum.NoviceExam: ranks = System.Configuration.ConfigurationManager.AppSettings[ExamTypeEnum.NoviceExam.ToString()].Split(','); break;
                    case ExamTypeEnum.Professional: ranks = System.Configuration.ConfigurationManager.AppSettings[ExamTypeEnum.Professional.ToString()].Split(','); break;
                    case ExamTypeEnum.BossBaseExam: ranks = System.Configuration.ConfigurationManager.AppSettings[ExamTypeEnum.BossBaseExam.ToString()].Split(','); break;
                    case ExamTypeEnum.BossExam: ranks = System.Configuration.ConfigurationManager.AppSettings[ExamTypeEnum.BossExam.ToString()].Split(','); break;
                    default: break;
                }

                var manJsonList = new List<JObject>();
                if (userslist.Count > 0)
                {
                    foreach (var m in userslist)
                    {
                        Model.users u = new BLL.users().GetModel(m.user_id);
                        string title = "";

                        // Exam type "4" gives titles to ranks 1 to 3, so its setting needs at
                        // least three entries; other types give a title only to rank 1.
                        if (li.exam_type == "4")
                        {
                            if (m.rank == 1) { title = ranks[0]; }
                            if (m.rank == 2) { title = ranks[1]; }
                            if (m.rank == 3) { title = ranks[2]; }
                        }
                        else
                        {
                            if (m.rank == 1) { title = ranks[0]; }
                        }
                        // With no real name, the last four phone digits are shown instead; for
                        // example "13812345678" becomes "5678".
                        if (string.IsNullOrEmpty(u.real_name))
                        {
                            u.real_name = u.mobile_phone.Substring(u.mobile_phone.Length - 4, 4);
                        }

                        manJsonList.Add(new JObject(new JProperty("cd_id", m.cd_id),
                            new JProperty("add_time", m.add_time),
                            new JProperty("compet_id", m.compet_id),
                            new JProperty("file_id", m.file_id),
                            new JProperty("is_win", m.is_win),
                            new JProperty("paper_id", m.paper_id),
                            new JProperty("rank", m.rank),
                            new JProperty("score", m.score),
                            new JProperty("phone", (new Regex("\\d")).Replace(u.mobile_phone, "*", 4, 3)),
                            new JProperty("address", u.units),
                            new JProperty("time", GetMinuteForSecond(m.used_time)),
                            new JProperty("name", u.real_name),
                             new JProperty("avatar", u.avatar),
                            new JProperty("title", title),
                            new JProperty("user_id", m.user_id),
                            new JProperty("id", m.id)));
                    }
                }



                // Every exam detail adds an entry, even when its participant list is empty.
                jaList.Add(new JObject(new JProperty("exam_type", li.exam_type), new JProperty("list", manJsonList)));
            }
            JObject jsonObj = new JObject(
                    new JProperty("head", new JObject(
                            new JProperty("code", "200"),
                            new JProperty("msg", "恭喜，发榜成功！"),
                            new JProperty("version", Version)
                        )),
                    new JProperty("param", new JObject(
                            new JProperty("detail", jaList)
                        ))
                );

            // JObject.ToString returns indented JSON.
            return jsonObj.ToString();
        }
      #endregion 
    }
}
