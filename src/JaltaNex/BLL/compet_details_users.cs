/*
 * Stores per-stage user results and builds rankings, listings and an export table from them.
 * ResultScroe reads a stage's scored entries in rank order and writes each entry's rank and win
 * flag back through the inherited Update. It then returns either all entries or the leading ones.
 * The other methods only read: stage and competition listings, a user's profile fields, and an
 * export table with display captions.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 参赛用户的阶段成绩
    /// </summary>
    public class compet_details_users : TableBLL<Model.compet_details_users>
    {
        public compet_details_users() : base("id") { }

        /// <summary>
        /// 按成绩（再按用时）给阶段排名，写回名次和是否胜出（名次不超过 rank_num）；
        /// isRank 大于 0 时返回全部，否则返回前 rank_num 名（rank_num 为空或 0 时全部）
        /// </summary>
        public List<Model.compet_details_users> ResultScroe(Model.compet_details cd, int isRank)
        {
            // Negative scores are left out of ranking; equal scores are ordered by lower used_time
            // first.
            DataSet ds = DbHelperSQL.Query("select * from compet_details_users where score>=0 and cd_id=@cd_id order by score desc,used_time",
                new Dictionary<string, object> { { "@cd_id", cd.cd_id } });
            List<Model.compet_details_users> list = DataTableToList(ds.Tables[0]);
            for (int i = 0; i < list.Count; i++)
            {
                list[i].rank = i + 1;
                // rank_num is nullable, and with no value the comparison is false, so nobody wins;
                // e.g. rank_num 3 over five entries gives ranks 1–5 and is_win 1,1,1,0,0.
                list[i].is_win = list[i].rank <= cd.rank_num ? 1 : 0;
                // One update per entry, each on its own connection, rewriting every column from
                // the values just read plus the new rank and is_win.
                Update(list[i]);
            }
            // All entries are returned when isRank is positive or rank_num is null, zero or
            // negative; otherwise only the first rank_num.
            if (isRank > 0 || !(cd.rank_num > 0))
            {
                return list;
            }
            // Take stops at the end of the list, so a rank_num above the entry count returns every
            // entry.
            return list.Take(cd.rank_num.Value).ToList();
        }

        /// <summary>
        /// 大赛某阶段（examType 为空时全部阶段）的参赛记录
        /// </summary>
        public DataSet GetUserDetailList(long competId, string examType, string orderBy)
        {
            // orderBy is appended as written and must carry its own order by keywords; @exam_type
            // is sent even when examType is empty.
            return DbHelperSQL.Query("select * from (select c.compet_id,c.title,c.sub_title,u.user_id,u.cd_id,c.state,cd.exam_type,u.score,cd.begin_time,cd.end_time,u.is_win,u.rank,u.used_time"
                + " from compet_details_users u inner join compet_details cd on cd.cd_id=u.cd_id inner join compet c on c.compet_id=u.compet_id) x"
                + " where compet_id=@compet_id" + (string.IsNullOrEmpty(examType) ? "" : " and exam_type=@exam_type") + " " + orderBy,
                new Dictionary<string, object> { { "@compet_id", competId }, { "@exam_type", examType } });
        }

        /// <summary>
        /// 用户信息：Name, Phone, Gender, Birthday, Address, Avatar
        /// </summary>
        public DataSet GetUserMes(string userId)
        {
            return DbHelperSQL.Query("select real_name as Name,mobile_phone as Phone,gender as Gender,birthday as Birthday,address as Address,avatar as Avatar from users where user_id=@user_id",
                new Dictionary<string, object> { { "@user_id", userId } });
        }

        /// <summary>
        /// 导出大赛结果，列标题为表头
        /// </summary>
        public DataTable getExportInfo(string strWhere, string orderBy)
        {
            // strWhere and orderBy are inserted as written and must be non-empty, since where and
            // order by are always emitted; conditions may use compet_id, which the inner query
            // exposes though the outer select drops it.
            DataTable dt = DbHelperSQL.Query("select user_id,real_name,mobile_phone,stage_title,score,used_time,rank from (select u.compet_id,u.user_id,us.real_name,us.mobile_phone,s.title as stage_title,u.score,u.used_time,u.rank"
                + " from compet_details_users u left join users us on us.user_id=u.user_id left join compet_details cd on cd.cd_id=u.cd_id left join stage s on s.id=cd.exam_type) x"
                + " where " + strWhere + " order by " + orderBy).Tables[0];
            string[] captions = { "用户名", "姓名", "电话", "大赛阶段", "成绩", "用时", "排名" };
            for (int i = 0; i < captions.Length; i++)
            {
                // Captions map by position to the seven selected columns, so the select list and
                // this array must stay in the same order.
                dt.Columns[i].Caption = captions[i];
            }
            return dt;
        }
    }
}
