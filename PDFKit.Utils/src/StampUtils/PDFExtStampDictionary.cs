/*
 * Holds the three string fields of a stamp's extension dictionary. It converts the Content string
 * to and from a key/value dictionary through ContentSerializer, so callers can work with Content
 * as pairs instead of as raw text.
 */
using System;
using System.Collections.Generic;

namespace PDFKit.Utils.StampUtils
{
    /// <summary>
    /// 印章扩展用到的字典
    /// </summary>
    public class PDFExtStampDictionary
    {
        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 模板
        /// </summary>
        public string Template { get; set; }
        /// <summary>
        /// 其他扩展内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 标识是否全部都是默认属性
        /// </summary>
        internal bool AllPropertiesAreDefault
        {
            get
            {
                // True only when Type, Template and Content are all null or empty; a single
                // non-empty field makes it false.
                if (string.IsNullOrEmpty(Type) &&
                    string.IsNullOrEmpty(Template) &&
                    string.IsNullOrEmpty(Content))
                    return true;

                return false;
            }
        }

        public void SetContentDictionary(Dictionary<string, string> contentDict)
        {
            // A null or empty dictionary stores an empty string in Content.
            Content = Utils.StampUtils.StampTemplates.ContentSerializer.Serialize(contentDict);
        }

        public Dictionary<string, string> GetContentDictionary()
        {
            // Returns null, not an empty dictionary, when Content is null or empty.
            return Utils.StampUtils.StampTemplates.ContentSerializer.Deserialize(Content);
        }
    }
}
