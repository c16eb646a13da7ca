/*
 * System log entry in which every member is a string except the long id and the non-nullable
 * add_time.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 系统日志
    /// </summary>
    public class sys_log
    {
        public long id { get; set; }
        public string action_type { get; set; }
        public string admin_id { get; set; }
        public string description { get; set; }
        public string login_ip { get; set; }
        public DateTime add_time { get; set; }
    }
}
