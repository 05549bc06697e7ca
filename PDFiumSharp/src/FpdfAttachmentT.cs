using System;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Opaque FPDF_ATTACHMENT handle. The engine owns the object; the wrapper only holds its address.
    /// </summary>
    public unsafe class FpdfAttachmentT
    {
        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfAttachmentT> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfAttachmentT>();

        internal static FpdfAttachmentT __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FpdfAttachmentT((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero pointer returns null; a mapped address returns its existing wrapper.
        /// </summary>
        internal static FpdfAttachmentT __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FpdfAttachmentT ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }

        protected FpdfAttachmentT(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
    }
}
