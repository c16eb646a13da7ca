/*
 * User record with a string key and mostly string fields. No value member is nullable. When unset,
 * exp, level, point, status, is_online and the three region ids read 0. birthday, login_time,
 * expiry_date, add_time and update_time read DateTime.MinValue, so an absent date cannot be told
 * from that value. This class does no hashing: password holds whatever text callers assign.
 */
using System;

namespace JaltaNex.Model
{
    /// <summary>
    /// 用户
    /// </summary>
    public class users
    {
        public string user_id { get; set; }
        public string mobile_phone { get; set; }
        public string id_card { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string secret_key { get; set; }
        public string group_id { get; set; }
        public string real_name { get; set; }
        public string nickname { get; set; }
        public string qq { get; set; }
        public string gender { get; set; }
        public string avatar { get; set; }
        public string qr_code { get; set; }
        public int exp { get; set; }
        public int level { get; set; }
        public int province_id { get; set; }
        public int city_id { get; set; }
        public int district_id { get; set; }
        public int point { get; set; }
        public string school { get; set; }
        public string grade { get; set; }
        public string classes { get; set; }
        public string user_type { get; set; }
        public int status { get; set; }
        public int is_online { get; set; }
        public string units { get; set; }
        public string address { get; set; }
        public string reg_ip { get; set; }
        public string login_ip { get; set; }
        public string profile { get; set; }
        public DateTime birthday { get; set; }
        public DateTime login_time { get; set; }
        public DateTime expiry_date { get; set; }
        public DateTime add_time { get; set; }
        public DateTime update_time { get; set; }
    }
}
