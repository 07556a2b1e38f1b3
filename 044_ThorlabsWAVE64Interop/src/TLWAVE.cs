/*
 * Wraps a native instrument-driver library in a disposable class. Each public method forwards its
 * arguments and the session handle held in _handle to a matching extern function in the nested
 * PInvoke class. It then hands the returned status to TestForError, which turns a negative status
 * into an ExternalException whose text comes from the library's error_message; zero or positive
 * statuses are returned unchanged. Booleans cross the boundary as UInt16 values, and text comes
 * back through StringBuilder buffers that the caller allocates. A session is opened or adopted by
 * a constructor and closed once, by Dispose or else by the finalizer.
 */
namespace Thorlabs.WAVE_64.Interop {
	using System;
	using System.Text;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Owns one native session handle. Disposing it closes the session at a known point instead of
	/// whenever the garbage collector finalizes the object.
	/// </summary>
	public class TLWAVE
		: IDisposable
	{
		/// <summary>
		/// HandleRef ties the raw pointer to this object, so the wrapper stays reachable until each
		/// native call returns. Dispose replaces it with a zero pointer that has no owner.
		/// </summary>
		private HandleRef _handle;

		/// <summary>
		/// Runs only when Dispose was never called, because Dispose suppresses finalization. It
		/// closes a session that the object still owns.
		/// </summary>
		~TLWAVE() {
			// Passing false reaches the same close path that Dispose uses, so an undisposed
			// session is still released at finalization.
			Dispose(false);
		}

		#region Constructor
		/// <summary>
		/// Starts as true, so an object whose constructor threw before taking ownership never calls
		/// close. Each constructor sets it to false only as its last step.
		/// </summary>
		private bool _disposed = true;

		public TLWAVE(IntPtr Instrument_Handle) {

			// Adopts a handle opened elsewhere. From here on, Dispose or the finalizer calls close
			// on it, so also closing it elsewhere would close it twice.
			_handle = new HandleRef(this, Instrument_Handle);
			_disposed = false;
		}

		public TLWAVE(string Resource_Name, bool ID_Query, bool Reset_Device) {
			IntPtr Instrument_Handle;
			int result;
			// Opens a session by resource name. Convert.ToUInt16 turns each flag into 1 or 0; for
			// example, ID_Query true becomes 1 and Reset_Device false becomes 0.
			result = PInvoke.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out Instrument_Handle);
			// The handle is wrapped before the status check because TestForError passes it to
			// error_message when it builds the exception text.
			_handle = new HandleRef(this, Instrument_Handle);
			// On a negative status from init this throws and leaves _disposed true. The finalizer
			// of the half-built object then skips close.
			PInvoke.TestForError(_handle, result);
			_disposed = false;
		}
		#endregion

		#region Instrument Handle Information Property
		/// <summary>
		/// Returns the raw pointer without giving up ownership; after Dispose it reads IntPtr.Zero.
		/// </summary>
		public IntPtr Handle { get { return _handle.Handle; } }
		#endregion

		//==============================================================================
		//
		//  Instrument Driver Functions
		//

