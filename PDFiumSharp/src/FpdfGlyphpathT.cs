using System;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Opaque FPDF_GLYPHPATH handle. The engine owns the object; the wrapper only holds its address.
    /// </summary>
    public unsafe class FpdfGlyphpathT
    {
        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfGlyphpathT> NativeToManagedMap = new global::System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FpdfGlyphpathT>();

        internal static FpdfGlyphpathT __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            return new FpdfGlyphpathT((void*) native, skipVTables);
        }

        /// <summary>
        /// A zero pointer returns null; a mapped address returns its existing wrapper.
        /// </summary>
        internal static FpdfGlyphpathT __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == global::System.IntPtr.Zero)
                return null;
            FpdfGlyphpathT ret;
            if (NativeToManagedMap.TryGetValue(native, out ret))
                return ret;
            var result0 = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result0;
            return result0;
        }

        protected FpdfGlyphpathT(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new global::System.IntPtr(native);
        }
    }
}
