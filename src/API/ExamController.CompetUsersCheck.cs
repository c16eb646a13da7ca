/*
 * Decides whether a user may join a competition's exam and returns "True" or "False" as text. The
 * competition and its detail record are loaded first, and the detail's exam_type picks which
 * registered-user list is counted against max_persons.
 */
using JaltaNex.Common;
using JaltaNex.Model;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace JaltaNex.Web.Controllers.API
{
    public partial class ExamController : CustomApiController
    {
        /// <summary>
        /// A missing compet_id, exam_type or user_id raises a ParamError that names the field.
        /// </summary>
        private void CheckParamForExamList()
        {
            if (String.IsNullOrEmpty(ParamsBody.compet_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{compet_id}");
            }
            if (String.IsNullOrEmpty(ParamsBody.exam_type.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{exam_type}");
            }
            if (String.IsNullOrEmpty(ParamsBody.user_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            }
        }
        // 方法说明：用户身份判断
        // 返回值："True"/"False"
        private String CompetUsersCheck()
        {
            bool bResult = false;
            String UserId = ParamsBody.user_id.ToString();
            String CompetId = ParamsBody.compet_id.ToString();
            String CdId = ParamsBody.cd_id.ToString();
            compet c = new BLL.compet().GetModel(Convert.ToInt32(CompetId));
            compet_details cDetails = new BLL.compet_details().GetModel(Convert.ToInt32(CdId));
            // A missing competition or detail record yields "False".
            if (c == null || cDetails == null)
            {
                return bResult.ToString();
            }
            DataTable dt = new BLL.compet_details_users().GetUserDetailList(Convert.ToInt32(CompetId), cDetails.exam_type, "").Tables[0];
            // With max_persons 50 and 49 rows there is room, so "True". At 50 rows, or when
            // max_persons is null, only a user_id already in the list passes; its single quotes
            // are doubled so the id fits the Select filter.
            if (dt.Rows.Count < c.max_persons && c.max_persons !=null )
            {
                bResult = true;
            }
            else
                if (dt.Select("user_id='" + (UserId == null ? null : UserId.Replace("'", "''")) + "'").Count() > 0)
                {
                    bResult = true;
                }
                else
                {
                    bResult = false;
                }
            return bResult.ToString();
        }
    }
}
