/*
 * At startup, registers the Web API route first, then the global filters, then the MVC routes. The
 * API route enters RouteTable first, so api/... URLs match it before Default.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using JaltaNex.Web.App_Start;

namespace JaltaNex.Web
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
