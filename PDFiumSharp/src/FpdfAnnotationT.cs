using System;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Opaque FPDF_ANNOTATION handle. The engine owns the object; the wrapper only holds its address.
    /// </summary>
    public unsafe class FpdfAnnotationT
    {
        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfAnnotationT> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfAnnotationT>();

        internal static FpdfAnnotationT __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FpdfAnnotationT((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero pointer returns null; a mapped address returns its existing wrapper.
        /// </summary>
        internal static FpdfAnnotationT __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FpdfAnnotationT ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }

        protected FpdfAnnotationT(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
    }
}
