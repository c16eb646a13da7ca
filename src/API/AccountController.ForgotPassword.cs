/*
 * Runs a two-step forgotten-password flow. First, the phone and action fields are posted to a
 * remote service, whose base URL comes from the IdsUrl app setting, so that it sends a
 * verification code; the result comes back as a JSON envelope with head and param objects. Second,
 * a user is looked up by mobile_phone and an MD5 hash of new_password is stored, and the reply
 * returns user_id. Each CheckParam method rejects missing ParamsBody fields through
 * ThrowException, and the action method that goes with it reads the same fields.
 */
namespace JaltaNex.Web.Controllers.API
{
    #region

    using System;
    using System.Net;
    using System.Text;
    using JaltaNex.Common;
    using JaltaNex.Model;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    #endregion

    /// <summary>
    /// 用户account Controller
    /// </summary>
    public partial class AccountController : CustomApiController
    {
        /// <summary>
        /// 用户管理
        /// </summary>
        private readonly JaltaNex.BLL.users _bll = new JaltaNex.BLL.users();

        /// <summary>
        /// Holds the last JSON reply built by ForGetPhoneCode; every path of that method assigns it
        /// before returning.
        /// </summary>
        private string _result = string.Empty;

        #region 忘记密码

        /// <summary>
        /// 检查参数(验证码)
        /// </summary>
        private void CheckParamForGetCode()
        {
            // Both phone and action must be non-empty, because both go into the remote request
            // body.
            if (string.IsNullOrEmpty(ParamsBody.phone.ToString())) ThrowException(ErrorCode.ParamError, "缺少参数-{phone}");
            //操作类别ForgetPassword密码找回  ForgetUsername用户名找回
            if (string.IsNullOrEmpty(ParamsBody.action.ToString())) ThrowException(ErrorCode.ParamError, "缺少参数-{action}");
        }

        /// <summary>
        ///  发送验证码
        /// </summary>
        /// <returns></returns>
        private string ForGetPhoneCode()
        {
            var result = string.Empty;
            string toMobilePhone = ParamsBody.phone.ToString();
            string title = ParamsBody.action.ToString();

            // Builds a form-encoded body, e.g. phone 123 and action ForgetPassword give
            // "param=123&title=ForgetPassword".
            var postDataText = "param=" + toMobilePhone + "&title=" + title ?? "";
            var postData = Encoding.UTF8.GetBytes(postDataText);
            var webReq = WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["IdsUrl"] + "/ajaxhandler.ashx?action=SendPhoneVerifyCode") as HttpWebRequest;
            webReq.Method = "POST"; //参考https://developer.mozilla.org/en-US/docs/Web/HTTP/Methods来了解它们的区别
            webReq.ContentType = "application/x-www-form-urlencoded"; //指定了发送给服务器的数据的类型，表单数据的类型是application/x-www-form-urlencoded
            // ContentLength is the UTF-8 byte count, not the character count, so multibyte
            // characters are counted correctly.
            webReq.ContentLength = postData.Length;
            // These request-writing steps sit outside the try, so a failure here propagates to the
            // caller instead of becoming the 500 JSON reply.
            var newStream = webReq.GetRequestStream();
            newStream.Write(postData, 0, postData.Length); //将表单数据放在发送流中
            newStream.Close();
            // 所有web请求在客户端发出请求后一定会从服务端得到一些返回值（如状态码表明请求是否成功等），
            // WebResponse就是服务端返回信息的类，有了这些框架的支持我们可以很容易的获得返回值。
            try
            {
                // HttpWebResponse throws WebException on non-success status codes, which lands in
                // the catch below.
                var webResponse = webReq.GetResponse() as HttpWebResponse;
                if (webResponse != null && webResponse.StatusCode == HttpStatusCode.OK)
                {
                    //返回流
                    var streamReceive = webResponse.GetResponseStream();
                    var encoding = Encoding.GetEncoding("utf-8");

                    //将数组对象解析出来
                    var reply = (JObject)JsonConvert.DeserializeObject(new System.IO.StreamReader(streamReceive, encoding).ReadToEnd());
                    webResponse.Close();
                    // Success requires the remote reply's status field to equal "y"; any other
                    // reply or a non-OK status falls through to the 404 error.
                    if (reply != null && reply["status"].ToString() == "y")
                    {
                        _result = result = new JObject {
                    { "head", new JObject
                                  {
                                      {"code", "200"},
                                      {"msg", "返回验证成功！"},
                                      {"version", "1.0"}
                                  } },{ "param", new JObject(new JProperty("result",_result))}
                        }.ToString();
                        return result;
                    }
                }
                _result = ErrorToJson("404", "远程服务器失败!", "易报服务器无响应");
            }
            catch (Exception)
            {
                _result = ErrorToJson("500", "远程服务器失败!", "服务器失败!");
            }

            return _result;
        }

        #endregion

        #region 修改密码（找回）

        /// <summary>
        /// 修改密码
        /// </summary>
        private string ChanageForgetPassword()
        {
            var result = string.Empty;

            string mobilePhone = ParamsBody.mobile_phone.ToString();
            string newPassword = ParamsBody.new_password.ToString();
            // A phone with no matching user stops here with code 203.
            var model = _bll.ForgotPassword(mobilePhone);
            if (model == null)
            {
                //用户不存在，你咋被流弊穿的呢？
                ThrowException(203, "验证信息有误");
            }

            // Only the MD5 hash of the new password is stored.
            model.password = Utils.MD5(newPassword);
            // Round-tripping through a formatted string drops fractional seconds, e.g.
            // 12:30:45.678 becomes 12:30:45.
            model.update_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // If Update returns false, ThrowException is called with code 202.
            if (_bll.Update(model))
            {
                result = new JObject
                {
                    { "head", new JObject
                                  {
                                      {"code", "200"},
                                      {"msg", "恭喜，设置密码成功！"},
                                      {"version", Version}
                                  } },
                    { "param", new JObject
                    {
                        {"user_id", model.user_id},
                        {"mobile_phone", mobilePhone}
                    }}
                }.ToString();
            }
            else
            {
                ThrowException(202, "操作失败");
            }

            return result;
        }

        /// <summary>
        /// 检查参数(修改密码通过验证码--修改密码)
        /// </summary>
        private void CheckParamForChanageForgotPassword()
        {
            // The string cast yields null for an absent field, so IsNullOrEmpty rejects both
            // missing and empty values.
            if (string.IsNullOrEmpty((string)ParamsBody.mobile_phone)) ThrowException(ErrorCode.ParamError, "缺少参数-{mobile_phone}");
            if (string.IsNullOrEmpty((string)ParamsBody.new_password)) ThrowException(ErrorCode.ParamError, "缺少参数-{new_password}");
        }
        #endregion

    }
}