		public int findRsrc(out uint Resource_Count) {
			// Every wrapper below follows this pattern: make the native call, then run
			// TestForError. A negative status throws, so any value returned to the caller is zero
			// or positive.
			int result = PInvoke.findRsrc(_handle, out Resource_Count);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getRsrcName(uint Index, StringBuilder Resource_Name) {
			// Resource_Name must already have enough capacity. The marshaler gives the native side
			// a buffer of that capacity and copies the text back as ANSI, since no CharSet is set.
			int result = PInvoke.getRsrcName(_handle, Index, Resource_Name);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getRsrcInfo(uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out Boolean Resource_Available) {
			UInt16 _Resource_Available;
			// The availability flag comes back as a UInt16, and the three text buffers are filled
			// in the same call, each needing enough capacity beforehand.
			int result = PInvoke.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out _Resource_Available);
			// Convert.ToBoolean maps any nonzero value, such as 1 or 2, to true and 0 to false.
			Resource_Available = Convert.ToBoolean(_Resource_Available);
			// The conversion runs before the status check. On a negative status the exception
			// still propagates, and the caller never receives the out values.
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int writeRegister(Int16 Register_ID, Int16 Value) {
			// Register and value go through as 16-bit signed integers. No range check is done
			// here, so only the native status decides whether the write counts as failed.
			int result = PInvoke.writeRegister(_handle, Register_ID, Value);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int readRegister(Int16 Register_ID, out Int16 Value) {
			// Value is filled by the native call. Use it only after a normal return, because a
			// negative status replaces the return with an exception.
			int result = PInvoke.readRegister(_handle, Register_ID, out Value);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int presetRegister() {
			// Takes nothing but the handle; its only visible result is the status.
			int result = PInvoke.presetRegister(_handle);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setTime(Int16 Year, Int16 Month, Int16 Day, Int16 Hour, Int16 Minute, Int16 Second) {
			// The six date and time parts are sent as separate Int16 values. Nothing here checks
			// that they form a valid date.
			int result = PInvoke.setTime(_handle, Year, Month, Day, Hour, Minute, Second);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getTime(out Int16 Year, out Int16 Month, out Int16 Day, out Int16 Hour, out Int16 Minute, out Int16 Second) {
			// Each part comes back in its own out parameter unchecked. Building a DateTime from
			// them can therefore throw if the device reports an impossible combination.
			int result = PInvoke.getTime(_handle, out Year, out Month, out Day, out Hour, out Minute, out Second);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setDispBrightness(double Brightness) {
			// Brightness is passed as a double unchanged, with no clamping on this side.
			int result = PInvoke.setDispBrightness(_handle, Brightness);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getDispBrightness(out double Brightness) {
			int result = PInvoke.getDispBrightness(_handle, out Brightness);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setIPAddress(string IP_Address) {
			// Strings go in as ANSI copies made by the marshaler. The address text is sent as
			// given, without parsing or format checks.
			int result = PInvoke.setIPAddress(_handle, IP_Address);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getIPAddress(StringBuilder IP_Address) {
			// The caller sizes IP_Address in advance. The same rule applies to every getter below
			// that takes a StringBuilder.
			int result = PInvoke.getIPAddress(_handle, IP_Address);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setIPMask(string IP_Mask) {
			int result = PInvoke.setIPMask(_handle, IP_Mask);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getIPMask(StringBuilder IP_Mask) {
			int result = PInvoke.getIPMask(_handle, IP_Mask);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getMACAddress(StringBuilder MAC_Address) {
			// Only a getter exists for this value, so it is read but never written through this
			// class.
			int result = PInvoke.getMACAddress(_handle, MAC_Address);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setDHCP(string DHCP) {
			// DHCP travels as text, unlike the LAN flags further down, which are Booleans sent as
			// 0 or 1. getDHCP returns it through a buffer the same way.
			int result = PInvoke.setDHCP(_handle, DHCP);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getDHCP(StringBuilder DHCP) {
			int result = PInvoke.getDHCP(_handle, DHCP);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setHostname(string Hostname) {
			int result = PInvoke.setHostname(_handle, Hostname);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getHostname(StringBuilder Hostname) {
			int result = PInvoke.getHostname(_handle, Hostname);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setWebPort(UInt32 Port) {
			// Ports are UInt32, so values above the 16-bit port range are not rejected here; the
			// native status is the only check.
			int result = PInvoke.setWebPort(_handle, Port);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getWebPort(out UInt32 Port) {
			int result = PInvoke.getWebPort(_handle, out Port);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setEncryption(string Old_Password, string New_Password, Boolean Encryption) {
			// Both passwords are passed as plain ANSI strings. The flag is sent as 1 for true and
			// 0 for false.
			int result = PInvoke.setEncryption(_handle, Old_Password, New_Password, Convert.ToUInt16(Encryption));
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getEncryption(StringBuilder Password, out Boolean Encryption) {
			UInt16 _Encryption;
			// Password is a caller-allocated buffer that the native side fills, and the flag
			// arrives as a UInt16.
			int result = PInvoke.getEncryption(_handle, Password, out _Encryption);
			// Any nonzero value counts as enabled.
			Encryption = Convert.ToBoolean(_Encryption);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setSCPIPort(UInt32 Port) {
			// Same UInt32 handling as the web port: the value passes through with no range check.
			int result = PInvoke.setSCPIPort(_handle, Port);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getSCPIPort(out UInt32 Port) {
			int result = PInvoke.getSCPIPort(_handle, out Port);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setDFUPort(UInt32 Port) {
			// The value passes through unchanged, in the same way as the other two port setters.
			int result = PInvoke.setDFUPort(_handle, Port);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getDFUPort(out UInt32 Port) {
			int result = PInvoke.getDFUPort(_handle, out Port);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setLANPropagation(Boolean Enable) {
			// Convert.ToUInt16(true) gives 1 and false gives 0, matching the UInt16 the import
			// expects.
			int result = PInvoke.setLANPropagation(_handle, Convert.ToUInt16(Enable));
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getLANPropagation(out Boolean Enable) {
			UInt16 _Enable;
			int result = PInvoke.getLANPropagation(_handle, out _Enable);
			// Converted before the status check, as in getRsrcInfo; a thrown exception still hides
			// the value.
			Enable = Convert.ToBoolean(_Enable);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setEnableNetSearch(Boolean Enable) {
			// Uses the same 0 or 1 encoding as setLANPropagation.
			int result = PInvoke.setEnableNetSearch(_handle, Convert.ToUInt16(Enable));
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getEnableNetSearch(out Boolean Enable) {
			UInt16 _Enable;
			int result = PInvoke.getEnableNetSearch(_handle, out _Enable);
			Enable = Convert.ToBoolean(_Enable);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setNetSearchMask(string Net_mask) {
			// The mask is text with no getter here, so it cannot be read back through this class.
			int result = PInvoke.setNetSearchMask(_handle, Net_mask);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setUnit(byte Unit) {
			// The unit is a raw byte code passed unchanged; no enumeration limits it on this side.
			int result = PInvoke.setUnit(_handle, Unit);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getUnit(out byte Unit) {
			int result = PInvoke.getUnit(_handle, out Unit);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setMode(UInt16 Mode) {
			// Mode is a raw UInt16 code forwarded as is.
			int result = PInvoke.setMode(_handle, Mode);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getMode(out UInt16 Mode) {
			int result = PInvoke.getMode(_handle, out Mode);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setReferenceSource(byte Souce) {
			// The source is a raw byte code, read back by getReferenceSource in the same form.
			int result = PInvoke.setReferenceSource(_handle, Souce);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getReferenceSource(out byte Source) {
			int result = PInvoke.getReferenceSource(_handle, out Source);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setReferenceWavelength(double Wavelength) {
			// Wavelength is a double sent without range or unit conversion here.
			int result = PInvoke.setReferenceWavelength(_handle, Wavelength);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getReferenceWavelength(out double Wavelength) {
			int result = PInvoke.getReferenceWavelength(_handle, out Wavelength);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setAnalogOutputState(byte State) {
			// State is a raw byte, not a Boolean, so values other than 0 and 1 are passed through
			// too.
			int result = PInvoke.setAnalogOutputState(_handle, State);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getAnalogOutputState(out byte State) {
			int result = PInvoke.getAnalogOutputState(_handle, out State);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setAnalogOutputSlope(double Slope) {
			// Slope and center are doubles forwarded unchanged; this class keeps no copy of them.
			int result = PInvoke.setAnalogOutputSlope(_handle, Slope);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getAnalogOutputSlope(out double Slope) {
			int result = PInvoke.getAnalogOutputSlope(_handle, out Slope);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int setAnalogOutputCenter(double Center) {
			int result = PInvoke.setAnalogOutputCenter(_handle, Center);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getAnalogOutputCenter(out double Center) {
			int result = PInvoke.getAnalogOutputCenter(_handle, out Center);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int startWavelengthCalibration(double wavelength) {
			// Only forwards the start request. The wrapper neither waits nor polls, so any
			// follow-up state has to be read with later calls.
			int result = PInvoke.startWavelengthCalibration(_handle, wavelength);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getCalibrationState(out Int16 statuscode) {
			// statuscode is a raw Int16 returned without interpretation. A nonnegative result only
			// means the query itself succeeded.
			int result = PInvoke.getCalibrationState(_handle, out statuscode);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getCalibrationTimestamp(out long timestamp) {
			// timestamp is a 64-bit value written by the native side, with no conversion to a date
			// here.
			int result = PInvoke.getCalibrationTimestamp(_handle, out timestamp);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getCalibrationWavelength(out double wavelength) {
			int result = PInvoke.getCalibrationWavelength(_handle, out wavelength);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int getApplicationError(out Int16 Error_Code) {
			// Error_Code is separate from the returned status. The status tells whether the query
			// worked; Error_Code is whatever value the native side writes.
			int result = PInvoke.getApplicationError(_handle, out Error_Code);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int measWavelength(out double Wavelength, out UInt32 Significant_Figures) {
			// Wavelength and Significant_Figures are both filled by this one native call.
			int result = PInvoke.measWavelength(_handle, out Wavelength, out Significant_Figures);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int measPower(out double Power) {
			// Power is returned exactly as the native side reports it, with no unit conversion
			// here.
			int result = PInvoke.measPower(_handle, out Power);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int measCoherenceLength(out double Coherence_Length) {
			// Like the other meas calls, this makes one native call per invocation, and no value
			// is cached.
			int result = PInvoke.measCoherenceLength(_handle, out Coherence_Length);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int measOpticalPathDifference(out double Opd) {
			int result = PInvoke.measOpticalPathDifference(_handle, out Opd);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int measReferenceSignal(out double Signal) {
			int result = PInvoke.measReferenceSignal(_handle, out Signal);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int error_query(out Int32 Error_Code, StringBuilder Error_Message) {
			// Asks the native side for an error code and message. This is separate from
			// error_message, which ThrowError uses only to translate a known code. Its own status
			// still goes through TestForError.
			int result = PInvoke.error_query(_handle, out Error_Code, Error_Message);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int revision_query(StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision) {
			// Both revision buffers must be allocated by the caller, with enough capacity, before
			// the call.
			int result = PInvoke.revision_query(_handle, Instrument_Driver_Revision, Firmware_Revision);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int identificationQuery(StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision) {
			// Four caller-sized buffers are filled in one call; an undersized one can hold only as
			// much text as its capacity allows.
			int result = PInvoke.identificationQuery(_handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int writeRaw(string Command) {
			// Command is sent as given; no terminator or formatting is added here.
			int result = PInvoke.writeRaw(_handle, Command);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		public int readRaw(StringBuilder Buffer, uint Size, out uint Return_Count) {
			// Size is passed alongside Buffer as its length, so it should not exceed
			// Buffer.Capacity. Return_Count reports how much the native side wrote.
			int result = PInvoke.readRaw(_handle, Buffer, Size, out Return_Count);
			PInvoke.TestForError(_handle, result);
			return result;
		}

		#region IDisposable Methods

		public void Dispose() {
			// Closes the session if it is still open. A second call finds _disposed true and does
			// nothing further.
			Dispose(true);
			// Stops the finalizer from running Dispose(false) again after the session is already
			// closed.
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			if (!_disposed) {
				// The status returned by close is ignored, so a failing close neither throws nor
				// leaves the object marked open.
				PInvoke.close(_handle);
				// Later wrapper calls pass a zero pointer rather than the closed handle value.
				_handle = new HandleRef(null, IntPtr.Zero);
			}
			// Set unconditionally, so Dispose and the finalizer each close the session at most
			// once between them.
			_disposed = true;
		}

		#endregion

		/// <summary>
		/// Holds the extern declarations. Each maps a managed name to a prefixed entry point in the
		/// native library, using stdcall and the default ANSI string marshaling.
		/// </summary>
		private class PInvoke {
			/// <summary>
			/// init is the only import without a HandleRef, since it produces the handle instead of
			/// using one.
			/// </summary>
			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_init", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 init(string Resource_Name, UInt16 ID_Query, UInt16 Reset_Device, out IntPtr Instrument_Handle);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_findRsrc", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 findRsrc(HandleRef Instrument_Handle, out UInt32 Resource_Count);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getRsrcName", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getRsrcName(HandleRef Instrument_Handle, UInt32 Index, StringBuilder Resource_Name);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getRsrcInfo", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getRsrcInfo(HandleRef Instrument_Handle, UInt32 Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out UInt16 Resource_Available);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_writeRegister", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 writeRegister(HandleRef Instrument_Handle, Int16 Register_ID, Int16 Value);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_readRegister", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 readRegister(HandleRef Instrument_Handle, Int16 Register_ID, out Int16 Value);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_presetRegister", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 presetRegister(HandleRef Instrument_Handle);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setTime", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setTime(HandleRef Instrument_Handle, Int16 Year, Int16 Month, Int16 Day, Int16 Hour, Int16 Minute, Int16 Second);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getTime", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getTime(HandleRef Instrument_Handle, out Int16 Year, out Int16 Month, out Int16 Day, out Int16 Hour, out Int16 Minute, out Int16 Second);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setDispBrightness", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setDispBrightness(HandleRef Instrument_Handle, double Brightness);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getDispBrightness", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getDispBrightness(HandleRef Instrument_Handle, out double Brightness);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setIPAddress", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setIPAddress(HandleRef Instrument_Handle, string IP_Address);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getIPAddress", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getIPAddress(HandleRef Instrument_Handle, StringBuilder IP_Address);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setIPMask", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setIPMask(HandleRef Instrument_Handle, string IP_Mask);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getIPMask", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getIPMask(HandleRef Instrument_Handle, StringBuilder IP_Mask);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getMACAddress", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getMACAddress(HandleRef Instrument_Handle, StringBuilder MAC_Address);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setDHCP", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setDHCP(HandleRef Instrument_Handle, string DHCP);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getDHCP", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getDHCP(HandleRef Instrument_Handle, StringBuilder DHCP);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setHostname", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setHostname(HandleRef Instrument_Handle, string Hostname);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getHostname", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getHostname(HandleRef Instrument_Handle, StringBuilder Hostname);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setWebPort", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setWebPort(HandleRef Instrument_Handle, UInt32 Port);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getWebPort", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getWebPort(HandleRef Instrument_Handle, out UInt32 Port);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setEncryption", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setEncryption(HandleRef Instrument_Handle, string Old_Password, string New_Password, UInt16 Encryption);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getEncryption", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getEncryption(HandleRef Instrument_Handle, StringBuilder Password, out UInt16 Encryption);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setSCPIPort", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setSCPIPort(HandleRef Instrument_Handle, UInt32 Port);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getSCPIPort", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getSCPIPort(HandleRef Instrument_Handle, out UInt32 Port);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setDFUPort", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setDFUPort(HandleRef Instrument_Handle, UInt32 Port);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getDFUPort", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getDFUPort(HandleRef Instrument_Handle, out UInt32 Port);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setLANPropagation", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setLANPropagation(HandleRef Instrument_Handle, UInt16 Enable);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getLANPropagation", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getLANPropagation(HandleRef Instrument_Handle, out UInt16 Enable);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setEnableNetSearch", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setEnableNetSearch(HandleRef Instrument_Handle, UInt16 Enable);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getEnableNetSearch", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getEnableNetSearch(HandleRef Instrument_Handle, out UInt16 Enable);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setNetSearchMask", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setNetSearchMask(HandleRef Instrument_Handle, string Net_mask);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setUnit", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setUnit(HandleRef Instrument_Handle, byte Unit);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getUnit", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getUnit(HandleRef Instrument_Handle, out byte Unit);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setMode", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setMode(HandleRef Instrument_Handle, UInt16 Mode);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getMode", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getMode(HandleRef Instrument_Handle, out UInt16 Mode);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setReferenceSource", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setReferenceSource(HandleRef Instrument_Handle, byte Souce);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getReferenceSource", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getReferenceSource(HandleRef Instrument_Handle, out byte Source);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setReferenceWavelength", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setReferenceWavelength(HandleRef Instrument_Handle, double Wavelength);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getReferenceWavelength", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getReferenceWavelength(HandleRef Instrument_Handle, out double Wavelength);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setAnalogOutputState", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setAnalogOutputState(HandleRef Instrument_Handle, byte State);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getAnalogOutputState", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getAnalogOutputState(HandleRef Instrument_Handle, out byte State);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setAnalogOutputSlope(HandleRef Instrument_Handle, double Slope);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getAnalogOutputSlope(HandleRef Instrument_Handle, out double Slope);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_setAnalogOutputCenter", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 setAnalogOutputCenter(HandleRef Instrument_Handle, double Center);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getAnalogOutputCenter", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getAnalogOutputCenter(HandleRef Instrument_Handle, out double Center);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_startWavelengthCalibration", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 startWavelengthCalibration(HandleRef Instrument_Handle, double wavelength);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getCalibrationState", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getCalibrationState(HandleRef Instrument_Handle, out short statusCode);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getCalibrationTimestamp", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getCalibrationTimestamp(HandleRef Instrument_Handle, out long timestamp);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getCalibrationWavelength", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getCalibrationWavelength(HandleRef Instrument_Handle, out double wavelength);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_getApplicationError", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 getApplicationError(HandleRef Instrument_Handle, out Int16 errorCode);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_measWavelength", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 measWavelength(HandleRef Instrument_Handle, out double Wavelength, out UInt32 Significant_Figures);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_measPower", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 measPower(HandleRef Instrument_Handle, out double Power);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_measReferenceSignal", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 measReferenceSignal(HandleRef Instrument_Handle, out double Signal);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_measCoherenceLength", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 measCoherenceLength(HandleRef Instrument_Handle, out double Coherence_Length);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_measOpticalPathDifference", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 measOpticalPathDifference(HandleRef Instrument_Handle, out double Opd);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_error_query", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 error_query(HandleRef Instrument_Handle, out Int32 Error_Code, StringBuilder Error_Message);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_revision_query", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 revision_query(HandleRef Instrument_Handle, StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_identificationQuery", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 identificationQuery(HandleRef Instrument_Handle, StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_writeRaw", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 writeRaw(HandleRef Instrument_Handle, string Command);

			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_readRaw", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 readRaw(HandleRef Instrument_Handle, StringBuilder Buffer, uint Size, out uint Return_Count);

			/// <summary>
			/// Called only from Dispose(bool).
			/// </summary>
			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_close", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 close(HandleRef Instrument_Handle);

			/// <summary>
			/// Used only by ThrowError, to turn a status code into text written into a buffer that
			/// ThrowError sizes.
			/// </summary>
			[DllImport("TLWAVE_64.dll", EntryPoint = "TLWAVE_error_message", CallingConvention = CallingConvention.StdCall)]
			public static extern Int32 error_message(HandleRef Instrument_Handle, Int32 Error_Code, StringBuilder Error_Message_2);

			/// <summary>
			/// Status below zero throws; zero or a positive value is returned. For example, -1
			/// throws, 0 returns 0 and 5 returns 5.
			/// </summary>
			public static Int32 TestForError(HandleRef handle, Int32 status) {
				if (status < 0) {
					ThrowError(handle, status);
				}
				return status;
			}

			/// <summary>
			/// Always throws, so it never returns its Int32. The ExternalException carries the
			/// original status as its ErrorCode.
			/// </summary>
			public static Int32 ThrowError(HandleRef handle, Int32 code) {
				// The message buffer gets a capacity of 256 characters, and that capacity is the
				// most text error_message can place in it.
				StringBuilder message = new StringBuilder(256);
				// The status of error_message is ignored, so a failed lookup still throws, with
				// whatever text the buffer ends up holding.
				error_message(handle, code, message);
				throw new ExternalException(message.ToString(), code);
			}
		}
	}
}
