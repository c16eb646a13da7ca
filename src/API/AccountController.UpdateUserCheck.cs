/*
 * Validates the request body for a user update, reporting a parameter error when user_id is
 * absent.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json;
using NPOI.HPSF;
using ThoughtWorks.QRCode.Codec;

namespace JaltaNex.Web.Controllers.API
{
    public partial class AccountController : CustomApiController
    {
        /// <summary>
        /// 检查参数并提示
        /// </summary>
        private void CheckParamForUpdateUser()
        {
            // Only a user_id whose string form is empty triggers ParamError.
            if (string.IsNullOrEmpty(ParamsBody.user_id.ToString())) ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
        }
    }
}
