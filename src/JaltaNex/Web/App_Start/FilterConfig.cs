/*
 * Adds LoginCheckFilterAttribute to the global MVC filters, so it runs before every MVC action.
 */
using System.Web.Mvc;

namespace JaltaNex.Web.App_Start
{
    public static class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new LoginCheckFilterAttribute());
        }
    }
}
