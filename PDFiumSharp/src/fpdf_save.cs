/*
 * Writes a PDFium document out through a caller-supplied file-write structure, either as a copy or
 * with an explicit file version. The document and writer wrappers become raw pointers, with
 * IntPtr.Zero for null. The flags and version values are passed through unchanged, and the native
 * BOOL result comes back as a C# bool.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    public unsafe class fpdf_save
    {
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_SaveAsCopy")]
            internal static extern bool FPDF_SaveAsCopy(global::System.IntPtr document, global::System.IntPtr pFileWrite, uint flags);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_SaveWithVersion")]
            internal static extern bool FPDF_SaveWithVersion(global::System.IntPtr document, global::System.IntPtr pFileWrite, uint flags, int fileVersion);
        }

        /// <summary>
        /// pFileWrite is passed by its __Instance address, so the wrapper must stay undisposed
        /// until the call returns.
        /// </summary>
        public static bool FPDF_SaveAsCopy(global::PDFiumSharp.Native.FpdfDocumentT document, global::PDFiumSharp.Native.FPDF_FILEWRITE_ pFileWrite, uint flags)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __arg1 = pFileWrite is null ? global::System.IntPtr.Zero : pFileWrite.__Instance;
            var __ret = __Internal.FPDF_SaveAsCopy(__arg0, __arg1, flags);
            return __ret;
        }

        /// <summary>
        /// Identical to FPDF_SaveAsCopy except that fileVersion is forwarded as an extra integer
        /// argument.
        /// </summary>
        public static bool FPDF_SaveWithVersion(global::PDFiumSharp.Native.FpdfDocumentT document, global::PDFiumSharp.Native.FPDF_FILEWRITE_ pFileWrite, uint flags, int fileVersion)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __arg1 = pFileWrite is null ? global::System.IntPtr.Zero : pFileWrite.__Instance;
            var __ret = __Internal.FPDF_SaveWithVersion(__arg0, __arg1, flags, fileVersion);
            return __ret;
        }
    }
}
