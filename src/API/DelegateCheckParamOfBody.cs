/*
 * Declares a delegate type whose methods take no arguments and return nothing.
 */
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json;
using System.Web.Http;
using JaltaNex.BLL;
using System.Web;

namespace JaltaNex.Web.Controllers.API
{
    public delegate void DelegateCheckParamOfBody();
}
