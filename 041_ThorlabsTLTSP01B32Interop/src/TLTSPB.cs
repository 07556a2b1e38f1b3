/*
 * Wraps the functions of the native TLTSPB_32 library behind one class, where each instance holds
 * one instrument session handle. A constructor either opens a session through TLTSPB_init or takes
 * over a handle that is already open. Each public method passes the stored handle and its
 * arguments to the matching native function, converts ushort flags to and from bool where needed,
 * and sends the returned status through TestForError. TestForError throws an ExternalException for
 * negative codes and returns any other status unchanged. Dispose, or the finalizer if Dispose was
 * never called, closes the session once and then clears the handle.
 */
namespace Thorlabs.TLTSP01B_32.Interop {
	using System;
	using System.Runtime.InteropServices;
	using System.Text;


	public class TLTSPB : IDisposable {
		/// <summary>
		/// Holds the stdcall entry points, each returning an int status, plus the two helpers that
		/// turn a negative status into an exception. Strings and StringBuilders are marshaled with
		/// the DllImport default ANSI character set, and the native side writes into a buffer sized
		/// from each builder's capacity.
		/// </summary>
		private class PInvoke {
			/// <summary>
			/// The DLL is located and loaded on the first call into it, so a missing library shows
			/// up as an exception from whichever method runs first, usually the constructor.
			/// </summary>
			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_init (
				string Resource_Name,
				UInt16 ID_Query,
				UInt16 Reset_Device,
				out IntPtr Instrument_Handle );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_findRsrc (
				HandleRef Instrument_Handle,
				out uint Device_Count );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getRsrcName (
				HandleRef Instrument_Handle,
				UInt32 Device_Index,
				StringBuilder Resource_Name );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getRsrcInfo (
				HandleRef Instrument_Handle,
				UInt32 Device_Index,
				StringBuilder Model_Name,
				StringBuilder Serial_Number,
				StringBuilder Manufacturer_Name,
				out UInt16 Resource_in_use );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_setTempSensOffset (
				HandleRef Instrument_Handle,
				UInt16 Channel,
				double Temperature_Offset );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getTempSensOffset (
				HandleRef Instrument_Handle,
				UInt16 Channel,
				Int16 Attribute,
				out double Temperature_Offset );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_setThermistorExpParams (
				HandleRef Instrument_Handle,
				UInt16 Channel,
				double R0_value,
				double T0_value,
				double Beta_value );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getThermistorExpParams (
				HandleRef Instrument_Handle,
				UInt16 Channel,
				Int16 Attribute,
				out double R0_Value,
				out double T0_Value,
				out double Beta_Value );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_setHumSensOffset (
				HandleRef Instrument_Handle,
				double Humidity_Offset );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getHumSensOffset (
				HandleRef Instrument_Handle,
				Int16 Attribute,
				out double Humidity_Offset );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getTemperatureData (
				HandleRef Instrument_Handle,
				UInt16 Channel,
				Int16 Attribute,
				out double Temperature_Value );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getHumidityData (
				HandleRef Instrument_Handle,
				Int16 Attribute,
				out double Humidity_Value );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getThermRes (
				HandleRef Instrument_Handle,
				UInt16 Channel,
				Int16 Attribute,
				out double Resistance_in_Ohm );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_enableHeater (
				HandleRef Instrument_Handle,
				UInt16 Heater_Enable );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_isHeaterEnabled (
				HandleRef Instrument_Handle,
				out UInt16 Heater_Enable );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_setServiceMode (
				HandleRef Instrument_Handle,
				string Password );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_isServiceMode (
				HandleRef Instrument_Handle,
				out UInt16 Service_Mode_Active );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_setProductionDate (
				HandleRef Instrument_Handle,
				string Production_Date);

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_setDeviceName (
				HandleRef Instrument_Handle,
				string Device_Name);

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_setSerialNr (
				HandleRef Instrument_Handle,
				string SerialNr);

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_setExtRefVoltage (
				HandleRef Instrument_Handle,
				double Reference_Voltage );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getExtRefVoltage (
				HandleRef Instrument_Handle,
				out double Reference_Voltage );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_setExtSerResist (
				HandleRef Instrument_Handle,
				double Serial_Resistance );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getExtSerResist (
				HandleRef Instrument_Handle,
				out double Serial_Resistance );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_measTemperature (
				HandleRef Instrument_Handle,
				UInt16 Channel,
				out double Temperature );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_measHumidity (
				HandleRef Instrument_Handle,
				out double Humidity );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_identificationQuery (
				HandleRef Instrument_Handle,
				StringBuilder Manufacturer_Name,
				StringBuilder Device_Name,
				StringBuilder Serial_Number,
				StringBuilder Firmware_Revision );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_calibrationMessage (
				HandleRef Instrument_Handle,
				StringBuilder Message );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_getProductionDate (
				HandleRef Instrument_Handle,
				StringBuilder Production_Date);

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_reset (
				HandleRef Instrument_Handle );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_selfTest (
				HandleRef Instrument_Handle,
				out Int16 Self_Test_Result,
				StringBuilder Description );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_errorQuery (
				HandleRef Instrument_Handle,
				out Int32 Error_Number,
				StringBuilder Error_Message );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_revisionQuery (
				HandleRef Instrument_Handle,
				StringBuilder Instrument_Driver_Revision,
				StringBuilder Firmware_Revision );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_close (
				HandleRef Instrument_Handle );

