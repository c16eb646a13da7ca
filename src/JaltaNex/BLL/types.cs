/*
 * CRUD for types, keyed by non-identity type_id, so Add returns rows affected.
 */
namespace JaltaNex.BLL
{
    /// <summary>
    /// 题目类型
    /// </summary>
    public class types : TableBLL<Model.types>
    {
        public types() : base("type_id", false) { }
    }
}
