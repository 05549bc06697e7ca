using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Callbacks the form-fill environment calls into the host application.
    /// </summary>
    public unsafe class FPDF_FORMFILLINFO : IDisposable
    {
        /// <summary>
        /// 280 bytes: an int version padded to 8, fifteen callbacks, the IPDF_JSPLATFORM pointer, the
        /// xfa_disabled flag padded to 8, then seventeen more callbacks, in the header's order. Each
        /// callback is a function pointer whose delegate must stay alive while the environment exists.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 280)]
        public struct __Internal
        {
            internal int version;

            internal global::System.IntPtr Release;

            internal global::System.IntPtr FFI_Invalidate;

            internal global::System.IntPtr FFI_OutputSelectedRect;

            internal global::System.IntPtr FFI_SetCursor;

            internal global::System.IntPtr FFI_SetTimer;

            internal global::System.IntPtr FFI_KillTimer;

            internal global::System.IntPtr FFI_GetLocalTime;

            internal global::System.IntPtr FFI_OnChange;

            internal global::System.IntPtr FFI_GetPage;

            internal global::System.IntPtr FFI_GetCurrentPage;

            internal global::System.IntPtr FFI_GetRotation;

            internal global::System.IntPtr FFI_ExecuteNamedAction;

            internal global::System.IntPtr FFI_SetTextFieldFocus;

            internal global::System.IntPtr FFI_DoURIAction;

            internal global::System.IntPtr FFI_DoGoToAction;

            internal global::System.IntPtr m_pJsPlatform;

            internal int xfa_disabled;

            internal global::System.IntPtr FFI_DisplayCaret;

            internal global::System.IntPtr FFI_GetCurrentPageIndex;

            internal global::System.IntPtr FFI_SetCurrentPage;

            internal global::System.IntPtr FFI_GotoURL;

            internal global::System.IntPtr FFI_GetPageViewRect;

            internal global::System.IntPtr FFI_PageEvent;

            internal global::System.IntPtr FFI_PopupMenu;

            internal global::System.IntPtr FFI_OpenFile;

            internal global::System.IntPtr FFI_EmailTo;

            internal global::System.IntPtr FFI_UploadTo;

            internal global::System.IntPtr FFI_GetPlatform;

            internal global::System.IntPtr FFI_GetLanguage;

            internal global::System.IntPtr FFI_DownloadFromURL;

            internal global::System.IntPtr FFI_PostRequestURL;

            internal global::System.IntPtr FFI_PutRequestURL;

            internal global::System.IntPtr FFI_OnFocusChange;

            internal global::System.IntPtr FFI_DoURIActionWithKeyboardModifier;
        }

        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDF_FORMFILLINFO> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FPDF_FORMFILLINFO>();

        protected bool __ownsNativeInstance;

        internal static FPDF_FORMFILLINFO __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FPDF_FORMFILLINFO((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero pointer returns null; a mapped address returns its existing wrapper. New wrappers
        /// do not own their memory and are mapped only when saveInstance is true.
        /// </summary>
        internal static FPDF_FORMFILLINFO __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FPDF_FORMFILLINFO ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }

        internal static FPDF_FORMFILLINFO __CreateInstance(__Internal native, bool skipVTables = false)
        {
            return new FPDF_FORMFILLINFO(native, skipVTables);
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

        private FPDF_FORMFILLINFO(__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// Non-owning constructor; Dispose will not free memory that came through this path.
        /// </summary>
        protected FPDF_FORMFILLINFO(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }

        public FPDF_FORMFILLINFO()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(__Internal));
            // Every callback the caller does not set must be NULL, so the block starts zeroed.
            new global::System.Span<byte>((void*) __Instance, sizeof(__Internal)).Clear();
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        /// <summary>
        /// The copy allocates its own block, so the copy and the source are disposed independently.
        /// </summary>
        public FPDF_FORMFILLINFO(global::PDFiumSharp.Native.FPDF_FORMFILLINFO _0)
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
            FPDF_FORMFILLINFO __dummy;
            NativeToManagedMap.TryRemove(__Instance, out __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }
    }
}
