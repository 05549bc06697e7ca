namespace PDFiumSharp.Native
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// <para> Page objects, fonts and glyph paths (fpdf_edit.h)</para>
    /// </summary>
    public unsafe class fpdf_edit
    {
        /// <summary>
        /// <para>Function: FPDFPage_GetRotation</para>
        /// <para>Get the rotation of |page|: 0 (none), 1 (90 degrees clockwise), 2 (180), 3 (270).</para>
        /// </summary>
        public static int FPDFPageGetRotation(FpdfPageT page)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageGetRotation(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFPage_CountObjects</para>
        /// <para>Get the number of page objects inside |page|.</para>
        /// </summary>
        public static int FPDFPageCountObjects(FpdfPageT page)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageCountObjects(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFPage_GetObject</para>
        /// <para>Get the object at |index| in |page|; NULL on failure.</para>
        /// </summary>
        public static FpdfPageobjectT FPDFPageGetObject(FpdfPageT page, int index)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageGetObject(__arg0, index);
            var __result0 = FpdfPageobjectT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para>Function: FPDFPageObj_GetType</para>
        /// <para>Get the type of |page_object|: FPDF_PAGEOBJ_TEXT (1), PATH (2), IMAGE (3), SHADING (4),</para>
        /// <para>FORM (5), or UNKNOWN (0) on error.</para>
        /// </summary>
        public static int FPDFPageObjGetType(FpdfPageobjectT page_object)
        {
            var __arg0 = page_object is null ? global::System.IntPtr.Zero : page_object.__Instance;
            var __ret = __Internal.FPDFPageObjGetType(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFPageObj_GetBounds</para>
        /// <para>Get the bounding box of |page_object| in page space; true on success.</para>
        /// </summary>
        public static bool FPDFPageObjGetBounds(FpdfPageobjectT page_object, ref float left, ref float bottom, ref float right, ref float top)
        {
            var __arg0 = page_object is null ? global::System.IntPtr.Zero : page_object.__Instance;
            fixed (float* __ptr1 = &left)
            {
                fixed (float* __ptr2 = &bottom)
                {
                    fixed (float* __ptr3 = &right)
                    {
                        fixed (float* __ptr4 = &top)
                        {
                            var __ret = __Internal.FPDFPageObjGetBounds(__arg0, __ptr1, __ptr2, __ptr3, __ptr4);
                            return __ret;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// <para>Function: FPDFTextObj_GetFontSize</para>
        /// <para>Get the font size of the text object |text|; true on success.</para>
        /// </summary>
        public static bool FPDFTextObjGetFontSize(FpdfPageobjectT text, ref float size)
        {
            var __arg0 = text is null ? global::System.IntPtr.Zero : text.__Instance;
            fixed (float* __ptr1 = &size)
            {
                var __ret = __Internal.FPDFTextObjGetFontSize(__arg0, __ptr1);
                return __ret;
            }
        }

        /// <summary>
        /// <para>Function: FPDFTextObj_GetFont</para>
        /// <para>Get the font of the text object |text|; NULL on failure. The font stays owned by the page.</para>
        /// </summary>
        public static FpdfFontT FPDFTextObjGetFont(FpdfPageobjectT text)
        {
            var __arg0 = text is null ? global::System.IntPtr.Zero : text.__Instance;
            var __ret = __Internal.FPDFTextObjGetFont(__arg0);
            var __result0 = FpdfFontT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para>Function: FPDFFont_GetBaseFontName (PDFium exports no FPDFFont_GetFontName)</para>
        /// <para>Get the base name of |font| as UTF-8 into |buffer|. Returns the number of bytes</para>
        /// <para>in the name, including the trailing NUL, or 0 on failure; |buffer| is left</para>
        /// <para>untouched when |length| is too small.</para>
        /// </summary>
        public static ulong FPDFFontGetFontName(FpdfFontT font, sbyte* buffer, ulong length)
        {
            var __arg0 = font is null ? global::System.IntPtr.Zero : font.__Instance;
            var __ret = __Internal.FPDFFontGetFontName(__arg0, buffer, length);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFFont_GetWeight</para>
        /// <para>Get the weight of |font| (typically 400 normal, 700 bold); -1 on failure.</para>
        /// </summary>
        public static int FPDFFontGetWeight(FpdfFontT font)
        {
            var __arg0 = font is null ? global::System.IntPtr.Zero : font.__Instance;
            var __ret = __Internal.FPDFFontGetWeight(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFFont_GetItalicAngle</para>
        /// <para>Get the italic angle of |font| in degrees counter-clockwise from vertical; true on success.</para>
        /// </summary>
        public static bool FPDFFontGetItalicAngle(FpdfFontT font, ref int angle)
        {
            var __arg0 = font is null ? global::System.IntPtr.Zero : font.__Instance;
            fixed (int* __ptr1 = &angle)
            {
                var __ret = __Internal.FPDFFontGetItalicAngle(__arg0, __ptr1);
                return __ret;
            }
        }

        /// <summary>
        /// <para>Function: FPDFFont_GetAscent</para>
        /// <para>Get the ascent of |font| at |font_size|, in page units; true on success.</para>
        /// </summary>
        public static bool FPDFFontGetAscent(FpdfFontT font, float font_size, ref float ascent)
        {
            var __arg0 = font is null ? global::System.IntPtr.Zero : font.__Instance;
            fixed (float* __ptr2 = &ascent)
            {
                var __ret = __Internal.FPDFFontGetAscent(__arg0, font_size, __ptr2);
                return __ret;
            }
        }

        /// <summary>
        /// <para>Function: FPDFFont_GetDescent</para>
        /// <para>Get the descent of |font| at |font_size|, in page units; true on success.</para>
        /// </summary>
        public static bool FPDFFontGetDescent(FpdfFontT font, float font_size, ref float descent)
        {
            var __arg0 = font is null ? global::System.IntPtr.Zero : font.__Instance;
            fixed (float* __ptr2 = &descent)
            {
                var __ret = __Internal.FPDFFontGetDescent(__arg0, font_size, __ptr2);
                return __ret;
            }
        }

        /// <summary>
        /// <para>Function: FPDFFont_GetGlyphWidth</para>
        /// <para>Get the width of |glyph| in |font| at |font_size|; true on success.</para>
        /// </summary>
        public static bool FPDFFontGetGlyphWidth(FpdfFontT font, uint glyph, float font_size, ref float width)
        {
            var __arg0 = font is null ? global::System.IntPtr.Zero : font.__Instance;
            fixed (float* __ptr3 = &width)
            {
                var __ret = __Internal.FPDFFontGetGlyphWidth(__arg0, glyph, font_size, __ptr3);
                return __ret;
            }
        }

        /// <summary>
        /// <para>Function: FPDFFont_GetGlyphPath</para>
        /// <para>Get the path of |glyph| in |font| at |font_size|; NULL on failure. The path stays</para>
        /// <para>owned by the font and is valid until the next call for the same font.</para>
        /// </summary>
        public static FpdfGlyphpathT FPDFFontGetGlyphPath(FpdfFontT font, uint glyph, float font_size)
        {
            var __arg0 = font is null ? global::System.IntPtr.Zero : font.__Instance;
            var __ret = __Internal.FPDFFontGetGlyphPath(__arg0, glyph, font_size);
            var __result0 = FpdfGlyphpathT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para>Function: FPDFGlyphPath_CountGlyphSegments</para>
        /// <para>Get the number of segments in |glyphpath|; -1 on failure.</para>
        /// </summary>
        public static int FPDFGlyphPathCountGlyphSegments(FpdfGlyphpathT glyphpath)
        {
            var __arg0 = glyphpath is null ? global::System.IntPtr.Zero : glyphpath.__Instance;
            var __ret = __Internal.FPDFGlyphPathCountGlyphSegments(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFGlyphPath_GetGlyphPathSegment</para>
        /// <para>Get the segment at |index| in |glyphpath|; NULL on failure.</para>
        /// </summary>
        public static FpdfPathsegmentT FPDFGlyphPathGetGlyphPathSegment(FpdfGlyphpathT glyphpath, int index)
        {
            var __arg0 = glyphpath is null ? global::System.IntPtr.Zero : glyphpath.__Instance;
            var __ret = __Internal.FPDFGlyphPathGetGlyphPathSegment(__arg0, index);
            var __result0 = FpdfPathsegmentT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para>Function: FPDFPathSegment_GetPoint</para>
        /// <para>Get the coordinates of |segment|; true on success.</para>
        /// </summary>
        public static bool FPDFPathSegmentGetPoint(FpdfPathsegmentT segment, ref float x, ref float y)
        {
            var __arg0 = segment is null ? global::System.IntPtr.Zero : segment.__Instance;
            fixed (float* __ptr1 = &x)
            {
                fixed (float* __ptr2 = &y)
                {
                    var __ret = __Internal.FPDFPathSegmentGetPoint(__arg0, __ptr1, __ptr2);
                    return __ret;
                }
            }
        }

        /// <summary>
        /// <para>Function: FPDFPathSegment_GetType</para>
        /// <para>Get the type of |segment|: FPDF_SEGMENT_LINETO (0), BEZIERTO (1), MOVETO (2), or</para>
        /// <para>UNKNOWN (-1) on error.</para>
        /// </summary>
        public static int FPDFPathSegmentGetType(FpdfPathsegmentT segment)
        {
            var __arg0 = segment is null ? global::System.IntPtr.Zero : segment.__Instance;
            var __ret = __Internal.FPDFPathSegmentGetType(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFPathSegment_GetClose</para>
        /// <para>True if |segment| closes the current subpath.</para>
        /// </summary>
        public static bool FPDFPathSegmentGetClose(FpdfPathsegmentT segment)
        {
            var __arg0 = segment is null ? global::System.IntPtr.Zero : segment.__Instance;
            var __ret = __Internal.FPDFPathSegmentGetClose(__arg0);
            return __ret;
        }

        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_GetRotation")]
            internal static extern int FPDFPageGetRotation(global::System.IntPtr page);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_CountObjects")]
            internal static extern int FPDFPageCountObjects(global::System.IntPtr page);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_GetObject")]
            internal static extern global::System.IntPtr FPDFPageGetObject(global::System.IntPtr page, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPageObj_GetType")]
            internal static extern int FPDFPageObjGetType(global::System.IntPtr page_object);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPageObj_GetBounds")]
            internal static extern bool FPDFPageObjGetBounds(global::System.IntPtr page_object, float* left, float* bottom, float* right, float* top);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFTextObj_GetFontSize")]
            internal static extern bool FPDFTextObjGetFontSize(global::System.IntPtr text, float* size);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFTextObj_GetFont")]
            internal static extern global::System.IntPtr FPDFTextObjGetFont(global::System.IntPtr text);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFFont_GetBaseFontName")]
            internal static extern ulong FPDFFontGetFontName(global::System.IntPtr font, sbyte* buffer, ulong length);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFFont_GetWeight")]
            internal static extern int FPDFFontGetWeight(global::System.IntPtr font);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFFont_GetItalicAngle")]
            internal static extern bool FPDFFontGetItalicAngle(global::System.IntPtr font, int* angle);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFFont_GetAscent")]
            internal static extern bool FPDFFontGetAscent(global::System.IntPtr font, float font_size, float* ascent);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFFont_GetDescent")]
            internal static extern bool FPDFFontGetDescent(global::System.IntPtr font, float font_size, float* descent);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFFont_GetGlyphWidth")]
            internal static extern bool FPDFFontGetGlyphWidth(global::System.IntPtr font, uint glyph, float font_size, float* width);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFFont_GetGlyphPath")]
            internal static extern global::System.IntPtr FPDFFontGetGlyphPath(global::System.IntPtr font, uint glyph, float font_size);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFGlyphPath_CountGlyphSegments")]
            internal static extern int FPDFGlyphPathCountGlyphSegments(global::System.IntPtr glyphpath);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFGlyphPath_GetGlyphPathSegment")]
            internal static extern global::System.IntPtr FPDFGlyphPathGetGlyphPathSegment(global::System.IntPtr glyphpath, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPathSegment_GetPoint")]
            internal static extern bool FPDFPathSegmentGetPoint(global::System.IntPtr segment, float* x, float* y);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPathSegment_GetType")]
            internal static extern int FPDFPathSegmentGetType(global::System.IntPtr segment);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPathSegment_GetClose")]
            internal static extern bool FPDFPathSegmentGetClose(global::System.IntPtr segment);
        }
    }
}
