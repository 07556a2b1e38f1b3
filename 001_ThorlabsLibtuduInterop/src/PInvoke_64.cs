/*
 * Declares the native entry points of libTUDU_64.dll for .NET callers, all as ANSI, cdecl
 * functions that return an int or an IntPtr. Native objects come back through out IntPtr
 * parameters: a search-criteria table from the init functions, a device list from the list
 * functions, and device nodes fetched from that list by index. Later calls take these pointers
 * wrapped in HandleRef, and tables and lists are handed back through their close or dispose
 * functions. Text results are written into caller-supplied StringBuilder buffers.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using System.Text;

namespace Thorlabs.Libtudu.Interop
{
    /// <summary>
    /// Only static extern members are declared, so the class carries no state; every call goes
    /// straight to the native library.
    /// </summary>
    internal class PInvoke_64
    {
        /// <summary>
        /// The name is resolved by the normal DLL loader search on the first call of any method, so
        /// a missing file surfaces then as DllNotFoundException, not when the class is loaded.
        /// </summary>
        private const string dllName = "libTUDU_64.dll";

        /// <summary>
        /// For StringBuilder parameters the marshaler hands native code a buffer sized by the
        /// builder's Capacity, so the caller must set a capacity large enough for the longest text
        /// the function writes.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduCheckReqs([MarshalAs(UnmanagedType.LPStr)] StringBuilder eTxt);

        /// <summary>
        /// Returned IntPtr strings are not copied or freed by the marshaler; the caller reads them,
        /// for example with Marshal.PtrToStringAnsi, and the pointer is never released in this
        /// class.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr libtuduWelcome();

        /// <summary>
        /// Takes an int code, the same type every int-returning function here returns, and gives
        /// back a native string pointer handled like the one from libtuduWelcome.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr libtuduGetErrMsg(int tErr);

        /// <summary>
        /// On success ppDevSrchCrit receives the table pointer that the Set and Get criteria calls
        /// take as a HandleRef.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduInitTblDevSrchCrit(out IntPtr ppDevSrchCrit, int num);

        /// <summary>
        /// HandleRef keeps its managed wrapper reachable until the native call returns, so a
        /// finalizer cannot release the table mid-call; idx selects the entry within the table.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduSetDevSrchCrit([In] HandleRef pDevSrchCrit, int idx, int vid, int pid, int rev, int classs, int subclass, int prototcol, [In, MarshalAs(UnmanagedType.LPStr)] string sn);

        /// <summary>
        /// [Out] means sn's current text is not passed in, only its buffer, so the builder still
        /// needs enough Capacity for the serial string.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetDevSrchCrit([In] HandleRef pDevSrchCrit, int idx, out int vid, out int pid, out int rev, out int classs, out int subclass, out int prototcol, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder sn);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduSetDevPresentSrchCrit([In] HandleRef pDevSrchCrit, int present);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetDevPresentSrchCrit([In] HandleRef pDevSrchCrit, out int present);

        /// <summary>
        /// Takes the address of the caller's pointer variable, so the native side can write back to
        /// it when the table is closed.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduCloseTblDevSrchCrit(out IntPtr ppDevSrchCrit);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduCfInitTblDevSrchCrit([MarshalAs(UnmanagedType.LPStr)] StringBuilder listName, out IntPtr ppDevSrchCrit);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduCfInitTblDevSrchCritPM(out IntPtr ppDevSrchCrit);

        /// <summary>
        /// pDevTblSrchCrit is a criteria table from one of the init functions; the resulting list
        /// pointer feeds GetNumFoundDevices and GetDevNode.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetListOfUSBDevices(out IntPtr pptuduDList, [In] HandleRef pDevTblSrchCrit);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetListFromIdGuid(out IntPtr pptuduDList, [MarshalAs(UnmanagedType.LPStr)] StringBuilder devInstIdStr, [MarshalAs(UnmanagedType.LPStr)] StringBuilder drvGuidStr, int conState);

        /// <summary>
        /// Each array element is converted to a separate null-terminated ANSI string; numDevs is
        /// passed on its own, and nothing here ties it to the array length.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetListFromListIdGuid(out IntPtr pptuduDList, int numDevs, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] devInstIdStrArr, [MarshalAs(UnmanagedType.LPStr)] StringBuilder drvGuidStr, int conState);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetNumFoundDevices([In] HandleRef ptuduDList, out int numFound);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetDevNode([In] HandleRef ptuduDList, int idx, out IntPtr ppDevNode);

        /// <summary>
        /// Fills both a numeric id and its string form from the same node pointer.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeInstancdId([In] HandleRef pDevNode, out uint devInstId, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder devInstIdStr);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeGetVidPidRev([In] HandleRef pDevNode, out int vid, out int pid, out int rev);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeIsPresent([In] HandleRef pDevNode, out int present);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeClaSclProt([In] HandleRef pDevNode, out int cla, out int scal, out int pro);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevSnManuDescr([In] HandleRef pDevNode, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder sn, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder manuf, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder descr);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeRelation([In] HandleRef pDevNode, out int relation, out int numIf);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeNumDriver([In] HandleRef pDevNode, out int numDrvs, out int actDrvIdx);

        /// <summary>
        /// idx ranges over the drivers counted by libtuduDevNodeNumDriver; drvRev has the ulong
        /// type that libtuduPrintVersion expects.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeDriverInfo([In] HandleRef pDevNode, int idx, out uint drvType, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder drvDesc, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder drvManu, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder drvProv, out FILETIME drvDate, out ulong drvRev);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeDetDrvInfo([In] HandleRef pDevNode, int idx, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder sectName, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder infName, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder drvDesc, out FILETIME infDate);

        /// <summary>
        /// Like the close function, takes the address of the list variable; node pointers fetched
        /// from the list are passed here only as HandleRef, so none is handed back on its own.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDisposeListOfUSBDevices(out IntPtr pptuduDList);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduUninstallDevice([In] HandleRef pDevNode);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduUninstallListDevs([In] HandleRef ptuduDList);

        /// <summary>
        /// drvGuidStr is marshaled as a null-terminated ANSI string; the list variant below takes
        /// the same string for a whole list.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduInstallDriver([In] HandleRef pDevNode, [MarshalAs(UnmanagedType.LPStr)] string drvGuidStr);

        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduInstallListDriver([In] HandleRef ptuduDList, [MarshalAs(UnmanagedType.LPStr)] string drvGuidStr);

        /// <summary>
        /// FILETIME is passed by value as its two 32-bit halves, which together count
        /// 100-nanosecond intervals; the returned string pointer is handled like libtuduWelcome's.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr libtuduPrintDateFromFiletime(FILETIME fTime);

        /// <summary>
        /// Formats the 64-bit version value, such as drvRev from libtuduDevNodeDriverInfo, and
        /// returns a native string pointer.
        /// </summary>
        [DllImport(PInvoke_64.dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr libtuduPrintVersion(ulong version);

    }
}
