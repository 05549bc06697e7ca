using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Colours used when rendering with a forced colour scheme.
    /// </summary>
    public unsafe class FPDF_COLORSCHEME_ : IDisposable
    {
        /// <summary>
        /// Four FPDF_DWORD values. FPDF_DWORD is a C unsigned long: 8 bytes on Linux (32 in all), 4 on
        /// Windows (16), which CULong follows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct __Internal
        {
            internal global::System.Runtime.InteropServices.CULong path_fill_color;

            internal global::System.Runtime.InteropServices.CULong path_stroke_color;

            internal global::System.Runtime.InteropServices.CULong text_fill_color;

            internal global::System.Runtime.InteropServices.CULong text_stroke_color;
        }

        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDF_COLORSCHEME_> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDF_COLORSCHEME_>();

        protected bool __ownsNativeInstance;

        internal static FPDF_COLORSCHEME_ __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FPDF_COLORSCHEME_((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero pointer returns null; a mapped address returns its existing wrapper. New wrappers
        /// do not own their memory and are mapped only when saveInstance is true.
        /// </summary>
        internal static FPDF_COLORSCHEME_ __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FPDF_COLORSCHEME_ ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }

        internal static FPDF_COLORSCHEME_ __CreateInstance(__Internal native, bool skipVTables = false)
        {
            return new FPDF_COLORSCHEME_(native, skipVTables);
        }

        /// <summary>
        /// The allocated copy is freed in Dispose by the constructor that takes ownership of it.
        /// </summary>
        private static void* __CopyValue(__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(__Internal));
            *(__Internal*) ret = native;
            return ret.ToPointer();
        }

        private FPDF_COLORSCHEME_(__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// Non-owning constructor; Dispose will not free memory that came through this path.
        /// </summary>
        protected FPDF_COLORSCHEME_(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }

        public FPDF_COLORSCHEME_()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// The copy allocates its own block, so the copy and the source are disposed independently.
        /// </summary>
        public FPDF_COLORSCHEME_(global::PDFiumSharp.Native.FPDF_COLORSCHEME_ _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
            *(__Internal*) __Instance = *(__Internal*) _0.__Instance;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Only owned memory is freed. Zeroing __Instance guards against a double free on repeated
        /// Dispose.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (__Instance == IntPtr.Zero)
                return;
            FPDF_COLORSCHEME_ __dummy;
            NativeToManagedMap.TryRemove(__Instance, out __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }
    }
}
