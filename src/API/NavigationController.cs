using System.Net.Http;
using System.Web.Http;
using System.Web.Security;
using AppBox;
using JaltaNex.BLL;
using AppBox.Web.Common;
using AppBox.Web.Security.Core;

using JaltaNex.Model;


namespace JaltaNex.Web.Controllers.API
{
    public class NavigationController : ApiController
    {
        /// <summary>
        /// parentId is never read; the same fixed string is always returned.
        /// </summary>
        public string GetListOfNavByParentId(int parentId)
        {
            return "{dfdfdfdfdf}";
        }
    }
}
