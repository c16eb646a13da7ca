/*
 * Checks ParamsBody ids against a digits-only pattern and reports each failure through
 * ThrowException with ErrorCode.ParamError.
 */
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;

namespace JaltaNex.Web.Controllers.API
{
    public partial class ProblemsController : CustomApiController
    {
        private void CheckParamForGetListOfFiles()
        {
            {//参数校验

                //compet_id
                Regex reg = new Regex(@"^\d+$", RegexOptions.IgnoreCase);
                // compet_id is tested in its string form, so "12" passes while "", "-3" or "1.5"
                // fail.
                if (!reg.IsMatch(ParamsBody.compet_id.ToString()))
                {
                    ThrowException(ErrorCode.ParamError, @"缺少参数-{compet_id}");
                }
                //cd_id
                reg = new Regex(@"^\d+$");
                // cd_id is checked only when status is set; a null status skips this check.
                if (ParamsBody.status != null)
                {
                    if (!reg.IsMatch(ParamsBody.cd_id.ToString()))
                    {
                        ThrowException(ErrorCode.ParamError, @"缺少参数-{cd_id}");
                    }
                }
            }
        }

        /// <summary>
        /// One BLL.questions instance is created with each controller object.
        /// </summary>
        private BLL.questions bll = new BLL.questions();
    }
}
