/*
 * Exposes PDFium's document-level JavaScript actions: a count, retrieval by index, a close call,
 * and two calls that read an action's name and script into a caller buffer. Each method converts
 * wrapper arguments to raw pointers, with IntPtr.Zero for null, and returns native results
 * unchanged. The one exception is the action retrieval, which wraps its pointer in an
 * FpdfJavascriptActionT. A caller typically reads the count, fetches each index, reads the name
 * and script, then passes the same wrapper back to the close call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    public unsafe class fpdf_javascript
    {
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFDoc_GetJavaScriptActionCount")]
            internal static extern int FPDFDocGetJavaScriptActionCount(global::System.IntPtr document);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFDoc_GetJavaScriptAction")]
            internal static extern global::System.IntPtr FPDFDocGetJavaScriptAction(global::System.IntPtr document, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFDoc_CloseJavaScriptAction")]
            internal static extern void FPDFDocCloseJavaScriptAction(global::System.IntPtr javascript);

            /// <summary>
            /// char is a 16-bit UTF-16 unit in C#, so the buffer holds UTF-16 text. Its size and
            /// meaning are settled between the caller and the native function.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFJavaScriptAction_GetName")]
            internal static extern uint FPDFJavaScriptActionGetName(global::System.IntPtr javascript, char* buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFJavaScriptAction_GetScript")]
            internal static extern uint FPDFJavaScriptActionGetScript(global::System.IntPtr javascript, char* buffer, uint buflen);
        }

        public static int FPDFDocGetJavaScriptActionCount(global::PDFiumSharp.Native.FpdfDocumentT document)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __ret = __Internal.FPDFDocGetJavaScriptActionCount(__arg0);
            return __ret;
        }

        /// <summary>
        /// The native pointer goes through __GetOrCreateInstance with saveInstance false. A zero
        /// result becomes null, and a pointer not already registered gets a fresh, unregistered
        /// wrapper on every call.
        /// </summary>
        public static global::PDFiumSharp.Native.FpdfJavascriptActionT FPDFDocGetJavaScriptAction(global::PDFiumSharp.Native.FpdfDocumentT document, int index)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __ret = __Internal.FPDFDocGetJavaScriptAction(__arg0, index);
            global::PDFiumSharp.Native.FpdfJavascriptActionT __result0;
            __result0 = global::PDFiumSharp.Native.FpdfJavascriptActionT.__GetOrCreateInstance(__ret, false);
            return __result0;
        }

        public static void FPDFDocCloseJavaScriptAction(global::PDFiumSharp.Native.FpdfJavascriptActionT javascript)
        {
            var __arg0 = javascript is null ? global::System.IntPtr.Zero : javascript.__Instance;
            // Only the native pointer is handed over, and the managed wrapper itself is left
            // unchanged by this call.
            __Internal.FPDFDocCloseJavaScriptAction(__arg0);
        }

        /// <summary>
        /// buffer and buflen go to the native call untouched. The caller must allocate or pin the
        /// buffer, and the uint result is returned as the native call gives it.
        /// </summary>
        public static uint FPDFJavaScriptActionGetName(global::PDFiumSharp.Native.FpdfJavascriptActionT javascript, char* buffer, uint buflen)
        {
            var __arg0 = javascript is null ? global::System.IntPtr.Zero : javascript.__Instance;
            var __ret = __Internal.FPDFJavaScriptActionGetName(__arg0, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// Same buffer contract as FPDFJavaScriptActionGetName, but reads the action's script text
        /// instead of its name.
        /// </summary>
        public static uint FPDFJavaScriptActionGetScript(global::PDFiumSharp.Native.FpdfJavascriptActionT javascript, char* buffer, uint buflen)
        {
            var __arg0 = javascript is null ? global::System.IntPtr.Zero : javascript.__Instance;
            var __ret = __Internal.FPDFJavaScriptActionGetScript(__arg0, buffer, buflen);
            return __ret;
        }
    }
}
