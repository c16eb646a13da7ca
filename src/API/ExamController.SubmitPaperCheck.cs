/*
 * Validates the request body for submitting a competition paper before any further work is done.
 * Each required top-level field is checked in turn, and a missing or empty one is reported through
 * ThrowException with ErrorCode.ParamError. Then paper_answer is parsed as a JSON array and each
 * answer item is checked for its own three required keys.
 */
using JaltaNex.Common;
using JaltaNex.BLL;
using JaltaNex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using System.Web;



namespace JaltaNex.Web.Controllers.API
{
    public partial class ExamController : CustomApiController
    {


        private void CheckParamForSubmitCompetPaper()
        {




            // Each check converts the field to a string and treats an empty result as missing; the
            // message names the field in braces.
            if (string.IsNullOrEmpty(ParamsBody.compet_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{compet_id}");
            }
            if (string.IsNullOrEmpty(ParamsBody.cd_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{cd_id}");
            }
            if (string.IsNullOrEmpty(ParamsBody.user_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            }




            if (string.IsNullOrEmpty(ParamsBody.paper_answer.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{paper_answer}");
            }

            if (string.IsNullOrEmpty(ParamsBody.begin_time.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{begin_time}");
            }
            if (string.IsNullOrEmpty(ParamsBody.end_time.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{end_time}");
            }
            if (string.IsNullOrEmpty(ParamsBody.used_time.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{used_time}");
            }

            // paper_answer must hold a JSON array, because JArray.Parse throws on other JSON such
            // as a single object.
            foreach (JToken item in JArray.Parse(ParamsBody.paper_answer.ToString()))
            {
                // Each lookup is null for an absent key, so absence and an empty value are both
                // rejected.
                if (item["question_id"] == null || string.IsNullOrEmpty(item["question_id"].ToString()))
                {
                    ThrowException(ErrorCode.ParamError, "缺少参数-{question_id}");
                }
                if (item["my_answer"] == null || string.IsNullOrEmpty(item["my_answer"].ToString()))
                {
                    ThrowException(ErrorCode.ParamError, "缺少参数-{my_answer}");
                }

                // Only presence is checked here, so a false value passes, since its string form is
                // "False" and not empty.
                if (item["is_right"] == null || string.IsNullOrEmpty(item["is_right"].ToString()))
                {
                    ThrowException(ErrorCode.ParamError, "缺少参数-{is_right}");
                }

            }





        }

    }

}
