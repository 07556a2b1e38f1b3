/*
 * Wraps a native instrument library in a disposable .NET object that owns one instrument session
 * handle. A session is either opened by the library's init call from a resource name or adopted
 * from an existing raw pointer. Each instrument method passes the stored handle to the matching
 * native entry point in the nested PInvoke class and sends the returned status through
 * TestForError. A negative status becomes an ExternalException carrying the library's own error
 * text, while zero or positive codes are returned to the caller. Disposal or finalization closes
 * the session once and replaces the stored handle with zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Thorlabs.TSP
{
    /// <summary>
    /// The stored HandleRef is the only state the methods share. None of the instrument methods
    /// checks _disposed, so after Dispose they pass a zero handle to the native library and test
    /// whatever status comes back in the usual way.
    /// </summary>
    public class TLTSP : IDisposable
    {
        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization. It
        /// passes false, but Dispose(bool) treats both values alike, so the native session is still
        /// closed from here.
        /// </summary>
        ~TLTSP()
        { Dispose(false); }

        /// <summary>
        /// Starts true so that an object whose constructor threw before its last line counts as
        /// already disposed, and neither Dispose nor the finalizer will then call close. Each
        /// constructor sets it to false only as its final step.
        /// </summary>
        private bool _disposed = true;
        /// <summary>
        /// Holding the raw pointer in a HandleRef keeps this object reachable for the length of
        /// each native call. The finalizer therefore cannot close the session while a call that
        /// uses it is still running.
        /// </summary>
        private HandleRef _handle;
        /// <summary>
        /// Adopts an already open session without calling init or checking the pointer. From here
        /// on this object owns the handle and will close it on disposal.
        /// </summary>
        public TLTSP(IntPtr Instrument_Handle)
        {
            _handle = new HandleRef(this, Instrument_Handle);
            _disposed = false;
        }
        /// <summary>
        /// Opens a new session through the native init call. The resource name is marshaled as an
        /// ANSI string, which is the DllImport default.
        /// </summary>
        public TLTSP(string Resource_Name, bool ID_Query, bool Reset_Device)
        {
            IntPtr Instrument_Handle;

            // The native signature takes 16-bit integers, so each flag is converted with
            // Convert.ToUInt16: true becomes 1 and false becomes 0.
            int status = PInvoke.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out Instrument_Handle);

            // The HandleRef is built before the status check so that, if init fails, ThrowError
            // can pass it to errorMessage. Whatever init wrote to the out pointer is the handle
            // used for that lookup.
            _handle = new HandleRef(this, Instrument_Handle);
            // A negative status throws here. _disposed then keeps its initial true, so this
            // instance never calls close.
            PInvoke.TestForError(_handle, status);
            // Only now does the object count as owning an open session that Dispose or the
            // finalizer must close.
            _disposed = false;
        }
        /// <summary>
        /// Exposes the raw pointer held in the HandleRef. After disposal this reads IntPtr.Zero.
        /// </summary>
        public IntPtr Handle { get { return _handle.Handle; } }
        
        /// <summary>
        /// Every instrument method follows the same pattern: call the native function with the
        /// stored handle, throw through TestForError if the status is negative, and otherwise
        /// return that status. Out values are copied back when the native call returns, before the
        /// check, so they are meaningful only when no exception escapes.
        /// </summary>
        public int getDeviceCount(out uint Device_Count)
        {
            int status = PInvoke.getDeviceCount(_handle, out Device_Count);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Resource_Name is a caller-allocated buffer. Under StringBuilder marshaling the native
        /// side writes into its existing capacity, so the caller sets a large enough capacity
        /// before the call.
        /// </summary>
        public int getDeviceResourceString(uint Device_Index, StringBuilder Resource_Name)
        {
            int status = PInvoke.getDeviceResourceString(_handle, Device_Index, Resource_Name);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Register_ID and Value are signed 16-bit numbers passed straight through. This wrapper
        /// makes no range check on either one.
        /// </summary>
        public int writeRegister(Int16 Register_ID, Int16 Value)
        {
            int status = PInvoke.writeRegister(_handle, Register_ID, Value);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Value is filled by the native call, and the wrapper returns it unchanged, without
        /// scaling or conversion.
        /// </summary>
        public int readRegister(Int16 Register_ID, out Int16 Value)
        {
            int status = PInvoke.readRegister(_handle, Register_ID, out Value);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Channel is forwarded unchanged as an unsigned 16-bit number. This wrapper does not bound
        /// it against any channel count.
        /// </summary>
        public int setTempSensOffset(ushort Channel, double Temperature_Offset)
        {
            int status = PInvoke.setTempSensOffset(_handle, Channel, Temperature_Offset);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Like the other getters that take an Attribute, this forwards the number unchanged next
        /// to the channel. Only the native library gives its values a meaning; this code attaches
        /// none.
        /// </summary>
        public int getTempSensOffset(ushort Channel, Int16 Attribute, out double Temperature_Offset)
        {
            int status = PInvoke.getTempSensOffset(_handle, Channel, Attribute, out Temperature_Offset);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// The three thermistor parameters go out in one native call in the order R0, T0, Beta. All
        /// three are doubles, so arguments swapped at a call site compile without complaint and
        /// reach the library as given.
        /// </summary>
        public int setThermistorExpParams(ushort Channel, double R0_value, double T0_value, double Beta_value)
        {
            int status = PInvoke.setThermistorExpParams(_handle, Channel, R0_value, T0_value, Beta_value);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Returns all three values through out parameters from a single native call, in the same
        /// R0, T0, Beta order that the setter uses.
        /// </summary>
        public int getThermistorExpParams(ushort Channel, Int16 Attribute, out double R0_Value, out double T0_Value, out double Beta_Value)
        {
            int status = PInvoke.getThermistorExpParams(_handle, Channel, Attribute, out R0_Value, out T0_Value, out Beta_Value);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Unlike the temperature offset calls, the humidity ones take no channel argument. Only
        /// the handle and the value are sent.
        /// </summary>
        public int setHumSensOffset( double Humidity_Offset)
        {
            int status = PInvoke.setHumSensOffset(_handle, Humidity_Offset);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int getHumSensOffset(Int16 Attribute, out double Humidity_Offset)
        {
            int status = PInvoke.getHumSensOffset(_handle, Attribute, out Humidity_Offset);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// The double comes back exactly as the native library reports it, and no unit conversion
        /// is done here.
        /// </summary>
        public int getTemperatureData(ushort Channel, Int16 Attribute, out double Temperature_Value)
        {
            int status = PInvoke.getTemperatureData(_handle, Channel, Attribute, out Temperature_Value);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int getHumidityData(Int16 Attribute, out double Humidity_Value)
        {
            int status = PInvoke.getHumidityData(_handle, Attribute, out Humidity_Value);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Resistance_in_Ohm is filled directly by the native call for the given channel and
        /// Attribute.
        /// </summary>
        public int getThermRes(ushort Channel, Int16 Attribute, out double Resistance_in_Ohm)
        {
            int status = PInvoke.getThermRes(_handle, Channel, Attribute, out Resistance_in_Ohm);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Takes a channel, like the other temperature calls, and returns the result through an out
        /// double. Humidity's counterpart below has no channel.
        /// </summary>
        public int measTemperature(ushort Channel, out double Temperature)
        {
            int status = PInvoke.measTemperature(_handle, Channel, out Temperature);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int measHumidity(out double Humidity)
        {
            int status = PInvoke.measHumidity(_handle, out Humidity);
            PInvoke.TestForError(_handle, status);
            return status;
        }
        /// <summary>
        /// abort and initiate send only the handle, and configure adds one Int16 Parameter. They
        /// yield nothing but the status.
        /// </summary>
        public int abort()
        {
            int status = PInvoke.abort(_handle);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int configure(Int16 Parameter)
        {
            int status = PInvoke.configure(_handle, Parameter);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int initiate()
        {
            int status = PInvoke.initiate(_handle);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// The fetch calls mirror the meas calls in their signatures: a channel for temperature and
        /// none for humidity.
        /// </summary>
        public int fetchTemperature(ushort Channel, out double Temperature)
        {
            int status = PInvoke.fetchTemperature(_handle, Channel, out Temperature);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int fetchHumidity(out double Humidity)
        {
            int status = PInvoke.fetchHumidity(_handle, out Humidity);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// fetch and read each return one double with no channel argument. The wrapper does not
        /// tell which quantity it holds.
        /// </summary>
        public int fetch(out double Value)
        {
            int status = PInvoke.fetch(_handle, out Value);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int read(out double Value)
        {
            int status = PInvoke.read(_handle, out Value);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Configuration is returned as a raw Int16 and not decoded here.
        /// </summary>
        public int getConfiguration(out Int16 Configuration)
        {
            int status = PInvoke.getConfiguration(_handle, out Configuration);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// All four outputs are caller-allocated StringBuilders, marshaled as ANSI buffers. Each
        /// one needs enough capacity before the call, because the native side writes into the
        /// existing buffer.
        /// </summary>
        public int identificationQuery(StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision)
        {
            int status = PInvoke.identificationQuery(_handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int calibrationMessage(StringBuilder Message)
        {
            int status = PInvoke.calibrationMessage(_handle, Message);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int reset()
        {
            int status = PInvoke.reset(_handle);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Self_Test_Result comes back as a number, and Description is written into the supplied
        /// buffer. Whatever number the self-test reports does not raise an exception here; only a
        /// negative call status does.
        /// </summary>
        public int selfTest(out Int16 Self_Test_Result, StringBuilder Description)
        {
            int status = PInvoke.selfTest(_handle, out Self_Test_Result, Description);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// A nonzero Error_Number is returned through the out parameter and does not raise an
        /// exception. Only a negative status from the query itself throws.
        /// </summary>
        public int errorQuery(out int Error_Number, StringBuilder Error_Message)
        {
            int status = PInvoke.errorQuery(_handle, out Error_Number, Error_Message);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int revisionQuery(StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision)
        {
            int status = PInvoke.revisionQuery(_handle, Instrument_Driver_Revision, Firmware_Revision);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// DFU_State is forwarded as an unsigned 16-bit number. This wrapper gives its values no
        /// meaning.
        /// </summary>
        public int setDfuState(ushort DFU_State)
        {
            int status = PInvoke.setDfuState(_handle, DFU_State);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        public int getDfuState(out ushort DFU_State)
        {
            int status = PInvoke.getDfuState(_handle, out DFU_State);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// The command is marshaled as a null-terminated ANSI string. This wrapper appends no
        /// terminator or line ending of its own.
        /// </summary>
        public int writeRaw(string Command)
        {
            int status = PInvoke.writeRaw(_handle, Command);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Size is passed separately from Buffer's capacity, and this code does not tie the two
        /// together, so callers keep Size within the capacity they allocated. Return_Count reports
        /// the count filled in by the native call.
        /// </summary>
        public int readRaw(StringBuilder Buffer, uint Size, out uint Return_Count)
        {
            int status = PInvoke.readRaw(_handle, Buffer, Size, out Return_Count);
            PInvoke.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// After Dispose(true) has closed the session, SuppressFinalize removes the finalizer run,
        /// so the object is not visited again by the garbage collector's finalization queue.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not read, and both paths do the same work. Only the first call
        /// made while _disposed is false closes the session; later calls just set the flag again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                // The status from close is discarded and not tested. A failed close therefore
                // never throws from Dispose or from the finalizer.
                PInvoke.close(_handle);
                // Replacing the handle with zero drops the reference to this object that HandleRef
                // held. Later method calls then pass a zero handle, not a closed pointer.
                _handle = new HandleRef(null, IntPtr.Zero);
            }
            _disposed = true;
        }
        /// <summary>
        /// Holds the extern declarations and the error helpers. Because the class is private, the
        /// raw entry points can be reached only through the wrapper methods.
        /// </summary>
        private class PInvoke
        {
            #region Import
            /// <summary>
            /// Every import uses StdCall and the default ANSI charset. EntryPoint binds each C#
            /// name to its exported symbol, so the managed names can drop the prefix. init is the
            /// only import that takes no HandleRef, because no session exists yet.
            /// </summary>
            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_init", CallingConvention = CallingConvention.StdCall)]
            public static extern int init(
                                                string Resource_Name,
                                                UInt16 ID_Query,
                                                UInt16 Reset_Device,
                                    out     IntPtr Instrument_Handle );

            /// <summary>
            /// Takes the handle like every other import, and returns the count as an unsigned
            /// 32-bit out value.
            /// </summary>
            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getDeviceCount", CallingConvention = CallingConvention.StdCall)]
            public static extern int getDeviceCount(
                                        HandleRef Instrument_Handle,
                                    out UInt32 Device_Count );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getDeviceResourceString", CallingConvention = CallingConvention.StdCall)]
            public static extern int getDeviceResourceString(
                                        HandleRef Instrument_Handle,
                                        UInt32 Device_Index,
                                        StringBuilder Resource_Name );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_writeRegister", CallingConvention = CallingConvention.StdCall)]
            public static extern int writeRegister(
                                        HandleRef Instrument_Handle,
                                        Int16 Register_ID,
                                        Int16 Value );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_readRegister", CallingConvention = CallingConvention.StdCall)]
            public static extern int readRegister(
                                        HandleRef Instrument_Handle,
                                        Int16 Register_ID,
                                    out Int16 Value );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_setTempSensOffset", CallingConvention = CallingConvention.StdCall)]
            public static extern int setTempSensOffset(
                                        HandleRef Instrument_Handle,
                                        UInt16 Channel,
                                        double Temperature_Offset );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getTempSensOffset", CallingConvention = CallingConvention.StdCall)]
            public static extern int getTempSensOffset(
                                        HandleRef Instrument_Handle,
                                        UInt16 Channel,
                                        Int16 Attribute,
                                    out double Temperature_Offset );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_setThermistorExpParams", CallingConvention = CallingConvention.StdCall)]
            public static extern int setThermistorExpParams(
                                        HandleRef Instrument_Handle,
                                        UInt16 Channel,
                                        double R0_value,
                                        double T0_value,
                                        double Beta_value );
            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getThermistorExpParams", CallingConvention = CallingConvention.StdCall)]
            public static extern int getThermistorExpParams(
                                        HandleRef Instrument_Handle,
                                        UInt16 Channel,
                                        Int16 Attribute,
                                    out double R0_Value,
                                    out double T0_Value,
                                    out double Beta_Value );
            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_setHumSensOffset", CallingConvention = CallingConvention.StdCall)]
            public static extern int setHumSensOffset(
                                        HandleRef Instrument_Handle,
                                        double Humidity_Offset );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getHumSensOffset", CallingConvention = CallingConvention.StdCall)]
            public static extern int getHumSensOffset(
                                        HandleRef Instrument_Handle,
                                        Int16 Attribute,
                                    out double Humidity_Offset );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getTemperatureData", CallingConvention = CallingConvention.StdCall)]
            public static extern int getTemperatureData(
                                        HandleRef Instrument_Handle,
                                        UInt16 Channel,
                                        Int16 Attribute,
                                    out double Temperature_Value);
            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getHumidityData", CallingConvention = CallingConvention.StdCall)]
            public static extern int getHumidityData(
                                        HandleRef Instrument_Handle,
                                        Int16 Attribute,
                                    out double Humidity_Value);
            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getThermRes", CallingConvention = CallingConvention.StdCall)]
            public static extern int getThermRes(
                                        HandleRef Instrument_Handle,
                                        UInt16 Channel,
                                        Int16 Attribute,
                                    out double Resistance_in_Ohm );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_measTemperature", CallingConvention = CallingConvention.StdCall)]
            public static extern int measTemperature(
                                        HandleRef Instrument_Handle,
                                        UInt16 Channel,
                                    out double Temperature );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_measHumidity", CallingConvention = CallingConvention.StdCall)]
            public static extern int measHumidity(
                                        HandleRef Instrument_Handle,
                                    out double Humidity );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_abort", CallingConvention = CallingConvention.StdCall)]
    
            public static extern int abort(HandleRef Instrument_Handle);

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_configure", CallingConvention = CallingConvention.StdCall)]
            public static extern int configure(
                                        HandleRef Instrument_Handle,
                                        Int16 Parameter);

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_initiate", CallingConvention = CallingConvention.StdCall)]
            public static extern int initiate(HandleRef Instrument_Handle);


            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_fetchTemperature", CallingConvention = CallingConvention.StdCall)]
            public static extern int fetchTemperature(
                                        HandleRef Instrument_Handle,
                                        UInt16 Channel,
                                    out double Temperature );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_fetchHumidity", CallingConvention = CallingConvention.StdCall)]
            public static extern int fetchHumidity(
                                        HandleRef Instrument_Handle,
                                    out double Humidity );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_fetch", CallingConvention = CallingConvention.StdCall)]
            public static extern int fetch(
                                        HandleRef Instrument_Handle,
                                    out double Value );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_read", CallingConvention = CallingConvention.StdCall)]
            public static extern int read(
                                        HandleRef Instrument_Handle,
                                    out double Value );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getConfiguration", CallingConvention = CallingConvention.StdCall)]
            public static extern int getConfiguration(
                                        HandleRef Instrument_Handle,
                                    out Int16 Configuration );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_identificationQuery", CallingConvention = CallingConvention.StdCall)]
            public static extern int identificationQuery(
                                        HandleRef Instrument_Handle,
                                        StringBuilder Manufacturer_Name,
                                        StringBuilder Device_Name,
                                        StringBuilder Serial_Number,
                                        StringBuilder Firmware_Revision );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_calibrationMessage", CallingConvention = CallingConvention.StdCall)]
            public static extern int calibrationMessage(
                                        HandleRef Instrument_Handle,
                                        StringBuilder Message );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_reset", CallingConvention = CallingConvention.StdCall)]
            public static extern int reset(
                                        HandleRef Instrument_Handle);

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_selfTest", CallingConvention = CallingConvention.StdCall)]
            public static extern int selfTest(
                                        HandleRef Instrument_Handle,
                                    out Int16 Self_Test_Result,
                                        StringBuilder Description );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_errorQuery", CallingConvention = CallingConvention.StdCall)]
            public static extern int errorQuery(
                                        HandleRef Instrument_Handle,
                                    out int Error_Number,
                                        StringBuilder Error_Message );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_revisionQuery", CallingConvention = CallingConvention.StdCall)]
            public static extern int revisionQuery(
                                        HandleRef Instrument_Handle,
                                        StringBuilder Instrument_Driver_Revision,
                                        StringBuilder Firmware_Revision );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_setDfuState", CallingConvention = CallingConvention.StdCall)]
            public static extern int setDfuState(
                                        HandleRef Instrument_Handle,
                                        UInt16 DFU_State);

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_getDfuState", CallingConvention = CallingConvention.StdCall)]
            public static extern int getDfuState(
                                        HandleRef Instrument_Handle,
                                    out UInt16 DFU_State);

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_writeRaw", CallingConvention = CallingConvention.StdCall)]
            public static extern int writeRaw(
                                        HandleRef Instrument_Handle,
                                        string Command );

            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_readRaw", CallingConvention = CallingConvention.StdCall)]
            public static extern int readRaw(
                                        HandleRef Instrument_Handle,
                                        StringBuilder Buffer,
                                        uint Size,
                                    out uint Return_Count );

            /// <summary>
            /// Called only from Dispose(bool). Its return value is ignored there.
            /// </summary>
            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_close", CallingConvention = CallingConvention.StdCall)]
            public static extern int close( HandleRef Instrument_Handle );            

            /// <summary>
            /// Used only by ThrowError to turn a status code into text. The Description buffer must
            /// be allocated by the caller.
            /// </summary>
            [DllImport("TLTSP_32.dll", EntryPoint = "TLTSP_errorMessage", CallingConvention = CallingConvention.StdCall)]
            public static extern int errorMessage(
                                        HandleRef Instrument_Handle,
                                        Int32 Status_Code,
                                        StringBuilder Description );
            #endregion

            #region Error management
            /// <summary>
            /// Splits on sign alone: for example, -1 throws through ThrowError, while 0 or 5 are
            /// returned unchanged to the wrapper method.
            /// </summary>
            public static int TestForError(HandleRef handle, Int32 status)
            {
                if (status < 0)
					ThrowError(handle, status);
				
                // Reached only for non-negative codes, because ThrowError never returns normally.
                return status;
            }
            /// <summary>
            /// Declared to return int so it can stand where a status is expected, but every path
            /// ends in a throw.
            /// </summary>
            public static int ThrowError(HandleRef handle, Int32 code)
            {
                // The capacity of 256 characters is fixed before the native call, because the
                // callee writes into the buffer's existing space and cannot grow it.
                StringBuilder Message = new StringBuilder(256);
                // The status returned by errorMessage is ignored. If the lookup writes nothing,
                // the buffer stays empty and the exception carries empty text but still the
                // original code.
                errorMessage(handle, code, Message);
                // ExternalException stores the native status in its ErrorCode property, so callers
                // can catch it and still read the numeric code next to the message.
                throw new ExternalException(Message.ToString(), code);
            }
            #endregion
            
        }
    }
}
