/*
 * Static helpers: an MD5 hex digest, pinyin conversion, string splitting and suffix trimming, HTML
 * stripping, random digit strings and the client IP. Only two fields hold state. PinyinTable is
 * filled once from an embedded resource on the first GetPinyinCode call and is only read after
 * that. Rnd is read by Number under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace JaltaNex.Common
{
    /// <summary>
    /// 常用工具方法
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// 拼音表资源名：每行“拼音 汉字...”，覆盖 GB2312 的 6763 个汉字，每字取最常用读音
        /// </summary>
        private const string PinyinResourceName = "JaltaNex.Common.PinyinTable.txt";

        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first calls load the table only once.
        /// If the load throws, the exception is cached and rethrown on every later access to Value.
        /// </summary>
        private static readonly Lazy<Dictionary<char, string>> PinyinTable =
            new Lazy<Dictionary<char, string>>(LoadPinyinTable);

        /// <summary>
        /// One shared instance, because Random is not thread-safe; Number locks on it.
        /// </summary>
        private static readonly Random Rnd = new Random();

        #region 加密

        /// <summary>
        /// MD5 摘要（UTF-8 编码），返回 32 位小写十六进制字符串；用于保存密码
        /// </summary>
        /// <param name="str">原文，null 按空字符串处理</param>
        /// <returns>32 位小写十六进制字符串</returns>
        public static string MD5(string str)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // A null input is hashed as "", so MD5(null) equals MD5("").
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? string.Empty));
                var sb = new StringBuilder(32);
                foreach (byte b in hash)
                {
                    // Each byte becomes two lowercase, zero-padded hex digits (10 gives "0a"), so
                    // the 16-byte digest yields 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        #endregion

        #region 拼音

        /// <summary>
        /// 取汉字的拼音（小写，不带声调，ü 写作 v）；非 GB2312 汉字的字符原样保留
        /// </summary>
        /// <param name="text">要转换的文字，null 或空返回空字符串</param>
        /// <param name="firstLettersOnly">true 只取每个汉字拼音的首字母，false 取完整拼音</param>
        /// <returns>如“中国abc”得 zhongguoabc，首字母为 zgabc</returns>
        public static string GetPinyinCode(string text, bool firstLettersOnly)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            Dictionary<char, string> table = PinyinTable.Value;
            var sb = new StringBuilder(text.Length * (firstLettersOnly ? 1 : 4));
            foreach (char c in text)
            {
                string pinyin;
                // Characters missing from the table, such as Latin letters, digits and
                // punctuation, pass through unchanged.
                if (table.TryGetValue(c, out pinyin))
                {
                    if (firstLettersOnly)
                    {
                        // This is safe because LoadPinyinTable stores only non-empty syllables.
                        sb.Append(pinyin[0]);
                    }
                    else
                    {
                        sb.Append(pinyin);
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 从嵌入资源读取拼音表（首次使用时读取一次）
        /// </summary>
        private static Dictionary<char, string> LoadPinyinTable()
        {
            var table = new Dictionary<char, string>(6800);
            // When no resource has this manifest name the stream is null and the load throws;
            // through Lazy, every later pinyin call then throws the same exception.
            using (Stream stream = typeof(Utils).Assembly.GetManifestResourceStream(PinyinResourceName))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("缺少嵌入资源 " + PinyinResourceName);
                }
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int space = line.IndexOf(' ');
                        // Lines with no space (-1) or a leading space (0) are skipped, so every
                        // stored syllable is non-empty.
                        if (space <= 0)
                        {
                            continue;
                        }
                        string pinyin = line.Substring(0, space);
                        // Each character after the first space becomes a key. A character listed
                        // on several lines keeps the syllable from the last of them.
                        for (int i = space + 1; i < line.Length; i++)
                        {
                            table[line[i]] = pinyin;
                        }
                    }
                }
            }
            return table;
        }

        #endregion

        #region 字符串

        /// <summary>
        /// 按分隔符拆分字符串，去掉空项
        /// </summary>
        /// <param name="strContent">要拆分的字符串，null 或空返回空数组</param>
        /// <param name="strSplit">分隔符（可多个字符），为空时整串作为一项</param>
        public static string[] SplitString(string strContent, string strSplit)
        {
            if (string.IsNullOrEmpty(strContent))
            {
                return new string[0];
            }
            if (string.IsNullOrEmpty(strSplit))
            {
                return new[] { strContent };
            }
            // Whitespace pieces are kept: SplitString("a,,b, ,", ",") gives "a", "b" and " ".
            return strContent.Split(new[] { strSplit }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// 去掉末尾的指定字符串（如拼接条件后多出的 " and "）；末尾不是它时原样返回
        /// </summary>
        /// <param name="str">原字符串，null 返回空字符串</param>
        /// <param name="suffix">要去掉的结尾</param>
        public static string DelLastChar(string str, string suffix)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            // The match is ordinal and removes one occurrence only, so "x=1 and y=2 and " with "
            // and " gives "x=1 and y=2". An empty suffix changes nothing.
            if (!string.IsNullOrEmpty(suffix) && str.EndsWith(suffix, StringComparison.Ordinal))
            {
                return str.Substring(0, str.Length - suffix.Length);
            }
            return str;
        }

        /// <summary>
        /// 去掉末尾的一个逗号
        /// </summary>
        /// <param name="str">原字符串，null 返回空字符串</param>
        public static string DelLastComma(string str)
        {
            return DelLastChar(str, ",");
        }

        /// <summary>
        /// 去掉 HTML：script/style 块、标签、字符实体和换行制表符，并去掉首尾空白
        /// </summary>
        /// <param name="htmlString">含 HTML 的字符串，null 返回空字符串</param>
        public static string DropHTML(string htmlString)
        {
            if (string.IsNullOrEmpty(htmlString))
            {
                return string.Empty;
            }
            // Script and style blocks go first, content included, and \1 makes the closing tag
            // match the opening name. Stripping tags first would leave the script text behind.
            string s = Regex.Replace(htmlString, @"<(script|style)[^>]*?>[\s\S]*?</\1\s*>", "", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]*>", "");
            // Entities are deleted, not decoded: "a&amp;b" becomes "ab".
            s = Regex.Replace(s, @"&(#\d+|#x[0-9a-fA-F]+|[a-zA-Z]+);", "");
            // Only the ends are trimmed; inner spaces stay. For example, "<p>Hi&nbsp;\r\n
            // there</p>" reaches this step as "Hi\r\n there" and ends as "Hi there".
            s = Regex.Replace(s, @"[<>\r\n\t]", "");
            return s.Trim();
        }

        /// <summary>
        /// 生成指定长度的随机数字串（可以 0 开头），用于文件名等
        /// </summary>
        /// <param name="length">位数，不大于 0 返回空字符串</param>
        public static string Number(int length)
        {
            // Math.Max keeps a negative length from reaching StringBuilder, which throws on a
            // negative capacity. The loop then does nothing and "" is returned.
            var sb = new StringBuilder(Math.Max(length, 0));
            lock (Rnd)
            {
                for (int i = 0; i < length; i++)
                {
                    sb.Append((char)('0' + Rnd.Next(10)));
                }
            }
            return sb.ToString();
        }

        #endregion

        #region 请求

        /// <summary>
        /// 当前请求的客户端 IP（HttpContext.Current.Request.UserHostAddress）
        /// </summary>
        public static string GetAddressIp()
        {
            // This needs a live request, because HttpContext.Current is null otherwise. Behind a
            // proxy, the address returned is the proxy's.
            return HttpContext.Current.Request.UserHostAddress;
        }

        #endregion
    }
}
