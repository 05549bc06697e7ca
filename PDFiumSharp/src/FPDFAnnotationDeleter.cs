/*
 * Keeps a block of unmanaged memory the size of __Internal inside a disposable managed object, and
 * keeps a map shared by all threads from each native address to its wrapper. The public
 * constructors allocate the block with Marshal.AllocHGlobal, own it and register it.
 * __CreateInstance and __GetOrCreateInstance instead adopt a pointer that already exists, and they
 * register it only when saveInstance is true. Dispose takes the address out of the map, frees the
 * block only if this object owns it, and then sets __Instance to zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
namespace PDFiumSharp.Native
{
    /// <summary>
    /// Helper for exception safe management of FPDF_ANNOTATION resources.
    /// </summary>
    public unsafe class FPDFAnnotationDeleter : IDisposable
    {
        /// <summary>
        /// Declares no fields, so sizeof(__Internal) is 1 and every block this class allocates is
        /// one byte long.
        /// </summary>
        public struct __Internal
        {
            /// <summary>
            /// Imports an entry point from the pdfium library that takes a target instance pointer
            /// and a source pointer and returns a pointer.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="??0FPDFAnnotationDeleter@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }
        
        public global::System.IntPtr __Instance { get; protected set; }
        
        /// <summary>
        /// ConcurrentDictionary lets constructors and Dispose add and remove entries from any
        /// thread without a lock. Keys are native addresses, so registering a second wrapper for
        /// the same address replaces the first one.
        /// </summary>
        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDFAnnotationDeleter> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDFAnnotationDeleter>();
        
        /// <summary>
        /// True only for blocks this class allocated itself; Dispose reads it to decide whether to
        /// free the memory.
        /// </summary>
        protected bool __ownsNativeInstance;
        
        internal static FPDFAnnotationDeleter __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FPDFAnnotationDeleter((void*) native, skipVTables);
        }
        
        /// <summary>
        /// Examples: a zero pointer returns null. An address already in the map returns that same
        /// object. A new address with saveInstance false returns a fresh, unregistered wrapper on
        /// each call.
        /// </summary>
        internal static FPDFAnnotationDeleter __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FPDFAnnotationDeleter ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }
        
        internal static FPDFAnnotationDeleter __CreateInstance(__Internal native, bool skipVTables = false)
        {
            return new FPDFAnnotationDeleter(native, skipVTables);
        }
        
        /// <summary>
        /// Copies the struct by value into a new AllocHGlobal block and returns the raw pointer;
        /// whoever receives it becomes responsible for freeing it.
        /// </summary>
        private static void* __CopyValue(__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(__Internal));
            *(__Internal*) ret = native;
            return ret.ToPointer();
        }
        
        /// <summary>
        /// Chains to the pointer constructor with the copy, then marks the copy as owned and
        /// registers it, because only this path knows the memory is its own.
        /// </summary>
        private FPDFAnnotationDeleter(__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        /// <summary>
        /// Adopts a pointer without owning or registering it; a null pointer leaves __Instance at
        /// zero, and Dispose then does nothing.
        /// </summary>
        protected FPDFAnnotationDeleter(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
        
        public FPDFAnnotationDeleter()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        /// <summary>
        /// Allocates and registers a new block, then copies the source's bytes into it; _0 must not
        /// be null, because its __Instance is dereferenced.
        /// </summary>
        public FPDFAnnotationDeleter(PDFiumSharp.Native.FPDFAnnotationDeleter _0)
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
            PDFiumSharp.Native.FPDFAnnotationDeleter __dummy;
            // The address leaves the map before the memory is freed, so a lookup never finds a
            // freed block; the removed value is thrown away.
            NativeToManagedMap.TryRemove(__Instance, out __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            // With __Instance at zero, a second Dispose returns at the first check instead of
            // freeing the block again.
            __Instance = IntPtr.Zero;
        }
    }
}
