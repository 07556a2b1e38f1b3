/*
 * Drives a PM103-family power meter through the instrument driver: it reads network and security
 * settings at start-up, takes readings and writes recorded samples to a file. InitializePowermeter
 * sets firmware-dependent feature flags, and these later decide how AquireRecord arms the meter
 * and how UpdateMeasurements fetches values. There are three fetch paths: fast-array reads in
 * high-sampling mode, single SCPI queries on older firmware, and binary array fetches on newer
 * firmware. AquireRecord has to run before a recording loop of UpdateMeasurements calls, because
 * it clears the timestamp state the readers depend on. Settings changes are queued on actionQueue,
 * and their results are written back to the bound properties on the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;
using System.Threading;
using System.Windows;
using System.IO;
using Thorlabs.PMGUI;
using System.Windows.Threading;
using System.Linq;
using System.Globalization;

namespace Powermeter
{
    /// <summary>
    /// Class interface between Software and Powermeter device 
    /// </summary>        
    [DeviceAttribute(Name = "0x807A&PM103")]
    public class PM103 : PMAnalog, ICustomName
    {
        #region Properties
        /// <summary>
        /// Firmware feature flags set by the CheckSupport methods; each newer flag also forces the
        /// older ones to the same value, so the 1.0.4 flag implies the other two.
        /// </summary>
        public bool SupportsPM103ENewFeaturesVersion_1_0_4 { get; set; }
        public bool SupportsPM103ENewFeaturesVersion_1_0_3 { get; set; }
        public bool SupportsPM103NewFeaturesVersion_1_3_1 { get; set; }

        /// <summary>
        /// Property for DHCP 
        /// </summary>
        [SettingsAttribute(Binding = "EnableDHCP", ClassType = typeof(PMDevice), ControlType = "ToggleButtonInfo", MethodToCall = "SetDHCP", Name = "EnableDHCP", Node = "PowerMeter", PropertyType = typeof(string), Unit = "", Index = 10, WarningText = "EnableDHCPWarning")]
        public string EnableDHCP
        {
            // Holds "True" or "False", because every writer in this class stores bool.ToString(),
            // so bindings compare strings rather than booleans.
            get { return enableDHCP; }
            set
            {
                // Raises PropertyChanged only on a real change, so writing back the same value
                // after a device call does not refire bound controls.
                if (enableDHCP != value)
                {
                    enableDHCP = value;
                    RaisePropertyChanged("EnableDHCP");
                }
            }
        }

        /// <summary>
        /// Property for Lan Propagation 
        /// </summary>
        [SettingsAttribute(Binding = "EnableLANProp", ClassType = typeof(PMDevice), ControlType = "ToggleButtonInfo", MethodToCall = "SetLanPropagation", Name = "EnabledLANProp", Node = "PowerMeter", PropertyType = typeof(string), Unit = "", Index = 11, WarningText = "EnableLANPropWarning")]
        public string EnableLANProp
        {
            get { return enableLANProp; }
            set
            {
                // Like EnableDHCP, this raises a change only when the string really differs.
                if (enableLANProp != value)
                {
                    enableLANProp = value;
                    RaisePropertyChanged("EnableLANProp");
                }
            }
        }

        /// <summary>
        /// Property for Encryption 
        /// </summary>
        [SettingsAttribute(Binding = "EnableEncryption", ClassType = typeof(PMDevice), ControlType = "ToggleButtonInfoSpecial", MethodToCall = "SetEncryption", Name = "EnableEncryption", Node = "PowerMeter", PropertyType = typeof(string), Unit = "", Index = 12, MethodEnableCheckSettings = "SetPassword")]
        public string EnableEncryption
        {
            get { return enableEncryption; }
            set
            {
                // Holds the encryption state as "True"/"False"; SetPassword parses it back with
                // bool.TryParse, so any other text there counts as false.
                if (enableEncryption != value)
                {
                    enableEncryption = value;
                    RaisePropertyChanged("EnableEncryption");
                }
            }
        }

        /// <summary>
        /// Outcome of the last encryption or password change: 1 after success, -1 after failure,
        /// set on the UI thread by SetEncryption and SetPassword; it stays at 0 until one of them
        /// runs.
        /// </summary>
        public int EncryptionChangeResult
        {
            get { return encryptionChangeResult; }
            set
            {
                if (encryptionChangeResult != value)
                {
                    encryptionChangeResult = value;
                    RaisePropertyChanged("EncryptionChangeResult");
                }
            }
        }

        /// <summary>
        /// Property for IP Address of the device
        /// </summary>
        [SettingsAttribute(Binding = "IPAddress", ClassType = typeof(PMDevice), ControlType = "Label", MethodToCall = "", Name = "IPAddress", Node = "PowerMeter", PropertyType = typeof(string), Unit = "", Index = 4)]
        public override string IPAddress { get; set; } = "";

        /// <summary>
        /// Property for Net Mask of the device
        /// </summary>
        [SettingsAttribute(Binding = "NetMask", ClassType = typeof(PMDevice), ControlType = "Label", MethodToCall = "", Name = "NetMask", Node = "PowerMeter", PropertyType = typeof(string), Unit = "", Index = 5)]
        public string NetMask { get; set; } = "";

        /// <summary>
        /// Property for Gateway of the device
        /// </summary>
        [SettingsAttribute(Binding = "Gateway", ClassType = typeof(PMDevice), ControlType = "Label", MethodToCall = "", Name = "Gateway", Node = "PowerMeter", PropertyType = typeof(string), Unit = "", Index = 6)]
        public string Gateway { get; set; } = "";

        /// <summary>
        /// Property for MAC Address of the device
        /// </summary>
        [SettingsAttribute(Binding = "MACAddress", ClassType = typeof(PMDevice), ControlType = "Label", MethodToCall = "", Name = "MACAddress", Node = "PowerMeter", PropertyType = typeof(string), Unit = "", Index = 7)]
        public string MACAddress { get; set; } = "";

        /// <summary>
        /// Backing fields start empty, so bound controls show no state until InitializePowermeter
        /// or a setter fills them in.
        /// </summary>
        private string enableDHCP = "";
        private string enableLANProp = "";
        private string enableEncryption = "";

        /// <summary>
        /// Last known device password: either read from the device at start-up with its quotes
        /// removed, or the value that a successful SetEncryption or SetPassword accepted.
        /// </summary>
        public string PasswordEncryption { get; set; } = "";
        #endregion

        #region Constructors

        /// <summary>
        /// PM103, a block like driver for PM100x adapters
        /// </summary>
        /// <param name="logger"></param>
        public PM103(IMessenger logger) : base(logger) { }
        #endregion

        #region Methods
        /// <summary>
        /// Initialise Powermeter
        /// </summary>
        public override void InitializePowermeter(string resrcName)
        {
            // Runs the base initialisation first, because the checks below need device, Name and
            // Firmware, which it appears to fill.
            base.InitializePowermeter(resrcName);
            // Runs for every model; for network devices it clears the 1.3.1 flag, and the PM103E
            // checks below then set it again.
            CheckSupportPM103NewFeaturesVersion_1_3_1();
            // Network details are read only for the PM103E; other models keep the empty defaults.
            if (device != null && !string.IsNullOrEmpty(Name) && Name.Equals("PM103E"))
            {
                // Order matters, because the 1.0.4 check overwrites the 1.0.3 flag. For firmware
                // "1.0.3" it sets all flags false, and the 1.0.3 check that follows then computes
                // true; for "1.0.4" both flags end true and the second check returns at once.
                CheckSupportPM103ENewFeaturesVersion_1_0_4();
                CheckSupportPM103ENewFeaturesVersion_1_0_3();
                StringBuilder ip = new StringBuilder(256);
                device.getIPAddress(ip);
                string ipAdd = ip.ToString();
                if (!string.IsNullOrEmpty(ipAdd))
                {
                    IPAddress = ipAdd.Trim(new char[] { '"', '\n' });
                }

                StringBuilder mask = new StringBuilder(256);
                device.getIPMask(mask);
                string netMask = mask.ToString();
                if (!string.IsNullOrEmpty(netMask))
                {
                    NetMask = netMask.Trim(new char[] { '"', '\n' });
                }

                StringBuilder mac = new StringBuilder(256);
                device.getMACAddress(mac);
                string macAdd = mac.ToString();
                if (!string.IsNullOrEmpty(macAdd))
                {
                    MACAddress = macAdd.Trim(new char[] { '"', '\n' });
                }

                uint dfuPort;
                device.getDFUPort(out dfuPort);
                DFUPort = dfuPort.ToString();

                // Read here on the worker thread but only published to the property on the UI
                // thread below.
                bool lanPropOn = false;
                device.getLANPropagation(out lanPropOn);

                // Gateway is only queried when the firmware supports it; otherwise the field is
                // cleared.
                if (SupportsPM103ENewFeaturesVersion_1_0_3)
                {
                    try
                    {
                        StringBuilder gatewayBuilder = new StringBuilder(256);
                        device.getGateway(gatewayBuilder);
                        string arr = gatewayBuilder.ToString();
                        if (!string.IsNullOrEmpty(arr))
                        {
                            Gateway = arr.Trim(new char[] { '"', '\n' });
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the gateway query fails, the newer-feature flags are dropped, so
                        // later measurements fall back to the single-query path.
                        SupportsPM103ENewFeaturesVersion_1_0_3 = false;
                        SupportsPM103NewFeaturesVersion_1_3_1 = false;
                        logger.SaveOnLogfile(ex.ToString());
                        Gateway = "";
                    }
                }
                else
                {
                    Gateway = "";
                }

                // Bound properties are set through the UI dispatcher at background priority, so
                // the change notifications fire on the UI thread.
                Common.FireActionOnUI(() =>
                {
                    EnableLANProp = lanPropOn.ToString();
                }, DispatcherPriority.Background);

                // A local (non-TCPIP) resource can query encryption, password and DHCP from the
                // device directly.
                if (!resrcName.StartsWith("TCPIP"))
                {
                    StringBuilder password = new StringBuilder(256);
                    bool isEncrypted = false;
                    device.getEncryption(password, out isEncrypted);
                    Common.FireActionOnUI(() =>
                    {
                        EnableEncryption = isEncrypted.ToString();
                    }, DispatcherPriority.Background);
                    // The password comes back quoted, so only quote characters are trimmed here,
                    // not newlines.
                    PasswordEncryption = password.ToString();
                    PasswordEncryption = PasswordEncryption.Trim(new char[] { '"' });

                    bool dhcpEnabled = false;
                    device.getDHCP(out dhcpEnabled);
                    Common.FireActionOnUI(() =>
                    {
                        EnableDHCP = dhcpEnabled.ToString();
                    }, DispatcherPriority.Background);
                }
                else if (resrcName.StartsWith("TCPIP"))
                {
                    // Over TCPIP the state is inferred instead of queried: a resource name
                    // containing "CRY" means encrypted; otherwise the IsCommunicationEncrypted
                    // flag decides.
                    bool isEncrypted = resrcName.Contains("CRY");
                    if (!isEncrypted)
                    {
                        isEncrypted = IsCommunicationEncrypted;
                    }
                    Common.FireActionOnUI(() =>
                    {
                        EnableEncryption = isEncrypted.ToString();
                    }, DispatcherPriority.Background);
                }

            }
        }

        /// <summary>
        /// Initializes a newly connected sensor
        /// </summary>
        public override bool InitializeSensor(ushort channel = 1)
        {
            // The base class decides whether a sensor is present; the adjustments below the next
            // check apply only when it returns true.
            bool ret = base.InitializeSensor(channel);

            if (ret)
            {
                // For models whose name contains R or U, the analog voltage and responsivity
                // values are cleared.
                if (Name.Contains("R") || Name.Contains("U"))
                {
                    Sensor.AnalogVoltageValue = null;
                    Sensor.AnalogResponsivity = null;
                }
            }

            // Every sensor change leaves fast-array sampling off until something enables it again.
            isHighSampling = false;

            // Copies the device's frequency mode into the photodiode state: 0 gives CW and any
            // other value gives PEAK. When device is null, pulsedMode stays 0, so CW is chosen.
            if (Sensor is PhotoPM103)
            {
                ushort pulsedMode = 0;
                device?.getFreqMode(out pulsedMode, channel);
                if (pulsedMode == 0)
                {
                    (Sensor as PhotoPM103).PulsedMode = PM103PhotoState.CW;
                }
                else
                {
                    (Sensor as PhotoPM103).PulsedMode = PM103PhotoState.PEAK;
                }
            }

            // Returns the base result unchanged; the adjustments above never turn a failure into
            // success.
            return ret;
        }

        /// <summary>
        /// Retrieves all measurement values from the sensor. Values are stored as the "old value".
        /// </summary>
        public override void UpdateMeasurements()
        {
            // Queued commands run before any reading, and the method stops early once the device
            // is disconnected.
            CommandLoop();
            if (!connected) { return; }
            // A running stopwatch means a recording is in progress; otherwise the else branch
            // below does ordinary live updates.
            if (watchRecord.IsRunning)
            {
                // Fast-array mode keeps reading only while the recording limit is not reached:
                // elapsed seconds below secondsForLogging in time mode, or counterRecord below
                // samplesForRecord in count mode.
                if (isHighSampling && (!useSecondsForRecord || watchRecord.Elapsed.TotalSeconds < secondsForLogging)
                    && (useSecondsForRecord || counterRecord < samplesForRecord))
                {
                    // At most 200 samples come per call; fresh arrays are allocated each time
                    // because SaveDataLogging queues a closure that reads them later.
                    uint[] timestamps = new uint[200];
                    float[] values = new float[200];
                    uint num = 0;
                    Sensor.device.getNextFastArrayMeasurement(out num, timestamps, values, Sensor.ChannelIndex);
                    SaveDataLogging((ushort)num, timestamps, values);
                }
                else if ((!useSecondsForRecord || watchRecord.Elapsed.TotalSeconds < secondsForLogging)
                    && (useSecondsForRecord || counterRecord < samplesForRecord))
                {
                    // Firmware before 1.0.4 takes one value per call with SCPI text queries; newer
                    // firmware reads a binary array (the else branch).
                    if (!SupportsPM103ENewFeaturesVersion_1_0_4)
                    {
                        // Pyro sensors and photodiodes in PEAK mode deliver discrete pulse
                        // readings, so the code first polls a status register instead of reading
                        // blindly.
                        if (Sensor is Pyro || (Sensor is PhotoPM103 && (Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
                        {
                            if (IsSerialDevice)
                            {
                                // A short pause for serial connections before the register poll.
                                Thread.Sleep(15);
                            }

                            short operationEventRegisterValue = 0;
                            device.readRegister(4, out operationEventRegisterValue);

                            // Reads a value only when bit 512 of the register is set; otherwise
                            // this call records nothing.
                            if ((operationEventRegisterValue & 512) != 0)
                            {
                                device.writeRaw("FETC?");
                                StringBuilder measData_str = new StringBuilder(252);
                                uint n = 0;
                                device.readRaw(measData_str, 252, out n);

                                double elapsedMilisec = watchRecord.Elapsed.TotalMilliseconds;
                                double sensorValue;

                                // Parses the text reply into sensorValue, which is then fed to the
                                // pass/fail statistics, the record buffer and
                                // LastMeasurementValidValue.
                                GetDoubleFromStringData(measData_str.ToString(), out sensorValue);

                                PassFailCalculator.AddMeasValue(sensorValue);

                                string recordDatasaving = FormatData(elapsedMilisec, sensorValue.ToString("G5", CultureInfo.InvariantCulture));
                                // Appends to the pending batch only while still inside the limit;
                                // helperCounterRecord counts batch entries and counterRecord
                                // counts the whole recording.
                                if (useSecondsForRecord && elapsedMilisec <= (secondsForLogging * tempSensorConnectionToWait))
                                {
                                    helperListRecord.Append(recordDatasaving); ;
                                    helperCounterRecord++;
                                    counterRecord++;
                                }
                                else if (!useSecondsForRecord && counterRecord <= samplesForRecord)
                                {
                                    helperListRecord.Append(recordDatasaving);
                                    helperCounterRecord++;
                                    counterRecord++;
                                }

                                // Aborts and re-arms the meter so it waits for the next pulse.
                                device.writeRaw("ABOR");
                                device.writeRaw("INIT");

                                Sensor.LastMeasurementValidValue = sensorValue;
                            }
                        }
                        else
                        {
                            // Continuous sensors are read with a single Read? query per call.
                            device.writeRaw("Read?");
                            StringBuilder measData_str = new StringBuilder(252);
                            uint num = 0;
                            device.readRaw(measData_str, 252, out num);

                            double elapsedMilisec = watchRecord.Elapsed.TotalMilliseconds;
                            double sensorValue;

                            GetDoubleFromStringData(measData_str.ToString(), out sensorValue);

                            PassFailCalculator.AddMeasValue(sensorValue);

                            string recordDatasaving = FormatData(elapsedMilisec, sensorValue.ToString("G5", CultureInfo.InvariantCulture));
                            if (useSecondsForRecord && elapsedMilisec <= (secondsForLogging * tempSensorConnectionToWait))
                            {
                                helperListRecord.Append(recordDatasaving); ;
                                helperCounterRecord++;
                                counterRecord++;
                            }
                            else if (!useSecondsForRecord && counterRecord <= samplesForRecord)
                            {
                                helperListRecord.Append(recordDatasaving);
                                helperCounterRecord++;
                                counterRecord++;
                            }

                            Sensor.LastMeasurementValidValue = sensorValue;
                        }
                    }
                    else
                    {
                        // add stays true for continuous sensors; for pulse sensors it follows the
                        // status register bit, as on the older path.
                        bool add = true;
                        if (Sensor is Pyro || (Sensor is PhotoPM103 && (Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
                        {
                            if (IsSerialDevice)
                            {
                                Thread.Sleep(15);
                            }

                            short operationEventRegisterValue = 0;
                            device.readRegister(4,out operationEventRegisterValue);

                            add = (operationEventRegisterValue & 512) != 0;
                        }

                        if (add)
                        {
                            byte[] arr = new byte[1024];
                            uint num = 0;
                            // Requests a binary array, which is read raw into a 1024-byte buffer;
                            // num receives the number of bytes actually returned.
                            device.writeRaw("FETC:ARR? 0,100");

                            device.readRaw(arr, (uint)arr.Length, out num);

                            if (arr != null && arr.Length >= 4)
                            {
                                int index = 0;
                                // Layout: a 4-byte count, then 8-byte records, each a uint32
                                // timestamp followed by a float32 value. With num = 20 and a count
                                // of 2, records are read at offsets 4 and 12.
                                uint nData = BitConverter.ToUInt32(arr, index);
                                index += 4;

                                for (int k = 0; k < nData; k++)
                                {
                                    // Stops when the read position reaches the bytes actually
                                    // received, even if the count promised more records.
                                    if (index >= num)
                                    {
                                        break;
                                    }

                                    uint ms = BitConverter.ToUInt32(arr, index);
                                    index += 4;

                                    float meas = BitConverter.ToSingle(arr, index);
                                    index += 4;

                                    // firstTimeStamp is 0 after AquireRecord, so the first record
                                    // sets the origin and later times are measured from it.
                                    if (firstTimeStamp == 0)
                                    {
                                        firstTimeStamp = ms;
                                    }

                                    // The timestamp difference is divided by 1000; with an origin
                                    // of 5000 and a record at 5250, s is 0.25.
                                    double s = (ms - firstTimeStamp) / 1000.0;
                                    string meas_str = meas.ToString("G5", CultureInfo.InvariantCulture);
                                    Sensor.LastMeasurementValidValue = meas;

                                    PassFailCalculator.AddMeasValue(meas);

                                    string recordDatasaving = FormatData(s, meas_str);
                                    // In time mode a record is kept while s stays within the
                                    // limit, and in count mode while counterRecord has not passed
                                    // samplesForRecord.
                                    if (useSecondsForRecord && s <= (secondsForLogging * tempSensorConnectionToWait) || (!useSecondsForRecord && counterRecord <= samplesForRecord))
                                    {
                                        helperListRecord.Append(recordDatasaving);
                                        helperCounterRecord++;
                                        counterRecord++;
                                    }
                                }
                            }
                        }
                    }

                    // The batch is written to the file once it holds tempSensorConnectionToWait
                    // entries, so file writes happen in chunks rather than once per sample.
                    if (helperCounterRecord >= tempSensorConnectionToWait)
                    {
                        SaveRecordData(helperListRecord.ToString());
                        helperListRecord.Clear();
                        helperCounterRecord = 0;
                    }
                }

                // The recording ends when its time runs out, when the sample count is reached, or
                // when IsRecording is cleared from outside.
                if (((isHighSampling && watchRecord.Elapsed.TotalSeconds > secondsForLogging)) ||
                (useSecondsForRecord && watchRecord.Elapsed.TotalSeconds > secondsForLogging) ||
                ((!useSecondsForRecord && (counterRecord >= samplesForRecord)) || !IsRecording))
                {
                    if (helperCounterRecord >= 0)
                    {
                        // The remaining partial batch is written before the state is reset.
                        SaveRecordData(helperListRecord.ToString());
                    }

                    helperListRecord.Clear();
                    helperCounterRecord = 0;
                    // Resetting the stopwatch stops it, so the next call takes the live-update
                    // branch.
                    watchRecord.Reset();
                    if (Sensor is SensorWithPowerMeasurement)
                    {
                        // Power sensors are put back on power unit 0 after a recording, undoing
                        // the unit that AquireRecord chose for PowerdBm.
                        device.setPowerUnit(0, Sensor.ChannelIndex);
                    }

                    SaveFrequencyForRecord();

                    // The sensor returns to a default measurement: current for photodiodes,
                    // voltage for pyro sensors.
                    if (Sensor is Photodiode)
                    {
                        Sensor.RestartMeasurement("Current");
                    }
                    else if (Sensor is Pyro)
                    {
                        Sensor.RestartMeasurement("Voltage");
                    }

                    worker.Priority = System.Threading.ThreadPriority.Normal;
                }
            }
            else
            {
                // An unselected, non-logging device is throttled to about one update every 750 ms.
                if (!Selected && !IsLogging)
                {
                    Thread.Sleep(750);
                }
                Sensor.UpdateMeasurementValues();
                SearchUpdatetemperatureSensor();

                // The calibration type is refreshed only with this driver and when no pyro or 4Q
                // adapter is attached.
                if (useTLDriver && isAdapaterPyroOr4Q == false)
                {
                    GetCalibrationType();
                }
            }
        }

        /// <summary>
        /// Prepares the meter for a recording started by the caller; UpdateMeasurements then reads
        /// according to the same mode chosen here.
        /// </summary>
        public override void AquireRecord()
        {
            // Clears the timestamp state shared with SaveDataLogging, so the time column of a new
            // recording starts at zero.
            lastTimeStamp = 0;
            totalmilliseconds = 0;

            if (isHighSampling)
            {
                // In fast-array mode the buffer is reset and then configured for the current
                // measurement type; any unlisted type is left unconfigured.
                Sensor.device.resetFastArrayMeasurement(Sensor.ChannelIndex);
                if (Sensor.MeasurementType.Equals("Power") || Sensor.MeasurementType.Equals("PowerdBm"))
                {
                    Sensor.device.confPowerFastArrayMeasurement(Sensor.ChannelIndex);
                }
                else if (Sensor.MeasurementType.Equals("Current"))
                {
                    Sensor.device.confCurrentFastArrayMeasurement(Sensor.ChannelIndex);
                }
                else if (Sensor.MeasurementType.Equals("Voltage"))
                {
                    Sensor.device.confVoltageFastArrayMeasurement(Sensor.ChannelIndex);
                }
                else if (Sensor.MeasurementType.Equals("Irradiance"))
                {
                    Sensor.device.confPDensityFastArrayMeasurement(Sensor.ChannelIndex);
                }
                else if (Sensor.MeasurementType.Equals("Fluence"))
                {
                    Sensor.device.confEDensityFastArrayMeasurement(Sensor.ChannelIndex);
                }
                else if (Sensor.MeasurementType.Equals("Energy"))
                {
                    Sensor.device.confEnergyFastArrayMeasurement(Sensor.ChannelIndex);
                }
            }
            else
            {
                // Any running acquisition is aborted before reconfiguring with a SCPI CONF
                // command; an unlisted measurement type gets only this abort.
                device.writeRaw("ABORt");

                if (Sensor.MeasurementType.Equals("Power"))
                {
                    // Both power modes send CONF:Power; they differ only in the power unit: 0 for
                    // Power and 1 for PowerdBm.
                    device.setPowerUnit(0, Sensor.ChannelIndex);
                    device.writeRaw("CONF:Power");
                }
                else if (Sensor.MeasurementType.Equals("PowerdBm"))
                {
                    device.setPowerUnit(1, Sensor.ChannelIndex);
                    device.writeRaw("CONF:Power");
                }
                else if (Sensor.MeasurementType.Equals("Current"))
                {
                    device.writeRaw("CONF:Current");
                }
                else if (Sensor.MeasurementType.Equals("Voltage"))
                {
                    device.writeRaw("CONF:Voltage");
                }
                else if (Sensor.MeasurementType.Equals("Irradiance"))
                {
                    device.writeRaw("CONF:PDENsity");
                }
                else if (Sensor.MeasurementType.Equals("Fluence"))
                {
                    device.writeRaw("CONF:EDENsity");
                }
                else if (Sensor.MeasurementType.Equals("Energy"))
                {
                    device.writeRaw("CONF:Energy");
                }

                 
                // Clears the array origin used by the 1.0.4 path in UpdateMeasurements.
                firstTimeStamp = 0;
                if (SupportsPM103ENewFeaturesVersion_1_0_4)
                {
                    // Newer firmware runs continuously, and UpdateMeasurements fetches arrays from
                    // it.
                    device.writeRaw("INIT:CONT");
                }
                else
                {
                    if (Sensor is Pyro || (Sensor is PhotoPM103 && (Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
                    {
                        // Older firmware with pulse sensors waits helperSizeListFastLogging
                        // milliseconds, then aborts and arms a single acquisition; the reading
                        // loop re-arms it after each fetched value.
                        Thread.Sleep(helperSizeListFastLogging);
                        device.writeRaw("ABORt");
                        device.writeRaw("INIT");
                    }
                }
            }
        }
        /// <summary>
        /// Also used as the pause in milliseconds before arming pulse acquisition in AquireRecord.
        /// </summary>
        protected const int helperSizeListFastLogging = 10;
        /// <summary>
        /// Device timestamp of the first array record in a recording; 0 means not yet set.
        /// </summary>
        private uint firstTimeStamp;

        #endregion

        /// <summary>
        /// Saves recordData to File
        /// </summary>
        public void SaveDataLogging(ushort count, uint[] timestamps, float[] values)
        {
            // The write is deferred to actionQueueRecord, so this method only queues it; the
            // captured arrays must not be reused by the caller.
            actionQueueRecord.Enqueue(() =>
            {
                // In count mode, once the target is reached, later batches are dropped entirely.
                if ((!useSecondsForRecord) && counterRecord >= samplesForRecord)
                {
                    return;
                }

                StringBuilder str = new StringBuilder();
                // lastTimeStamp is 0 after AquireRecord, so the first sample of a recording gets a
                // time difference of 0.
                if (lastTimeStamp == 0)
                {
                    lastTimeStamp = timestamps[0];
                }

                // Time limit compared against the running total, computed once per batch.
                double value = secondsForLogging * tempSensorConnectionToWait;

                int i = 0;
                for (; i < count; i++)
                {

                    // Adds the gap to the previous sample, divided by 1000. With lastTimeStamp
                    // 1000 and timestamps 1000 and 3000, totalmilliseconds becomes 0.000, then
                    // 2.000.
                    float ms = (timestamps[i] - lastTimeStamp) / 1000f; // in ms

                    totalmilliseconds += ms;
                    string str2 = totalmilliseconds.ToString("F3", CultureInfo.InvariantCulture)
                                   + delimiterForRecord
                                   + values[i].ToString("G5", CultureInfo.InvariantCulture) + "\n";
                    // Count mode appends before checking, so the sample that reaches
                    // samplesForRecord is still written.
                    if (!useSecondsForRecord)
                    {
                        str.Append(str2);
                        lastTimeStamp = timestamps[i];
                        counterRecord++;

                        if (counterRecord >= samplesForRecord)
                        {
                            break;
                        }

                    }
                    else if (useSecondsForRecord)
                    {
                        // Time mode checks first, so the first sample past the limit is not
                        // written.
                        if (totalmilliseconds > value)
                        {
                            break;
                        }

                        str.Append(str2);
                        lastTimeStamp = timestamps[i];
                        counterRecord++;
                    }

                    // A stop from outside ends the batch after the current sample.
                    if (!IsRecording)
                    {
                        break;
                    }
                }

                // i is the index where the loop stopped; LastMeasurementValidValue is updated only
                // when i is at least 2.
                int lastindex = i - 1;
                if (values.Length > lastindex && values.Length != 0 && lastindex > 0)
                {
                    Sensor.LastMeasurementValidValue = values[lastindex];
                }

                // An empty batch writes nothing to the file.
                if (str.Length > 0)
                {
                    fileRecord.Write(str.ToString());
                }
            });
        }

        public void SetCustomName(string name)
        {
            // Only the PM103E gets its display name set; for any other model this call does
            // nothing.
            if (Name.Equals("PM103E"))
            {
                actionQueue.Enqueue(() =>
                {
                    try
                    {
                        device.setDisplayName(name);
                    }
                    catch (Exception ex)
                    {
                        logger.SaveOnLogfile(ex.ToString());
                    }
                });
            }
        }

        public void SetDHCP(bool enable)
        {
            // The device call runs later on actionQueue, not on the caller's thread.
            actionQueue.Enqueue(() =>
            {

                try
                {
                    device.setDHCP(enable);
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile(ex.ToString());
                    // On failure the flag is inverted, so the log and the bound property show the
                    // opposite of the request.
                    enable = !enable;
                }

                // The logged value is the state the device should now have, after any inversion on
                // failure.
                logger.SaveOnLogfile("Device " + SerialNumber + " set DHCP to " + enable);

                Common.FireActionOnUI(() =>
                {
                    EnableDHCP = enable.ToString();
                }, DispatcherPriority.Background);
            });
        }

        public void SetLanPropagation(bool enable)
        {
            actionQueue.Enqueue(() =>
            {

                try
                {
                    device.setLANPropagation(enable);
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile(ex.ToString());
                    // On failure the flag is inverted, as in SetDHCP, so the UI shows the opposite
                    // of what was requested.
                    enable = !enable;
                }

                logger.SaveOnLogfile("Device " + SerialNumber + " set lan propagation to " + enable);

                Common.FireActionOnUI(() =>
                {
                    EnableLANProp = enable.ToString();
                }, DispatcherPriority.Background);
            });
        }

        /// <summary>
        /// Sends SYST:PASS with the same password as both old and new value, so only the encryption
        /// flag changes; the outcome goes to EncryptionChangeResult and EnableEncryption.
        /// </summary>
        public void SetEncryption(string password, bool enable)
        {
            actionQueue.Enqueue(() =>
            {
                int status = 0;
                try
                {
                    string enc_flag = enable ? "1" : "0";
                    // Escaping keeps the password from breaking out of the quoted SCPI argument.
                    string escapedPassword = EscapeCommandString(password);
                    string command = String.Format("SYST:PASS \"{0}\", \"{0}\", {1}", escapedPassword, enc_flag);
                    device.writeRaw(command);
                    //for some reason the device does not throw on error in this case 
                    //so we need instead call SYST:ERR?
                    try
                    {
                        device.writeRaw("SYST:ERR?");
                        StringBuilder buffer = new StringBuilder(256);
                        uint returnCount;
                        // status takes the driver's return code; a reply without "no error" turns
                        // a zero code into -1. If the error query itself throws, status keeps its
                        // initial 0.
                        status = device.readRaw(buffer, 256, out returnCount);
                        if (!buffer.ToString().ToLower().Contains("no error") && status == 0)
                        {
                            status = -1;
                        }
                    }
                    catch { }

                    // On success the password and encryption state are stored and 1 is reported to
                    // the UI.
                    if (status == 0)
                    {
                        PasswordEncryption = password;
                        IsCommunicationEncrypted = enable;
                        Common.FireActionOnUI(() =>
                        {
                            EncryptionChangeResult = 1;
                        }, DispatcherPriority.Background);
                        // A TCPIP connection is closed after a successful change, since its
                        // session was opened under the previous settings.
                        if (ResourceName.StartsWith("TCPIP"))
                        {
                            logger.SaveOnLogfile(CustomName + " was closed due to encryption settings changed.");
                            Close();
                        }
                    }
                    else
                    {
                        Common.FireActionOnUI(() =>
                        {
                            EncryptionChangeResult = -1;
                        }, DispatcherPriority.Background);
                        // On failure the flag is inverted, so the logged and displayed state is
                        // the opposite of the request.
                        enable = !enable;
                    }
                }
                catch (Exception ex)
                {
                    Common.FireActionOnUI(() =>
                    {
                        EncryptionChangeResult = -1;
                    }, DispatcherPriority.Background);
                    logger.SaveOnLogfile(ex.ToString());
                    enable = !enable;
                }
                // Logs the resulting state together with the status code from the error query.
                logger.SaveOnLogfile("Device " + SerialNumber + " set encrpytion to " + enable + " : " + status);

                // Always runs, on success or failure, so the toggle ends on the state computed
                // above.
                Common.FireActionOnUI(() =>
                {
                    EnableEncryption = enable.ToString();
                }, DispatcherPriority.Background);
            });
        }

        public void SetPassword(string oldPassword, string newPassword)
        {
            actionQueue.Enqueue(() =>
            {
                int status = 0;
                try
                {
                    bool parse = false;
                    // The current encryption flag is sent again unchanged; an EnableEncryption
                    // value that does not parse counts as off.
                    bool.TryParse(EnableEncryption, out parse);
                    string enc_flag = parse ? "1" : "0";
                    string command = String.Format("SYST:PASS \"{0}\", \"{1}\", {2}", EscapeCommandString(oldPassword), EscapeCommandString(newPassword), enc_flag);
                    device.writeRaw(command);

                    //for some reason the device does not throw on error in this case 
                    //so we need instead call SYST:ERR?
                    try
                    {
                        device.writeRaw("SYST:ERR?");
                        StringBuilder buffer = new StringBuilder(256);
                        uint returnCount;
                        // Success is judged the same way as in SetEncryption: a zero return code
                        // and a reply containing "no error".
                        status = device.readRaw(buffer, 256, out returnCount);
                        if (!buffer.ToString().ToLower().Contains("no error") && status == 0)
                        {
                            status = -1;
                        }
                    }
                    catch { }

                    if (status == 0)
                    {
                        PasswordEncryption = newPassword;
                        Common.FireActionOnUI(() =>
                        {
                            EncryptionChangeResult = 1;
                        }, DispatcherPriority.Background);

                        // Over TCPIP the connection is closed after a password change only when
                        // encryption is on.
                        if (ResourceName.StartsWith("TCPIP") & parse)
                        {
                            logger.SaveOnLogfile(CustomName + " was closed due to encryption settings changed.");
                            Close();
                        }
                    }
                    else
                    {
                        // A rejected password change leaves PasswordEncryption unchanged and
                        // reports -1.
                        Common.FireActionOnUI(() =>
                        {
                            EncryptionChangeResult = -1;
                        }, DispatcherPriority.Background);
                    }
                }
                catch (Exception ex)
                {
                    Common.FireActionOnUI(() =>
                    {
                        EncryptionChangeResult = -1;
                    }, DispatcherPriority.Background);
                    logger.SaveOnLogfile(ex.ToString());
                }

                logger.SaveOnLogfile("Device " + SerialNumber + " password changed " + status);
            });
        }

        /// <summary>
        /// Prepares a value for a double-quoted SCPI argument: CR and LF are removed and each quote
        /// is doubled, so ab"c becomes ab""c. A null or empty value is returned as is.
        /// </summary>
        private static string EscapeCommandString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("\r", "").Replace("\n", "").Replace("\"", "\"\"");
        }

        /// <summary>
        /// Returns at once if the flag is already true, which keeps a result set by the 1.0.4
        /// check. Otherwise it requires a network device on the TLPM driver.
        /// </summary>
        public void CheckSupportPM103ENewFeaturesVersion_1_0_3()
        {
            if (SupportsPM103ENewFeaturesVersion_1_0_3)
            {
                return;
            }

            if (device.IsUsingTLPMDriver() && IsNetworkDevice)
            {
                // Firmware parts that fail to parse count as 0; "1.0" gives build 0, so the 1.0.3
                // check fails, while "1.2" passes because minor > 0.
                string[] split = Firmware.Split('.');
                if (split.Length >= 2)
                {
                    int major = 0;
                    int.TryParse(split[0], out major);
                    int minor = 0;
                    int.TryParse(split[1], out minor);
                    int build = 0;
                    if (split.Length > 2)
                    {
                        int.TryParse(split[2], out build);
                    }

                    // True for any major above 1, for minor above 0, or for 1.0 with build at
                    // least 3; the 1.3.1 flag copies the result.
                    SupportsPM103ENewFeaturesVersion_1_0_3 = (major > 1 || (major == 1 && (minor > 0 || build >= 3)));
                    SupportsPM103NewFeaturesVersion_1_3_1 = SupportsPM103ENewFeaturesVersion_1_0_3;
                    return;
                }
            }

            // A non-network device, another driver, or firmware with fewer than two parts clears
            // both flags.
            SupportsPM103ENewFeaturesVersion_1_0_3 = false;
            SupportsPM103NewFeaturesVersion_1_3_1 = false;
        }

        /// <summary>
        /// Unlike the 1.0.3 check, this always recomputes and overwrites the 1.0.3 and 1.3.1 flags,
        /// which is why InitializePowermeter runs it first.
        /// </summary>
        public void CheckSupportPM103ENewFeaturesVersion_1_0_4()
        {
            if (device.IsUsingTLPMDriver() && IsNetworkDevice)
            {
                string[] split = Firmware.Split('.');
                if (split.Length >= 2)
                {
                    int major = 0;
                    int.TryParse(split[0], out major);
                    int minor = 0;
                    int.TryParse(split[1], out minor);
                    int build = 0;
                    if (split.Length > 2)
                    {
                        int.TryParse(split[2], out build);
                    }

                    // "1.0.4" and "1.1.0" give true; "1.0.3" gives false, and the 1.0.3 flag is
                    // then set false as well.
                    SupportsPM103ENewFeaturesVersion_1_0_4 = (major > 1 || (major == 1 && (minor > 0 || build >= 4)));
                    SupportsPM103ENewFeaturesVersion_1_0_3 = SupportsPM103ENewFeaturesVersion_1_0_4;
                    SupportsPM103NewFeaturesVersion_1_3_1 = SupportsPM103ENewFeaturesVersion_1_0_3;
                    return;
                }
            }

            SupportsPM103ENewFeaturesVersion_1_0_4 = false;
            SupportsPM103ENewFeaturesVersion_1_0_3 = false;
            SupportsPM103NewFeaturesVersion_1_3_1 = false;
        }

        public void CheckSupportPM103NewFeaturesVersion_1_3_1()
        {
            // Applies only to devices that are not network-connected; for network devices the flag
            // is cleared here and set by the PM103E checks.
            if (device.IsUsingTLPMDriver() && !IsNetworkDevice)
            {
                string[] split = Firmware.Split('.');
                if (split.Length >= 2)
                {
                    int major = 0;
                    int.TryParse(split[0], out major);
                    int minor = 0;
                    int.TryParse(split[1], out minor);
                    int build = 0;
                    if (split.Length > 2)
                    {
                        int.TryParse(split[2], out build);
                    }

                    // Needs at least 1.3.1: "1.3.0" gives false, while "1.3.1", "1.4" and "2.0"
                    // give true.
                    SupportsPM103NewFeaturesVersion_1_3_1 = (major > 1 || (major == 1 && (minor > 3 || (minor == 3 && build >= 1))));
                    return;
                }
            }

            SupportsPM103NewFeaturesVersion_1_3_1 = false;
        }

        /// <summary>
        /// Timestamp of the last written fast-array sample; it is reset to 0 by AquireRecord and
        /// updated only inside closures queued by SaveDataLogging.
        /// </summary>
        private uint lastTimeStamp;

        /// <summary>
        /// Running time total written in the first column of fast-array records, accumulated across
        /// batches until AquireRecord clears it.
        /// </summary>
        float totalmilliseconds;

        /// <summary>
        /// Backing field for EncryptionChangeResult; 0 until the first encryption or password
        /// change is attempted.
        /// </summary>
        int encryptionChangeResult;
    }
}
