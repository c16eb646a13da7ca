/*
 * Shows the system log and deletes entries in bulk, adding a log entry of its own for each bulk
 * delete. Stored action names are ActionEnum names, and they are turned into their Description()
 * text before being sent.
 */
using JaltaNex.Common;
using JaltaNex.Common.Enums;
using JaltaNex.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JaltaNex.Web.Controllers.Admin.System
{
    public class SysLogController : Controller
    {
        // GET: SysLog
        public ActionResult List()
        {
            return View();
        }
        public JsonResult GetSysLog()
        {

            List<sys_log> list = new BLL.sys_log().GetModelList("");

            foreach (sys_log item in list)
            {
                // An action_type that ActionEnum does not define makes Enum.Parse throw and fails
                // the whole list.
                item.action_type = ((ActionEnum)Enum.Parse(typeof(ActionEnum), item.action_type)).Description();
            }
            return Json(list, JsonRequestBehavior.AllowGet);

        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ids">id</param>
        /// <returns></returns>
        public string AllDelele(string ids)
        {
            var data = Request.Form["ids"];
            int success = 0;
            string[] idArray = ids.Split(',');

            // Requires the login dictionary set by HomeController.CheckLogin, or reading AdminId
            // throws before any row is deleted.
            Dictionary<string, object> sessionvalue = Session["SessionManagerInfo"] as Dictionary<string, object>;

            sys_log deleteLog = new sys_log();
            deleteLog.action_type = ActionEnum.删除.ToString();
            deleteLog.admin_id = sessionvalue["AdminId"].ToString();
            deleteLog.description = sessionvalue["AdminId"].ToString() + "删除了系统日志";
            deleteLog.login_ip = GetAddressIp();
            deleteLog.add_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // Empty entries are not removed here, so a trailing comma makes long.Parse throw after
            // the earlier ids are deleted and before the audit entry is saved.
            for (int i = 0; i < idArray.Length; i++)
            {
                new BLL.sys_log().Delete(long.Parse(idArray[i]));
                success++;
            }

            // The audit entry is added after the deletions, so it is never among the rows this
            // call removes, and the reply key is "Succsee" as in the competition log.
            new BLL.sys_log().Add(deleteLog);

            JObject json = new JObject(new JProperty("Succsee", success));

            return json.ToString();
        }
        public string GetAddressIp()
        {
            return Utils.GetAddressIp();
        }

    }
}
