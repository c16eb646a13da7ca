/*
 * Admin MVC controller for stage records: it creates and edits them, lists live and recycled ones
 * as JSON, and deletes or changes the deletion state of a comma-separated id list. A post to Add
 * must pass a title check and a sort check, both scoped to the record's organization and excluding
 * its own id, before it inserts or updates. List and Recycle return bare views, and their rows
 * come from GetStageList and GetRecycleStageList. Both read the session's manager dictionary,
 * restrict results to one organization unless AdminType is "1", and add a looked-up group_name to
 * each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using JaltaNex.Common.Enums;
using JaltaNex.BLL;
using JaltaNex.Model;
using JaltaNex.Common;

namespace JaltaNex.Web.Controllers.Admin.Content
{
    public class StageController : Controller
    {
        #region 添加阶段信息
        #region 添加和修改阶段
        public ActionResult Add(string id)
        {
            // AdminId "1" sets ViewBag.Admin to "0" and any other id sets "1"; the session
            // dictionary and its AdminId key must be present, or this line throws.
            if ((Session["SessionManagerInfo"] as Dictionary<string, object>)["AdminId"].ToString() == "1")
            {
                ViewBag.Admin = "0";
            }
            else
            {
                ViewBag.Admin = "1";
            }
            // A non-empty id means edit mode: it must parse as a long, and the loaded model fills
            // the view. An empty id renders a blank add form.
            if (!string.IsNullOrEmpty(id))
            {
                ViewData["ActionEnum"] = ActionEnum.Edit.ToString();
                JaltaNex.Model.stage stagemodel = new JaltaNex.BLL.stage().GetModel(long.Parse(id));
                return View(stagemodel);
            }
            else
            {
                ViewData["ActionEnum"] = ActionEnum.Add.ToString();
                return View();
            }
        }
        [HttpPost]
        public ActionResult Add(JaltaNex.Model.stage stagelist)
        {
            if (string.IsNullOrEmpty(stagelist.sort.ToString()) || string.IsNullOrEmpty(stagelist.title))
            {
                Response.Write("<script>alert('输入格式有误！')</script>");
                return View("Add");
            }
            // The posted actionEnum field echoes the ViewData value set by the GET action, and it
            // picks insert or update below.
            string action = Request.Form["actionEnum"];
            // Both duplicate checks run before the add/edit branch, so they guard both paths. On a
            // clash the List view is rendered directly, with an alert script written ahead of it.
            if (CheckStages(stagelist.title, stagelist.id, stagelist.ssOrganization))
            {
                Response.Write("<script>alert('阶段名称已存在！请重试')</script>");
                return View("List");
            }
            // The sort is parsed from its string form, so it must hold an integer here.
            if (CheckSort(int.Parse(stagelist.sort.ToString()), stagelist.id, stagelist.ssOrganization))
            {
                Response.Write("<script>alert('此排序已存在！请重试')</script>");
                return View("List");
            }
            if (action == ActionEnum.Add.ToString())
            {
                // New rows get the fixed ssCompet value and isDel 0, which are the two conditions
                // GetStageList filters on.
                JaltaNex.Model.stage stagemodel = new JaltaNex.Model.stage
                {
                    ssCompet = "Wisdom",
                    ssOrganization = stagelist.ssOrganization,
                    title = stagelist.title,
                    isUse = stagelist.isUse,
                    sort = stagelist.sort,
                    isDel = 0
                };
                new JaltaNex.BLL.stage().Add(stagemodel);
            }
            else
            {
                // The edit copies the id and the same fixed ssCompet but leaves isDel unset.
                JaltaNex.Model.stage stagemodel = new JaltaNex.Model.stage
                {
                    id = stagelist.id,
                    ssCompet = "Wisdom",
                    ssOrganization = stagelist.ssOrganization,
                    title = stagelist.title,
                    isUse = stagelist.isUse,
                    sort = stagelist.sort
                };
                new JaltaNex.BLL.stage().Update(stagemodel);
            }
            return RedirectToAction("List");
        }
        #endregion
        #endregion

        #region 获取未删除的阶段列表信息
        public ActionResult List()
        {
            return View();
        }
        #region 获取阶段列表数据
        public string GetStageList()
        {
            Dictionary<string, object> manager = Session["SessionManagerInfo"] as Dictionary<string, object>;
            string orgFilter = "";
            // Only AdminType "1" sees every organization; other managers get only rows matching
            // their session OrgId.
            if (manager["AdminType"].ToString() != "1")
            {
                orgFilter = " and ssOrganization='" + manager["OrgId"] + "' ";
            }


            // Rows are ordered by organization, then by sort, so each organization's stages come
            // out grouped in sort order.
            DataTable dt = new JaltaNex.BLL.stage().GetList("isDel=0 and ssCompet='Wisdom'" + orgFilter+ " order by ssOrganization,sort").Tables[0];
            dt.Columns.Add("group_name", typeof(string));
            foreach (DataRow dr in dt.Rows)
            {
                // One lookup per row against organizations with Status 0; when none matches,
                // group_name becomes "未知".
                DataTable orgTable = new JaltaNex.BLL.library().GetLibOrgName("OrgId='" + EscapeSql(dr["ssOrganization"].ToString()) + "' and Status=0");
                dr["group_name"] = orgTable.Rows.Count > 0 ? orgTable.Rows[0]["OrgName"].ToString() : "未知";
            }
            Response.ContentType = "text/json";
            return dt.ToJson();
        }
        #endregion
        #region 检查阶段名称或排序是否重复
        #region 检查阶段名称是否重复
        /// <summary>
        /// True when a different id with the same ssCompet, organization and title exists. isDel is
        /// not filtered, so recycled stages still block a title. For example, editing id 5 without
        /// renaming it finds only row 5, which is excluded, so the result is false.
        /// </summary>
        public bool CheckStages(string title, int id, string ssOrganization)
        {
            if (new JaltaNex.BLL.stage().GetList("ssCompet='Wisdom' and ssOrganization='" + EscapeSql(ssOrganization) + "' and title='" + EscapeSql(title) + "' and id!=" + id + " order by sort").Tables[0].Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region 检查阶段排序是否重复
        /// <summary>
        /// Same rule as CheckStages but for sort, which also includes recycled rows.
        /// </summary>
        public bool CheckSort(int sort, int id, string ssOrganization)
        {
            if (new JaltaNex.BLL.stage().GetList("ssCompet='Wisdom' and ssOrganization='" + EscapeSql(ssOrganization) + "' and sort='" + sort + "' and id!=" + id + " order by sort").Tables[0].Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        #endregion
        #endregion

        /// <summary>
        /// Doubles each single quote, so "O'Neil" becomes "O''Neil"; null passes through.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Accepts only comma-separated longs: "3,7,12" passes, while "" and "3,,7" fail, because
        /// an empty part does not parse.
        /// </summary>
        private static bool IsIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return false;
            }
            long parsed;
            foreach (string part in ids.Split(','))
            {
                if (!long.TryParse(part, out parsed))
                {
                    return false;
                }
            }
            return true;
        }

        #region 删除阶段(级联删除)
        /// <summary>
        /// 删除阶段
        /// </summary>
        [HttpGet]
        public string Delete(string ids)
        {
            // A bad id list returns the string "False" without calling the data layer.
            if (!IsIdList(ids))
            {
                return false.ToString();
            }
            return new JaltaNex.BLL.stage().DeleteList(ids).ToString();
        }
        #region 删除阶段数据(级联更新)
        /// <summary>
        /// 阶段级联更新[根据状态值修改阶信息]
        /// </summary>
        [HttpGet]
        public string LjDelete(string ids, int isDel)
        {
            // isDel is passed straight to the data layer; the recycle list shows rows whose isDel
            // is 1.
            if (!IsIdList(ids))
            {
                return false.ToString();
            }
            return new JaltaNex.BLL.stage().LjDeleteList(ids, isDel).ToString();
        }
        #endregion
        #endregion

        #region 获取阶段数据
        [HttpGet]
        public static string GetStageModel(string exam_type)
        {
            // exam_type must parse as a long. The method returns the stage title, or null when no
            // model is found.
            JaltaNex.Model.stage model = new JaltaNex.BLL.stage().GetModel(Int64.Parse(exam_type));
            if (model != null)
            {
                return model.title;
            }
            return null;
        }
        #endregion
        #endregion
        #region 获取阶段回收站列表
        public ActionResult Recycle()
        {
            return View();
        }
        #region 获取阶段回收站列表数据
        public string GetRecycleStageList()
        {
            Dictionary<string, object> manager = Session["SessionManagerInfo"] as Dictionary<string, object>;
            string orgFilter = "";
            if (manager["AdminType"].ToString() != "1")
            {
                orgFilter = " and ssOrganization='" + manager["OrgId"] + "' ";
            }

            // Same query and enrichment as GetStageList, but for isDel=1 rows.
            DataTable dt = new JaltaNex.BLL.stage().GetList("isDel=1 and ssCompet='Wisdom'"+ orgFilter+ " order by ssOrganization,sort").Tables[0];
            dt.Columns.Add("group_name", typeof(string));
            foreach (DataRow dr in dt.Rows)
            {
                DataTable orgTable = new JaltaNex.BLL.library().GetLibOrgName("OrgId='" + EscapeSql(dr["ssOrganization"].ToString()) + "' and Status=0");
                dr["group_name"] = orgTable.Rows.Count > 0 ? orgTable.Rows[0]["OrgName"].ToString() : "未知";
            }
            Response.ContentType = "text/json";
            return dt.ToJson();
        }
        #endregion
        #endregion
    }
}
