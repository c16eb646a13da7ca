/*
 * Handles three user-account API actions: saving an uploaded avatar image, logging out, and
 * returning a stored user profile. Each action has a CheckParamFor... method that calls
 * ThrowException when a required ParamsBody field is empty. The actions take user_id from
 * ParamsBody and load the users record through _bll.GetModel. Each reply is a JSON string with a
 * "head" object (code, msg, Version) and, on success, a "param" object.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using JaltaNex.Model;
using System.Net.Sockets;
using System.IO;
using JaltaNex.Common;

namespace JaltaNex.Web.Controllers.API
{
    //账户
    public partial class AccountController : CustomApiController
    {
        /// <summary>
        /// Decodes the uploaded bytes as an image and saves them as a new JPEG file, then sets the
        /// user's avatar to that file and updates the record. Returns the success JSON, or an
        /// ErrorMessge "400" reply when _bll.Update returns false.
        /// </summary>
        private string UpdateUserAvatar()
        {
            string result = String.Empty;
            string user_id = ParamsBody.user_id.ToString();
            byte[] imgbyte = ParamsBody.avatar;
            // MapPath turns the site-relative folder into a physical path. The folder is created
            // on the first upload so that Save does not fail on a missing directory.
            var path = HttpContext.Current.Server.MapPath("/upload/avatar");
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            // Guid "N" format gives 32 hex digits with no hyphens, so each upload is written to
            // its own file name instead of replacing an earlier avatar.
            var filepath = String.Format("{0}/" + Guid.NewGuid().ToString("N") + ".jpg", path);
            // Image.FromStream needs its stream to stay open for as long as the image is used,
            // hence the nested usings. Bytes that are not a readable image make FromStream throw.
            using (var ms = new System.IO.MemoryStream(imgbyte))
            using (var bitmap = System.Drawing.Image.FromStream(ms))
            {
                // Saving with ImageFormat.Jpeg re-encodes any input format, so the stored file
                // matches its .jpg extension.
                bitmap.Save(filepath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            var item = _bll.GetModel(user_id);
            if (item == null)
            {
                ThrowException(202, "获取用户信息失败!");
            }
            // Stores a site-relative URL built from the same file name, not the physical path
            // returned by MapPath.
            item.avatar = "/upload/avatar/" + Path.GetFileName(filepath);
            // The round trip through a string drops fractions of a second: 10:15:30.847 becomes
            // 10:15:30.
            item.update_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            if (_bll.Update(item))
            {
                result = new JObject
                     {
                        new JProperty("head",new JObject
                            { 
                                new JProperty("code","200"),
                                new JProperty("msg","恭喜，头像上传成功！"),
                                new JProperty("version",Version)
                    }),
                        new JProperty("param",new JObject {
                            new JProperty("user_id",user_id),
                            new JProperty("avatar",item.avatar)
                    })
                     }.ToString();
            }
            else
            {
                result = ErrorMessge("400", "上传头像失败!");
            }
            return result;
        }

        /// <summary>
        /// Requires user_id and avatar to be non-empty once converted to string; otherwise raises
        /// ErrorCode.ParamError naming the missing field.
        /// </summary>
        private void CheckParamForUpdateUserAvatar()
        {
            if (String.IsNullOrEmpty(ParamsBody.user_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            }

            if (String.IsNullOrEmpty(ParamsBody.avatar.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{avatar}");
            }
        }

        private string UserLogout()
        {
            // Clears only the session entry. CheckParamForUserLogout requires user_id, but this
            // method does not read it.
            HttpContext.Current.Session["SessionUserInfo"] = null;
            return new JObject(new JProperty("head", new JObject 
                            {
                                new JProperty("code","200"),
                                new JProperty("msg","恭喜，已注销成功！"),
                                new JProperty("version",Version)
                    })).ToString();

        }

        private void CheckParamForUserLogout()
        {
            if (String.IsNullOrEmpty(ParamsBody.user_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            }
        }

        /// <summary>
        /// Looks up the user by user_id and, when a record is found, returns every stored field
        /// under "param" with head code "200".
        /// </summary>
        private string GetUserInfo()
        {
            string user_id = ParamsBody.user_id.ToString();
            JaltaNex.Model.users item = _bll.GetModel(user_id);
            if (item != null)
            {
                return new JObject
                    {
                        new JProperty("head",new JObject
                            { 
                                new JProperty("code","200"),
                                new JProperty("msg","恭喜，注册成功！"),
                                new JProperty("version",Version)
                    }),
                         new JProperty("param",new JObject {
                            new JProperty("user_id",item.user_id),
                            new JProperty("mobile_phone",item.mobile_phone),
                            new JProperty("id_card",item.id_card),
                            new JProperty("secret_key",item.secret_key),
                            new JProperty("group_id",item.group_id),                    
                            new JProperty("real_name",item.real_name),
                            new JProperty("nickname",item.nickname),
                            new JProperty("qq",item.qq),
                            new JProperty("gender",item.gender),
                            new JProperty("avatar",item.avatar),
                            new JProperty("qr_code",item.qr_code),
                            new JProperty("exp",item.exp),
                            new JProperty("level",item.level),                           
                            new JProperty("province_id",item.province_id),
                            new JProperty("city_id",item.city_id),
                            new JProperty("district_id",item.district_id),
                            new JProperty("point",item.point),
                            new JProperty("school",item.school),                        
                            new JProperty("grade",item.grade),
                            new JProperty("classes",item.classes),
                            new JProperty("user_type",item.user_type),
                            new JProperty("status",item.status),
                            new JProperty("is_online",item.is_online),
                            new JProperty("address",item.address),
                            new JProperty("reg_ip",item.reg_ip),
                            new JProperty("login_ip",item.login_ip),
                            new JProperty("profile",item.profile),
                            new JProperty("birthday",item.birthday),
                            new JProperty("login_time",item.login_time),
                            new JProperty("expiry_date",item.expiry_date),
                            new JProperty("add_time",item.add_time),
                            new JProperty("update_time",item.update_time)
                    })
                     }.ToString();
            }

            // Reached when no record matched; raises code 202 with a lookup-failure message.
            ThrowException(202, "获取用户信息失败!");
            // C# requires a string method to return a value on every path, so this return follows
            // the ThrowException call.
            return "";
        }
        /// <summary>
        /// Applies the same user_id check as the logout action.
        /// </summary>
        private void CheckParamForGetUserInfo()
        {
            if (String.IsNullOrEmpty(ParamsBody.user_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{user_id}");
            }
        }
    }
}
