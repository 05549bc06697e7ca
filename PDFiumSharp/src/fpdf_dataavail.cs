using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Bindings for progressive loading: an availability provider is polled with download hints
    /// until the document or page is ready, then the document is taken from it.
    /// </summary>
    public class fpdf_dataavail
    {
        #region Functions
        /// <remarks>
        /// <para>Create a document availability provider.</para>
        /// </remarks>
        /// <param name="file_avail"><para>Pointer to file availability interface (has to be allocated</para>
        /// <para>outside the library).</para></param>
        /// <param name="file">Pointer to a file access interface.</param>
        /// <returns>
        /// <para>A handle to the document availability provider, or <c>null</c> on error.</para>
        /// </returns>
        public static PDFiumSharp.Native.FpdfAvailT FPDFAvailCreate(PDFiumSharp.Native.FX_FILEAVAIL file_avail, PDFiumSharp.Native.FPDF_FILEACCESS file)
        {
            // Both interface structs are passed by address. They have to stay allocated and
            // undisposed for the provider's whole lifetime, since the engine keeps the pointers.
            var __arg0 = file_avail is null ? global::System.IntPtr.Zero : file_avail.__Instance;
            var __arg1 = file is null ? global::System.IntPtr.Zero : file.__Instance;
            var __ret = __Internal.FPDFAvailCreate(__arg0, __arg1);
            PDFiumSharp.Native.FpdfAvailT __result0;
            // A zero pointer means error and becomes null. Known pointers reuse their registered
            // wrapper.
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (PDFiumSharp.Native.FpdfAvailT.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (PDFiumSharp.Native.FpdfAvailT) PDFiumSharp.Native.FpdfAvailT.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FpdfAvailT.__CreateInstance(__ret);
            return __result0;
        }

        /// <remarks>
        /// <para>Destroy the <paramref name="avail"/> document availability provider.</para>
        /// </remarks>
        /// <param name="avail">Handle to document availability provider to be destroyed.</param>
        /// <returns>
        /// <para>None.</para>
        /// </returns>
        public static void FPDFAvailDestroy(PDFiumSharp.Native.FpdfAvailT avail)
        {
            // This does not remove the wrapper from FpdfAvailT's map or clear its pointer, so the
            // managed handle must not be used after this call.
            var __arg0 = avail is null ? global::System.IntPtr.Zero : avail.__Instance;
            __Internal.FPDFAvailDestroy(__arg0);
        }

        /// <remarks>
        /// <para>Check if document is ready for loading, if not, get download hints.</para>
        /// </remarks>
        /// <param name="avail">Handle to document availability provider.</param>
        /// <param name="hints">Pointer to a download hints interface.</param>
        public static int FPDFAvailIsDocAvail(PDFiumSharp.Native.FpdfAvailT avail, PDFiumSharp.Native.FX_DOWNLOADHINTS hints)
        {
            // The raw int status is returned as is; callers keep polling, supplying data the hints
            // ask for, until it reports the document available.
            var __arg0 = avail is null ? global::System.IntPtr.Zero : avail.__Instance;
            var __arg1 = hints is null ? global::System.IntPtr.Zero : hints.__Instance;
            var __ret = __Internal.FPDFAvailIsDocAvail(__arg0, __arg1);
            return __ret;
        }

        /// <remarks>
        /// <para>Get document from the availability provider.</para>
        /// </remarks>
        /// <param name="avail">Handle to document availability provider.</param>
        /// <param name="password">Password for decrypting the PDF file.</param>
        /// <returns>
        /// <para>A handle to the document or <c>null</c> on error.</para>
        /// </returns>
        public static PDFiumSharp.Native.FpdfDocumentT FPDFAvailGetDocument(PDFiumSharp.Native.FpdfAvailT avail, string password)
        {
            var __arg0 = avail is null ? global::System.IntPtr.Zero : avail.__Instance;
            // The password is marshalled as UTF-8 through the CppSharp marshaller; null becomes a
            // null pointer.
            var __ret = __Internal.FPDFAvailGetDocument(__arg0, password);
            PDFiumSharp.Native.FpdfDocumentT __result0;
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (PDFiumSharp.Native.FpdfDocumentT.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (PDFiumSharp.Native.FpdfDocumentT) PDFiumSharp.Native.FpdfDocumentT.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FpdfDocumentT.__CreateInstance(__ret);
            return __result0;
        }

        /// <remarks>
        /// <para>Get the first page number.</para>
        /// </remarks>
        /// <param name="doc">Handle to document.</param>
        /// <returns>
        /// <para>The first page number, or -1 for error.</para>
        /// </returns>
        public static int FPDFAvailGetFirstPageNum(PDFiumSharp.Native.FpdfDocumentT doc)
        {
            var __arg0 = doc is null ? global::System.IntPtr.Zero : doc.__Instance;
            // -1 signals an error, so check it before using the result as an index.
            var __ret = __Internal.FPDFAvailGetFirstPageNum(__arg0);
            return __ret;
        }

        /// <remarks>
        /// <para>Check if page is ready for loading, if not, get the <paramref name="hints"/>.</para>
        /// </remarks>
        /// <param name="avail">Handle to document availability provider.</param>
        /// <param name="page_index">Index number of the page.</param>
        /// <param name="hints">Pointer to the hints.</param>
        public static int FPDFAvailIsPageAvail(PDFiumSharp.Native.FpdfAvailT avail, int page_index, PDFiumSharp.Native.FX_DOWNLOADHINTS hints)
        {
            var __arg0 = avail is null ? global::System.IntPtr.Zero : avail.__Instance;
            // There is no __arg1 because page_index, an int, is passed through unchanged.
            var __arg2 = hints is null ? global::System.IntPtr.Zero : hints.__Instance;
            var __ret = __Internal.FPDFAvailIsPageAvail(__arg0, page_index, __arg2);
            return __ret;
        }

        /// <summary>
        /// Like FPDFAvailIsDocAvail, this returns a raw int status for form data and fills the
        /// hints when data is missing.
        /// </summary>
        public static int FPDFAvailIsFormAvail(PDFiumSharp.Native.FpdfAvailT avail, PDFiumSharp.Native.FX_DOWNLOADHINTS hints)
        {
            var __arg0 = avail is null ? global::System.IntPtr.Zero : avail.__Instance;
            var __arg1 = hints is null ? global::System.IntPtr.Zero : hints.__Instance;
            var __ret = __Internal.FPDFAvailIsFormAvail(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// Returns the native int status without mapping it to a bool.
        /// </summary>
        public static int FPDFAvailIsLinearized(PDFiumSharp.Native.FpdfAvailT avail)
        {
            var __arg0 = avail is null ? global::System.IntPtr.Zero : avail.__Instance;
            var __ret = __Internal.FPDFAvailIsLinearized(__arg0);
            return __ret;
        }
        #endregion

        public unsafe struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAvail_Create")]
            internal static extern global::System.IntPtr FPDFAvailCreate(global::System.IntPtr file_avail, global::System.IntPtr file);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAvail_Destroy")]
            internal static extern void FPDFAvailDestroy(global::System.IntPtr avail);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAvail_IsDocAvail")]
            internal static extern int FPDFAvailIsDocAvail(global::System.IntPtr avail, global::System.IntPtr hints);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAvail_GetDocument")]
            internal static extern global::System.IntPtr FPDFAvailGetDocument(global::System.IntPtr avail, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(global::CppSharp.Runtime.UTF8Marshaller))] string password);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAvail_GetFirstPageNum")]
            internal static extern int FPDFAvailGetFirstPageNum(global::System.IntPtr doc);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAvail_IsPageAvail")]
            internal static extern int FPDFAvailIsPageAvail(global::System.IntPtr avail, int page_index, global::System.IntPtr hints);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAvail_IsFormAvail")]
            internal static extern int FPDFAvailIsFormAvail(global::System.IntPtr avail, global::System.IntPtr hints);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAvail_IsLinearized")]
            internal static extern int FPDFAvailIsLinearized(global::System.IntPtr avail);
        }
    }
}
