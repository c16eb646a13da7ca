/*
 * CRUD for cy_compet_log keyed by id, plus a newest-first listing of every log row with its
 * competition title, null when none matches.
 */
using System.Data;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 大赛日志
    /// </summary>
    public class cy_compet_log : TableBLL<Model.cy_compet_log>
    {
        public cy_compet_log() : base("id") { }

        /// <summary>
        /// 日志及其大赛名称
        /// </summary>
        public DataSet GetCompetLog()
        {
            return DbHelperSQL.Query("select l.*,c.title from cy_compet_log l left join compet c on c.compet_id=l.compet_id order by l.id desc");
        }
    }
}
