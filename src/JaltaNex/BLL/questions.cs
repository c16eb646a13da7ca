/*
 * CRUD for questions keyed by question_id, plus a joined listing and two bulk statements over id
 * lists. The listing joins each question to its type, option row and category. Bulk audit and
 * delete build their IN lists with DbHelperSQL.InList, in the same parameter dictionary as the
 * statement's other parameters.
 */
using System.Collections.Generic;
using System.Data;
using JaltaNex.Common.Enums;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 题目
    /// </summary>
    public class questions : TableBLL<Model.questions>
    {
        public questions() : base("question_id") { }

        /// <summary>
        /// 题目及其选项（JSON）、类型名称和分类名称；q 为题目（类型列改名，使 type_id 只指 t），t 为类型；top 为 0 时取全部
        /// </summary>
        public DataSet GetListOfQuestionsAndAnswer(int top, string strWhere, string orderBy)
        {
            // A positive top adds a TOP clause, e.g. 10 gives "select top 10 ..."; zero or less
            // returns all rows. strWhere should hold only a condition, because an order by is
            // always appended after it. A question with several option rows appears once per row.
            return DbHelperSQL.Query("select " + (top > 0 ? "top " + top + " " : "")
                + "q.question_id,q.category_id,t.type_id,q.type_enum,q.question,q.link_url,q.tags,q.letter,q.read_level,q.hits,q.price,q.star_level,q.status,q.score,q.exercises,q.issue_time,q.add_time,q.update_time,"
                + "o.[option],t.title as type_title,c.title as catagory_title from (select question_id,category_id,type_id as question_type_id,type_enum,question,link_url,tags,letter,read_level,hits,price,star_level,status,score,exercises,issue_time,add_time,update_time from questions) q"
                + " left join types t on t.type_id=q.question_type_id left join question_option o on o.question_id=q.question_id left join category c on c.category_id=q.category_id"
                + Where(strWhere) + " order by " + orderBy);
        }

        /// <summary>
        /// 后台题目列表
        /// </summary>
        public DataSet GetQuestionList(string strWhere)
        {
            // Lists all matching rows, newest question_id first.
            return GetListOfQuestionsAndAnswer(0, strWhere, "q.question_id desc");
        }

        /// <summary>
        /// 批量设为已审核
        /// </summary>
        public bool AuditList(string ids)
        {
            // @status goes in first, and InList then adds @id0, @id1 ... to the same dictionary
            // without clashing with it.
            var parameters = new Dictionary<string, object> { { "@status", (int)StatusEnum.Examined } };
            // True when at least one row changed; a malformed id throws inside InList before any
            // SQL runs.
            return DbHelperSQL.ExecuteSql("update questions set status=@status where question_id in (" + DbHelperSQL.InList(ids, parameters) + ")", parameters) > 0;
        }

        public bool DeleteList(string ids)
        {
            var parameters = new Dictionary<string, object>();
            return DbHelperSQL.ExecuteSql("delete from questions where question_id in (" + DbHelperSQL.InList(ids, parameters) + ")", parameters) > 0;
        }
    }
}
