/*
 * Question record in which every value member is non-nullable. When unset, the ints read 0, price
 * reads 0m, and issue_time, add_time and update_time read DateTime.MinValue. type_id is an int and
 * category_id a string, as in types.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 题目
    /// </summary>
    public class questions
    {
        public long question_id { get; set; }
        public string category_id { get; set; }
        public int type_id { get; set; }
        public string type_enum { get; set; }
        public string question { get; set; }
        public string link_url { get; set; }
        public string tags { get; set; }
        public string letter { get; set; }
        public int read_level { get; set; }
        public int hits { get; set; }
        public decimal price { get; set; }
        public int star_level { get; set; }
        public int status { get; set; }
        public int score { get; set; }
        public int exercises { get; set; }
        public DateTime issue_time { get; set; }
        public DateTime add_time { get; set; }
        public DateTime update_time { get; set; }
    }
}
