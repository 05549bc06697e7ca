/*
 * Wraps a 28-byte unmanaged block laid out as the native image metadata record, so that managed
 * code can pass its address to native code. A wrapper owns its block when it comes from a public
 * constructor, or from an __Internal value copied into fresh memory. A wrapper made from a raw
 * address only points at memory it was given. The static NativeToManagedMap links registered
 * addresses to their wrappers, so __GetOrCreateInstance can return the same object for the same
 * address. Dispose unregisters the address and frees the block only when the wrapper owns it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// <para>Structure for image metadata, as well as the marked content ID of the</para>
    /// <para>image object.</para>
    /// </summary>
    public unsafe class FPDF_IMAGEOBJ_METADATA : global::System.IDisposable
    {
        /// <summary>
        /// The seven 4-byte fields, in declared order, fill exactly the 28 bytes set by Size.
        /// Adding, removing or reordering a field shifts the offsets that native code reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 28)]
        public struct __Internal
        {
            internal uint width;

            internal uint height;

            internal float horizontal_dpi;

            internal float vertical_dpi;

            internal uint bits_per_pixel;

            internal int colorspace;

            internal int marked_content_id;

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="??0FPDF_IMAGEOBJ_METADATA@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }

        public global::System.IntPtr __Instance { get; protected set; }

        /// <summary>
        /// All threads share this map. The owning constructors and __GetOrCreateInstance (with
        /// saveInstance set) add entries, and Dispose removes them.
        /// </summary>
        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA>();

        /// <summary>
        /// This flag decides whether Dispose frees __Instance. It stays false for wrappers made
        /// from a raw address, whose memory belongs elsewhere.
        /// </summary>
        protected bool __ownsNativeInstance;

        internal static global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero address gives null, and an address already in the map gives its registered
        /// wrapper. Otherwise a new non-owning wrapper is created, and it is stored only when
        /// saveInstance is true.
        /// </summary>
        internal static global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            if (NativeToManagedMap.TryGetValue(native, out var managed))
                return (global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA) managed;
            var result = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result;
            return result;
        }

        internal static global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA __CreateInstance(global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA.__Internal native, bool skipVTables = false)
        {
            return new global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA(native, skipVTables);
        }

        /// <summary>
        /// Allocates sizeof(__Internal) bytes and copies the struct into them. The constructor that
        /// receives the block takes ownership of it.
        /// </summary>
        private static void* __CopyValue(global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA.__Internal));
            *(global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA.__Internal*) ret = native;
            return ret.ToPointer();
        }

        private FPDF_IMAGEOBJ_METADATA(global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        protected FPDF_IMAGEOBJ_METADATA(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }

        public FPDF_IMAGEOBJ_METADATA()
        {
            // AllocHGlobal does not clear memory, so each field holds unspecified bytes until it
            // is written.
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// _0 must be non-null and must still hold its block. All 28 bytes are copied, so this
        /// wrapper gets its own owned copy.
        /// </summary>
        public FPDF_IMAGEOBJ_METADATA(global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
            *((global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA.__Internal*) __Instance) = *((global::PDFiumSharp.Native.FPDF_IMAGEOBJ_METADATA.__Internal*) _0.__Instance);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
        
        public virtual void Dispose(bool disposing)
        {
            if (__Instance == IntPtr.Zero)
                return;
            // The entry is removed before the memory is freed, so __GetOrCreateInstance cannot
            // return a wrapper whose block has been released.
            NativeToManagedMap.TryRemove(__Instance, out var _);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            // Zeroing the address makes a second Dispose call stop at the check above instead of
            // freeing the block twice.
            __Instance = IntPtr.Zero;
        }
    }
}
