/*
 * Exposes PDFium's signature queries to C#. FPDF_GetSignatureCount and FPDF_GetSignatureObject
 * find signatures in a document, and the FPDFSignatureObj accessors read fields from one
 * signature. Each public method turns its wrapper argument into a native address, with null
 * becoming IntPtr.Zero, and forwards it with the other arguments to a matching extern in the
 * nested __Internal struct. Buffer methods pass the caller's buffer and length through unchanged
 * and return the native result, so the caller supplies and owns the storage. Only
 * FPDF_GetSignatureObject turns a native pointer back into a managed wrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using __IntPtr = global::System.IntPtr;

namespace PDFiumSharp.Native
{
    public unsafe class fpdf_signature
    {
        public static int FPDF_GetSignatureCount(global::PDFiumSharp.Native.FpdfDocumentT document)
        {
            // A null document is passed on as a zero address instead of throwing here; what
            // happens next is left to pdfium.
            var __arg0 = ReferenceEquals(document, null) ? global::System.IntPtr.Zero : document.__Instance;
            var __ret = __Internal.FPDF_GetSignatureCount((__IntPtr)__arg0);
            return __ret;
        }

        public static global::PDFiumSharp.Native.FpdfSignatureT FPDF_GetSignatureObject(global::PDFiumSharp.Native.FpdfDocumentT document, int index)
        {
            var __arg0 = ReferenceEquals(document, null) ? global::System.IntPtr.Zero : document.__Instance;
            var __ret = __Internal.FPDF_GetSignatureObject((__IntPtr)__arg0, index);
            global::PDFiumSharp.Native.FpdfSignatureT __result0;
            // A zero result becomes null. An address already in FpdfSignatureT's registry returns
            // that same wrapper; any other address gets a new wrapper built through
            // __CreateInstance.
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (global::PDFiumSharp.Native.FpdfSignatureT.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (global::PDFiumSharp.Native.FpdfSignatureT) global::PDFiumSharp.Native.FpdfSignatureT.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FpdfSignatureT.__CreateInstance(__ret);
            return __result0;
        }

        /// <returns>the length of the contents.</returns>
        public static uint FPDFSignatureObjGetContents(global::PDFiumSharp.Native.FpdfSignatureT signature, IntPtr buffer, uint length)
        {
            // buffer is an unmanaged address that the caller must keep valid for the given length
            // during the call; no managed array is pinned here.
            var __arg0 = ReferenceEquals(signature, null) ? global::System.IntPtr.Zero : signature.__Instance;
            var __ret = __Internal.FPDFSignatureObjGetContents((__IntPtr)__arg0, buffer, length);
            return __ret;
        }

        /// <summary>
        /// buffer is taken by ref so a caller can pass the first element of an int array, for
        /// example ref arr[0]. The fixed block pins it so the garbage collector cannot move the
        /// array while native code uses the pointer.
        /// </summary>
        public static uint FPDFSignatureObjGetByteRange(global::PDFiumSharp.Native.FpdfSignatureT signature, ref int buffer, uint length)
        {
            var __arg0 = ReferenceEquals(signature, null) ? global::System.IntPtr.Zero : signature.__Instance;
            fixed (int* __ptrbuffer = &buffer)
            {
                // length is forwarded as given; nothing here compares it with how many ints exist
                // from buffer onward.
                var __ret = __Internal.FPDFSignatureObjGetByteRange((__IntPtr)__arg0, __ptrbuffer, length);
            return __ret;
            }
        }

        /// <returns>the length of the returned string without NUL-termination.</returns>
        public static uint FPDFSignatureObjGetSubFilter(global::PDFiumSharp.Native.FpdfSignatureT signature, sbyte* buffer, uint length)
        {
            // The sbyte pointer lets a caller pass stackalloc or fixed byte storage directly; the
            // pointer is forwarded without copying.
            var __arg0 = ReferenceEquals(signature, null) ? global::System.IntPtr.Zero : signature.__Instance;
            var __ret = __Internal.FPDFSignatureObjGetSubFilter((__IntPtr)__arg0, buffer, length);
            return __ret;
        }

        public static uint FPDFSignatureObjGetReason(global::PDFiumSharp.Native.FpdfSignatureT signature, IntPtr buffer, uint length)
        {
            // Same pass-through contract as FPDFSignatureObjGetContents: the caller's IntPtr
            // buffer and length reach native code unchanged.
            var __arg0 = ReferenceEquals(signature, null) ? global::System.IntPtr.Zero : signature.__Instance;
            var __ret = __Internal.FPDFSignatureObjGetReason((__IntPtr)__arg0, buffer, length);
            return __ret;
        }

        /// <returns>the length of the returned string without NUL-termination.</returns>
        public static uint FPDFSignatureObjGetTime(global::PDFiumSharp.Native.FpdfSignatureT signature, sbyte* buffer, uint length)
        {
            var __arg0 = ReferenceEquals(signature, null) ? global::System.IntPtr.Zero : signature.__Instance;
            var __ret = __Internal.FPDFSignatureObjGetTime((__IntPtr)__arg0, buffer, length);
            return __ret;
        }

        /// <summary>
        /// No buffer is involved here; the permission value comes straight from the native call.
        /// </summary>
        public static uint FPDFSignatureObjGetDocMDPPermission(global::PDFiumSharp.Native.FpdfSignatureT signature)
        {
            var __arg0 = ReferenceEquals(signature, null) ? global::System.IntPtr.Zero : signature.__Instance;
            var __ret = __Internal.FPDFSignatureObjGetDocMDPPermission((__IntPtr)__arg0);
            return __ret;
        }

        /// <summary>
        /// Holds the P/Invoke declarations bound to pdfium.dll with the cdecl convention. Each
        /// EntryPoint keeps the native name with its underscore, for example
        /// FPDFSignatureObj_GetContents, while the C# method name drops it.
        /// SuppressUnmanagedCodeSecurity skips the code-access security stack walk on runtimes that
        /// perform one.
        /// </summary>
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_GetSignatureCount")]
            internal static extern int FPDF_GetSignatureCount(global::System.IntPtr document);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_GetSignatureObject")]
            internal static extern global::System.IntPtr FPDF_GetSignatureObject(global::System.IntPtr document, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFSignatureObj_GetContents")]
            internal static extern uint FPDFSignatureObjGetContents(global::System.IntPtr signature, global::System.IntPtr buffer, uint length);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFSignatureObj_GetByteRange")]
            internal static extern uint FPDFSignatureObjGetByteRange(global::System.IntPtr signature, int* buffer, uint length);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFSignatureObj_GetSubFilter")]
            internal static extern uint FPDFSignatureObjGetSubFilter(global::System.IntPtr signature, sbyte* buffer, uint length);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFSignatureObj_GetReason")]
            internal static extern uint FPDFSignatureObjGetReason(global::System.IntPtr signature, global::System.IntPtr buffer, uint length);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFSignatureObj_GetTime")]
            internal static extern uint FPDFSignatureObjGetTime(global::System.IntPtr signature, sbyte* buffer, uint length);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFSignatureObj_GetDocMDPPermission")]
            internal static extern uint FPDFSignatureObjGetDocMDPPermission(global::System.IntPtr signature);
        }
    }
}
