using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json;
using System.Web.Http;
using JaltaNex.BLL;
using JaltaNex.BLL.Attachment;
using JaltaNex.BLL.Log;
using JaltaNex.Model.Communication;
using JaltaNex.BLL.Communication.Push;
using System.Web;

namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// Takes no arguments and returns nothing, so a body check must reach the request through
    /// captured state.
    /// </summary>
    public delegate void DelegateCheckParamOfBody();
}
