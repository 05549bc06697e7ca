/*
 * Wraps unmanaged memory sized by the empty __Internal struct in an object that can be disposed. A
 * map shared by every instance goes from native address to wrapper. Constructors that allocate
 * with AllocHGlobal take ownership and register the address. Factories that receive a pointer from
 * elsewhere do neither unless saveInstance is set. Dispose always removes the map entry, frees the
 * memory only when owned, and finally zeroes __Instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
namespace PDFiumSharp.Native
{
    /// <summary>
    /// Helper for exception safe management of FPDF_CLIPPATH resources.
    /// </summary>
    public unsafe class FPDFClipPathDeleter : IDisposable
    {
        /// <summary>
        /// The empty layout makes sizeof(__Internal) equal to 1, which fixes the size of every
        /// block this class allocates.
        /// </summary>
        public struct __Internal
        {
            /// <summary>
            /// Declares a pdfium export that takes the instance pointer and a source pointer and
            /// returns a pointer.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="??0FPDFClipPathDeleter@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }
        
        public global::System.IntPtr __Instance { get; protected set; }
        
        /// <summary>
        /// Static and thread-safe; one entry per address, with later registrations overwriting
        /// earlier ones.
        /// </summary>
        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDFClipPathDeleter> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDFClipPathDeleter>();
        
        /// <summary>
        /// False for wrappers built on pointers from elsewhere, which keeps Dispose from freeing
        /// memory it never allocated.
        /// </summary>
        protected bool __ownsNativeInstance;
        
        internal static FPDFClipPathDeleter __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FPDFClipPathDeleter((void*) native, skipVTables);
        }
        
        /// <summary>
        /// Example: the same new address asked for twice with saveInstance false gives two distinct
        /// wrappers, while with true the second call returns the first.
        /// </summary>
        internal static FPDFClipPathDeleter __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FPDFClipPathDeleter ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }
        
        internal static FPDFClipPathDeleter __CreateInstance(__Internal native, bool skipVTables = false)
        {
            return new FPDFClipPathDeleter(native, skipVTables);
        }
        
        /// <summary>
        /// Allocates a one-byte block, stores the struct in it, and passes ownership of the pointer
        /// to the caller.
        /// </summary>
        private static void* __CopyValue(__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(__Internal));
            *(__Internal*) ret = native;
            return ret.ToPointer();
        }
        
        /// <summary>
        /// Chains through the copy helper, then claims and registers the block, steps the chained
        /// constructor leaves out.
        /// </summary>
        private FPDFClipPathDeleter(__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        /// <summary>
        /// Leaves __Instance at zero for a null pointer; otherwise stores the address with no
        /// ownership or map entry.
        /// </summary>
        protected FPDFClipPathDeleter(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
        
        public FPDFClipPathDeleter()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        /// <summary>
        /// Allocates and registers its own block, then copies the source's single byte into it, so
        /// _0 must be a live wrapper.
        /// </summary>
        public FPDFClipPathDeleter(PDFiumSharp.Native.FPDFClipPathDeleter _0)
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
            PDFiumSharp.Native.FPDFClipPathDeleter __dummy;
            // Removal precedes freeing so the map can't hand out a wrapper over released memory.
            NativeToManagedMap.TryRemove(__Instance, out __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            // A zeroed handle turns any later Dispose into an immediate return.
            __Instance = IntPtr.Zero;
        }
    }
}
