/*
 * Routes each call of the native USB device library to one of two bindings, picked by the pointer
 * width of the running process: when IntPtr is 8 bytes the PInvoke_64 method is called, otherwise
 * the PInvoke_32 one. Arguments and results pass through unchanged. The calls form a chain. A
 * search-criteria table is created empty, from a listName, or by the PM variant, then filled and
 * read by index. It is handed to libtuduGetListOfUSBDevices to build a device list, whose nodes
 * are fetched by index and queried. Finally the list is disposed and the table closed. No state is
 * kept between calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Thorlabs.Libtudu.Interop
{
    /// <summary>
    /// The PInvoke_32 declarations this class forwards to are internal, so code outside the
    /// assembly reaches the native library only through these public methods.
    /// </summary>
    public class PInvoke
    {
        /// <summary>
        /// A StringBuilder is marshalled as a writable character buffer the size of its Capacity,
        /// so eTxt must be given enough capacity before the call for whatever the native side
        /// writes.
        /// </summary>
        public static int libtuduCheckReqs(StringBuilder eTxt)
        {
            // Marshal.SizeOf(typeof(IntPtr)) is 8 in a 64-bit process and 4 in a 32-bit one.
            // Pointer width cannot change while a process runs, so repeating this test in every
            // method means a process only ever calls one binding.
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduCheckReqs(eTxt); 
            }
            else
            {
                return PInvoke_32.libtuduCheckReqs(eTxt);
            }
        }

        /// <summary>
        /// Returns the native pointer as it comes; this wrapper neither converts nor frees what it
        /// points to.
        /// </summary>
        public static IntPtr libtuduWelcome()
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduWelcome();
            }
            else
            {
                return PInvoke_32.libtuduWelcome();
            }
        }

        /// <summary>
        /// As with libtuduWelcome, the pointer for tErr is returned raw, with no conversion or
        /// freeing here.
        /// </summary>
        public static IntPtr libtuduGetErrMsg(int tErr)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduGetErrMsg(tErr);
            }
            else
            {
                return PInvoke_32.libtuduGetErrMsg(tErr);
            }
        }
        /// <summary>
        /// The new table's handle is written into ppDevSrchCrit, and num is passed through
        /// unchecked. That handle is later wrapped in a HandleRef for the Set/Get calls and
        /// released with libtuduCloseTblDevSrchCrit.
        /// </summary>
        public static int libtuduInitTblDevSrchCrit(out IntPtr ppDevSrchCrit, int num)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduInitTblDevSrchCrit(out ppDevSrchCrit, num);
            }
            else
            {
                return PInvoke_32.libtuduInitTblDevSrchCrit(out ppDevSrchCrit, num);
            }
        }

        /// <summary>
        /// HandleRef keeps its wrapper object reachable until the native call returns, so the
        /// table's owner cannot be finalized mid-call. idx is not range-checked here, and sn is
        /// sent in as input text only.
        /// </summary>
        public static int libtuduSetDevSrchCrit(HandleRef pDevSrchCrit, int idx, int vid, int pid, int rev, int classs, int subclass, int protocol, string sn)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduSetDevSrchCrit(pDevSrchCrit, idx, vid,
                    pid, rev, classs, subclass, protocol, sn);
            }
            else
            {
                return PInvoke_32.libtuduSetDevSrchCrit(pDevSrchCrit, idx, vid, 
                    pid, rev, classs, subclass, protocol, sn);
            }
        }

        /// <summary>
        /// Reads back one entry: the six integers arrive through out parameters, and the serial
        /// text is written into sn, bounded by its Capacity.
        /// </summary>
        public static int libtuduGetDevSrchCrit(HandleRef pDevSrchCrit, int idx, out int vid, out int pid, out int rev, out int classs, out int subclass, out int protocol, StringBuilder sn)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduGetDevSrchCrit(pDevSrchCrit, idx, out vid,
                    out pid, out rev, out classs, out subclass, out protocol, sn);
            }
            else
            {
                return PInvoke_32.libtuduGetDevSrchCrit(pDevSrchCrit, idx, out vid,
                    out pid, out rev, out classs, out subclass, out protocol, sn);
            }
        }

        /// <summary>
        /// present is passed as a plain int, and the meaning of its values lies entirely in the
        /// native library.
        /// </summary>
        public static int libtuduSetDevPresentSrchCrit(HandleRef pDevSrchCrit, int present)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduSetDevPresentSrchCrit(pDevSrchCrit, present);
            }
            else
            {
                return PInvoke_32.libtuduSetDevPresentSrchCrit(pDevSrchCrit, present);
            }
        }

        /// <summary>
        /// The flag written by the native side comes back through present.
        /// </summary>
        public static int libtuduGetDevPresentSrchCrit(HandleRef pDevSrchCrit, out int present)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduGetDevPresentSrchCrit(pDevSrchCrit, out present);
            }
            else
            {
                return PInvoke_32.libtuduGetDevPresentSrchCrit(pDevSrchCrit, out present);
            }
        }

        /// <summary>
        /// The handle variable is passed by reference as out, so after the call it holds whatever
        /// the native side wrote there.
        /// </summary>
        public static int libtuduCloseTblDevSrchCrit(out IntPtr ppDevSrchCrit)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduCloseTblDevSrchCrit(out ppDevSrchCrit);
            }
            else
            {
                return PInvoke_32.libtuduCloseTblDevSrchCrit(out ppDevSrchCrit);
            }
        }

        /// <summary>
        /// listName goes in as a StringBuilder, that is a writable buffer. The new table's handle
        /// comes back in ppDevSrchCrit, the same way as with libtuduInitTblDevSrchCrit.
        /// </summary>
        public static int libtuduCfInitTblDevSrchCrit(StringBuilder listName, out IntPtr ppDevSrchCrit)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduCfInitTblDevSrchCrit(listName, out ppDevSrchCrit);
            }
            else
            {
                return PInvoke_32.libtuduCfInitTblDevSrchCrit(listName, out ppDevSrchCrit);
            }
        }

        /// <summary>
        /// Same handle return as libtuduCfInitTblDevSrchCrit, but no name is supplied.
        /// </summary>
        public static int libtuduCfInitTblDevSrchCritPM(out IntPtr ppDevSrchCrit)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduCfInitTblDevSrchCritPM(out ppDevSrchCrit);
            }
            else
            {
                return PInvoke_32.libtuduCfInitTblDevSrchCritPM(out ppDevSrchCrit);
            }
        }

        /// <summary>
        /// The list handle written to pptuduDList is the input for libtuduGetNumFoundDevices,
        /// libtuduGetDevNode, the uninstall/install list calls and libtuduDisposeListOfUSBDevices.
        /// </summary>
        public static int libtuduGetListOfUSBDevices(out IntPtr pptuduDList, HandleRef pDevTblSrchCrit)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduGetListOfUSBDevices(out pptuduDList, pDevTblSrchCrit);
            }
            else
            {
                return PInvoke_32.libtuduGetListOfUSBDevices(out pptuduDList, pDevTblSrchCrit);
            }
        }

        /// <summary>
        /// Builds a list from one instance-ID text and one driver-GUID text rather than from a
        /// criteria table; conState is passed through.
        /// </summary>
        public static int libtuduGetListFromIdGuid(out IntPtr pptuduDList, StringBuilder devInstIdStr, StringBuilder drvGuidStr, int conState)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduGetListFromIdGuid(out pptuduDList, devInstIdStr, drvGuidStr, conState);
            }
            else
            {
                return PInvoke_32.libtuduGetListFromIdGuid(out pptuduDList, devInstIdStr, drvGuidStr, conState);
            }
        }

        /// <summary>
        /// The bindings take a string[] marshalled as pointers to ANSI strings, so each builder is
        /// turned into its text first. A null array throws ArgumentNullException from
        /// Array.ConvertAll, and a null element throws NullReferenceException in the lambda, both
        /// before any native call. numDevs is not compared with the array length.
        /// </summary>
        public static int libtuduGetListFromListIdGuid(out IntPtr pptuduDList, int numDevs, StringBuilder[] devInstIdStrArr, StringBuilder drvGuidStr, int conState)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduGetListFromListIdGuid(out pptuduDList, numDevs, Array.ConvertAll(devInstIdStrArr, s => s.ToString()), drvGuidStr, conState);
            }
            else
            {
                return PInvoke_32.libtuduGetListFromListIdGuid(out pptuduDList, numDevs, Array.ConvertAll(devInstIdStrArr, s => s.ToString()), drvGuidStr, conState);
            }
        }

        /// <summary>
        /// The idx later given to libtuduGetDevNode is not checked against numFound anywhere in
        /// this class.
        /// </summary>
        public static int libtuduGetNumFoundDevices(HandleRef ptuduDList, out int numFound)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduGetNumFoundDevices(ptuduDList, out numFound);
            }
            else
            {
                return PInvoke_32.libtuduGetNumFoundDevices(ptuduDList, out numFound);
            }
        }

        /// <summary>
        /// The node handle comes back as an IntPtr in ppDevNode, and the node calls below take it
        /// back as a HandleRef.
        /// </summary>
        public static int libtuduGetDevNode(HandleRef ptuduDList, int idx, out IntPtr ppDevNode)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduGetDevNode(ptuduDList, idx, out ppDevNode);
            }
            else
            {
                return PInvoke_32.libtuduGetDevNode(ptuduDList, idx, out ppDevNode);
            }
        }

        /// <summary>
        /// The numeric instance id arrives as a uint, and its text form is written into
        /// devInstIdStr, bounded by that buffer's Capacity.
        /// </summary>
        public static int libtuduDevNodeInstancdId(HandleRef pDevNode, out uint devInstId, StringBuilder devInstIdStr)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduDevNodeInstancdId(pDevNode, out devInstId, devInstIdStr);
            }
            else
            {
                return PInvoke_32.libtuduDevNodeInstancdId(pDevNode, out devInstId, devInstIdStr);
            }
        }

        /// <summary>
        /// All three values are written by the native side through out parameters. No check or
        /// conversion happens here.
        /// </summary>
        public static int libtuduDevNodeGetVidPidRev(HandleRef pDevNode, out int vid, out int pid, out int rev)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduDevNodeGetVidPidRev(pDevNode, out vid, out pid, out rev);
            }
            else
            {
                return PInvoke_32.libtuduDevNodeGetVidPidRev(pDevNode, out vid, out pid, out rev);
            }
        }

        /// <summary>
        /// Three caller-supplied buffers receive the serial, manufacturer and description texts,
        /// each limited by its own Capacity.
        /// </summary>
        public static int libtuduDevSnManuDescr(HandleRef pDevNode, StringBuilder sn, StringBuilder manuf, StringBuilder descr)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduDevSnManuDescr(pDevNode, sn, manuf, descr);
            }
            else
            {
                return PInvoke_32.libtuduDevSnManuDescr(pDevNode, sn, manuf, descr);
            }
        }

        /// <summary>
        /// The idx passed to libtuduDevNodeDetDrvInfo is not checked against numDrvs or actDrvIdx
        /// here.
        /// </summary>
        public static int libtuduDevNodeNumDriver(HandleRef pDevNode, out int numDrvs, out int actDrvIdx)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduDevNodeNumDriver(pDevNode, out numDrvs, out actDrvIdx);
            }
            else
            {
                return PInvoke_32.libtuduDevNodeNumDriver(pDevNode, out numDrvs, out actDrvIdx);
            }
        }

        /// <summary>
        /// FILETIME is a value struct, so infDate is filled in place with the two 32-bit halves of
        /// the native time value.
        /// </summary>
        public static int libtuduDevNodeDetDrvInfo(HandleRef pDevNode, int idx, StringBuilder sectName, StringBuilder infName, StringBuilder drvDesc, out System.Runtime.InteropServices.ComTypes.FILETIME infDate)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduDevNodeDetDrvInfo(pDevNode, idx, sectName, infName, drvDesc, out infDate);
            }
            else
            {
                return PInvoke_32.libtuduDevNodeDetDrvInfo(pDevNode, idx, sectName, infName, drvDesc, out infDate);
            }
        }

        /// <summary>
        /// Releases the list. The caller's variable then holds whatever the native side wrote back,
        /// and node handles obtained from the list are not tracked by this wrapper.
        /// </summary>
        public static int libtuduDisposeListOfUSBDevices(out IntPtr pptuduDList)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduDisposeListOfUSBDevices(out pptuduDList);
            }
            else
            {
                return PInvoke_32.libtuduDisposeListOfUSBDevices(out pptuduDList);
            }
        }

        /// <summary>
        /// Acts on a single node handle; the int result is returned without interpretation.
        /// </summary>
        public static int libtuduUninstallDevice(HandleRef pDevNode)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduUninstallDevice(pDevNode);
            }
            else
            {
                return PInvoke_32.libtuduUninstallDevice(pDevNode);
            }
        }

        /// <summary>
        /// Acts on every node of a list handle in one native call.
        /// </summary>
        public static int libtuduUninstallListDevs(HandleRef ptuduDList)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduUninstallListDevs(ptuduDList);
            }
            else
            {
                return PInvoke_32.libtuduUninstallListDevs(ptuduDList);
            }
        }

        /// <summary>
        /// drvGuidStr is a plain string here, unlike the StringBuilder used by the list builders,
        /// so it is only sent in and never written back.
        /// </summary>
        public static int libtuduInstallDriver(HandleRef pDevNode, string drvGuidStr)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduInstallDriver(pDevNode,drvGuidStr);
            }
            else
            {
                return PInvoke_32.libtuduInstallDriver(pDevNode, drvGuidStr);
            }
        }

        /// <summary>
        /// List counterpart of libtuduInstallDriver, taking the same GUID text.
        /// </summary>
        public static int libtuduInstallListDriver(HandleRef ptuduDList, string drvGuidStr)
        {
            if (8 == Marshal.SizeOf(typeof(IntPtr)))
            {
                return PInvoke_64.libtuduInstallListDriver(ptuduDList, drvGuidStr);
            }
            else
            {
                return PInvoke_32.libtuduInstallListDriver(ptuduDList, drvGuidStr);
            }
        }

    }
}
