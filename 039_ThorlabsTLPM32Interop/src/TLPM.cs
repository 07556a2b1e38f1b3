/*
 * Forwards each power-meter operation to one of two native bindings: PInvokeTLPM through _handle,
 * or PInvokePM100D through _handlePM100D. The isTLPMdriver flag, set during construction, chooses
 * the binding on each call. Most methods call the chosen binding, pass its status to TestForError
 * and return that status, with bool parameters crossing the boundary as UInt16 0 or 1. Network,
 * zero-position and range-list methods exist only on the TLPM binding and throw on a PM100D-bound
 * instance. findRsrc stores device counts that getRsrcName and getRsrcInfo later use to map one
 * combined index, so findRsrc must run first.
 */
using System;
using System.Text;

namespace Thorlabs.TLPM_32.Interop
{
    public partial class TLPM : IDisposable
    {
        // Property
        public IntPtr Handle
        {
            // Returns the TLPM-side handle, even on an instance whose calls go to the PM100D
            // binding through _handlePM100D.
            get { return _handle.Handle; }
        }
        // Common 

        public int findRsrc(out uint Resource_Count)
        {
            // The counts are reset first so that an empty or failed search leaves no totals from
            // an earlier call for getRsrcName and getRsrcInfo to index with.
            Resource_Count = 0;
            tlPMDevsCount = 0;
            pm100DDevsCount = 0;
            uint mlpmDevCount = 0;
            // The TLPM binding is searched every time, and its count is stored before the PM100D
            // search can overwrite error_Check with its own status.
            int error_Check = PInvokeTLPM.findRsrc(_handle,out mlpmDevCount);
            tlPMDevsCount = mlpmDevCount;
            Resource_Count += mlpmDevCount;
            // GetPM100DriverSupport gates the second search. When it returns false,
            // pm100DDevsCount stays 0, so the combined index used by the lookup methods covers
            // only TLPM devices.
            if (GetPM100DriverSupport())
            {
                uint pm100DDevCount = 0;
                error_Check = PInvokePM100D.findRsrc(this._handlePM100D, out pm100DDevCount);
                pm100DDevsCount = pm100DDevCount;
                Resource_Count += pm100DDevCount;
            }
            // A device found on either side counts as success and hides a failure on the other.
            // For example, TLPM finding 2 while the PM100D search fails still returns 0 with
            // Resource_Count 2. With nothing found, the last status is returned, which is the
            // PM100D one whenever that search ran.
            if (Resource_Count>0)
            return 0;
            return error_Check;
        }

        /// <summary>
        /// Looks up a name by combined index, with TLPM devices first and PM100D devices after,
        /// using the counts findRsrc stored. When both counts are 0, no branch matches and
        /// Resource_Name is left untouched.
        /// </summary>
        public int getRsrcName(uint Index, StringBuilder Resource_Name)
        {
            int error_Check=0;
            // Only TLPM devices are known here, so Index is passed straight to the TLPM binding.
            if (tlPMDevsCount > 0 && pm100DDevsCount == 0)
            {
                PInvokeTLPM.getRsrcName(this._handle, Index, Resource_Name);
                PInvokeTLPM.TestForError(this._handle,error_Check);
            }
            else if (tlPMDevsCount == 0 && pm100DDevsCount > 0)
            {
                // Only PM100D devices are known here, so Index is already a PM100D index, but the
                // call still depends on GetPM100DriverSupport.
                if (GetPM100DriverSupport())
                {
                    PInvokePM100D.getRsrcName(this._handlePM100D, Index, Resource_Name);
                    String name = Resource_Name.ToString();
                    // A name containing ASRL is replaced by the text no_device. The Remove over
                    // the full length empties the builder before Append writes the new text.
                    if (!String.IsNullOrEmpty(name) && name.Contains("ASRL"))
                    {
                        Resource_Name.Remove(0, name.Length);
                        Resource_Name.Append("no_device");
                    }
                    PInvokePM100D.TestForError(this._handlePM100D, error_Check);
                }
            }
            else if (tlPMDevsCount > 0 && pm100DDevsCount > 0)
            {
                // Both kinds of device are present, and indices below tlPMDevsCount belong to the
                // TLPM binding.
                if (Index < tlPMDevsCount)
                {
                    PInvokeTLPM.getRsrcName(this._handle, Index, Resource_Name);
                    PInvokeTLPM.TestForError(this._handle, error_Check);
                }
                else if (GetPM100DriverSupport())
                {
                    // Shifts the index into the PM100D range. With 2 TLPM and 3 PM100D devices,
                    // combined Index 3 becomes PM100D index 1 and Index 4 becomes 2, the last
                    // PM100D device.
                    Index = Index - tlPMDevsCount;
                    PInvokePM100D.getRsrcName(this._handlePM100D, Index, Resource_Name);
                    String name = Resource_Name.ToString();
                    if (!String.IsNullOrEmpty(name) && name.Contains("ASRL"))
                    {
                        Resource_Name.Remove(0, name.Length);
                        Resource_Name.Append("no_device");
                    }
                    PInvokePM100D.TestForError(this._handlePM100D, error_Check);
                }
            }            
            return error_Check;
        }

