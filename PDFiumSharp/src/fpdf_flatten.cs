/*
 * Passes a page and an integer flag to PDFium's page flatten call and returns the native integer
 * result unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    public unsafe class fpdf_flatten
    {
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_Flatten")]
            internal static extern int FPDFPageFlatten(global::System.IntPtr page, int nFlag);
        }

        public static int FPDFPageFlatten(global::PDFiumSharp.Native.FpdfPageT page, int nFlag)
        {
            // A null page reaches the native call as IntPtr.Zero, and nFlag is passed through as
            // given.
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageFlatten(__arg0, nFlag);
            return __ret;
        }
    }
}
