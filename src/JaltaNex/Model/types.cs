/*
 * Question type with an int key, a string category_id, a title and an int sort.
 */
namespace JaltaNex.Model
{
    /// <summary>
    /// 题目类型
    /// </summary>
    public class types
    {
        public int type_id { get; set; }
        public string category_id { get; set; }
        public string title { get; set; }
        public int sort { get; set; }
    }
}
