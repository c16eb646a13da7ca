/*
 * Plain data holder for a category: a string key, a title, and four int settings that read 0 until
 * set.
 */
namespace JaltaNex.Model
{
    /// <summary>
    /// 分类
    /// </summary>
    public class category
    {
        public string category_id { get; set; }
        public string title { get; set; }
        public int is_albums { get; set; }
        public int is_attach { get; set; }
        public int page_size { get; set; }
        public int sort { get; set; }
    }
}
