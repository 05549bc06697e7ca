/*
 * Exposes the pdfium functions that read and set page boxes, transform pages and handle clip paths
 * as static C# methods. Each public method turns its wrapper arguments into their __Instance
 * pointers, passing IntPtr.Zero for a null wrapper, and calls the matching import in __Internal,
 * which binds to pdfium.dll with the Cdecl convention. The box getters pin their ref float
 * arguments so pdfium can write the four edges straight into the caller's variables. Methods that
 * return handles wrap the raw pointer through the handle type's __GetOrCreateInstance. A clip path
 * made by FPDF_CreateClipPath can be added to a page with FPDFPageInsertClipPath and released with
 * FPDF_DestroyClipPath.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
namespace PDFiumSharp.Native
{
    public unsafe class fpdf_transformpage
    {
        public struct __Internal
        {
            /// <summary>
            /// The setter imports take the page handle and then the edges in left, bottom, right,
            /// top order, and they return nothing, so no success result comes back.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_SetMediaBox")]
            internal static extern void FPDFPageSetMediaBox(global::System.IntPtr page, float left, float bottom, float right, float top);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_SetCropBox")]
            internal static extern void FPDFPageSetCropBox(global::System.IntPtr page, float left, float bottom, float right, float top);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_SetBleedBox")]
            internal static extern void FPDFPageSetBleedBox(global::System.IntPtr page, float left, float bottom, float right, float top);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_SetTrimBox")]
            internal static extern void FPDFPageSetTrimBox(global::System.IntPtr page, float left, float bottom, float right, float top);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_SetArtBox")]
            internal static extern void FPDFPageSetArtBox(global::System.IntPtr page, float left, float bottom, float right, float top);
            
            /// <summary>
            /// The getter imports take one raw float pointer per edge. The bool return is
            /// marshalled by default as a 4-byte Win32 BOOL, so any nonzero native value becomes
            /// true.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_GetMediaBox")]
            internal static extern bool FPDFPageGetMediaBox(global::System.IntPtr page, float* left, float* bottom, float* right, float* top);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_GetCropBox")]
            internal static extern bool FPDFPageGetCropBox(global::System.IntPtr page, float* left, float* bottom, float* right, float* top);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_GetBleedBox")]
            internal static extern bool FPDFPageGetBleedBox(global::System.IntPtr page, float* left, float* bottom, float* right, float* top);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_GetTrimBox")]
            internal static extern bool FPDFPageGetTrimBox(global::System.IntPtr page, float* left, float* bottom, float* right, float* top);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_GetArtBox")]
            internal static extern bool FPDFPageGetArtBox(global::System.IntPtr page, float* left, float* bottom, float* right, float* top);
            
            /// <summary>
            /// Matrix and clip rectangle are passed as pointers to native structs rather than by
            /// value.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_TransFormWithClip")]
            internal static extern bool FPDFPageTransFormWithClip(global::System.IntPtr page, global::System.IntPtr matrix, global::System.IntPtr clipRect);
            
            /// <summary>
            /// The six doubles are passed in a to f order, in the same layout as a PDF
            /// transformation matrix [a b c d e f].
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPageObj_TransformClipPath")]
            internal static extern void FPDFPageObjTransformClipPath(global::System.IntPtr page_object, double a, double b, double c, double d, double e, double f);
            
            /// <summary>
            /// Returns the raw clip path handle of a page object; wrapping it is left to the public
            /// method.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPageObj_GetClipPath")]
            internal static extern global::System.IntPtr FPDFPageObjGetClipPath(global::System.IntPtr page_object);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFClipPath_CountPaths")]
            internal static extern int FPDFClipPathCountPaths(global::System.IntPtr clip_path);
            
            /// <summary>
            /// Takes the path index as a plain int, with no bounds information on the managed side.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFClipPath_CountPathSegments")]
            internal static extern int FPDFClipPathCountPathSegments(global::System.IntPtr clip_path, int path_index);
            
            /// <summary>
            /// Both indices go to pdfium untouched; the result is a raw segment handle.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFClipPath_GetPathSegment")]
            internal static extern global::System.IntPtr FPDFClipPathGetPathSegment(global::System.IntPtr clip_path, int path_index, int segment_index);
            
            /// <summary>
            /// Builds a clip path from four rectangle edges in the same order the box functions use
            /// and returns its raw handle.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDF_CreateClipPath")]
            internal static extern global::System.IntPtr FPDF_CreateClipPath(float left, float bottom, float right, float top);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDF_DestroyClipPath")]
            internal static extern void FPDF_DestroyClipPath(global::System.IntPtr clipPath);
            
            /// <summary>
            /// Takes a page handle and a clip path handle and returns nothing.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint="FPDFPage_InsertClipPath")]
            internal static extern void FPDFPageInsertClipPath(global::System.IntPtr page, global::System.IntPtr clipPath);
        }
        
        /// <summary>
        /// Forwards the four edges exactly as given; nothing here checks that left is below right
        /// or bottom below top.
        /// </summary>
        public static void FPDFPageSetMediaBox(PDFiumSharp.Native.FpdfPageT page, float left, float bottom, float right, float top)
        {
            // ReferenceEquals ignores any operator overloads on the wrapper type, and a null page
            // becomes IntPtr.Zero rather than raising an exception.
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            __Internal.FPDFPageSetMediaBox(__arg0, left, bottom, right, top);
        }
        
        /// <summary>
        /// Same pattern as the media box setter, aimed at the crop box.
        /// </summary>
        public static void FPDFPageSetCropBox(PDFiumSharp.Native.FpdfPageT page, float left, float bottom, float right, float top)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            __Internal.FPDFPageSetCropBox(__arg0, left, bottom, right, top);
        }
        
        /// <summary>
        /// Same unwrap-and-forward pattern, aimed at the bleed box.
        /// </summary>
        public static void FPDFPageSetBleedBox(PDFiumSharp.Native.FpdfPageT page, float left, float bottom, float right, float top)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            __Internal.FPDFPageSetBleedBox(__arg0, left, bottom, right, top);
        }
        
        /// <summary>
        /// Same pattern again for the trim box; the edge values are not changed on the way through.
        /// </summary>
        public static void FPDFPageSetTrimBox(PDFiumSharp.Native.FpdfPageT page, float left, float bottom, float right, float top)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            __Internal.FPDFPageSetTrimBox(__arg0, left, bottom, right, top);
        }
        
        /// <summary>
        /// Art box setter; like the others it has no return value to report failure.
        /// </summary>
        public static void FPDFPageSetArtBox(PDFiumSharp.Native.FpdfPageT page, float left, float bottom, float right, float top)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            __Internal.FPDFPageSetArtBox(__arg0, left, bottom, right, top);
        }
        
        /// <summary>
        /// The caller's four floats are read and written in place. Each fixed statement pins one
        /// ref target so the garbage collector can't move it while pdfium writes through the
        /// pointer. The bool pdfium returns is passed back unchanged as the success flag.
        /// </summary>
        public static bool FPDFPageGetMediaBox(PDFiumSharp.Native.FpdfPageT page, ref float left, ref float bottom, ref float right, ref float top)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            fixed (float *__arg1 = &left)
            fixed (float *__arg2 = &bottom)
            fixed (float *__arg3 = &right)
            fixed (float *__arg4 = &top)
            {
                // The call sits inside the fixed block because the pins are released as soon as
                // the block ends.
                var __ret = __Internal.FPDFPageGetMediaBox(__arg0, __arg1, __arg2, __arg3, __arg4);
                return __ret;
            }
        }
        
        /// <summary>
        /// Crop box version of the pinned read; edges and result are handled as in the media box
        /// getter.
        /// </summary>
        public static bool FPDFPageGetCropBox(PDFiumSharp.Native.FpdfPageT page, ref float left, ref float bottom, ref float right, ref float top)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            fixed (float *__arg1 = &left)
            fixed (float *__arg2 = &bottom)
            fixed (float *__arg3 = &right)
            fixed (float *__arg4 = &top)
            {
                var __ret = __Internal.FPDFPageGetCropBox(__arg0, __arg1, __arg2, __arg3, __arg4);
                return __ret;
            }
        }
        
        /// <summary>
        /// Bleed box version; the four ref arguments are pinned for the length of the native call.
        /// </summary>
        public static bool FPDFPageGetBleedBox(PDFiumSharp.Native.FpdfPageT page, ref float left, ref float bottom, ref float right, ref float top)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            fixed (float *__arg1 = &left)
            fixed (float *__arg2 = &bottom)
            fixed (float *__arg3 = &right)
            fixed (float *__arg4 = &top)
            {
                var __ret = __Internal.FPDFPageGetBleedBox(__arg0, __arg1, __arg2, __arg3, __arg4);
                return __ret;
            }
        }
        
        /// <summary>
        /// Trim box version; pdfium writes through the pinned addresses of the caller's variables.
        /// </summary>
        public static bool FPDFPageGetTrimBox(PDFiumSharp.Native.FpdfPageT page, ref float left, ref float bottom, ref float right, ref float top)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            fixed (float *__arg1 = &left)
            fixed (float *__arg2 = &bottom)
            fixed (float *__arg3 = &right)
            fixed (float *__arg4 = &top)
            {
                var __ret = __Internal.FPDFPageGetTrimBox(__arg0, __arg1, __arg2, __arg3, __arg4);
                return __ret;
            }
        }
        
        /// <summary>
        /// Art box version; the pdfium result comes back as is.
        /// </summary>
        public static bool FPDFPageGetArtBox(PDFiumSharp.Native.FpdfPageT page, ref float left, ref float bottom, ref float right, ref float top)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            fixed (float *__arg1 = &left)
            fixed (float *__arg2 = &bottom)
            fixed (float *__arg3 = &right)
            fixed (float *__arg4 = &top)
            {
                var __ret = __Internal.FPDFPageGetArtBox(__arg0, __arg1, __arg2, __arg3, __arg4);
                return __ret;
            }
        }
        
        /// <summary>
        /// All three arguments are unwrapped the same way, and any of them may be null, which is
        /// then sent as IntPtr.Zero.
        /// </summary>
        public static bool FPDFPageTransFormWithClip(PDFiumSharp.Native.FpdfPageT page, PDFiumSharp.Native.FS_MATRIX_ matrix, PDFiumSharp.Native.FS_RECTF_ clipRect)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            // A null matrix or a null rectangle is not rejected here; pdfium receives a zero
            // pointer for it.
            var __arg1 = ReferenceEquals(matrix, null) ? global::System.IntPtr.Zero : matrix.__Instance;
            var __arg2 = ReferenceEquals(clipRect, null) ? global::System.IntPtr.Zero : clipRect.__Instance;
            var __ret = __Internal.FPDFPageTransFormWithClip(__arg0, __arg1, __arg2);
            return __ret;
        }
        
        /// <summary>
        /// Forwards the six coefficients unchanged. Example in the PDF convention: a=1, b=0, c=0,
        /// d=1, e=10, f=20 gives x' = a*x + c*y + e and y' = b*x + d*y + f, which moves the clip
        /// path 10 units along x and 20 along y.
        /// </summary>
        public static void FPDFPageObjTransformClipPath(PDFiumSharp.Native.FpdfPageobjectT page_object, double a, double b, double c, double d, double e, double f)
        {
            var __arg0 = ReferenceEquals(page_object, null) ? global::System.IntPtr.Zero : page_object.__Instance;
            __Internal.FPDFPageObjTransformClipPath(__arg0, a, b, c, d, e, f);
        }
        
        /// <summary>
        /// The raw handle from pdfium is wrapped through FpdfClippathT.__GetOrCreateInstance with
        /// false for both saveInstance and skipVTables.
        /// </summary>
        public static PDFiumSharp.Native.FpdfClippathT FPDFPageObjGetClipPath(PDFiumSharp.Native.FpdfPageobjectT page_object)
        {
            var __arg0 = ReferenceEquals(page_object, null) ? global::System.IntPtr.Zero : page_object.__Instance;
            var __ret = __Internal.FPDFPageObjGetClipPath(__arg0);
            var __result0 = PDFiumSharp.Native.FpdfClippathT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }
        
        /// <summary>
        /// Returns pdfium's count unchanged; a null wrapper is sent as a zero handle.
        /// </summary>
        public static int FPDFClipPathCountPaths(PDFiumSharp.Native.FpdfClippathT clip_path)
        {
            var __arg0 = ReferenceEquals(clip_path, null) ? global::System.IntPtr.Zero : clip_path.__Instance;
            var __ret = __Internal.FPDFClipPathCountPaths(__arg0);
            return __ret;
        }
        
        /// <summary>
        /// path_index is forwarded as given; no range check against FPDFClipPathCountPaths is made
        /// here.
        /// </summary>
        public static int FPDFClipPathCountPathSegments(PDFiumSharp.Native.FpdfClippathT clip_path, int path_index)
        {
            var __arg0 = ReferenceEquals(clip_path, null) ? global::System.IntPtr.Zero : clip_path.__Instance;
            var __ret = __Internal.FPDFClipPathCountPathSegments(__arg0, path_index);
            return __ret;
        }
        
        /// <summary>
        /// Neither index is checked on the managed side. The returned handle is wrapped by
        /// FpdfPathsegmentT.__GetOrCreateInstance with both flags false.
        /// </summary>
        public static PDFiumSharp.Native.FpdfPathsegmentT FPDFClipPathGetPathSegment(PDFiumSharp.Native.FpdfClippathT clip_path, int path_index, int segment_index)
        {
            var __arg0 = ReferenceEquals(clip_path, null) ? global::System.IntPtr.Zero : clip_path.__Instance;
            var __ret = __Internal.FPDFClipPathGetPathSegment(__arg0, path_index, segment_index);
            var __result0 = PDFiumSharp.Native.FpdfPathsegmentT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }
        
        /// <summary>
        /// Creates the clip path in pdfium and wraps the handle without setting saveInstance; the
        /// memory is released only by passing the result to FPDF_DestroyClipPath.
        /// </summary>
        public static PDFiumSharp.Native.FpdfClippathT FPDF_CreateClipPath(float left, float bottom, float right, float top)
        {
            var __ret = __Internal.FPDF_CreateClipPath(left, bottom, right, top);
            var __result0 = PDFiumSharp.Native.FpdfClippathT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }
        
        /// <summary>
        /// Hands the clip path's handle to pdfium for destruction; the managed wrapper keeps its
        /// old __Instance value afterwards.
        /// </summary>
        public static void FPDF_DestroyClipPath(PDFiumSharp.Native.FpdfClippathT clipPath)
        {
            var __arg0 = ReferenceEquals(clipPath, null) ? global::System.IntPtr.Zero : clipPath.__Instance;
            __Internal.FPDF_DestroyClipPath(__arg0);
        }
        
        /// <summary>
        /// Both handles are unwrapped as usual, so a null page or a null clip path reaches pdfium
        /// as IntPtr.Zero.
        /// </summary>
        public static void FPDFPageInsertClipPath(PDFiumSharp.Native.FpdfPageT page, PDFiumSharp.Native.FpdfClippathT clipPath)
        {
            var __arg0 = ReferenceEquals(page, null) ? global::System.IntPtr.Zero : page.__Instance;
            var __arg1 = ReferenceEquals(clipPath, null) ? global::System.IntPtr.Zero : clipPath.__Instance;
            __Internal.FPDFPageInsertClipPath(__arg0, __arg1);
        }
    }
}
