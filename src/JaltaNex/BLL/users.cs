/*
 * CRUD for users keyed by user_id, which is not identity, so Add turns the row count into a
 * success flag. Login passes the password through Utils.MD5 and compares the result with the
 * stored value. Both login and lookup by phone return the first matching user or null.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JaltaNex.Common;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 用户
    /// </summary>
    public class users : TableBLL<Model.users>
    {
        public users() : base("user_id", false) { }

        /// <summary>
        /// new hides the base Add only for calls through a users reference; a call through a
        /// TableBLL reference runs the base version that returns a long.
        /// </summary>
        public new bool Add(Model.users model)
        {
            return base.Add(model) > 0;
        }

        /// <summary>
        /// 学号或手机号与密码都对时返回该用户，否则 null
        /// </summary>
        public Model.users UserLogin(string userId, string password, string mobilePhone)
        {
            // Either user id or mobile phone may match; when several rows match, only the first is
            // returned.
            DataSet ds = DbHelperSQL.Query("select * from users where (user_id=@user_id or mobile_phone=@mobile_phone) and password=@password",
                new Dictionary<string, object> { { "@user_id", userId }, { "@mobile_phone", mobilePhone }, { "@password", Utils.MD5(password) } });
            return DataTableToList(ds.Tables[0]).FirstOrDefault();
        }

        /// <summary>
        /// 按手机号找回用户，没有时返回 null
        /// </summary>
        public Model.users ForgotPassword(string mobilePhone)
        {
            DataSet ds = DbHelperSQL.Query("select * from users where mobile_phone=@mobile_phone", new Dictionary<string, object> { { "@mobile_phone", mobilePhone } });
            return DataTableToList(ds.Tables[0]).FirstOrDefault();
        }
    }
}
