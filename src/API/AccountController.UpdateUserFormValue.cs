/*
 * Updates a user's stored record from the posted request body, then rewrites that user's existing
 * custom form answers and returns the result as JSON. The account row is rebuilt from the stored
 * model with only the real name taken from the request, and it is saved before any form answers
 * are touched. Form answers arrive packed in one string and are applied one by one against rows
 * looked up per item. A failure while applying answers does not undo the account update; it is
 * reported in the "form" field of a success response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.Routing;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Net.Http;
using Newtonsoft.Json;
using JaltaNex.Common;
using JaltaNex.Model;
using JaltaNex.BLL;
using System.Web.Http;
using Newtonsoft.Json.Linq;


namespace JaltaNex.Web.Controllers.API
{
    public partial class AccountController : CustomApiController
    {
        /// <summary>
        /// Returns a JSON string with a "head" block and a "param" block, or an empty string if the
        /// account update fails and ThrowException returns.
        /// </summary>
        private string UpdateUserFormValue()
        {
            string re = string.Empty;
            string user_id = ParamsBody.user_id.ToString();
            string password = ParamsBody.password.ToString();
            string group_id = ParamsBody.group_id.ToString();
            string mobile_phone = ParamsBody.mobile_phone.ToString();
            string real_name = ParamsBody.realName.ToString();
            string gender = ParamsBody.gender.ToString();
            string avatar = ParamsBody.avatar.ToString();

            // These are assigned directly rather than converted with ToString, so the posted
            // values must convert to int.
            int province_id = ParamsBody.province_id;
            int city_id = ParamsBody.city_id;

            string school = ParamsBody.school.ToString();
            string grade = ParamsBody.grade.ToString();
            string classes = ParamsBody.classes.ToString();
            string address = ParamsBody.address.ToString();
            string units = ParamsBody.units.ToString();
            string form_value = ParamsBody.form.ToString();

            // The stored record supplies every column of the rebuilt model except user_id and
            // real_name.
            JaltaNex.Model.users model = _bll.GetModel(user_id);

            JaltaNex.Model.users users = new JaltaNex.Model.users()
            {
                user_id = user_id,
                mobile_phone = model.mobile_phone,
                id_card = model.id_card,
                email = model.email,
                password = model.password,
                secret_key = model.secret_key,
                group_id = model.group_id,
                real_name = real_name,
                nickname = model.nickname,
                qq = model.qq,
                gender = model.gender,
                avatar = model.avatar,
                qr_code = model.qr_code,
                exp = model.exp,
                level = model.level,
                province_id = model.province_id,
                city_id = model.city_id,
                district_id = model.district_id,
                point = model.point,
                school = model.school,
                grade = model.grade,
                classes = model.classes,
                user_type = model.user_type,
                status = model.status,
                is_online = model.is_online,
                units = model.units,
                address = model.address,
                reg_ip = model.reg_ip,
                login_ip = model.login_ip,
                profile = model.profile,
                birthday = model.birthday,
                login_time = model.login_time,
                expiry_date = model.expiry_date,
                add_time = model.add_time,
                update_time = model.update_time

            };

            // Form answers are processed only after the account row is saved successfully.
            if (_bll.Update(users))
            {
                // Stays empty unless processing the form answers throws, and is then sent back as
                // the "form" value.
                string error = "";


                try
                {
                    // form_value is three '#'-separated sections, each a comma-separated list:
                    // keys, values, item ids. For "a,b#x,y#5,6", item 5 gets "x" and item 6 gets
                    // "y".
                    string[] form_key = form_value.Split('#')[0].Split(',');
                    string[] form_item = form_value.Split('#')[1].Split(',');
                    string[] item_id = form_value.Split('#')[2].Split(',');
                    // The key count sets the number of iterations, so the value and id lists need
                    // at least as many entries, or indexing throws and is caught below.
                    for (int i = 0; i < form_key.Length; i++)
                    {
                        JaltaNex.Model.user_form_value user_form_value = new JaltaNex.Model.user_form_value();
                        user_form_value.user_id = users.user_id;
                        // A non-numeric id throws FormatException here, which ends the loop
                        // through the catch.
                        user_form_value.item_id = Convert.ToInt64(item_id[i]);
                        user_form_value.item_value = form_item[i];

                        // Finds the user's existing answer row for this item, so the user_id must
                        // also be numeric.
                        List<JaltaNex.Model.user_form_value> existing = new JaltaNex.BLL.user_form_value().GetModelList(" user_id=" + Convert.ToInt64(users.user_id) + " and item_id=" + user_form_value.item_id);
                        // Only existing rows are updated. If no row matches, indexing the empty
                        // list throws, which stops the remaining items, while earlier items stay
                        // updated.
                        user_form_value.id = existing[0].id;

                        new JaltaNex.BLL.user_form_value().Update(user_form_value);
                    }


                }
                catch (Exception ex)
                {
                    // Any exception ends the loop at the failing item and is returned as text
                    // instead of failing the request.
                    error = ex.Message;
                }

                // The head code is "200" even when error is set, so callers must check the "form"
                // value to see whether the answers were applied.
                re = new JObject(
                     new JProperty("head", new JObject(
                         new JProperty("code", "200"),
                         new JProperty("msg", "恭喜，更新成功！"),
                         new JProperty("version", Version)
                         )),
                     new JProperty("param", new JObject(
                         new JProperty("user_id", users.user_id),
                         new JProperty("password", users.password),
                         new JProperty("group_id", users.group_id),
                         new JProperty("email", users.email),
                         new JProperty("realName", users.real_name),
                         new JProperty("gender", users.gender),
                         new JProperty("birthday", users.birthday),
                         new JProperty("mobile_phone", users.mobile_phone),
                         new JProperty("province_id", users.province_id),
                         new JProperty("city_id", users.city_id),
                         new JProperty("school", users.school),
                         new JProperty("grade", users.grade),
                         new JProperty("classes", users.classes),
                         new JProperty("address", users.address),
                         new JProperty("units", users.units),
                         new JProperty("form", error))
                     )
                    ).ToString();

            }
            else
            {
                // Reached when the account update reports failure, and no form answers are
                // processed.
                ThrowException(202, "操作失败");
            }

            return re;
        }


    }
}
