/*
 * CRUD for category, keyed by non-identity category_id, so Add returns rows affected.
 */
namespace JaltaNex.BLL
{
    /// <summary>
    /// 分类
    /// </summary>
    public class category : TableBLL<Model.category>
    {
        public category() : base("category_id", false) { }
    }
}
