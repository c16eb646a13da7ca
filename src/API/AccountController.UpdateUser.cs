/*
 * Applies a partial profile update to the user named by user_id in the request body. It loads the
 * stored record through _bll, overwrites only the fields the body supplies with non-empty values,
 * stamps update_time and saves. A successful save returns a JSON head object, and a failed one
 * goes to ThrowException with code 202.
 */
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Web.Http;

namespace JaltaNex.Web.Controllers.API
{
    public partial class AccountController : CustomApiController
    {
        /// <summary>
        /// 修改个人信息
        /// </summary>
        /// <returns></returns>
        private string UpdateUser()
        {
            var result = string.Empty;
            // The stored record is loaded first, so fields missing from the body keep their
            // current values when the whole record is written back.
            JaltaNex.Model.users usr = _bll.GetModel(ParamsBody.user_id.ToString());
            // A value is copied only when it is present with non-empty text, so an empty value
            // leaves the stored field unchanged and cannot clear it.
            if (ParamsBody.province_id != null && !string.IsNullOrEmpty(ParamsBody.province_id.ToString()))
            {
                // Text such as "12" parses to 12, and non-numeric text throws FormatException
                // before anything is saved.
                usr.province_id = int.Parse(ParamsBody.province_id.ToString());
            }

            if (ParamsBody.city_id != null && !string.IsNullOrEmpty(ParamsBody.city_id.ToString()))
            {
                usr.city_id = int.Parse(ParamsBody.city_id.ToString());
            }

            if (ParamsBody.units != null && !string.IsNullOrEmpty(ParamsBody.units.ToString()))
            {
                usr.units = ParamsBody.units.ToString();
            }

            if (ParamsBody.classes != null && !string.IsNullOrEmpty(ParamsBody.classes.ToString()))
            {
                usr.classes = ParamsBody.classes.ToString();
            }

            if (ParamsBody.grade != null && !string.IsNullOrEmpty(ParamsBody.grade.ToString()))
            {
                usr.grade = ParamsBody.grade.ToString();
            }

            if (ParamsBody.address != null && !string.IsNullOrEmpty(ParamsBody.address.ToString()))
            {
                usr.address = ParamsBody.address.ToString();
            }

            if (ParamsBody.school != null && !string.IsNullOrEmpty(ParamsBody.school.ToString()))
            {
                usr.school = ParamsBody.school.ToString();
            }

            // Formatting and re-parsing drops the sub-second part, so 10:15:30.734 is stored as
            // 10:15:30.
            usr.update_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            if (_bll.Update(usr))
            {
                // The code is the string "200", not a number.
                result = new JObject(
                new JProperty("head", new JObject(
                    new JProperty("code", "200"),
                    new JProperty("msg", "恭喜，信息更新成功！"),
                    new JProperty("version", Version)
                    )
                )).ToString();
            }
            else { ThrowException(202, "操作失败"); }
            return result;
        }
    }
}
