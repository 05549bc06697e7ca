using System;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Opaque FPDF_FORMHANDLE handle. The engine owns the object; the wrapper only holds its address.
    /// </summary>
    public unsafe class FpdfFormHandleT
    {
        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfFormHandleT> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfFormHandleT>();

        internal static FpdfFormHandleT __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FpdfFormHandleT((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero pointer returns null; a mapped address returns its existing wrapper.
        /// </summary>
        internal static FpdfFormHandleT __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FpdfFormHandleT ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }

        protected FpdfFormHandleT(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
    }
}
