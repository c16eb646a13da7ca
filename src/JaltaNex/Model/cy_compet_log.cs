/*
 * Competition log entry. Apart from the strings, nothing is nullable, so an unset add_time reads
 * DateTime.MinValue and compet_id reads 0.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 大赛日志
    /// </summary>
    public class cy_compet_log
    {
        public long id { get; set; }
        public long compet_id { get; set; }
        public string action { get; set; }
        public string description { get; set; }
        public string user_id { get; set; }
        public string group_id { get; set; }
        public DateTime add_time { get; set; }
    }
}
