/*
 * CRUD for compet keyed by compet_id, plus two listing queries. One lists a category's
 * competitions, newest id first, and is narrowed to one group when orgId is given. The other lists
 * a competition's stages with their participant totals, typed as an int column named count.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 大赛
    /// </summary>
    public class compet : TableBLL<Model.compet>
    {
        public compet() : base("compet_id") { }

        /// <summary>
        /// 机构的大赛（orgId 为空时为全部机构）
        /// </summary>
        public DataSet QueryCompetInfoByLibraryId(string category, string orgId)
        {
            var parameters = new Dictionary<string, object> { { "@category_id", category }, { "@group_id", orgId } };
            // The group filter is appended only for a non-empty orgId; @group_id is still sent, as
            // NULL when orgId is null, and is simply unused.
            return DbHelperSQL.Query("select compet_id,title,state,region_limit,max_persons from compet where category_id=@category_id"
                + (string.IsNullOrEmpty(orgId) ? "" : " and group_id=@group_id") + " order by compet_id desc", parameters);
        }

        /// <summary>
        /// 大赛各阶段及其参赛人数：compet_id, exam_type, title, sort, count（int）
        /// </summary>
        public DataSet QueryStageInfoByCompetId(long competId)
        {
            // The subquery counts participant rows per stage detail; the left join keeps detail
            // rows with no stage row, whose title and sort are NULL.
            DataSet ds = DbHelperSQL.Query("select cd.compet_id,cd.exam_type,s.title,s.sort,(select count(*) from compet_details_users u where u.cd_id=cd.cd_id) as total from compet_details cd left join stage s on s.id=cd.exam_type where cd.compet_id=@compet_id order by s.sort",
                new Dictionary<string, object> { { "@compet_id", competId } });
            DataTable dt = ds.Tables[0];
            // total is copied into the new int column count and then removed, so callers see count
            // as an int; e.g. a total of 12 becomes count 12.
            dt.Columns.Add("count", typeof(int));
            foreach (DataRow dr in dt.Rows)
            {
                dr["count"] = Convert.ToInt32(dr["total"]);
            }
            dt.Columns.Remove("total");
            return ds;
        }
    }
}
