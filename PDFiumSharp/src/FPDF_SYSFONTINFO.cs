/*
 * Holds a 72-byte native record: a version integer followed by eight pointer-sized slots, stored
 * in unmanaged memory at __Instance. The slots are only read and written as raw addresses; nothing
 * here turns them into delegates or calls through them. Wrappers built from a value or by the
 * public constructors allocate their own block with AllocHGlobal, register it in a shared
 * address-to-wrapper map, and free it in Dispose. Wrappers around an existing address neither own
 * nor free it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Collections.Concurrent;
using __IntPtr = global::System.IntPtr;

namespace PDFiumSharp.Native
{
    public unsafe class FPDF_SYSFONTINFO : IDisposable
    {
        /// <summary>
        /// 4 bytes of version, 4 bytes of padding and eight 8-byte pointers give 72 bytes on a
        /// 64-bit process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 72)]
        public struct __Internal
        {
            internal int version;
            internal global::System.IntPtr Release;
            internal global::System.IntPtr EnumFontsA;
            internal global::System.IntPtr MapFont;
            internal global::System.IntPtr GetFont;
            internal global::System.IntPtr GetFontData;
            internal global::System.IntPtr GetFaceName;
            internal global::System.IntPtr GetFontCharset;
            internal global::System.IntPtr DeleteFont;

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="??0_FPDF_SYSFONTINFO@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }

        public global::System.IntPtr __Instance { get; protected set; }

        /// <summary>
        /// Keyed by native address and shared by every thread, which the concurrent dictionary
        /// allows.
        /// </summary>
        internal static readonly ConcurrentDictionary<global::System.IntPtr, global::PDFiumSharp.Native.FPDF_SYSFONTINFO> NativeToManagedMap = new ConcurrentDictionary<global::System.IntPtr, global::PDFiumSharp.Native.FPDF_SYSFONTINFO>();

        protected bool __ownsNativeInstance;

        /// <summary>
        /// Wraps an existing address without taking ownership or registering it, so Dispose will
        /// not free that memory.
        /// </summary>
        internal static FPDF_SYSFONTINFO __CreateInstance(__IntPtr native, bool skipVTables = false)
        {
            return new FPDF_SYSFONTINFO(native.ToPointer(), skipVTables);
        }

        internal static FPDF_SYSFONTINFO __GetOrCreateInstance(__IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == __IntPtr.Zero)
                return null;
            if (NativeToManagedMap.TryGetValue(native, out var managed))
                return managed;
            var result = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result;
            return result;
        }

        internal static FPDF_SYSFONTINFO __CreateInstance(FPDF_SYSFONTINFO.__Internal native, bool skipVTables = false)
        {
            return new FPDF_SYSFONTINFO(native, skipVTables);
        }

        /// <summary>
        /// The block is sized by sizeof(__Internal), 72 bytes on 64-bit, and must be released with
        /// FreeHGlobal, which Dispose does for owning wrappers.
        /// </summary>
        private static void* __CopyValue(FPDF_SYSFONTINFO.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(FPDF_SYSFONTINFO.__Internal));
            *(FPDF_SYSFONTINFO.__Internal*) ret = native;
            return ret.ToPointer();
        }

        private FPDF_SYSFONTINFO(FPDF_SYSFONTINFO.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// A null pointer leaves __Instance at zero, which Dispose treats as already disposed.
        /// </summary>
        protected FPDF_SYSFONTINFO(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new __IntPtr(native);
        }

        public FPDF_SYSFONTINFO()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(FPDF_SYSFONTINFO.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        /// <summary>
        /// The copy is shallow: the eight slot addresses are duplicated, but not whatever they
        /// point to.
        /// </summary>
        public FPDF_SYSFONTINFO(global::PDFiumSharp.Native.FPDF_SYSFONTINFO _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(FPDF_SYSFONTINFO.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
            *((global::PDFiumSharp.Native.FPDF_SYSFONTINFO.__Internal*) __Instance) = *((global::PDFiumSharp.Native.FPDF_SYSFONTINFO.__Internal*) _0.__Instance);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        public virtual void Dispose(bool disposing)
        {
            if (__Instance == IntPtr.Zero)
                return;
            NativeToManagedMap.TryRemove(__Instance, out _);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }
    }
}
