/*
 * Wraps one power-meter session and sends each call to one of two native backends, PInvokeTLPM or
 * PInvokePM100D, chosen by the instance flag isTLPMdriver. Most public methods pass the session
 * handle _handle and their arguments to the native call. Along the way they turn bool parameters
 * into 0/1 ushorts and ushort results back into bools, pass the native status to the same
 * backend's TestForError, and return that status. Calls that only PInvokeTLPM offers throw
 * System.Exception when the PM100D backend is active. Static state shared by all instances caches
 * whether the PM100D library can be loaded, and Dispose closes the session handles on its first
 * call.
 */
namespace Thorlabs.TLPMX_32.Interop
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Runtime.InteropServices;
    
    public partial class TLPMX : System.IDisposable
    {
        /// <summary>
        /// Cached result of ValidatePM100DDriverSupport: 0 means not yet probed, 1 means the PM100D
        /// library loaded, and 2 means it is missing or failed to load. Because it is static, one
        /// probe serves every instance for the life of the process, and Dispose reads it before
        /// closing _handlePM100D.
        /// </summary>
        private static int isPM100DDriverSupported = 0;

        /// <summary>
        /// Object locked while ValidatePM100DDriverSupport runs its file checks and load test, so
        /// two callers never probe at the same moment.
        /// </summary>
        private static object PM100DDriverSupportLock = 0;

        /// <summary>
        /// Gate read by GetPM100DriverSupport; when false, that method reports no support without
        /// probing. It defaults to true and changes only through UseNIVisa, which does not clear
        /// the cached probe result.
        /// </summary>
        private static bool useNIVisa = true;

        /// <summary>
        /// Sets the direction of the four digital I/O lines on either backend. Convert.ToUInt16
        /// turns true into 1 and false into 0, so IO_2 = true reaches the native call as 1.
        /// </summary>
        public int setDigIoDirection(bool IO_0, bool IO_1, bool IO_2, bool IO_3)
        {
           int status = isTLPMdriver ? PInvokeTLPM.setDigIoDirection(_handle, System.Convert.ToUInt16(IO_0), System.Convert.ToUInt16(IO_1), System.Convert.ToUInt16(IO_2), System.Convert.ToUInt16(IO_3)) : PInvokePM100D.setDigIoDirection(_handle, System.Convert.ToUInt16(IO_0), System.Convert.ToUInt16(IO_1), System.Convert.ToUInt16(IO_2), System.Convert.ToUInt16(IO_3));
           // The status goes through the active backend's TestForError and is then returned to the
           // caller unchanged.
           TestForError(_handle, status);
           return status;
        }
        
        /// <summary>
        /// The native functions fill ushort out-parameters, so the values land in ushort
        /// temporaries first and are then mapped to the bool outputs.
        /// </summary>
        public int getDigIoDirection(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
        {
            ushort returnIO_0;
            ushort returnIO_1;
            ushort returnIO_2;
            ushort returnIO_3;
            int status = isTLPMdriver ? PInvokeTLPM.getDigIoDirection(_handle, out returnIO_0, out returnIO_1, out returnIO_2, out returnIO_3) : PInvokePM100D.getDigIoDirection(_handle, out returnIO_0, out returnIO_1, out returnIO_2, out returnIO_3);
            // Convert.ToBoolean yields true for any nonzero value, so a native 1 becomes true and
            // only 0 becomes false. This happens before TestForError, so the out values are
            // assigned whatever the status is.
            IO_0 = System.Convert.ToBoolean(returnIO_0);
            IO_1 = System.Convert.ToBoolean(returnIO_1);
            IO_2 = System.Convert.ToBoolean(returnIO_2);
            IO_3 = System.Convert.ToBoolean(returnIO_3);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Writes output levels for the four digital lines through the active backend, with the
        /// same bool-to-0/1 conversion as setDigIoDirection.
        /// </summary>
        public int setDigIoOutput(bool IO_0, bool IO_1, bool IO_2, bool IO_3)
        {
           int status = isTLPMdriver ? PInvokeTLPM.setDigIoOutput(_handle, System.Convert.ToUInt16(IO_0), System.Convert.ToUInt16(IO_1), System.Convert.ToUInt16(IO_2), System.Convert.ToUInt16(IO_3)) : PInvokePM100D.setDigIoOutput(_handle, System.Convert.ToUInt16(IO_0), System.Convert.ToUInt16(IO_1), System.Convert.ToUInt16(IO_2), System.Convert.ToUInt16(IO_3));
           TestForError(_handle, status);
           return status;
        }
        
        /// <summary>
        /// Reads the output levels of the four lines back from either backend; any nonzero native
        /// value becomes true.
        /// </summary>
        public int getDigIoOutput(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
        {
            ushort returnIO_0;
            ushort returnIO_1;
            ushort returnIO_2;
            ushort returnIO_3;
            int status = isTLPMdriver ? PInvokeTLPM.getDigIoOutput(_handle, out returnIO_0, out returnIO_1, out returnIO_2, out returnIO_3) : PInvokePM100D.getDigIoOutput(_handle, out returnIO_0, out returnIO_1, out returnIO_2, out returnIO_3);
            IO_0 = System.Convert.ToBoolean(returnIO_0);
            IO_1 = System.Convert.ToBoolean(returnIO_1);
            IO_2 = System.Convert.ToBoolean(returnIO_2);
            IO_3 = System.Convert.ToBoolean(returnIO_3);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Reads the four lines through getDigIoPort on either backend, using the same
        /// ushort-to-bool mapping as the other readers.
        /// </summary>
        public int getDigIoPort(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
        {
            ushort returnIO_0;
            ushort returnIO_1;
            ushort returnIO_2;
            ushort returnIO_3;
            int status = isTLPMdriver ? PInvokeTLPM.getDigIoPort(_handle, out returnIO_0, out returnIO_1, out returnIO_2, out returnIO_3) : PInvokePM100D.getDigIoPort(_handle, out returnIO_0, out returnIO_1, out returnIO_2, out returnIO_3);
            IO_0 = System.Convert.ToBoolean(returnIO_0);
            IO_1 = System.Convert.ToBoolean(returnIO_1);
            IO_2 = System.Convert.ToBoolean(returnIO_2);
            IO_3 = System.Convert.ToBoolean(returnIO_3);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Pin-level digital I/O exists only in PInvokeTLPM. On the PM100D backend this throws
        /// System.Exception before any native call, so no status is produced. Pin_Number and
        /// Pin_Mode pass through without range checks.
        /// </summary>
        public int setDigIoPinMode(short Pin_Number, ushort Pin_Mode)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setDigIoPinMode is not supported by PM100D_32.dll");
            }

            int status = PInvokeTLPM.setDigIoPinMode(_handle, Pin_Number, Pin_Mode);
            // Calls PInvokeTLPM.TestForError directly; the guard above has already fixed the
            // backend, so this matches the private TestForError dispatch.
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Pin_Mode comes straight from the native out-parameter as a ushort, with no bool
        /// conversion.
        /// </summary>
        public int getDigIoPinMode(short Pin_Number, out ushort Pin_Mode)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getDigIoPinMode is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getDigIoPinMode(_handle, Pin_Number, out Pin_Mode);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// TLPM-only counterpart of setDigIoOutput: it throws on the PM100D backend and otherwise
        /// converts each bool to 1 or 0.
        /// </summary>
        public int setDigIoPinOutput(bool IO_0, bool IO_1, bool IO_2, bool IO_3)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setDigIoPinOutput is not supported by PM100D_32.dll");
            }

            int status = PInvokeTLPM.setDigIoPinOutput(_handle, System.Convert.ToUInt16(IO_0), System.Convert.ToUInt16(IO_1), System.Convert.ToUInt16(IO_2), System.Convert.ToUInt16(IO_3));
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// The guard runs before the temporaries are declared, so on the PM100D backend the method
        /// throws and never reaches the native call.
        /// </summary>
        public int getDigIoPinOutput(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getDigIoPinOutput is not supported by PM100D_32.dll");
            }
            ushort returnIO_0;
            ushort returnIO_1;
            ushort returnIO_2;
            ushort returnIO_3;
            int status = PInvokeTLPM.getDigIoPinOutput(_handle, out returnIO_0, out returnIO_1, out returnIO_2, out returnIO_3);
            IO_0 = System.Convert.ToBoolean(returnIO_0);
            IO_1 = System.Convert.ToBoolean(returnIO_1);
            IO_2 = System.Convert.ToBoolean(returnIO_2);
            IO_3 = System.Convert.ToBoolean(returnIO_3);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Reads the four pins through the TLPM backend only; nonzero native values become true.
        /// </summary>
        public int getDigIoPinInput(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getDigIoPinInput is not supported by PM100D_32.dll");
            }
            ushort returnIO_0;
            ushort returnIO_1;
            ushort returnIO_2;
            ushort returnIO_3;
            int status = PInvokeTLPM.getDigIoPinInput(_handle, out returnIO_0, out returnIO_1, out returnIO_2, out returnIO_3);
            IO_0 = System.Convert.ToBoolean(returnIO_0);
            IO_1 = System.Convert.ToBoolean(returnIO_1);
            IO_2 = System.Convert.ToBoolean(returnIO_2);
            IO_3 = System.Convert.ToBoolean(returnIO_3);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// TLPM-only. The native ushort interlock state is reported as true for any nonzero value.
        /// </summary>
        public int getShutterInterlock(out bool Interlock_State)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getShutterInterlock is not supported by PM100D_32.dll");
            }
            ushort returnInterlock_State;
            int status = PInvokeTLPM.getShutterInterlock(_handle, out returnInterlock_State);
            Interlock_State = System.Convert.ToBoolean(returnInterlock_State);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Position is sent as 1 for true and 0 for false. The status check uses the private
        /// TestForError, which the guard forces to resolve to PInvokeTLPM.
        /// </summary>
        public int setShutterPosition(bool Position)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setShutterPosition is not supported by PM100D_32.dll");
            }

            int status = PInvokeTLPM.setShutterPosition(_handle, System.Convert.ToUInt16(Position));
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// TLPM-only read of the shutter position; a nonzero native value becomes true.
        /// </summary>
        public int getShutterPosition(out bool Position)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getShutterPosition is not supported by PM100D_32.dll");
            }
            ushort returnPosition;
            int status = PInvokeTLPM.getShutterPosition(_handle, out returnPosition);
            Position = System.Convert.ToBoolean(returnPosition);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// I2C access is TLPM-only. Mode is forwarded as a raw ushort with no range check in this
        /// wrapper.
        /// </summary>
        public int setI2CMode(ushort Mode)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setI2CMode is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.setI2CMode(_handle, Mode);
            TestForError(_handle, status);
            return status;
        }
        
        public int getI2CMode(out ushort Mode)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getI2CMode is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getI2CMode(_handle, out Mode);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Address and Count go to the native call as given, and the result comes back in the
        /// single uint Data whatever Count is.
        /// </summary>
        public int I2CRead(uint Address, uint Count, out uint Data)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("I2CRead is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.I2CRead(_handle, Address, Count, out Data);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// HexData is marshalled as a string and passed on unchanged; this wrapper neither parses
        /// nor validates it.
        /// </summary>
        public int I2CWrite(uint Address, string HexData)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("I2CWrite is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.I2CWrite(_handle, Address, HexData);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Sends HexSendData to Address and receives into the single uint RecvData in one native
        /// call, with Count passed as given.
        /// </summary>
        public int I2CWriteRead(uint Address, string HexSendData, uint Count, out uint RecvData)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("I2CWriteReverse is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.I2CWriteRead(_handle, Address, HexSendData, Count, out RecvData);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Fan calls are TLPM-only and take a Channel selector, passed last to each native
        /// function. Is_Running is true for any nonzero native flag.
        /// </summary>
        public int getFanState(out bool Is_Running, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getFanState is not supported by PM100D_32.dll");
            }
            ushort returnIs_Running;
            int status = PInvokeTLPM.getFanState(_handle, out returnIs_Running, Channel);
            Is_Running = System.Convert.ToBoolean(returnIs_Running);
            PInvokeTLPM.TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Mode and Channel are forwarded as raw ushorts; this wrapper gives the mode values no
        /// meaning of its own.
        /// </summary>
        public int setFanMode(ushort Mode, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setFanMode is not supported by PM100D_32.dll");
            }

            int status = PInvokeTLPM.setFanMode(_handle, Mode, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Mode is returned as the raw ushort from the native call, with no conversion.
        /// </summary>
        public int getFanMode(out ushort Mode, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getFanMode is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getFanMode(_handle, out Mode, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Voltage is passed as a double for the given channel without range checks here.
        /// </summary>
        public int setFanVoltage(double Voltage, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setFanVoltage is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.setFanVoltage(_handle, Voltage, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        public int getFanVoltage(out double Voltage, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getFanVoltage is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getFanVoltage(_handle, out Voltage, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Sends a maximum and a target speed for the channel in one call; getFanRpm reads the same
        /// pair back.
        /// </summary>
        public int setFanRpm(double Max_RPM, double Target_RPM, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setFanRpm is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.setFanRpm(_handle, Max_RPM, Target_RPM, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        public int getFanRpm(out double Max_RPM, out double Target_RPM, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getFanRpm is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getFanRpm(_handle, out Max_RPM, out Target_RPM, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Reads a single RPM value for the channel, separate from the Max_RPM/Target_RPM pair
        /// handled by setFanRpm and getFanRpm.
        /// </summary>
        public int getActFanRpm(out double RPM, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getActFanRpm is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getActFanRpm(_handle, out RPM, Channel);
            TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Source and Channel are forwarded as raw ushorts to the TLPM backend.
        /// </summary>
        public int setFanTemperatureSource(ushort Source, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setFanTemperatureSource is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.setFanTemperatureSource(_handle, Source, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        public int getFanTemperatureSource(out ushort Source, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getFanTemperatureSource is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getFanTemperatureSource(_handle, out Source, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Passes the voltage and temperature bounds together in one call; this wrapper does not
        /// check that each minimum is below its maximum.
        /// </summary>
        public int setFanAdjustParameters(double Voltage_Min, double Voltage_Max, double Temperature_Min, double Temperature_Max, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setFanAdjustParameters is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.setFanAdjustParameters(_handle, Voltage_Min, Voltage_Max, Temperature_Min, Temperature_Max, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        public int getFanAdjustParameters(out double Voltage_Min, out double Voltage_Max, out double Temperature_Min, out double Temperature_Max, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getFanAdjustParameters is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getFanAdjustParameters(_handle, out Voltage_Min, out Voltage_Max, out Temperature_Min, out Temperature_Max, Channel);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// state becomes 1 or 0, while frequency and duration go through as given uints.
        /// getLaserState returns the state as a raw ushort rather than a bool.
        /// </summary>
        public int setLaserState(bool state, uint frequency, uint duration)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setLaserState is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.setLaserState(_handle, System.Convert.ToUInt16(state), frequency, duration);
            TestForError(_handle, status);
            return status;
        }
        
        public int getLaserState(out ushort state)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getLaserState is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getLaserState(_handle, out state);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Works on both backends. Error_Message is a StringBuilder the caller allocates and the
        /// native call fills, so its capacity must cover the message; Error_Code arrives through
        /// the out parameter.
        /// </summary>
        public int errorQuery(out int Error_Code, System.Text.StringBuilder Error_Message)
        {
            int status = isTLPMdriver ? PInvokeTLPM.errorQuery(_handle, out Error_Code, Error_Message) : PInvokePM100D.errorQuery(_handle, out Error_Code, Error_Message);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Mode is sent as 1 or 0 to whichever backend is active.
        /// </summary>
        public int errorQueryMode(bool Mode)
        {
            int status = isTLPMdriver ? PInvokeTLPM.errorQueryMode(_handle, System.Convert.ToUInt16(Mode)) : PInvokePM100D.errorQueryMode(_handle, System.Convert.ToUInt16(Mode));
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// TLPM-only; Count comes straight from the native out-parameter.
        /// </summary>
        public int errorCount(out uint Count)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("errorCount is not supported by PM100D_32.dll");
            }

            int status = PInvokeTLPM.errorCount(_handle, out Count);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Resets through whichever backend is active; the status is checked and returned like the
        /// other wrappers.
        /// </summary>
        public int reset()
        {
           int status = isTLPMdriver ? PInvokeTLPM.reset(_handle) : PInvokePM100D.reset(_handle);
           TestForError(_handle, status);
           return status;
        }
        
        /// <summary>
        /// Test_Result and Test_Message are filled by the active backend, so the caller must
        /// preallocate the message builder.
        /// </summary>
        public int selfTest(out short Test_Result, System.Text.StringBuilder Test_Message)
        {
           int status = isTLPMdriver ? PInvokeTLPM.selfTest(_handle, out Test_Result, Test_Message) : PInvokePM100D.selfTest(_handle, out Test_Result, Test_Message);
           TestForError(_handle, status);
           return status;
        }
        
        /// <summary>
        /// The active backend fills both StringBuilder arguments, so size them before calling.
        /// </summary>
        public int revisionQuery(System.Text.StringBuilder Instrument_Driver_Revision, System.Text.StringBuilder Firmware_Revision)
        {
            int status = isTLPMdriver ? PInvokeTLPM.revisionQuery(_handle, Instrument_Driver_Revision, Firmware_Revision) : PInvokePM100D.revisionQuery(_handle, Instrument_Driver_Revision, Firmware_Revision);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Four caller-allocated builders receive the identification strings from either backend.
        /// </summary>
        public int identificationQuery(System.Text.StringBuilder Manufacturer_Name, System.Text.StringBuilder Device_Name, System.Text.StringBuilder Serial_Number, System.Text.StringBuilder Firmware_Revision)
        {
            int status = isTLPMdriver ? PInvokeTLPM.identificationQuery(_handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision) : PInvokePM100D.identificationQuery(_handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Channel reaches only PInvokeTLPM; the PM100D getCalibrationMsg takes no channel. For
        /// example, Channel = 2 with isTLPMdriver false still reads the one message the PM100D
        /// backend returns.
        /// </summary>
        public int getCalibrationMsg(System.Text.StringBuilder Message, ushort Channel)
        {
            int status = isTLPMdriver ? PInvokeTLPM.getCalibrationMsg(_handle, Message, Channel) : PInvokePM100D.getCalibrationMsg(_handle, Message);
            TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// TLPM-only. Channel is filled by the native getChannels; it is an output here, not a
        /// selector.
        /// </summary>
        public int getChannels(out ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getChannels is not supported by PM100D_32.dll");
            }

            int status = PInvokeTLPM.getChannels(_handle, out Channel);
            TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// TLPM-only. A nonzero native flag for the given channel becomes true.
        /// </summary>
        public int isSensorConnected(out bool Connection_Flag, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("isSensorConnected is not supported by PM100D_32.dll");
            }
            ushort returnConnection_Flag;
            int status = PInvokeTLPM.isSensorConnected(_handle, out returnConnection_Flag, Channel);
            Connection_Flag = System.Convert.ToBoolean(returnConnection_Flag);
            TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Takes no channel, unlike isSensorConnected and isExtNtcConnected; a nonzero flag becomes
        /// true.
        /// </summary>
        public int isEmmConnected(out bool Connection_Flag)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("isEmmConnected is not supported by PM100D_32.dll");
            }
            ushort returnConnection_Flag;
            int status = PInvokeTLPM.isEmmConnected(_handle, out returnConnection_Flag);
            Connection_Flag = System.Convert.ToBoolean(returnConnection_Flag);
            TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// TLPM-only per-channel check; a nonzero native flag becomes true.
        /// </summary>
        public int isExtNtcConnected(out bool Connection_Flag, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("isExtNtcConnected is not supported by PM100D_32.dll");
            }
            ushort returnConnection_Flag;
            int status = PInvokeTLPM.isExtNtcConnected(_handle, out returnConnection_Flag, Channel);
            Connection_Flag = System.Convert.ToBoolean(returnConnection_Flag);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Works on both backends but, like getCalibrationMsg, drops Channel for PM100D. The three
        /// StringBuilders must be allocated by the caller; type, subtype and flags come back as
        /// shorts.
        /// </summary>
        public int getSensorInfo(System.Text.StringBuilder Sensor_Name, System.Text.StringBuilder Sensor_Serial_Number, System.Text.StringBuilder Sensor_Calibration_Message, out short Sensor_Type, out short Sensor_Subtype, out short Sensor_Flags, ushort Channel)
        {
            int status = isTLPMdriver ? PInvokeTLPM.getSensorInfo(_handle, Sensor_Name, Sensor_Serial_Number, Sensor_Calibration_Message, out Sensor_Type, out Sensor_Subtype, out Sensor_Flags, Channel) : PInvokePM100D.getSensorInfo(_handle, Sensor_Name, Sensor_Serial_Number, Sensor_Calibration_Message, out Sensor_Type, out Sensor_Subtype, out Sensor_Flags);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// TLPM-only variant that reports Sensor_Flags as an int rather than a short. It returns
        /// the native status as is, without passing it through TestForError.
        /// </summary>
        public int getSensorInfoExt(System.Text.StringBuilder Sensor_Name, System.Text.StringBuilder Sensor_Serial_Number, System.Text.StringBuilder Sensor_Calibration_Message, out short Sensor_Type, out short Sensor_Subtype, out int Sensor_Flags, ushort Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getSensorInfoExt is not supported by PM100D_32.dll");
            }
            return PInvokeTLPM.getSensorInfoExt(_handle, Sensor_Name, Sensor_Serial_Number, Sensor_Calibration_Message, out Sensor_Type, out Sensor_Subtype, out Sensor_Flags, Channel);
        }
        
        /// <summary>
        /// Adapt is sent as 1 or 0, and Settings as a string passed unchanged; this wrapper does
        /// not parse the JSON.
        /// </summary>
        public int importSettingsFromJson(bool Adapt, string Settings)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("importSettingsFromJson is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.importSettingsFromJson(_handle, System.Convert.ToUInt16(Adapt), Settings);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Settings is a caller-allocated builder, and SettingsSize is passed separately without
        /// being compared to Settings.Capacity, so the caller must keep the two consistent.
        /// </summary>
        public int exportSettingsAsJson(System.Text.StringBuilder Settings, uint SettingsSize)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("exportSettingsAsJson is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.exportSettingsAsJson(_handle, Settings, SettingsSize);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Enable is sent as 1 or 0 to the TLPM backend.
        /// </summary>
        public int setLookForInfoOnSearch(bool Enable)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setLookForInfoOnSearch is not supported by PM100D_32.dll");
            }

            int status = PInvokeTLPM.setLookForInfoOnSearch(_handle, System.Convert.ToUInt16(Enable));
            TestForError(_handle, status);
            return status;
        }
        
        public int getLookForInfoOnSearch(out bool Enable)
        {
            // returnEnable is set to 0 before the guard; on the TLPM path the native call then
            // overwrites it through its out parameter.
            ushort returnEnable = 0;
            if (!isTLPMdriver)
            {
                throw new System.Exception("getLookForInfoOnSearch is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getLookForInfoOnSearch(_handle, out returnEnable);
            Enable = System.Convert.ToBoolean(returnEnable);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Sends Command unchanged to either backend; this wrapper adds nothing to it.
        /// </summary>
        public int writeRaw(string Command)
        {
            int status = isTLPMdriver ? PInvokeTLPM.writeRaw(_handle, Command) : PInvokePM100D.writeRaw(_handle, Command);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Size is the buffer length handed to native code, and Return_Count reports how much came
        /// back, so Buffer's capacity should be at least Size.
        /// </summary>
        public int readRaw(System.Text.StringBuilder Buffer, uint Size, out uint Return_Count)
        {
            int status = isTLPMdriver ? PInvokeTLPM.readRaw(_handle, Buffer, Size, out Return_Count) : PInvokePM100D.readRaw(_handle, Buffer, Size, out Return_Count);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Byte-array overload for data not read as text. It is TLPM-only, while the StringBuilder
        /// overload works on both backends. Keep Size no larger than Buffer.Length, for example 256
        /// with new byte[256].
        /// </summary>
        public int readRaw(byte[] Buffer, uint Size, out uint Return_Count)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("readRaw is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.readRaw(_handle, Buffer, Size, out Return_Count);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// Value is passed as given to the active backend, in whatever units that native library
        /// uses.
        /// </summary>
        public int setTimeoutValue(uint Value)
        {
           int status = isTLPMdriver ? PInvokeTLPM.setTimeoutValue(_handle, Value) : PInvokePM100D.setTimeoutValue(_handle, Value);
           TestForError(_handle, status);
           return status;
        }
        
        /// <summary>
        /// Reads the timeout back from whichever backend is active.
        /// </summary>
        public int getTimeoutValue(out uint Value)
        {
            int status = isTLPMdriver ? PInvokeTLPM.getTimeoutValue(_handle, out Value) : PInvokePM100D.getTimeoutValue(_handle, out Value);
            TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// TLPM-only; Name is marshalled as a string and passed on unchanged.
        /// </summary>
        public int setDisplayName(string Name)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setDisplayName is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.setDisplayName(_handle, Name);
            TestForError(_handle, status);
            return status;
        }
        
        /// <summary>
        /// TLPM-only; the native call fills the caller-allocated Name builder.
        /// </summary>
        public int getDisplayName(System.Text.StringBuilder Name)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getDisplayName is not supported by PM100D_32.dll");
            }
            int status = PInvokeTLPM.getDisplayName(_handle, Name);
            TestForError(_handle, status);
            return status;
        }

        /// <summary>
        /// Exposes isTLPMdriver so callers can avoid the TLPM-only methods that throw on the PM100D
        /// backend.
        /// </summary>
        public bool IsUsingTLPMDriver()
        {
            return isTLPMdriver;
        }

        /// <summary>
        /// Closes the session through Dispose(true), then calls SuppressFinalize so the runtime
        /// skips finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns false at once when useNIVisa is false, without probing. Otherwise it runs
        /// ValidatePM100DDriverSupport, which leaves the flag at 1 or 2, and returns true only for
        /// 1. Example: if the DLL exists but LoadLibrary returns zero, the flag becomes 2 and the
        /// result is false, and later calls reuse that 2 without probing again.
        /// </summary>
        public static bool GetPM100DriverSupport()
        {
            if (!useNIVisa)
            {
                return false;
            }
            
            ValidatePM100DDriverSupport();
            if (isPM100DDriverSupported == 2)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Sets the static gate for every instance. Turning it back on after a probe does not probe
        /// again; the cached isPM100DDriverSupported value is reused.
        /// </summary>
        public static void UseNIVisa(bool support)
        {
            useNIVisa = support;
        }

        /// <summary>
        /// On the first call, closes _handle with the active backend's close. _disposed is set even
        /// when the block is skipped, so repeated calls do nothing further.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (isTLPMdriver)
                {
                    PInvokeTLPM.close(_handle);
                }
                else
                {
                    PInvokePM100D.close(_handle);
                }
                // Replaces the handle with an empty HandleRef so it no longer refers to the closed
                // session.
                _handle = new System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero);
                // The second handle, _handlePM100D, is closed only when it has a wrapper object
                // and the probe stored 1. Any exception from that close is swallowed, so disposal
                // still finishes and _disposed is set.
                try
                {
                    if ((_handlePM100D.Wrapper != null) && (isPM100DDriverSupported == 1))
                    {
                        PInvokePM100D.close(_handlePM100D);
                        _handlePM100D = new System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero);
                    }
                }
                catch
                {
                }
            }
            _disposed = true;
        }

        /// <summary>
        /// Sends the status check to the backend chosen by isTLPMdriver and returns its result; the
        /// public wrappers ignore that result and return the original status.
        /// </summary>
        private int TestForError(System.Runtime.InteropServices.HandleRef handle, int status)
        {
            if (isTLPMdriver)
            {
                return PInvokeTLPM.TestForError(handle, status);
            }
            else
            {
                return PInvokePM100D.TestForError(handle, status);
            }
        }

        /// <summary>
        /// Probes whether the PM100D library can be used. It needs instrsup.dll in the system
        /// directory and dllPM100D beside the executing assembly, then tries LoadLibrary on the
        /// latter. Success stores 1; a missing file, a zero handle or any exception stores 2.
        /// </summary>
        private static void ValidatePM100DDriverSupport()
        {
            // Skips the probe once a result is cached.
            if (isPM100DDriverSupported == 0)
            {
                lock (PM100DDriverSupportLock)
                {
                    try
                    {
                        // SystemDirectory has no trailing separator, so the file name is appended
                        // with a leading backslash.
                        var instrSupPath = System.Environment.SystemDirectory + @"\instrsup.dll";
                        // The PM100D library is looked for in the directory of the executing
                        // assembly, not on the normal DLL search path.
                        var pm100dDllPath = Path.Combine(
                            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                            dllPM100D);

                        if (File.Exists(instrSupPath) && File.Exists(pm100dDllPath))
                        {
                            var handle = NativeMethods.LoadLibrary(pm100dDllPath);
                            if (handle != IntPtr.Zero)
                            {
                                isPM100DDriverSupported = 1;
                            }
                            else
                            {
                                isPM100DDriverSupported = 2;
                            }

                            // Frees the probe handle right away, because the load serves only as a
                            // test that the library can be loaded.
                            NativeMethods.FreeLibrary(handle);
                        }
                        else
                        {
                            isPM100DDriverSupported = 2;
                        }
                    }
                    catch
                    {
                        // Any exception during the probe, whether from path building, file checks
                        // or loading, counts as unsupported.
                        isPM100DDriverSupported = 2;
                    }
                }
            }
        }
    }
}