        /// <summary>
        /// Uses the same combined-index routing as getRsrcName, filling the three caller-supplied
        /// builders and reporting availability through Device_Available.
        /// </summary>
        public int getRsrcInfo(uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out bool Device_Available)
        {
            UInt16 m_Device_Available;
            int error_Check = 0;
            // Device_Available starts false so it has a value when no binding is called, for
            // example when both counts are 0, or when the index is past the TLPM range and PM100D
            // support is off.
            Device_Available = false;
            if (tlPMDevsCount > 0 && pm100DDevsCount == 0)
            {
                PInvokeTLPM.getRsrcInfo(this._handle, Index, Model_Name, Serial_Number, Manufacturer, out m_Device_Available);
                // The binding reports availability as UInt16, and Convert.ToBoolean maps any
                // nonzero value to true.
                Device_Available = Convert.ToBoolean(m_Device_Available);
                PInvokeTLPM.TestForError(this._handle, error_Check);
            }
            else if (tlPMDevsCount == 0 && pm100DDevsCount > 0)
            {
                if (GetPM100DriverSupport())
                {
                    PInvokePM100D.getRsrcInfo(this._handlePM100D, Index, Model_Name, Serial_Number,Manufacturer, out m_Device_Available);
                    Device_Available = Convert.ToBoolean(m_Device_Available);
                    PInvokePM100D.TestForError(this._handlePM100D, error_Check);
                }
            }
            else if (tlPMDevsCount > 0 && pm100DDevsCount > 0)
            {
                // Indices at or above tlPMDevsCount are rebased by subtracting it before the
                // PM100D call, the same way as in getRsrcName.
                if (Index < tlPMDevsCount)
                {
                    PInvokeTLPM.getRsrcInfo(this._handle, Index, Model_Name, Serial_Number, Manufacturer, out m_Device_Available);
                    Device_Available = Convert.ToBoolean(m_Device_Available);
                    PInvokeTLPM.TestForError(this._handle, error_Check);
                }
                else if (GetPM100DriverSupport()) 
                {
                    Index = Index - tlPMDevsCount;
                    PInvokePM100D.getRsrcInfo(this._handlePM100D, Index, Model_Name, Serial_Number, Manufacturer, out m_Device_Available);
                    Device_Available = Convert.ToBoolean(m_Device_Available);
                    PInvokePM100D.TestForError(this._handlePM100D, error_Check);
                }
            }
            return error_Check;
        }

