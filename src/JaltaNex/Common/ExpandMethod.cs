using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using Newtonsoft.Json;

namespace JaltaNex.Common
{
    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class ExpandMethod
    {
        /// <summary>
        /// 表格数据的 JSON 设置：日期格式 yyyy-MM-dd HH:mm:ss
        /// </summary>
        private static readonly JsonSerializerSettings TableJsonSettings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd HH:mm:ss"
        };

        /// <summary>
        /// 字符串转为枚举：可以是成员名称（不区分大小写）或数值
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="value">成员名称或数值字符串</param>
        /// <exception cref="ArgumentException">既不是成员名称也不是数值（含空字符串）</exception>
        public static T ToEnum<T>(this string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// 取枚举值的 [Description] 文字，没有时返回其名称（未定义的值返回数值）
        /// </summary>
        public static string Description(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field != null)
            {
                var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null)
                {
                    return attribute.Description;
                }
            }
            return name;
        }

        /// <summary>
        /// DataTable 转为 JSON 数组：每行一个对象，列名为键，空值为 null，日期为 yyyy-MM-dd HH:mm:ss；
        /// 如 [{"id":1,"title":"..."}]
        /// </summary>
        public static string ToJson(this DataTable dt)
        {
            return JsonConvert.SerializeObject(dt, TableJsonSettings);
        }

        /// <summary>
        /// JSON 字符串反序列化为对象（Newtonsoft.Json）
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="json">JSON 字符串</param>
        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
