using System;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Opaque FPDF_XOBJECT handle. The engine owns the object; the wrapper only holds its address.
    /// </summary>
    public unsafe class FpdfXobjectT
    {
        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfXobjectT> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfXobjectT>();

        internal static FpdfXobjectT __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FpdfXobjectT((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero pointer returns null; a mapped address returns its existing wrapper.
        /// </summary>
        internal static FpdfXobjectT __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FpdfXobjectT ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }

        protected FpdfXobjectT(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
    }
}
