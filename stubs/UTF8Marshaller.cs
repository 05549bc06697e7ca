// Stand-in for CppSharp.Runtime.UTF8Marshaller, the custom marshaller of the CppSharp runtime
// (CppSharp is served by no registry). The generated PDFium bindings marshal FPDF_BYTESTRING
// parameters through it; ten of them name it by a string, which the runtime looks up in the
// bindings' own assembly, so this file is compiled into PDFiumSharp.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CppSharp.Runtime
{
    /// <summary>
    /// Managed string to a NUL-terminated UTF-8 buffer (null to a null pointer), and back.
    /// </summary>
    public class UTF8Marshaller : ICustomMarshaler
    {
        private static readonly UTF8Marshaller marshaler = new UTF8Marshaller();

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return marshaler;
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            if (ManagedObj == null)
                return IntPtr.Zero;
            if (!(ManagedObj is string str))
                throw new MarshalDirectiveException("UTF8Marshaller must be used on a string.");
            var bytes = Encoding.UTF8.GetBytes(str);
            var ptr = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            Marshal.WriteByte(ptr, bytes.Length, 0);
            return ptr;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return Marshal.PtrToStringUTF8(pNativeData);
        }
    }
}
