/*
 * Lets C# walk the tagged structure of a PDF page. FPDF_StructTreeGetForPage yields a tree; the
 * tree's children are counted and fetched by index, and each element can be asked for its text
 * properties, its marked content ID and its own children, which allows a recursive descent. Every
 * public method maps a null wrapper to IntPtr.Zero and forwards to an extern in __Internal.
 * Methods that return a tree or element turn the native address back into a wrapper, reusing one
 * from that type's registry when present. After FPDF_StructTreeClose the tree wrapper still holds
 * its address, so it must not be passed in again.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using __IntPtr = global::System.IntPtr;

namespace PDFiumSharp.Native
{
    public unsafe class fpdf_structtree
    {
        /// <summary>
        /// Get a structure tree for a page.
        /// </summary>
        public static global::PDFiumSharp.Native.FpdfStructtreeT FPDF_StructTreeGetForPage(global::PDFiumSharp.Native.FpdfPageT page)
        {
            // A null page becomes a zero address; nothing here checks whether the page wrapper is
            // still open.
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDF_StructTreeGetForPage((__IntPtr)__arg0);
            global::PDFiumSharp.Native.FpdfStructtreeT __result0;
            // Zero maps to null, a registered address returns its existing FpdfStructtreeT, and
            // any other address gets a wrapper from __CreateInstance.
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (global::PDFiumSharp.Native.FpdfStructtreeT.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (global::PDFiumSharp.Native.FpdfStructtreeT) global::PDFiumSharp.Native.FpdfStructtreeT.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FpdfStructtreeT.__CreateInstance(__ret);
            return __result0;
        }

        /// <summary>
        /// Free a structure tree.
        /// </summary>
        public static void FPDF_StructTreeClose(global::PDFiumSharp.Native.FpdfStructtreeT struct_tree)
        {
            var __arg0 = ReferenceEquals(struct_tree, null) ? global::System.IntPtr.Zero : struct_tree.__Instance;
            // Only the native tree is released; the managed wrapper keeps its __Instance and any
            // registry entry. Passing it to these methods after this call hands native code a
            // freed address.
            __Internal.FPDF_StructTreeClose((__IntPtr)__arg0);
        }

        /// <summary>
        /// Count the number of children for the structure tree.
        /// </summary>
        public static int FPDF_StructTreeCountChildren(global::PDFiumSharp.Native.FpdfStructtreeT struct_tree)
        {
            // The count comes back unchanged from native code. Pair it with
            // FPDF_StructTreeGetChildAtIndex to enumerate the top-level elements.
            var __arg0 = ReferenceEquals(struct_tree, null) ? global::System.IntPtr.Zero : struct_tree.__Instance;
            var __ret = __Internal.FPDF_StructTreeCountChildren((__IntPtr)__arg0);
            return __ret;
        }

        /// <summary>
        /// Get a child in the structure tree.
        /// </summary>
        public static global::PDFiumSharp.Native.FpdfStructelementT FPDF_StructTreeGetChildAtIndex(global::PDFiumSharp.Native.FpdfStructtreeT struct_tree, int index)
        {
            var __arg0 = ReferenceEquals(struct_tree, null) ? global::System.IntPtr.Zero : struct_tree.__Instance;
            // index is forwarded without a range check. Whenever the native call returns a zero
            // address, the caller receives null and must test for it.
            var __ret = __Internal.FPDF_StructTreeGetChildAtIndex((__IntPtr)__arg0, index);
            global::PDFiumSharp.Native.FpdfStructelementT __result0;
            // Elements from this method and from FPDF_StructElementGetChildAtIndex share
            // FpdfStructelementT's registry, so a registered element comes back as the same object
            // whichever path found it.
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (global::PDFiumSharp.Native.FpdfStructelementT.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (global::PDFiumSharp.Native.FpdfStructelementT) global::PDFiumSharp.Native.FpdfStructelementT.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FpdfStructelementT.__CreateInstance(__ret);
            return __result0;
        }

        /// <summary>
        /// Get alt text (ALT) for a given element in a document's structure tree.
        /// </summary>
        public static uint FPDF_StructElementGetAltText(global::PDFiumSharp.Native.FpdfStructelementT struct_element, IntPtr buffer, uint buflen)
        {
            // The caller owns buffer and must keep it valid for buflen during the call. The
            // wrapper neither allocates nor copies, and returns the native uint as is.
            var __arg0 = ReferenceEquals(struct_element, null) ? global::System.IntPtr.Zero : struct_element.__Instance;
            var __ret = __Internal.FPDF_StructElementGetAltText((__IntPtr)__arg0, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// Get ID for a given element in a document's structure tree.
        /// </summary>
        public static uint FPDF_StructElementGetID(global::PDFiumSharp.Native.FpdfStructelementT struct_element, IntPtr buffer, uint buflen)
        {
            // Uses the same buffer contract as FPDF_StructElementGetAltText: buffer and buflen go
            // straight to native code.
            var __arg0 = ReferenceEquals(struct_element, null) ? global::System.IntPtr.Zero : struct_element.__Instance;
            var __ret = __Internal.FPDF_StructElementGetID((__IntPtr)__arg0, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// Get language (Lang) for a given element in a document's structure tree.
        /// </summary>
        public static uint FPDF_StructElementGetLang(global::PDFiumSharp.Native.FpdfStructelementT struct_element, IntPtr buffer, uint buflen)
        {
            // The caller chooses buffer and buflen, and nothing here compares the two sizes, so a
            // short buffer is handled by native code alone.
            var __arg0 = ReferenceEquals(struct_element, null) ? global::System.IntPtr.Zero : struct_element.__Instance;
            var __ret = __Internal.FPDF_StructElementGetLang((__IntPtr)__arg0, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// Get the given element's string attribute in a document's structure
        /// tree.
        /// </summary>
        public static uint FPDF_StructElementGetStringAttribute(global::PDFiumSharp.Native.FpdfStructelementT struct_element, string attr_name, IntPtr buffer, uint buflen)
        {
            var __arg0 = ReferenceEquals(struct_element, null) ? global::System.IntPtr.Zero : struct_element.__Instance;
            // attr_name arrives as a .NET string. The matching declaration in __Internal applies a
            // UTF-8 custom marshaler, so native code receives UTF-8 bytes rather than UTF-16.
            var __arg1 = attr_name;
            var __ret = __Internal.FPDF_StructElementGetStringAttribute((__IntPtr)__arg0, __arg1, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// Get marked content ID for a given element in a document's structure tree.
        /// </summary>
        public static int FPDF_StructElementGetMarkedContentID(global::PDFiumSharp.Native.FpdfStructelementT struct_element)
        {
            // Unlike the text getters, no buffer is involved; the int result is returned without
            // translation.
            var __arg0 = ReferenceEquals(struct_element, null) ? global::System.IntPtr.Zero : struct_element.__Instance;
            var __ret = __Internal.FPDF_StructElementGetMarkedContentID((__IntPtr)__arg0);
            return __ret;
        }

        /// <summary>
        /// Get type (S) for a given element in a document's structure tree.
        /// </summary>
        public static uint FPDF_StructElementGetType(global::PDFiumSharp.Native.FpdfStructelementT struct_element, IntPtr buffer, uint buflen)
        {
            // As with the other text getters, the uint result is passed back untouched, so the
            // caller decides how to read it against buflen.
            var __arg0 = ReferenceEquals(struct_element, null) ? global::System.IntPtr.Zero : struct_element.__Instance;
            var __ret = __Internal.FPDF_StructElementGetType((__IntPtr)__arg0, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// Get title (T) for a given element in a document's structure tree.
        /// </summary>
        public static uint FPDF_StructElementGetTitle(global::PDFiumSharp.Native.FpdfStructelementT struct_element, IntPtr buffer, uint buflen)
        {
            // Title follows the same pass-through buffer contract as the other text getters.
            var __arg0 = ReferenceEquals(struct_element, null) ? global::System.IntPtr.Zero : struct_element.__Instance;
            var __ret = __Internal.FPDF_StructElementGetTitle((__IntPtr)__arg0, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// Count the number of children for the structure element.
        /// </summary>
        public static int FPDF_StructElementCountChildren(global::PDFiumSharp.Native.FpdfStructelementT struct_element)
        {
            // Use with FPDF_StructElementGetChildAtIndex for a recursive descent: count the
            // children, fetch each by index, then repeat on each child.
            var __arg0 = ReferenceEquals(struct_element, null) ? global::System.IntPtr.Zero : struct_element.__Instance;
            var __ret = __Internal.FPDF_StructElementCountChildren((__IntPtr)__arg0);
            return __ret;
        }

        /// <summary>
        /// Get a child in the structure element.
        /// </summary>
        public static global::PDFiumSharp.Native.FpdfStructelementT FPDF_StructElementGetChildAtIndex(global::PDFiumSharp.Native.FpdfStructelementT struct_element, int index)
        {
            var __arg0 = ReferenceEquals(struct_element, null) ? global::System.IntPtr.Zero : struct_element.__Instance;
            // index reaches native code without a range check, and a zero address comes back as
            // null.
            var __ret = __Internal.FPDF_StructElementGetChildAtIndex((__IntPtr)__arg0, index);
            global::PDFiumSharp.Native.FpdfStructelementT __result0;
            if (__ret == IntPtr.Zero) __result0 = null;
            else if (global::PDFiumSharp.Native.FpdfStructelementT.NativeToManagedMap.ContainsKey(__ret))
                __result0 = (global::PDFiumSharp.Native.FpdfStructelementT) global::PDFiumSharp.Native.FpdfStructelementT.NativeToManagedMap[__ret];
            else __result0 = global::PDFiumSharp.Native.FpdfStructelementT.__CreateInstance(__ret);
            return __result0;
        }

        /// <summary>
        /// Externs bound to pdfium.dll with cdecl. Each C# name drops the underscore from its
        /// native entry point; for example, FPDF_StructTree_GetForPage becomes
        /// FPDF_StructTreeGetForPage.
        /// </summary>
        public struct __Internal
        {
            /// <summary>
            /// Returns the tree's raw address; the public method turns zero into null.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructTree_GetForPage")]
            internal static extern global::System.IntPtr FPDF_StructTreeGetForPage(global::System.IntPtr page);

            /// <summary>
            /// The return type is void, so the public method reports nothing about success.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructTree_Close")]
            internal static extern void FPDF_StructTreeClose(global::System.IntPtr struct_tree);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructTree_CountChildren")]
            internal static extern int FPDF_StructTreeCountChildren(global::System.IntPtr struct_tree);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructTree_GetChildAtIndex")]
            internal static extern global::System.IntPtr FPDF_StructTreeGetChildAtIndex(global::System.IntPtr struct_tree, int index);

            /// <summary>
            /// buffer is a plain IntPtr, so no marshaling or pinning happens for it.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructElement_GetAltText")]
            internal static extern uint FPDF_StructElementGetAltText(global::System.IntPtr struct_element, IntPtr buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructElement_GetID")]
            internal static extern uint FPDF_StructElementGetID(global::System.IntPtr struct_element, IntPtr buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructElement_GetLang")]
            internal static extern uint FPDF_StructElementGetLang(global::System.IntPtr struct_element, IntPtr buffer, uint buflen);

            /// <summary>
            /// The custom marshaler named by its type string converts attr_name into a UTF-8 native
            /// string for this call.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructElement_GetStringAttribute")]
            internal static extern uint FPDF_StructElementGetStringAttribute(global::System.IntPtr struct_element, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string attr_name, IntPtr buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructElement_GetMarkedContentID")]
            internal static extern int FPDF_StructElementGetMarkedContentID(global::System.IntPtr struct_element);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructElement_GetType")]
            internal static extern uint FPDF_StructElementGetType(global::System.IntPtr struct_element, IntPtr buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructElement_GetTitle")]
            internal static extern uint FPDF_StructElementGetTitle(global::System.IntPtr struct_element, IntPtr buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructElement_CountChildren")]
            internal static extern int FPDF_StructElementCountChildren(global::System.IntPtr struct_element);

            /// <summary>
            /// Returns a raw address; the public wrapper turns it into an FpdfStructelementT or
            /// null.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDF_StructElement_GetChildAtIndex")]
            internal static extern global::System.IntPtr FPDF_StructElementGetChildAtIndex(global::System.IntPtr struct_element, int index);
        }
    }
}
