/*
 * Wraps the native TLERM200_64.dll driver in a disposable class, where each instance owns one
 * native instrument handle and passes it to every call. The handle comes either from TLERM200_init
 * or from the caller. Each public method forwards its arguments to a matching extern in the nested
 * PInvoke class, then passes the returned status to PInvoke.TestForError. That check throws
 * ExternalException for any negative status, using text from TLERM200_errorMessage, and otherwise
 * hands the status back to the caller. Results return through out parameters and through
 * StringBuilder buffers and arrays that the caller allocates. Dispose or the finalizer calls
 * TLERM200_close at most once and then swaps the handle for a zero one.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Thorlabs.ERM200_64.Interop {
    
    /// <summary>
    /// The instance holds no lock. Calls from several threads reach the native driver with the same
    /// handle, in whatever order they arrive.
    /// </summary>
    public class TLERM200 : System.IDisposable {
        /// <summary>
        /// The native handle is paired with this object as its wrapper. During each P/Invoke call
        /// the marshaler keeps this instance reachable, so the finalizer cannot close the handle
        /// while a native function is still using it.
        /// </summary>
        private System.Runtime.InteropServices.HandleRef _handle;
        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization. It
        /// passes false, but Dispose(bool) takes the same path for both values.
        /// </summary>
        ~TLERM200() {
            Dispose(false);
        }
        
        /// <summary>
        /// Starts true and becomes false only once a constructor holds a handle. If TLERM200_init
        /// reports an error and TestForError throws, the object stays marked as disposed, and the
        /// finalizer later skips the close call.
        /// </summary>
        private bool _disposed = true;
        
        /// <summary>
        /// Adopts a handle opened elsewhere without making any native call. From here on this
        /// object's Dispose or finalizer closes that handle, so closing it separately as well would
        /// close it twice.
        /// </summary>
        public TLERM200(System.IntPtr Instrument_Handle) {
            _handle = new System.Runtime.InteropServices.HandleRef(this, Instrument_Handle);
            _disposed = false;
        }
        
        /// <summary>
        /// Opens a session on the resource named by Resource_Name. The two flags are converted to 1
        /// for true and 0 for false before they reach TLERM200_init.
        /// </summary>
        public TLERM200(string Resource_Name, bool ID_Query, bool Reset_Device) {
            System.IntPtr pInstrument_Handle;
            int error = PInvoke.init(Resource_Name, System.Convert.ToUInt16(ID_Query), System.Convert.ToUInt16(Reset_Device), out pInstrument_Handle);
            // The handle is wrapped before the error check so that TestForError can pass it to
            // TLERM200_errorMessage when it builds the exception text.
            _handle = new System.Runtime.InteropServices.HandleRef(this, pInstrument_Handle);
            PInvoke.TestForError(_handle, error);
            // Reached only when TestForError did not throw, so only a successful init arms Dispose
            // and the finalizer.
            _disposed = false;
        }
        
        /// <summary>
        /// Raw pointer taken from the HandleRef. It reads IntPtr.Zero after Dispose, because
        /// Dispose(bool) installs an empty HandleRef. Unlike the wrapper methods, holding this
        /// pointer does not keep the object alive, so the finalizer may close it while it is used
        /// elsewhere.
        /// </summary>
        public System.IntPtr Handle {
            get {
                return _handle.Handle;
            }
        }
        
        /// <summary>
        /// Every wrapper below follows one pattern: call the native function, pass its status to
        /// TestForError, and return that status. Because any negative value throws, a returned
        /// value is always zero or positive. Here the driver stores its count of found resources in
        /// Resource_Count.
        /// </summary>
        public int findRsrc(out uint Resource_Count) {
            int error = PInvoke.findRsrc(_handle, out Resource_Count);
            PInvoke.TestForError(_handle, error);
            // Positive statuses are returned, not thrown, so a caller that cares about them must
            // inspect the return value.
            return error;
        }
        
        /// <summary>
        /// Index is passed to the driver unchanged. The name is written into Resource_Name, and the
        /// capacity of that StringBuilder sets the size of the character buffer the marshaler hands
        /// to the driver, so the caller allocates it first.
        /// </summary>
        public int getRsrcName(uint Index, StringBuilder Resource_Name) {
            int error = PInvoke.getRsrcName(_handle, Index, Resource_Name);
            PInvoke.TestForError(_handle, error);
            return error;
        }

        /// <summary>
        /// Fills three caller-allocated buffers and reports availability as a native ushort, which
        /// is turned into a bool for the caller.
        /// </summary>
        public int getRsrcInfo(uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out bool Device_Available)
        {
            ushort DA;
            int error = PInvoke.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out DA);
            // Converted before the status check. Convert.ToBoolean maps 0 to false and any other
            // value, for example 1 or 2, to true.
            Device_Available = Convert.ToBoolean(DA);
            PInvoke.TestForError(_handle, error);
            return error;
        }

        /// <summary>
        /// The result code comes back as a 16-bit signed value and the text goes into
        /// Self_Test_Message. Both are passed through from the driver unchanged.
        /// </summary>
        public int selfTest(out short Self_Test_Result, StringBuilder Self_Test_Message) {
            int error = PInvoke.selfTest(_handle, out Self_Test_Result, Self_Test_Message);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Only the handle is passed. A negative status throws here just as it does for every other
        /// call.
        /// </summary>
        public int reset() {
            int error = PInvoke.reset(_handle);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Two separate buffers receive the two revision strings, and each needs enough capacity
        /// before the call.
        /// </summary>
        public int revisionQuery(StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision) {
            int error = PInvoke.revisionQuery(_handle, Instrument_Driver_Revision, Firmware_Revision);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Separate from the exception path: this hands back a code and a message through its
        /// parameters. Its own status still goes through TestForError, so a failing query throws
        /// like any other call.
        /// </summary>
        public int errorQuery(out int Error_Code, StringBuilder Error_Message) {
            int error = PInvoke.errorQuery(_handle, out Error_Code, Error_Message);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Four caller-allocated buffers are filled in a single native call, in the order
        /// manufacturer, device, serial number, firmware revision.
        /// </summary>
        public int identificationQuery(StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision) {
            int error = PInvoke.identificationQuery(_handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The driver writes the message into the buffer, whose capacity bounds the text it can
        /// hold.
        /// </summary>
        public int getCalibrationMsg(StringBuilder Message) {
            int error = PInvoke.getCalibrationMsg(_handle, Message);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Command is marshaled as a null-terminated ANSI string, which is the DllImport default
        /// when no CharSet is given. Characters outside the system code page are not kept as
        /// written.
        /// </summary>
        public int writeRaw(string Command) {
            int error = PInvoke.writeRaw(_handle, Command);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Unlike the other text calls, the size is passed explicitly as Buffer_Size, and
        /// Bytes_Read reports how much the driver placed in the buffer. Keeping Buffer_Size within
        /// the StringBuilder's capacity keeps the driver inside the buffer the marshaler allocated,
        /// for example new StringBuilder(1024) with Buffer_Size 1024.
        /// </summary>
        public int readRaw(StringBuilder Buffer, uint Buffer_Size, out uint Bytes_Read)
        {
            int error = PInvoke.readRaw(_handle, Buffer, Buffer_Size, out Bytes_Read);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Register_ID and Value are both 16-bit signed and are passed unchanged, with no range
        /// check on this side.
        /// </summary>
        public int writeRegister(short Register_ID, short Value) {
            int error = PInvoke.writeRegister(_handle, Register_ID, Value);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Reads one register, selected by ID, into Value. It uses the same 16-bit signed types as
        /// writeRegister, so a value read here can be written back unchanged.
        /// </summary>
        public int readRegister(short Register_ID, out short Value) {
            int error = PInvoke.readRegister(_handle, Register_ID, out Value);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Only the handle is passed, so which registers change is decided entirely by the driver.
        /// </summary>
        public int presetRegister() {
            int error = PInvoke.presetRegister(_handle);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Brightness comes back as a double and is passed through with no scaling.
        /// </summary>
        public int getDisplayBrightness(out double Brightness) {
            int error = PInvoke.getDisplayBrightness(_handle, out Brightness);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// No range check happens here. Any limit is enforced only on the native side, and a
        /// negative status from it throws.
        /// </summary>
        public int setDisplayBrightness(double Brightness) {
            int error = PInvoke.setDisplayBrightness(_handle, Brightness);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Returns the bounds as 16-bit unsigned values. setWavelength takes the same type, so
        /// either bound can be passed back unchanged.
        /// </summary>
        public int getWavelengthRange(out ushort MinWavelength, out ushort Max_Wavelength) {
            int error = PInvoke.getWavelengthRange(_handle, out MinWavelength, out Max_Wavelength);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getWavelength(out ushort Wavelength) {
            int error = PInvoke.getWavelength(_handle, out Wavelength);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// No check against getWavelengthRange is made on this side. Because the type is ushort,
        /// values above 65535 cannot be expressed at all.
        /// </summary>
        public int setWavelength(ushort Wavelength) {
            int error = PInvoke.setWavelength(_handle, Wavelength);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Unit is a raw numeric code with no enum mapping it here. setPowerUnit takes the same
        /// uint, so a value read here can be restored later.
        /// </summary>
        public int getPowerUnit(out uint Unit) {
            int error = PInvoke.getPowerUnit(_handle, out Unit);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The code is passed unchecked to the driver.
        /// </summary>
        public int setPowerUnit(uint Unit) {
            int error = PInvoke.setPowerUnit(_handle, Unit);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Bounds for the averaging value, as unsigned 32-bit integers of the same type that
        /// getAveraging and setAveraging use.
        /// </summary>
        public int getAveragingRange(out uint Min_Averaging, out uint Max_Averaging) {
            int error = PInvoke.getAveragingRange(_handle, out Min_Averaging, out Max_Averaging);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getAveraging(out uint Averaging) {
            int error = PInvoke.getAveraging(_handle, out Averaging);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// No check against getAveragingRange is made here. Zero is passed through as is.
        /// </summary>
        public int setAveraging(uint Averaging) {
            int error = PInvoke.setAveraging(_handle, Averaging);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Only the handle is passed. It uses the same status handling as the measurement reads
        /// that follow.
        /// </summary>
        public int resetMinMaxMeasurement() {
            int error = PInvoke.resetMinMaxMeasurement(_handle);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Each call returns an ER and Phi pair as doubles. getMeasurementMin and getMeasurementMax
        /// return the same pair shape.
        /// </summary>
        public int getMeasurement(out double ER, out double Phi) {
            int error = PInvoke.getMeasurement(_handle, out ER, out Phi);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getMeasurementMin(out double ER, out double Phi) {
            int error = PInvoke.getMeasurementMin(_handle, out ER, out Phi);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getMeasurementMax(out double ER, out double Phi) {
            int error = PInvoke.getMeasurementMax(_handle, out ER, out Phi);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Power is returned as a double with no unit conversion on this side.
        /// </summary>
        public int getPower(out double Power) {
            int error = PInvoke.getPower(_handle, out Power);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Speed is a signed 32-bit value, unlike the unsigned counts elsewhere in this class.
        /// </summary>
        public int getEncoderVelocity(out int Speed) {
            int error = PInvoke.getEncoderVelocity(_handle, out Speed);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The password is sent as a null-terminated ANSI string and is not stored by this object.
        /// </summary>
        public int set_service_mode(string Password) {
            int error = PInvoke.set_service_mode(_handle, Password);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// State is converted to 1 for true and 0 for false by Convert.ToUInt16(bool), matching the
        /// native ushort parameter.
        /// </summary>
        public int setServiceModeState(bool State) {
            int error = PInvoke.setServiceModeState(_handle, System.Convert.ToUInt16(State));
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getServiceModeState(out bool State) {
            ushort S;
            int error = PInvoke.getServiceModeState(_handle, out S);
            // Converted before the status check. A nonzero ushort becomes true and zero becomes
            // false.
            State = System.Convert.ToBoolean(S);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The name is sent as a null-terminated ANSI string.
        /// </summary>
        public int set_instrument_name(string Instrument_Name) {
            int error = PInvoke.set_instrument_name(_handle, Instrument_Name);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int set_serial_number(string Serial_Number) {
            int error = PInvoke.set_serial_number(_handle, Serial_Number);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The date is returned as text in the caller's buffer. This class does not parse it.
        /// </summary>
        public int getCalibrationDate(StringBuilder Calibration_Date) {
            int error = PInvoke.getCalibrationDate(_handle, Calibration_Date);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The date is sent as a plain string. No format is imposed or checked here.
        /// </summary>
        public int setCalibrationDate(string Calibration_Date) {
            int error = PInvoke.setCalibrationDate(_handle, Calibration_Date);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The caller allocates Measurement_Data, and its length is not passed to the driver, so
        /// the array must already be large enough before the call. The extern marks it [In, Out],
        /// so the driver's writes reach this array.
        /// </summary>
        public int getMeasurementRawData(short[] Measurement_Data) {
            int error = PInvoke.getMeasurementRawData(_handle, Measurement_Data);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Returns two separate ER values as doubles in one call.
        /// </summary>
        public int getHalfRotationER(out double ER_1, out double ER_2) {
            int error = PInvoke.getHalfRotationER(_handle, out ER_1, out ER_2);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Results arrive in the order min 1, min 2, max 1, max 2. All four are ushort, so
        /// reordering the arguments would silently swap results without a compile error.
        /// </summary>
        public int getIntensityRange(out ushort Min_Intensity_1, out ushort Min_Intensity_2, out ushort Max_Intensity_1, out ushort Max_Intensity_2)
        {
            int error = PInvoke.getIntensityRange(_handle, out Min_Intensity_1, out Min_Intensity_2, out Max_Intensity_1, out Max_Intensity_2);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Register_Index is 16-bit unsigned and the value is a single byte.
        /// </summary>
        public int getMotorRegister(ushort Register_Index, out byte Register_Value) {
            int error = PInvoke.getMotorRegister(_handle, Register_Index, out Register_Value);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Same index and value types as getMotorRegister, so a byte read there can be written back
        /// unchanged.
        /// </summary>
        public int setMotorRegister(ushort Register_Index, byte Register_Value) {
            int error = PInvoke.setMotorRegister(_handle, Register_Index, Register_Value);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getMotorVelocity(out double Velocity) {
            int error = PInvoke.getMotorVelocity(_handle, out Velocity);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Velocity is passed as a double with no range check here.
        /// </summary>
        public int setMotorVelocity(double Velocity) {
            int error = PInvoke.setMotorVelocity(_handle, Velocity);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getKeyAngleOffset(out double Angle_Offset) {
            int error = PInvoke.getKeyAngleOffset(_handle, out Angle_Offset);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The offset is passed as a double with no normalisation on this side.
        /// </summary>
        public int setKeyAngleOffset(double Angle_Offset) {
            int error = PInvoke.setKeyAngleOffset(_handle, Angle_Offset);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getPowerSlope(out double Power_Slope) {
            int error = PInvoke.getPowerSlope(_handle, out Power_Slope);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Slope and interception are separate doubles, each read and written by its own pair of
        /// calls.
        /// </summary>
        public int setPowerSlope(double Power_Slope) {
            int error = PInvoke.setPowerSlope(_handle, Power_Slope);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getPowerInterception(out double Power_Interception) {
            int error = PInvoke.getPowerInterception(_handle, out Power_Interception);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int setPowerInterception(double Power_Interception) {
            int error = PInvoke.setPowerInterception(_handle, Power_Interception);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Four uints come back in one call, and setWavelengthAdjustment takes the same four in the
        /// same order.
        /// </summary>
        public int getWavelengthAdjustment(out uint Wavelength, out uint Min_Wavelength, out uint Max_Wavelength, out uint Step)
        {
            int error = PInvoke.getWavelengthAdjustment(_handle, out Wavelength, out Min_Wavelength, out Max_Wavelength, out Step);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// No check is made here that Min_Wavelength ≤ Wavelength ≤ Max_Wavelength or that Step is
        /// nonzero. All four values go to the driver as given.
        /// </summary>
        public int setWavelengthAdjustment(uint Wavelength, uint Min_Wavelength, uint Max_Wavelength, uint Step)
        {
            int error = PInvoke.setWavelengthAdjustment(_handle, Wavelength, Min_Wavelength, Max_Wavelength, Step);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Data_Point_Count reports a count from the driver. Data_Points is allocated by the caller
        /// and its length is not passed, so it must be large enough before the call.
        /// </summary>
        public int getResponsitivityCurve(out ushort Data_Point_Count, double[] Data_Points) {
            int error = PInvoke.getResponsitivityCurve(_handle, out Data_Point_Count, Data_Points);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The count is passed separately from the array and is not compared with
        /// Data_Points.Length on this side.
        /// </summary>
        public int setResponsitivityCurve(ushort Data_Point_Counts, double[] Data_Points) {
            int error = PInvoke.setResponsitivityCurve(_handle, Data_Point_Counts, Data_Points);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Dark level is an unsigned 32-bit value, with a setter of the same type.
        /// </summary>
        public int getDarkLevelDigits(out uint Darklevel) {
            int error = PInvoke.getDarkLevelDigits(_handle, out Darklevel);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int setDarkLevelDigits(uint Dark_Level) {
            int error = PInvoke.setDarkLevelDigits(_handle, Dark_Level);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// ER is a double, and its setter takes the same type.
        /// </summary>
        public int getDACMaxERValue(out double ER) {
            int error = PInvoke.getDACMaxERValue(_handle, out ER);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int setDACMaxERValue(double ER) {
            int error = PInvoke.setDACMaxERValue(_handle, ER);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getPowerLimits(out double Power_Min, out double Power_Max)
        {
            int error = PInvoke.getPowerLimits(_handle, out Power_Min, out Power_Max);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// Minimum first, then maximum. No check is made here that Power_Min is below Power_Max.
        /// </summary>
        public int setPowerLimits(double Power_Min, double Power_Max)
        {
            int error = PInvoke.setPowerLimits(_handle, Power_Min, Power_Max);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The revision is written as text into the caller's buffer.
        /// </summary>
        public int getHWRevision(StringBuilder Revision) {
            int error = PInvoke.getHWRevision(_handle, Revision);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The driver writes the identifier into the buffer as text. This class does not parse it.
        /// </summary>
        public int getUUID(StringBuilder UUID) {
            int error = PInvoke.getUUID(_handle, UUID);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        public int getBuildDate(StringBuilder Build_Date) {
            int error = PInvoke.getBuildDate(_handle, Build_Date);
            PInvoke.TestForError(_handle, error);
            return error;
        }
        
        /// <summary>
        /// The object stays open afterwards, because only Dispose closes the handle.
        /// </summary>
        public int reboot() {
            int error = PInvoke.reboot(_handle);
            PInvoke.TestForError(_handle, error);
            return error;
        }
                
        /// <summary>
        /// Closes the native handle and removes this object from the finalization queue, so the
        /// finalizer never runs. A second call finds _disposed true and does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// The disposing flag is not read, so both paths do the same work. The only state released
        /// is the native handle.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if ((_disposed == false))
            {
                // The status from TLERM200_close is not checked, so a failing close raises no
                // exception on either the Dispose path or the finalizer path.
                PInvoke.close(_handle);
                // The empty HandleRef drops the reference to this object and makes Handle read
                // IntPtr.Zero. No method checks _disposed, so later calls pass that zero handle to
                // the driver.
                _handle = new HandleRef(null, IntPtr.Zero);
            }
            // Set even when nothing was closed, so the flag only ever moves from false to true.
            _disposed = true;
        }
        
        /// <summary>
        /// Holds one extern for each driver function, each bound by EntryPoint to a
        /// TLERM200_-prefixed export of TLERM200_64.dll with the StdCall convention. It also holds
        /// the two error helpers. Each C# extern name differs from its export only by that prefix.
        /// </summary>
        private class PInvoke {
            /// <summary>
            /// Flags are ushort values and the handle comes back as an out IntPtr. It is wrapped in
            /// a HandleRef only after return, since no handle exists before this call.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_init", CallingConvention=CallingConvention.StdCall)]
            public static extern int init(string Resource_Name, ushort ID_Query, ushort Reset_Device, 
                out System.IntPtr Instrument_Handle);
            
            /// <summary>
            /// Takes a HandleRef rather than an IntPtr: the marshaler passes the pointer and keeps
            /// the wrapper object alive until the call returns.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_findRsrc", CallingConvention=CallingConvention.StdCall)]
            public static extern int findRsrc(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out uint Resource_Count);
            
            /// <summary>
            /// With no CharSet given, StringBuilder is marshaled as an ANSI character buffer sized
            /// by its capacity and copied back after the call.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getRsrcName", CallingConvention=CallingConvention.StdCall)]
            public static extern int getRsrcName(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , uint Index, StringBuilder Resource_Name);

            /// <summary>
            /// Availability is declared as ushort because the native side reports it as a 16-bit
            /// integer. The wrapper converts it to bool.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getRsrcInfo", CallingConvention=CallingConvention.StdCall)]
            public static extern int getRsrcInfo(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer
                , out ushort Device_Available);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_selfTest", CallingConvention=CallingConvention.StdCall)]
            public static extern int selfTest(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out short Self_Test_Result, StringBuilder Self_Test_Message);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_reset", CallingConvention=CallingConvention.StdCall)]
            public static extern int reset(System.Runtime.InteropServices.HandleRef Instrument_Handle);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_revisionQuery", CallingConvention=CallingConvention.StdCall)]
            public static extern int revisionQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision);
            
            /// <summary>
            /// Error_Code is a signed int, the same type as the status that every extern returns.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_errorQuery", CallingConvention=CallingConvention.StdCall)]
            public static extern int errorQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                out int Error_Code, StringBuilder Error_Message);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_identificationQuery", CallingConvention=CallingConvention.StdCall)]
            public static extern int identificationQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number
                , StringBuilder Firmware_Revision);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getCalibrationMsg", CallingConvention=CallingConvention.StdCall)]
            public static extern int getCalibrationMsg(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , StringBuilder Message);
            
            /// <summary>
            /// Plain string parameters are passed in only. Nothing the driver does to them is
            /// copied back.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_writeRaw", CallingConvention=CallingConvention.StdCall)]
            public static extern int writeRaw(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                string Command);
            
            /// <summary>
            /// The explicit Buffer_Size travels next to the StringBuilder so the driver knows the
            /// buffer's bound.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_readRaw", CallingConvention=CallingConvention.StdCall)]
            public static extern int readRaw(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                StringBuilder Buffer, uint Buffer_Size, out uint Bytes_Read);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_writeRegister", CallingConvention=CallingConvention.StdCall)]
            public static extern int writeRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , short Register_ID, short Value);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_readRegister", CallingConvention=CallingConvention.StdCall)]
            public static extern int readRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , short Register_ID, out short Value);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_presetRegister", CallingConvention=CallingConvention.StdCall)]
            public static extern int presetRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getDisplayBrightness", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDisplayBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double Brightness);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setDisplayBrightness", CallingConvention=CallingConvention.StdCall)]
            public static extern int setDisplayBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , double Brightness);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getWavelengthRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getWavelengthRange(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out ushort MinWavelength, out ushort Max_Wavelength);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getWavelength", CallingConvention=CallingConvention.StdCall)]
            public static extern int getWavelength(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                out ushort Wavelength);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setWavelength", CallingConvention=CallingConvention.StdCall)]
            public static extern int setWavelength(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                ushort Wavelength);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getPowerUnit", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPowerUnit(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                out uint Unit);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setPowerUnit", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPowerUnit(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                uint Unit);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getAveragingRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getAveragingRange(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out uint Min_Averaging, out uint Max_Averaging);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getAveraging", CallingConvention=CallingConvention.StdCall)]
            public static extern int getAveraging(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out uint Averaging);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setAveraging", CallingConvention=CallingConvention.StdCall)]
            public static extern int setAveraging(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                uint Averaging);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_resetMinMaxMeasurement", CallingConvention=CallingConvention.StdCall)]
            public static extern int resetMinMaxMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle);
            
            /// <summary>
            /// Two out doubles per call. The marshaler passes pointers to them and copies the
            /// results back.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getMeasurement", CallingConvention=CallingConvention.StdCall)]
            public static extern int getMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double ER, out double Phi);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getMeasurementMin", CallingConvention=CallingConvention.StdCall)]
            public static extern int getMeasurementMin(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double ER, out double Phi);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getMeasurementMax", CallingConvention=CallingConvention.StdCall)]
            public static extern int getMeasurementMax(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double ER, out double Phi);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getPower", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPower(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                out double Power);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getEncoderVelocity", CallingConvention=CallingConvention.StdCall)]
            public static extern int getEncoderVelocity(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out int Speed);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_set_service_mode", CallingConvention=CallingConvention.StdCall)]
            public static extern int set_service_mode(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                string Password);
            
            /// <summary>
            /// ushort carries a boolean as 0 or 1. The wrapper performs the conversion.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setServiceModeState", CallingConvention=CallingConvention.StdCall)]
            public static extern int setServiceModeState(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , ushort State);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getServiceModeState", CallingConvention=CallingConvention.StdCall)]
            public static extern int getServiceModeState(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out ushort State);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_set_instrument_name", CallingConvention=CallingConvention.StdCall)]
            public static extern int set_instrument_name(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , string Instrument_Name);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_set_serial_number", CallingConvention=CallingConvention.StdCall)]
            public static extern int set_serial_number(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , string Serial_Number);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getCalibrationDate", CallingConvention=CallingConvention.StdCall)]
            public static extern int getCalibrationDate(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , StringBuilder Calibration_Date);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setCalibrationDate", CallingConvention=CallingConvention.StdCall)]
            public static extern int setCalibrationDate(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , string Calibration_Date);
            
            /// <summary>
            /// [In, Out] declares that the driver's writes to the short array must be visible in
            /// the managed array after the call.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getMeasurementRawData", CallingConvention=CallingConvention.StdCall)]
            public static extern int getMeasurementRawData(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , [In, Out] short[] Measurement_Data);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getHalfRotationER", CallingConvention=CallingConvention.StdCall)]
            public static extern int getHalfRotationER(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double ER_1, out double ER_2);
            
            /// <summary>
            /// The four out ushort values are marshaled by position, so their order here must match
            /// the native signature.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getIntensityRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getIntensityRange(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out ushort Min_Intensity_1, out ushort Min_Intensity_2, out ushort Max_Intensity_1, out ushort Max_Intensity_2);
             
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getMotorRegister", CallingConvention=CallingConvention.StdCall)]
            public static extern int getMotorRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , ushort Register_Index, out byte Register_Value);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setMotorRegister", CallingConvention=CallingConvention.StdCall)]
            public static extern int setMotorRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , ushort Register_Index, byte Register_Value);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getMotorVelocity", CallingConvention=CallingConvention.StdCall)]
            public static extern int getMotorVelocity(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double Velocity);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setMotorVelocity", CallingConvention=CallingConvention.StdCall)]
            public static extern int setMotorVelocity(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , double Velocity);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getKeyAngleOffset", CallingConvention=CallingConvention.StdCall)]
            public static extern int getKeyAngleOffset(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double Angle_Offset);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setKeyAngleOffset", CallingConvention=CallingConvention.StdCall)]
            public static extern int setKeyAngleOffset(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , double Angle_Offset);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getPowerSlope", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPowerSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double Power_Slope);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setPowerSlope", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPowerSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , double Power_Slope);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getPowerInterception", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPowerInterception(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double Power_Interception);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setPowerInterception", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPowerInterception(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , double Power_Interception);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getWavelengthAdjustment", CallingConvention=CallingConvention.StdCall)]
            public static extern int getWavelengthAdjustment(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out uint Wavelength, out uint Min_Wavelength, out uint Max_Wavelength, out uint Step);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setWavelengthAdjustment", CallingConvention=CallingConvention.StdCall)]
            public static extern int setWavelengthAdjustment(System.Runtime.InteropServices.HandleRef Instrument_Handle,
                uint Wavelength, uint Min_Wavelength, uint Max_Wavelength, uint Step);
            
            /// <summary>
            /// As with the raw data, [In, Out] makes the driver's writes to Data_Points reach the
            /// managed array.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getResponsitivityCurve", CallingConvention=CallingConvention.StdCall)]
            public static extern int getResponsitivityCurve(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out ushort Data_Point_Count, [In, Out] double[] Data_Points);
            
            /// <summary>
            /// The array is declared without [Out], so it is only handed to the driver to read.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setResponsitivityCurve", CallingConvention=CallingConvention.StdCall)]
            public static extern int setResponsitivityCurve(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , ushort Data_Point_Counts, double[] Data_Points);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getDarkLevelDigits", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDarkLevelDigits(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                out uint Darklevel);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setDarkLevelDigits", CallingConvention=CallingConvention.StdCall)]
            public static extern int setDarkLevelDigits(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , uint Dark_Level);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getDACMaxERValue", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDACMaxERValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                out double ER);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setDACMaxERValue", CallingConvention=CallingConvention.StdCall)]
            public static extern int setDACMaxERValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                double ER);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getPowerLimits", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPowerLimits(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , out double Power_Min, out double Power_Max);
            
            /// <summary>
            /// Two doubles are passed by value, minimum first.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_setPowerLimits", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPowerLimits(System.Runtime.InteropServices.HandleRef Instrument_Handle,
                double Power_Min, double Power_Max);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getHWRevision", CallingConvention=CallingConvention.StdCall)]
            public static extern int getHWRevision(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , StringBuilder Revision);

            [DllImport("TLERM200_64.dll", EntryPoint = "TLERM200_getUUID", CallingConvention = CallingConvention.StdCall)]
            public static extern int getUUID(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder UUID);

            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_getBuildDate", CallingConvention=CallingConvention.StdCall)]
            public static extern int getBuildDate(System.Runtime.InteropServices.HandleRef Instrument_Handle
                , StringBuilder Build_Date);
            
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_reboot", CallingConvention=CallingConvention.StdCall)]
            public static extern int reboot(System.Runtime.InteropServices.HandleRef Instrument_Handle);
            
            /// <summary>
            /// Used only by Dispose(bool). The status it returns is ignored there.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_close", CallingConvention=CallingConvention.StdCall)]
            public static extern int close(System.Runtime.InteropServices.HandleRef Instrument_Handle);
            
            /// <summary>
            /// Turns a status code into text in the caller's buffer, with ThrowError as its only
            /// caller.
            /// </summary>
            [DllImport("TLERM200_64.dll", EntryPoint="TLERM200_errorMessage", CallingConvention=CallingConvention.StdCall)]
            public static extern int errorMessage(System.Runtime.InteropServices.HandleRef Instrument_Handle, 
                int Error_Code, StringBuilder Error_Message);
            
            /// <summary>
            /// Negative statuses are errors and throw, while zero and positive ones are returned
            /// unchanged. For example, -1 goes to ThrowError while 0 or 1 comes back as is.
            /// </summary>
            public static int TestForError(HandleRef handle, int status) {
                if ((status < 0)) {
                    ThrowError(handle, status);
                }
                return status;
            }
            
            /// <summary>
            /// Declared to return int but always throws, so it never returns a value.
            /// </summary>
            public static int ThrowError(System.Runtime.InteropServices.HandleRef handle, int code) {
                // The marshaler hands TLERM200_errorMessage a buffer of 256 characters, which
                // bounds the message text.
                StringBuilder sb = new StringBuilder(256);
                // The lookup's own status is ignored, so the exception is thrown with whatever
                // text the buffer holds, which may be empty.
                errorMessage(handle, code, sb);
                // ExternalException keeps the driver's status in its ErrorCode property, so
                // callers can match on the number as well as read the message.
                throw new System.Runtime.InteropServices.ExternalException(sb.ToString(), code);
            }
        }
    }
}
