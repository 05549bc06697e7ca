/*
 * Puts a disposable managed wrapper around a pointer to unmanaged memory sized by the empty
 * __Internal struct. The no-argument constructor and the copy constructor allocate with
 * AllocHGlobal and own what they allocate. The factory methods wrap an existing address and leave
 * its ownership with the caller. Every owned wrapper is entered in a shared address-to-object map,
 * and Dispose removes it before any freeing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
namespace PDFiumSharp.Native
{
    public unsafe class FPDFAvailDeleter : IDisposable
    {
        /// <summary>
        /// This struct has no fields, so sizeof gives 1 byte, and that is the size of every block
        /// allocated below.
        /// </summary>
        public struct __Internal
        {
            /// <summary>
            /// Binds a pdfium export that receives a destination instance pointer and a source
            /// pointer.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="??0FPDFAvailDeleter@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }
        
        public global::System.IntPtr __Instance { get; protected set; }
        
        /// <summary>
        /// Shared by every instance. A later registration for the same address overwrites the
        /// earlier one.
        /// </summary>
        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDFAvailDeleter> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDFAvailDeleter>();
        
        /// <summary>
        /// Set only where this class called AllocHGlobal; wrappers built on a borrowed pointer
        /// leave it false, so Dispose never frees memory they did not allocate.
        /// </summary>
        protected bool __ownsNativeInstance;
        
        internal static FPDFAvailDeleter __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FPDFAvailDeleter((void*) native, skipVTables);
        }
        
        /// <summary>
        /// Looks in the map first and falls back to a new, non-owning wrapper. The new wrapper is
        /// stored only when saveInstance is true, so repeated calls with false produce separate
        /// objects for one address.
        /// </summary>
        internal static FPDFAvailDeleter __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FPDFAvailDeleter ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }
        
        internal static FPDFAvailDeleter __CreateInstance(__Internal native, bool skipVTables = false)
        {
            return new FPDFAvailDeleter(native, skipVTables);
        }
        
        /// <summary>
        /// Writes the struct into freshly allocated unmanaged memory and returns that pointer. The
        /// caller must free it, which the private constructor does by marking it as owned.
        /// </summary>
        private static void* __CopyValue(__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(__Internal));
            *(__Internal*) ret = native;
            return ret.ToPointer();
        }
        
        /// <summary>
        /// Ownership and registration are set after the chained constructor returns, because that
        /// constructor takes neither step.
        /// </summary>
        private FPDFAvailDeleter(__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        /// <summary>
        /// A null pointer returns early, which leaves __Instance zero and the wrapper inert.
        /// </summary>
        protected FPDFAvailDeleter(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
        
        public FPDFAvailDeleter()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        /// <summary>
        /// Allocation and map entry come first, then a byte copy from the source block; a null _0
        /// throws when its __Instance is read.
        /// </summary>
        public FPDFAvailDeleter(PDFiumSharp.Native.FPDFAvailDeleter _0)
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
        
        public virtual void Dispose(bool disposing)
        {
            if (__Instance == IntPtr.Zero)
                return;
            PDFiumSharp.Native.FPDFAvailDeleter __dummy;
            // Unregisters before freeing, so no thread can fetch a wrapper whose memory is gone.
            NativeToManagedMap.TryRemove(__Instance, out __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            // Resetting to zero lets later Dispose calls return at once rather than free the same
            // block twice.
            __Instance = IntPtr.Zero;
        }
    }
}
