using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PDFiumSharp.Native;

namespace PDFiumSharp
{
    /// <summary>
    /// Loads the native library and initializes it once per process.
    /// </summary>
    internal static class PDFiumLibrary
    {
        static readonly object InitLock = new object();
        static bool initialized;

        /// <summary>
        /// The bindings name the library "pdfium.dll", which only Windows finds. "pdfium" is probed
        /// as pdfium.dll on Windows and libpdfium.so on Linux, from the runtimes folders of the
        /// bblanchon.PDFium packages.
        /// </summary>
#pragma warning disable CA2255 // a library initializer is what registers the resolver before any call
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void RegisterResolver()
        {
            NativeLibrary.SetDllImportResolver(typeof(PDFiumLibrary).Assembly, Resolve);
        }

        static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (libraryName == "pdfium.dll")
                return NativeLibrary.Load("pdfium", assembly, searchPath);
            return IntPtr.Zero;
        }

        internal static void EnsureInitialized()
        {
            lock (InitLock)
            {
                if (initialized)
                    return;
                fpdfview.FPDF_InitLibrary();
                initialized = true;
            }
        }
    }
}
