/*
 * One answer on a paper; all five members are non-nullable and default to 0.
 */
namespace JaltaNex.Model
{
    /// <summary>
    /// 试卷答题详情
    /// </summary>
    public class paper_details
    {
        public long id { get; set; }
        public long paper_id { get; set; }
        public long question_id { get; set; }
        public int my_answer { get; set; }
        public int is_right { get; set; }
    }
}
