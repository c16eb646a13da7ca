/*
 * CRUD for papers keyed by identity paper_id; Add returns the new id.
 */
namespace JaltaNex.BLL
{
    /// <summary>
    /// 试卷
    /// </summary>
    public class papers : TableBLL<Model.papers>
    {
        public papers() : base("paper_id") { }
    }
}
