namespace PDFiumSharp.Native
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// <para> Library, document, page, rendering and bitmap functions (fpdfview.h)</para>
    /// </summary>
#pragma warning disable CS8981 // named after its header, as the other binding classes
    public unsafe class fpdfview
#pragma warning restore CS8981
    {
        /// <summary>
        /// <para>Function: FPDF_InitLibrary</para>
        /// <para>Initialize the PDFium library; call once per process before any other function.</para>
        /// </summary>
        public static void FPDF_InitLibrary()
        {
            __Internal.FPDF_InitLibrary();
        }

        /// <summary>
        /// <para>Function: FPDF_LoadDocument</para>
        /// <para>Open and load a PDF document. |file_path| is UTF-8; |password| may be NULL.</para>
        /// <para>Returns NULL on failure; FPDF_GetLastError tells why.</para>
        /// </summary>
        public static FpdfDocumentT FPDF_LoadDocument(string file_path, string password)
        {
            var __ret = __Internal.FPDF_LoadDocument(file_path, password);
            var __result0 = FpdfDocumentT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para>Function: FPDF_GetLastError</para>
        /// <para>Get the last error code: 0 success, 1 unknown, 2 file not found or could not be</para>
        /// <para>opened, 3 not a PDF or corrupted, 4 password, 5 unsupported security, 6 page.</para>
        /// </summary>
        public static uint FPDF_GetLastError()
        {
            var __ret = __Internal.FPDF_GetLastError();
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDF_CloseDocument</para>
        /// <para>Close a loaded PDF document.</para>
        /// </summary>
        public static void FPDF_CloseDocument(FpdfDocumentT document)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            __Internal.FPDF_CloseDocument(__arg0);
        }

        /// <summary>
        /// <para>Function: FPDF_GetPageCount</para>
        /// <para>Get the total number of pages in |document|.</para>
        /// </summary>
        public static int FPDF_GetPageCount(FpdfDocumentT document)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __ret = __Internal.FPDF_GetPageCount(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDF_LoadPage</para>
        /// <para>Load the page at zero-based |page_index|; NULL on failure.</para>
        /// </summary>
        public static FpdfPageT FPDF_LoadPage(FpdfDocumentT document, int page_index)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __ret = __Internal.FPDF_LoadPage(__arg0, page_index);
            var __result0 = FpdfPageT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para>Function: FPDF_ClosePage</para>
        /// <para>Close a loaded page.</para>
        /// </summary>
        public static void FPDF_ClosePage(FpdfPageT page)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            __Internal.FPDF_ClosePage(__arg0);
        }

        /// <summary>
        /// <para>Function: FPDF_GetPageWidth</para>
        /// <para>Get the page width in points (1/72 inch), with the page's /Rotate applied.</para>
        /// </summary>
        public static double FPDF_GetPageWidth(FpdfPageT page)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDF_GetPageWidth(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDF_GetPageHeight</para>
        /// <para>Get the page height in points (1/72 inch), with the page's /Rotate applied.</para>
        /// </summary>
        public static double FPDF_GetPageHeight(FpdfPageT page)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDF_GetPageHeight(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDF_RenderPageBitmap</para>
        /// <para>Render |page| into |bitmap| at the given display rectangle. |rotate|: 0 normal,</para>
        /// <para>1 90 degrees clockwise, 2 180, 3 270. |flags|: 0 or FPDF_ANNOT, FPDF_LCD_TEXT, ...</para>
        /// </summary>
        public static void FPDF_RenderPageBitmap(FpdfBitmapT bitmap, FpdfPageT page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags)
        {
            var __arg0 = bitmap is null ? global::System.IntPtr.Zero : bitmap.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            __Internal.FPDF_RenderPageBitmap(__arg0, __arg1, start_x, start_y, size_x, size_y, rotate, flags);
        }

        /// <summary>
        /// <para>Function: FPDFBitmap_Create</para>
        /// <para>Create a device independent bitmap: BGRx, or BGRA when |alpha| is non-zero.</para>
        /// <para>NULL on failure.</para>
        /// </summary>
        public static FpdfBitmapT FPDFBitmapCreate(int width, int height, int alpha)
        {
            var __ret = __Internal.FPDFBitmapCreate(width, height, alpha);
            var __result0 = FpdfBitmapT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para>Function: FPDFBitmap_FillRect</para>
        /// <para>Fill a rectangle in |bitmap| with |color|, 0xAARRGGBB; true on success.</para>
        /// </summary>
        public static bool FPDFBitmapFillRect(FpdfBitmapT bitmap, int left, int top, int width, int height, uint color)
        {
            var __arg0 = bitmap is null ? global::System.IntPtr.Zero : bitmap.__Instance;
            var __ret = __Internal.FPDFBitmapFillRect(__arg0, left, top, width, height, color);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFBitmap_GetBuffer</para>
        /// <para>Get the first byte of the bitmap's pixel buffer.</para>
        /// </summary>
        public static global::System.IntPtr FPDFBitmapGetBuffer(FpdfBitmapT bitmap)
        {
            var __arg0 = bitmap is null ? global::System.IntPtr.Zero : bitmap.__Instance;
            var __ret = __Internal.FPDFBitmapGetBuffer(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFBitmap_GetStride</para>
        /// <para>Get the number of bytes per line of |bitmap|.</para>
        /// </summary>
        public static int FPDFBitmapGetStride(FpdfBitmapT bitmap)
        {
            var __arg0 = bitmap is null ? global::System.IntPtr.Zero : bitmap.__Instance;
            var __ret = __Internal.FPDFBitmapGetStride(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para>Function: FPDFBitmap_Destroy</para>
        /// <para>Destroy |bitmap| and release its memory.</para>
        /// </summary>
        public static void FPDFBitmapDestroy(FpdfBitmapT bitmap)
        {
            var __arg0 = bitmap is null ? global::System.IntPtr.Zero : bitmap.__Instance;
            __Internal.FPDFBitmapDestroy(__arg0);
        }

        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_InitLibrary")]
            internal static extern void FPDF_InitLibrary();

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_LoadDocument")]
            internal static extern global::System.IntPtr FPDF_LoadDocument([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(global::CppSharp.Runtime.UTF8Marshaller))] string file_path, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(global::CppSharp.Runtime.UTF8Marshaller))] string password);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_GetLastError")]
            internal static extern uint FPDF_GetLastError();

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_CloseDocument")]
            internal static extern void FPDF_CloseDocument(global::System.IntPtr document);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_GetPageCount")]
            internal static extern int FPDF_GetPageCount(global::System.IntPtr document);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_LoadPage")]
            internal static extern global::System.IntPtr FPDF_LoadPage(global::System.IntPtr document, int page_index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_ClosePage")]
            internal static extern void FPDF_ClosePage(global::System.IntPtr page);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_GetPageWidth")]
            internal static extern double FPDF_GetPageWidth(global::System.IntPtr page);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_GetPageHeight")]
            internal static extern double FPDF_GetPageHeight(global::System.IntPtr page);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_RenderPageBitmap")]
            internal static extern void FPDF_RenderPageBitmap(global::System.IntPtr bitmap, global::System.IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFBitmap_Create")]
            internal static extern global::System.IntPtr FPDFBitmapCreate(int width, int height, int alpha);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFBitmap_FillRect")]
            internal static extern bool FPDFBitmapFillRect(global::System.IntPtr bitmap, int left, int top, int width, int height, uint color);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFBitmap_GetBuffer")]
            internal static extern global::System.IntPtr FPDFBitmapGetBuffer(global::System.IntPtr bitmap);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFBitmap_GetStride")]
            internal static extern int FPDFBitmapGetStride(global::System.IntPtr bitmap);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFBitmap_Destroy")]
            internal static extern void FPDFBitmapDestroy(global::System.IntPtr bitmap);
        }
    }
}
