/*
 * Enrols a user in a competition and validates the body of an add-user request. UserJoinCompet
 * decrypts the competition id, loads that competition's detail rows sorted by exam_type, uses
 * checkExamType to choose one row, and inserts a compet_details_users record for the user.
 * checkExamType passes the still-encrypted id to the stage layer. CheckParamForAddUser checks
 * required ParamsBody fields in a fixed order and calls ThrowException for the first empty one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Security;
using JaltaNex.BLL;
using JaltaNex.Model;
using System.Web;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JaltaNex.Common;


namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// 注册登录调用的API
    /// </summary>
    public partial class AccountController : CustomApiController
    {

        ///     <summary>
        /// 用户参加比赛
        ///     </summary>
        ///     <param name="competId"></param>
        ///     <param name="uId"></param>
        /// <returns></returns>
        private Int64 UserJoinCompet(string competId, string uId)
        {
            // Every new participation record starts with a score of -1.
            int score = -1;
            JaltaNex.BLL.compet_details compet_detailsBLL = new JaltaNex.BLL.compet_details ( ) ;
            // The id arrives DES-encrypted; Convert.ToInt64 throws if the decrypted text is not
            // numeric, and the number is then formatted into the filter string.
            List<JaltaNex.Model.compet_details> lst= compet_detailsBLL.GetModelList(string.Format("compet_id={0} order by exam_type asc", Convert.ToInt64(DESEncrypt.Decrypt(competId))));
            JaltaNex.Model.compet_details  compet_details  = new JaltaNex.Model.compet_details();
            // Stays 0 and is returned as such when the competition has no detail rows.
            Int64 p_id=0;
            //用户参与比赛时找的  比赛标识ID，0== 初试，1,复试，如果没有场次，默认一场
            if (lst.Count > 0)
            {
                if(lst.Count==1)
                {
                    compet_details = lst[0];
                }
                else{
                    // Only the first two rows are considered: if the first row's exam_type equals
                    // the final stage, the second row is used, otherwise the first.
                    compet_details = lst[0].exam_type==checkExamType(competId)? lst[1] : lst[0];
                }
                JaltaNex.Model.compet_details_users model = new JaltaNex.Model.compet_details_users();
                model.user_id = uId;
                model.compet_id = Convert.ToInt64(DESEncrypt.Decrypt(competId));
                model.cd_id = compet_details.cd_id;
                model.is_win = 0;
                model.score = score;
                model.rank = 0;
                model.file_id = 0;
                model.paper_id = 0;
                // A fixed date is stored rather than the current time.
                model.add_time = Convert.ToDateTime("1970-01-01");
                // The method returns whatever Add returns for the inserted row.
                p_id = new JaltaNex.BLL.compet_details_users().Add(model);
            }
            return p_id;
        }
        ///     <summary>
        /// 获取比赛的最终阶段
        ///     </summary>
        ///     <param name="competId"></param>
        /// <returns></returns>
        public string checkExamType(string competId)
        {
            JaltaNex.BLL.stage stageBLL = new JaltaNex.BLL.stage() ;
            return stageBLL.GetFinalSTage(competId);
        }
        ///     <summary>
        /// 检查新添加用户参数
        ///     </summary>
        private void CheckParamForAddUser()
        {
            // Each field is cast to string, so a null or missing field is treated as empty.
            if (string.IsNullOrEmpty((string)ParamsBody.password))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{password}");
            }
            if (string.IsNullOrEmpty((string)ParamsBody.mobile_phone))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{mobile_phone}");
            }
            if (string.IsNullOrEmpty((string)ParamsBody.province_id))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{province_id}");
            }
            if (string.IsNullOrEmpty((string)ParamsBody.city_id))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{city_id}");
            }
            if (string.IsNullOrEmpty((string)ParamsBody.units))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{units}");
            }
            if (string.IsNullOrEmpty((string)ParamsBody.compet_id))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{compet_id}");
            }
        }
    }
}
