/*
 * Exposes PDFium's progressive page rendering to managed code, together with a managed wrapper
 * around a block of unmanaged memory laid out like the native pause structure that those render
 * calls take. Each wrapper keeps the native address in __Instance. When the wrapper allocated that
 * memory itself, it also registers in a process-wide map keyed by that address, and Dispose
 * removes the entry and frees the memory only in that case. The static render methods turn every
 * managed argument into a raw pointer, or IntPtr.Zero for null, and return the native result
 * unchanged, so the same page and pause wrappers can be handed to the start, continue and close
 * steps in turn.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    public unsafe class IFSDK_PAUSE : IDisposable
    {
        /// <summary>
        /// The fixed size matches a 64-bit layout: the 4-byte int, 4 bytes of padding to align the
        /// first pointer, then two 8-byte pointers, giving 4 + 4 + 8 + 8 = 24.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        public struct __Internal
        {
            internal int version;

            /// <summary>
            /// Held as a raw pointer, so whatever is stored here must already be a native function
            /// pointer rather than a managed delegate.
            /// </summary>
            internal global::System.IntPtr NeedToPauseNow;

            /// <summary>
            /// Pointer-sized value that no managed code in this class reads or writes.
            /// </summary>
            internal global::System.IntPtr user;

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="??0_IFSDK_PAUSE@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }

        /// <summary>
        /// True only when this wrapper allocated the memory at __Instance with AllocHGlobal.
        /// Wrappers made from an existing pointer leave it false, so Dispose never frees memory it
        /// did not allocate.
        /// </summary>
        protected bool __ownsNativeInstance;

        /// <summary>
        /// Zero when the wrapper was built from a null pointer or has been disposed. Dispose treats
        /// zero as "nothing left to release".
        /// </summary>
        public global::System.IntPtr __Instance { get; protected set; }

        /// <summary>
        /// Shared by all threads and all instances. It lets __GetOrCreateInstance hand back the
        /// same wrapper for an address that was registered earlier, instead of building a second
        /// one.
        /// </summary>
        internal static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, IFSDK_PAUSE> NativeToManagedMap = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, IFSDK_PAUSE>();

        /// <summary>
        /// Wraps an existing native pointer without copying it, without taking ownership and
        /// without adding it to NativeToManagedMap.
        /// </summary>
        internal static IFSDK_PAUSE __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new IFSDK_PAUSE((__Internal*) native.ToPointer(), skipVTables);
        }

        /// <summary>
        /// Zero yields null, and a registered address yields its cached wrapper. Otherwise a new
        /// non-owning wrapper is built and stored only when saveInstance is true, so two calls with
        /// saveInstance false on the same unregistered address return two distinct wrappers.
        /// </summary>
        internal static IFSDK_PAUSE __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            IFSDK_PAUSE managed;
            if (PDFiumSharp.Native.IFSDK_PAUSE.NativeToManagedMap.TryGetValue(native, out managed))
                return managed;
        
            var result = PDFiumSharp.Native.IFSDK_PAUSE.__CreateInstance(native, skipVTables);
            if (saveInstance)
                PDFiumSharp.Native.IFSDK_PAUSE.NativeToManagedMap[native] = result;
            return result;
        }

        /// <summary>
        /// Unlike the pointer overload, this copies the struct value into fresh memory, and the
        /// resulting wrapper owns that memory and registers itself.
        /// </summary>
        internal static global::PDFiumSharp.Native.IFSDK_PAUSE __CreateInstance(global::PDFiumSharp.Native.IFSDK_PAUSE.__Internal native, bool skipVTables = false)
        {
            return new global::PDFiumSharp.Native.IFSDK_PAUSE(native, skipVTables);
        }

        /// <summary>
        /// Allocates sizeof(__Internal) bytes, 24 given the declared size, and copies the value in
        /// bitwise. The caller becomes responsible for freeing the block.
        /// </summary>
        private static void* __CopyValue(global::PDFiumSharp.Native.IFSDK_PAUSE.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.IFSDK_PAUSE.__Internal));
            *((global::PDFiumSharp.Native.IFSDK_PAUSE.__Internal*) ret) = native;
            return ret.ToPointer();
        }

        /// <summary>
        /// The chained pointer constructor sets __Instance first. Only then can ownership be marked
        /// and the new address used as the map key.
        /// </summary>
        private IFSDK_PAUSE(global::PDFiumSharp.Native.IFSDK_PAUSE.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// A null pointer leaves __Instance at zero, which makes a later Dispose a no-op.
        /// </summary>
        protected IFSDK_PAUSE(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
        
        public IFSDK_PAUSE()
        {
            // AllocHGlobal does not clear the block, so every field holds leftover bytes until
            // written through __Instance.
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.IFSDK_PAUSE.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        public IFSDK_PAUSE(global::PDFiumSharp.Native.IFSDK_PAUSE _0)
        {
            // _0 must be non-null with a live __Instance, because its whole struct is read through
            // that pointer after the new block is allocated and registered.
            __Instance = Marshal.AllocHGlobal(sizeof(global::PDFiumSharp.Native.IFSDK_PAUSE.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
            *((global::PDFiumSharp.Native.IFSDK_PAUSE.__Internal*) __Instance) = *((global::PDFiumSharp.Native.IFSDK_PAUSE.__Internal*) _0.__Instance);
        }
        
        /// <summary>
        /// The owned unmanaged block is released through this path, which also drops the map entry.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Repeat calls return early once __Instance is zero. The map entry is removed before
        /// freeing, so a later lookup at an address the allocator hands out again cannot return
        /// this disposed wrapper. The disposing flag does not change what happens.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (__Instance == IntPtr.Zero)
                return;

            PDFiumSharp.Native.IFSDK_PAUSE __dummy;
            PDFiumSharp.Native.IFSDK_PAUSE.NativeToManagedMap.TryRemove(__Instance, out __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Every method here replaces a null managed argument with IntPtr.Zero and passes the integer
    /// arguments and native result through unchanged.
    /// </summary>
    public unsafe class fpdf_progressive
    {
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_RenderPageBitmapWithColorScheme_Start")]
            internal static extern int FPDF_RenderPageBitmapWithColorSchemeStart(global::System.IntPtr bitmap, global::System.IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags, global::System.IntPtr color_scheme, global::System.IntPtr pause);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_RenderPageBitmap_Start")]
            internal static extern int FPDF_RenderPageBitmapStart(global::System.IntPtr bitmap, global::System.IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags, global::System.IntPtr pause);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_RenderPage_Continue")]
            internal static extern int FPDF_RenderPageContinue(global::System.IntPtr page, global::System.IntPtr pause);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_RenderPage_Close")]
            internal static extern void FPDF_RenderPageClose(global::System.IntPtr page);
        }

        /// <summary>
        /// color_scheme and pause may be null, which reaches the native call as a zero pointer. The
        /// int returned is whatever the native start call reports.
        /// </summary>
        public static int FPDF_RenderPageBitmapWithColorSchemeStart(global::PDFiumSharp.Native.FpdfBitmapT bitmap, global::PDFiumSharp.Native.FpdfPageT page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags, global::PDFiumSharp.Native.FPDF_COLORSCHEME_ color_scheme, global::PDFiumSharp.Native.IFSDK_PAUSE pause)
        {
            var __arg0 = bitmap is null ? global::System.IntPtr.Zero : bitmap.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __arg8 = color_scheme is null ? global::System.IntPtr.Zero : color_scheme.__Instance;
            var __arg9 = pause is null ? global::System.IntPtr.Zero : pause.__Instance;
            var __ret = __Internal.FPDF_RenderPageBitmapWithColorSchemeStart(__arg0, __arg1, start_x, start_y, size_x, size_y, rotate, flags, __arg8, __arg9);
            return __ret;
        }

        public static int FPDF_RenderPageBitmapStart(global::PDFiumSharp.Native.FpdfBitmapT bitmap, global::PDFiumSharp.Native.FpdfPageT page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags, global::PDFiumSharp.Native.IFSDK_PAUSE pause)
        {
            var __arg0 = bitmap is null ? global::System.IntPtr.Zero : bitmap.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __arg8 = pause is null ? global::System.IntPtr.Zero : pause.__Instance;
            var __ret = __Internal.FPDF_RenderPageBitmapStart(__arg0, __arg1, start_x, start_y, size_x, size_y, rotate, flags, __arg8);
            return __ret;
        }

        /// <summary>
        /// Uses the same page and pause wrappers that were given to the start call, read again
        /// through their current __Instance values.
        /// </summary>
        public static int FPDF_RenderPageContinue(global::PDFiumSharp.Native.FpdfPageT page, global::PDFiumSharp.Native.IFSDK_PAUSE pause)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __arg1 = pause is null ? global::System.IntPtr.Zero : pause.__Instance;
            var __ret = __Internal.FPDF_RenderPageContinue(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// Only the page pointer is passed. The pause wrapper and the bitmap stay owned by the
        /// caller and still need their own release.
        /// </summary>
        public static void FPDF_RenderPageClose(global::PDFiumSharp.Native.FpdfPageT page)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            __Internal.FPDF_RenderPageClose(__arg0);
        }
    }
}
