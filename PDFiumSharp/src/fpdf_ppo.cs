/*
 * Exposes PDFium's calls for moving content between documents. They cover importing pages by an
 * index array or by a page-range string, tiling several source pages onto each page of a new
 * document, turning a source page into an XObject and then into a form page object, closing the
 * XObject, and copying viewer preferences. Wrapper arguments become raw pointers, with IntPtr.Zero
 * for null. Pointer results become wrappers through __GetOrCreateInstance without caching, so a
 * zero result comes back as null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    public unsafe class fpdf_ppo
    {
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_ImportPagesByIndex")]
            internal static extern bool FPDF_ImportPagesByIndex(global::System.IntPtr dest_doc, global::System.IntPtr src_doc, int* page_indices, uint length, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_ImportPages")]
            internal static extern bool FPDF_ImportPages(global::System.IntPtr dest_doc, global::System.IntPtr src_doc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string pagerange, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_ImportNPagesToOne")]
            internal static extern global::System.IntPtr FPDF_ImportNPagesToOne(global::System.IntPtr src_doc, float output_width, float output_height, ulong num_pages_on_x_axis, ulong num_pages_on_y_axis);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_NewXObjectFromPage")]
            internal static extern global::System.IntPtr FPDF_NewXObjectFromPage(global::System.IntPtr dest_doc, global::System.IntPtr src_doc, int src_page_index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_CloseXObject")]
            internal static extern void FPDF_CloseXObject(global::System.IntPtr xobject);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_NewFormObjectFromXObject")]
            internal static extern global::System.IntPtr FPDF_NewFormObjectFromXObject(global::System.IntPtr xobject);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_CopyViewerPreferences")]
            internal static extern bool FPDF_CopyViewerPreferences(global::System.IntPtr dest_doc, global::System.IntPtr src_doc);
        }

        /// <summary>
        /// page_indices must be the first element of a contiguous run of at least length ints, for
        /// example ref idx[0] with int[] idx = {0, 2} and length 2. The fixed block pins it only
        /// for the duration of the native call.
        /// </summary>
        public static bool FPDF_ImportPagesByIndex(global::PDFiumSharp.Native.FpdfDocumentT dest_doc, global::PDFiumSharp.Native.FpdfDocumentT src_doc, ref int page_indices, uint length, int index)
        {
            var __arg0 = dest_doc is null ? global::System.IntPtr.Zero : dest_doc.__Instance;
            var __arg1 = src_doc is null ? global::System.IntPtr.Zero : src_doc.__Instance;
            fixed (int* __page_indices0 = &page_indices)
            {
                var __arg2 = new IntPtr(__page_indices0);
                var __ret = __Internal.FPDF_ImportPagesByIndex(__arg0, __arg1, (int*) __arg2, length, index);
                return __ret;
            }
        }

        /// <summary>
        /// pagerange is converted by the UTF8Marshaller custom marshaler before the call, so the
        /// native side receives UTF-8 bytes rather than UTF-16.
        /// </summary>
        public static bool FPDF_ImportPages(global::PDFiumSharp.Native.FpdfDocumentT dest_doc, global::PDFiumSharp.Native.FpdfDocumentT src_doc, string pagerange, int index)
        {
            var __arg0 = dest_doc is null ? global::System.IntPtr.Zero : dest_doc.__Instance;
            var __arg1 = src_doc is null ? global::System.IntPtr.Zero : src_doc.__Instance;
            var __ret = __Internal.FPDF_ImportPages(__arg0, __arg1, pagerange, index);
            return __ret;
        }

        /// <summary>
        /// The tile counts are ulong and are passed as given. For example, 2 and 2 request a 2 × 2
        /// grid, four source pages per output page. A zero native result comes back as null.
        /// </summary>
        public static global::PDFiumSharp.Native.FpdfDocumentT FPDF_ImportNPagesToOne(global::PDFiumSharp.Native.FpdfDocumentT src_doc, float output_width, float output_height, ulong num_pages_on_x_axis, ulong num_pages_on_y_axis)
        {
            var __arg0 = src_doc is null ? global::System.IntPtr.Zero : src_doc.__Instance;
            var __ret = __Internal.FPDF_ImportNPagesToOne(__arg0, output_width, output_height, num_pages_on_x_axis, num_pages_on_y_axis);
            global::PDFiumSharp.Native.FpdfDocumentT __result0;
            __result0 = global::PDFiumSharp.Native.FpdfDocumentT.__GetOrCreateInstance(__ret, false);
            return __result0;
        }

        /// <summary>
        /// Returns null when the native call yields zero. Otherwise it returns a new uncached
        /// wrapper for the XObject pointer.
        /// </summary>
        public static global::PDFiumSharp.Native.FpdfXobjectT FPDF_NewXObjectFromPage(global::PDFiumSharp.Native.FpdfDocumentT dest_doc, global::PDFiumSharp.Native.FpdfDocumentT src_doc, int src_page_index)
        {
            var __arg0 = dest_doc is null ? global::System.IntPtr.Zero : dest_doc.__Instance;
            var __arg1 = src_doc is null ? global::System.IntPtr.Zero : src_doc.__Instance;
            var __ret = __Internal.FPDF_NewXObjectFromPage(__arg0, __arg1, src_page_index);
            global::PDFiumSharp.Native.FpdfXobjectT __result0;
            __result0 = global::PDFiumSharp.Native.FpdfXobjectT.__GetOrCreateInstance(__ret, false);
            return __result0;
        }

        /// <summary>
        /// Only the pointer is passed. The FpdfXobjectT wrapper keeps its __Instance value after
        /// this call.
        /// </summary>
        public static void FPDF_CloseXObject(global::PDFiumSharp.Native.FpdfXobjectT xobject)
        {
            var __arg0 = xobject is null ? global::System.IntPtr.Zero : xobject.__Instance;
            __Internal.FPDF_CloseXObject(__arg0);
        }

        /// <summary>
        /// Builds the result wrapper from the returned pointer without registering it, so repeated
        /// calls never share wrappers through the map.
        /// </summary>
        public static global::PDFiumSharp.Native.FpdfPageobjectT FPDF_NewFormObjectFromXObject(global::PDFiumSharp.Native.FpdfXobjectT xobject)
        {
            var __arg0 = xobject is null ? global::System.IntPtr.Zero : xobject.__Instance;
            var __ret = __Internal.FPDF_NewFormObjectFromXObject(__arg0);
            global::PDFiumSharp.Native.FpdfPageobjectT __result0;
            __result0 = global::PDFiumSharp.Native.FpdfPageobjectT.__GetOrCreateInstance(__ret, false);
            return __result0;
        }

        /// <summary>
        /// The bool result uses default BOOL marshalling: a four-byte native value where nonzero
        /// means true.
        /// </summary>
        public static bool FPDF_CopyViewerPreferences(global::PDFiumSharp.Native.FpdfDocumentT dest_doc, global::PDFiumSharp.Native.FpdfDocumentT src_doc)
        {
            var __arg0 = dest_doc is null ? global::System.IntPtr.Zero : dest_doc.__Instance;
            var __arg1 = src_doc is null ? global::System.IntPtr.Zero : src_doc.__Instance;
            var __ret = __Internal.FPDF_CopyViewerPreferences(__arg0, __arg1);
            return __ret;
        }
    }
}
