/*
 * CRUD for stage keyed by id, plus lookup of a competition's final stage and bulk delete or isDel
 * updates over comma-separated id lists built with DbHelperSQL.InList.
 */
using System;
using System.Collections.Generic;
using JaltaNex.Common;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 大赛阶段
    /// </summary>
    public class stage : TableBLL<Model.stage>
    {
        public stage() : base("id") { }

        /// <summary>
        /// 大赛（编号经 DES 加密）按阶段排序的最后一个阶段
        /// </summary>
        public string GetFinalSTage(string competId)
        {
            // The id is decrypted with DESEncrypt and parsed as long first, so null or empty
            // input, which decrypts to "", throws; the stage with the highest sort is chosen.
            object obj = DbHelperSQL.GetSingle("select top 1 cd.exam_type from compet_details cd inner join stage s on s.id=cd.exam_type where cd.compet_id=@compet_id order by s.sort desc",
                new Dictionary<string, object> { { "@compet_id", Convert.ToInt64(DESEncrypt.Decrypt(competId)) } });
            // Returns the exam_type as text, or null when the competition has no stage joined to
            // it.
            return obj == null ? null : obj.ToString();
        }

        public bool DeleteList(string ids)
        {
            var parameters = new Dictionary<string, object>();
            return DbHelperSQL.ExecuteSql("delete from stage where id in (" + DbHelperSQL.InList(ids, parameters) + ")", parameters) > 0;
        }

        /// <summary>
        /// 放入回收站（isDel=1）或还原（isDel=0）
        /// </summary>
        public bool LjDeleteList(string ids, int isDel)
        {
            var parameters = new Dictionary<string, object> { { "@isDel", isDel } };
            // @isDel shares the dictionary with InList's @id parameters; any integer passed is
            // stored.
            return DbHelperSQL.ExecuteSql("update stage set isDel=@isDel where id in (" + DbHelperSQL.InList(ids, parameters) + ")", parameters) > 0;
        }
    }
}
