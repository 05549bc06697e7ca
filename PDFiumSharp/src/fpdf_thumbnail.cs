using System;
using System.Runtime.InteropServices;
using System.Security;
using __IntPtr = global::System.IntPtr;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Static entry points for reading page thumbnails as raw bytes, decoded bytes or a bitmap
    /// handle.
    /// </summary>
    public unsafe class fpdf_thumbnail
    {
        /// <summary>
        /// Get decoded thumbnail of a given page.
        /// </summary>
        /// <returns>
        /// The decoded thumbnail size in bytes. 0 if page does not have a
        /// thumbnail or PDFium is not compiled with libjpeg.
        /// </returns>
        /// <remarks>
        /// The decoded thumbnail of a given page in tightly packed bitmap byte
        /// order. The decoded thumbnail size can be determined by multiplying
        /// the width, height from FPDFPage_GetThumbnailAsBitmap() with 4.
        /// </remarks>
        public static uint FPDFPageGetDecodedThumbnailData(global::PDFiumSharp.Native.FpdfPageT page, IntPtr buffer, uint buflen)
        {
            // The buffer must hold buflen bytes. For example, a thumbnail 100 wide and 80 high
            // decodes to 100 × 80 × 4 = 32000 bytes.
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageGetDecodedThumbnailData((__IntPtr)__arg0, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// Get raw thumbnail data length in bytes of a given page.
        /// </summary>
        /// <returns>
        /// 0 if page does not have a thumbnail, non-zero otherwise.
        /// </returns>
        /// <remarks>
        /// For certain thumbnail encoding type, the decoded thumbnail may be the
        /// same as raw thumbnail data. In such cases, FPDFPage_GetRawThumbnailData
        /// and FPDFPage_GetDecodedThumbnailData will return the same raw thumbnail
        /// data.
        /// </remarks>
        public static uint FPDFPageGetRawThumbnailData(global::PDFiumSharp.Native.FpdfPageT page, IntPtr buffer, uint buflen)
        {
            // The raw length is returned whatever the buffer is, so a first call can learn the
            // size and a second call can fill the buffer.
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageGetRawThumbnailData((__IntPtr)__arg0, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// Get a thumbnail of a given page as a FPDF_BITMAP.
        /// </summary>
        /// <returns>Returns NULL if unable to access the thumbnail's stream.</returns>
        public static global::PDFiumSharp.Native.FpdfBitmapT FPDFPageGetThumbnailAsBitmap(global::PDFiumSharp.Native.FpdfPageT page)
        {
            // A null page becomes a zero handle. A zero result is returned as null, and a new
            // bitmap wrapper is not registered in the map.
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageGetThumbnailAsBitmap((__IntPtr)__arg0);
            global::PDFiumSharp.Native.FpdfBitmapT __result0;
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (global::PDFiumSharp.Native.FpdfBitmapT.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (global::PDFiumSharp.Native.FpdfBitmapT) global::PDFiumSharp.Native.FpdfBitmapT.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FpdfBitmapT.__CreateInstance(__ret);
            return __result0;
        }

        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_GetDecodedThumbnailData")]
            internal static extern uint FPDFPageGetDecodedThumbnailData(global::System.IntPtr page, IntPtr buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_GetRawThumbnailData")]
            internal static extern uint FPDFPageGetRawThumbnailData(global::System.IntPtr page, IntPtr buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_GetThumbnailAsBitmap")]
            internal static extern global::System.IntPtr FPDFPageGetThumbnailAsBitmap(global::System.IntPtr page);
        }
    }
}
