/*
 * CRUD for paper_details keyed by identity id; Add returns the new id.
 */
namespace JaltaNex.BLL
{
    /// <summary>
    /// 试卷答题详情
    /// </summary>
    public class paper_details : TableBLL<Model.paper_details>
    {
        public paper_details() : base("id") { }
    }
}
