/*
 * Holds the download-hints record in unmanaged memory. fpdf_dataavail passes its address as the
 * hints argument of FPDFAvailIsDocAvail, FPDFAvailIsPageAvail and FPDFAvailIsFormAvail, and a null
 * wrapper is sent as a zero pointer. Wrappers built by the public constructors, or from an
 * __Internal copy, allocate and own their block and register it in NativeToManagedMap. Wrappers
 * built from an existing address only borrow it. Dispose unregisters the wrapper and frees only
 * owned memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// <para>Hints to the downloader of the document.</para>
    /// </summary>
    public unsafe class FX_DOWNLOADHINTS : global::System.IDisposable
    {
        /// <summary>
        /// version sits at offset 0, with the pointer-sized AddSegment after it. Size fixes the
        /// block at 16 bytes, which in a 64-bit process is the 4-byte int, 4 bytes of alignment
        /// padding and the 8-byte pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct __Internal
        {
            internal int version;
            internal global::System.IntPtr AddSegment;

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="??0_FX_DOWNLOADHINTS@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }

        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, global::PDFiumSharp.Native.FX_DOWNLOADHINTS> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, global::PDFiumSharp.Native.FX_DOWNLOADHINTS>();

        /// <summary>
        /// When true, Dispose releases the block with FreeHGlobal. Borrowed addresses leave it
        /// false.
        /// </summary>
        protected bool __ownsNativeInstance;

        internal static global::PDFiumSharp.Native.FX_DOWNLOADHINTS __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new global::PDFiumSharp.Native.FX_DOWNLOADHINTS((void*) native, skipVTables);
        }

        /// <summary>
        /// Looks the address up first, so repeated calls with a saved address return one shared
        /// wrapper. Unsaved results are new objects each time, and none of them owns the memory.
        /// </summary>
        internal static global::PDFiumSharp.Native.FX_DOWNLOADHINTS __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            if (NativeToManagedMap.TryGetValue(native, out var managed))
                return (global::PDFiumSharp.Native.FX_DOWNLOADHINTS) managed;
            var result = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result;
            return result;
        }

        internal static global::PDFiumSharp.Native.FX_DOWNLOADHINTS __CreateInstance(global::PDFiumSharp.Native.FX_DOWNLOADHINTS.__Internal native, bool skipVTables = false)
        {
            return new global::PDFiumSharp.Native.FX_DOWNLOADHINTS(native, skipVTables);
        }

        /// <summary>
        /// The struct value, including the raw AddSegment pointer, is copied by value into a fresh
        /// block that the caller then owns.
        /// </summary>
        private static void* __CopyValue(global::PDFiumSharp.Native.FX_DOWNLOADHINTS.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.FX_DOWNLOADHINTS.__Internal));
            *(global::PDFiumSharp.Native.FX_DOWNLOADHINTS.__Internal*) ret = native;
            return ret.ToPointer();
        }

        /// <summary>
        /// Chains to the pointer constructor first, so __Instance is set before it is marked owned
        /// and registered.
        /// </summary>
        private FX_DOWNLOADHINTS(global::PDFiumSharp.Native.FX_DOWNLOADHINTS.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        protected FX_DOWNLOADHINTS(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }

        public FX_DOWNLOADHINTS()
        {
            // The memory is uninitialized, so version and AddSegment should be written before the
            // address is handed to native code.
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.FX_DOWNLOADHINTS.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// Copies the 16-byte record from _0, which must be non-null and not yet disposed. The
        /// AddSegment pointer value is copied as is.
        /// </summary>
        public FX_DOWNLOADHINTS(global::PDFiumSharp.Native.FX_DOWNLOADHINTS _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.FX_DOWNLOADHINTS.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
            *((global::PDFiumSharp.Native.FX_DOWNLOADHINTS.__Internal*) __Instance) = *((global::PDFiumSharp.Native.FX_DOWNLOADHINTS.__Internal*) _0.__Instance);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
        
        public virtual void Dispose(bool disposing)
        {
            if (__Instance == IntPtr.Zero)
                return;
            // Unregistering first means a later lookup of this address builds a fresh wrapper
            // instead of returning this disposed one.
            NativeToManagedMap.TryRemove(__Instance, out var _);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            // Once the address is zero, later Dispose calls return at once.
            __Instance = IntPtr.Zero;
        }
    }
}
