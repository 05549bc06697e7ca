using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PDFiumSharp.Native
{
    /// <summary>
    /// Static wrappers over the PDFium attachment functions. Each method turns a managed handle
    /// into its native pointer, a null handle becoming IntPtr.Zero, and calls the matching import
    /// in __Internal.
    /// </summary>
    public class fpdf_attachment
    {
        #region Functions
        /// <remarks>
        /// <para>Get the number of embedded files in <paramref name="document"/>.</para>
        /// </remarks>
        /// <param name="document">Handle to the document.</param>
        /// <returns>
        /// <para>the number of embedded files in <paramref name="document"/>.</para>
        /// </returns>
        public static int FPDFDocGetAttachmentCount(PDFiumSharp.Native.FpdfDocumentT document)
        {
            // A null document is passed to the native call as a zero pointer instead of throwing,
            // so the native side decides what to return for it.
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __ret = __Internal.FPDFDocGetAttachmentCount(__arg0);
            return __ret;
        }

        /// <remarks>
        /// <para>Add an embedded file with <paramref name="name"/> in <paramref name="document"/>.</para>
        /// <para>If <paramref name="name"/> is empty, or if a file with the same name already exists in the document, or if out of memory, then</para>
        /// <para>NULL is returned.</para>
        /// </remarks>
        /// <param name="document">Handle to the document.</param>
        /// <param name="name">Name of the new attachment.</param>
        /// <returns>
        /// <para>the handle to the new attachment object, or NULL on failure.</para>
        /// </returns>
        public static PDFiumSharp.Native.FpdfAttachmentT FPDFDocAddAttachment(PDFiumSharp.Native.FpdfDocumentT document, string name)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            // The name is marshalled as a wide string (LPWStr), which on Windows is UTF-16LE, the
            // encoding the native API expects for names.
            var __ret = __Internal.FPDFDocAddAttachment(__arg0, name);
            PDFiumSharp.Native.FpdfAttachmentT __result0;
            // A zero pointer means failure (empty name, duplicate name or out of memory) and maps
            // to null. Otherwise an already known wrapper is reused from NativeToManagedMap, so
            // one native attachment keeps one managed object.
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (PDFiumSharp.Native.FpdfAttachmentT.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (PDFiumSharp.Native.FpdfAttachmentT) PDFiumSharp.Native.FpdfAttachmentT.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FpdfAttachmentT.__CreateInstance(__ret);
            return __result0;
        }

        /// <remarks>
        /// <para>Get the embedded attachment at <paramref name="index"/> in <paramref name="document"/>. Note that the returned</para>
        /// <para>attachment handle is only valid while <paramref name="document"/> is open.</para>
        /// </remarks>
        /// <param name="document">Handle to the document.</param>
        /// <param name="index">The index of the requested embedded file.</param>
        /// <returns>
        /// <para>the handle to the attachment object, or NULL on failure.</para>
        /// </returns>
        public static PDFiumSharp.Native.FpdfAttachmentT FPDFDocGetAttachment(PDFiumSharp.Native.FpdfDocumentT document, int index)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            // The returned handle is only valid while the document stays open, so the wrapper must
            // not be used after the document is closed.
            var __ret = __Internal.FPDFDocGetAttachment(__arg0, index);
            PDFiumSharp.Native.FpdfAttachmentT __result0;
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (PDFiumSharp.Native.FpdfAttachmentT.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (PDFiumSharp.Native.FpdfAttachmentT) PDFiumSharp.Native.FpdfAttachmentT.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FpdfAttachmentT.__CreateInstance(__ret);
            return __result0;
        }

        /// <remarks>
        /// <para>Delete the embedded attachment at <paramref name="index"/> in <paramref name="document"/>. Note that this does not</para>
        /// <para>remove the attachment data from the PDF file, it simply removes the file's entry in the embedded files table.</para>
        /// </remarks>
        /// <param name="document">Handle to the document.</param>
        /// <param name="index">The index of the requested embedded file.</param>
        /// <returns>
        /// <para>TRUE on success.</para>
        /// </returns>
        public static bool FPDFDocDeleteAttachment(PDFiumSharp.Native.FpdfDocumentT document, int index)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            // Deleting only drops the entry from the embedded files table. The data stays in the
            // file, and the indices of later attachments may shift, so indices read before the
            // call can be out of date.
            var __ret = __Internal.FPDFDocDeleteAttachment(__arg0, index);
            return __ret;
        }

        /// <remarks>
        /// <para>Get the name of the <paramref name="attachment"/> file.</para>
        /// </remarks>
        /// <param name="attachment">Handle to an attachment object.</param>
        /// <param name="buffer"><para>Buffer for holding the returned name in UTF-16LE</para>
        /// <para>formatted string. Can be NULL.</para></param>
        /// <param name="buflen">Length of the buffer, in bytes. Can be 0.</param>
        /// <returns>
        /// <para>The length of the buffer, in bytes.</para>
        /// <para>Regardless of the platform, the <paramref name="buffer"/> is always in UTF-16LE encoding. The</para>
        /// <para><paramref name="buffer"/> is filled with as many characters as possible. If the return value is 0</para>
        /// <para>then a NULL name is recorded in the attachment or an error has occured.</para>
        /// </returns>
        public static unsafe uint FPDFAttachmentGetName(PDFiumSharp.Native.FpdfAttachmentT attachment, char* buffer, uint buflen)
        {
            // The buffer may be null and buflen 0; call once that way to learn the byte length,
            // then allocate and call again. The length is in bytes, so a name of 5 UTF-16 chars
            // plus its terminator returns 12 and needs a char buffer of 6.
            var __arg0 = attachment is null ? global::System.IntPtr.Zero : attachment.__Instance;
            // The char pointer goes through untouched, so the caller must keep the buffer pinned
            // and at least buflen bytes long for the whole call.
            var __ret = __Internal.FPDFAttachmentGetName(__arg0, buffer, buflen);
            return __ret;
        }

        /// <remarks>
        /// <para>Check if the params dictionary of <paramref name="attachment"/> has <paramref name="key"/> as a key.</para>
        /// </remarks>
        /// <param name="attachment">Handle to an attachment object.</param>
        /// <param name="key">The key to look for, encoded in UTF-8.</param>
        /// <returns>
        /// <para>true if <paramref name="key"/> exists.</para>
        /// </returns>
        public static bool FPDFAttachmentHasKey(PDFiumSharp.Native.FpdfAttachmentT attachment, string key)
        {
            var __arg0 = attachment is null ? global::System.IntPtr.Zero : attachment.__Instance;
            // The key goes through the CppSharp UTF8Marshaller, unlike names and values, which are
            // UTF-16. Mixing the two encodings here would break lookups of non-ASCII keys.
            var __ret = __Internal.FPDFAttachmentHasKey(__arg0, key);
            return __ret;
        }

        /// <remarks>
        /// <para>Get the type of the value corresponding to <paramref name="key"/> in the params dictionary of</para>
        /// <para>the <paramref name="attachment"/>.</para>
        /// </remarks>
        /// <param name="attachment">Handle to an attachment object.</param>
        /// <param name="key">The key to look for, encoded in UTF-8.</param>
        /// <returns>
        /// <para>A value indicating the type of value corresponding to <paramref name="key"/> in the params</para>
        /// <para>dictionary of the <paramref name="attachment"/>.</para>
        /// </returns>
        public static int FPDFAttachmentGetValueType(PDFiumSharp.Native.FpdfAttachmentT attachment, string key)
        {
            var __arg0 = attachment is null ? global::System.IntPtr.Zero : attachment.__Instance;
            // The int that comes back is the native object type code, passed on unchanged without
            // mapping to an enum.
            var __ret = __Internal.FPDFAttachmentGetValueType(__arg0, key);
            return __ret;
        }

        /// <remarks>
        /// <para>Set the string value corresponding to <paramref name="key"/> in the params dictionary of the</para>
        /// <para><paramref name="attachment"/>, overwriting existing value if any. The value type should be</para>
        /// <para>FPDF_OBJECT_STRING after this function call succeeds.</para>
        /// </remarks>
        /// <param name="attachment">Handle to an attachment object.</param>
        /// <param name="key">The key to the dictionary entry, encoded in UTF-8.</param>
        /// <param name="value">The string value to be set, encoded in UTF-16LE.</param>
        /// <returns>
        /// <para>true if successful.</para>
        /// </returns>
        public static bool FPDFAttachmentSetStringValue(PDFiumSharp.Native.FpdfAttachmentT attachment, string key, string value)
        {
            var __arg0 = attachment is null ? global::System.IntPtr.Zero : attachment.__Instance;
            // key is marshalled as UTF-8 and value as a wide string, matching the native
            // signature, which takes the two in different encodings.
            var __ret = __Internal.FPDFAttachmentSetStringValue(__arg0, key, value);
            return __ret;
        }

        /// <remarks>
        /// <para>Get the string value corresponding to <paramref name="key"/> in the params dictionary of the</para>
        /// <para><paramref name="attachment"/>. The string value would be in UTF-16LE encoding. If the value type</para>
        /// <para>is not FPDF_OBJECT_STRING or if the key doesn&apos;t exist, the return value will be empty string.</para>
        /// </remarks>
        /// <param name="attachment">Handle to an attachment object.</param>
        /// <param name="key">The key to the requested string value, encoded in UTF-8.</param>
        /// <param name="buffer"><para>Buffer for holding the UTF-16LE encoded string value. Can</para>
        /// <para>be NULL.</para></param>
        /// <param name="buflen">Length of the buffer, in bytes. Can be 0.</param>
        /// <returns>
        /// <para>The length of the buffer, in bytes.</para>
        /// <para>Regardless of the platform, the <paramref name="buffer"/> is always in UTF-16LE encoding. The</para>
        /// <para><paramref name="buffer"/> is filled with as many characters as possible. If the return value is 0</para>
        /// <para>then the value is empty, the key doesn&apos;t exist or the value type corresponding to <paramref name="key"/> is</para>
        /// <para>not a string (FPDF_OBJECT_STRING).</para>
        /// </returns>
        public static unsafe uint FPDFAttachmentGetStringValue(PDFiumSharp.Native.FpdfAttachmentT attachment, string key, char* buffer, uint buflen)
        {
            var __arg0 = attachment is null ? global::System.IntPtr.Zero : attachment.__Instance;
            // The same two-call pattern as FPDFAttachmentGetName applies. A result of 0 cannot
            // tell a missing key from a non-string value or an empty value.
            var __ret = __Internal.FPDFAttachmentGetStringValue(__arg0, key, buffer, buflen);
            return __ret;
        }

        /// <remarks>
        /// <para>Set the file data of <paramref name="attachment"/>, overwriting existing data if any. The creation</para>
        /// <para>date and checksum will be updated, while all other dictionary entries will be deleted.</para>
        /// <para>Note that only contents with <paramref name="len"/> smaller than INT_MAX is supported.</para>
        /// </remarks>
        /// <param name="attachment">Handle to an attachment object.</param>
        /// <param name="document">Handle to the document.</param>
        /// <param name="contents">Buffer holding the file data to write to <paramref name="attachment"/>.</param>
        /// <param name="len">Length of the file data in bytes.</param>
        /// <returns>
        /// <para>true if successful.</para>
        /// </returns>
        public static bool FPDFAttachmentSetFile(PDFiumSharp.Native.FpdfAttachmentT attachment, PDFiumSharp.Native.FpdfDocumentT document, IntPtr contents, uint len)
        {
            // Setting the file data deletes every params entry except the creation date and
            // checksum, so string values have to be set after this call and not before it.
            var __arg0 = attachment is null ? global::System.IntPtr.Zero : attachment.__Instance;
            var __arg1 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            // contents is a raw pointer of len bytes owned by the caller. len has to stay below
            // INT_MAX even though the parameter is a uint.
            var __arg2 = contents;
            var __ret = __Internal.FPDFAttachmentSetFile(__arg0, __arg1, __arg2, len);
            return __ret;
        }

        /// <remarks>
        /// <para>Get the file data of <paramref name="attachment"/>.</para>
        /// <para>When the attachment file data is readable, true is returned, and <paramref name="out_buflen"/> is updated</para>
        /// <para>to indicate the file size. User is expected to provide a buffer with at least this size to</para>
        /// <para><paramref name="buffer"/>.</para>
        /// </remarks>
        /// <param name="attachment">Handle to an attachment object.</param>
        /// <param name="buffer">Buffer for holding the file data from <paramref name="attachment"/>.</param>
        /// <param name="buflen">Length of the buffer in bytes.</param>
        /// <param name="out_buflen"><para>Pointer to the variable that will receive the minimum buffer size to contain the</para>
        /// <para>file data of <paramref name="attachment"/>.</para></param>
        /// <returns>
        /// <para>true on success, false otherwise.</para>
        /// </returns>
        public static unsafe bool FPDFAttachmentGetFile(PDFiumSharp.Native.FpdfAttachmentT attachment, IntPtr buffer, uint buflen, ref uint out_buflen)
        {
            // A typical use calls with a zero buffer and length to read out_buflen, then allocates
            // that many bytes and calls again.
            var __arg0 = attachment is null ? global::System.IntPtr.Zero : attachment.__Instance;
            var __arg1 = buffer;
            // out_buflen is a C unsigned long, 8 bytes on Linux: the native side writes into a
            // local of that size, which is copied back to the caller's variable.
            var __out_buflen = new CULong(out_buflen);
            var __ret = __Internal.FPDFAttachmentGetFile(__arg0, __arg1, new CULong(buflen), &__out_buflen);
            out_buflen = (uint) __out_buflen.Value;
            return __ret;
        }
        #endregion

        /// <summary>
        /// Raw P/Invoke entry points. Each Cdecl import names the exported PDFium symbol exactly,
        /// so renaming the EntryPoint strings breaks the binding.
        /// </summary>
        public unsafe struct __Internal
        {
            /// <summary>
            /// SuppressUnmanagedCodeSecurity skips the per-call security stack walk on runtimes
            /// that honour it.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFDoc_GetAttachmentCount")]
            internal static extern int FPDFDocGetAttachmentCount(global::System.IntPtr document);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFDoc_AddAttachment")]
            internal static extern global::System.IntPtr FPDFDocAddAttachment(global::System.IntPtr document, [MarshalAs(UnmanagedType.LPWStr)] string name);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFDoc_GetAttachment")]
            internal static extern global::System.IntPtr FPDFDocGetAttachment(global::System.IntPtr document, int index);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFDoc_DeleteAttachment")]
            internal static extern bool FPDFDocDeleteAttachment(global::System.IntPtr document, int index);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAttachment_GetName")]
            internal static extern uint FPDFAttachmentGetName(global::System.IntPtr attachment, char* buffer, uint buflen);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAttachment_HasKey")]
            internal static extern bool FPDFAttachmentHasKey(global::System.IntPtr attachment, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(global::CppSharp.Runtime.UTF8Marshaller))] string key);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAttachment_GetValueType")]
            internal static extern int FPDFAttachmentGetValueType(global::System.IntPtr attachment, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(global::CppSharp.Runtime.UTF8Marshaller))] string key);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAttachment_SetStringValue")]
            internal static extern bool FPDFAttachmentSetStringValue(global::System.IntPtr attachment, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(global::CppSharp.Runtime.UTF8Marshaller))] string key, [MarshalAs(UnmanagedType.LPWStr)] string value);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAttachment_GetStringValue")]
            internal static extern uint FPDFAttachmentGetStringValue(global::System.IntPtr attachment, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(global::CppSharp.Runtime.UTF8Marshaller))] string key, char* buffer, uint buflen);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAttachment_SetFile")]
            internal static extern bool FPDFAttachmentSetFile(global::System.IntPtr attachment, global::System.IntPtr document, global::System.IntPtr contents, uint len);
        
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint=@"FPDFAttachment_GetFile")]
            internal static extern bool FPDFAttachmentGetFile(global::System.IntPtr attachment, global::System.IntPtr buffer, CULong buflen, CULong* out_buflen);
        }
    }
}
