/*
 * Validates request parameters for the problem-list and login calls, and forwards a lookup value
 * to a remote identity service whose base URL comes from the IdsUrl app setting. The check methods
 * read fields from ParamsBody and report each failure through ThrowException with
 * ErrorCode.ParamError. ExistsInfo wraps the remote reply in a head/param JSON envelope, or
 * returns an error JSON when the call yields nothing usable.
 */
using JaltaNex.Common;
using JaltaNex.Model;
using JaltaNex.BLL;
using System;
using System.Text;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Net;
using System.Web;
using NPOI.SS.UserModel;
using Newtonsoft.Json;

namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// 系统用户的管理类
    /// </summary>
    public partial class AccountController : CustomApiController
    {
        #region 检查问题列表相关信息
        /// <summary>
        /// 检查是否有真实姓名等地方是不对的
        /// </summary>
        private void CheckParamForGetListOfProblems()
        {

            // The pattern is anchored at both ends, so the whole user_id must be CJK ideographs in
            // U+4E00 to U+9FA5, underscores, ASCII letters or digits; "张三_01" passes, while "a b"
            // fails on the space.
            Regex regex = new Regex(@"^[\u4e00-\u9fa5_a-zA-Z0-9]+$", RegexOptions.IgnoreCase);
            if (!regex.IsMatch(ParamsBody.user_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{user_id}");
            }

            // Without anchors, the check passes when any part of the text matches an optional 0,
            // then 13, 14, 15 or 18, then nine digits, as in "13812345678".
            regex = new Regex(@"0?(13|14|15|18)[0-9]{9}", RegexOptions.IgnoreCase);
            if (!regex.IsMatch(this.ParamsBody.mobile_phone.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{mobile_phone}");
            }

            // Passes when realName contains at least one character in the CJK range, so "李a"
            // passes and "Li" fails.
            regex = new Regex(@"[\u4e00-\u9fa5]", RegexOptions.IgnoreCase);
            if (!regex.IsMatch(this.ParamsBody.realName.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{realName}");
            }
        }
        #endregion

        #region 登录相关
        /// <summary>
        /// 登录相关
        /// </summary>
        private void CheckParamForLoginUser()
        {
            // Only emptiness is checked here, not format.
            if (String.IsNullOrEmpty(this.ParamsBody.user_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            }

            if (String.IsNullOrEmpty(this.ParamsBody.password.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{password}");
            }
        }

        #endregion

        #region 登录全部统一走ids验证的方式
        /// <summary>
        /// 登录全部统一走ids验证的方式
        /// </summary>
        private string ExistsInfo()
        {
            string result = "";
            //取出来值
            string param = this.ParamsBody.value.ToString();
            // Uri.EscapeDataString percent-encodes the value, so characters such as & or spaces
            // stay inside the param query argument.
            HttpWebRequest request = WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["IdsUrl"] + "/ajaxhandler.ashx?action=HasUserId&param=" + Uri.EscapeDataString(param)) as HttpWebRequest;
            request.Method = "get";
            try
            {
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                // Only a 200 response has its body read; an OK response with an empty body falls
                // through to the 404 error below.
                if (null != response && response.StatusCode == HttpStatusCode.OK)
                {
                    Stream stream = response.GetResponseStream();
                    Encoding encoding = Encoding.GetEncoding("utf-8");
                    StreamReader streamReader = new StreamReader(stream, encoding);
                    string content = streamReader.ReadToEnd();
                    response.Close();
                    if (!string.IsNullOrEmpty(content))
                    {
                        // The remote body is stored as a plain string under param.result and is
                        // not parsed as JSON.
                        return result = new JObject
                        (
                            new JProperty("head", new JObject(
                                new JProperty("code", "200"),
                                new JProperty("msg", "返回验证成功！"),
                                new JProperty("version", "1.0")
                             )),
                             new JProperty("param", new JObject(
                                new JProperty("result", content)
                             ))
                        ).ToString();
                    }
                }
                return result = ErrorToJson("404", "远程服务器失败!", "易报服务器无响应");
            }
            catch (Exception)
            {
                // GetResponse throws WebException for error status codes, so those responses end
                // here along with network and read failures.
                return result = ErrorToJson("500", "远程服务器失败!", "服务器失败!");
            }
        }
        #endregion
    }
}
