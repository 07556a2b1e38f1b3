/*
 * Declares the 32-bit bindings into libTUDU_32.dll. Each is an extern method that the runtime
 * looks up by name in that DLL on first call and invokes with the Cdecl convention. Parameter
 * types follow how the marshaller moves data: IntPtr and HandleRef carry native handles, out ints
 * and out structs receive values, StringBuilder serves as a writable character buffer, and string
 * as read-only input. The class and its members are internal, so PInvoke reaches them from within
 * the assembly.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Thorlabs.Libtudu.Interop
{
    /// <summary>
    /// Has no fields; every member is a static extern declaration.
    /// </summary>
    class PInvoke_32
    {
        /// <summary>
        /// With no CharSet given, DllImport defaults to ANSI, so string and StringBuilder arguments
        /// in this class travel as single-byte text. Under Cdecl the caller removes the arguments,
        /// which must match how the DLL exports these functions.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduCheckReqs(StringBuilder eTxt);

        /// <summary>
        /// IntPtr results are handed back untouched; nothing in this class frees them.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr libtuduWelcome();

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr libtuduGetErrMsg(int tErr);

        /// <summary>
        /// out IntPtr lets the native side write the new handle straight into the caller's
        /// variable.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduInitTblDevSrchCrit(out IntPtr ppDevSrchCrit, int num);

        /// <summary>
        /// HandleRef is marshalled as its raw handle while keeping its wrapper alive until the call
        /// returns.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduSetDevSrchCrit(HandleRef pDevSrchCrit, int idx, int vid, int pid, int rev, int classs, int subclass, int protocol, string sn);

        /// <summary>
        /// Arguments bind by position, so the parameter name prototcol differs from the wrapper's
        /// protocol without effect.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetDevSrchCrit(HandleRef pDevSrchCrit, int idx, out int vid, out int pid, out int rev, out int classs, out int subclass, out int prototcol, StringBuilder sn);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduSetDevPresentSrchCrit(HandleRef pDevSrchCrit, int present);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetDevPresentSrchCrit(HandleRef pDevSrchCrit, out int present);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduCloseTblDevSrchCrit(out IntPtr ppDevSrchCrit);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduCfInitTblDevSrchCrit(StringBuilder listName, out IntPtr ppDevSrchCrit);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduCfInitTblDevSrchCritPM(out IntPtr ppDevSrchCrit);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetListOfUSBDevices(out IntPtr pptuduDList, HandleRef pDevTblSrchCrit);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetListFromIdGuid(out IntPtr pptuduDList, StringBuilder devInstIdStr, StringBuilder drvGuidStr, int conState);

        /// <summary>
        /// devInstIdStrArr is marshalled as an array of pointers to ANSI strings; the marshaller
        /// takes no StringBuilder[], so the builders' texts are passed as strings.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetListFromListIdGuid(out IntPtr pptuduDList, int numDevs, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] devInstIdStrArr, StringBuilder drvGuidStr, int conState);

        /// <summary>
        /// numFound is written by the native side through an out int.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetNumFoundDevices(HandleRef ptuduDList, out int numFound);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduGetDevNode(HandleRef ptuduDList, int idx, out IntPtr ppDevNode);
        
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeInstancdId(HandleRef pDevNode, out uint devInstId, StringBuilder devInstIdStr);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeGetVidPidRev(HandleRef pDevNode, out int vid, out int pid, out int rev);

        /// <summary>
        /// present arrives as an int written by the native side.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeIsPresent(HandleRef pDevNode, out int present);

        /// <summary>
        /// The three values come back together through out ints.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeClaSclProt(HandleRef pDevNode, out int cla, out int scal, out int pro);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevSnManuDescr(HandleRef pDevNode, StringBuilder sn, StringBuilder manuf, StringBuilder descr);

        /// <summary>
        /// relation and numIf are both filled through out parameters.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeRelation(HandleRef pDevNode, out int relation, out int numIf);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeNumDriver(HandleRef pDevNode, out int numDrvs, out int actDrvIdx);

        /// <summary>
        /// Besides the three text buffers, drvType, drvDate and drvRev arrive by out. drvRev is a
        /// 64-bit ulong, the same width libtuduPrintVersion takes.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeDriverInfo(HandleRef pDevNode, int idx, out uint drvType, StringBuilder drvDesc, StringBuilder drvManu, StringBuilder drvProv, out System.Runtime.InteropServices.ComTypes.FILETIME drvDate, out ulong drvRev);

        /// <summary>
        /// infDate is filled in place as a FILETIME value struct.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDevNodeDetDrvInfo(HandleRef pDevNode, int idx, StringBuilder sectName, StringBuilder infName, StringBuilder drvDesc, out System.Runtime.InteropServices.ComTypes.FILETIME infDate);

        /// <summary>
        /// The list handle is passed by reference as out, so the native side can overwrite the
        /// caller's variable.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduDisposeListOfUSBDevices(out IntPtr pptuduDList);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduUninstallDevice(HandleRef pDevNode);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduUninstallListDevs(HandleRef ptuduDList);

        /// <summary>
        /// The string argument is copied in as ANSI text and, unlike a StringBuilder, nothing is
        /// copied back.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduInstallDriver(HandleRef pDevNode, string drvGuidStr);

        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int libtuduInstallListDriver(HandleRef ptuduDList, string drvGuidStr);

        /// <summary>
        /// FILETIME is passed by value, so its two 32-bit fields are copied into the call; the
        /// returned IntPtr is not converted here.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr libtuduPrintDateFromFiletime(System.Runtime.InteropServices.ComTypes.FILETIME fTime);

        /// <summary>
        /// The 64-bit value is passed by value, and the result comes back as a raw pointer.
        /// </summary>
        [DllImport("libTUDU_32.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr libtuduPrintVersion(UInt64 version);
    }
}
