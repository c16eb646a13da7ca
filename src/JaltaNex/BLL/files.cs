namespace JaltaNex.BLL
{
    /// <summary>
    /// 参赛作品
    /// </summary>
    public class files : TableBLL<Model.files>
    {
        /// <summary>
        /// Key column is file_id; all other behaviour comes from TableBLL.
        /// </summary>
        public files() : base("file_id") { }
    }
}
