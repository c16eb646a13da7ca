/*
 * Changes a user's password after confirming the old one, and answers with a JSON string holding a
 * head section (code, message, version) and a param section (user_id, mobile_phone). The change
 * method passes user_id, old password and mobile phone to the business layer's UserLogin, writes
 * the new password through Common.Utils.MD5, stamps the update time and saves with Update. The
 * check method reads the same ParamsBody fields and calls ThrowException with ErrorCode.ParamError
 * when one is empty.
 */
using Newtonsoft.Json.Linq;
using JaltaNex.Model;
using System;
using System.Web;
using JaltaNex.Common;

namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    ///     用户登录及注册接口
    /// </summary>
    public partial class AccountController : CustomApiController
    {

        #region 修改用户密码

        /// <summary>
        /// 修改用户密码 - 业务处理
        /// </summary>
        private string ChanageUserPassword()
        {
            string resultData = string.Empty;
            //第1步: 获取请求参数
            string user_id = ParamsBody.user_id.ToString(), oldPassword = ParamsBody.password.ToString(), mobile_phone = ParamsBody.mobile_phone.ToString();
            string newPassword = ParamsBody.new_password.ToString();

            //第2步: 验证旧密码是否符合规则
            users user = _bll.UserLogin(user_id, oldPassword, mobile_phone);
            if (user == null)
            {
                ThrowException(203, "原始密码不正确");
            }
            //第3步: 如果用户原密码正确,则修改密码
            user.password = Common.Utils.MD5(newPassword);
            // Formatting and parsing back drops the fraction of a second, so 12:30:45.678 is
            // stored as 12:30:45.
            user.update_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            if (_bll.Update(user))
            {
                //编写返回结果集JSON串
                resultData = new JObject(
                    new JProperty("head", new JObject(new JProperty("code", "200"), new JProperty("msg", "恭喜，修改密码成功！"), new JProperty("version", this.Version))),
                    new JProperty("param", new JObject(
                                    new JProperty("user_id", user.user_id),
                                    new JProperty("mobile_phone", mobile_phone)
                            ))).ToString();
            }
            else
            {
                ThrowException(202, "操作失败");
            }
            return resultData;
        }

        /// <summary>
        /// 修改用户密码前,检查请求参数是否符合规则
        /// </summary>
        private void CheckParamForChanageUserPassword()
        {

            // Only user_id, password and new_password are checked here; mobile_phone is read by
            // the change method but never checked.
            if (string.IsNullOrEmpty(ParamsBody.user_id.ToString()))
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            if (string.IsNullOrEmpty(ParamsBody.password.ToString()))
                ThrowException(ErrorCode.ParamError, "缺少参数-{password}");
            if (string.IsNullOrEmpty(ParamsBody.new_password.ToString()))
                ThrowException(ErrorCode.ParamError, "缺少参数-{new_password}");
        }

        #endregion



    }
}
