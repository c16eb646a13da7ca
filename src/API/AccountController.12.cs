namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// 注册登录调用的API
    /// </summary>
    public partial class AccountController : CustomApiController
    {
    }
}
