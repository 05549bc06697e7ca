/*
 * Keeps the file-availability record in unmanaged memory. Its address is the first argument of
 * FPDFAvailCreate in fpdf_dataavail, and a null wrapper is passed as zero. Constructing with the
 * public constructors, or from an __Internal value, allocates an owned block and registers it in
 * NativeToManagedMap. Construction from a raw address only wraps that address. Dispose removes the
 * map entry and releases the block when it is owned.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// <para>Interface: FPDF_AVAIL.</para>
    /// <para>Interface to check whether sections of a document are available.</para>
    /// </summary>
    public unsafe class FX_FILEAVAIL : global::System.IDisposable
    {
        /// <summary>
        /// version is the int at offset 0, followed by the pointer-sized IsDataAvail. The 16-byte
        /// Size covers the 4-byte int, 4 bytes of padding and an 8-byte pointer in a 64-bit
        /// process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct __Internal
        {
            internal int version;
            internal global::System.IntPtr IsDataAvail;

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="??0_FX_FILEAVAIL@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }

        public global::System.IntPtr __Instance { get; protected set; }

        /// <summary>
        /// The map is static and thread-safe, and all FX_FILEAVAIL wrappers share it. It lets one
        /// native address resolve to one wrapper while that address is registered.
        /// </summary>
        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, global::PDFiumSharp.Native.FX_FILEAVAIL> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, global::PDFiumSharp.Native.FX_FILEAVAIL>();

        /// <summary>
        /// Only owned blocks are freed in Dispose. Borrowed ones are left alone.
        /// </summary>
        protected bool __ownsNativeInstance;

        internal static global::PDFiumSharp.Native.FX_FILEAVAIL __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new global::PDFiumSharp.Native.FX_FILEAVAIL((void*) native, skipVTables);
        }

        /// <summary>
        /// Zero yields null. A registered address yields its existing wrapper. Any other address
        /// yields a new borrowing wrapper, which is saved in the map only when saveInstance is
        /// true.
        /// </summary>
        internal static global::PDFiumSharp.Native.FX_FILEAVAIL __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            if (NativeToManagedMap.TryGetValue(native, out var managed))
                return (global::PDFiumSharp.Native.FX_FILEAVAIL) managed;
            var result = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result;
            return result;
        }

        internal static global::PDFiumSharp.Native.FX_FILEAVAIL __CreateInstance(global::PDFiumSharp.Native.FX_FILEAVAIL.__Internal native, bool skipVTables = false)
        {
            return new global::PDFiumSharp.Native.FX_FILEAVAIL(native, skipVTables);
        }

        /// <summary>
        /// The returned block holds a by-value copy of the struct and belongs to the constructor
        /// that receives it.
        /// </summary>
        private static void* __CopyValue(global::PDFiumSharp.Native.FX_FILEAVAIL.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.FX_FILEAVAIL.__Internal));
            *(global::PDFiumSharp.Native.FX_FILEAVAIL.__Internal*) ret = native;
            return ret.ToPointer();
        }

        private FX_FILEAVAIL(global::PDFiumSharp.Native.FX_FILEAVAIL.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// With a null pointer, __Instance stays zero, and Dispose then has nothing to do.
        /// </summary>
        protected FX_FILEAVAIL(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }

        public FX_FILEAVAIL()
        {
            // The block is not cleared, so version and IsDataAvail hold unspecified values until
            // they are set.
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.FX_FILEAVAIL.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// _0 must be non-null with a live block. Its 16 bytes are copied into a new owned block,
        /// so disposing either wrapper leaves the other intact.
        /// </summary>
        public FX_FILEAVAIL(global::PDFiumSharp.Native.FX_FILEAVAIL _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.FX_FILEAVAIL.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
            *((global::PDFiumSharp.Native.FX_FILEAVAIL.__Internal*) __Instance) = *((global::PDFiumSharp.Native.FX_FILEAVAIL.__Internal*) _0.__Instance);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
        
        public virtual void Dispose(bool disposing)
        {
            if (__Instance == IntPtr.Zero)
                return;
            // Removal comes before the free, so the map never points at released memory through
            // this wrapper.
            NativeToManagedMap.TryRemove(__Instance, out var _);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            // Clearing the address keeps repeated Dispose calls from freeing the block again.
            __Instance = IntPtr.Zero;
        }
    }
}