			[DllImport("TLTSPB_32.dll",CallingConvention=CallingConvention.StdCall)]
			public static extern int TLTSPB_errorMessage (
				HandleRef Instrument_Handle,
				int Status_Code,
				StringBuilder Description  );

			/// <summary>
			/// Zero and positive statuses pass through unchanged, so callers can still inspect
			/// them; for example, 0 returns 0, while -5 never returns because ThrowError throws.
			/// </summary>
			public static int TestForError (HandleRef handle, int status) {
				if (status<0) {
					ThrowError(handle, status);
				}

				return status;
			}

			/// <summary>
			/// Declared to return int only so it can sit where a value is expected; it always
			/// throws and never returns.
			/// </summary>
			public static int ThrowError (HandleRef handle, int code) {
				// The message text must fit in 256 characters, since that capacity is the size of
				// the buffer handed to the native side.
				StringBuilder msg=new StringBuilder(256);
				
				// The status of this lookup is not examined, so the exception carries whatever
				// text ends up in the buffer.
				TLTSPB_errorMessage(handle, code, msg);
				// The failing status becomes ExternalException.ErrorCode, so callers can branch on
				// the numeric code as well as the message.
				throw new ExternalException(msg.ToString(),code);
			}
		}

		/// <summary>
		/// Runs only when Dispose was never called, because Dispose calls GC.SuppressFinalize; it
		/// then closes the native session through the same path.
		/// </summary>
		~TLTSPB () {
			// Do not re-create Dispose clean-up code here. 
			// Calling Dispose(false) is optimal in terms of 
			// readability and maintainability.
			Dispose(false);
		}

		/// <summary>
		/// Starts as true so that a failed TLTSPB_init leaves the object counted as disposed: when
		/// TestForError throws in the constructor, the finalizer later skips TLTSPB_close on a
		/// session that never opened.
		/// </summary>
		bool _disposed = true;

		/// <summary>
		/// HandleRef keeps this object reachable for the length of each native call, so the
		/// finalizer cannot close the session while a call is still using it.
		/// </summary>
		HandleRef _handle;
		/// <summary>
		/// Returns IntPtr.Zero once the object has been disposed, because Dispose replaces the
		/// handle.
		/// </summary>
		public IntPtr Handle { 
			get { 
				return _handle.Handle;
			}
		}
		
		/// <summary>
		/// Takes ownership of an existing session: Dispose and the finalizer will call TLTSPB_close
		/// on this handle, so it should not also be closed elsewhere.
		/// </summary>
		public TLTSPB (IntPtr Instrument_Handle ) {
			this._handle = new HandleRef(this, Instrument_Handle);
			this._disposed = false;
		}
		
		public TLTSPB (string Resource_Name, bool ID_Query, bool Reset_Device ) {
			IntPtr _Instrument_Handle;
			// Each bool is sent to the native side as 1 for true and 0 for false.
			int _retVal = PInvoke.TLTSPB_init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out _Instrument_Handle);
			// The handle is wrapped before the status check because ThrowError passes it to
			// TLTSPB_errorMessage to look up the failure text.
			this._handle = new HandleRef(this, _Instrument_Handle);
			PInvoke.TestForError(_handle, _retVal);
			// Reached only if init succeeded; from here on, disposal will close the session.
			this._disposed = false;
		}
		
