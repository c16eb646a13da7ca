/*
 * Adds two private helpers to the account API controller. One rejects a request whose body value
 * is empty by raising a parameter error. The other packs an error code and two messages into a
 * JSON string.
 */
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// 帐户的接口
    /// </summary>
    public partial class AccountController : CustomApiController
    {
        /// <summary>
        /// 验证传过来的参数是否存在关键信息
        /// </summary>
        private void CheckParamForExistsInfo()
        {
            // The value is turned into text before the test, so any value whose text form is empty
            // counts as missing.
            if (string.IsNullOrEmpty(ParamsBody.value.ToString()))
            {
                // Reports the gap under ErrorCode.ParamError, with the literal text {value} naming
                // the expected field.
                ThrowException(ErrorCode.ParamError, "缺少参数-{value}");
            }
        }

        /// <summary>
        /// 错误信息转换成Json格式
        /// </summary>
        /// <param name="code">错误码</param>
        /// <param name="msg">输出消息</param>
        /// <param name="severmsg">服务器端消息，建议写入日志</param>
        /// <returns>返回json字符串</returns>
        private string ErrorToJson(string code, string msg, string severmsg)
        {
            //返回的json数据
            JObject jsonobj = new JObject(new JProperty("head", new JObject(
                                                 new JProperty("code", code),
                                                 new JProperty("msg", msg),
                                                 new JProperty("severmsg", severmsg)
                                                 ))
                                     );
            // All three fields sit inside a single head object, giving indented output such as
            // {"head":{"code":..,"msg":..,"severmsg":..}}.
            return jsonobj.ToString();
        }
    }
}
