/*
 * Turns short strings into hex tokens and back with DES, using the 8-byte Key field as both key
 * and IV, so equal plaintexts always give equal ciphertexts. Encrypt encodes the text as UTF-8,
 * encrypts it with the DES defaults of CBC and PKCS7 and writes uppercase hex. Decrypt reverses
 * each step.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JaltaNex.Common
{
    /// <summary>
    /// DES 加密/解密（固定密钥），密文为大写十六进制，可直接放进 URL 参数
    /// </summary>
    public static class DESEncrypt
    {
        /// <summary>
        /// 密钥及初始向量（8 字节）
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("JaltaNex");

        /// <summary>
        /// 加密：UTF-8 明文经 DES（CBC，PKCS7）加密后转为大写十六进制
        /// </summary>
        /// <param name="text">明文，null 按空字符串处理</param>
        /// <returns>十六进制密文（如大赛编号加密后用于链接）</returns>
        public static string Encrypt(string text)
        {
            byte[] input = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using (DES des = DES.Create())
            using (ICryptoTransform encryptor = des.CreateEncryptor(Key, Key))
            {
                // Padding rounds the output up to a multiple of 8 bytes; e.g. "12345" (5 bytes)
                // gives 8 bytes or 16 hex characters, and an 8-byte input gives 16 bytes.
                byte[] output = encryptor.TransformFinalBlock(input, 0, input.Length);
                var sb = new StringBuilder(output.Length * 2);
                foreach (byte b in output)
                {
                    // "X2" writes each byte as two uppercase hex digits, e.g. 10 becomes "0A".
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 解密 Encrypt 的结果（十六进制大小写均可）
        /// </summary>
        /// <param name="text">十六进制密文，null 或空返回空字符串</param>
        /// <returns>明文</returns>
        /// <exception cref="FormatException">不是十六进制串</exception>
        /// <exception cref="CryptographicException">密文无效</exception>
        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Surrounding whitespace is removed before hex pairs are read.
            text = text.Trim();
            // Integer division drops an odd trailing character; e.g. 17 characters decode to 8
            // bytes.
            byte[] input = new byte[text.Length / 2];
            for (int i = 0; i < input.Length; i++)
            {
                // Base 16 parsing accepts either letter case and throws FormatException on a
                // non-hex pair.
                input[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }
            using (DES des = DES.Create())
            using (ICryptoTransform decryptor = des.CreateDecryptor(Key, Key))
            {
                // A wrong length or invalid padding makes TransformFinalBlock throw
                // CryptographicException.
                byte[] output = decryptor.TransformFinalBlock(input, 0, input.Length);
                return Encoding.UTF8.GetString(output);
            }
        }
    }
}
