/*
 * Wraps a 16-byte native record holding a charset integer and a pointer-sized fontname field, kept
 * in unmanaged memory at __Instance. A wrapper either owns its block, allocated here with
 * AllocHGlobal and freed in Dispose, or only points at memory held elsewhere. A static
 * ConcurrentDictionary maps native addresses to wrappers so a lookup by address can return an
 * existing object. Owning wrappers register themselves when built, and Dispose removes the entry.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Collections.Concurrent;
using __IntPtr = global::System.IntPtr;

namespace PDFiumSharp.Native
{
    public unsafe class FPDF_CharsetFontMap : IDisposable
    {
        /// <summary>
        /// On a 64-bit process the int takes 4 bytes, 4 bytes of padding align the pointer, and the
        /// pointer takes 8, so Size = 16 matches. The allocations below all use sizeof of this
        /// struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct __Internal
        {
            internal int charset;
            /// <summary>
            /// This is kept as a raw address; nothing in this class reads or frees what it points
            /// to.
            /// </summary>
            internal global::System.IntPtr fontname;

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="??0FPDF_CharsetFontMap_@@QEAA@AEBU0@@Z")]
            internal static extern global::System.IntPtr cctor(global::System.IntPtr __instance, global::System.IntPtr _0);
        }

        public global::System.IntPtr __Instance { get; protected set; }

        internal static readonly ConcurrentDictionary<global::System.IntPtr, global::PDFiumSharp.Native.FPDF_CharsetFontMap> NativeToManagedMap = new ConcurrentDictionary<global::System.IntPtr, global::PDFiumSharp.Native.FPDF_CharsetFontMap>();

        protected bool __ownsNativeInstance;

        internal static FPDF_CharsetFontMap __CreateInstance(__IntPtr native, bool skipVTables = false)
        {
            return new FPDF_CharsetFontMap(native.ToPointer(), skipVTables);
        }

        /// <summary>
        /// Returns null for a zero address, or the registered wrapper if one exists. Otherwise it
        /// builds a new non-owning wrapper, which is recorded only when saveInstance is true, so
        /// repeated unsaved calls give distinct objects.
        /// </summary>
        internal static FPDF_CharsetFontMap __GetOrCreateInstance(__IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == __IntPtr.Zero)
                return null;
            if (NativeToManagedMap.TryGetValue(native, out var managed))
                return managed;
            var result = __CreateInstance(native, skipVTables);
            if (saveInstance)
                NativeToManagedMap[native] = result;
            return result;
        }

        internal static FPDF_CharsetFontMap __CreateInstance(FPDF_CharsetFontMap.__Internal native, bool skipVTables = false)
        {
            return new FPDF_CharsetFontMap(native, skipVTables);
        }

        private static void* __CopyValue(FPDF_CharsetFontMap.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(FPDF_CharsetFontMap.__Internal));
            *(FPDF_CharsetFontMap.__Internal*) ret = native;
            return ret.ToPointer();
        }

        /// <summary>
        /// __CopyValue copies the value into a fresh block, so this wrapper owns and later frees
        /// that copy, not the caller's struct.
        /// </summary>
        private FPDF_CharsetFontMap(FPDF_CharsetFontMap.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }

        protected FPDF_CharsetFontMap(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new __IntPtr(native);
        }

        public FPDF_CharsetFontMap()
        {
            // AllocHGlobal does not clear memory, so charset and fontname must be written before
            // native code reads them.
            __Instance = Marshal.AllocHGlobal(sizeof(FPDF_CharsetFontMap.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
        }
        
        /// <summary>
        /// Struct assignment copies the fields bitwise from _0's block, so both blocks end up
        /// holding the same fontname pointer. _0 must be non-null and still have a live __Instance.
        /// </summary>
        public FPDF_CharsetFontMap(global::PDFiumSharp.Native.FPDF_CharsetFontMap _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(FPDF_CharsetFontMap.__Internal));
            __ownsNativeInstance = true;
            NativeToManagedMap[__Instance] = this;
            *((global::PDFiumSharp.Native.FPDF_CharsetFontMap.__Internal*) __Instance) = *((global::PDFiumSharp.Native.FPDF_CharsetFontMap.__Internal*) _0.__Instance);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        public virtual void Dispose(bool disposing)
        {
            if (__Instance == IntPtr.Zero)
                return;
            NativeToManagedMap.TryRemove(__Instance, out _);
            // A non-owning wrapper leaves the native memory alone. Setting __Instance to zero
            // afterwards makes a second Dispose return early.
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }
    }
}
