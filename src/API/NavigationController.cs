/*
 * Returns, as a string, navigation for parentId built by SonNavigation from the "AuthMenu" list in
 * the session's "SessionManagerInfo" dictionary.
 */
using System.Net.Http;
using System.Web.Http;
using System.Web.Security;
using JaltaNex.BLL;

using JaltaNex.Model;


namespace JaltaNex.Web.Controllers.API
{
    public class NavigationController : ApiController
    {
        public string GetListOfNavByParentId(int parentId)
        {
            var manager = System.Web.HttpContext.Current.Session["SessionManagerInfo"] as System.Collections.Generic.Dictionary<string, object>;
            // Without that session entry the result is "[]".
            return manager == null ? "[]" : new Admin.HomeController().SonNavigation(manager["AuthMenu"] as System.Collections.Generic.List<menu>, parentId).ToString();
        }
    }
}
