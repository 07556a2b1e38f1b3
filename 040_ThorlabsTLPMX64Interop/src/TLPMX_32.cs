using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Thorlabs.TLPMX_32.Interop
{
    /// <summary>
    /// Summary description for TLPM.
    /// </summary>
    public partial class TLPMX : IDisposable
    {
		/// <summary>
		/// These are the values of isPM100DDriverSupported. The constructors compare it with the
		/// literal 2, which equals PM100DDriverNotSupported.
		/// </summary>
		private const int PM100DDriverSupported = 1;
		private const int PM100DDriverNotSupported = 2;

		/// <summary>
		/// This holds the session handle from whichever init succeeded, and every instrument call
		/// goes through it.
		/// </summary>
		private HandleRef _handle;
		/// <summary>
		/// This is only used for the PM100D resource search. It holds a zero pointer on every
		/// constructor path, with an owner of null or this depending on the path.
		/// </summary>
		private HandleRef _handlePM100D;

        internal const string dllTLPM = "TLPMX_32.dll";
		internal const string dllPM100D = "PM100D_32.dll";

		/// <summary>
		/// These are the instrument counts from the last findRsrc call, one per driver. Both stay 0
		/// until findRsrc runs, and until then getRsrcName and getRsrcInfo match none of their
		/// branches.
		/// </summary>
		private uint tlPMDevsCount = 0;
		private uint pm100DDevsCount = 0;

        ~TLPMX()
        {
            // Do not re-create Dispose clean-up code here.
            Dispose(false);
        }

        /// <summary>
        /// This starts true and turns false only after a constructor has stored a handle. An object
        /// whose constructor threw is still marked disposed when the finalizer calls
        /// Dispose(false).
        /// </summary>
        private bool _disposed = true;
		/// <summary>
		/// This chooses which native library the forwarding methods call. It becomes false only
		/// when a name-based constructor falls back to PM100D, or in the outer catch of the
		/// password constructor.
		/// </summary>
		private bool isTLPMdriver = true;

		/// <summary>
		/// Creates the driver object from an existing instrument handle.
		/// </summary>
		public TLPMX(IntPtr Instrument_Handle)
		{
			if (useNIVisa)
			{
				ValidatePM100DDriverSupport();
			}

			// Unlike the name-based constructors, no init is called here and isTLPMdriver keeps
			// its initial true value. Every call therefore sends this handle to TLPM as given.
			if (!useNIVisa || isPM100DDriverSupported == 2)
			{
				_handle = new HandleRef(this, Instrument_Handle);
				_disposed = false;
				_handlePM100D = new HandleRef(null, IntPtr.Zero);
			}
			else
			{
				_handle = new HandleRef(this, Instrument_Handle);
				_disposed = false;
				// A default HandleRef has a zero Handle, so the PM100D handle is zero in both
				// branches. Only its owner differs.
				_handlePM100D = new HandleRef(this, new HandleRef().Handle);
			}
		}

		/// <summary>
		/// Resource name union or BTH or LAN resource name
		/// </summary>
		public TLPMX(string Resource_Name, bool ID_Query, bool Reset_Device)
		{
			IntPtr instrHandle ;
			int status = 0;

			if (useNIVisa)
			{
				ValidatePM100DDriverSupport();
			}

			// Names containing "COM" or "TCPIP0", or starting with "BTHLE", never fall back to
			// PM100D. The checks are case-sensitive. The same direct TLPM path is taken when
			// NI-VISA is not used or support is reported as 2, which is PM100DDriverNotSupported.
			if (isPM100DDriverSupported == 2 || !useNIVisa || Resource_Name.Contains("COM") || Resource_Name.Contains("TCPIP0") || Resource_Name.StartsWith("BTHLE"))
			{
				isTLPMdriver = true;
				// The handle is stored before the error check. So _handle is set even when the
				// check throws, while _disposed stays true.
				status = PInvokeTLPM.init (Resource_Name, Convert.ToUInt16 (ID_Query), Convert.ToUInt16 (Reset_Device), out instrHandle);
				_handle = new HandleRef (this, instrHandle);
				TestForError (_handle, status);
				_disposed = false;
				_handlePM100D = new HandleRef (null, IntPtr.Zero);
			}
			else
			{
				HandleRef dummy = new HandleRef();

				// TLPM is tried first. If its init or the error check throws, the catch retries
				// the same resource with PM100D_32.dll. An exception from the retry is not caught
				// and leaves the constructor.
				try
				{

					isTLPMdriver = true;
					status = PInvokeTLPM.init (Resource_Name, Convert.ToUInt16 (ID_Query), Convert.ToUInt16 (Reset_Device), out instrHandle);
					_handle = new HandleRef (this, instrHandle);
					TestForError (_handle, status);
					_disposed = false;
					_handlePM100D = new HandleRef (this, dummy.Handle);

				}
				catch
				{
					// This is set before the retry so that every later call routes to
					// PInvokePM100D. The retry always passes 0 for the ID query, while
					// Reset_Device is passed through.
					isTLPMdriver = false;
					status = PInvokePM100D.init (Resource_Name, Convert.ToUInt16 (false), Convert.ToUInt16 (Reset_Device), out instrHandle);
					_handle = new HandleRef (this, instrHandle);
					TestForError (_handle, status);
					_disposed = false;
					_handlePM100D = new HandleRef (this, dummy.Handle);
				}
			}
		}

		/// <summary>
		/// Resource name union or BTH or LAN resource name
		/// </summary>
		public TLPMX(string Resource_Name, bool ID_Query, bool Reset_Device, string password)
		{
			IntPtr instrHandle;
			int status = 0;

			if (useNIVisa)
			{
				ValidatePM100DDriverSupport();
			}

			// Any exception from this block, with or without a password, is replaced by the one
			// thrown in the catch below. The original exception is not attached as an inner
			// exception.
			try
			{
				isTLPMdriver = true;
				// With a non-empty password only TLPM is tried, and there is no PM100D retry on
				// this path.
				if (!string.IsNullOrEmpty(password))
				{
					status = PInvokeTLPM.initWithEncryption(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), password, out instrHandle);
					_handle = new HandleRef(this, instrHandle);
					TestForError(_handle, status);
					_disposed = false;
					_handlePM100D = new HandleRef(null, IntPtr.Zero);
				}
				else
				{
					// This uses the same routing as the three-argument constructor.
					if (isPM100DDriverSupported == 2 || !useNIVisa || Resource_Name.Contains("COM") || Resource_Name.Contains("TCPIP0") || Resource_Name.StartsWith("BTHLE"))
					{
						isTLPMdriver = true;
						status = PInvokeTLPM.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out instrHandle);
						_handle = new HandleRef(this, instrHandle);
						TestForError(_handle, status);
						_disposed = false;
						_handlePM100D = new HandleRef(null, IntPtr.Zero);
					}
					else
					{
						HandleRef dummy = new HandleRef();

						try
						{

							isTLPMdriver = true;
							status = PInvokeTLPM.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out instrHandle);
							_handle = new HandleRef(this, instrHandle);
							TestForError(_handle, status);
							_disposed = false;
							_handlePM100D = new HandleRef(this, dummy.Handle);

						}
						catch
						{
							isTLPMdriver = false;
							status = PInvokePM100D.init(Resource_Name, Convert.ToUInt16(false), Convert.ToUInt16(Reset_Device), out instrHandle);
							_handle = new HandleRef(this, instrHandle);
							TestForError(_handle, status);
							_disposed = false;
							_handlePM100D = new HandleRef(this, dummy.Handle);
						}
					}
				}
			}
			catch
			{
				isTLPMdriver = false;
				throw new Exception("init with password is not supported by PM100D_32.dll");
			}
		}

		public IntPtr Handle
		{
			// This returns the session from whichever library opened it, and nothing in the value
			// tells which one that was.
			get { return _handle.Handle; }
		}

		/// <summary>
		/// This function finds all instruments connected via NI-VISA. Together with
		/// TLPM_getRsrcName and TLPM_getRsrcInfo it is possible to obtain all
		/// necessary information about all resources. In former library versions
		/// TLPM_findRsrc has to be called in order to use TLPM_getRsrcName and 
		/// TLPM_getRsrcInfo; this is optional now.
		/// </summary>
		public int findRsrc(out uint Resource_Count)
		{
			// The counts are reset first because getRsrcName and getRsrcInfo split their index
			// with them. Counts left from an earlier search would send an index to the wrong
			// driver.
			Resource_Count = 0;
			tlPMDevsCount = 0;
			pm100DDevsCount = 0;

			uint tlPM_Resource_Count = 0;
			int status = PInvokeTLPM.findRsrc(_handle, out tlPM_Resource_Count);

			tlPMDevsCount = tlPM_Resource_Count;
			Resource_Count = Resource_Count + tlPM_Resource_Count;

			// PM100D instruments are searched only when that driver is supported. Otherwise
			// pm100DDevsCount stays 0 and every index goes to TLPM.
			if (GetPM100DriverSupport())
			{
				uint pm_Resource_Count = 0;
				// This replaces the TLPM search status with the PM100D one.
				status = PInvokePM100D.findRsrc(_handlePM100D, out pm_Resource_Count);

				pm100DDevsCount = pm_Resource_Count;
				Resource_Count = Resource_Count + pm_Resource_Count;
			}

			// When either driver found at least one instrument, the status is forced to 0, so an
			// error from one driver's search does not reach the caller. Only when the total is
			// zero does the status of the last search come back, and that is the PM100D one
			// whenever that driver is supported.
			if(Resource_Count > 0)
			{
				status = 0;
			}

			return status;
		}

		/// <summary>
		/// With help of this function it is possible to obtain association between
		/// intrument name and its NI-VISA resource name. A similar function is 
		/// TLPM_getRsrcInfo.
		/// </summary>
		public int getRsrcName(uint Index, StringBuilder Resource_Name)
		{
			// status is not reassigned in this method, because the native return values are not
			// captured. The checks below therefore get 0 and every path returns 0. With both
			// counts at 0 no branch runs and Resource_Name is left as passed in.
			int status = 0;

			if (tlPMDevsCount > 0 && pm100DDevsCount == 0)
			{
				PInvokeTLPM.getRsrcName(_handle, Index, Resource_Name);
				PInvokeTLPM.TestForError(_handle, status);
			}
			else if (tlPMDevsCount == 0 && pm100DDevsCount > 0)
			{
				// Without PM100D support the buffer is left unchanged and the method still returns
				// 0.
				if (GetPM100DriverSupport())
				{
					PInvokePM100D.getRsrcName(_handlePM100D, Index, Resource_Name);
					string name = Resource_Name.ToString();

					// only PM100D reports ASRL resource.
					if (!string.IsNullOrEmpty(name) && name.Contains("ASRL"))
					{
						// Any name containing "ASRL" is cleared and replaced with the text
						// "no_device", so callers see that text in its place.
						Resource_Name.Remove(0, name.Length);
						Resource_Name.Append("no_device");
					}

					PInvokePM100D.TestForError(_handlePM100D, status);
				}

			}

			else if (tlPMDevsCount > 0 && pm100DDevsCount > 0)
			{
				// Indices form one list with the TLPM instruments first. With 2 TLPM and 3 PM100D
				// instruments, indices 0 and 1 go to TLPM, and index 4 becomes PM100D index 4 - 2
				// = 2.
				if (Index < tlPMDevsCount)
				{
					PInvokeTLPM.getRsrcName(_handle, Index, Resource_Name);
					PInvokeTLPM.TestForError(_handle, status);
				}
				else
				{
					if (GetPM100DriverSupport())
					{
						Index = Index - tlPMDevsCount;
						PInvokePM100D.getRsrcName(_handlePM100D, Index, Resource_Name);
						string name = Resource_Name.ToString();

						// only PM100D reports ASRL resource.
						if (!string.IsNullOrEmpty(name) && name.Contains("ASRL"))
						{
							Resource_Name.Remove(0, name.Length);
							Resource_Name.Append("no_device");
						}

						PInvokePM100D.TestForError(_handlePM100D, status);
					}
				}
			}

			return status;
		}

        /// <summary>
        /// With help of this function it is possible to obtain information about
        /// all instruments, which were found with TLPM_findRsrc. A similar function
        /// is TLPM_getRsrcName.
        /// </summary>
        public int getRsrcInfo(
			uint Index, 
            StringBuilder Model_Name, 
            StringBuilder Serial_Number, 
            StringBuilder Manufacturer, 
            out bool Device_Available)
        {
			ushort device_Available = 0;
			int status = 0;
			// This stays false when no branch applies, such as when findRsrc found nothing or was
			// not called.
			Device_Available = false;

			if (tlPMDevsCount > 0 && pm100DDevsCount == 0)
			{
				PInvokeTLPM.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out device_Available);

				// Convert.ToBoolean maps any nonzero value to true.
				Device_Available = Convert.ToBoolean(device_Available);
 
				PInvokeTLPM.TestForError(_handle, status);
			}
			else if (tlPMDevsCount == 0 && pm100DDevsCount > 0)
			{
				if (GetPM100DriverSupport())
				{

					PInvokePM100D.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out device_Available);

					Device_Available = Convert.ToBoolean(device_Available);

					PInvokePM100D.TestForError(_handlePM100D, status);
				}
			}

            else if (tlPMDevsCount > 0 && pm100DDevsCount > 0)
			{
				// This uses the same combined list as getRsrcName. Indices below tlPMDevsCount
				// belong to TLPM, and the rest are shifted down by that count for PM100D.
				if (Index < tlPMDevsCount)
				{
					PInvokeTLPM.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out device_Available);

					Device_Available = Convert.ToBoolean(device_Available); 

					PInvokeTLPM.TestForError(_handle, status);
				}
				else
				{
					if (GetPM100DriverSupport())
					{
						Index = Index - tlPMDevsCount;

						PInvokePM100D.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out device_Available);

						Device_Available = Convert.ToBoolean(device_Available);

						PInvokePM100D.TestForError(_handlePM100D, status);
					}
				}
			}

			return status;
        }

        /// <summary>
        /// The extended write function  allows to write up to 4294967295 registers. 
        /// In order to use all registers the function TLPM_presetRegister had to be called before.
        /// The access to the registers is described in the communication manual in
        /// chapter 3.4.2.
        /// </summary>
        public int writeRegister(
			Int16 Register_ID, 
            Int16 Value)
        {
			// Both libraries receive _handle, so isTLPMdriver has to match the library whose init
			// produced it.
			int status = isTLPMdriver ? PInvokeTLPM.writeRegister (_handle, Register_ID, Value) : PInvokePM100D.writeRegister (_handle, Register_ID, Value);
			TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// The extended read function allows to read up to 4294967295 registers. 
		/// In order to use all registers the function TLPM_presetRegister had to be called before. 
		/// The access to the registers is described in the communication manual in chapter 3.4.2.
		/// </summary>
		public int readRegister(
			Int16 Register_ID, 
            out Int16 Value)
		{
            int status = isTLPMdriver ? PInvokeTLPM.readRegister(_handle, Register_ID, out Value) : PInvokePM100D.readRegister(_handle, Register_ID, out Value);
			TestForError(_handle, status);
			return status;
		}

		/// <summary>
		///  This function has to be called once before using a number of registers greater than 127 with function TLPM_readRegister or TLPM_writeRegister. 
		///  This function was added to maintain backwards compatibility. 
		///  In older firmware revisions reading or writing a high number of registers could damage the firmware in
		///  some cases.
		/// </summary>
		public int presetRegister()
		{
            int status = isTLPMdriver ? PInvokeTLPM.presetRegister(_handle) : PInvokePM100D.presetRegister(_handle);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Sends an NTP request. Not supported by PM100D_32.dll.
		/// </summary>
		public int sendNTPRequest(
			bool Time_Mode, 
			short Time_Zone, 
			string IP_Address)
		{
			// This is a TLPM-only feature. After a PM100D fallback the call throws before the
			// handle is used.
			if (!isTLPMdriver)
				throw new Exception("sendNTPRequest is not supported by PM100D_32.dll");

            // Time_Mode reaches the driver as 0 or 1, and IP_Address is passed as given.
            int status = PInvokeTLPM.sendNTPRequest(_handle, Convert.ToUInt16(Time_Mode), Time_Zone, IP_Address);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function sets the time set.
		/// </summary>
		public int setTime(
			short Year, 
            short Month, 
            short Day, 
            short Hour, 
            short Minute, 
            short Second)
		{
            int status = isTLPMdriver ? PInvokeTLPM.setTime(_handle, Year, Month, Day, Hour, Minute, Second) : PInvokePM100D.setTime(_handle, Year, Month, Day, Hour, Minute, Second);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function gets the time from the instrument.
		/// </summary>
		public int getTime(
			out short Year, 
            out short Month, 
            out short Day, 
            out short Hour, 
            out short Minute, 
            out short Second)
		{
            int status = isTLPMdriver ? PInvokeTLPM.getTime(_handle, out Year, out Month, out Day, out Hour, out Minute, out Second) : PInvokePM100D.getTime(_handle, out Year, out Month, out Day, out Hour, out Minute, out Second);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This functions sets the Summertime mode for automatic switching between daylight savings time and standard time.
		/// </summary>
		public int setSummertime(
			bool Time_Mode)
		{
			if (!isTLPMdriver)
				throw new Exception("setSummertime is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setSummertime(_handle, Convert.ToUInt16(Time_Mode));
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function gets the Summertime mode for automatic switching between daylight savings time and standard time.
		/// </summary>
		public int getSummertime(out
			bool Summertime)
		{
			if (!isTLPMdriver)
				throw new Exception("setSummertime is not supported by PM100D_32.dll");

            ushort stPtr;
            int status = PInvokeTLPM.getSummertime(_handle, out stPtr);
            // The output is set before the status is checked, with any nonzero value read as true.
            Summertime = Convert.ToBoolean(stPtr);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Allows direct setting of the net line frequency value. This is used for timing purposes only, not for adjusting measurement references.
		/// </summary>
		public int setLineFrequency(
			short Line_Frequency)
		{
            int status = isTLPMdriver ? PInvokeTLPM.setLineFrequency(_handle, Line_Frequency) : PInvokePM100D.setLineFrequency(_handle, Line_Frequency);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Returns the current value of the net line frequency. This is used for timing purposes only.
		/// </summary>
		public int getLineFrequency(out
			short Line_Frequency)
		{
			int status = isTLPMdriver ? PInvokeTLPM.getLineFrequency (_handle, out Line_Frequency) : PInvokePM100D.getLineFrequency (_handle, out Line_Frequency);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function gets the battery voltage from the instrument in Volts.
		/// </summary>
		public int getBatteryVoltage(out
			double Voltage)
		{
            int status = isTLPMdriver ? PInvokeTLPM.getBatteryVoltage(_handle, out Voltage) : PInvokePM100D.getBatteryVoltage(_handle, out Voltage);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function sets the display brightness on supported dispaly
		/// </summary>
		public int setDispBrightness(double Brightness)
		{
			int status = isTLPMdriver ? PInvokeTLPM.setDispBrightness (_handle, Brightness) : PInvokePM100D.setDispBrightness (_handle, Brightness);
			TestForError(_handle, status);
			return status;
		}
		/// <summary>
		/// This function gets the current display brightness  setting from the instrument. 
		/// The brightness value is returned as a normalized range between 0.0 and 1.0.
		/// </summary>
		public int getDispBrightness(out
			double Brightness)
		{
            int status = isTLPMdriver ? PInvokeTLPM.getDispBrightness(_handle, out Brightness) : PInvokePM100D.getDispBrightness(_handle, out Brightness);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This funcion sets the display contrast on supported dispaly
		/// </summary>
		public int setDispContrast(double Contrast)
		{
			int status = isTLPMdriver ? PInvokeTLPM.setDispContrast (_handle, Contrast) : PInvokePM100D.setDispContrast (_handle, Contrast);
			TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function gets the current display contrast setting from the instrument. The brightness value is returned
		/// as a normalized range between 0.0 and 1.0,
		/// </summary>
		public int getDispContrast(out
			double Contrast)
		{
            int status = isTLPMdriver ? PInvokeTLPM.getDispContrast(_handle, out Contrast) : PInvokePM100D.getDispContrast(_handle, out Contrast);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// When called, this function causes the instrument to emit a single beep tone for approximately one second.
		/// </summary>
		public int beep()
		{
			if (!isTLPMdriver)
				throw new Exception("beep is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.beep(_handle);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Set manual IP address.
		/// </summary>
		public int setIPAddress(string IP_Address)
		{
			if (!isTLPMdriver)
				throw new Exception("setIPAddress is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setIPAddress(_handle, IP_Address);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets current IP address.
		/// </summary>
		public int getIPAddress(StringBuilder IP_Address)
		{
			if (!isTLPMdriver)
				throw new Exception("getIPAddress is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getIPAddress(_handle, IP_Address);
            TestForError(_handle, status);
			return status;
		}
     
		/// <summary>
		/// Set manual IP mask.
		/// </summary>
		public int setIPMask(string IP_Mask)
		{
			if (!isTLPMdriver)
				throw new Exception("setIPMask is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setIPMask(_handle, IP_Mask);
            TestForError(_handle, status);
			return status;
		}


		/// <summary>
		/// Gets current IP mask.
		/// </summary>
		public int getIPMask(StringBuilder IP_Mask)
		{
			if (!isTLPMdriver)
				throw new Exception("getIPMask is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getIPMask(_handle, IP_Mask);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets current Mac address.
		/// </summary>
		public int getMACAddress(StringBuilder MAC_Address)
		{
			if (!isTLPMdriver)
				throw new Exception("getMACAddress is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getMACAddress(_handle, MAC_Address);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Set the gateway.
		/// </summary>
		public int setGateway(string Gateway)
		{
			if (!isTLPMdriver)
				throw new Exception("setGateway is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setGateway(_handle, Gateway);
			TestForError(_handle, status);
			return status;
		}
        /// <summary>
        /// Gets the current gateway.
        /// </summary>
        public int getGateway(StringBuilder Gateway)
        {
			if (!isTLPMdriver)
				throw new Exception("getGateway is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getGateway(_handle, Gateway);
			TestForError(_handle, status);
			return status;
		}
		/// <summary>
		/// Enables or disables DHCP.
		/// Disabling DHCP is not possible for BTH connection.
		/// </summary>
		public int setDHCP(bool enable)
		{
			if (!isTLPMdriver)
				throw new Exception("setDHCP is not supported by PM100D_32.dll");

			int status = PInvokeTLPM.setDHCP(_handle, Convert.ToUInt16(enable));
			TestForError(_handle, status);
			return status;
		}

        /// <summary>
        /// Gets the current DHCP state.
        /// </summary>
        public int getDHCP(out bool enable)
        {
			ushort enable_ushort = 0;

			if (!isTLPMdriver)
				throw new Exception("getDHCP is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getDHCP(_handle, out enable_ushort);
            enable = Convert.ToBoolean(enable_ushort);
			TestForError(_handle, status);
			return status;
		}

        /// <summary>
        /// Sets the hostname.
        /// </summary>
        public int setHostname(string Hostname)
        {
			if (!isTLPMdriver)
				throw new Exception("setHostname is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setHostname(_handle, Hostname);
			TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets the current Hostname.
		/// </summary>
		public int getHostname(StringBuilder Hostname)
		{
			if (!isTLPMdriver)
				throw new Exception("getHostname is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getHostname(_handle, Hostname);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Sets the webserver port. The default port is 80. The 
		/// instrument has to be restarted in order to apply the 
		/// changes. 
		/// </summary>
		public int setWebPort(UInt32 Port)
		{
			if (!isTLPMdriver)
				throw new Exception("setWebPort is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setWebPort(_handle, Port);
			TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets the webserver port. The default port is 80. 
		/// </summary>
		public int getWebPort(out UInt32 Port)
		{
			if (!isTLPMdriver)
				throw new Exception("getWebPort is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getWebPort(_handle, out Port);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Sets a new encryption password. 
		/// </summary>
		public int setEncryption(
			string Old_Password, 
           string New_Password, 
           bool Encryption)
		{
			if (!isTLPMdriver)
				throw new Exception("setEncryption is not supported by PM100D_32.dll");

			int status = PInvokeTLPM.setEncryption(_handle, Old_Password, New_Password, Convert.ToUInt16(Encryption));
			TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets the encryption password and status. 
		/// Due to compatibility issues an
		/// empty string is returned if encryption is disabled.
		/// </summary>
		public int getEncryption(
			StringBuilder Password, 
           out bool Encryption)
		{
			ushort enable_ushort = 0;

			if (!isTLPMdriver)
				throw new Exception("getEncryption is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getEncryption(_handle, Password, out enable_ushort);
            Encryption = Convert.ToBoolean(enable_ushort);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Sets the SCPI server port. The default port is 2000. The 
		/// instrument has to be restarted in order to apply the 
		/// changes.
		/// </summary>
		public int setSCPIPort(UInt32 Port)
        {
			if (!isTLPMdriver)
				throw new Exception("setSCPIPort is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setSCPIPort(_handle, Port);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets the SCPI server port. The default port is 2000.
		/// </summary>
		public int getSCPIPort(out UInt32 Port)
		{
			if (!isTLPMdriver)
				throw new Exception("getSCPIPort is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getSCPIPort(_handle, out Port);
            TestForError(_handle, status);
			return status;
		}


		/// <summary>
		/// Sets the firmware update port. The default port is 5000. The 
		/// instrument has to be restarted in order to apply the 
		/// changes. 
		/// </summary>
		public int setDFUPort(UInt32 Port)
		{
			if (!isTLPMdriver)
				throw new Exception("setDFUPort is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setDFUPort(_handle, Port);
            TestForError(_handle, status);
			return status;
		}


		/// <summary>
		/// Gets the the firmware update port. The default port is 5000.
		/// </summary>
		public int getDFUPort(out UInt32 Port)
		{
			if (!isTLPMdriver)
				throw new Exception("getDFUPort is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getDFUPort(_handle, out Port);
            TestForError(_handle, status);
			return status;
		}


		/// <summary>
		/// Enables or disable LAN sweep and poll propagation.
		/// </summary>
		public int setLANPropagation(
			bool enable)
		{
			if (!isTLPMdriver)
				throw new Exception("setLANPropagation is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setLANPropagation(_handle, Convert.ToUInt16(enable));
            TestForError(_handle, status);
		    return status;
		}

        /// <summary>
        /// Gets the current LAN sweep and poll enable state.
        /// </summary>
        public int getLANPropagation(out
			bool enable)
		{
			ushort enable_ushort = 0;

			if (!isTLPMdriver)
				throw new Exception("getLANPropagation is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getLANPropagation(_handle, out enable_ushort);
            enable = Convert.ToBoolean(enable_ushort);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Enables or disables LAN net search. This is enabled by default.
		/// </summary>
		public int setEnableNetSearch(
			bool enable)
		{
			if (!isTLPMdriver)
				throw new Exception("setEnableNetSearch is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setEnableNetSearch(_handle, Convert.ToUInt16(enable));
            TestForError(_handle, status);
		    return status;
		}

		/// <summary>
		/// Gets current state of LAN net search.
		/// </summary>
		public int getEnableNetSearch(out
			bool enable)
		{
			ushort enable_ushort = 0;

			if (!isTLPMdriver)
				throw new Exception("disableNetSearch is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getEnableNetSearch(_handle, out enable_ushort);
            enable = Convert.ToBoolean(enable_ushort);
		    TestForError(_handle, status);
		    return status;
		}
		
		/// <summary>
		/// Set net mask used for network seaching. This is 
		/// 255.255.255.255 by default. Reboot required.
		/// </summary>
		public int setNetSearchMask(
			string NetMask)
		{
			if (!isTLPMdriver)
				throw new Exception("setNetSearchMask is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setNetSearchMask(_handle, NetMask);
		    TestForError(_handle, status);
		    return status;
		}

		/// <summary>
		/// Enables or disables BTH search. This is enabled by default.
		/// </summary>
		public int setEnableBthSearch(
			bool enable)
		{
			if (!isTLPMdriver)
				throw new Exception("setEnableBthSearch is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setEnableBthSearch(_handle, Convert.ToUInt16(enable));
            TestForError(_handle, status);
		    return status;
		}

		/// <summary>
		/// Gets current state of BTH search.
		/// </summary>
		public int getEnableBthSearch(out
			bool enable)
		{
			ushort enable_ushort = 0;

			if (!isTLPMdriver)
				throw new Exception("disableBthSearch is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getEnableBthSearch(_handle, out enable_ushort);
            enable = Convert.ToBoolean(enable_ushort);
		    TestForError(_handle, status);
		    return status;
		}


		/// <summary>
		/// Sets the new serial port baudrate for the device.
		/// Use the same value as passed to TLPM_setDriverBaudrate.
		/// </summary>
		public int setDeviceBaudrate(
			UInt32 Baudrate)
		{
			if (!isTLPMdriver)
				throw new Exception("setDeviceBaudrate is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setDeviceBaudrate(_handle, Baudrate);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets the current serial port baudrate for the device.
		/// </summary>
		public int getDeviceBaudrate(out UInt32 Baudrate)
		{
			if (!isTLPMdriver)
				throw new Exception("getDeviceBaudrate is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getDeviceBaudrate(_handle, out Baudrate);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Overrides the serial port baudrate of the driver.
		/// This allows to set the driver baudrate to a non-standard value.
		/// </summary>
		public int setDriverBaudrate(
			UInt32 Baudrate)
		{
			if (!isTLPMdriver)
				throw new Exception("setDriverBaudrate is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setDriverBaudrate(_handle, Baudrate);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets current serial port baudrate setting of the driver.
		/// If the baudrate was set to value by TLPM_setDriverBaudrate
		/// that value is returned.
		/// </summary>
		public int getDriverBaudrate(out
			UInt32 Baudrate)
		{
			if (!isTLPMdriver)
				throw new Exception("getDriverBaudrate is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.getDriverBaudrate(_handle, out Baudrate);
            TestForError(_handle, status);
			return status;
		}

        /// <summary>
        /// This function switches the photodiode input filter on or off.
        /// </summary>
        public int setInputFilterState(
			bool Photodiode_Input_Filter_State, 
           ushort Channel)
		{
			// The PM100D variants take no channel, so Channel is ignored after a fallback. The
			// flag reaches either driver as 0 or 1.
			int status = isTLPMdriver ? PInvokeTLPM.setInputFilterState (_handle, Convert.ToUInt16 (Photodiode_Input_Filter_State), Channel) : PInvokePM100D.setInputFilterState (_handle, Convert.ToUInt16 (Photodiode_Input_Filter_State));
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function gets the input filter state for the photodiode.
		/// </summary>
		public int getInputFilterState(out
			bool Photodiode_Input_Filter_State, 
           ushort Channel)
		{
            ushort stPtr;
            // Either library fills stPtr. Channel is only passed on the TLPM path.
            int status = isTLPMdriver ? PInvokeTLPM.getInputFilterState(_handle, out stPtr, Channel) : PInvokePM100D.getInputFilterState(_handle, out stPtr);
            Photodiode_Input_Filter_State = Convert.ToBoolean(stPtr);
            TestForError(_handle, status);
			return status;
		}

        /// <summary>
        /// This function switches the thermopile input filter on or off. 
        /// </summary>
        public int setAccelState(
			bool Thermopile_Accelerator_State, 
           ushort Channel)
		{
            int status = isTLPMdriver ? PInvokeTLPM.setAccelState(_handle, Convert.ToUInt16(Thermopile_Accelerator_State), Channel) : PInvokePM100D.setAccelState(_handle, Convert.ToUInt16(Thermopile_Accelerator_State));
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function gets the input filter for the thermopile state.
		/// </summary>
		public int getAccelState(out
			bool Thermopile_Accelerator_State, 
           ushort Channel)
		{
            ushort stPtr;
            int status = isTLPMdriver ? PInvokeTLPM.getAccelState(_handle, out stPtr, Channel) : PInvokePM100D.getAccelState(_handle, out stPtr);
            Thermopile_Accelerator_State = Convert.ToBoolean(stPtr);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function sets the measurement frequency for thermopile accelerator.
		/// </summary>
		public int setAccelMode(
			bool Thermopile_Accelerator_Mode, 
           ushort Channel)
		{
            int status = isTLPMdriver ? PInvokeTLPM.setAccelMode(_handle, Convert.ToUInt16(Thermopile_Accelerator_Mode), Channel) : PInvokePM100D.setAccelMode(_handle, Convert.ToUInt16(Thermopile_Accelerator_Mode));
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function gets the measurement frequency for thermopile accelerator.
		/// </summary>
		public int getAccelMode(out
			bool Thermopile_Accelerator_Mode, 
           ushort Channel)
		{
            ushort stPtr;
            int status = isTLPMdriver ? PInvokeTLPM.getAccelMode(_handle, out stPtr, Channel) : PInvokePM100D.getAccelMode(_handle, out stPtr);
            Thermopile_Accelerator_Mode = Convert.ToBoolean(stPtr);
            TestForError(_handle, status);
			return status;
		}


		/// <summary>
		/// This function sets the time tau for thermopile accelerator.
		/// </summary>
		public int setAccelTau(
			double Thermopile_Accelerator_Tau, 
           ushort Channel)
		{
            int status = isTLPMdriver ? PInvokeTLPM.setAccelTau(_handle, Thermopile_Accelerator_Tau, Channel) : PInvokePM100D.setAccelTau(_handle, Thermopile_Accelerator_Tau);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function gets the time tau for thermopile accelerator.
		/// </summary>
		public int getAccelTau(
			Int16 Attribute, 
           out
			double Thermopile_Accelerator_Tau, 
           ushort Channel)
		{
            // Attribute reaches both libraries unchanged, while Channel only reaches TLPM.
            int status = isTLPMdriver ? PInvokeTLPM.getAccelTau(_handle, Attribute, out Thermopile_Accelerator_Tau, Channel) : PInvokePM100D.getAccelTau(_handle, Attribute, out Thermopile_Accelerator_Tau);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function sets the adapter type of custom sensor
        /// if there is a sensor adapter attached. Currently the 
        /// only non-default value is 5.
        /// </summary>
		public int setInputAdapterType(
			short Custom_Sensor_Type, 
           ushort Channel)
		{
			int status = isTLPMdriver ? PInvokeTLPM.setInputAdapterType (_handle, Custom_Sensor_Type, Channel) : PInvokePM100D.setInputAdapterType (_handle, Custom_Sensor_Type);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// This function gets the adapter type of custom sensor if there is
		/// a sensor adapter attached. 
		/// </summary>
		public int getInputAdapterType(out
			short Custom_Sensor_Type, 
           ushort Channel)
		{
            int status = isTLPMdriver ? PInvokeTLPM.getInputAdapterType(_handle, out Custom_Sensor_Type, Channel) : PInvokePM100D.getInputAdapterType(_handle, out Custom_Sensor_Type);
            TestForError(_handle, status);
			return status;
		}


		/// <summary>
		/// Enables or disables the pulse integrator. This only applies to pulsed 
    		/// measurements (normal DC measurements are never integrated). Default is off.
    		/// Only used with pulsed thermopile sensors.
		/// </summary>
		public int setThermopilePulseIntegrator(
			bool Enable, 
           ushort Channel)
		{
			if (!isTLPMdriver)
				throw new Exception("setThermopilePulseIntegrator is not supported by PM100D_32.dll");

            int status = PInvokeTLPM.setThermopilePulseIntegrator(_handle, Convert.ToUInt16(Enable), Channel);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets the current state of the pulse integrator. This only applies to pulsed 
    		/// measurements (normal DC measurements are never integrated). Default is off.
    		/// Only used with pulsed thermopile sensors.
		/// </summary>
		public int getThermopilePulseIntegrator(out
			bool Enable, 
           ushort Channel)
		{
			if (!isTLPMdriver)
				throw new Exception("getThermopilePulseIntegrator is not supported by PM100D_32.dll");

            ushort stPtr;
            int status = PInvokeTLPM.getThermopilePulseIntegrator(_handle, out stPtr, Channel);
            Enable = Convert.ToBoolean(stPtr);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Sets the duration of every single average
		/// </summary>
		public int setAvgTime(
			double Average_Time, 
           ushort Channel)
		{
            // As with the other channel setters, a PM100D session applies this without a channel.
            int status = isTLPMdriver ? PInvokeTLPM.setAvgTime(_handle, Average_Time, Channel) : PInvokePM100D.setAvgTime(_handle, Average_Time);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets the duration of every single average
		/// </summary>
		public int getAvgTime(Int16 Attribute, 
			out
			double Average_Time, 
           ushort Channel)
		{
            int status = isTLPMdriver ? PInvokeTLPM.getAvgTime(_handle, Attribute, out Average_Time, Channel) : PInvokePM100D.getAvgTime(_handle, Attribute, out Average_Time);
            TestForError(_handle, status);
			return status;
		}
		/// <summary>
		/// Sets the number of values to be averaged before the 
		/// result is displayed. This function changes both the 
        /// number for the internal average as well as the output
        /// average count.
		/// </summary>
		public int setAvgCnt(
			Int16 Average_Count, 
           ushort Channel)
		{
            // Int16 limits the count passed here to at most 32767, whatever the instrument
            // accepts.
            int status = isTLPMdriver ? PInvokeTLPM.setAvgCnt(_handle, Average_Count, Channel) : PInvokePM100D.setAvgCnt(_handle, Average_Count);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// Gets the number of values to be averaged before the result is displayed. 
		/// </summary>
		public int getAvgCnt(out
			Int16 Average_Count, 
           ushort Channel)
		{
            int status = isTLPMdriver ? PInvokeTLPM.getAvgCnt(_handle, out Average_Count, Channel) : PInvokePM100D.getAvgCnt(_handle, out Average_Count);
            TestForError(_handle, status);
			return status;
		}

		/// <summary>
		/// It configures a attenuation setting in order to
        /// compensate monitor diode current attenuation of 
        /// attenuating lenses. The value can be set between 
        /// 1.0 and 1000.0.
		/// </summary>
		public int setAttenuation(
			double Attenuation, 
           ushort Channel)
		{
			// The value goes to the driver unchanged, and no range check is made here before the
			// call.
			int status = isTLPMdriver ? PInvokeTLPM.setAttenuation (_handle, Attenuation, Channel) : PInvokePM100D.setAttenuation (_handle, Attenuation);
            TestForError(_handle, status);
			return status;
		}
}
}
