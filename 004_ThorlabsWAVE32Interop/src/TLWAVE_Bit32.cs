using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Thorlabs.WAVE_32.Interop
{
    /// <summary>
    /// Declaration for the instrument driver
    /// </summary>
    public class TLWAVE: IDisposable
    {

        /// <summary>
        /// Passed to every native call instead of a bare IntPtr, so the wrapper stays alive for the
        /// length of each call.
        /// </summary>
        HandleRef _handle; 

        /// <summary>
        /// Runs only if Dispose was never called, and closes the native handle on the finalizer
        /// thread.
        /// </summary>
        ~TLWAVE()
        {
            // Also runs for an object whose constructor threw. In that case _disposed is still
            // true, which stops close from being called.
            Dispose(false);
        }


        /// <summary>
        /// Starts as true so that an object whose constructor threw never reaches close. The
        /// runtime still finalizes an object whose constructor failed, and the finalizer then finds
        /// _disposed set and skips the native call. Each constructor clears the flag only as its
        /// last step, once a handle has been accepted.
        /// </summary>
        bool _disposed = true;


        /// <summary>
        /// Constructor (should be used when an instrument handle already exists)
        /// </summary>
        /// <param name="Instrument_Handle">For reinitialization only: The current Instrument_Handle to reinitialize</param>
        public TLWAVE(IntPtr Instrument_Handle)
            {
                // HandleRef ties the native handle to this wrapper. The wrapper therefore cannot
                // be collected and finalized, which would close the handle, while a native call
                // that received the handle is still running.
                _handle = new HandleRef(this, Instrument_Handle);
            // This instance now owns the given pointer, and Dispose and the finalizer pass it to
            // close whatever its value. If the same pointer is given to a second wrapper, for
            // example by reusing Handle from another instance, close is called once per wrapper.
            _disposed = false;
            }
        /// <summary>
        /// Constructor (should be used when no instrument instance exists)
        /// </summary>
        /// <param name="Resource_Name">The Resource Name (VISA Resource Descriptor) of the instrument. A description of the syntax can be found at page 38 of the VISA RM Specification.NOTES: 1) You can run the IVI Connection Expert to see the format of the Resource Name that it produces.2) If using Keysight VISA as the VISA vendor, run the Keysight Connection Expert to see the format of the Resource Name that it produces.</param>
        /// <param name="ID_Query">Specifies whether an identification query is performed during the initialization process.VI_ON              (Default Value): An identification query is performed.VI_OFF: No identification query is performed.TLWAVE driver checks the instrument ID. If an instrument with an ID different from the Instrument ID (Model_Name) the TLWAVE driver as been programmed for is found an error is returned.If the  TLWAVE driver has been programmed for the same Instrument ID the query returns instrument manufacturer, instrument name, instrument serial number and instrument firmware revision.</param>
        /// <param name="Reset_Device">Specifies whether to reset the instrument during the initialization process.VI_ON (Default Value): The instrument is reset.VI_OFF: Instrument is not reset.</param>
        public TLWAVE(string Resource_Name, bool ID_Query, bool Reset_Device)
        {
            IntPtr _ptrHandle;
            int _status;


            // ID_Query and Reset_Device become 1 for true and 0 for false, the VI_ON and VI_OFF
            // values of the VISA convention the driver follows. init must come before any other
            // driver call, and every other member of this class uses the handle it returns.
            _status = TLWAVE.PInvoke.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out _ptrHandle);
            // The handle is wrapped before the status check because ThrowError passes it to
            // error_message to look up the text for a failed init. If init failed, this object
            // keeps _disposed true, so neither Dispose nor the finalizer passes the handle from
            // the failed init to close.
            _handle = new HandleRef(this, _ptrHandle);
            // A negative status throws ExternalException out of the constructor and no usable
            // object is returned. Zero or a positive status lets construction finish.
            TLWAVE.PInvoke.TestForError(_handle, _status);
            // Reached only when TestForError did not throw, meaning init returned zero or a
            // positive status. From here on, Dispose and the finalizer will pass the handle to
            // close.
            _disposed = false;
        }
        /// <summary>
        /// A raw pointer with no ownership: this wrapper still closes it on Dispose, and after
        /// disposal it reads IntPtr.Zero. Giving it to the IntPtr constructor creates a second
        /// owner of the same handle.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _handle.Handle;
            }
        }
        /// <summary>
        /// This function searches the system for connected sensor supported by the TLWAVE instrument driver
        /// </summary>
        /// <param name="Resource_Count">Returns the number of instruments found</param>
        /// <returns>Error code</returns>
        public int findRsrc(out UInt32 Resource_Count)
        {
            int _status;

            // The count bounds the Index that getRsrcName and getRsrcInfo accept, from 0 to
            // Resource_Count - 1. A count of 0 leaves no valid index.
            _status = TLWAVE.PInvoke.findRsrc(_handle, out Resource_Count);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Returns the resource descriptor of the device matching the specified Index
        /// </summary>
        /// <param name="Index">An index value from 0 to (number of resources -1)</param>
        /// <param name="Resource_Name">Returns the resource descriptor of the device matching the specified index</param>
        /// <returns>Error code</returns>
        public int getRsrcName(UInt32 Index, StringBuilder Resource_Name)
        {
            int _status;

            // Resource_Name must have its capacity set before the call, because the driver writes
            // the descriptor into a buffer of that size.
            _status = TLWAVE.PInvoke.getRsrcName(_handle, Index, Resource_Name);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Returns information about the given instrument resource
        /// </summary>
        /// <param name="Index">An index value from 0 to (number of resources -1)</param>
        /// <param name="Model_Name">Returns the instrument model name of the device</param>
        /// <param name="Serial_Number">Returns the serial number of the given instrument resource</param>
        /// <param name="Manufacturer">Returns name of the instrument manufacturer</param>
        /// <param name="Resource_Available">Returns if the given resource is already open by another program (FALSE) or if is available for opening</param>
        /// <returns>Error code</returns>
        public int getRsrcInfo(UInt32 Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out Boolean Resource_Available)
        {
            UInt16 _TmpVariable;
            int _status;

            // Model_Name, Serial_Number and Manufacturer each need their capacity set before the
            // call.
            _status = TLWAVE.PInvoke.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out _TmpVariable);
            // Any nonzero value becomes true, and true means the resource is available for
            // opening. The caller's variable is written before the status check, so it is already
            // set when an exception follows.
            Resource_Available = Convert.ToBoolean(_TmpVariable);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Writes a value to the specified register
        /// </summary>
        /// <param name="Register_ID">A valid Register ID number</param>
        /// <param name="Value">Veriable containing the value to be written</param>
        /// <returns>Error code</returns>
        public int writeRegister(Int16 Register_ID, Int16 Value)
        {
            int _status;

            // Both the register ID and the value are 16-bit signed. A register pattern above 32767
            // must be passed in its two's-complement form; for example, 0xFFFF is passed as -1.
            _status = TLWAVE.PInvoke.writeRegister(_handle, Register_ID, Value);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Reads the contents of the specified register
        /// </summary>
        /// <param name="Register_ID">A valid Register ID number</param>
        /// <param name="Value">Returns the contents of the register as an integer value</param>
        /// <returns>Error code</returns>
        public int readRegister(Int16 Register_ID, out Int16 Value)
        {
            int _status;

            // The value arrives as Int16, so a register holding 0xFFFF reads as -1. Widening to
            // int and masking with 0xFFFF recovers 65535.
            _status = TLWAVE.PInvoke.readRegister(_handle, Register_ID, out Value);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the device to a defined state
        /// </summary>
        /// <returns>Error code</returns>
        public int presetRegister()
        {
            int _status;

            _status = TLWAVE.PInvoke.presetRegister(_handle);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This command sets the date and time and enables time stamping of measurement results and error messages stored in the TLWAVE unit's internal protocol memory.
        /// </summary>
        /// <param name="Year">year as value from 2000 to 2099</param>
        /// <param name="Month">Month as value from 1 (January) to 12 (December)</param>
        /// <param name="Day">Day of the month as value from 1 to 31</param>
        /// <param name="Hour">Hour of the day as value from 0 to 23</param>
        /// <param name="Minute">Minute of the hour as value from 0 to 59</param>
        /// <param name="Second">Second of the minute as value from 0 to 59</param>
        public int setTime(Int16 Year, Int16 Month, Int16 Day, Int16 Hour, Int16 Minute, Int16 Second)
        {
            int _status;

            // All six fields are Int16. Values outside the documented ranges, such as a year
            // outside 2000 to 2099 or a month of 13, are up to the driver. If it rejects them, the
            // negative status throws here.
            _status = TLWAVE.PInvoke.setTime(_handle, Year, Month, Day, Hour, Minute, Second);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This command returns the date and time stamps of the measurement results stored in the TLWAVE unit's internal protocol memory.
        /// </summary>
        /// <param name="Year">Returns the year</param>
        /// <param name="Month">Returns the month</param>
        /// <param name="Day">Returns the day</param>
        /// <param name="Hour">Returns the hour</param>
        /// <param name="Minute">Returns the minute</param>
        /// <param name="Second">Returns the second</param>
        /// <returns>Error code</returns>
        public int getTime(out Int16 Year, out Int16 Month, out Int16 Day, out Int16 Hour, out Int16 Minute, out Int16 Second)
        {
            int _status;

            // The six parts come back as Int16. Building a DateTime from them throws
            // ArgumentOutOfRangeException if the device returns a value outside the ranges setTime
            // takes.
            _status = TLWAVE.PInvoke.getTime(_handle, out Year, out Month, out Day, out Hour, out Minute, out Second);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the brightness value for displaying a measurement.
        /// </summary>
        /// <param name="Brightness">Current brightness value in %</param>
        /// <returns>Error code</returns>
        public int setDispBrightness(Double Brightness)
        {
            int _status;

            // Brightness is a percentage, so 50.0 means half brightness, not 0.5.
            _status = TLWAVE.PInvoke.setDispBrightness(_handle, Brightness);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Read the current brightness value of the display.
        /// </summary>
        /// <param name="Brightness">Current brightness value in %</param>
        /// <returns>Error code</returns>
        public int getDispBrightness(out Double Brightness)
        {
            int _status;

            _status = TLWAVE.PInvoke.getDispBrightness(_handle, out Brightness);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the IP address to use. Once set, this address will be used after each reboot.
        /// </summary>
        /// <param name="IP_Address">Sets the IP address of the device</param>
        /// <returns>Error code</returns>
        public int setIPAddress(string IP_Address)
        {
            int _status;

            // While DHCP is set to YES this address is stored but ignored, and DHCP decides the
            // address instead.
            _status = TLWAVE.PInvoke.setIPAddress(_handle, IP_Address);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Read the current IP address.
        /// </summary>
        /// <param name="IP_Address">IP address as a string</param>
        /// <returns>Error code</returns>
        public int getIPAddress(StringBuilder IP_Address)
        {
            int _status;

            // IP_Address must have its capacity set before the call.
            _status = TLWAVE.PInvoke.getIPAddress(_handle, IP_Address);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the IP mask to use. Once set, this mask will be used after each reboot.
        /// </summary>
        /// <param name="IP_Mask">Sets the IP mask of the device</param>
        /// <returns>Error code</returns>
        public int setIPMask(string IP_Mask)
        {
            int _status;

            // Like the IP address, this mask is stored but ignored while DHCP is YES.
            _status = TLWAVE.PInvoke.setIPMask(_handle, IP_Mask);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Read the current IP mask.
        /// </summary>
        /// <param name="IP_Mask">IP mask as a string</param>
        /// <returns>Error code</returns>
        public int getIPMask(StringBuilder IP_Mask)
        {
            int _status;

            // IP_Mask must have its capacity set before the call.
            _status = TLWAVE.PInvoke.getIPMask(_handle, IP_Mask);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Read the current MAC address.
        /// </summary>
        /// <param name="MAC_Address">Returns the MAC address as a 6 byte long string</param>
        /// <returns>Error code</returns>
        public int getMACAddress(StringBuilder MAC_Address)
        {
            int _status;

            // MAC_Address must have its capacity set before the call. The summary describes the
            // result as six bytes.
            _status = TLWAVE.PInvoke.getMACAddress(_handle, MAC_Address);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This function switches the DHCP service on or off. The current value is stored in EEPROM.
        /// YES: Switches DHCP service on (IP address, IP mask will be ignored)NO: Switches DHCP service off (IP address, IP mask will be used)
        /// </summary>
        /// <param name="DHCP">YES: Switches DHCP service on (IP address, IP mask will be ignored).                             NO: Switches DHCP service off (IP address, IP mask will be used)</param>
        /// <returns>Error code</returns>
        public int setDHCP(string DHCP)
        {
            int _status;

            // The value is the text YES or NO, not a Boolean as the other switches here use.
            // Because it is stored in EEPROM, it survives a restart.
            _status = TLWAVE.PInvoke.setDHCP(_handle, DHCP);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This functions returns the current status of the DHCP feature. The value is returned from EEPROM. The DHCP function is described at setDHCP.
        /// </summary>
        /// <param name="DHCP">YES: DHCP is switched on. NO: DHCP is switched off.</param>
        /// <returns>Error code</returns>
        public int getDHCP(StringBuilder DHCP)
        {
            int _status;

            // The result is the stored text YES or NO, so compare it as text.
            _status = TLWAVE.PInvoke.getDHCP(_handle, DHCP);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the Network Hostname of the device as string. This setting will be used after boot if the Hostname-Device setting is chosen. AutoDetect reduces the Hostname to the last 6 digits of the serial number of the device.
        /// </summary>
        /// <param name="Hostname">Network Hostname</param>
        /// <returns>Error code</returns>
        public int setHostname(string Hostname)
        {
            int _status;

            // The name is converted to ANSI, so characters the system code page cannot represent
            // are replaced. The device may then store a name different from the one passed.
            _status = TLWAVE.PInvoke.setHostname(_handle, Hostname);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Returns the Network Hostname as string. The Hostname is taken as-is, the same string as provided by setHostname is returned.
        /// </summary>
        /// <param name="Hostname">Returns the hostname</param>
        /// <returns>Error code</returns>
        public int getHostname(StringBuilder Hostname)
        {
            int _status;

            // Returns the name exactly as set, so it matches the string given to setHostname
            // except for characters lost in the ANSI conversion.
            _status = TLWAVE.PInvoke.getHostname(_handle, Hostname);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the port number for the internal Web server. Default is 80.
        /// </summary>
        /// <param name="Port">Port for the Webserver</param>
        /// <returns>Error code</returns>
        public int setWebPort(UInt32 Port)
        {
            int _status;

            // The port is a UInt32 although TCP ports run from 0 to 65535. Larger values are
            // passed to the driver without any check in this method.
            _status = TLWAVE.PInvoke.setWebPort(_handle, Port);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Get the configured port number of the internal web server. Default is 80.
        /// </summary>
        /// <param name="Port">Returns the Port of the web server.</param>
        /// <returns>Error code</returns>
        public int getWebPort(out UInt32 Port)
        {
            int _status;

            _status = TLWAVE.PInvoke.getWebPort(_handle, out Port);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Enable or disable logging in to the device used by the web access via a password.
        /// </summary>
        /// <param name="Old_Password">Set the Old Password</param>
        /// <param name="New_Password">Set the New Password</param>
        /// <param name="Encryption">If True, the password protection is enabled. If False, it is disabled.</param>
        /// <returns>Error code</returns>
        public int setEncryption(string Old_Password, string New_Password, Boolean Encryption)
        {
            int _status;

            // Both passwords are sent as ANSI strings, and the Boolean becomes 1 for true or 0 for
            // false.
            _status = TLWAVE.PInvoke.setEncryption(_handle, Old_Password, New_Password, Convert.ToUInt16(Encryption));
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Read the current encrytion password and state (enabled or disabled).
        /// </summary>
        /// <param name="Password">Returns the current password used when encryption is enabled</param>
        /// <param name="Encryption">Returns the current state of the password encryption (enabled or disabled). True = encryption is enabled.</param>
        /// <returns>Error code</returns>
        public int getEncryption(StringBuilder Password, out Boolean Encryption)
        {
            UInt16 _TmpVariable;
            int _status;

            // Password must have its capacity set before the call. Any nonzero state becomes true.
            _status = TLWAVE.PInvoke.getEncryption(_handle, Password, out _TmpVariable);
            Encryption = Convert.ToBoolean(_TmpVariable);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the port number for the Device Dependent SCPI protocol. Default is 5200.
        /// </summary>
        /// <param name="Port">Port for the SCPI protocol</param>
        /// <returns>Error code</returns>
        public int setSCPIPort(UInt32 Port)
        {
            int _status;

            // The same UInt32 width applies as for the web port, and the default is 5200.
            _status = TLWAVE.PInvoke.setSCPIPort(_handle, Port);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Get the configured port number of the Device Dependent SCPI protocol. Default is 5200.
        /// </summary>
        /// <param name="Port">Returns the Port for the SCPI protocol</param>
        /// <returns>Error code</returns>
        public int getSCPIPort(out UInt32 Port)
        {
            int _status;

            _status = TLWAVE.PInvoke.getSCPIPort(_handle, out Port);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the port number for the Device Firmware Update protocol. Default is 5300.
        /// </summary>
        /// <param name="Port">Port for the Device Firmware Update protocol</param>
        /// <returns>Error code</returns>
        public int setDFUPort(UInt32 Port)
        {
            int _status;

            // The same UInt32 width applies as for the web port, and the default is 5300.
            _status = TLWAVE.PInvoke.setDFUPort(_handle, Port);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Get the configured port number of the Device Firmware Update protocol. Default is 5300.
        /// </summary>
        /// <param name="Port">Returns the Port for the Device Firmware Update protocol</param>
        /// <returns>Error code</returns>
        public int getDFUPort(out UInt32 Port)
        {
            int _status;

            _status = TLWAVE.PInvoke.getDFUPort(_handle, out Port);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This function enables or disables the LAN propagation of device details
        /// </summary>
        /// <param name="Enable">If True, LAN propagation is enabled. If False, LAN propagation is disabled.</param>
        /// <returns>Error code</returns>
        public int setLANPropagation(Boolean Enable)
        {
            int _status;

            // true becomes 1 and false becomes 0.
            _status = TLWAVE.PInvoke.setLANPropagation(_handle, Convert.ToUInt16(Enable));
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Return the current state of the LAN propagation
        /// </summary>
        /// <param name="Enable">Returns the current state of the LAN propagation. True = Enabled, False = Disabled</param>
        /// <returns>Error code</returns>
        public int getLANPropagation(out Boolean Enable)
        {
            UInt16 _TmpVariable;
            int _status;

            _status = TLWAVE.PInvoke.getLANPropagation(_handle, out _TmpVariable);
            // Any nonzero value becomes true.
            Enable = Convert.ToBoolean(_TmpVariable);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This function enables or disables the network service. If disabled no other device will detect the device if it searches the LAN. The device itself is still reachable via calling the IP address directly. A restart is needed.
        /// </summary>
        /// <param name="Enable">If True, Network discovery is enabled. If False, Network discovery is disabled.</param>
        /// <returns>Error code</returns>
        public int setEnableNetSearch(Boolean Enable)
        {
            int _status;

            // true becomes 1 and false becomes 0. The summary says the device needs a restart
            // before discovery follows the new setting.
            _status = TLWAVE.PInvoke.setEnableNetSearch(_handle, Convert.ToUInt16(Enable));
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Return the current state of the network discovery feature.
        /// </summary>
        /// <param name="Enable">Returns the current state of the network discovery. True = enabled.</param>
        /// <returns>Error code</returns>
        public int getEnableNetSearch(out Boolean Enable)
        {
            UInt16 _TmpVariable;
            int _status;

            _status = TLWAVE.PInvoke.getEnableNetSearch(_handle, out _TmpVariable);
            // Any nonzero value becomes true.
            Enable = Convert.ToBoolean(_TmpVariable);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the IP for which the device shall answer if the device is asked via Network discovery feature.
        /// </summary>
        /// <param name="Net_mask">if the device shall answer</param>
        /// <returns>Error code</returns>
        public int setNetSearchMask(string Net_mask)
        {
            int _status;

            _status = TLWAVE.PInvoke.setNetSearchMask(_handle, Net_mask);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Set the unit for power measurements.
        /// </summary>
        /// <param name="Unit">Set TLWAVE_UNIT_ABSOLUTE to use dBm or TLWAVE_UNIT_RELATIVE for dB.</param>
        /// <returns>Error code</returns>
        public int setUnit(Byte Unit)
        {
            int _status;

            // Changes the unit that measPower reports. TLWAVE_UNIT_ABSOLUTE gives dBm, where 0 dBm
            // is 1 mW and -30 dBm is 1 µW. TLWAVE_UNIT_RELATIVE gives dB, a ratio with no absolute
            // level, so a stored dBm reading and a dB reading cannot be compared directly.
            _status = TLWAVE.PInvoke.setUnit(_handle, Unit);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Return the unit for power measurements.
        /// </summary>
        /// <param name="Unit">Gets TLWAVE_UNIT_ABSOLUTE if absolute dBm unit is used or TLWAVE_UNIT_RELATIVE if relative dB unit for the optical power is used.</param>
        /// <returns>Error code</returns>
        public int getUnit(out Byte Unit)
        {
            int _status;

            _status = TLWAVE.PInvoke.getUnit(_handle, out Unit);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Sets the measuring mode.
        /// </summary>
        /// <param name="Mode">Set TLWAVE_MODE_INTERRUPT for quick measuring modes. Set TLWAVE_MODE_INTERRUPT_5P for super precise measurement modes. Both interrupt the TOPTICA laser during measurement and cannot be used twice at the same time. Non-interruptible Measuring is currently not implemented.</param>
        /// <returns>Error code</returns>
        public int setMode(UInt16 Mode)
        {
            int _status;

            // Mode is a UInt16, while setUnit, setReferenceSource and setAnalogOutputState take a
            // Byte. The TLWAVE_MODE_* constants have to be passed at this width.
            _status = TLWAVE.PInvoke.setMode(_handle, Mode);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Gets the measuring mode.
        /// </summary>
        /// <param name="Mode">Gets TLWAVE_MODE_INTERRUPT if quick measuring mode is used or TLWAVE_MODE_INTERRUPT_5P if super precise mode is used. Non-interruptible Measuring is currently not implemented.</param>
        /// <returns>Error code</returns>
        public int getMode(out UInt16 Mode)
        {
            int _status;

            // Comes back as a UInt16, matching setMode.
            _status = TLWAVE.PInvoke.getMode(_handle, out Mode);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Sets the reference source.
        /// </summary>
        /// <param name="Souce">Set TLWAVE_SOURCE_INTERNAL to use the internal reference, TLWAVE_SOURCE_EXTERNAL for a manually entered external reference or TLWAVE_SOURCE_LASER to let a connected laser generate the internal reference.</param>
        /// <returns>Error code</returns>
        public int setReferenceSource(Byte Souce)
        {
            int _status;

            // With TLWAVE_SOURCE_EXTERNAL the driver uses the wavelength from
            // setReferenceWavelength. Setting that wavelength does not switch the source by
            // itself, so both calls are needed.
            _status = TLWAVE.PInvoke.setReferenceSource(_handle, Souce);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Gets the reference source.
        /// </summary>
        /// <param name="Source">Returns TLWAVE_SOURCE_INTERNAL for the internal reference, TLWAVE_SOURCE_EXTERNAL for a manually entered external reference or TLWAVE_SOURCE_LASER for the connected laser.</param>
        /// <returns>Error code</returns>
        public int getReferenceSource(out Byte Source)
        {
            int _status;

            _status = TLWAVE.PInvoke.getReferenceSource(_handle, out Source);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Sets the reference wavelength for external reference source. The reference source is not activated.
        /// </summary>
        /// <param name="Wavelength">Value range 100nm to 10.000nm.</param>
        /// <returns>Error code</returns>
        public int setReferenceWavelength(Double Wavelength)
        {
            int _status;

            // The value is in nanometres, in the range 100 nm to 10,000 nm. For example, pass
            // 1550.0 for 1550 nm, not 1.55e-6 in metres.
            _status = TLWAVE.PInvoke.setReferenceWavelength(_handle, Wavelength);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Returns the reference wavelength for external reference source.
        /// </summary>
        /// <param name="Wavelength">Value range 100nm to 10.000nm.</param>
        /// <returns>Error code</returns>
        public int getReferenceWavelength(out Double Wavelength)
        {
            int _status;

            _status = TLWAVE.PInvoke.getReferenceWavelength(_handle, out Wavelength);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Sets the Analog Output state.
        /// </summary>
        /// <param name="State">TLWAVE_AO_OFF switches the output off. TLWAVE_AO_ON reads the wavelength value continuous from the light spectrum an converts it into a voltage on X1.</param>
        /// <returns>Error code</returns>
        public int setAnalogOutputState(Byte State)
        {
            int _status;

            // The Byte value must be TLWAVE_AO_OFF or TLWAVE_AO_ON.
            _status = TLWAVE.PInvoke.setAnalogOutputState(_handle, State);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Gets the Analog Output state.
        /// </summary>
        /// <param name="State">Gets TLWAVE_AO_OFF if the output is off. TLWAVE_AO_ON if it is on, so that the wavelength value is continuously converted from light spectrum to a voltage on X1.</param>
        /// <returns>Error code</returns>
        public int getAnalogOutputState(out Byte State)
        {
            int _status;

            _status = TLWAVE.PInvoke.getAnalogOutputState(_handle, out State);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Sets the Analog Output slope value.
        /// </summary>
        /// <param name="Slope">Analog slope between -100 and 20</param>
        /// <returns>Error code</returns>
        public int setAnalogOutputSlope(Double Slope)
        {
            int _status;

            // A slope outside what the driver accepts comes back as a negative status and throws
            // here.
            _status = TLWAVE.PInvoke.setAnalogOutputSlope(_handle, Slope);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Gets the Analog Output slope value.
        /// </summary>
        /// <param name="Slope">Analog slope between -10 and 2</param>
        /// <returns>Error code</returns>
        public int getAnalogOutputSlope(out Double Slope)
        {
            int _status;

            _status = TLWAVE.PInvoke.getAnalogOutputSlope(_handle, out Slope);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Sets the Analog Output center value.
        /// </summary>
        /// <param name="Center">Wavelength value (in nm) to set the center</param>
        /// <returns>Error code</returns>
        public int setAnalogOutputCenter(Double Center)
        {
            int _status;

            // The centre is given in nm; for example, 1064.0 means 1064 nm.
            _status = TLWAVE.PInvoke.setAnalogOutputCenter(_handle, Center);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Gets the Analog Output center value.
        /// </summary>
        /// <param name="Center">Wavelength value (in nm) of the center</param>
        /// <returns>Error code</returns>
        public int getAnalogOutputCenter(out Double Center)
        {
            int _status;

            // Read back in nm, the same unit setAnalogOutputCenter takes.
            _status = TLWAVE.PInvoke.getAnalogOutputCenter(_handle, out Center);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Used to start calibration against an external reference source.
        /// </summary>
        /// <param name="wavelength">Reference wavelength in nm.</param>
        /// <returns>Error code</returns>
        public int startWavelengthCalibration(Double wavelength)
        {
            int _status;

            // This only starts the calibration. Returning without an exception means the start was
            // accepted, not that the calibration succeeded. Progress and outcome come from
            // getCalibrationState and getApplicationError, and getCalibrationWavelength reads back
            // the wavelength passed here, in nm.
            _status = TLWAVE.PInvoke.startWavelengthCalibration(_handle, wavelength);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Gets the status of last commanded calibration against an external reference source.
        /// </summary>
        /// <param name="statuscode">Calibration status value.</param>
        /// <returns>Error code</returns>
        public int getCalibrationState(out Int16 statuscode)
        {
            int _status;

            // The Int16 statuscode reports the state of the calibration. It is unrelated to the
            // driver status this method returns, which is already 0 or positive here.
            _status = TLWAVE.PInvoke.getCalibrationState(_handle, out statuscode);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Gets the timestamp of last commanded calibration against an external reference source.
        /// </summary>
        /// <param name="timestamp">Date and time in seconds since 2000.</param>
        /// <returns>Error code</returns>
        public int getCalibrationTimestamp(out Int64 timestamp)
        {
            int _status;

            // The result is a count of seconds from the start of 2000, held in an Int64. For
            // example, 86400 is exactly one day after that origin and 3600 one hour. Convert it by
            // adding the seconds to that origin instead of treating it as Unix time.
            _status = TLWAVE.PInvoke.getCalibrationTimestamp(_handle, out timestamp);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Gets the wavelength of last commanded calibration against an external reference source.
        /// </summary>
        /// <param name="wavelength">Reference wavelength in nm.</param>
        /// <returns>Error code</returns>
        public int getCalibrationWavelength(out Double wavelength)
        {
            int _status;

            _status = TLWAVE.PInvoke.getCalibrationWavelength(_handle, out wavelength);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Gets the error code of the current calibration.
        /// </summary>
        /// <param name="Error_Code">Code regarding the error.</param>
        /// <returns>Error code</returns>
        public int getApplicationError(out Int16 Error_Code)
        {
            int _status;

            // Error_Code here is an error reported for the calibration, separate from the driver
            // status that TestForError checks. A zero return from this method means the query
            // worked, not that the calibration had no error.
            _status = TLWAVE.PInvoke.getApplicationError(_handle, out Error_Code);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This command reads the wavelength value from the light spectrum.
        /// </summary>
        /// <param name="Wavelength">Measured value</param>
        /// <param name="Significant_Figures">The significant figures of the result, that can differ depending on the measuring mode.</param>
        /// <returns>Error code</returns>
        public int measWavelength(out Double Wavelength, out UInt32 Significant_Figures)
        {
            int _status;

            // Significant_Figures tells how many digits of Wavelength are meaningful, and the
            // number depends on the mode set with setMode. For example, with 7 significant figures
            // a reading of 1550.123456 nm should be shown as 1550.123.
            _status = TLWAVE.PInvoke.measWavelength(_handle, out Wavelength, out Significant_Figures);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This command reads the integrated power value from the light spectrum.
        /// </summary>
        /// <param name="Power">Measured value</param>
        /// <returns>Error code</returns>
        public int measPower(out Double Power)
        {
            int _status;

            // The value is in whichever unit setUnit last selected, dBm or dB.
            _status = TLWAVE.PInvoke.measPower(_handle, out Power);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This command reads the reference power value from the light spectrum.
        /// </summary>
        /// <param name="Signal">Measured value</param>
        /// <returns>Error code</returns>
        public int measReferenceSignal(out Double Signal)
        {
            int _status;

            _status = TLWAVE.PInvoke.measReferenceSignal(_handle, out Signal);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This command reads the coherence length value from the light spectrum.
        /// </summary>
        /// <param name="Coherence_Length">Measured value</param>
        /// <returns>Error code</returns>
        public int measCoherenceLength(out Double Coherence_Length)
        {
            int _status;

            _status = TLWAVE.PInvoke.measCoherenceLength(_handle, out Coherence_Length);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This command reads the optical path difference value from the light spectrum.
        /// </summary>
        /// <param name="Opd">Measured value</param>
        /// <returns>Error code</returns>
        public int measOpticalPathDifference(out Double Opd)
        {
            int _status;

            _status = TLWAVE.PInvoke.measOpticalPathDifference(_handle, out Opd);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This function queries a value from an instrument's error queue.
        /// </summary>
        /// <param name="Error_Code">The errorcode returned from the instrument. The parameter Error_Code is a numeric value where 0 means no error (.ErrorCode.ERROR_NONE) and a a positive value (.ErrorCode) means error.</param>
        /// <param name="Error_Message">This control returns the error message string for the Error_code returned from the instrument. The buffer must contain at least 256 bytes allocated.</param>
        /// <returns>Error code</returns>
        public int error_query(out Int32 Error_Code, StringBuilder Error_Message)
        {
            int _status;

            // TestForError never calls this, so errors queued inside the instrument surface only
            // through this call. Error_Message needs a capacity of at least 256. An Error_Code of
            // 0 means no error, and this is separate from the status this method returns.
            _status = TLWAVE.PInvoke.error_query(_handle, out Error_Code, Error_Message);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// Returns the revision of the instrument driver, and the firmware revision of the instrument being used. The firmware revision is always returned from the device.
        /// </summary>
        /// <param name="Instrument_Driver_Revision">This control returns the instrument driver software current revision. The buffer must contain at least 256 bytes.</param>
        /// <param name="Firmware_Revision">This control returns the firmware revision of the instrument being used. The buffer must contain at least 256 bytes.</param>
        /// <returns>Error code</returns>
        public int revision_query(StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision)
        {
            int _status;

            // Both buffers need a capacity of at least 256 before the call.
            _status = TLWAVE.PInvoke.revision_query(_handle, Instrument_Driver_Revision, Firmware_Revision);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This function returns the &quot;Instrument Manufacturer&quot;, the &quot;Device Name&quot;, the &quot;Serial Number&quot;, and the &quot;Firmware Revision&quot; of the instrument being used. The buffers must contain at least 256 bytes.
        /// </summary>
        /// <param name="Manufacturer_Name">Monfacturer name of the device. The buffer must contain at least 256 bytes.</param>
        /// <param name="Device_Name">Device name (model) of the device. The buffer must contain at least 256 bytes.</param>
        /// <param name="Serial_Number">Serial number of the device. The buffer must contain at least 256 bytes.</param>
        /// <param name="Firmware_Revision">Firmware revision of the device The buffer must contain at least 256 bytes.</param>
        /// <returns>Error code</returns>
        public int identificationQuery(StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision)
        {
            int _status;

            // All four buffers need a capacity of at least 256 before the call.
            _status = TLWAVE.PInvoke.identificationQuery(_handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This function writes a user-specified string to the instrument.
        /// </summary>
        /// <param name="Command">User SCPI command to write to the instrument</param>
        /// <returns>Error code</returns>
        public int writeRaw(string Command)
        {
            int _status;

            // This bypasses the typed methods above. The wrapper keeps no instrument settings of
            // its own, only the handle and the disposed flag, so nothing here needs to be brought
            // in line after a raw command.
            _status = TLWAVE.PInvoke.writeRaw(_handle, Command);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
        /// <summary>
        /// This function read a string from the instrument. The buffer which returns the value must be allocated.
        /// </summary>
        /// <param name="Buffer">The user allocated buffer in which to return the data</param>
        /// <param name="Size">The size of the user allocated buffer</param>
        /// <param name="Return_Count">Returns the number of bytes actually returned</param>
        /// <returns>Error code</returns>
        public int readRaw(StringBuilder Buffer, UInt32 Size, out UInt32 Return_Count)
        {
            int _status;

            // Size should not exceed Buffer.Capacity. The marshaller allocates only Capacity
            // characters, while the driver may write up to Size bytes. Return_Count reports how
            // many bytes came back. Because of LPStr marshalling, the string seen in Buffer ends
            // at the first zero byte.
            _status = TLWAVE.PInvoke.readRaw(_handle, Buffer, Size, out Return_Count);
            TLWAVE.PInvoke.TestForError(_handle, _status);
            return _status;
        }
    
    /// <summary>
    /// Closes the instrument driver and releases all resources allocated for the instrument.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        // The handle is already closed at this point. Finalization would only repeat work that the
        // _disposed check skips anyway.
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// The disposing flag is not consulted: Dispose() and the finalizer both close the native
    /// handle the same way. After the first call, later calls only set the flag again.
    /// </summary>
    void Dispose(bool disposing)
    {
        // Prevents a second close. It also skips close for an object whose string constructor
        // failed, because _disposed stays true in that case.
        if(!this._disposed)
            {  
                // The status returned by close is discarded rather than passed to TestForError, so
                // disposing never throws a driver error.
                PInvoke.close(_handle);
                // After this, Handle returns IntPtr.Zero, and any later call through this instance
                // hands a zero handle to the driver.
                this._handle = new System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero);
            }
        // Set outside the if, so the object counts as disposed whether or not it held an open
        // handle.
        this._disposed = true;
    }
    /// <summary>
    /// TLWAVE_32.dll is loaded on the first call into this class, so a missing DLL shows up as
    /// DllNotFoundException from the first wrapper call; with the string constructor that is init.
    /// Every entry point is StdCall and passes strings as ANSI (LPStr). A StringBuilder argument is
    /// marshalled as a native buffer sized from its current Capacity, so callers must set that
    /// capacity before the call, for example new StringBuilder(256) wherever a summary asks for at
    /// least 256 bytes. Each out parameter type must keep the width the native function writes.
    /// Byte, UInt16, Int16, UInt32, Int64 and Double are not interchangeable in these declarations.
    /// </summary>
    class PInvoke
    {
        /// <summary>
        /// This function must be called before any other function in the driver. After initialization there exists an active communication between the instrument and the driver. This function opens an instrument driver session for a given Resource_Name, and performs the following initialization actions:-If the Reset_Device if True, it resets the instrument to a known state and sends initialization commands to it.
        ///-If the ID_Query parameter is True, it queries the instrument ID and checks that the instrument is compatible with this driver.-Returns an Instrument Handle which is used in all subsequent calls to the other driver functions.
        /// </summary>
        /// <param name="Resource_Name">The Resource Name (VISA Resource Descriptor) of the instrument. A description of the syntax can be found at page 38 of the VISA RM Specification.NOTES: 1) You can run the IVI Connection Expert to see the format of the Resource Name that it produces.2) If using Keysight VISA as the VISA vendor, run the Keysight Connection Expert to see the format of the Resource Name that it produces.</param>
        /// <param name="ID_Query">Specifies whether an identification query is performed during the initialization process.VI_ON              (Default Value): An identification query is performed.VI_OFF: No identification query is performed.TLWAVE driver checks the instrument ID. If an instrument with an ID different from the Instrument ID (Model_Name) the TLWAVE driver as been programmed for is found an error is returned.If the  TLWAVE driver has been programmed for the same Instrument ID the query returns instrument manufacturer, instrument name, instrument serial number and instrument firmware revision.</param>
        /// <param name="Reset_Device">Specifies whether to reset the instrument during the initialization process.VI_ON (Default Value): The instrument is reset.VI_OFF: Instrument is not reset.</param>
        /// <param name="Instrument_Handle">For reinitialization only: The current Instrument_Handle to reinitialize</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_init" , CallingConvention=CallingConvention.StdCall)]
        public static extern int init([MarshalAs(UnmanagedType.LPStr)] string Resource_Name, UInt16 ID_Query, UInt16 Reset_Device, out IntPtr Instrument_Handle);
        /// <summary>
        /// This function searches the system for connected sensor supported by the TLWAVE instrument driver
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Resource_Count">Returns the number of instruments found</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_findRsrc" , CallingConvention=CallingConvention.StdCall)]
        public static extern int findRsrc(HandleRef Instrument_Handle, out UInt32 Resource_Count);
        /// <summary>
        /// Returns the resource descriptor of the device matching the specified Index
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Index">An index value from 0 to (number of resources -1)</param>
        /// <param name="Resource_Name">Returns the resource descriptor of the device matching the specified index</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getRsrcName" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getRsrcName(HandleRef Instrument_Handle, UInt32 Index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Resource_Name);
        /// <summary>
        /// Returns information about the given instrument resource
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Index">An index value from 0 to (number of resources -1)</param>
        /// <param name="Model_Name">Returns the instrument model name of the device</param>
        /// <param name="Serial_Number">Returns the serial number of the given instrument resource</param>
        /// <param name="Manufacturer">Returns name of the instrument manufacturer</param>
        /// <param name="Resource_Available">Returns if the given resource is already open by another program (FALSE) or if is available for opening</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getRsrcInfo" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getRsrcInfo(HandleRef Instrument_Handle, UInt32 Index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Model_Name, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Serial_Number, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Manufacturer, out UInt16 Resource_Available);
        /// <summary>
        /// Writes a value to the specified register
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Register_ID">A valid Register ID number</param>
        /// <param name="Value">Veriable containing the value to be written</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_writeRegister" , CallingConvention=CallingConvention.StdCall)]
        public static extern int writeRegister(HandleRef Instrument_Handle, Int16 Register_ID, Int16 Value);
        /// <summary>
        /// Reads the contents of the specified register
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Register_ID">A valid Register ID number</param>
        /// <param name="Value">Returns the contents of the register as an integer value</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_readRegister" , CallingConvention=CallingConvention.StdCall)]
        public static extern int readRegister(HandleRef Instrument_Handle, Int16 Register_ID, out Int16 Value);
        /// <summary>
        /// Set the device to a defined state
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_presetRegister" , CallingConvention=CallingConvention.StdCall)]
        public static extern int presetRegister(HandleRef Instrument_Handle);
        /// <summary>
        /// This command sets the date and time and enables time stamping of measurement results and error messages stored in the TLWAVE unit's internal protocol memory.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Year">year as value from 2000 to 2099</param>
        /// <param name="Month">Month as value from 1 (January) to 12 (December)</param>
        /// <param name="Day">Day of the month as value from 1 to 31</param>
        /// <param name="Hour">Hour of the day as value from 0 to 23</param>
        /// <param name="Minute">Minute of the hour as value from 0 to 59</param>
        /// <param name="Second">Second of the minute as value from 0 to 59</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setTime" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setTime(HandleRef Instrument_Handle, Int16 Year, Int16 Month, Int16 Day, Int16 Hour, Int16 Minute, Int16 Second);
        /// <summary>
        /// This command returns the date and time stamps of the measurement results stored in the TLWAVE unit's internal protocol memory.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Year">Returns the year</param>
        /// <param name="Month">Returns the month</param>
        /// <param name="Day">Returns the day</param>
        /// <param name="Hour">Returns the hour</param>
        /// <param name="Minute">Returns the minute</param>
        /// <param name="Second">Returns the second</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getTime" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getTime(HandleRef Instrument_Handle, out Int16 Year, out Int16 Month, out Int16 Day, out Int16 Hour, out Int16 Minute, out Int16 Second);
        /// <summary>
        /// Set the brightness value for displaying a measurement.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Brightness">Current brightness value in %</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setDispBrightness" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setDispBrightness(HandleRef Instrument_Handle, Double Brightness);
        /// <summary>
        /// Read the current brightness value of the display.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Brightness">Current brightness value in %</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getDispBrightness" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getDispBrightness(HandleRef Instrument_Handle, out Double Brightness);
        /// <summary>
        /// Set the IP address to use. Once set, this address will be used after each reboot.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="IP_Address">Sets the IP address of the device</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setIPAddress" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setIPAddress(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] string IP_Address);
        /// <summary>
        /// Read the current IP address.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="IP_Address">IP address as a string</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getIPAddress" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getIPAddress(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IP_Address);
        /// <summary>
        /// Set the IP mask to use. Once set, this mask will be used after each reboot.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="IP_Mask">Sets the IP mask of the device</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setIPMask" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setIPMask(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] string IP_Mask);
        /// <summary>
        /// Read the current IP mask.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="IP_Mask">IP mask as a string</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getIPMask" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getIPMask(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IP_Mask);
        /// <summary>
        /// Read the current MAC address.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="MAC_Address">Returns the MAC address as a 6 byte long string</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getMACAddress" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getMACAddress(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder MAC_Address);
        /// <summary>
        /// This function switches the DHCP service on or off. The current value is stored in EEPROM.
        /// YES: Switches DHCP service on (IP address, IP mask will be ignored)NO: Switches DHCP service off (IP address, IP mask will be used)
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="DHCP">YES: Switches DHCP service on (IP address, IP mask will be ignored).                             NO: Switches DHCP service off (IP address, IP mask will be used)</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setDHCP" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setDHCP(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] string DHCP);
        /// <summary>
        /// This functions returns the current status of the DHCP feature. The value is returned from EEPROM. The DHCP function is described at setDHCP.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="DHCP">YES: DHCP is switched on. NO: DHCP is switched off.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getDHCP" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getDHCP(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder DHCP);
        /// <summary>
        /// Set the Network Hostname of the device as string. This setting will be used after boot if the Hostname-Device setting is chosen. AutoDetect reduces the Hostname to the last 6 digits of the serial number of the device.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Hostname">Network Hostname</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setHostname" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setHostname(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] string Hostname);
        /// <summary>
        /// Returns the Network Hostname as string. The Hostname is taken as-is, the same string as provided by setHostname is returned.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Hostname">Returns the hostname</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getHostname" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getHostname(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Hostname);
        /// <summary>
        /// Set the port number for the internal Web server. Default is 80.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Port">Port for the Webserver</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setWebPort" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setWebPort(HandleRef Instrument_Handle, UInt32 Port);
        /// <summary>
        /// Get the configured port number of the internal web server. Default is 80.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Port">Returns the Port of the web server.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getWebPort" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getWebPort(HandleRef Instrument_Handle, out UInt32 Port);
        /// <summary>
        /// Enable or disable logging in to the device used by the web access via a password.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Old_Password">Set the Old Password</param>
        /// <param name="New_Password">Set the New Password</param>
        /// <param name="Encryption">If True, the password protection is enabled. If False, it is disabled.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setEncryption" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setEncryption(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] string Old_Password, [MarshalAs(UnmanagedType.LPStr)] string New_Password, UInt16 Encryption);
        /// <summary>
        /// Read the current encrytion password and state (enabled or disabled).
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Password">Returns the current password used when encryption is enabled</param>
        /// <param name="Encryption">Returns the current state of the password encryption (enabled or disabled). True = encryption is enabled.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getEncryption" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getEncryption(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Password, out UInt16 Encryption);
        /// <summary>
        /// Set the port number for the Device Dependent SCPI protocol. Default is 5200.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Port">Port for the SCPI protocol</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setSCPIPort" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setSCPIPort(HandleRef Instrument_Handle, UInt32 Port);
        /// <summary>
        /// Get the configured port number of the Device Dependent SCPI protocol. Default is 5200.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Port">Returns the Port for the SCPI protocol</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getSCPIPort" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getSCPIPort(HandleRef Instrument_Handle, out UInt32 Port);
        /// <summary>
        /// Set the port number for the Device Firmware Update protocol. Default is 5300.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Port">Port for the Device Firmware Update protocol</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setDFUPort" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setDFUPort(HandleRef Instrument_Handle, UInt32 Port);
        /// <summary>
        /// Get the configured port number of the Device Firmware Update protocol. Default is 5300.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Port">Returns the Port for the Device Firmware Update protocol</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getDFUPort" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getDFUPort(HandleRef Instrument_Handle, out UInt32 Port);
        /// <summary>
        /// This function enables or disables the LAN propagation of device details
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Enable">If True, LAN propagation is enabled. If False, LAN propagation is disabled.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setLANPropagation" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setLANPropagation(HandleRef Instrument_Handle, UInt16 Enable);
        /// <summary>
        /// Return the current state of the LAN propagation
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Enable">Returns the current state of the LAN propagation. True = Enabled, False = Disabled</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getLANPropagation" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getLANPropagation(HandleRef Instrument_Handle, out UInt16 Enable);
        /// <summary>
        /// This function enables or disables the network service. If disabled no other device will detect the device if it searches the LAN. The device itself is still reachable via calling the IP address directly. A restart is needed.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Enable">If True, Network discovery is enabled. If False, Network discovery is disabled.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setEnableNetSearch" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setEnableNetSearch(HandleRef Instrument_Handle, UInt16 Enable);
        /// <summary>
        /// Return the current state of the network discovery feature.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Enable">Returns the current state of the network discovery. True = enabled.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getEnableNetSearch" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getEnableNetSearch(HandleRef Instrument_Handle, out UInt16 Enable);
        /// <summary>
        /// Set the IP for which the device shall answer if the device is asked via Network discovery feature.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Net_mask">if the device shall answer</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setNetSearchMask" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setNetSearchMask(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] string Net_mask);
        /// <summary>
        /// Set the unit for power measurements.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Unit">Set TLWAVE_UNIT_ABSOLUTE to use dBm or TLWAVE_UNIT_RELATIVE for dB.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setUnit" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setUnit(HandleRef Instrument_Handle, Byte Unit);
        /// <summary>
        /// Return the unit for power measurements.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Unit">Gets TLWAVE_UNIT_ABSOLUTE if absolute dBm unit is used or TLWAVE_UNIT_RELATIVE if relative dB unit for the optical power is used.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getUnit" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getUnit(HandleRef Instrument_Handle, out Byte Unit);
        /// <summary>
        /// Sets the measuring mode.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Mode">Set TLWAVE_MODE_INTERRUPT for quick measuring modes. Set TLWAVE_MODE_INTERRUPT_5P for super precise measurement modes. Both interrupt the TOPTICA laser during measurement and cannot be used twice at the same time. Non-interruptible Measuring is currently not implemented.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setMode" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setMode(HandleRef Instrument_Handle, UInt16 Mode);
        /// <summary>
        /// Gets the measuring mode.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Mode">Gets TLWAVE_MODE_INTERRUPT if quick measuring mode is used or TLWAVE_MODE_INTERRUPT_5P if super precise mode is used. Non-interruptible Measuring is currently not implemented.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getMode" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getMode(HandleRef Instrument_Handle, out UInt16 Mode);
        /// <summary>
        /// Sets the reference source.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Souce">Set TLWAVE_SOURCE_INTERNAL to use the internal reference, TLWAVE_SOURCE_EXTERNAL for a manually entered external reference or TLWAVE_SOURCE_LASER to let a connected laser generate the internal reference.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setReferenceSource" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setReferenceSource(HandleRef Instrument_Handle, Byte Souce);
        /// <summary>
        /// Gets the reference source.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Source">Returns TLWAVE_SOURCE_INTERNAL for the internal reference, TLWAVE_SOURCE_EXTERNAL for a manually entered external reference or TLWAVE_SOURCE_LASER for the connected laser.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getReferenceSource" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getReferenceSource(HandleRef Instrument_Handle, out Byte Source);
        /// <summary>
        /// Sets the reference wavelength for external reference source. The reference source is not activated.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Wavelength">Value range 100nm to 10.000nm.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setReferenceWavelength" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setReferenceWavelength(HandleRef Instrument_Handle, Double Wavelength);
        /// <summary>
        /// Returns the reference wavelength for external reference source.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Wavelength">Value range 100nm to 10.000nm.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getReferenceWavelength" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getReferenceWavelength(HandleRef Instrument_Handle, out Double Wavelength);
        /// <summary>
        /// Sets the Analog Output state.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="State">TLWAVE_AO_OFF switches the output off. TLWAVE_AO_ON reads the wavelength value continuous from the light spectrum an converts it into a voltage on X1.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setAnalogOutputState" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setAnalogOutputState(HandleRef Instrument_Handle, Byte State);
        /// <summary>
        /// Gets the Analog Output state.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="State">Gets TLWAVE_AO_OFF if the output is off. TLWAVE_AO_ON if it is on, so that the wavelength value is continuously converted from light spectrum to a voltage on X1.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getAnalogOutputState" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getAnalogOutputState(HandleRef Instrument_Handle, out Byte State);
        /// <summary>
        /// Sets the Analog Output slope value.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Slope">Analog slope between -100 and 20</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setAnalogOutputSlope" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setAnalogOutputSlope(HandleRef Instrument_Handle, Double Slope);
        /// <summary>
        /// Gets the Analog Output slope value.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Slope">Analog slope between -10 and 2</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getAnalogOutputSlope" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getAnalogOutputSlope(HandleRef Instrument_Handle, out Double Slope);
        /// <summary>
        /// Sets the Analog Output center value.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Center">Wavelength value (in nm) to set the center</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_setAnalogOutputCenter" , CallingConvention=CallingConvention.StdCall)]
        public static extern int setAnalogOutputCenter(HandleRef Instrument_Handle, Double Center);
        /// <summary>
        /// Gets the Analog Output center value.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Center">Wavelength value (in nm) of the center</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getAnalogOutputCenter" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getAnalogOutputCenter(HandleRef Instrument_Handle, out Double Center);
        /// <summary>
        /// Used to start calibration against an external reference source.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="wavelength">Reference wavelength in nm.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_startWavelengthCalibration" , CallingConvention=CallingConvention.StdCall)]
        public static extern int startWavelengthCalibration(HandleRef Instrument_Handle, Double wavelength);
        /// <summary>
        /// Gets the status of last commanded calibration against an external reference source.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="statusCode">Calibration status value.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getCalibrationState" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getCalibrationState(HandleRef Instrument_Handle, out Int16 statusCode);
        /// <summary>
        /// Gets the timestamp of last commanded calibration against an external reference source.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="timestamp">Date and time in seconds since 2000.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getCalibrationTimestamp" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getCalibrationTimestamp(HandleRef Instrument_Handle, out Int64 timestamp);
        /// <summary>
        /// Gets the wavelength of last commanded calibration against an external reference source.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="wavelength">Reference wavelength in nm.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getCalibrationWavelength" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getCalibrationWavelength(HandleRef Instrument_Handle, out Double wavelength);
        /// <summary>
        /// Gets the error code of the current calibration.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="errorCode">Code regarding the error.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_getApplicationError" , CallingConvention=CallingConvention.StdCall)]
        public static extern int getApplicationError(HandleRef Instrument_Handle, out Int16 errorCode);
        /// <summary>
        /// This command reads the wavelength value from the light spectrum.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Wavelength">Measured value</param>
        /// <param name="Significant_Figures">The significant figures of the result, that can differ depending on the measuring mode.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_measWavelength" , CallingConvention=CallingConvention.StdCall)]
        public static extern int measWavelength(HandleRef Instrument_Handle, out Double Wavelength, out UInt32 Significant_Figures);
        /// <summary>
        /// This command reads the integrated power value from the light spectrum.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Power">Measured value</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_measPower" , CallingConvention=CallingConvention.StdCall)]
        public static extern int measPower(HandleRef Instrument_Handle, out Double Power);
        /// <summary>
        /// This command reads the reference power value from the light spectrum.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Signal">Measured value</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_measReferenceSignal" , CallingConvention=CallingConvention.StdCall)]
        public static extern int measReferenceSignal(HandleRef Instrument_Handle, out Double Signal);
        /// <summary>
        /// This command reads the coherence length value from the light spectrum.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Coherence_Length">Measured value</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_measCoherenceLength" , CallingConvention=CallingConvention.StdCall)]
        public static extern int measCoherenceLength(HandleRef Instrument_Handle, out Double Coherence_Length);
        /// <summary>
        /// This command reads the optical path difference value from the light spectrum.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Opd">Measured value</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_measOpticalPathDifference" , CallingConvention=CallingConvention.StdCall)]
        public static extern int measOpticalPathDifference(HandleRef Instrument_Handle, out Double Opd);
        /// <summary>
        /// This function queries a value from an instrument's error queue.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Error_Code">The errorcode returned from the instrument. The parameter Error_Code is a numeric value where 0 means no error (.ErrorCode.ERROR_NONE) and a a positive value (.ErrorCode) means error.</param>
        /// <param name="Error_Message">This control returns the error message string for the Error_code returned from the instrument. The buffer must contain at least 256 bytes allocated.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_error_query" , CallingConvention=CallingConvention.StdCall)]
        public static extern int error_query(HandleRef Instrument_Handle, out Int32 Error_Code, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Error_Message);
        /// <summary>
        /// Returns the revision of the instrument driver, and the firmware revision of the instrument being used. The firmware revision is always returned from the device.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Instrument_Driver_Revision">This control returns the instrument driver software current revision. The buffer must contain at least 256 bytes.</param>
        /// <param name="Firmware_Revision">This control returns the firmware revision of the instrument being used. The buffer must contain at least 256 bytes.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_revision_query" , CallingConvention=CallingConvention.StdCall)]
        public static extern int revision_query(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Instrument_Driver_Revision, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Firmware_Revision);
        /// <summary>
        /// This function returns the &quot;Instrument Manufacturer&quot;, the &quot;Device Name&quot;, the &quot;Serial Number&quot;, and the &quot;Firmware Revision&quot; of the instrument being used. The buffers must contain at least 256 bytes.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Manufacturer_Name">Monfacturer name of the device. The buffer must contain at least 256 bytes.</param>
        /// <param name="Device_Name">Device name (model) of the device. The buffer must contain at least 256 bytes.</param>
        /// <param name="Serial_Number">Serial number of the device. The buffer must contain at least 256 bytes.</param>
        /// <param name="Firmware_Revision">Firmware revision of the device The buffer must contain at least 256 bytes.</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_identificationQuery" , CallingConvention=CallingConvention.StdCall)]
        public static extern int identificationQuery(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Manufacturer_Name, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Device_Name, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Serial_Number, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Firmware_Revision);
        /// <summary>
        /// This function writes a user-specified string to the instrument.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Command">User SCPI command to write to the instrument</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_writeRaw" , CallingConvention=CallingConvention.StdCall)]
        public static extern int writeRaw(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] string Command);
        /// <summary>
        /// This function read a string from the instrument. The buffer which returns the value must be allocated.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Buffer">The user allocated buffer in which to return the data</param>
        /// <param name="Size">The size of the user allocated buffer</param>
        /// <param name="Return_Count">Returns the number of bytes actually returned</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_readRaw" , CallingConvention=CallingConvention.StdCall)]
        public static extern int readRaw(HandleRef Instrument_Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Buffer, UInt32 Size, out UInt32 Return_Count);
        /// <summary>
        /// Closes the instrument driver and releases all resources allocated for the instrument.
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init().</param>
        /// <returns>Status Code</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_close" , CallingConvention=CallingConvention.StdCall)]
        public static extern int close(HandleRef Instrument_Handle);
        /// <summary>
        /// Returns an Error Message for a specific Error Number
        /// </summary>
        /// <param name="Instrument_Handle">Instrument Handle returned by init()</param>
        /// <param name="Error_Code">An Error Code returned from a TLWAVE  function</param>
        /// <param name="Error_Message_2">Returns the Error Description for the Error_code if error occured. The buffer must contain at least 256 bytes allocated.</param>
        /// <returns>The Error Code is always returned</returns>
        [DllImport("TLWAVE_32.dll", EntryPoint="TLWAVE_error_message" , CallingConvention=CallingConvention.StdCall)]
        public static extern int error_message(HandleRef Instrument_Handle, int Error_Code, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Error_Message_2);
            
            #region Error Testing
        /// <summary>
        /// Only negative statuses count as errors. Zero and positive statuses pass through
        /// unchanged, so every public method returns either 0 or a positive status, never a
        /// negative one. For example, a driver call returning 1 hands 1 back to the caller with no
        /// exception.
        /// </summary>
        public static int TestForError(HandleRef handle, int status)
            {
                if (status < 0)
                {
                    // This call never returns normally, so the return below runs only for a zero
                    // or positive status.
                    ThrowError(handle, status);
                }
                return status;
            }

            /// <summary>
            /// Every path ends in throw, so the int result is never produced.
            /// </summary>
            public static int ThrowError(HandleRef handle, int code)
            {
                // A capacity of 256 matches the minimum the driver states for Error_Message_2. The
                // marshaller allocates the native buffer from this capacity, and the driver writes
                // into that buffer.
                StringBuilder message = new StringBuilder(256);
                // The status of error_message itself is not checked. Whatever text it left in the
                // buffer becomes the exception message.
                error_message(handle, code, message);
                // The driver status becomes ExternalException.ErrorCode, so callers can branch on
                // the numeric code instead of parsing the message.
                throw new ExternalException(message.ToString(), code);
            }   
        
      #endregion
        }
    }
}
