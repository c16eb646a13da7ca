/*
 * Validates the request body for the competition record detail lookup, reporting a parameter error
 * when compet_id or user_id is empty.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NPOI.SS.UserModel;

namespace JaltaNex.Web.Controllers.API
{
    public partial class ExamController : CustomApiController
    {
        #region 获取大赛记录详情
        /// <summary>
        /// Checks compet_id before user_id, and each failed check passes ErrorCode.ParamError to
        /// ThrowException with a message naming the missing field.
        /// </summary>
        private void CheckParamForGetCompetInfo()
        {
            // The value is turned into text before the emptiness test, so it counts as missing
            // only when that text is empty.
            if (string.IsNullOrEmpty(ParamsBody.compet_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{compet_id}");
            }
            if (string.IsNullOrEmpty(ParamsBody.user_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            }
        }
        #endregion
    }
}
