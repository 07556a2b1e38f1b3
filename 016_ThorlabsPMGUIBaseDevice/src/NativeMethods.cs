/*
 * Imports from Win32 kernel32 that together load a native DLL at run time, look up an exported
 * function by name and release the module. Only LoadLibrary sets the last error, so
 * Marshal.GetLastWin32Error is meaningful right after it.
 */
using System; 
using System.Runtime.InteropServices;

namespace Thorlabs.PMGUI.BaseDevice
{
#pragma warning disable S101 // Types should be named in camel case
#pragma warning disable SA1300 // Element should begin with upper-case letter
    public static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
#pragma warning restore SA1300 // Element should begin with upper-case letter
#pragma warning restore S101 // Types should be named in camel case
}
