/*
 * Base class for Web API controllers that reads six header values from a dynamic object, requires
 * each to be non-empty, runs a caller-supplied body check and builds JSON error replies.
 * ParamsHead must be assigned before CheckParamsOfHead runs, which fills the properties that
 * ErrorMessge later reads Version from. Failures are raised as an Exception whose message is the
 * numeric code and whose inner exception holds the text.
 */
using System;
using JaltaNex.BLL;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Web.Http;
using JaltaNex.Common;

namespace JaltaNex.Web.Controllers.API {

    public abstract class CustomApiController : ApiController {

        /// <summary>
        /// 参数 method 指定的方法名
        /// </summary>
        public string Method { get; set; }
        /// <summary>
        /// 参数 app_id 用户账号
        /// </summary>
        public string AppId { get; set; }
        /// <summary>
        /// 参数 timestamp 请求的时间戳yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string Timestamp { get; set; }
        /// <summary>
        /// 参数 format 数据格式
        /// </summary>
        public string Format { get; set; }
        /// <summary>
        /// 参数 version 调用的接口版本
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// 参数 terminal_type 终端类型
        /// </summary>
        public string TerminalType { get; set; }
        /// <summary>
        /// Head头信息（存储格式为JSON）
        /// </summary>
        public object ParamsHead { get; set; }
        /// <summary>
        /// Body信息
        /// </summary>
        public dynamic ParamsBody { get; set; }
        #region 私有方法

        /// <summary>
        /// 处理Http请求Head头中参数信息
        /// </summary>
        protected void CheckParamsOfHead() {
            // Members are bound at runtime, so whether each exists and converts to string depends
            // on the object placed in ParamsHead.
            Method = ((dynamic)ParamsHead).method;
            AppId = ((dynamic)ParamsHead).app_id;
            Timestamp = ((dynamic)ParamsHead).timestamp;
            Format = ((dynamic)ParamsHead).format;
            Version = ((dynamic)ParamsHead).version;
            TerminalType = ((dynamic)ParamsHead).terminal_type;
            // Checks run in this order and the first empty value throws, so if both app_id and
            // format are missing only the app_id message is reported.
            if (string.IsNullOrEmpty(Method)) ThrowException(ErrorCode.ParamError, "缺少参数-{method}");
            if (string.IsNullOrEmpty(AppId)) ThrowException(ErrorCode.ParamError, "缺少参数-{app_id}");
            if (string.IsNullOrEmpty(Timestamp)) ThrowException(ErrorCode.ParamError, "缺少参数-{timestamp}");
            if (string.IsNullOrEmpty(Format)) ThrowException(ErrorCode.ParamError, "缺少参数-{format}");
            if (string.IsNullOrEmpty(Version)) ThrowException(ErrorCode.ParamError, "缺少参数-{version}");
            if (string.IsNullOrEmpty(TerminalType)) ThrowException(ErrorCode.ParamError, "缺少参数-{terminal_type}");
        }

        /// <summary>
        /// 处理HTTP请求Body实体中参数有效性
        /// </summary>
        /// <param name="fun"></param>
        protected void CheckParamsOfBody(DelegateCheckParamOfBody fun) {
            // Only invokes the delegate; all body validation and any throwing is up to the
            // supplied method.
            fun();
        }

        /// <summary>
        /// 返回一个要回复的错误实体
        /// </summary>
        /// <param name="code"></param>
        /// <param name="messg"></param>
        /// <returns></returns>
        protected string ErrorMessge(string code, string messg) {
            // Version comes from the last header read, so it is null when the header had no
            // version or was never processed.
            var json =
                new JObject(
                    new JProperty("head",
                        new JObject(
                            new JProperty("code", code),
                            new JProperty("msg", messg),
                            new JProperty("version", Version)
                        )));

            return json.ToString();
        }

        protected void ThrowException(int code, string msg) {
            // Handlers must read the outer message for the code and InnerException.Message for the
            // text.
            throw new Exception(code.ToString(), new Exception(msg));
        }


        #endregion
    }
}
