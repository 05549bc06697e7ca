using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Wrapper for the PDFium catalog query, following the same handle-to-pointer pattern as the
    /// other binding classes.
    /// </summary>
    public class fpdf_catalog
    {
        #region Functions
        /// <remarks>
        /// <para>Returns whether a document is a tagged PDF.</para>
        /// </remarks>
        /// <param name="document">Handle to the document.</param>
        /// <returns>
        /// <para>true if the document is a tagged PDF.</para>
        /// </returns>
        public static bool FPDFCatalogIsTagged(PDFiumSharp.Native.FpdfDocumentT document)
        {
            // A null document is passed as a zero pointer, and the native result for that case is
            // returned unchanged.
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __ret = __Internal.FPDFCatalogIsTagged(__arg0);
            return __ret;
        }
        #endregion

        public unsafe struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFCatalog_IsTagged")]
            internal static extern bool FPDFCatalogIsTagged(global::System.IntPtr document);
        }
    }
}
