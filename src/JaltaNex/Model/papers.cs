/*
 * Paper record in which only user_id is nullable, so score reads 0 and unset times read
 * DateTime.MinValue.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 试卷
    /// </summary>
    public class papers
    {
        public long paper_id { get; set; }
        public string user_id { get; set; }
        public long cd_id { get; set; }
        public long compet_id { get; set; }
        public decimal score { get; set; }
        public DateTime begin_time { get; set; }
        public DateTime end_time { get; set; }
    }
}
