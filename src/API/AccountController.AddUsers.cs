/*
 * Registers a user from the request body: it reads the fields of ParamsBody, builds a users record
 * with fixed defaults and saves it through _bll.Add. On success it links the user to the
 * competition in compet_id, stores the custom form answers as user_form_value rows and returns a
 * JSON string with a head block and the saved profile. A failure while storing form answers does
 * not undo the registration; its message is returned in the response's form field instead. If the
 * add fails, ThrowException is called with code 202.
 */
using System;
using System.Web;
using System.Web.Http;
using JaltaNex.BLL;
using JaltaNex.Model;
using System.Net.Http;
using JaltaNex.Common;
using Newtonsoft.Json.Linq;
namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// 用户相关接口
    /// </summary>
    public partial class AccountController : CustomApiController
    {
        /// <summary>
        /// 添加用户
        /// </summary>
        ///  <param name="user_id">用户学号</param>
        /// <param name="mobile_phone">电话号码</param>
        /// <param name="password">密码</param>
        /// <param name="group_id">用户组ID</param>
        /// <param name="realName">用户真实姓名</param>
        /// <param name="gender">性别：男、女</param>
        /// <param name="avatar">头像相对路径</param>
        /// <param name="province_id">省（代码）</param>
        /// <param name="city_id">市（代码）</param>
        /// <param name="school">学校（一级）</param>
        /// <param name="grade">年级（二级）</param>
        /// <param name="classes">班级（三级）</param>
        /// <param name="address">地址</param>
        /// <param name="units">专业（校）</param>
        /// <param name="form">自定义表单项信息</param>
        /// <returns></returns>
        private string AddUsers()
        {
            // Stays empty unless the add succeeds, so the failure path returns an empty string if
            // ThrowException returns.
            string json = string.Empty;
            string user_id = ParamsBody.user_id.ToString();//用户学号
            string mobile_phone = ParamsBody.mobile_phone.ToString();//电话号码
            string password = ParamsBody.password.ToString();//密码
            string group_id = ParamsBody.group_id.ToString();//用户组ID
            string real_name = ParamsBody.realName.ToString();//用户真实姓名
            string gender = ParamsBody.gender.ToString(); //性别：男女
            // An empty gender falls back to the same default value that the gender comment lists
            // first.
            if (string.IsNullOrEmpty(gender))
            {
                gender = "男";
            }
            string avatar = ParamsBody.avatar.ToString();//头像相对路径
            // Province and city are assigned straight to int, unlike the string fields, which go
            // through ToString.
            int province_id = ParamsBody.province_id;//省（代码）
            int city_id = ParamsBody.city_id;//市（代码）
            string school = ParamsBody.school.ToString();//学校（一级）
            string grade = ParamsBody.grade.ToString();//年级（二级）
            string classes = ParamsBody.classes.ToString();//班级（三级）
            string address = ParamsBody.address.ToString();//地址
            string units = ParamsBody.units.ToString();//专业（校）
            string form = ParamsBody.form.ToString();//自定义表单项
            // Fields the request does not supply are blanked or zeroed. The password is stored
            // only as the result of Utils.MD5. Both IPs come from the current request, and the
            // expiry is set fifty years after now.
            JaltaNex.Model.users model = new JaltaNex.Model.users
            {
                user_id = user_id,
                mobile_phone = mobile_phone,
                id_card = "",
                email = "",
                password = JaltaNex.Common.Utils.MD5(password),
                secret_key = "",
                group_id = group_id,
                real_name = real_name,
                nickname = "",
                qq = "",
                gender = gender,
                avatar = avatar,
                qr_code = "",
                exp = 0,
                level = 0,
                province_id = province_id,
                city_id = city_id,
                district_id = 0,
                point = 0,
                school = school,
                grade = grade,
                classes = classes,
                user_type = "Library",
                status = 1,
                is_online = 0,
                units = units,
                address = address,
                reg_ip = System.Web.HttpContext.Current.Request.UserHostAddress,
                login_ip = System.Web.HttpContext.Current.Request.UserHostAddress,
                profile = "",
                birthday = DateTime.Now,
                login_time = DateTime.Now,
                expiry_date = DateTime.Now.AddYears(50),
                add_time = DateTime.Now,
                update_time = DateTime.Now
            };
            // Everything below runs only after the user row has been saved.
            if (_bll.Add(model))
            {
                // Runs before the form answers are stored, with the competition id taken straight
                // from the request body.
                UserJoinCompet(ParamsBody.compet_id.ToString(), model.user_id);
                string formError = "";
                try
                {
                    // The form string holds three '#'-separated sections, each a comma list. For
                    // example, "a,b#x,y#3,4" stores item 3 with value x and item 4 with value y.
                    // The first section only sets how many rows are written.
                    string[] keys = form.Split('#')[0].Split(',');//自定义表单项主键ID
                    string[] values = form.Split('#')[1].Split(',');//自定义表单项主键ID的值
                    string[] item_ids = form.Split('#')[2].Split(',');//自定义表单项主键ID
                    // If values or item_ids have fewer entries than keys, indexing throws part way
                    // through. Rows already added stay saved.
                    for (int i = 0; i < keys.Length; i++)
                    {
                        //表单项的值
                        JaltaNex.Model.user_form_value valuemodel = new JaltaNex.Model.user_form_value();
                        valuemodel.user_id = model.user_id;
                        // A non-numeric id throws FormatException, which ends the loop.
                        valuemodel.item_id = Convert.ToInt64(item_ids[i]);
                        valuemodel.item_value = values[i];
                        new JaltaNex.BLL.user_form_value().Add(valuemodel);
                    }
                }
                catch (Exception err)
                {
                    // Catches every parse or save error, including an empty form string, which has
                    // no second section. The message is returned to the client instead of failing
                    // the call.
                    formError = err.Message;
                }

                // The head code is the string "200", not a number. Param echoes the saved model,
                // so defaulted fields such as email and birthday reflect the values set above. The
                // form field is empty when all answers were stored.
                json = new JObject(
                    new JProperty("head", new JObject(
                    new JProperty("code", "200"),
                    new JProperty("msg", "恭喜，注册成功！"),
                    new JProperty("version", Version))), new JProperty("param", new JObject(
                new JProperty("user_id", model.user_id),
                new JProperty("group_id", model.group_id),
                new JProperty("email", model.email),
                new JProperty("realName", model.real_name),
                new JProperty("gender", model.gender),
                new JProperty("birthday", model.birthday),
                new JProperty("mobile_phone", model.mobile_phone),
                new JProperty("province_id", model.province_id),
                new JProperty("city_id", model.city_id),
                new JProperty("school", model.school),
                new JProperty("grade", model.grade),
                new JProperty("classes", model.classes),
                new JProperty("address", model.address),
                new JProperty("units", model.units),
                new JProperty("form", formError)
                ))).ToString();
            }
            else
            {
                // Code 202 marks a failed insert. Json is still empty here.
                ThrowException(202, "操作失败");
            }
            return json;
        }
    }
}
