/*
 * Competition record with a long key and a string category_id. Only begin_time, end_time,
 * add_time, max_persons and region_limit are nullable, so only they can stay null. The other ints,
 * including state, stage and the three is_ flags, read 0 when unset.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 大赛
    /// </summary>
    public class compet
    {
        public long compet_id { get; set; }
        public string category_id { get; set; }
        public int type_id { get; set; }
        public string number { get; set; }
        public string title { get; set; }
        public string sub_title { get; set; }
        public int state { get; set; }
        public int stage { get; set; }
        public DateTime? begin_time { get; set; }
        public DateTime? end_time { get; set; }
        public int? max_persons { get; set; }
        public string cover { get; set; }
        public int? region_limit { get; set; }
        public string age_limit { get; set; }
        public string gender_limit { get; set; }
        public string contents { get; set; }
        public string group_id { get; set; }
        public int templet_id { get; set; }
        public DateTime? add_time { get; set; }
        public int is_forged { get; set; }
        public int is_rank { get; set; }
        public int is_qbank { get; set; }
    }
}
