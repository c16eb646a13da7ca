/*
 * One user's result on a stage. id and cd_id default to 0, and every other value member is
 * nullable. score and used_time are decimal, so fractions stay exact.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 参赛用户的阶段成绩
    /// </summary>
    public class compet_details_users
    {
        public long id { get; set; }
        public string user_id { get; set; }
        public long? compet_id { get; set; }
        public long cd_id { get; set; }
        public int? is_win { get; set; }
        public decimal? score { get; set; }
        public int? rank { get; set; }
        public long? file_id { get; set; }
        public long? paper_id { get; set; }
        public DateTime? add_time { get; set; }
        public decimal? used_time { get; set; }
        public int? times { get; set; }
    }
}
