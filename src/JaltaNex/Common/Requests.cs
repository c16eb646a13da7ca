/*
 * Reads fields posted in the current HTTP request's form; GetFormInt builds on GetFormString's
 * empty-string fallback to parse integers.
 */
using System.Web;

namespace JaltaNex.Common
{
    /// <summary>
    /// 读取当前请求（HttpContext.Current.Request.Form）的表单值
    /// </summary>
    public static class Requests
    {
        /// <summary>
        /// 取表单值；没有该项时返回空字符串
        /// </summary>
        /// <param name="strName">表单项名称</param>
        public static string GetFormString(string strName)
        {
            // Needs a live HttpContext.Current, so it works only on a request thread.
            return HttpContext.Current.Request.Form[strName] ?? string.Empty;
        }

        /// <summary>
        /// 取表单值并转为整数；没有该项或不是整数时返回默认值
        /// </summary>
        /// <param name="strName">表单项名称</param>
        /// <param name="defValue">默认值</param>
        public static int GetFormInt(string strName, int defValue = 0)
        {
            int value;
            // A missing field, "abc" or "99999999999" (beyond int range) all yield defValue.
            return int.TryParse(GetFormString(strName).Trim(), out value) ? value : defValue;
        }
    }
}
