/*
 * Redirects to the LoginUrl app setting when IsCheck is true and the SessionManagerInfo session
 * key holds no Dictionary<string, object>. A missing entry and an entry of another type both count
 * as not signed in.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Mvc;

namespace JaltaNex.Web
{
    /// <summary>
    /// 登录检查：没有登录的管理员转到登录页（设置 LoginUrl）；动作上的 IsCheck = false 取代全局的检查
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class LoginCheckFilterAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// True by default, so the global instance always checks.
        /// </summary>
        public bool IsCheck { get; set; } = true;

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (IsCheck && !(filterContext.HttpContext.Session["SessionManagerInfo"] is Dictionary<string, object>))
            {
                filterContext.Result = new RedirectResult(ConfigurationManager.AppSettings["LoginUrl"]);
            }
        }
    }
}
