using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// A point in page space.
    /// </summary>
    public unsafe class FS_POINTF_ : IDisposable
    {
        /// <summary>
        /// Two 4-byte floats give 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        public struct __Internal
        {
            internal float x;

            internal float y;
        }

        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FS_POINTF_> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FS_POINTF_>();

        protected bool __ownsNativeInstance;

        internal static FS_POINTF_ __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FS_POINTF_((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero pointer returns null; a mapped address returns its existing wrapper. New wrappers
        /// do not own their memory and are mapped only when saveInstance is true.
        /// </summary>
        internal static FS_POINTF_ __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FS_POINTF_ ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }

        internal static FS_POINTF_ __CreateInstance(__Internal native, bool skipVTables = false)
        {
            return new FS_POINTF_(native, skipVTables);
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

        private FS_POINTF_(__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// Non-owning constructor; Dispose will not free memory that came through this path.
        /// </summary>
        protected FS_POINTF_(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }

        public FS_POINTF_()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// The copy allocates its own block, so the copy and the source are disposed independently.
        /// </summary>
        public FS_POINTF_(global::PDFiumSharp.Native.FS_POINTF_ _0)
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
            FS_POINTF_ __dummy;
            NativeToManagedMap.TryRemove(__Instance, out __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }
    }
}
