/*
 * Stage-detail row keyed by the long cd_id. Every other value member is nullable, so unset times,
 * counts and compet_id read null rather than 0 or DateTime.MinValue.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 大赛阶段详情
    /// </summary>
    public class compet_details
    {
        public long cd_id { get; set; }
        public long? compet_id { get; set; }
        public string category_id { get; set; }
        public int? type_id { get; set; }
        public string exam_type { get; set; }
        public DateTime? begin_time { get; set; }
        public DateTime? end_time { get; set; }
        public string unit { get; set; }
        public int? quantity { get; set; }
        public int? question_amount { get; set; }
        public int? test_time { get; set; }
        public int? join_time { get; set; }
        public string tags { get; set; }
        public int? rank_num { get; set; }
    }
}