		/// <summary>
		/// The returned count is meant to be used together with the Device_Index argument of
		/// getRsrcName and getRsrcInfo.
		/// </summary>
		public int findRsrc (out UInt32 Device_Count ) {
			int _retValue = PInvoke.TLTSPB_findRsrc(this._handle, out Device_Count);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// Resource_Name must be allocated by the caller with enough capacity; the native side
		/// fills it in place.
		/// </summary>
		public int getRsrcName (uint Device_Index, StringBuilder Resource_Name ) {
			int _retValue = PInvoke.TLTSPB_getRsrcName(this._handle, Device_Index, Resource_Name);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}

		public int getRsrcInfo (uint Device_Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer_Name, out bool Resource_in_use ) {
			ushort __Resource_in_use;

			int _retValue = PInvoke.TLTSPB_getRsrcInfo(this._handle, Device_Index, Model_Name, Serial_Number, Manufacturer_Name, out __Resource_in_use);
			// The flag is converted before the status check, so the out value is set even if the
			// call then throws; any nonzero value becomes true, and 0 becomes false.
			Resource_in_use = Convert.ToBoolean(__Resource_in_use);
			
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int setTempSensOffset (ushort Channel, double Temperature_Offset ) {
			int _retValue = PInvoke.TLTSPB_setTempSensOffset(this._handle, Channel, Temperature_Offset);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// Attribute picks which stored value to read, using one of the TltspAttr* constants;
		/// Channel takes one of the TltspTemperChannel* constants.
		/// </summary>
		public int getTempSensOffset (ushort Channel, short Attribute, out double Temperature_Offset ) {
			int _retValue = PInvoke.TLTSPB_getTempSensOffset(this._handle, Channel, Attribute, out Temperature_Offset);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// All three model parameters are sent in one call for the chosen channel.
		/// </summary>
		public int setThermistorExpParams (ushort Channel, double R0_value, double T0_value, double Beta_value ) {
			int _retValue = PInvoke.TLTSPB_setThermistorExpParams(this._handle, Channel, R0_value, T0_value, Beta_value);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}

		/// <summary>
		/// Reads all three parameters for the chosen channel in one call; Attribute works the same
		/// way as in getTempSensOffset.
		/// </summary>
		public int getThermistorExpParams (ushort Channel, short Attribute, out double R0_Value, out double T0_Value, out double Beta_Value ) {
			int _retValue = PInvoke.TLTSPB_getThermistorExpParams(this._handle, Channel, Attribute, out R0_Value, out T0_Value, out Beta_Value);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// Takes no channel argument, unlike the temperature offset methods.
		/// </summary>
		public int setHumSensOffset (double Humidity_Offset ) {
			int _retValue = PInvoke.TLTSPB_setHumSensOffset(this._handle, Humidity_Offset);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}

		public int getHumSensOffset (short Attribute, out double Humidity_Offset ) {
			int _retValue = PInvoke.TLTSPB_getHumSensOffset(this._handle, Attribute, out Humidity_Offset);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// Calls a different native function from measTemperature and takes an Attribute selector,
		/// which measTemperature does not.
		/// </summary>
		public int getTemperatureData (ushort Channel, short Attribute, out double Temperature_Value ) {
			int _retValue = PInvoke.TLTSPB_getTemperatureData(this._handle, Channel, Attribute, out Temperature_Value);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int getHumidityData (short Attribute, out double Humidity_Value ) {
			int _retValue = PInvoke.TLTSPB_getHumidityData(this._handle, Attribute, out Humidity_Value);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// Same Channel and Attribute pattern as getTemperatureData, but the value returned is a
		/// resistance.
		/// </summary>
		public int getThermRes (ushort Channel, short Attribute, out double Resistance_in_Ohm ) {
			int _retValue = PInvoke.TLTSPB_getThermRes(this._handle, Channel, Attribute, out Resistance_in_Ohm);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int enableHeater (bool Heater_Enable ) {
			// Passes 1 to switch the heater on and 0 to switch it off.
			int _retValue = PInvoke.TLTSPB_enableHeater(this._handle, Convert.ToUInt16(Heater_Enable));
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int isHeaterEnabled (out bool Heater_Enable ) {
			ushort __Heater_Enable;

			int _retValue = PInvoke.TLTSPB_isHeaterEnabled(this._handle, out __Heater_Enable);
			// Any nonzero state becomes true; as in getRsrcInfo, this is assigned before the
			// status check.
			Heater_Enable = Convert.ToBoolean(__Heater_Enable);
			
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// The password is marshaled as an ANSI string; a rejected password surfaces only as a
		/// negative status, which becomes an exception.
		/// </summary>
		public int setServiceMode (string Password ) {
			int _retValue = PInvoke.TLTSPB_setServiceMode(this._handle, Password);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}

		public int isServiceMode (out bool Service_Mode_Active ) {
			ushort __Service_Mode_Active;

			int _retValue = PInvoke.TLTSPB_isServiceMode(this._handle, out __Service_Mode_Active);
			// Converted the same way as the heater flag, with nonzero meaning active.
			Service_Mode_Active = Convert.ToBoolean(__Service_Mode_Active);
			
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// The date text is passed through as given, with no formatting or checking on this side.
		/// </summary>
		public int setProductionDate (string Production_Date) {
			int _retValue = PInvoke.TLTSPB_setProductionDate(this._handle, Production_Date);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int setDeviceName (string Device_Name) {
			int _retValue = PInvoke.TLTSPB_setDeviceName(this._handle, Device_Name);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}

		public int setSerialNr (string SerialNr) {
			int _retValue = PInvoke.TLTSPB_setSerialNr(this._handle, SerialNr);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}

		public int setExtRefVoltage (double Reference_Voltage ) {
			int _retValue = PInvoke.TLTSPB_setExtRefVoltage(this._handle, Reference_Voltage);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int getExtRefVoltage (out double Reference_Voltage ) {
			int _retValue = PInvoke.TLTSPB_getExtRefVoltage(this._handle, out Reference_Voltage);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int setExtSerResist (double Serial_Resistance ) {
			int _retValue = PInvoke.TLTSPB_setExtSerResist(this._handle, Serial_Resistance);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int getExtSerResist (out double Serial_Resistance ) {
			int _retValue = PInvoke.TLTSPB_getExtSerResist(this._handle, out Serial_Resistance);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// Takes no Attribute argument, unlike getTemperatureData.
		/// </summary>
		public int measTemperature (ushort Channel, out double Temperature ) {
			int _retValue = PInvoke.TLTSPB_measTemperature(this._handle, Channel, out Temperature);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int measHumidity (out double Humidity ) {
			int _retValue = PInvoke.TLTSPB_measHumidity(this._handle, out Humidity);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// Each of the four buffers is filled in place and must be allocated by the caller with
		/// enough capacity.
		/// </summary>
		public int identificationQuery (StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision ) {
			int _retValue = PInvoke.TLTSPB_identificationQuery(this._handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		
		public int calibrationMessage (StringBuilder Message ) {
			int _retValue = PInvoke.TLTSPB_calibrationMessage(this._handle, Message);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}

		public int getProductionDate (StringBuilder Production_Date) {
			int _retValue = PInvoke.TLTSPB_getProductionDate(this._handle, Production_Date);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int reset () {
			int _retValue = PInvoke.TLTSPB_reset(this._handle);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// Only a negative call status throws; a nonzero Self_Test_Result does not, so the caller
		/// must check it separately.
		/// </summary>
		public int selfTest (out Int16 Self_Test_Result, StringBuilder Description ) {
			int _retValue = PInvoke.TLTSPB_selfTest(this._handle, out Self_Test_Result, Description);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// A queued device error comes back through Error_Number and Error_Message without
		/// throwing; only a failure of the query call itself throws.
		/// </summary>
		public int errorQuery (out Int32 Error_Number, StringBuilder Error_Message ) {
			int _retValue = PInvoke.TLTSPB_errorQuery(this._handle, out Error_Number, Error_Message);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		public int revisionQuery (StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision ) {
			int _retValue = PInvoke.TLTSPB_revisionQuery(this._handle, Instrument_Driver_Revision, Firmware_Revision);
			PInvoke.TestForError(_handle, _retValue);
			return _retValue;
		}
		
		/// <summary>
		/// The finalizer is suppressed after the session is closed, so the same handle is never
		/// closed a second time by the finalizer.
		/// </summary>
		public void Dispose() {
			Dispose(true);	
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both paths do the same work, because the only resource held is the unmanaged session
		/// handle. A second call skips TLTSPB_close because _disposed is already true. The status
		/// returned by the close call is ignored, so disposal never throws from here.
		/// </summary>
		void Dispose(bool disposing) { 
			if (!this._disposed) {
				PInvoke.TLTSPB_close(this._handle);
				// After this, every wrapper method passes IntPtr.Zero to the native side.
				this._handle = new HandleRef(null,IntPtr.Zero);
			}
			this._disposed = true;
		}
	}
}
