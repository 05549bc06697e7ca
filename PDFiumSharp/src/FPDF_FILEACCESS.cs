using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Custom file access: the file length and a block reader the engine calls.
    /// </summary>
    public unsafe class FPDF_FILEACCESS : IDisposable
    {
        /// <summary>
        /// 24 bytes: a C unsigned long length (8 bytes on Linux, 4 padded to 8 on Windows), the
        /// m_GetBlock function pointer, then the user parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct __Internal
        {
            /// <summary>
            /// File length in bytes.
            /// </summary>
            internal global::System.Runtime.InteropServices.CULong m_FileLen;

            /// <summary>
            /// int (*)(void* param, unsigned long position, unsigned char* pBuf, unsigned long size);
            /// returns non-zero on success.
            /// </summary>
            internal global::System.IntPtr m_GetBlock;

            /// <summary>
            /// Handed back to m_GetBlock unchanged.
            /// </summary>
            internal global::System.IntPtr m_Param;
        }

        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDF_FILEACCESS> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDF_FILEACCESS>();

        protected bool __ownsNativeInstance;

        internal static FPDF_FILEACCESS __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FPDF_FILEACCESS((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero pointer returns null; a mapped address returns its existing wrapper. New wrappers
        /// do not own their memory and are mapped only when saveInstance is true.
        /// </summary>
        internal static FPDF_FILEACCESS __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FPDF_FILEACCESS ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }

        internal static FPDF_FILEACCESS __CreateInstance(__Internal native, bool skipVTables = false)
        {
            return new FPDF_FILEACCESS(native, skipVTables);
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

        private FPDF_FILEACCESS(__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// Non-owning constructor; Dispose will not free memory that came through this path.
        /// </summary>
        protected FPDF_FILEACCESS(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }

        public FPDF_FILEACCESS()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// The copy allocates its own block, so the copy and the source are disposed independently.
        /// </summary>
        public FPDF_FILEACCESS(global::PDFiumSharp.Native.FPDF_FILEACCESS _0)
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
            FPDF_FILEACCESS __dummy;
            NativeToManagedMap.TryRemove(__Instance, out __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }
    }
}
