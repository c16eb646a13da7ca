/*
 * CRUD for compet_details keyed by cd_id; GetModelLists joins stage as cs, so the caller's
 * condition can filter on stage columns while only ccd.* is mapped to models.
 */
using System.Collections.Generic;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 大赛阶段详情
    /// </summary>
    public class compet_details : TableBLL<Model.compet_details>
    {
        public compet_details() : base("cd_id") { }

        /// <summary>
        /// 条件中 ccd 为大赛阶段详情，cs 为阶段
        /// </summary>
        public List<Model.compet_details> GetModelLists(string strWhere)
        {
            return DataTableToList(DbHelperSQL.Query("select ccd.* from compet_details ccd left join stage cs on cs.id=ccd.exam_type" + Where(strWhere)).Tables[0]);
        }
    }
}
