/*
 * Takes one JSON request, stores its "head" and "param" parts on the controller, checks the head,
 * then chooses an account operation by the method name. Each case runs a body check before its
 * handler, so a check that throws means the handler never runs. Any exception is turned into an
 * error string by ErrorMessge instead of leaving the action.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Http.Description;
using System.Net.Http;
using System.Web.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Runtime.Remoting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using JaltaNex.Common;
using JaltaNex.Model;
using JaltaNex.BLL;

namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// 注册、登录和忘记密码接口
    /// </summary>
    public partial class AccountController : CustomApiController
    {
        public string Express([FromBody]Newtonsoft.Json.Linq.JObject jsonData)
        {
            // Both parts are kept in properties rather than passed as arguments, because the check
            // and handler methods below read them from the controller. If a key is missing, the
            // property is null.
            this.ParamsHead = jsonData["head"];
            this.ParamsBody = jsonData["param"];
            //返回值
            string resultInfo = string.Empty;
            try
            {
                CheckParamsOfHead();
                // The method name is read only after CheckParamsOfHead has run. A name that
                // matches no case leaves resultInfo as the empty string.
                switch (base.Method)
                {
                    case "co.users.add":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForAddUser);
                        resultInfo = AddUsers();
                        break;
                    case "co.users.exists":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForExistsInfo);
                        resultInfo = ExistsInfo();
                        break;
                    case "co.users.update":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForUpdateUser);
                        resultInfo = UpdateUser();
                        break;
                    // Uses the same body check as co.users.update but calls a different handler.
                    case "co.users.updateuserformvalue":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForUpdateUser);
                        resultInfo = UpdateUserFormValue();
                        break;
                    case "co.users.password":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForChanageUserPassword);
                        resultInfo = ChanageUserPassword();
                        break;
                    case "co.users.forgotpassword":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForChanageForgotPassword);
                        resultInfo = ChanageForgetPassword();
                        break;
                    case "co.users.avatar":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForUpdateUserAvatar);
                        resultInfo = UpdateUserAvatar();
                        break;
                    case "co.users.logout":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForUserLogout);
                        resultInfo = UserLogout();
                        break;
                    case "co.users.userinfo":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForGetUserInfo);
                        resultInfo = GetUserInfo();
                        break;
                    case "co.phone.forgetcode":
                        //验证参数Body
                        CheckParamsOfBody(CheckParamForGetCode);
                        resultInfo = ForGetPhoneCode();
                        break;
                }
            }
            catch (Exception ex)
            {
                // With no inner exception, the code "505" is paired with the message. Otherwise
                // the outer message fills the first argument and the inner message fills the
                // second.
                resultInfo = ex.InnerException == null ? ErrorMessge("505", ex.Message) : ErrorMessge(ex.Message, ex.InnerException.Message);
            }
            // Success and error results both come back as a string, so callers tell them apart by
            // their content.
            return resultInfo;
        }
    }
}
