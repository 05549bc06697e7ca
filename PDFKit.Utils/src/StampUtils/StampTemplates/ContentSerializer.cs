/*
 * Turns a string dictionary into a "k1=v1&k2=v2" string and back. Each key and value is
 * percent-escaped with Uri.EscapeDataString, so an '&' or '=' inside them cannot be mistaken for a
 * separator. Serialize and Deserialize are used as a pair: empty keys do not survive the round
 * trip, and empty input comes back as null rather than as an empty dictionary.
 */
using PDFKit.Utils.StampUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PDFKit.Utils.StampUtils.StampTemplates
{
    /// <summary>
    /// 序列化反序列化 / 编码解码 Content 字符串的工具类
    /// </summary>
    // 集中处理 Content 的序列化 / 反序列化 / 编码解码
    // k1=v1&k2=v2&...
    // 对 key 和 value 都进行 UrlEncode / UrlDecode，避免特殊字符冲突
    internal static class ContentSerializer
    {
        /// <summary>
        /// 序列化字典
        /// </summary>
        /// <param name="contentDict"></param>
        /// <returns></returns>
        public static string Serialize(Dictionary<string, string> contentDict)
        {
            // Null and empty input both give an empty string, which Deserialize turns back into
            // null.
            if (contentDict == null || contentDict.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            foreach (var kv in contentDict)
            {
                // Empty keys are skipped, and a null value is written as an empty value, so it
                // comes back as "" rather than null.
                if (string.IsNullOrEmpty(kv.Key))
                    continue;

                sb.Append(Uri.EscapeDataString(kv.Key))
                  .Append('=')
                  .Append(Uri.EscapeDataString(kv.Value ?? ""))
                  .Append('&');
            }

            // Every written pair ends with '&', so dropping one character trims the trailing
            // separator; for example, {a:1, b:2} gives "a=1&b=2".
            if (sb.Length > 0)
                sb.Length--; // 去掉最后一个 '&'

            return sb.ToString();
        }

        /// <summary>
        /// 反序列化 k1=v1&k2=v2 为字典
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static Dictionary<string, string> Deserialize(string content)
        {
            if (string.IsNullOrEmpty(content))
                return null;

            // Because keys and values were escaped, every '&' left in the string is a pair
            // separator.
            var pairs = content.Split(new[] { '&' });
            if (pairs == null || pairs.Length == 0)
                return null;

            var result = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i++)
            {
                var kv = pairs[i].Split(new[] { '=' });
                // Pieces without exactly one '=' are skipped, such as the empty piece in
                // "a=1&&b=2" or "a=b=c".
                if (kv == null || kv.Length != 2)
                    continue;

                // An exception while unescaping drops only that pair; when a key repeats, the
                // later value overwrites the earlier one.
                try
                {
                    var key = Uri.UnescapeDataString(kv[0]);
                    var value = Uri.UnescapeDataString(kv[1]);
                    result[key] = value;
                }
                catch
                {
                    // 忽略解析失败的一组
                }
            }
            // Can be an empty, non-null dictionary when no piece was a valid pair.
            return result;
        }
    }
}
