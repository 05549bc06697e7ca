/*
 * Converts between two index spaces of a PDFium text page, one call in each direction. Each passes
 * the text page's pointer, with IntPtr.Zero for null, together with the index it is given, and
 * returns the native integer unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    public unsafe class fpdf_searchex
    {
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFText_GetCharIndexFromTextIndex")]
            internal static extern int FPDFTextGetCharIndexFromTextIndex(global::System.IntPtr text_page, int nTextIndex);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFText_GetTextIndexFromCharIndex")]
            internal static extern int FPDFTextGetTextIndexFromCharIndex(global::System.IntPtr text_page, int nCharIndex);
        }

        /// <summary>
        /// nTextIndex is forwarded as given, and any out-of-range result is whatever the native
        /// call returns.
        /// </summary>
        public static int FPDFTextGetCharIndexFromTextIndex(global::PDFiumSharp.Native.FpdfTextpageT text_page, int nTextIndex)
        {
            var __arg0 = text_page is null ? global::System.IntPtr.Zero : text_page.__Instance;
            var __ret = __Internal.FPDFTextGetCharIndexFromTextIndex(__arg0, nTextIndex);
            return __ret;
        }

        /// <summary>
        /// The inverse direction of FPDFTextGetCharIndexFromTextIndex, with the same pointer and
        /// index handling.
        /// </summary>
        public static int FPDFTextGetTextIndexFromCharIndex(global::PDFiumSharp.Native.FpdfTextpageT text_page, int nCharIndex)
        {
            var __arg0 = text_page is null ? global::System.IntPtr.Zero : text_page.__Instance;
            var __ret = __Internal.FPDFTextGetTextIndexFromCharIndex(__arg0, nCharIndex);
            return __ret;
        }
    }
}
