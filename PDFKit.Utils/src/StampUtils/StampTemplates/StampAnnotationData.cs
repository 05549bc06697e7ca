/*
 * Builds a snapshot of a PDF stamp annotation for drawing or display: its size, its colour with
 * opacity applied, its parsed dates, author and subject, the template's content dictionary and a
 * default text. The one-argument Create looks up the annotation's extension dictionary through
 * StampUtil and passes it to the two-argument overload. That overload asks StampUtil for a
 * matching template and returns null when none is found, so callers must handle a null result.
 */
using PDFKit.Utils.StampUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace PDFKit.Utils.StampUtils.StampTemplates
{
    /// <summary>
    /// 用来保存某个印章注释的数据
    /// </summary>
    public class StampAnnotationData
    {
        /// <summary>
        /// 印章内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 反序列化 <see cref="Content"/> 后的字典
        /// </summary>
        public Dictionary<string, string> ContentDictionary { get; set; }

        /// <summary>
        /// 注释宽度
        /// </summary>
        public double Width { get; set; }
        /// <summary>
        /// 注释高度
        /// </summary>
        public double Height { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTimeOffset? CreateDate { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTimeOffset? ModificationDate { get; set; }

        /// <summary>
        /// 作者
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        public string Subject { get; set; }
    
        /// <summary>
        /// 根据注释数据创建一个 <see cref="StampAnnotationData"/>实例。
        /// 会自动尝试获取该注释的扩展字典
        /// 注意：请确保
        /// 1. 已经使用<see cref="PDFExtStampComponentFactory"/>类进行了信息配置。
        /// 2. 已经使用<see cref="PdfStampAnnotation.SetStampType"/>方法进行了类型的设置
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public static StampAnnotationData Create(Patagames.Pdf.Net.Annotations.PdfStampAnnotation annotation)
        {
            //获取该注释的扩展属性。如果没有使用<see cref="PDFExtStampComponentFactory"/>类进行配置，则返回null
            var extDict = Utils.StampUtils.StampUtil.GetPDFExtStampDictionary(annotation);
            // The overload receives the extension dictionary unchanged, even when it is null.
            return Create(annotation, extDict);
        }

        public static StampAnnotationData Create(Patagames.Pdf.Net.Annotations.PdfStampAnnotation annotation, PDFExtStampDictionary extDict)
        {
            // Without a template no data is built, and the method returns null at the end.
            var template = Utils.StampUtils.StampUtil.GetTemplate(annotation,extDict);

            if (template != null)
            {
                var pdfColor = annotation.Color;
                // Width and Height are taken from the annotation's rectangle.
                var rc = annotation.GetRECT();
                // TryParseModificationDate is used for both dates; a value that cannot be parsed
                // leaves that date null.
                DateTimeOffset? cDate = null;
                DateTimeOffset? mDate = null;
                DateTimeOffset outDate;
                if (PdfAttributeUtils.TryParseModificationDate(annotation.CreationDate, out outDate))
                {
                    cDate = outDate;
                }
                if (PdfAttributeUtils.TryParseModificationDate(annotation.ModificationDate, out outDate))
                {
                    mDate = outDate;
                }
                // Computed first so that the same dictionary feeds both the default text and
                // ContentDictionary.
                Dictionary<string, string> dict = template.GetContentDictionary(annotation, extDict);
                // Alpha is the colour's alpha scaled by Opacity; for example, A 255 with Opacity
                // 0.5 gives 127.5, which the byte cast truncates to 127. Each channel is capped at
                // 255 before the cast.
                StampAnnotationData data = new StampAnnotationData()
                {
                    Content = StampDefaultTextTemplate.GetDefaultText(annotation, extDict, dict),
                    ContentDictionary = dict,
                    Width = rc.Width,
                    Height = rc.Height,
                    Color = Color.FromArgb((byte)Math.Min(255, pdfColor.A * annotation.Opacity), (byte)Math.Min(255, pdfColor.R), (byte)Math.Min(255, pdfColor.G), (byte)Math.Min(255, pdfColor.B)),
                    CreateDate = cDate,
                    ModificationDate = mDate,
                    Name = annotation.Name,
                    Subject = annotation.Subject
                };

                return data;
            }

            return null;
        }
    }
}
