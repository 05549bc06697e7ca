/*
 * Wraps unmanaged memory laid out like the native structure that holds a version number and a
 * pointer to a handler for unsupported content. It also exposes three extension entry points: one
 * registers such a structure, one installs a time callback and one reads a document's page mode.
 * UNSUPPORT_INFO uses the same ownership scheme as IFSDK_PAUSE: __Instance holds the address,
 * owned blocks are registered in a shared map, and Dispose unregisters them and frees only owned
 * memory. The static methods in fpdf_ext convert wrappers and delegates to raw pointers, with
 * IntPtr.Zero for null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    public unsafe class UNSUPPORT_INFO : IDisposable
    {
        /// <summary>
        /// The fixed size matches a 64-bit layout: the 4-byte int, 4 bytes of padding, then one
        /// 8-byte pointer, giving 4 + 4 + 8 = 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct __Internal
        {
            internal int version;

            /// <summary>
            /// Stored as a raw pointer, so a managed handler must be turned into a function pointer
            /// before it is written here.
            /// </summary>
            internal global::System.IntPtr FSDK_UnSupport_Handler;

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="??0_UNSUPPORT_INFO@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }

        /// <summary>
        /// Set only by the constructors that allocate memory themselves, and it decides whether
        /// Dispose calls FreeHGlobal.
        /// </summary>
        protected bool __ownsNativeInstance;

        public global::System.IntPtr __Instance { get; protected set; }

        /// <summary>
        /// Process-wide and thread-safe. Only owned wrappers, or wrappers saved by
        /// __GetOrCreateInstance, appear in it.
        /// </summary>
        internal static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, UNSUPPORT_INFO> NativeToManagedMap = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, UNSUPPORT_INFO>();

        internal static UNSUPPORT_INFO __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new UNSUPPORT_INFO((__Internal*) native.ToPointer(), skipVTables);
        }

        /// <summary>
        /// Zero gives null and a registered address gives the cached wrapper. Otherwise a new
        /// non-owning wrapper is returned, and it is cached only when saveInstance is true.
        /// </summary>
        internal static UNSUPPORT_INFO __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            UNSUPPORT_INFO managed;
            if (PDFiumSharp.Native.UNSUPPORT_INFO.NativeToManagedMap.TryGetValue(native, out managed))
                return managed;
        
            var result = PDFiumSharp.Native.UNSUPPORT_INFO.__CreateInstance(native, skipVTables);
            if (saveInstance)
                PDFiumSharp.Native.UNSUPPORT_INFO.NativeToManagedMap[native] = result;
            return result;
        }

        internal static global::PDFiumSharp.Native.UNSUPPORT_INFO __CreateInstance(global::PDFiumSharp.Native.UNSUPPORT_INFO.__Internal native, bool skipVTables = false)
        {
            return new global::PDFiumSharp.Native.UNSUPPORT_INFO(native, skipVTables);
        }

        /// <summary>
        /// The returned block is sizeof(__Internal), 16 bytes, and belongs to the wrapper that
        /// receives it.
        /// </summary>
        private static void* __CopyValue(global::PDFiumSharp.Native.UNSUPPORT_INFO.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.UNSUPPORT_INFO.__Internal));
            *((global::PDFiumSharp.Native.UNSUPPORT_INFO.__Internal*) ret) = native;
            return ret.ToPointer();
        }

        private UNSUPPORT_INFO(global::PDFiumSharp.Native.UNSUPPORT_INFO.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        protected UNSUPPORT_INFO(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
        
        public UNSUPPORT_INFO()
        {
            // The new block is not cleared, so version and the handler pointer must be written
            // before the structure is registered.
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.UNSUPPORT_INFO.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        public UNSUPPORT_INFO(global::PDFiumSharp.Native.UNSUPPORT_INFO _0)
        {
            // Reads the whole 16-byte struct of _0, so _0 must be non-null and not yet disposed.
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.UNSUPPORT_INFO.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
            *((global::PDFiumSharp.Native.UNSUPPORT_INFO.__Internal*) __Instance) = *((global::PDFiumSharp.Native.UNSUPPORT_INFO.__Internal*) _0.__Instance);
        }
        
        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Returns early once disposed. Otherwise it removes the map entry, frees the block only if
        /// this wrapper owns it, and zeroes __Instance.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (__Instance == IntPtr.Zero)
                return;

            PDFiumSharp.Native.UNSUPPORT_INFO __dummy;
            PDFiumSharp.Native.UNSUPPORT_INFO.NativeToManagedMap.TryRemove(__Instance, out __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Each method replaces null arguments with zero pointers and returns the native result
    /// unchanged.
    /// </summary>
    public unsafe class fpdf_ext
    {
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FSDK_SetUnSpObjProcessHandler")]
            internal static extern bool FSDK_SetUnSpObjProcessHandler(global::System.IntPtr unsp_info);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FSDK_SetTimeFunction")]
            internal static extern void FSDK_SetTimeFunction(global::System.IntPtr func);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFDoc_GetPageMode")]
            internal static extern int FPDFDocGetPageMode(global::System.IntPtr document);
        }

        /// <summary>
        /// The native code receives only the address, so the UNSUPPORT_INFO should stay undisposed
        /// for as long as the handler may be used. The bool result uses the default four-byte BOOL
        /// marshalling, where any nonzero value becomes true.
        /// </summary>
        public static bool FSDK_SetUnSpObjProcessHandler(global::PDFiumSharp.Native.UNSUPPORT_INFO unsp_info)
        {
            var __arg0 = unsp_info is null ? global::System.IntPtr.Zero : unsp_info.__Instance;
            var __ret = __Internal.FSDK_SetUnSpObjProcessHandler(__arg0);
            return __ret;
        }

        public static void FSDK_SetTimeFunction(global::PDFiumSharp.Native.Delegates.Func_long func)
        {
            // GetFunctionPointerForDelegate does not keep func alive, so the caller must hold a
            // reference to the delegate for as long as native code may call it. A null func
            // installs a zero pointer.
            var __arg0 = func is null ? global::System.IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(func);
            __Internal.FSDK_SetTimeFunction(__arg0);
        }

        public static int FPDFDocGetPageMode(global::PDFiumSharp.Native.FpdfDocumentT document)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __ret = __Internal.FPDFDocGetPageMode(__arg0);
            return __ret;
        }
    }
}
