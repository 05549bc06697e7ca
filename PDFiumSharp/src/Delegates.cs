using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native.Delegates
{
    /// <summary>
    /// time_t (*)(), as FSDK_SetTimeFunction takes it; time_t is 64-bit.
    /// </summary>
    [SuppressUnmanagedCodeSecurity, UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public unsafe delegate long Func_long();
}
