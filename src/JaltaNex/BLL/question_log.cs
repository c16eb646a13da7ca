/*
 * CRUD for question_log keyed by identity id; Add returns the new id.
 */
namespace JaltaNex.BLL
{
    /// <summary>
    /// 题目操作日志
    /// </summary>
    public class question_log : TableBLL<Model.question_log>
    {
        public question_log() : base("id") { }
    }
}
