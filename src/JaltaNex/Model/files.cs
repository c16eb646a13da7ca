/*
 * File record carrying compet_id and cd_id. size is a long and time is plain text. score is the
 * only nullable value member, so an unscored file keeps null there.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 参赛作品
    /// </summary>
    public class files
    {
        public long file_id { get; set; }
        public long compet_id { get; set; }
        public long cd_id { get; set; }
        public string user_id { get; set; }
        public string name { get; set; }
        public string ext { get; set; }
        public string path { get; set; }
        public string cover { get; set; }
        public string time { get; set; }
        public long size { get; set; }
        public string introduction { get; set; }
        public int hits { get; set; }
        public decimal? score { get; set; }
        public DateTime add_time { get; set; }
    }
}
