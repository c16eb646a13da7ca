/*
 * Pairs a long question_id with one option string.
 */
namespace JaltaNex.Model
{
    /// <summary>
    /// 题目选项（JSON）
    /// </summary>
    public class question_option
    {
        public long id { get; set; }
        public long question_id { get; set; }
        public string option { get; set; }
    }
}
