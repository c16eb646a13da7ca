/*
 * CRUD for question_option keyed by identity id; Add returns the new id.
 */
namespace JaltaNex.BLL
{
    /// <summary>
    /// 题目选项
    /// </summary>
    public class question_option : TableBLL<Model.question_option>
    {
        public question_option() : base("id") { }
    }
}
