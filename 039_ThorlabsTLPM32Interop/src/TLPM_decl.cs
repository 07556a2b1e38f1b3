/*
 * Declares the native library names, the handle and state fields, the finalizer and the
 * constructors that pick a TLPM instance's driver binding. Each constructor calls
 * ValidatePM100DDriverSupport and compares isPM100DDriverSupported with PM100DDriverNotSupported.
 * If they are equal, only the TLPM binding is used. Otherwise, opening by resource name tries TLPM
 * first and falls back to PM100D, storing the choice in isTLPMdriver for later calls.
 */
using System;
using System.Runtime.InteropServices;


namespace Thorlabs.TLPM_32.Interop
{
    public partial class TLPM : IDisposable
    {
		internal const string dllTLPM = "TLPM_32.dll";
        internal const string dllPM100D = "PM100D_32.dll";

        #region Protected Members

        /// <summary>
        /// When the object is collected without explicit disposal, the finalizer calls
        /// Dispose(false).
        /// </summary>
        ~TLPM()
        {
            Dispose(false);
        }

        #endregion


        private const int PM100DDriverSupported = 1;
        private const int PM100DDriverNotSupported = 2;
        HandleRef _handle;
        HandleRef _handlePM100D;
        /// <summary>
        /// Starts true and is cleared only after a constructor has stored a handle.
        /// </summary>
        private Boolean _disposed = true;
		private Boolean isTLPMdriver = true;
        private UInt32 tlPMDevsCount;
        private UInt32 pm100DDevsCount;
        /// <summary>
        /// Wraps an already-open handle as a TLPM session, so isTLPMdriver stays true and
        /// _handlePM100D holds a zero handle.
        /// </summary>
        public TLPM(IntPtr Instrument_Handle)
        {
            ValidatePM100DDriverSupport();
            if(isPM100DDriverSupported == PM100DDriverNotSupported)
            {
               _handle = new HandleRef(this, Instrument_Handle);
               _disposed = false;
               _handlePM100D = new HandleRef(null, IntPtr.Zero); 
            }
            else
            {
                _handle = new HandleRef(this, Instrument_Handle);
                _disposed = false;
                HandleRef defaultIntPtr = new HandleRef();
                _handlePM100D = new HandleRef(this, defaultIntPtr.Handle);
            }
        }
		
        public TLPM(string Resource_Name, bool ID_Query, bool Reset_Device)
        {
            IntPtr _local_Handle;
            Int32 error_Check = 0;
            ValidatePM100DDriverSupport();
            if(isPM100DDriverSupported == PM100DDriverNotSupported)
            {
                isTLPMdriver = true;
                error_Check = PInvokeTLPM.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out _local_Handle);
                _handle = new HandleRef(this, _local_Handle);
                TestForError(error_Check);
                _disposed = false;
                _handlePM100D = new HandleRef(null, IntPtr.Zero);
            }
            else
            {
                // Any exception in the try block, from the native TLPM init or from the status
                // check, switches to the PM100D binding with ID_Query forced to false.
                HandleRef defaultIntPtr = new HandleRef();
                try
                {
                    isTLPMdriver = true;
                    error_Check = PInvokeTLPM.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out _local_Handle);
                    _handle = new HandleRef(this, _local_Handle);
                    TestForError(error_Check);
                    _disposed = false;
                    _handlePM100D = new HandleRef(this, defaultIntPtr.Handle);
                }
                catch
                {
                    isTLPMdriver = false;
                    error_Check = PInvokePM100D.init(Resource_Name, Convert.ToUInt16(false), Convert.ToUInt16(Reset_Device), out _local_Handle);
                     _handlePM100D = new HandleRef(this, _local_Handle);
                    _disposed = false;
                    TestForError(error_Check);
                }
                }
        }
    }
}
