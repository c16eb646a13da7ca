using System.Net.Http;
using System.Web.Http;
using System.Web.Security;
using JaltaNex.BLL;
using JaltaNex.Model;
using JaltaNex.Common;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using Newtonsoft.Json.Linq;
using System.Web;

namespace JaltaNex.Web.Controllers.API
{
    public partial class ExamController : CustomApiController
    {
    }
}
