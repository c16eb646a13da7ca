/*
 * Takes a posted JSON object and stores its head and param parts on the controller. After the head
 * check, it dispatches on Method: the body is checked with the case's own validator, then the
 * problem-list or file-list handler builds the reply string. Exceptions become an error string
 * instead of propagating.
 */
using JaltaNex.BLL;
using NPOI.XWPF.UserModel;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// 高校-问题反馈
    /// </summary>
    public partial class ProblemsController : CustomApiController
    {
        [System.Web.Http.HttpPost]
        public string Express([FromBody] Newtonsoft.Json.Linq.JObject jsonData)
        {
            ParamsHead = jsonData["head"];
            ParamsBody = jsonData["param"];
            string returnStr = string.Empty;
            try
            {
                this.CheckParamsOfHead();
                // A Method matching neither case leaves returnStr empty, so an empty string is
                // returned.
                switch (Method)
                {
                    case "co.problems.list":
                        this.CheckParamsOfBody(this.CheckParamForGetListOfProblems);
                        returnStr = GetListOfProblems();
                        break;
                    case "co.files.list":
                        this.CheckParamsOfBody(this.CheckParamForGetListOfFiles);
                        returnStr = GetListOfFiles();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Without an inner exception, the code "505" is paired with the message. Otherwise
                // the outer message is passed first and the inner message second.
                returnStr = ex.InnerException == null ? ErrorMessge("505", ex.Message) : ErrorMessge(ex.Message, ex.InnerException.Message);
            }
            return returnStr;
        }
    }
}
