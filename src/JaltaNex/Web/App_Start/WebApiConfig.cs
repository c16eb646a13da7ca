/*
 * Adds the Web API route to the shared RouteTable and swaps its route handler for one whose HTTP
 * handler implements IRequiresSessionState. ASP.NET loads session only for handlers carrying that
 * marker; without it, Session would be null in API controllers.
 */
using System.Web;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;

namespace JaltaNex.Web.App_Start
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API 请求也使用会话（注销、导航菜单）
            RouteTable.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}/{id}", new { id = RouteParameter.Optional }).RouteHandler = new SessionRouteHandler();
        }

        private class SessionRouteHandler : HttpControllerRouteHandler
        {
            /// <summary>
            /// Creates a new handler for each request, built from the route data that matched.
            /// </summary>
            protected override IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                return new SessionControllerHandler(requestContext.RouteData);
            }
        }

        private class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
        {
            public SessionControllerHandler(RouteData routeData) : base(routeData) { }
        }
    }
}
