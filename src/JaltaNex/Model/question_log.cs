/*
 * Question log entry. question_id is a string here, unlike the long questions.question_id, so
 * matching the two needs a conversion.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 题目操作日志
    /// </summary>
    public class question_log
    {
        public long id { get; set; }
        public string question_id { get; set; }
        public string action { get; set; }
        public string description { get; set; }
        public string user_id { get; set; }
        public string group_id { get; set; }
        public DateTime add_time { get; set; }
    }
}
