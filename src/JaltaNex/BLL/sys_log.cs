/*
 * CRUD for sys_log keyed by identity id; Add returns the new id.
 */
namespace JaltaNex.BLL
{
    /// <summary>
    /// 系统日志
    /// </summary>
    public class sys_log : TableBLL<Model.sys_log>
    {
        public sys_log() : base("id") { }
    }
}
