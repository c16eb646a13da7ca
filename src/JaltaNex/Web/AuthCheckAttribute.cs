/*
 * Before an action runs, reads the SessionManagerInfo dictionary. AdminType "1" passes; otherwise
 * AuthMenu needs a menu whose MenuId text equals NavName. Failing both, a message replaces the
 * result and the action does not run. With no session entry, this filter checks nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using JaltaNex.Common.Enums;
using JaltaNex.Model;

namespace JaltaNex.Web
{
    /// <summary>
    /// 权限检查：系统管理员，或菜单中有 NavName 的管理员才能执行
    /// </summary>
    public class AuthCheckAttribute : ActionFilterAttribute
    {
        public ActionEnum Action { get; set; }

        public string NavName { get; set; }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var manager = filterContext.HttpContext.Session["SessionManagerInfo"] as Dictionary<string, object>;
            if (manager == null)
            {
                return;
            }
            var menus = manager["AuthMenu"] as List<menu>;
            // Both keys must be present, because the Dictionary indexer throws on a missing one.
            if (manager["AdminType"].ToString() != "1" && (menus == null || !menus.Any(m => m.MenuId.ToString() == NavName)))
            {
                filterContext.Result = new ContentResult { Content = "您没有" + Action + "此项的权限！", ContentType = "text/html" };
            }
        }
    }
}
