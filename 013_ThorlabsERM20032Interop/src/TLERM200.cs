using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Thorlabs.ERM200_32.Interop
{

	/// <summary>
	/// This interfaces with the Energy Ratio Meter Module
	/// </summary>
	public class TLERM200 : IDisposable
	{

		#if !INTEROP_PINVOKE
		private class PInvoke
		{
			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_init", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int init( string Resource_Name, ushort ID_Query, ushort Reset_Device, out IntPtr Instrument_Handle);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_findRsrc", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int findRsrc( HandleRef Instrument_Handle, out uint Resource_Count);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getRsrcName", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getRsrcName( HandleRef Instrument_Handle, uint Index, StringBuilder Resource_Name);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getRsrcInfo", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getRsrcInfo( HandleRef Instrument_Handle, uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out ushort Device_Available);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_selfTest", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int selfTest( HandleRef Instrument_Handle, out short Self_Test_Result, StringBuilder Self_Test_Message);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_reset", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int reset( HandleRef Instrument_Handle);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_revisionQuery", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int revisionQuery( HandleRef Instrument_Handle, StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_errorQuery", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int errorQuery( HandleRef Instrument_Handle, out int Error_Code, StringBuilder Error_Message);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_identificationQuery", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int identificationQuery( HandleRef Instrument_Handle, StringBuilder Manufacturer_Name, StringBuilder Device_Name, 
				StringBuilder Serial_Number, StringBuilder Firmware_Revision);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getCalibrationMsg", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getCalibrationMsg( HandleRef Instrument_Handle, StringBuilder Message);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_writeRaw", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int writeRaw( HandleRef Instrument_Handle, string Command);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_readRaw", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int readRaw( HandleRef Instrument_Handle, StringBuilder Buffer, uint Buffer_Size, out uint Bytes_Read);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_writeRegister", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int writeRegister( HandleRef Instrument_Handle, short Register_ID, short Value);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_readRegister", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int readRegister( HandleRef Instrument_Handle, short Register_ID, out short Value);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_presetRegister", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int presetRegister( HandleRef Instrument_Handle);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getDisplayBrightness", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getDisplayBrightness( HandleRef Instrument_Handle, out double Brightness);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setDisplayBrightness", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setDisplayBrightness( HandleRef Instrument_Handle, double Brightness);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getWavelengthRange", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getWavelengthRange( HandleRef Instrument_Handle, out ushort MinWavelength, out ushort Max_Wavelength);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getWavelength", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getWavelength( HandleRef Instrument_Handle, out ushort Wavelength);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setWavelength", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setWavelength( HandleRef Instrument_Handle, ushort Wavelength);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getPowerUnit", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getPowerUnit( HandleRef Instrument_Handle, out uint Unit);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setPowerUnit", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setPowerUnit( HandleRef Instrument_Handle, uint Unit);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getAveragingRange", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getAveragingRange( HandleRef Instrument_Handle, out uint Min_Averaging, out uint Max_Averaging);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getAveraging", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getAveraging( HandleRef Instrument_Handle, out uint Averaging);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setAveraging", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setAveraging( HandleRef Instrument_Handle, uint Averaging);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_resetMinMaxMeasurement", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int resetMinMaxMeasurement( HandleRef Instrument_Handle);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getMeasurement", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getMeasurement( HandleRef Instrument_Handle, out double ER, out double Phi);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getMeasurementMin", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getMeasurementMin( HandleRef Instrument_Handle, out double ER, out double Phi);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getMeasurementMax", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getMeasurementMax( HandleRef Instrument_Handle, out double ER, out double Phi);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getPower", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getPower( HandleRef Instrument_Handle, out double Power);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getEncoderVelocity", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getEncoderVelocity( HandleRef Instrument_Handle, out int Speed);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_set_service_mode", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int set_service_mode( HandleRef Instrument_Handle, string Password);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setServiceModeState", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setServiceModeState( HandleRef Instrument_Handle, ushort State);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getServiceModeState", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getServiceModeState( HandleRef Instrument_Handle, out ushort State);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_set_instrument_name", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int set_instrument_name( HandleRef Instrument_Handle, string Instrument_Name);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_set_serial_number", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int set_serial_number( HandleRef Instrument_Handle, string Serial_Number);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getCalibrationDate", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getCalibrationDate( HandleRef Instrument_Handle, StringBuilder Calibration_Date);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setCalibrationDate", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setCalibrationDate( HandleRef Instrument_Handle, string Calibration_Date);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getMeasurementRawData", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getMeasurementRawData( HandleRef Instrument_Handle, [In, Out] short[] Measurement_Data);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getHalfRotationER", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getHalfRotationER( HandleRef Instrument_Handle, out double ER_1, out double ER_2);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getIntensityRange", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getIntensityRange( HandleRef Instrument_Handle, out ushort Min_Intensity_1, out ushort Min_Intensity_2, out ushort Max_Intensity_1, out ushort Max_Intensity_2);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getMotorRegister", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getMotorRegister( HandleRef Instrument_Handle, ushort Register_Index, out byte Register_Value);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setMotorRegister", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setMotorRegister( HandleRef Instrument_Handle, ushort Register_Index, byte Register_Value);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getMotorVelocity", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getMotorVelocity( HandleRef Instrument_Handle, out double Velocity);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setMotorVelocity", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setMotorVelocity( HandleRef Instrument_Handle, double Velocity);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getKeyAngleOffset", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getKeyAngleOffset( HandleRef Instrument_Handle, out double Angle_Offset);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setKeyAngleOffset", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setKeyAngleOffset( HandleRef Instrument_Handle, double Angle_Offset);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getPowerSlope", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getPowerSlope( HandleRef Instrument_Handle, out double Power_Slope);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setPowerSlope", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setPowerSlope( HandleRef Instrument_Handle, double Power_Slope);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getPowerInterception", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getPowerInterception( HandleRef Instrument_Handle, out double Power_Interception);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setPowerInterception", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setPowerInterception( HandleRef Instrument_Handle, double Power_Interception);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getWavelengthAdjustment", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getWavelengthAdjustment( HandleRef Instrument_Handle, out uint Wavelength, out uint Min_Wavelength, out uint Max_Wavelength, out uint Step);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setWavelengthAdjustment", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setWavelengthAdjustment( HandleRef Instrument_Handle, uint Wavelength, uint Min_Wavelength, uint Max_Wavelength, uint Step);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getResponsitivityCurve", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getResponsitivityCurve( HandleRef Instrument_Handle, out ushort Data_Point_Count, [In, Out] double[] Data_Points);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setResponsitivityCurve", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setResponsitivityCurve( HandleRef Instrument_Handle, ushort Data_Point_Counts, double[] Data_Points);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getDarkLevelDigits", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getDarkLevelDigits( HandleRef Instrument_Handle, out uint Darklevel);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setDarkLevelDigits", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setDarkLevelDigits( HandleRef Instrument_Handle, uint Dark_Level);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getDACMaxERValue", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getDACMaxERValue( HandleRef Instrument_Handle, out double ER);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setDACMaxERValue", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setDACMaxERValue( HandleRef Instrument_Handle, double ER);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getPowerLimits", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getPowerLimits( HandleRef Instrument_Handle, out double Power_Min, out double Power_Max);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_setPowerLimits", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int setPowerLimits( HandleRef Instrument_Handle, double Power_Min, double Power_Max);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getHWRevision", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getHWRevision(HandleRef Instrument_Handle, StringBuilder Revision);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getUUID", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getUUID( HandleRef Instrument_Handle, StringBuilder UUID);

			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_getBuildDate", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int getBuildDate(HandleRef Instrument_Handle, StringBuilder Build_Date);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_reboot", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int reboot( HandleRef Instrument_Handle);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_close", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int close( HandleRef Instrument_Handle);


			[DllImport( "TLERM200_32.dll", EntryPoint="TLERM200_errorMessage", CallingConvention=CallingConvention.StdCall ) ]
			public static extern int errorMessage( HandleRef Instrument_Handle, int Error_Code, StringBuilder Error_Message);


			public static int TestForError( HandleRef handle, int status )
			{
				if ( status < 0 ) 
				{
					ThrowError( handle, status );
				}
				return status;
			}

			public static int ThrowError( HandleRef handle, int code )
			{
				StringBuilder message = new StringBuilder( 256 );
				errorMessage( handle, code, message );
				throw new System.Runtime.InteropServices.ExternalException( message.ToString(), code );
			}

		}
		#endif




		private HandleRef _handle;

		/// <summary>
		/// the destructor
		/// </summary>
		~TLERM200()
		{
			Dispose( false );
		}

		private bool _disposed = true;

		/// <summary>
		/// the constructor. It requires a handle to a previously instantiated object
		/// </summary>
		public TLERM200 (IntPtr Instrument_Handle)
		{
			_handle = new HandleRef(this, Instrument_Handle);
			_disposed = false;
		}

		/// <summary>
		/// the constructor. It opens a session to the instrument given by the resource name
		/// </summary>
		public TLERM200 (string Resource_Name, bool ID_Query, bool Reset_Device)
		{
			#if INTEROP_PINVOKE
			IntPtr _newHandle;
			int _result =
				 PInvoke.init( Resource_Name, System.Convert.ToUInt16( ID_Query ), System.Convert.ToUInt16( Reset_Device ), out _newHandle );
			_handle = new HandleRef( this, _newHandle );
			PInvoke.TestForError( _handle, _result );
			#else
			IntPtr _newHandle;
			int _result =
				 PInvoke.init( Resource_Name, System.Convert.ToUInt16( ID_Query ), System.Convert.ToUInt16( Reset_Device ), out _newHandle );
			_handle = new HandleRef(this, _newHandle);
			PInvoke.TestForError( _handle, _result );
			#endif
			_disposed = false;
		}


		/// <summary>
		/// returns the handle only if the object is still there
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return _handle.Handle;
			}
		}

		/// <summary>
		/// This function can be used to search for instruments connected to the system. It returns the amount of found instruments. With one instrument connected it will return "1".
		/// </summary>
		public int findRsrc(out uint Resource_Count)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.findRsrc( _handle, out Resource_Count );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.findRsrc( _handle, out Resource_Count );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the resource descriptor for the instrument Index. E.g."USB0::0x1313::0x6000::SERIAL"
		/// </summary>
		public int getRsrcName(uint Index, StringBuilder Resource_Name)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getRsrcName( _handle, Index, Resource_Name );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getRsrcName( _handle, Index, Resource_Name );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns various information about the device which was found by the function "TLERM200_findRsrc"
		/// </summary>
		public int getRsrcInfo(uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out bool Device_Available)
		{
			#if INTEROP_PINVOKE
			ushort _Device_Available;
			int _result =
				 PInvoke.getRsrcInfo( _handle, Index, Model_Name, Serial_Number, Manufacturer, out _Device_Available );
			Device_Available = System.Convert.ToBoolean( _Device_Available );
			PInvoke.TestForError( _handle, _result );
			#else
			ushort _Device_Available;
			int _result =
				 PInvoke.getRsrcInfo( _handle, Index, Model_Name, Serial_Number, Manufacturer, out _Device_Available );
			Device_Available = System.Convert.ToBoolean( _Device_Available );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function can be used to perform a selftest of the device.
		/// </summary>
		public int selfTest(out short Self_Test_Result, StringBuilder Self_Test_Message)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.selfTest( _handle, out Self_Test_Result, Self_Test_Message );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.selfTest( _handle, out Self_Test_Result, Self_Test_Message );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function restores the instrument to a pre-defined state.
		/// </summary>
		public int reset()
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.reset( _handle );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.reset( _handle );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function retrieves the revision number of the instrument driver and returns the revision numbers of the instrument driver and firmware.
		/// </summary>
		public int revisionQuery(StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.revisionQuery( _handle, Instrument_Driver_Revision, Firmware_Revision );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.revisionQuery( _handle, Instrument_Driver_Revision, Firmware_Revision );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns exact numeric error code and its corresponding error message in string format.
		/// </summary>
		public int errorQuery(out int Error_Code, StringBuilder Error_Message)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.errorQuery( _handle, out Error_Code, Error_Message );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.errorQuery( _handle, out Error_Code, Error_Message );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns identification information about the device.
		/// </summary>
		public int identificationQuery(StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.identificationQuery( _handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.identificationQuery( _handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns eventual calibration user comments in the EEPROM
		/// </summary>
		public int getCalibrationMsg(StringBuilder Message)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getCalibrationMsg( _handle, Message );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getCalibrationMsg( _handle, Message );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function writes a raw command (one line) to the slave.
		/// </summary>
		public int writeRaw(string Command)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.writeRaw( _handle, Command );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.writeRaw( _handle, Command );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function receives a raw answer (one line) from the slave. Make sure that you have allocated enough memory in the buffer
		/// </summary>
		public int readRaw(StringBuilder Buffer, uint Buffer_Size, out uint Bytes_Read)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.readRaw( _handle, Buffer, Buffer_Size, out Bytes_Read );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.readRaw( _handle, Buffer, Buffer_Size, out Bytes_Read );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function writes a value to a register of the slave.
		/// </summary>
		public int writeRegister(short Register_ID, short Value)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.writeRegister( _handle, Register_ID, Value );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.writeRegister( _handle, Register_ID, Value );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function reads back the value from a register of the slave.
		/// </summary>
		public int readRegister(short Register_ID, out short Value)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.readRegister( _handle, Register_ID, out Value );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.readRegister( _handle, Register_ID, out Value );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function resets all register to default values.
		/// </summary>
		public int presetRegister()
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.presetRegister( _handle );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.presetRegister( _handle );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the current display brightness.
		/// </summary>
		public int getDisplayBrightness(out double Brightness)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getDisplayBrightness( _handle, out Brightness );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getDisplayBrightness( _handle, out Brightness );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the display brightness.
		/// </summary>
		public int setDisplayBrightness(double Brightness)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setDisplayBrightness( _handle, Brightness );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setDisplayBrightness( _handle, Brightness );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the limits for the wavelength. The minima and maxima are defined by the usable range of the corresponding photodiode.
		/// </summary>
		public int getWavelengthRange(out ushort MinWavelength, out ushort Max_Wavelength)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getWavelengthRange( _handle, out MinWavelength, out Max_Wavelength );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getWavelengthRange( _handle, out MinWavelength, out Max_Wavelength );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the current wavelength in nm
		/// </summary>
		public int getWavelength(out ushort Wavelength)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getWavelength( _handle, out Wavelength );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getWavelength( _handle, out Wavelength );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the current wavelength in nm. Remember to set it as close as possible to your source.
		/// </summary>
		public int setWavelength(ushort Wavelength)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setWavelength( _handle, Wavelength );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setWavelength( _handle, Wavelength );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the current power unit.
		/// </summary>
		public int getPowerUnit(out uint Unit)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getPowerUnit( _handle, out Unit );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getPowerUnit( _handle, out Unit );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the power unit. Possible values for Power_Unit are: 0=W; 1=dBm
		/// </summary>
		public int setPowerUnit(uint Unit)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setPowerUnit( _handle, Unit );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setPowerUnit( _handle, Unit );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function reads back the possible range of averaging. This depends on the instrument and firmware version.
		/// </summary>
		public int getAveragingRange(out uint Min_Averaging, out uint Max_Averaging)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getAveragingRange( _handle, out Min_Averaging, out Max_Averaging );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getAveragingRange( _handle, out Min_Averaging, out Max_Averaging );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the current averaging, which is a filter for the power and ER measurement.
		/// </summary>
		public int getAveraging(out uint Averaging)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getAveraging( _handle, out Averaging );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getAveraging( _handle, out Averaging );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the current averaging in ms, which is a filter for the power and ER measurement.
		/// </summary>
		public int setAveraging(uint Averaging)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setAveraging( _handle, Averaging );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setAveraging( _handle, Averaging );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function resets the measurement array for min./max. deviation
		/// </summary>
		public int resetMinMaxMeasurement()
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.resetMinMaxMeasurement( _handle );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.resetMinMaxMeasurement( _handle );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the current energy ratio and the corresponding angle
		/// </summary>
		public int getMeasurement(out double ER, out double Phi)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getMeasurement( _handle, out ER, out Phi );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getMeasurement( _handle, out ER, out Phi );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the minimum energy ratio and the angle, which refers to the minimum of this value
		/// </summary>
		public int getMeasurementMin(out double ER, out double Phi)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getMeasurementMin( _handle, out ER, out Phi );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getMeasurementMin( _handle, out ER, out Phi );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the maximum energy ratio and the angle, which refers to the maximum of this value
		/// </summary>
		public int getMeasurementMax(out double ER, out double Phi)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getMeasurementMax( _handle, out ER, out Phi );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getMeasurementMax( _handle, out ER, out Phi );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the actual measurement power value in W. In order to change the unit please use TLERM200_setPowerUnit.
		/// </summary>
		public int getPower(out double Power)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getPower( _handle, out Power );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getPower( _handle, out Power );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the speed of the encoder wheel in mm/s.
		/// </summary>
		public int getEncoderVelocity(out int Speed)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getEncoderVelocity( _handle, out Speed );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getEncoderVelocity( _handle, out Speed );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function is for service and manufactoring purposes only. Please refer to the manufacturer to get more information.
		/// </summary>
		public int set_service_mode(string Password)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.set_service_mode( _handle, Password );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.set_service_mode( _handle, Password );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the output of the service mode. Please refer to select the correct value for Pattern.
		/// </summary>
		public int setServiceModeState(bool State)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setServiceModeState( _handle, System.Convert.ToUInt16( State ) );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setServiceModeState( _handle, System.Convert.ToUInt16( State ) );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function reads back the setting of the service mode.
		/// </summary>
		public int getServiceModeState(out bool State)
		{
			#if INTEROP_PINVOKE
			ushort _State;
			int _result =
				 PInvoke.getServiceModeState( _handle, out _State );
			State = System.Convert.ToBoolean( _State );
			PInvoke.TestForError( _handle, _result );
			#else
			ushort _State;
			int _result =
				 PInvoke.getServiceModeState( _handle, out _State );
			State = System.Convert.ToBoolean( _State );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the name of the instrument.
		/// </summary>
		public int set_instrument_name(string Instrument_Name)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.set_instrument_name( _handle, Instrument_Name );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.set_instrument_name( _handle, Instrument_Name );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the serial number of the instrument.
		/// </summary>
		public int set_serial_number(string Serial_Number)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.set_serial_number( _handle, Serial_Number );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.set_serial_number( _handle, Serial_Number );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function retrieves the date of the last calibration.
		/// </summary>
		public int getCalibrationDate(StringBuilder Calibration_Date)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getCalibrationDate( _handle, Calibration_Date );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getCalibrationDate( _handle, Calibration_Date );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the date of the last calibration.
		/// </summary>
		public int setCalibrationDate(string Calibration_Date)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setCalibrationDate( _handle, Calibration_Date );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setCalibrationDate( _handle, Calibration_Date );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns data that gets captured internally(raw data) dependent on the motor position and rotation.
		/// </summary>
		public int getMeasurementRawData(short[] Measurement_Data)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getMeasurementRawData( _handle, Measurement_Data );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getMeasurementRawData( _handle, Measurement_Data );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the two maximum energy ratios during one rotation.
		/// </summary>
		public int getHalfRotationER(out double ER_1, out double ER_2)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getHalfRotationER( _handle, out ER_1, out ER_2 );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getHalfRotationER( _handle, out ER_1, out ER_2 );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns wavelength depending minimum intensities and maxmimum intensities calculated from the measurement parameters
		/// </summary>
		public int getIntensityRange(out ushort Min_Intensity_1, out ushort Min_Intensity_2, out ushort Max_Intensity_1, out ushort Max_Intensity_2)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getIntensityRange( _handle, out Min_Intensity_1, out Min_Intensity_2, out Max_Intensity_1, out Max_Intensity_2 );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getIntensityRange( _handle, out Min_Intensity_1, out Min_Intensity_2, out Max_Intensity_1, out Max_Intensity_2 );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function reads back the stepper motor and microstep settings. Please refer to the installation guide for more information about the microstep values.
		/// </summary>
		public int getMotorRegister(ushort Register_Index, out byte Register_Value)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getMotorRegister( _handle, Register_Index, out Register_Value );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getMotorRegister( _handle, Register_Index, out Register_Value );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the stepper motor and microstep settings. Please refer to the installation guide for more information about the microstep values.
		/// </summary>
		public int setMotorRegister(ushort Register_Index, byte Register_Value)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setMotorRegister( _handle, Register_Index, Register_Value );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setMotorRegister( _handle, Register_Index, Register_Value );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function reads back the motor velocity: Adjust how fast the motor searches for the maximum. Values between 20000 and 60000 are possible
		/// </summary>
		public int getMotorVelocity(out double Velocity)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getMotorVelocity( _handle, out Velocity );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getMotorVelocity( _handle, out Velocity );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function Adjust how fast the motor searches for the maximum. Values between 20000 and 60000 are possible
		/// </summary>
		public int setMotorVelocity(double Velocity)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setMotorVelocity( _handle, Velocity );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setMotorVelocity( _handle, Velocity );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function reads back the setting Adjust the mechanical offset angle to compensate rotation between the wheel and the key for motor movement.
		/// </summary>
		public int getKeyAngleOffset(out double Angle_Offset)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getKeyAngleOffset( _handle, out Angle_Offset );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getKeyAngleOffset( _handle, out Angle_Offset );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function Adjust the mechanical offset angle to compensate rotation between the wheel and the key for motor movement.
		/// </summary>
		public int setKeyAngleOffset(double Angle_Offset)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setKeyAngleOffset( _handle, Angle_Offset );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setKeyAngleOffset( _handle, Angle_Offset );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function retrieves the slope of the power interpolation calibration values.
		/// </summary>
		public int getPowerSlope(out double Power_Slope)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getPowerSlope( _handle, out Power_Slope );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getPowerSlope( _handle, out Power_Slope );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the slope of the power interpolation calibration values.
		/// </summary>
		public int setPowerSlope(double Power_Slope)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setPowerSlope( _handle, Power_Slope );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setPowerSlope( _handle, Power_Slope );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function reads back the interception of the power calibration values.
		/// </summary>
		public int getPowerInterception(out double Power_Interception)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getPowerInterception( _handle, out Power_Interception );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getPowerInterception( _handle, out Power_Interception );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the interception of the power calibration values.
		/// </summary>
		public int setPowerInterception(double Power_Interception)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setPowerInterception( _handle, Power_Interception );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setPowerInterception( _handle, Power_Interception );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function retrieves the wavelength dependent calibration value including the documented wavelength range and stepping.
		/// </summary>
		public int getWavelengthAdjustment(out uint Wavelength, out uint Min_Wavelength, out uint Max_Wavelength, out uint Step)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getWavelengthAdjustment( _handle, out Wavelength, out Min_Wavelength, out Max_Wavelength, out Step );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getWavelengthAdjustment( _handle, out Wavelength, out Min_Wavelength, out Max_Wavelength, out Step );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the wavelength dependent calibration value including the documented wavelength range and stepping.
		/// </summary>
		public int setWavelengthAdjustment(uint Wavelength, uint Min_Wavelength, uint Max_Wavelength, uint Step)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setWavelengthAdjustment( _handle, Wavelength, Min_Wavelength, Max_Wavelength, Step );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setWavelengthAdjustment( _handle, Wavelength, Min_Wavelength, Max_Wavelength, Step );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function retrieves the responsitivity values from the EEPROM. It can be used in general for user specific purposes. Be aware to choose a large enough buffersize. The size of the responstivity depends on the integration step size of the wavelength.
		/// </summary>
		public int getResponsitivityCurve(out ushort Data_Point_Count, double[] Data_Points)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getResponsitivityCurve( _handle, out Data_Point_Count, Data_Points );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getResponsitivityCurve( _handle, out Data_Point_Count, Data_Points );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the responsitivity values in the EEPROM. It can be used in general for user specific purposes. You must allocate enough space for the data array, according to the documented stepping of the wavelengths, which means maximum range divided by stepping plus one. If no responstivity is to be defined in the middle of array fill the rest with 0.
		/// </summary>
		public int setResponsitivityCurve(ushort Data_Point_Counts, double[] Data_Points)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setResponsitivityCurve( _handle, Data_Point_Counts, Data_Points );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setResponsitivityCurve( _handle, Data_Point_Counts, Data_Points );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function retrieves the DA-Converter value that is used to calculate the internal values of Power and ET.
		/// </summary>
		public int getDarkLevelDigits(out uint Darklevel)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getDarkLevelDigits( _handle, out Darklevel );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getDarkLevelDigits( _handle, out Darklevel );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the DA-Converter value that is used to calculate the internal values of Power and ET.
		/// </summary>
		public int setDarkLevelDigits(uint Dark_Level)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setDarkLevelDigits( _handle, Dark_Level );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setDarkLevelDigits( _handle, Dark_Level );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function retrieves the DAC limit for the maximum ER value. This can be used to restrict the intensity range.
		/// </summary>
		public int getDACMaxERValue(out double ER)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getDACMaxERValue( _handle, out ER );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getDACMaxERValue( _handle, out ER );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the DAC limit for the maximum ER value. This can be used to restrict the intensity range.
		/// </summary>
		public int setDACMaxERValue(double ER)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setDACMaxERValue( _handle, ER );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setDACMaxERValue( _handle, ER );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function retrieves the maximum and minimum power values which are defined in the the current unit(W or dBm)
		/// </summary>
		public int getPowerLimits(out double Power_Min, out double Power_Max)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getPowerLimits( _handle, out Power_Min, out Power_Max );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getPowerLimits( _handle, out Power_Min, out Power_Max );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function sets the maximum and minimum power values which are defined in the the current unit(W or dBm)
		/// </summary>
		public int setPowerLimits(double Power_Min, double Power_Max)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.setPowerLimits( _handle, Power_Min, Power_Max );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.setPowerLimits( _handle, Power_Min, Power_Max );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the hardware Revision in form of a string
		/// </summary>
		public int getHWRevision(StringBuilder Revision)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getHWRevision( _handle, Revision );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getHWRevision( _handle, Revision );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the unique identifier UUID in form of a string
		/// </summary>
		public int getUUID(StringBuilder UUID)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getUUID( _handle, UUID );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getUUID( _handle, UUID );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function returns the firmware build date.
		/// </summary>
		public int getBuildDate(StringBuilder Build_Date)
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.getBuildDate( _handle, Build_Date );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.getBuildDate( _handle, Build_Date );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}
		/// <summary>
		/// This function restarts the firmware.
		/// </summary>
		public int reboot()
		{
			#if INTEROP_PINVOKE
			int _result =
				 PInvoke.reboot( _handle );
			PInvoke.TestForError( _handle, _result );
			#else
			int _result =
				 PInvoke.reboot( _handle );
			PInvoke.TestForError( _handle, _result );
			#endif
			return _result;
		}

		#region " IDisposable Implementation "


		/// <summary>
		/// Implementing IDisposable
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		private void Dispose(bool disposing)
		{
			if(!_disposed)
			{
				#if INTEROP_PINVOKE
				int _result = PInvoke.close( _handle );
				#else
				int _result = PInvoke.close( _handle );
				#endif
				_handle = new HandleRef(null, IntPtr.Zero);
			}
			_disposed = true;
		}
		#endregion
	}
	
}
