using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

// The program's models carry WPF value types (System.Windows.Point in Annotation), which live in
// WindowsBase. On Linux there is no WPF runtime, and the one in the Windows desktop runtime
// package is a Windows-only ReadyToRun image. The tests therefore take WindowsBase from Mono
// (Debian package libmono-windowsbase4.0-cil), loaded on its own beside the framework's facade
// of the same name. Where WPF is installed, the normal binding succeeds and this is not used.
internal static class WindowsBaseForTests
{
    private const string MonoWindowsBase = "/usr/lib/mono/4.5/WindowsBase.dll";
    private static Assembly? _loaded;

    [ModuleInitializer]
    internal static void Register()
    {
        AssemblyLoadContext.Default.Resolving += (_, name) =>
        {
            if (name.Name != "WindowsBase" || !File.Exists(MonoWindowsBase)) return null;
            return _loaded ??= new AssemblyLoadContext("WindowsBase").LoadFromAssemblyPath(MonoWindowsBase);
        };
    }
}