        /// <summary>
        /// Writes Value into register Register_ID on whichever binding isTLPMdriver selects. Both
        /// values are forwarded as Int16 with no range check in this wrapper.
        /// </summary>
        public Int32 writeRegister(Int16 Register_ID, Int16 Value)
        {
            // isTLPMdriver picks the binding and its handle together. The constructors open
            // _handle through the TLPM init and _handlePM100D through the PM100D init, so each
            // handle stays paired with the binding that produced it.
            Int32 error_Check = (isTLPMdriver == true ? PInvokeTLPM.writeRegister(_handle, Register_ID, Value) : PInvokePM100D.writeRegister(_handlePM100D, Register_ID, Value));
            // The same status value goes through TestForError and is then returned unchanged to
            // the caller.
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Value is assigned directly by whichever binding runs, because the out parameter is
        /// passed straight through without a local copy.
        /// </summary>
        public Int32 readRegister(Int16 Register_ID, out Int16 Value)
        {
            Int32 error_Check = (isTLPMdriver == true ? PInvokeTLPM.readRegister(_handle, Register_ID, out Value) : PInvokePM100D.readRegister(_handlePM100D, Register_ID, out Value));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Sends no arguments beyond the handle, and only the binding that isTLPMdriver selects is
        /// called.
        /// </summary>
        public Int32 presetRegister()
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.presetRegister(_handle) : PInvokePM100D.presetRegister(_handlePM100D));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The six date and time parts are passed as separate Int16 values, from year to second,
        /// and nothing here validates them.
        /// </summary>
        public Int32 setTime(Int16 Year, Int16 Month, Int16 Day, Int16 Hour, Int16 Minute, Int16 Second)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.setTime(_handle, Year, Month, Day, Hour, Minute, Second) : PInvokePM100D.setTime(_handlePM100D, Year, Month, Day, Hour, Minute, Second));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// All six out values come from the single binding call, and this wrapper sets none of them
        /// itself.
        /// </summary>
        public Int32 getTime(out Int16 Year, out Int16 Month, out Int16 Day, out Int16 Hour, out Int16 Minute, out Int16 Second)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getTime(_handle, out Year, out Month, out Day, out Hour, out Minute, out Second) : PInvokePM100D.getTime(_handlePM100D, out Year, out Month, out Day, out Hour, out Minute, out Second));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Line_Frequency is forwarded as an Int16, with no check here on which values the device
        /// accepts.
        /// </summary>
        public Int32 setLineFrequency(Int16 Line_Frequency)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.setLineFrequency(_handle, Line_Frequency) : PInvokePM100D.setLineFrequency(_handlePM100D, Line_Frequency));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getLineFrequency(out Int16 Line_Frequency)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getLineFrequency(_handle, out Line_Frequency) : PInvokePM100D.getLineFrequency(_handlePM100D, out Line_Frequency));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The battery voltage has no matching setter here, and Voltage is filled by the selected
        /// binding.
        /// </summary>
        public Int32 getBatteryVoltage(out double Voltage)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getBatteryVoltage(_handle, out Voltage) : PInvokePM100D.getBatteryVoltage(_handlePM100D, out Voltage));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Brightness and contrast travel as double, unlike the Int16 register, time and
        /// line-frequency values.
        /// </summary>
        public Int32 setDispBrightness(double Brightness)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.setDispBrightness(_handle, Brightness) : PInvokePM100D.setDispBrightness(_handlePM100D, Brightness));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getDispBrightness(out double Brightness)
        {
            // The getter mirrors the setter: the same binding choice, with the double returned
            // through the out parameter.
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getDispBrightness(_handle, out Brightness) : PInvokePM100D.getDispBrightness(_handlePM100D, out  Brightness));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 setDispContrast(double Contrast)
        {
            // Contrast is forwarded as a double, with no range check in this wrapper.
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.setDispContrast(_handle, Contrast) : PInvokePM100D.setDispContrast(_handlePM100D, Contrast));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getDispContrast(out double Contrast)
        {
            Int32 error_Check = (isTLPMdriver == true ? PInvokeTLPM.getDispContrast(_handle, out Contrast) : PInvokePM100D.getDispContrast(_handlePM100D, out Contrast));
            TestForError(error_Check);
            return error_Check;
        }

        // only supported in TLPM_32.DLL

        public Int32 setIPAddress(string IP_Address)
        {
            // The binding check comes before any native call, so on a PM100D-bound instance these
            // methods throw System.Exception and nothing reaches either driver.
            if (!isTLPMdriver)
            {
                throw new System.Exception("setIPAddress is not supported by PM100D_32.dll");
            }
            // The address string is passed as given, and this wrapper applies no parsing or format
            // rules to it.
            Int32 error_Check = PInvokeTLPM.setIPAddress(_handle,IP_Address);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// IP_Address is a caller-allocated StringBuilder that the binding writes into, so the
        /// caller sets its capacity before the call.
        /// </summary>
        public Int32 getIPAddress(StringBuilder IP_Address)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getIPAddress is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getIPAddress(_handle, IP_Address);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The mask is forwarded as a string, the same way as the address.
        /// </summary>
        public Int32 setIPMask(string IP_Mask)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setIPMask is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setIPMask(_handle, IP_Mask);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getIPMask(StringBuilder IP_Mask)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getIPMask is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getIPMask(_handle, IP_Mask);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The MAC address is read-only here, and the value is written into the caller's builder.
        /// </summary>
        public Int32 getMACAddress(StringBuilder MAC_Address)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getMACAddress is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getMACAddress(_handle, MAC_Address);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// DHCP is exchanged as a string, not a bool, in both the setter and the getter.
        /// </summary>
        public Int32 setDHCP(string DHCP)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setDHCP is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setDHCP(_handle, DHCP);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getDHCP(StringBuilder DHCP)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getDHCP is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getDHCP(_handle, DHCP);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The hostname is forwarded unchanged, and its getter fills a caller-allocated builder.
        /// </summary>
        public Int32 setHostname(string Hostname)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setHostname is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setHostname(_handle, Hostname);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getHostname(StringBuilder Hostname)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getHostname is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getHostname(_handle, Hostname);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Port numbers are uint here, and this wrapper does not reject values above 65535.
        /// </summary>
        public Int32 setWebPort(uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setWebPort is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setWebPort(_handle, Port);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getWebPort(out uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getWebPort is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getWebPort(_handle, out Port);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 setSCPIPort(uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setSCPIPort is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setSCPIPort(_handle, Port);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getSCPIPort(out uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getSCPIPort is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getSCPIPort(_handle, out Port);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 setDFUPort(uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setDFUPort is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setDFUPort(_handle, Port);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getDFUPort(out uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getDFUPort is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getDFUPort(_handle, out Port);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Both password strings are forwarded unchanged, and the encryption flag is sent as UInt16
        /// 1 or 0.
        /// </summary>
        public Int32 setEncryption(string oldPassword, string newPassword, bool encryption)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setEncryption is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setEncryption(_handle, oldPassword, newPassword, Convert.ToUInt16(encryption));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// password is a caller-allocated builder that the binding writes into, next to the flag it
        /// returns.
        /// </summary>
        public Int32 getEncryption(StringBuilder password, out bool encryption)
        {
            UInt16 m_encryption = 0;
            if (!isTLPMdriver)
            {
                throw new System.Exception("getEncryption is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getEncryption(_handle, password, out m_encryption);
            // The UInt16 is converted before TestForError runs, so encryption is assigned from
            // m_encryption on every path that returns normally.
            encryption = Convert.ToBoolean(m_encryption);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// LAN propagation, net search and look-for-info each form a setter and getter pair that
        /// converts bool to UInt16 and back.
        /// </summary>
        public Int32 setLANPropagation(bool enable)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setLANPropagation is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setLANPropagation(_handle, Convert.ToUInt16(enable));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getLANPropagation(out bool enable)
        {
            UInt16 m_enable = 0;
            if (!isTLPMdriver)
            {
                throw new System.Exception("getLANPropagation is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getLANPropagation(_handle, out m_enable);
            enable = Convert.ToBoolean(m_enable);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 setEnableNetSearch(bool enable)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setEnableNetSearch is not supported by PM100D_32.dll");
            }
            // enable becomes UInt16 1 or 0 before the TLPM binding sees it.
            Int32 error_Check = PInvokeTLPM.setEnableNetSearch(_handle, Convert.ToUInt16(enable));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getEnableNetSearch(out bool enable)
        {
            UInt16 m_enable = 0;
            if (!isTLPMdriver)
            {
                throw new System.Exception("disableNetSearch is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getEnableNetSearch(_handle, out m_enable);
            enable = Convert.ToBoolean(m_enable);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 setLookForInfoOnSearch(bool enable)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setLookForInfoOnSearch is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setLookForInfoOnSearch(_handle, Convert.ToUInt16(enable));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getLookForInfoOnSearch(out bool enable)
        {
            UInt16 m_enable = 0;
            if (!isTLPMdriver)
            {
                throw new System.Exception("getLookForInfoOnSearch is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getLookForInfoOnSearch(_handle, out m_enable);
            enable = Convert.ToBoolean(m_enable);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// NetMask is forwarded unchanged as a string to the TLPM binding.
        /// </summary>
        public Int32 setNetSearchMask(string NetMask)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setNetSearchMask is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setNetSearchMask(_handle, NetMask);
            TestForError(error_Check);
            return error_Check;

        }

        /// <summary>
        /// Photodiode_Input_Filter_State becomes UInt16 1 or 0 before either binding sees it.
        /// </summary>
        public Int32 setInputFilterState(bool Photodiode_Input_Filter_State)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.setInputFilterState(_handle, Convert.ToUInt16(Photodiode_Input_Filter_State)) : PInvokePM100D.setInputFilterState(_handlePM100D, Convert.ToUInt16(Photodiode_Input_Filter_State)));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The local UInt16 receives the binding's value, and Convert.ToBoolean then maps any
        /// nonzero value to true.
        /// </summary>
        public Int32 getInputFilterState(out bool Photodiode_Input_Filter_State)
        {
            UInt16 m_Photodiode_Input_Filter_State;
            Int32 error_Check = (isTLPMdriver == true? PInvokeTLPM.getInputFilterState(_handle, out m_Photodiode_Input_Filter_State) : PInvokePM100D.getInputFilterState(_handlePM100D, out m_Photodiode_Input_Filter_State));
            Photodiode_Input_Filter_State = Convert.ToBoolean(m_Photodiode_Input_Filter_State);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The thermopile accelerator state and mode are both bool on this side and UInt16 0 or 1
        /// at the binding.
        /// </summary>
        public Int32 setAccelState(bool Thermopile_Accelerator_State)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.setAccelState(_handle, Convert.ToUInt16(Thermopile_Accelerator_State)) : PInvokePM100D.setAccelState(_handlePM100D, Convert.ToUInt16(Thermopile_Accelerator_State)));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getAccelState(out bool Thermopile_Accelerator_State)
        {
            UInt16 m_Thermopile_Accelerator_State;
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getAccelState(_handle, out m_Thermopile_Accelerator_State) : PInvokePM100D.getAccelState(_handlePM100D, out m_Thermopile_Accelerator_State));
            Thermopile_Accelerator_State = Convert.ToBoolean(m_Thermopile_Accelerator_State);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 setAccelMode(bool Thermopile_Accelerator_Mode)
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.setAccelMode(_handle, Convert.ToUInt16(Thermopile_Accelerator_Mode)) : PInvokePM100D.setAccelMode(_handlePM100D, Convert.ToUInt16(Thermopile_Accelerator_Mode)));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getAccelMode(out bool Thermopile_Accelerator_Mode)
        {
            UInt16 m_Thermopile_Accelerator_Mode;
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getAccelMode(_handle, out m_Thermopile_Accelerator_Mode) : PInvokePM100D.getAccelMode(_handlePM100D, out m_Thermopile_Accelerator_Mode));
            Thermopile_Accelerator_Mode = Convert.ToBoolean(m_Thermopile_Accelerator_Mode);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The accelerator time constant is passed as a double, with no range check here.
        /// </summary>
        public Int32 setAccelTau(double Thermopile_Accelerator_Tau)
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.setAccelTau(_handle, Thermopile_Accelerator_Tau) : PInvokePM100D.setAccelTau(_handlePM100D, Thermopile_Accelerator_Tau));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Attribute is forwarded to the binding untouched, and this wrapper does not interpret it.
        /// The same holds for every getter here that takes an Int16 Attribute.
        /// </summary>
        public Int32 getAccelTau(Int16 Attribute, out double Thermopile_Accelerator_Tau)
        {
            Int32 error_Check = (isTLPMdriver == true ? PInvokeTLPM.getAccelTau(_handle, Attribute, out Thermopile_Accelerator_Tau) : PInvokePM100D.getAccelTau(_handlePM100D, Attribute, out Thermopile_Accelerator_Tau));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Custom_Sensor_Type is an Int16 code passed through without mapping.
        /// </summary>
        public Int32 setInputAdapterType(Int16 Custom_Sensor_Type)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.setInputAdapterType(_handle, Custom_Sensor_Type) : PInvokePM100D.setInputAdapterType(_handlePM100D, Custom_Sensor_Type));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getInputAdapterType(out Int16 Custom_Sensor_Type)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getInputAdapterType(_handle, out Custom_Sensor_Type) : PInvokePM100D.getInputAdapterType(_handlePM100D, out Custom_Sensor_Type));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The averaging time is a double, while the averaging count below is an Int16, and both
        /// are forwarded unchanged.
        /// </summary>
        public Int32 setAvgTime(double Average_Time)
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.setAvgTime(_handle, Average_Time) : PInvokePM100D.setAvgTime(_handlePM100D, Average_Time));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getAvgTime(Int16 Attribute, out double Average_Time)
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.getAvgTime(_handle, Attribute, out Average_Time) : PInvokePM100D.getAvgTime(_handlePM100D, Attribute, out Average_Time));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 setAvgCnt(Int16 Average_Count)
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.setAvgCnt(_handle, Average_Count) : PInvokePM100D.setAvgCnt(_handlePM100D, Average_Count));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getAvgCnt(out Int16 Average_Count)
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.getAvgCnt(_handle, out Average_Count) : PInvokePM100D.getAvgCnt(_handlePM100D, out Average_Count));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Attenuation is forwarded as a double, and the getter reads it back with an Attribute
        /// selector.
        /// </summary>
        public Int32 setAttenuation(double Attenuation)
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.setAttenuation(_handle, Attenuation) : PInvokePM100D.setAttenuation(_handlePM100D, Attenuation));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getAttenuation(Int16 Attribute, out double Attenuation)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getAttenuation(_handle, Attribute, out Attenuation) : PInvokePM100D.getAttenuation(_handlePM100D, Attribute, out Attenuation));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The wrapper keeps no state about dark adjustment, so progress has to be read back
        /// through getDarkAdjustState. cancelDarkAdjust stops the adjustment and getDarkOffset
        /// reads the result.
        /// </summary>
        public Int32 startDarkAdjust()
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.startDarkAdjust(_handle) : PInvokePM100D.startDarkAdjust(_handlePM100D));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 cancelDarkAdjust()
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.cancelDarkAdjust(_handle) : PInvokePM100D.cancelDarkAdjust(_handlePM100D));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// State is the binding's raw Int16 and is not converted to a bool or an enum here.
        /// </summary>
        public Int32 getDarkAdjustState(out Int16 State)
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.getDarkAdjustState(_handle, out State) : PInvokePM100D.getDarkAdjustState(_handlePM100D,out State));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getDarkOffset(out double Dark_Offset)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.getDarkOffset(_handle, out Dark_Offset) : PInvokePM100D.getDarkOffset(_handlePM100D, out Dark_Offset));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The zero-position methods take a Channel, exist only on the TLPM binding and forward
        /// Channel unchanged.
        /// </summary>
        public Int32 startZeroPos(UInt16 Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("startZeroPos is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.startZeroPos(_handle, Channel);
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 cancelZeroPos(UInt16 Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("cancelZeroPos is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.cancelZeroPos(_handle, Channel);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// X and Y are set together in one call for the given Channel.
        /// </summary>
        public Int32 setZeroPos(double Zero_X, double Zero_Y, UInt16 Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setZeroPos is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.setZeroPos(_handle, Zero_X, Zero_Y, Channel);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Channel comes last even though Zero_X and Zero_Y are out parameters, which matches the
        /// setter's argument order.
        /// </summary>
        public Int32 getZeroPos(out double Zero_X, out double Zero_Y, UInt16 Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("cancelZeroPos is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getZeroPos(_handle, out Zero_X, out Zero_Y, Channel);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The beam diameter is forwarded as a double, and its getter takes an Attribute selector.
        /// </summary>
        public Int32 setBeamDia(double Beam_Diameter)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.setBeamDia(_handle, Beam_Diameter) : PInvokePM100D.setBeamDia(_handlePM100D, Beam_Diameter));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getBeamDia(Int16 Attribute, out double Beam_Diameter)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.getBeamDia(_handle, Attribute, out Beam_Diameter) : PInvokePM100D.getBeamDia(_handlePM100D, Attribute, out Beam_Diameter));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Wavelength is forwarded as a double in whatever unit the binding uses, with no
        /// conversion here.
        /// </summary>
        public Int32 setWavelength(double Wavelength)
        {
            Int32 error_Check =(isTLPMdriver == true ? PInvokeTLPM.setWavelength(_handle, Wavelength) : PInvokePM100D.setWavelength(_handlePM100D, Wavelength));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getWavelength(Int16 Attribute, out double Wavelength)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.getWavelength(_handle, Attribute, out Wavelength) : PInvokePM100D.getWavelength(_handlePM100D, Attribute, out Wavelength));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The photodiode, thermopile and pyro-sensor responsivities each go to the like-named
        /// binding call as a double.
        /// </summary>
        public Int32 setPhotodiodeResponsivity(double Response)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.setPhotodiodeResponsivity(_handle, Response) : PInvokePM100D.setPhotodiodeResponsivity(_handlePM100D, Response));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getPhotodiodeResponsivity(Int16 Attribute, out double Responsivity)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getPhotodiodeResponsivity(_handle, Attribute, out Responsivity) : PInvokePM100D.getPhotodiodeResponsivity(_handlePM100D, Attribute, out Responsivity));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 setThermopileResponsivity(double Response)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.setThermopileResponsivity(_handle, Response) : PInvokePM100D.setThermopileResponsivity(_handlePM100D, Response));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getThermopileResponsivity(Int16 Attribute, out double Responsivity)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.getThermopileResponsivity(_handle, Attribute, out Responsivity) : PInvokePM100D.getThermopileResponsivity(_handlePM100D, Attribute, out Responsivity));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 setPyrosensorResponsivity(double Response)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.setPyrosensorResponsivity(_handle, Response) : PInvokePM100D.setPyrosensorResponsivity(_handlePM100D, Response));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getPyrosensorResponsivity(Int16 Attribute, out double Responsivity)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.getPyrosensorResponsivity(_handle, Attribute, out Responsivity) : PInvokePM100D.getPyrosensorResponsivity(_handlePM100D, Attribute, out Responsivity));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// The setter is spelled setCurrentAutoRange while the getter is spelled
        /// getCurrentAutorange, and both convert the bool to UInt16 0 or 1.
        /// </summary>
        public Int32 setCurrentAutoRange(bool Current_Autorange_Mode)
        {
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.setCurrentAutoRange(_handle, Convert.ToUInt16(Current_Autorange_Mode)) : PInvokePM100D.setCurrentAutoRange(_handlePM100D, Convert.ToUInt16(Current_Autorange_Mode)));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getCurrentAutorange(out bool Current_Autorange_Mode)
        {
            UInt16 m_Current_Autorange_Mode;
            Int32 error_Check = (isTLPMdriver == true ?PInvokeTLPM.getCurrentAutorange(_handle, out m_Current_Autorange_Mode) : PInvokePM100D.getCurrentAutorange(_handlePM100D, out m_Current_Autorange_Mode));
            Current_Autorange_Mode = Convert.ToBoolean(m_Current_Autorange_Mode);
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Current_to_Measure is passed unchanged to the binding, and getCurrentRange reads the
        /// value back with an Attribute selector.
        /// </summary>
        public Int32 setCurrentRange(double Current_to_Measure)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.setCurrentRange(_handle, Current_to_Measure) : PInvokePM100D.setCurrentRange(_handlePM100D, Current_to_Measure));
            TestForError(error_Check);
            return error_Check;
        }

        public Int32 getCurrentRange(Int16 Attribute, out double Current_Value)
        {
            Int32 error_Check =(isTLPMdriver == true ?PInvokeTLPM.getCurrentRange(_handle, Attribute, out Current_Value) : PInvokePM100D.getCurrentRange(_handlePM100D, Attribute, out Current_Value));
            TestForError(error_Check);
            return error_Check;
        }

        /// <summary>
        /// Current_Values is a caller-allocated array passed to the TLPM binding, and Range_Count
        /// is set by that binding. This method throws on a PM100D-bound instance.
        /// </summary>
        public Int32 getCurrentRanges(double[] Current_Values, out UInt16 Range_Count)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getCurrentRanges is not supported by PM100D_32.dll");
            }
            Int32 error_Check = PInvokeTLPM.getCurrentRanges(_handle,Current_Values, out Range_Count);
            TestForError(error_Check);
            return error_Check;
        }
}
}
