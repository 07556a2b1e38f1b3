using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace Thorlabs.PriroRix.Interop
{
    /// <summary> TLVISA wrapper class. </summary>
    public class TLVisa : IDisposable
    {
        /// <summary> Contructor resource manager. </summary>
        public TLVisa()
        {
            IntPtr handleRM;
            int retVal = PInvoke.TL_viOpenDefaultRM(out handleRM);
            this._handleRM = new HandleRef(this, handleRM);
            // A null wrapper means no session, so SetAttribute and GetAttribute act on the
            // resource manager itself.
            this._handle = new HandleRef(null, IntPtr.Zero);
            // Throws ExternalException with the library's description when the status is negative.
            // In that case _disposed stays true.
            PInvoke.TestForError(_handleRM, retVal);

            this._disposed = false;
        }

        /// <summary>Contructor open.</summary>
        /// <param name="name">Puts resource name of the specified session or object.</param>
        /// <param name="ViAccessMode">Specifies the mode by which the resource is to be accessed.</param>
        /// <param name="timeout">Specifies the maximum time period (in milliseconds) that this operation waits before returning an error.</param>
        public TLVisa(string name, uint ViAccessMode, uint timeout)
        {
            // In a freshly constructed object this field is still the default HandleRef with a
            // zero handle, so a new resource manager is always opened here.
            if (this._handleRM.Handle == IntPtr.Zero)
            {
                IntPtr handleRM;
                PInvoke.TL_viOpenDefaultRM(out handleRM);
                this._handleRM = new HandleRef(this, handleRM);
            }

            this._disposed = false;

            IntPtr handle;
            // The session is opened through the resource manager. The new handle is stored before
            // the status check, so the field is replaced even when the open fails.
            int retVal = PInvoke.TL_viOpen(this._handleRM, name, ViAccessMode, timeout, out handle);
            this._handle = new HandleRef(this, handle);
            PInvoke.TestForError(this._handle, retVal);

            // Reached only when the open succeeded or returned a warning. Dispose closes both
            // handles.
            this._disposed = false;
        }

        /// <summary>Destructor.</summary>
        ~TLVisa()
        {
            // Finalizer path that releases the native handles if Dispose was never called.
            // Dispose(bool) does not use its flag, so both paths close the same handles.
            this.Dispose(false);
        }

        /// <summary>Returns a list of all connected devices.</summary>
        /// <param name="expresionToFind">The string to find.</param>
        /// <returns>Returns a list of connected devices.</returns>
        public List<string> GetConnectedDevices(string expresionToFind)
        {
            // Collects the resource descriptors that match the expression. A not-found status
            // raised as an ExternalException yields the list gathered so far. Any other
            // ExternalException is rethrown with the same message and code.
            List<string> devices = new List<string>();

            try
            {
                // Opens a resource manager on demand, for example after Dispose has zeroed the
                // handle.
                if (this._handleRM.Handle == IntPtr.Zero)
                {
                    IntPtr handleRM;
                    PInvoke.TL_viOpenDefaultRM(out handleRM);
                    this._handleRM = new HandleRef(this, handleRM);
                }

                // 256-character buffer into which the search writes the first matching descriptor.
                // Each following descriptor gets a buffer of the same size.
                StringBuilder desc = new StringBuilder(256);
                uint countDevices;
                IntPtr viList;
                // The search writes the first matching descriptor into desc and returns the total
                // match count, plus a find-list handle used for the remaining descriptors.
                int retVal = PInvoke.TL_viFindRsrc(this._handleRM, expresionToFind, out viList, out countDevices, desc);
                PInvoke.TestForError(this._handleRM, retVal);

                // With no match, no descriptor is added and the empty list is returned.
                if (countDevices == 0)
                {
                    return devices;
                }

                // Wrapped with this object so the object stays reachable while the native find
                // calls run.
                HandleRef findHandle = new HandleRef(this, viList);
                devices.Add(desc.ToString());
                // A single match needs no further calls, so the find list is closed before
                // returning.
                if (countDevices == 1)
                {
                    PInvoke.TL_viClose(findHandle);
                    return devices;
                }

                // Starts at 1 because the first descriptor came from the search call. For example,
                // countDevices 3 gives two TL_viFindNext calls and at most three entries.
                for (int i = 1; i < countDevices; i++)
                {
                    StringBuilder desc_next = new StringBuilder(256);
                    PInvoke.TL_viFindNext(findHandle, desc_next);
                    // Empty descriptors are skipped, so the list can hold fewer entries than
                    // countDevices.
                    if (!String.IsNullOrEmpty(desc_next.ToString()))
                    {
                        devices.Add(desc_next.ToString());
                    }
                }

                // The find list is a separate handle from the resource manager and is closed on
                // its own.
                PInvoke.TL_viClose(findHandle);
            }
            catch (ExternalException e)
            {
                // ErrorCode is an int, so the enum member is cast back to int for the comparison.
                // ERROR_RSRC_NFOUND is 0xBFFF0011, which as an int is -1073807343.
                if (e.ErrorCode != (int)ViStatus.ERROR_RSRC_NFOUND)
                {
                    throw new ExternalException(e.Message, e.ErrorCode);
                }
            }

            return devices;
        }

        /// <summary>Returns the count of all connected devices.</summary>
        /// <param name="expresionToFind">The string to find.</param>
        /// <param name="countDevices">The count of all connected devices.</param>
        public void GetConnectedDevices(string expresionToFind, out uint countDevices)
        {
            // Assigned up front because the catch path returns without another assignment. A
            // swallowed not-found status therefore reports zero.
            countDevices = 0;

            try
            {
                if (this._handleRM.Handle == IntPtr.Zero)
                {
                    IntPtr handleRM;
                    PInvoke.TL_viOpenDefaultRM(out handleRM);
                    this._handleRM = new HandleRef(this, handleRM);
                }

                StringBuilder desc = new StringBuilder(256);
                IntPtr viList;
                // Only the count is used. The first descriptor written into desc is discarded.
                int retVal = PInvoke.TL_viFindRsrc(this._handleRM, expresionToFind, out viList, out countDevices, desc);
                PInvoke.TestForError(this._handleRM, retVal);
            }
            catch (ExternalException e)
            {
                if (e.ErrorCode != (int)ViStatus.ERROR_RSRC_NFOUND)
                {
                    throw new ExternalException(e.Message, e.ErrorCode);
                }
            }
        }

        /// <summary>Contructor open.</summary>
        /// <param name="name">Puts resource name of the specified session or object.</param>
        /// <param name="ViAccessMode">Specifies the mode by which the resource is to be accessed.</param>
        /// <param name="timeout">Specifies the maximum time period (in milliseconds) that this operation waits before returning an error.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int Open(string name, uint ViAccessMode, uint timeout)
        {
            // Opens a session on this object, first creating a resource manager if none is open.
            // The returned status is never negative, because negative statuses throw. A positive
            // value is a success or warning code.
            if (this._handleRM.Handle == IntPtr.Zero)
            {
                IntPtr handleRM;
                PInvoke.TL_viOpenDefaultRM(out handleRM);
                this._handleRM = new HandleRef(this, handleRM);
            }

            IntPtr handle;
            int retVal = PInvoke.TL_viOpen(this._handleRM, name, ViAccessMode, timeout, out handle);
            this._handle = new HandleRef(this, handle);
            PInvoke.TestForError(this._handle, retVal);
            // Re-arms Dispose, so an object that was disposed earlier closes the new handles when
            // it is disposed again.
            this._disposed = false;
            return retVal;
        }

        /// <summary>Sets the state of an attribute.</summary>
        /// <param name="attrName">Attribute for which the state is to be modified.</param>
        /// <param name="attrValue">The state of the attribute to be set for the specified object.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int SetAttribute(ViAttribute attrName, uint attrValue)
        {
            // Targets the open session when one exists, otherwise the resource manager. Only
            // non-negative statuses are returned; negative ones throw.
            int retVal = 0;

            if (this._handle.Wrapper != null)
            {
                // The attribute is passed as uint so that values such as 0xBFFF0001, which exceed
                // the int range, pass unchanged.
                retVal = PInvoke.TL_viSetAttribute(this._handle, (uint)attrName, attrValue);
                PInvoke.TestForError(this._handle, retVal);
            }
            else
            {
                retVal = PInvoke.TL_viSetAttribute(this._handleRM, (uint)attrName, attrValue);
                PInvoke.TestForError(this._handleRM, retVal);
            }

            return retVal;
        }

        /// <summary>Sets the state of an attribute.</summary>
        /// <param name="attrName">Attribute for which the state is to be modified.</param>
        /// <param name="attrValue">The state of the attribute to be set for the specified object.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int SetAttribute(ViAttribute attrName, string attrValue)
        {
            // String variant of SetAttribute. It uses the same routing as the numeric overload but
            // calls a separate native entry point.
            int retVal = 0;

            if (this._handle.Wrapper != null)
            {
                retVal = PInvoke.TL_viSetStrAttribute(this._handle, (uint)attrName, attrValue);
                PInvoke.TestForError(this._handle, retVal);
            }
            else
            {
                retVal = PInvoke.TL_viSetStrAttribute(this._handleRM, (uint)attrName, attrValue);
                PInvoke.TestForError(this._handleRM, retVal);
            }

            return retVal;
        }

        /// <summary>Retrieves the state of an attribute.</summary>
        /// <param name="attrName">Resource attribute for which the state query is made.</param>
        /// <param name="attrValue">The state of the queried attribute for a specified resource.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int GetAttribute(ViAttribute attrName, out byte attrValue)
        {
            // All numeric GetAttribute overloads call the same native entry point with a pointer
            // to a value of the chosen width. The overload must therefore match the size of the
            // attribute being read.
            int retVal = 0;

            if (this._handle.Wrapper != null)
            {
                retVal = PInvoke.TL_viGetAttribute(this._handle, (uint)attrName, out attrValue);
                PInvoke.TestForError(this._handle, retVal);
            }
            else
            {
                retVal = PInvoke.TL_viGetAttribute(this._handleRM, (uint)attrName, out attrValue);
                PInvoke.TestForError(this._handleRM, retVal);
            }

            return retVal;
        }

        /// <summary>Retrieves the state of an attribute.</summary>
        /// <param name="attrName">Resource attribute for which the state query is made.</param>
        /// <param name="attrValue">The state of the queried attribute for a specified resource.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int GetAttribute(ViAttribute attrName, out ushort attrValue)
        {
            int retVal = 0;

            if (this._handle.Wrapper != null)
            {
                retVal = PInvoke.TL_viGetAttribute(this._handle, (uint)attrName, out attrValue);
                PInvoke.TestForError(this._handle, retVal);
            }
            else
            {
                retVal = PInvoke.TL_viGetAttribute(this._handleRM, (uint)attrName, out attrValue);
                PInvoke.TestForError(this._handleRM, retVal);
            }

            return retVal;
        }

        /// <summary>Retrieves the state of an attribute.</summary>
        /// <param name="attrName">Resource attribute for which the state query is made.</param>
        /// <param name="attrValue">The state of the queried attribute for a specified resource.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int GetAttribute(ViAttribute attrName, out short attrValue)
        {
            int retVal = 0;

            if (this._handle.Wrapper != null)
            {
                retVal = PInvoke.TL_viGetAttribute(this._handle, (uint)attrName, out attrValue);
                PInvoke.TestForError(this._handle, retVal);
            }
            else
            {
                retVal = PInvoke.TL_viGetAttribute(this._handleRM, (uint)attrName, out attrValue);
                PInvoke.TestForError(this._handleRM, retVal);
            }

            return retVal;
        }

        /// <summary>Retrieves the state of an attribute.</summary>
        /// <param name="attrName">Resource attribute for which the state query is made.</param>
        /// <param name="attrValue">The state of the queried attribute for a specified resource.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int GetAttribute(ViAttribute attrName, out int attrValue)
        {
            int retVal = 0;

            if (this._handle.Wrapper != null)
            {
                retVal = PInvoke.TL_viGetAttribute(this._handle, (uint)attrName, out attrValue);
                PInvoke.TestForError(this._handle, retVal);
            }
            else
            {
                retVal = PInvoke.TL_viGetAttribute(this._handleRM, (uint)attrName, out attrValue);
                PInvoke.TestForError(this._handleRM, retVal);
            }

            return retVal;
        }

        /// <summary>Retrieves the state of an attribute.</summary>
        /// <param name="attrName">Resource attribute for which the state query is made.</param>
        /// <param name="attrValue">The state of the queried attribute for a specified resource.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int GetAttribute(ViAttribute attrName, StringBuilder attrValue)
        {
            // The caller allocates the StringBuilder, and its capacity bounds how much text the
            // native call can return.
            int retVal = 0;

            if (this._handle.Wrapper != null)
            {
                retVal = PInvoke.TL_viGetAttribute(this._handle, (uint)attrName, attrValue);
                PInvoke.TestForError(this._handle, retVal);
            }
            else
            {
                retVal = PInvoke.TL_viGetAttribute(this._handleRM, (uint)attrName, attrValue);
                PInvoke.TestForError(this._handleRM, retVal);
            }

            return retVal;
        }

        /// <summary>Reads data from device synchronously.</summary>
        /// <param name="buf">Array to store buffer.</param>
        /// <param name="cnt">Number of bytes to be read.</param>
        /// <param name="retCnt">Number of bytes actually read.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int Read(byte[] buf, uint cnt, out uint retCnt)
        {
            // The I/O methods below always use the session handle and never the resource manager,
            // so they need a prior successful open. buf must hold at least cnt bytes. retCnt can
            // be smaller than cnt, and only the first retCnt bytes are filled by this call.
            int retVal = PInvoke.TL_viRead(this._handle, buf, cnt, out retCnt);
            PInvoke.TestForError(this._handle, retVal);
            return retVal;
        }

        /// <summary>Writes data to device or interface synchronously.</summary>
        /// <param name="buf">This array contains data to be written to the device.</param>
        /// <param name="cnt">Number of bytes to be written.</param>
        /// <param name="retCnt">Number of bytes actually transferred.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int Write(byte[] buf, uint cnt, out uint retCnt)
        {
            // Sends the first cnt bytes of buf, so cnt must not exceed buf.Length. retCnt reports
            // how many bytes were actually transferred.
            int retVal = PInvoke.TL_viWrite(this._handle, buf, cnt, out retCnt);
            PInvoke.TestForError(this._handle, retVal);
            return retVal;
        }

        /// <summary>Reads status byte of service request.</summary>
        /// <param name="status">Service request status byte.</param>
        /// <returns> ViStatus describing the result of the operation. </returns>
        public int ReadSTB(out ushort status)
        {
            int retVal = PInvoke.TL_viReadSTB(this._handle, out status);
            PInvoke.TestForError(this._handle, retVal);
            return retVal;
        }

        /// <summary>Clears a device.</summary>
        /// <returns>returns an integer value reporting the status of this operation, negative numbers are errors</returns>
        public int Clear()
        {
            int retVal = PInvoke.TL_viClear(this._handle);
            PInvoke.TestForError(this._handle, retVal);
            return retVal;
        }

        /// <summary>Controls the state of the GPIB Remote Enable (REN) interface line, and optionally the remote/local state of the device.</summary>
        /// <param name="mode">Specifies the state of the REN line and optionally the device remote/local state.</param>
        /// <returns>returns an integer value reporting the status of this operation, negative numbers are errors</returns>
        public int GpibControlREN(ViGPIB_REN mode)
        {
            // The mode is passed as its numeric position in ViGPIB_REN, so the order of that enum
            // fixes the codes sent to the library.
            int retVal = PInvoke.TL_viGpibControlREN(this._handle, (ushort)mode);
            PInvoke.TestForError(this._handle, retVal);
            return retVal;
        }

        /// <summary>This function performs a USB control pipe OUT transfer. The first eight bytes of the data buffer are used for the USB Setup Phase, and the remaining bytes are the Data Phase.</summary>
        /// <param name="bmRequestType">bmRequestType parameter of setup stage of control transfer.</param>
        /// <param name="bRequest">bRequest parameter of setup stage of control transfer.</param>
        /// <param name="wValue">wValue parameter of setup stage of control transfer.</param>
        /// <param name="wIndex">wIndex parameter of setup stage of control transfer.</param>
        /// <param name="wLength">wLength parameter of setup stage of control transfer.</param>
        /// <param name="buf">Data buffer received from data stage of control transfer.</param>
        /// <returns>returns an integer value reporting the status of this operation, negative numbers are errors</returns>
        public int UsbControlOut(short bmRequestType, short bRequest, ushort wValue, ushort wIndex, ushort wLength, [In, Out]byte[] buf)
        {
            // Arguments pass straight through to the native transfer, and buf is marshaled in both
            // directions.
            int retVal = PInvoke.TL_viUsbControlOut(this._handle, bmRequestType, bRequest, wValue, wIndex, wLength, buf);
            PInvoke.TestForError(this._handle, retVal);
            return retVal;
        }

        /// <summary>This function performs a USB control pipe IN transfer. The first eight bytes of the data buffer are used for the USB Setup Phase, and the remaining bytes are the Data Phase.</summary>
        /// <param name="bmRequestType">bmRequestType parameter of setup stage of control transfer.</param>
        /// <param name="bRequest">bRequest parameter of setup stage of control transfer.</param>
        /// <param name="wValue">wValue parameter of setup stage of control transfer.</param>
        /// <param name="wIndex">wIndex parameter of setup stage of control transfer.</param>
        /// <param name="wLength">wLength parameter of setup stage of control transfer.</param>
        /// <param name="buf">Data buffer received from data stage of control transfer.</param>
        /// <param name="retCnt">Actual number of bytes received.</param>
        /// <returns>returns an integer value reporting the status of this operation, negative numbers are errors</returns>
        public int UsbControlIn(short bmRequestType, short bRequest, ushort wValue, ushort wIndex, ushort wLength, [In, Out]byte[] buf, out ushort retCnt)
        {
            // retCnt reports how many bytes the device actually returned into buf.
            int retVal = PInvoke.TL_viUsbControlIn(this._handle, bmRequestType, bRequest, wValue, wIndex, wLength, buf, out retCnt);
            PInvoke.TestForError(this._handle, retVal);
            return retVal;
        }

        /// <summary> Closes a session, session and event object.</summary>
        public void Dispose()
        {
            // The finalizer is suppressed because both handles have already been closed and
            // zeroed.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary> Closes a session, session and event object.</summary>
        private void Dispose(bool disposing)
        {
            // Closes the session before the resource manager it was opened through. Close statuses
            // are ignored, so closing a zero or already closed handle does not throw here.
            if (!this._disposed)
            {
                PInvoke.TL_viClose(this._handle);
                // A null wrapper sends later attribute calls back to the resource-manager branch.
                this._handle = new HandleRef(null, IntPtr.Zero);

                PInvoke.TL_viClose(this._handleRM);
                this._handleRM = new HandleRef(null, IntPtr.Zero);
            }

            // Set on every path, so a second Dispose or the finalizer does nothing unless an Open
            // re-arms the flag.
            this._disposed = true;
        }

        /// <summary>
        /// Resource manager handle through which sessions are opened and resources are searched. A
        /// zero handle means none is open, and the search and open methods then open one on demand.
        /// </summary>
        private HandleRef _handleRM;
        /// <summary>
        /// Session handle. A null Wrapper means no session has been opened, and the attribute
        /// methods then act on the resource manager instead. Dispose restores that state.
        /// </summary>
        private HandleRef _handle;
        /// <summary>
        /// Starts true. The session constructor clears it once the resource manager is open; the
        /// other constructor and Open clear it at the end, and if their open step throws before
        /// that point, Dispose and the finalizer close nothing. Field initializers
        /// run before the constructor body.
        /// </summary>
        private bool _disposed = true;

        /// <summary>
        /// Native bindings. All entries use StdCall. Several managed overloads map to the single
        /// TL_viGetAttribute entry point and differ only in the type of the value pointer.
        /// </summary>
        private class PInvoke
        {
            /// <summary>
            /// Resolved when the first native call is made. If the process cannot load this
            /// library, that call fails with DllNotFoundException.
            /// </summary>
            private const string dll = "PriroRix.dll";

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viFindRsrc")]
            public static extern int TL_viFindRsrc(HandleRef vi, string expr, out IntPtr viList, out uint retCnt, [Out]StringBuilder desc);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viFindNext")]
            public static extern int TL_viFindNext(HandleRef listVi, [Out]StringBuilder desc);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viOpenDefaultRM")]
            public static extern int TL_viOpenDefaultRM(out IntPtr vi);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viOpen")]
            public static extern int TL_viOpen(HandleRef sesn, string name, uint ViAccessMode, uint timeout, out IntPtr vi);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viSetAttribute")]
            public static extern int TL_viSetAttribute(HandleRef vi, uint attrName, uint attrValue);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viSetStrAttribute")]
            public static extern int TL_viSetStrAttribute(HandleRef vi, uint attrName, string attrValue);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viGetAttribute")]
            public static extern int TL_viGetAttribute(HandleRef vi, uint attrName, out byte attrValue);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viGetAttribute")]
            public static extern int TL_viGetAttribute(HandleRef vi, uint attrName, out ushort attrValue);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viGetAttribute")]
            public static extern int TL_viGetAttribute(HandleRef vi, uint attrName, out short attrValue);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viGetAttribute")]
            public static extern int TL_viGetAttribute(HandleRef vi, uint attrName, out int attrValue);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viGetAttribute")]
            public static extern int TL_viGetAttribute(HandleRef vi, uint attrName, [Out]StringBuilder attrValue);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viRead")]
            public static extern int TL_viRead(HandleRef vi, [In, Out]byte[] buf, uint cnt, out uint retCnt);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viWrite")]
            public static extern int TL_viWrite(HandleRef vi, [In, Out]byte[] buf, uint cnt, out uint retCnt);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viReadSTB")]
            public static extern int TL_viReadSTB(HandleRef vi, out ushort status);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viClear")]
            public static extern int TL_viClear(HandleRef vi);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viGpibControlREN")]
            public static extern int TL_viGpibControlREN(HandleRef vi, ushort mode);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viUsbControlOut")]
            public static extern int TL_viUsbControlOut(HandleRef vi, short bmRequestType, short bRequest, ushort wValue, ushort wIndex, ushort wLength, [In, Out]byte[] buf);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viUsbControlIn")]
            public static extern int TL_viUsbControlIn(HandleRef vi, short bmRequestType, short bRequest, ushort wValue, ushort wIndex, ushort wLength, [In, Out]byte[] buf, out ushort retCnt);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viStatusDesc")]
            public static extern int TL_viStatusDesc(HandleRef vi, int status, StringBuilder desc);

            [DllImport(dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "TL_viClose")]
            public static extern int TL_viClose(HandleRef Instrument_Handle);

            /// <summary>
            /// Negative statuses are errors and throw. Zero and positive success or warning codes
            /// are returned unchanged. For example, SUCCESS_TERM_CHAR (0x3FFF0005) passes through,
            /// while 0xBFFF0015 read as an int is negative and throws.
            /// </summary>
            public static int TestForError(HandleRef handle, int status)
            {
                if (status < 0)
                {
                    ThrowError(handle, status);
                }
                return status;
            }

            /// <summary>
            /// Never returns normally, despite the int return type.
            /// </summary>
            public static int ThrowError(HandleRef handle, int status)
            {
                // 512-character buffer for the library's text describing the status. The
                // exception's ErrorCode carries the raw status.
                StringBuilder strBuilder = new StringBuilder(512);
                TL_viStatusDesc(handle, status, strBuilder);
                throw new ExternalException(strBuilder.ToString(), status);
            }
        }
    }

    /// <summary>
    /// Attribute identifiers passed to the attribute calls. The underlying type is uint because
    /// many values, such as 0xBFFF0001, do not fit in int.
    /// </summary>
    public enum ViAttribute : uint
    {
        RSRC_CLASS = 0xBFFF0001,     // (Read Only) Resource class (PXI, TCPIP, USB, etc.)
        RSRC_NAME = 0xBFFF0002,      // (Read Only) Unique symbolic name of a resource.
        RSRC_IMPL_VERSION = 0x3FFF0003, // (Read Only) Resource version that identifies the revision or implementation level of the resource manager.
        RSRC_LOCK_STATE = 0x3FFF0004, // Current locking state of the resource
        MAX_QUEUE_LENGTH = 0x3FFF0005, // Maximum queue length.
        USER_DATA = 0x3FFF0007,      // User data value.

        FDC_CHNL = 0x3FFF000D,       // FDC usage channel
        FDC_MODE = 0x3FFF000F,       // FDC operation mode
        FDC_GEN_SIGNAL_EN = 0x3FFF0011, // Enable/disable generating signal when there is FIFO usage event
        FDC_USE_PAIR = 0x3FFF0013,   // FDC Channel Pair Usage

        AttrSendEndEnabled = 0x3FFF0016,    // GPIB - Do we assert END with the last byte of a GPIB write?
        AttrTermchar = 0x3FFF0018,       // GPIB + ASRL - Termination character
        AttrTmoValue = 0x3FFF001A,      // I/O operation timeout value
        GPIB_READDR_EN = 0x3FFF001B, // GPIB - Unaddress after each read?
        AttrIoProtocol = 0x3FFF001C,        // The commands to use for the I/O protocol.
        DMA_ALLOW_EN = 0x3FFF001E,   // Specifies whether I/O accesses use word or short word DMA.
        ASRL_BAUD = 0x3FFF0021,      // ASRL - Current baud rate.
        AttrAsrlDatabits = 0x3FFF0022, // ASRL - Current size of data frame.
        AttrAsrlParity = 0x3FFF0023,    // ASRL - Current parity setting.
        AttrAsrlStopbits = 0x3FFF0024, // ASRL - Number of stopbits
        AttrAsrlFlowcntrl = 0x3FFF0025, // ASRL - Current type of flow control
        RD_BUF_OPER_MODE = 0x3FFF002A, // Operational mode of the read buffer
        RD_BUF_SIZE = 0x3FFF002B,    // Size of the memory allocated for the read buffer.
        WR_BUF_OPER_MODE = 0x3FFF002D, // Operational mode of the write buffer.
        WR_BUF_SIZE = 0x3FFF002E,    // Size of the memory allocated for the write buffer.
        AttrSuppressEndEn = 0x3FFF0036, // Indicates whether the End Indicator should be suppressed from read operations.
        TERMCHAR_EN = 0x3FFF0038,    // ASRL - Termchar read enable

        DEST_ACCESS_PRIV = 0x3FFF0039, // Destination window access privilege specification.
        DEST_BYTE_ORDER = 0x3FFF003A, // Byte ordering of destination window.

        SRC_ACCESS_PRIV = 0x3FFF003C, // Source window access privilege specification.
        SRC_BYTE_ORDER = 0x3FFF003D, // Byte ordering of source window.
        SRC_INCREMENT = 0x3FFF0040,  // Source window address increment size.
        DEST_INCREMENT = 0x3FFF0041, // Destination window address increment size.

        WIN_ACCESS_PRIV = 0x3FFF0045, // Accessing user window access privilege specification.
        WIN_BYTE_ORDER = 0x3FFF0047, // Byte ordering of accessing user window.

        CMDR_LA = 0x3FFF006B,        // Logical address of commander.

        VXI_DEV_CLASS = 0x3FFF006C,  // Lists and describes all the valid VXI device types.
        MANF_NAME = 0xBFFF0072,      // Manufacturer name.
        MODEL_NAME = 0xBFFF0077,     // Model name of the specified device.

        WIN_BASE_ADDR_32 = 0x3FFF0098, // System space address of the window 32 bit.
        WIN_SIZE_32 = 0x3FFF009A,    // The size of the mapped window in 32 bit.
        ASRL_AVAIL_NUM = 0x3FFF00AC, // ASRL - Number of bytes available in the low-level I/O receive buffer.
        MEM_BASE_32 = 0x3FFF00AD,    // System space memory base address.
        ASRL_CTS_STATE = 0x3FFF00AE, // ASRL: Clear To Send (CTS) input state
        ASRL_DCD_STATE = 0x3FFF00AF, // ASRL: Data Carrier Detect (DCD) input state
        ASRL_DISCARD_NULL = 0x3FFF00B0, // ASRL: Should NULL bytes be discarded?
        ASRL_DSR_STATE = 0x3FFF00B1, // ASRL: Data Set Ready (DSR) input state
        AttrAsrlDtrState = 0x3FFF00B2, // ASRL: Data Terminal Ready (DTR) output state
        AttrAsrlEndIn = 0x3FFF00B3,    // ASRL: The method used to terminate low-level reads.
        AttrAsrlEndOut = 0x3FFF00B4,   // ASRL: The method used to terminate low-level writes.
        ASRL_REPLACE_CHAR = 0x3FFF00BE, // ASRL: Character to replace data with bad parity.
        ASRL_RI_STATE = 0x3FFF00BF,  // ASRL: Ring Indicator (RI) input state.
        ASRL_RTS_STATE = 0x3FFF00C0, // ASRL: Request To Send (RTS) output state.
        ASRL_XON_CHAR = 0x3FFF00C1,  // ASRL: XON character
        ASRL_XOFF_CHAR = 0x3FFF00C2, // ASRL: XOFF character

        WIN_ACCESS = 0x3FFF00C3,     // Specifies window accesses of window currently mapped to user.
        RM_SESSION = 0x3FFF00C4,     // The session handle of the parent Resource Manager.
        MANF_ID = 0x3FFF00D9,        // Manufacturer identification number of the device.
        MEM_SIZE_32 = 0x3FFF00DD,    // Size of addressable memory space mapped to interface.

        MEM_SPACE = 0x3FFF00DE,      // Specifies which address spaces are available to the mapped window.
        MODEL_CODE = 0x3FFF00DF,     // Model code for the VXIbus device.

        INTF_INST_NAME = 0xBFFF00E9, // Interface name created for the device.
        IMMEDIATE_SERV = 0x3FFF0100, // The device claims to have an Immediate Servant. It may also be a Message-Based device.
        INTF_PARENT_NUM = 0x3FFF0101, // Logical number of the parent interface for this device.

        RSRC_SPEC_VERSION = 0x3FFF0170, // Version of VPP-4.3 that the given device's vendor claims compliance.
        INTF_TYPE = 0x3FFF0171,      // Interface type of the given device.
        RSRC_MANF_NAME = 0xBFFF0174, // Manufacturer name of the vendor that implemented the resource.
        RSRC_MANF_ID = 0x3FFF0175,   // Manufacturer ID of the vendor that implemented the resource.
        INTF_NUM = 0x3FFF0176,       // Interface number of the given interface type.
        TRIG_ID = 0x3FFF0177,        // Trigger line to use for hardware triggering.

        DEV_STATUS_BYTE = 0x3FFF0189, // The status byte for this device.
        FILE_APPEND_EN = 0x3FFF0192, // Append data if file exists. Otherwise the file is opened in Truncate mode.

        VXI_TRIG_SUPPORT = 0x3FFF0194,

        // GPIB Specific registers
        _4882_COMPLIANT = 0x3FFF019F,
        // USB Attributes
        USB_SERIAL_NUM = 0xBFFF01A0, // USB serial number of this device.
        USB_INTFC_NUM = 0x3FFF01A1,  // USB interface number of interface.

        USB_PROTOCOL = 0x3FFF01A7,   // USB Bulk-USBTMC protocol code

        USB_MAX_INTR_SIZE = 0x3FFF01AF, // Configured maximum size of data received via interrupt
        ASRL_CONNECTED = 0x3FFF01BB, // True if ASRL port (logically) connected to remote device.
        ASRL_BREAK_STATE = 0x3FFF01BC, // ASRL: Break is on (actively changing)/off
        AttrAsrlBreakLen = 0x3FFF01BD, // ASRL: Break signal length in milliseconds
        ASRL_ALLOW_TRANSMIT = 0x3FFF01BE, // ASRL: Enables/disables transmission of data.
        ASRL_WIRE_MODE = 0x3FFF01BF, // ASRL: Number of wires used for communication (4-wire (SPC/RPC), etc.)

        // TCPIP Attributes
        TCPIP_USE_FRAMES = 0x3FFF0400, // Use frame in VXI device enable
        TCPIP_PASSWORD = 0x3FFF0401, // Control device password
        AttrTerminchar = TCPIP_PASSWORD, // What 018 DeviceInfo sets to the text after ';' of a TCPIP resource
        AttrTcpipNodelay = 0x3FFF019A, // TCPIP - Nagle algorithm disabled

        SEARCH_TIMOUET = 0x3FFF0402, // TCPIP - Search Timout value (Search a lot of device on the network)
        SEARCH_NET_IPv4 = 0x3FFF0403, // TCPIP - Next Ip form a Start and to IP entry by the user
                                      // Internal Attributes
        JOB_ID = 0x3FFF4006,         // Job ID of the asynchronous operation.
        EVENT_TYPE = 0x3FFF4010,     // Unique logical identifier reflecting the event type.

        SIGP_STATUS_ID = 0x3FFF4011,
        RECV_TRIG_ID = 0x3FFF4012,
        INTR_STATUS_ID = 0x3FFF4023, // Device session specific status code
        STATUS = 0x3FFF4025,         // Resource manager specific status code

        RET_COUNT_32 = 0x3FFF4026,
        BUFFER = 0x3FFF4027,

        RECV_INTR_LEVEL = 0x3FFF4041, // The VXIbus interrupt level that the TLVisa.dll should use to look for a Signal or Interrupt response when it receives a PXI_TRIG.

        OPER_NAME = 0xBFFF4042, // Specifies reference to a valid operation name

        USB_RECV_INTR_SIZE = 0x3FFF41B0, //The configured size of the interrupt receive buffer, or 0 if no buffer is supported.
        USB_RECV_INTR_DATA = 0xBFFF41B1, // Data contained in interrupt buffer, or an error if no buffer is supported.

        PXI_RECV_INTR_SEQ = 0x3FFF4240,
        PXI_RECV_INTR_DATA = 0x3FFF4241,
        BULK_OUT_PIPE = 0x3FFF01A2, // USB output pipe address of current interface.
        BULK_IN_PIPE = 0x3FFF01A3, // USB input pipe address of current interface.
        INTR_IN_PIPE = 0x3FFF01A4, // USB interrupt pipe address of current interface.
        CLASS = 0x3FFF01A5, // USB interface class code.
        SUBCLASS = 0x3FFF01A6, // USB interface subclass code.
        ALT_SETTING = 0x3FFF01A8, // USB alternate setting number of interface.
        END_IN = 0x3FFF01A9, // USB bulk in transfer termination method.
        NUM_INTFCS = 0x3FFF01AA, // Number of USB interfaces for the current configuration.
        NUM_PIPES = 0x3FFF01AB, // Number of endpoints for this USB interface.
        BULK_OUT_STATUS = 0x3FFF01AC, // USB output pipe status.
        BULK_IN_STATUS = 0x3FFF01AD, // USB input pipe status.
        INTR_IN_STATUS = 0x3FFF01AE, // USB interrupt pipe status.
        CTRL_PIPE = 0x3FFF01B0, // USB control transfer wIndex for sending interrupts, or 0 for bulk interrupt transfers.
    };

    /// <summary> Attribute names as the device views of the application spell them. </summary>
    public static class TLVisaConstants
    {
        public const ViAttribute VI_ATTR_TERMCHAR_EN = ViAttribute.TERMCHAR_EN;
        public const ViAttribute VI_ATTR_TCPIP_HOSTNAME = ViAttribute.TCPIP_PASSWORD;
    }

    /// <summary>  Possible values of the mode parameter of TL_viGpibControlREN() function.</summary>
    public enum ViGPIB_REN : ushort
    {
        /// <summary>
        /// Values are implicit, running from 0 for DEASSERT to 6 for ADDRESS_GTL. Inserting or
        /// reordering members changes the codes sent to the library.
        /// </summary>
        DEASSERT,
        ASSERT,
        DEASSERT_GTL,
        ASSERT_ADDRESS,
        ASSERT_LLO,
        ASSERT_ADDRESS_LLO,
        ADDRESS_GTL,
    }

    /// <summary> TLVISA Status codes.</summary>
    public enum ViStatus : long
    {
        /// <summary>
        /// Backed by long, but the error members are written as int casts, so they are stored as
        /// negative longs. Cast them to int to compare with ExternalException.ErrorCode. VI_ERROR
        /// equals int.MinValue, -2147483648.
        /// </summary>
        VI_ERROR = (-2147483647L - 1), // No value

        /// <summary>
        /// Success and warning codes are positive, so TestForError returns them rather than
        /// throwing.
        /// </summary>
        SUCCESS_EVENT_EN = 0x3FFF0002L,
        SUCCESS_EVENT_DIS = 0x3FFF0003L,
        SUCCESS_QUEUE_EMPTY = 0x3FFF0004L,
        SUCCESS_TERM_CHAR = 0x3FFF0005L,
        SUCCESS_MAX_CNT = 0x3FFF0006L,
        SUCCESS_DEV_NPRESENT = 0x3FFF007DL,
        SUCCESS_TRIG_MAPPED = 0x3FFF007EL,
        SUCCESS_QUEUE_NEMPTY = 0x3FFF0080L,
        SUCCESS_NCHAIN = 0x3FFF0098L,
        SUCCESS_NESTED_SHARED = 0x3FFF0099L,
        SUCCESS_NESTED_EXCLUSIVE = 0x3FFF009AL,
        SUCCESS_SYNC = 0x3FFF009BL,

        WARN_QUEUE_OVERFLOW = 0x3FFF000CL,
        WARN_CONFIG_NLOADED = 0x3FFF0077L,
        WARN_NULL_OBJECT = 0x3FFF0082L,
        WARN_NSUP_ATTR_STATE = 0x3FFF0084L,
        WARN_UNKNOWN_STATUS = 0x3FFF0085L,
        WARN_NSUP_BUF = 0x3FFF0088L,
        WARN_EXT_FUNC_NIMPL = 0x3FFF00A9L,

        /// <summary>
        /// unchecked((int)0xBFFF0000) turns the bit pattern into the negative int -1073807360,
        /// which then widens to the same negative long.
        /// </summary>
        ERROR_SYSTEM_ERROR = unchecked((int)0xBFFF0000),
        ERROR_INV_OBJECT = unchecked((int)0xBFFF000E),
        ERROR_RSRC_LOCKED = unchecked((int)0xBFFF000F),
        ERROR_INV_EXPR = unchecked((int)0xBFFF0010),
        ERROR_RSRC_NFOUND = unchecked((int)0xBFFF0011),
        ERROR_INV_RSRC_NAME = unchecked((int)0xBFFF0012),
        ERROR_INV_ACC_MODE = unchecked((int)0xBFFF0013),
        ERROR_TMO = unchecked((int)0xBFFF0015),
        ERROR_CLOSING_FAILED = unchecked((int)0xBFFF0016),
        ERROR_INV_DEGREE = unchecked((int)0xBFFF001B),
        ERROR_INV_JOB_ID = unchecked((int)0xBFFF001C),
        ERROR_NSUP_ATTR = unchecked((int)0xBFFF001D),
        ERROR_NSUP_ATTR_STATE = unchecked((int)0xBFFF001E),
        ERROR_ATTR_READONLY = unchecked((int)0xBFFF001F),
        ERROR_INV_LOCK_TYPE = unchecked((int)0xBFFF0020),
        ERROR_INV_ACCESS_KEY = unchecked((int)0xBFFF0021),
        ERROR_INV_EVENT = unchecked((int)0xBFFF0026),
        ERROR_INV_MECH = unchecked((int)0xBFFF0027),
        ERROR_HNDLR_NINSTALLED = unchecked((int)0xBFFF0028),
        ERROR_INV_HNDLR_REF = unchecked((int)0xBFFF0029),
        ERROR_INV_CONTEXT = unchecked((int)0xBFFF002A),
        ERROR_QUEUE_OVERFLOW = unchecked((int)0xBFFF002D),
        ERROR_NENABLED = unchecked((int)0xBFFF002F),
        ERROR_ABORT = unchecked((int)0xBFFF0030),
        ERROR_RAW_WR_PROT_VIOL = unchecked((int)0xBFFF0034),
        ERROR_RAW_RD_PROT_VIOL = unchecked((int)0xBFFF0035),
        ERROR_OUTP_PROT_VIOL = unchecked((int)0xBFFF0036),
        ERROR_INP_PROT_VIOL = unchecked((int)0xBFFF0037),
        ERROR_BERR = unchecked((int)0xBFFF0038),
        ERROR_IN_PROGRESS = unchecked((int)0xBFFF0039),
        ERROR_INV_SETUP = unchecked((int)0xBFFF003A),
        ERROR_QUEUE_ERROR = unchecked((int)0xBFFF003B),
        ERROR_ALLOC = unchecked((int)0xBFFF003C),
        ERROR_INV_MASK = unchecked((int)0xBFFF003D),
        ERROR_IO = unchecked((int)0xBFFF003E),
        ERROR_INV_FMT = unchecked((int)0xBFFF003F),
        ERROR_NSUP_FMT = unchecked((int)0xBFFF0041),
        ERROR_LINE_IN_USE = unchecked((int)0xBFFF0042),
        ERROR_LINE_NRESERVED = unchecked((int)0xBFFF0043),
        ERROR_NSUP_MODE = unchecked((int)0xBFFF0046),
        ERROR_SRQ_NOCCURRED = unchecked((int)0xBFFF004A),
        ERROR_INV_SPACE = unchecked((int)0xBFFF004E),
        ERROR_INV_OFFSET = unchecked((int)0xBFFF0051),
        ERROR_INV_WIDTH = unchecked((int)0xBFFF0052),
        ERROR_NSUP_OFFSET = unchecked((int)0xBFFF0054),
        ERROR_NSUP_VAR_WIDTH = unchecked((int)0xBFFF0055),
        ERROR_WINDOW_NMAPPED = unchecked((int)0xBFFF0057),
        ERROR_RESP_PENDING = unchecked((int)0xBFFF0059),
        ERROR_NLISTENERS = unchecked((int)0xBFFF005F),
        ERROR_NCIC = unchecked((int)0xBFFF0060),
        ERROR_NSYS_CNTLR = unchecked((int)0xBFFF0061),
        ERROR_NSUP_OPER = unchecked((int)0xBFFF0067),
        ERROR_INTR_PENDING = unchecked((int)0xBFFF0068),
        ERROR_ASRL_PARITY = unchecked((int)0xBFFF006A),
        ERROR_ASRL_FRAMING = unchecked((int)0xBFFF006B),
        ERROR_ASRL_OVERRUN = unchecked((int)0xBFFF006C),
        ERROR_TRIG_NMAPPED = unchecked((int)0xBFFF006E),
        ERROR_NSUP_ALIGN_OFFSET = unchecked((int)0xBFFF0070),
        ERROR_USER_BUF = unchecked((int)0xBFFF0071),
        ERROR_RSRC_BUSY = unchecked((int)0xBFFF0072),
        ERROR_NSUP_WIDTH = unchecked((int)0xBFFF0076),
        ERROR_INV_PARAMETER = unchecked((int)0xBFFF0078),
        ERROR_INV_PROT = unchecked((int)0xBFFF0079),
        ERROR_INV_SIZE = unchecked((int)0xBFFF007B),
        ERROR_WINDOW_MAPPED = unchecked((int)0xBFFF0080),
        ERROR_NIMPL_OPER = unchecked((int)0xBFFF0081),
        ERROR_INV_LENGTH = unchecked((int)0xBFFF0083),
        ERROR_INV_MODE = unchecked((int)0xBFFF0091),
        ERROR_SESN_NLOCKED = unchecked((int)0xBFFF009C),
        ERROR_MEM_NSHARED = unchecked((int)0xBFFF009D),
        ERROR_LIBRARY_NFOUND = unchecked((int)0xBFFF009E),
        ERROR_NSUP_INTR = unchecked((int)0xBFFF009F),
        ERROR_INV_LINE = unchecked((int)0xBFFF00A0),
        ERROR_FILE_ACCESS = unchecked((int)0xBFFF00A1),
        ERROR_FILE_IO = unchecked((int)0xBFFF00A2),
        ERROR_NSUP_LINE = unchecked((int)0xBFFF00A3),
        ERROR_NSUP_MECH = unchecked((int)0xBFFF00A4),
        ERROR_INTF_NUM_NCONFIG = unchecked((int)0xBFFF00A5),
        ERROR_CONN_LOST = unchecked((int)0xBFFF00A6),
        ERROR_MACHINE_NAVAIL = unchecked((int)0xBFFF00A7),
        ERROR_NPERMISSION = unchecked((int)0xBFFF00A8),
    }
}
