using System;
using System.Runtime.InteropServices;
using System.Security;
using __IntPtr = global::System.IntPtr;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Static entry points for font lookup and mapping. They hand native handles to and from the
    /// wrapper types above.
    /// </summary>
    public unsafe class fpdf_sysfontinfo
    {
        public static global::PDFiumSharp.Native.FPDF_CharsetFontMap FPDF_GetDefaultTTFMap()
        {
            // The wrapper for the default map is not registered and does not own its memory, so
            // disposing it never frees native data.
            var __ret = __Internal.FPDF_GetDefaultTTFMap();
            global::PDFiumSharp.Native.FPDF_CharsetFontMap __result0;
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (global::PDFiumSharp.Native.FPDF_CharsetFontMap.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (global::PDFiumSharp.Native.FPDF_CharsetFontMap) global::PDFiumSharp.Native.FPDF_CharsetFontMap.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FPDF_CharsetFontMap.__CreateInstance(__ret);
            return __result0;
        }

        /// <summary>
        /// Add a font to the list of mappings from charset to font names.
        /// </summary>
        /// <param name="mapper">A FPDF_CharsetFontMap structure.</param>
        /// <param name="face">Name of the font to add. UTF-8 encoded.</param>
        /// <param name="charset">Character Set to add.</param>
        public static void FPDF_AddInstalledFont(IntPtr mapper, string face, int charset)
        {
            // The face name is converted to UTF-8 by the marshaller. The mapper is a raw pointer,
            // not a wrapper.
            var __arg1 = face;
            __Internal.FPDF_AddInstalledFont((__IntPtr) mapper, __arg1, charset);
        }

        /// <summary>
        /// Set the system font info interface into FPDFSDK.
        /// </summary>
        /// <param name="pFontInfo">Pointer to a FPDF_SYSFONTINFO structure.</param>
        public static void FPDF_SetSystemFontInfo(global::PDFiumSharp.Native.FPDF_SYSFONTINFO pFontInfo)
        {
            // Passes the wrapper's block to native code. That block holds the callback pointers,
            // so the wrapper must not be disposed while native code may still use it.
            var __arg0 = ReferenceEquals(pFontInfo, null) ? global::System.IntPtr.Zero : pFontInfo.__Instance;
            __Internal.FPDF_SetSystemFontInfo((__IntPtr)__arg0);
        }

        /// <summary>
        /// Get default system font info interface for current platform.
        /// </summary>
        /// <returns>
        /// Pointer to a FPDF_SYSFONTINFO structure describing the default
        /// interface, or NULL if the platform doesn't have a default interface.
        /// Application should call FPDF_FreeDefaultSystemFontInfo to free the
        /// returned pointer.
        /// </returns>
        public static global::PDFiumSharp.Native.FPDF_SYSFONTINFO FPDF_GetDefaultSystemFontInfo()
        {
            // The returned wrapper does not own the native memory. Release it with
            // FPDF_FreeDefaultSystemFontInfo, not Dispose, which would free nothing.
            var __ret = __Internal.FPDF_GetDefaultSystemFontInfo();
            global::PDFiumSharp.Native.FPDF_SYSFONTINFO __result0;
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (global::PDFiumSharp.Native.FPDF_SYSFONTINFO.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (global::PDFiumSharp.Native.FPDF_SYSFONTINFO) global::PDFiumSharp.Native.FPDF_SYSFONTINFO.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FPDF_SYSFONTINFO.__CreateInstance(__ret);
            return __result0;
        }

        /// <summary>
        /// Free a default system font info interface.
        /// </summary>
        /// <param name="pFontInfo">
        /// Pointer to a FPDF_SYSFONTINFO structure describing the default font
        /// info interface, as previously returned by
        /// FPDF_GetDefaultSystemFontInfo.
        /// </param>
        public static void FPDF_FreeDefaultSystemFontInfo(global::PDFiumSharp.Native.FPDF_SYSFONTINFO pFontInfo)
        {
            // Passes the handle to be freed by native code. The wrapper keeps the stale address
            // afterwards and must not be used again.
            var __arg0 = ReferenceEquals(pFontInfo, null) ? global::System.IntPtr.Zero : pFontInfo.__Instance;
            __Internal.FPDF_FreeDefaultSystemFontInfo((__IntPtr)__arg0);
        }

        public unsafe struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_GetDefaultTTFMap")]
            internal static extern global::System.IntPtr FPDF_GetDefaultTTFMap();

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_AddInstalledFont")]
            internal static extern void FPDF_AddInstalledFont(global::System.IntPtr mapper, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string face, int charset);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_SetSystemFontInfo")]
            internal static extern void FPDF_SetSystemFontInfo(global::System.IntPtr pFontInfo);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_GetDefaultSystemFontInfo")]
            internal static extern global::System.IntPtr FPDF_GetDefaultSystemFontInfo();

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_FreeDefaultSystemFontInfo")]
            internal static extern void FPDF_FreeDefaultSystemFontInfo(global::System.IntPtr pFontInfo);
        }
    }
}
