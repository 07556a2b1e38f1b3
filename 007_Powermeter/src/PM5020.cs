/*
 * Drives a two-channel power meter through the driver object `device`, using typed driver calls
 * and raw SCPI strings. InitializePowermeter reads network, encryption and DHCP state once.
 * UpdateMeasurements is the repeated polling step. While `watchRecord` runs it records samples,
 * either as fast-array blocks passed to SaveDataLogging or as single SCPI reads buffered in
 * `helperListRecord`. Otherwise it refreshes channel 1 and channel 2 on alternate calls and polls
 * the adapter temperature sensors. AquireRecord must run before a recording, since it resets the
 * timestamp baseline and sets `measType`, which the four-quadrant read path reuses. The setting
 * methods queue closures on `actionQueue` and push their outcome to bound properties through
 * Common.FireActionOnUI.
 */
namespace Powermeter;

using _PMD = Powermeter.PMDevice;

using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

using Thorlabs.PMGUI.BaseDevice;

/// <summary>
/// Meter class built on PMAnalog that adds LAN settings, password and encryption control,
/// fast-array recording and external temperature and humidity sensors to the shared analog meter
/// behaviour.
/// </summary>
[Device(Name = "0x80BB&PM5020")]
public class PM5020 : PMAnalog, ICustomName
{
    /// <summary>
    /// Used as the 10 ms pause in AquireRecord before a pulsed sensor is aborted and re-armed.
    /// </summary>
    protected const int helperSizeListFastLogging = 10;

    /// <summary>
    /// Device timestamp of the last sample that SaveDataLogging wrote. Zero means no baseline yet,
    /// so the first sample of the next block becomes the baseline. AquireRecord sets it back to
    /// zero at the start of each recording.
    /// </summary>
    private uint lastTimeStamp = 0;
    /// <summary>
    /// Running elapsed time written in the first column of fast-array rows. Each sample adds
    /// (timestamp − lastTimeStamp) / 1000. With a baseline of 5000 and samples at 5000, 5250 and
    /// 5500, the rows read 0.000, 0.250 and 0.500.
    /// </summary>
    private float totalmilliseconds = 0;

    /// <summary>
    /// Set by CheckSupportPM5020NewFeaturesVersion_1_4_1 from the firmware string during
    /// InitializePowermeter. It decides whether the gateway address is queried.
    /// </summary>
    public bool SupportsPM5020NewFeaturesVersion_1_4_1
    { get; set; } = false;

    /// <summary>
    /// Holds "True" or "False" text, because every writer in this class passes bool.ToString(). The
    /// equality guard stops a repeated value from raising a second PropertyChanged. The attribute's
    /// MethodToCall names SetDHCP in this class.
    /// </summary>
    [Settings(Name = "EnabledDHCP", Index = 10, Node = "PowerMeter", Binding = "EnableDHCP", MethodToCall = "SetDHCP",
       WarningText = "EnableDHCPWarning", Unit = "", ControlType = "ToggleButtonInfo", ClassType = typeof(PMDevice), PropertyType = typeof(string))]
    public string EnableDHCP
    {
        get { return enableDHCP; }
        set
        {
            if (enableDHCP == value)
                return;

            enableDHCP = value;
            RaisePropertyChanged("EnableDHCP");
        }
    }

    /// <summary>
    /// Same text form and change guard as EnableDHCP. InitializePowermeter and SetLanPropagation
    /// write it.
    /// </summary>
    [Settings(Name = "EnabledLANProp", Index = 11, Node = "PowerMeter", Binding = "EnableLANProp", MethodToCall = "SetLanPropagation",
WarningText = "EnableLANPropWarning", Unit = "", ControlType = "ToggleButtonInfo", ClassType = typeof(PMDevice), PropertyType = typeof(string))]
    public string EnableLANProp
    {
        get { return enableLANProp; }
        set
        {
            if (enableLANProp == value)
                return;

            enableLANProp = value;
            RaisePropertyChanged("EnableLANProp");
        }
    }


    /// <summary>
    /// SetPassword reads this string back with bool.TryParse to keep the current encryption flag.
    /// It must therefore stay in bool text form. Text that does not parse is treated as disabled.
    /// </summary>
    [Settings(Name = "EnableEncryption", Index = 12, Node = "PowerMeter", Binding = "EnableEncryption", MethodToCall = "SetEncryption",
Unit = "", ControlType = "ToggleButtonInfoSpecial", ClassType = typeof(PMDevice), PropertyType = typeof(string), MethodEnableCheckSettings = "SetPassword")]
    public string EnableEncryption
    {
        get { return enableEncryption; }
        set
        {
            if (enableEncryption == value)
                return;

            enableEncryption = value;
            RaisePropertyChanged("EnableEncryption");
        }
    }

    /// <summary>
    /// Filled at initialization from the device reply with its quotes trimmed. SetEncryption or
    /// SetPassword replace it only after the device reports success.
    /// </summary>
    public string PasswordEncryption { get; set; } = "";

    private int encryptionChangeResult;

    /// <summary>
    /// Outcome of the last encryption or password change: 1 for success, -1 for failure, 0 before
    /// any attempt. Because of the equality guard, two failures in a row raise only one
    /// notification.
    /// </summary>
    public int EncryptionChangeResult
    {
        get { return encryptionChangeResult; }
        set
        {
            if (encryptionChangeResult == value)
                return;

            encryptionChangeResult = value;
            RaisePropertyChanged("EncryptionChangeResult");
        }
    }

    /// <summary>
    /// These stay null until SearchUpdatetemperatureSensor sees the matching presence bit. They are
    /// cleared again on the UI thread when the bit disappears.
    /// </summary>
    public ExtNTCTemperatureSensor1 extTemperatureSensor1 { get; set; }
    public ExtNTCTemperatureSensor2 extTemperatureSensor2 { get; set; }
    public I2CEnviromentSensor i2cTemperatureSensor { get; set; }
    /// <summary>
    /// These flags are set to true on the UI thread just before OnReload. This class never sets
    /// them back to false.
    /// </summary>
    public bool AddExtTempProperties1 { get; set; }
    public bool RemoveExtTempProperties1 { get; set; }
    public bool AddExtTempProperties2 { get; set; }
    public bool RemoveExtTempProperties2 { get; set; }
    public bool AddExtTempPropertiesI2C { get; set; }
    public bool RemoveExtTempPropertiesI2C { get; set; }

    /// <summary>
    /// Flips after each non-recording poll with two sensors, so channel 1 and channel 2 are
    /// refreshed on alternate calls.
    /// </summary>
    private bool updatFirstConnectedChannel = true;
    /// <summary>
    /// The SCPI CONF suffix that AquireRecord chooses. The four-quadrant recording path sends
    /// "CONF:" + measType again after reading positions, to restore the measurement configuration.
    /// It stays empty until AquireRecord maps a known measurement type.
    /// </summary>
    private string measType = string.Empty;

    /// <summary>
    /// These network labels stay empty unless InitializePowermeter finds firmware 1.2 or later on
    /// the TLPM driver. Gateway also needs firmware 1.4.1.
    /// </summary>
    [Settings(Name = "IPAddress", Index = 4, Node = "PowerMeter", Binding = "IPAddress", MethodToCall = "",
      Unit = "", ControlType = "Label", ClassType = typeof(PMDevice), PropertyType = typeof(string))]
    public override string IPAddress { get; set; } = "";

    [Settings(Name = "NetMask", Index = 5, Node = "PowerMeter", Binding = "NetMask", MethodToCall = "",
      Unit = "", ControlType = "Label", ClassType = typeof(PMDevice), PropertyType = typeof(string))]
    public string NetMask { get; set; } = "";

    [Settings(Name = "Gateway", Index = 6, Node = "PowerMeter", Binding = "Gateway", MethodToCall = "",
      Unit = "", ControlType = "Label", ClassType = typeof(PMDevice), PropertyType = typeof(string))]
    public string Gateway { get; set; } = "";

    [Settings(Name = "MACAddress", Index = 7, Node = "PowerMeter", Binding = "MACAddress", MethodToCall = "",
      Unit = "", ControlType = "Label", ClassType = typeof(PMDevice), PropertyType = typeof(string))]
    public string MACAddress { get; set; } = "";

    private string enableDHCP = "";
    private string enableLANProp = "";
    private string enableEncryption = "";

    /// <summary>
    /// The temperature sensor objects start as null, so the first temperature poll that sees a
    /// presence bit creates them.
    /// </summary>
    public PM5020(IMessenger logger) : base(logger)
    {
        extTemperatureSensor1 = null;
        extTemperatureSensor2 = null;
        i2cTemperatureSensor = null;
    }

    /// <summary>
    /// The base call must come first, because it sets up `device` and the firmware string that the
    /// version checks below read. The 1.4.1 check must run before the gateway query, which depends
    /// on it.
    /// </summary>
    public override void InitializePowermeter(string resrcName)
    {
        base.InitializePowermeter(resrcName);

        CheckSupportPM5020NewFeaturesVersion_1_4_1();

        if (device != null)
        {
            if (SupportsNewFeaturesVersion_1_2())
            {
                // Each query fills a 256-character buffer. The reply is kept only when it is
                // non-empty, with surrounding quotes and a trailing newline trimmed. Otherwise the
                // property keeps its empty default.
                StringBuilder ipAddress = new StringBuilder(256);
                device.getIPAddress(ipAddress);
                string ipAddressStr = ipAddress.ToString();
                if (!string.IsNullOrEmpty(ipAddressStr))
                    this.IPAddress = ipAddressStr.Trim(new char[] { '\"', '\n' });

                StringBuilder ipMask = new StringBuilder(256);
                device.getIPMask(ipMask);
                string ipMaskStr = ipMask.ToString();
                if (!string.IsNullOrEmpty(ipMaskStr))
                    this.NetMask = ipMaskStr.Trim(new char[] { '\"', '\n' });

                StringBuilder macAddress = new StringBuilder(256);
                device.getMACAddress(macAddress);
                string macAddressStr = macAddress.ToString();
                if (!string.IsNullOrEmpty(macAddressStr))
                    this.MACAddress = macAddressStr.Trim(new char[] { '\"', '\n' });

                UInt32 UintvalDFUPort;
                device.getDFUPort(out UintvalDFUPort);
                DFUPort = UintvalDFUPort.ToString();

                // The LAN propagation state is read here but published later, through the UI
                // dispatcher, so the bound property changes on the UI thread.
                bool activeLAN = false;
                device.getLANPropagation(out activeLAN);
                // The gateway has no typed driver call, so it is queried with raw SCPI on firmware
                // 1.4.1 or later. On older firmware it is forced to empty.
                if (SupportsPM5020NewFeaturesVersion_1_4_1)
                {
                    StringBuilder response = new StringBuilder(256);
                    device.writeRaw("SYST:COMM:LAN:GATE?");
                    UInt32 uintValLatency;
                    device.readRaw(response, 256, out uintValLatency);
                    string responseStr = response.ToString();
                    if (!string.IsNullOrEmpty(responseStr))
                        this.Gateway = responseStr.Trim(new char[] { '\"', '\n' });
                }
                else
                    this.Gateway = "";

                Common.FireActionOnUI(() =>
                {
                    EnableLANProp = activeLAN.ToString();
                },
                    System.Windows.Threading.DispatcherPriority.Background);

                // For non-TCPIP resources, the encryption state, password and DHCP flag are read
                // from the device. Over TCPIP, encryption is inferred from a "CRY" marker in the
                // resource name or from IsCommunicationEncrypted, and DHCP is left untouched.
                if (!resrcName.StartsWith("TCPIP"))
                {
                    // The buffer capacity is 252 characters. Only quotes are trimmed from the
                    // password, not newlines.
                    StringBuilder password = new StringBuilder(256 - 4);
                    bool isEncrypted = false;
                    device.getEncryption(password, out isEncrypted);
                    Common.FireActionOnUI(() =>
                    {
                        EnableEncryption = isEncrypted.ToString();
                    },
                        System.Windows.Threading.DispatcherPriority.Background);
                    PasswordEncryption = password.ToString();
                    PasswordEncryption = PasswordEncryption.Trim(new char[] { '\"' });

                    bool dhcpEnabled = false;
                    device.getDHCP(out dhcpEnabled);
                    Common.FireActionOnUI(() =>
                    {
                        EnableDHCP = dhcpEnabled.ToString();
                    },
                        System.Windows.Threading.DispatcherPriority.Background);
                }
                else
                    if (resrcName.StartsWith("TCPIP"))
                {
                    bool isEncrypted = resrcName.Contains("CRY");
                    if (!isEncrypted)
                        isEncrypted = this.IsCommunicationEncrypted;
                    Common.FireActionOnUI(() =>
                    {
                        EnableEncryption = isEncrypted.ToString();
                    },
                   System.Windows.Threading.DispatcherPriority.Background);
                }
                // A 150 ms pause is chosen when IsVNPConnected reports true, and 30 ms otherwise.
                // The value is logged.
                sleepTimeBetweenEthernetSensors = this.IsVNPConnected() ? 150 : 30;
                logger.SaveOnLogfile("Sleep time between sensor measurement is  " + sleepTimeBetweenEthernetSensors.ToString());
            }
        }
    }

    int sleepTimeBetweenEthernetSensors = 30;
    /// <summary>
    /// Each sensor initialization turns off high-sampling mode, so a new sensor starts in the
    /// single-read recording path. The base result is also stored in `init`, which lets
    /// SearchUpdatetemperatureSensor skip its one-second throttle once.
    /// </summary>
    public override bool InitializeSensor(ushort channel = 1)
    {
        init = base.InitializeSensor(channel);

        isHighSampling = false;

        return init;
    }

    public override void UpdateMeasurements()
    {
        // CommandLoop runs before the connection check, so it runs on every call, connected or
        // not.
        CommandLoop();

        if (!connected)
            return;

        // Recording has two limits. With useSecondsForRecord it runs until watchRecord passes
        // secondsForLogging. Otherwise it runs until counterRecord reaches samplesForRecord.
        if (watchRecord.IsRunning)
        {
            if (isHighSampling && ((useSecondsForRecord && watchRecord.Elapsed.TotalSeconds < secondsForLogging) || (!useSecondsForRecord && counterRecord < samplesForRecord)))
            {
                // New arrays are allocated on every call because SaveDataLogging only queues a
                // closure that reads them later. Reusing one set of arrays would let the next
                // fetch overwrite data that is still waiting to be written.
                uint[] timestamps = new uint[200];
                float[] values = new float[200];
                float[] values2 = new float[200];
                uint count = 0;
                Sensor.device.getNextFastArrayMeasurement(out count, timestamps, values, Sensor.ChannelIndex);

                SaveDataLogging((ushort)count, timestamps, values, values2);
            }
            else
            {
                if ((useSecondsForRecord && watchRecord.Elapsed.TotalSeconds < secondsForLogging) || (!useSecondsForRecord && counterRecord < samplesForRecord))
                {
                    // Pulsed sensors, meaning Pyro or a PhotoPM103 in PEAK mode, are read only
                    // when bit 0x200 of the IDLE_RTR register is set. A poll without that bit
                    // records nothing.
                    if (Sensor is Pyro || (Sensor is PhotoPM103 && (Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
                    {
                        if (IsSerialDevice)
                            Thread.Sleep(15);

                        short readyToRead = 0;
                        device.readRegister((short)CR_Register.IDLE_RTR, out readyToRead);
                        if ((readyToRead & 0x200) != 0)
                        {
                            device.writeRaw("FETC" + Sensor.ChannelIndex.ToString() + "?");
                            StringBuilder mbuf = new StringBuilder(256 - 4);
                            uint count = 0;
                            device.readRaw(mbuf, 256 - 4, out count);

                            // The timestamp is taken after the fetch completes, so the row time
                            // includes the query latency.
                            double time = watchRecord.Elapsed.TotalMilliseconds;

                            double measValue = 0;
                            GetDoubleFromStringData(mbuf.ToString(), out measValue);
                            PassFailCalculator.AddMeasValue(measValue);
                            string data = FormatData(time, measValue.ToString("G5", CultureInfo.InvariantCulture));
                            // In duration mode, elapsed milliseconds are compared with
                            // secondsForLogging scaled by tempSensorConnectionToWait. In
                            // sample-count mode, counterRecord is compared with samplesForRecord.
                            // Rows outside the window are dropped, but the value still reaches
                            // PassFailCalculator and LastMeasurementValidValue.
                            if ((useSecondsForRecord && time <= (secondsForLogging * tempSensorConnectionToWait)) || (!useSecondsForRecord && counterRecord <= samplesForRecord))
                            {
                                helperListRecord.Append(data);
                                helperCounterRecord++;
                                counterRecord++;
                            }

                            // Abort and re-init re-arm the channel so the next pulse can be
                            // captured.
                            device.writeRaw("ABOR" + Sensor.ChannelIndex.ToString());
                            device.writeRaw("INIT" + Sensor.ChannelIndex.ToString());

                            Sensor.LastMeasurementValidValue = measValue;
                        }
                    }
                    else
                    {
                        // Continuous path: one Read query per poll returns a single value. It is
                        // formatted with 5 significant digits in the invariant culture, so a
                        // reading of 0.00123456 becomes "0.0012346".
                        device.writeRaw("Read" + Sensor.ChannelIndex.ToString() + "?");
                        StringBuilder mbuf = new StringBuilder(256 - 4);
                        uint countm = 0;
                        device.readRaw(mbuf, 256 - 4, out countm);

                        double measValue = 0;
                        GetDoubleFromStringData(mbuf.ToString(), out measValue);

                        string data = measValue.ToString("G5", CultureInfo.InvariantCulture);

                        Sensor.LastMeasurementValidValue = measValue;

                        PassFailCalculator.AddMeasValue(measValue);

                        string stringToSave = string.Empty;
                        double timeElapased = 0;

                        // Four-quadrant rows carry power, x and y. The measurement is aborted, the
                        // positions are read, and they are divided by 1000. A position of 1234.5
                        // is written as "1.235". An invalid power value makes both positions NaN.
                        // Afterwards the channel is reconfigured with the stored measType.
                        if (Sensor is FourQuadrant)
                        {
                            device.writeRaw("ABORt");

                            double xPosition = 0.0;
                            double yPosition = 0.0;
                            device?.meas4QPositions(out xPosition, out yPosition, Sensor.ChannelIndex);

                            xPosition /= 1000.0;
                            yPosition /= 1000.0;

                            if (double.IsNaN(measValue) || double.IsInfinity(measValue))
                            {
                                xPosition = double.NaN;
                                yPosition = double.NaN;
                            }

                            timeElapased = watchRecord.Elapsed.TotalMilliseconds;
                            string data2 = data + delimiterForRecord + xPosition.ToString("N3", CultureInfo.InvariantCulture)
                                        + delimiterForRecord + yPosition.ToString("N3", CultureInfo.InvariantCulture);
                            stringToSave = FormatData(timeElapased, data2);

                            device.writeRaw("ABORt");
                            device.writeRaw("CONF:" + measType);
                        }
                        else
                        {
                            timeElapased = watchRecord.Elapsed.TotalMilliseconds;
                            stringToSave = FormatData(timeElapased, data);
                        }
                        if ((useSecondsForRecord && timeElapased <= (secondsForLogging * tempSensorConnectionToWait)) || (!useSecondsForRecord && counterRecord <= samplesForRecord))
                        {
                            helperListRecord.Append(stringToSave);
                            helperCounterRecord++;
                            counterRecord++;
                        }
                    }

                    // Buffered rows are written out once tempSensorConnectionToWait rows have
                    // gathered, which groups several samples into one file write.
                    if (helperCounterRecord >= tempSensorConnectionToWait)
                    {
                        SaveRecordData(helperListRecord.ToString());
                        helperListRecord.Clear();
                        helperCounterRecord = 0;
                    }
                }
            }
        }
        else
        {
            // An unselected device that is not logging waits 750 ms per poll, which slows its
            // polling rate.
            if ((!Selected) && (!IsLogging))
            {
                Thread.Sleep(750);
            }

            if (SensorCH1 != null && SensorCH2 != null)
            {
                // This flag is true only when both channels are PhotoPM5020 sensors, or both are
                // ThermoScope sensors, and both are in Scope mode.
                bool connected1AndConnected2BothScopeMode = false;
                if (SensorCH1 is PhotoPM5020 && SensorCH2 is PhotoPM5020)
                {
                    connected1AndConnected2BothScopeMode = SensorCH1 is PhotoPM5020
                                                   && SensorCH2 is PhotoPM5020
                                                   && ((SensorCH1 as PhotoPM5020).PulsedMode == PM103PhotoState.Scope
                                                    && (SensorCH2 as PhotoPM5020).PulsedMode == PM103PhotoState.Scope);
                }
                else if (SensorCH1 is ThermoScope && SensorCH2 is ThermoScope)
                {
                    connected1AndConnected2BothScopeMode = SensorCH1 is ThermoScope
                                                   && SensorCH2 is ThermoScope
                                                   && ((SensorCH1 as ThermoScope).PulsedMode == PM103PhotoState.Scope
                                                    && (SensorCH2 as ThermoScope).PulsedMode == PM103PhotoState.Scope);
                }

                // Despite its name, this flag means channel 1 is in Scope mode and channel 2 is in
                // PEAK mode. The next flag covers the reverse pairing.
                bool connected1AndConnected2BothPeak = SensorCH1 is PhotoPM5020
                                                       && SensorCH2 is PhotoPM5020
                                                       && ((SensorCH1 as PhotoPM5020).PulsedMode == PM103PhotoState.Scope
                                                        && (SensorCH2 as PhotoPM5020).PulsedMode == PM103PhotoState.PEAK);

                bool connected1AndConnected2BothScope = SensorCH1 is PhotoPM5020
                                       && SensorCH2 is PhotoPM5020
                                       && ((SensorCH2 as PhotoPM5020).PulsedMode == PM103PhotoState.Scope
                                        && (SensorCH1 as PhotoPM5020).PulsedMode == PM103PhotoState.PEAK);

                // When none of the three pairings holds, both channels are refreshed on their
                // turns. When one does hold, channel 1 is a photo sensor, so a channel is
                // refreshed only on its turn if it is the active Sensor.
                bool connected1AndConnected2ButNotBothPeakAndNotBothScope = !connected1AndConnected2BothScopeMode
                                       && !connected1AndConnected2BothPeak
                                       && !connected1AndConnected2BothScope;

                bool photo = (SensorCH1 is PhotoPM5020 || SensorCH1 is ThermoScope);
                if (updatFirstConnectedChannel)
                {
                    if (
                        (Sensor == SensorCH1 || !photo)
                        || connected1AndConnected2ButNotBothPeakAndNotBothScope)
                    {
                        // Photodiodes are restarted in "Current" mode and all other sensors in
                        // "Voltage" mode before the values are refreshed.
                        if (SensorCH1 is Photodiode)
                            SensorCH1.RestartMeasurement("Current");
                        else
                            SensorCH1.RestartMeasurement("Voltage");

                        SensorCH1.UpdateMeasurementValues();

                        // User calibration slots are read only for the active sensor, only with
                        // the TLPM driver, and never for adapters, pyro sensors or four-quadrant
                        // sensors. GetCalibrationType loads at most one slot per call.
                        if (useTLDriver
                            && !SensorCH1.IsAdapter
                            && SensorCH1.SensorType != SensorType.Pyrosensor
                            && SensorCH1.SensorType != SensorType.FourQuadrant
                            && SensorCH1 == Sensor)
                            GetCalibrationType(SensorCH1);
                    }

                    updatFirstConnectedChannel = false;
                }
                else
                {
                    if (
                         (Sensor == SensorCH2 || !photo)
                         || connected1AndConnected2ButNotBothPeakAndNotBothScope)
                    {
                        if (SensorCH2 is Photodiode)
                            SensorCH2.RestartMeasurement("Current");
                        else
                            SensorCH2.RestartMeasurement("Voltage");
                        SensorCH2.UpdateMeasurementValues();

                        if (useTLDriver
                            && !SensorCH2.IsAdapter
                            && SensorCH2.SensorType != SensorType.Pyrosensor
                            && SensorCH2.SensorType != SensorType.FourQuadrant
                            && SensorCH2 == Sensor)
                            GetCalibrationType(SensorCH2);
                    }
                    updatFirstConnectedChannel = true;
                }
            }
            else
            {
                // Single-sensor case: the active sensor is refreshed on every poll, with the same
                // calibration conditions as above, minus the active-sensor check.
                Sensor.UpdateMeasurementValues();
                if (useTLDriver
                    && !Sensor.IsAdapter
                    && Sensor.SensorType != SensorType.Pyrosensor
                    && Sensor.SensorType != SensorType.FourQuadrant)
                    GetCalibrationType(Sensor);
            }
            // Temperature sensors are polled only outside recording. The method throttles itself
            // to about once per second.
            SearchUpdatetemperatureSensor();
        }
        // Recording stops when the fast-array time limit passes, the duration limit passes, the
        // sample count is reached, or IsRecording is cleared. The remaining buffer is flushed and
        // watchRecord is reset. The stop conditions all require watchRecord to be running, so
        // after the reset they no longer fire.
        if ((watchRecord.IsRunning && isHighSampling && watchRecord.Elapsed.TotalSeconds > secondsForLogging)
            || (watchRecord.IsRunning && useSecondsForRecord && watchRecord.Elapsed.TotalSeconds > secondsForLogging)
            || (watchRecord.IsRunning && !useSecondsForRecord && counterRecord >= samplesForRecord)
            || watchRecord.IsRunning && !IsRecording)
        {
            if (helperCounterRecord >= 0)
                SaveRecordData(helperListRecord.ToString());

            helperListRecord.Clear();
            helperCounterRecord = 0;

            watchRecord.Reset();

            // Recording may have switched the unit to dBm in AquireRecord, so power sensors are
            // returned to Watt here.
            if (Sensor is SensorWithPowerMeasurement)
                device.setPowerUnit((short)OPowerUnit.POW_Watt, Sensor.ChannelIndex);

            SaveFrequencyForRecord();

            if (Sensor is Photodiode)
                Sensor.RestartMeasurement("Current");
            else
                Sensor.RestartMeasurement("Voltage");

            // After a 100 ms pause, the worker thread drops back to normal priority.
            Thread.Sleep(100);
            worker.Priority = ThreadPriority.Normal;
        }
    }

    /// <summary>
    /// Must run before a recording starts. It zeroes the fast-array time baseline. In high-sampling
    /// mode it resets the channel's fast array and configures it for the sensor's measurement type.
    /// A type not listed leaves the array unconfigured.
    /// </summary>
    public override void AquireRecord()
    {
        lastTimeStamp = 0;
        totalmilliseconds = 0;
        if (isHighSampling)
        {
            Sensor.device.resetFastArrayMeasurement(Sensor.ChannelIndex);
            if (Sensor.MeasurementType.Equals("Power") || Sensor.MeasurementType.Equals("PowerdBm"))
            {
                Sensor.device.confPowerFastArrayMeasurement(Sensor.ChannelIndex);
            }
            else
                if (Sensor.MeasurementType.Equals("Current"))
            {
                Sensor.device.confCurrentFastArrayMeasurement(Sensor.ChannelIndex);
            }
            else
                    if (Sensor.MeasurementType.Equals("Voltage"))
            {
                Sensor.device.confVoltageFastArrayMeasurement(Sensor.ChannelIndex);
            }
            else
                        if (Sensor.MeasurementType.Equals("Irradiance"))
            {
                Sensor.device.confPDensityFastArrayMeasurement(Sensor.ChannelIndex);
            }
            else
                            if (Sensor.MeasurementType.Equals("Fluence"))
            {
                Sensor.device.confEDensityFastArrayMeasurement(Sensor.ChannelIndex);
            }
            else
                                if (Sensor.MeasurementType.Equals("Energy"))
            {
                Sensor.device.confEnergyFastArrayMeasurement(Sensor.ChannelIndex);
            }
        }
        else
        {
            // Non-fast recording maps MeasurementType to a SCPI CONF suffix. Power and PowerdBm
            // both use "Power" but set different units. Irradiance maps to PDENsity and Fluence to
            // EDENsity. An unlisted type keeps the previous measType.
            device.writeRaw("ABOR" + Sensor.ChannelIndex.ToString());
            if (Sensor.MeasurementType.Equals("Power"))
            {
                device.setPowerUnit((short)OPowerUnit.POW_Watt, Sensor.ChannelIndex);
                measType = "Power";
            }
            else
                if (Sensor.MeasurementType.Equals("PowerdBm"))
            {
                device.setPowerUnit((short)OPowerUnit.POW_dBm, Sensor.ChannelIndex);
                measType = "Power";
            }
            else
                    if (Sensor.MeasurementType.Equals("Current"))
            {
                measType = "Current";
            }
            else
                        if (Sensor.MeasurementType.Equals("Voltage"))
            {
                measType = "Voltage";
            }
            else
                            if (Sensor.MeasurementType.Equals("Irradiance"))
            {
                measType = "PDENsity";
            }
            else
                                if (Sensor.MeasurementType.Equals("Fluence"))
            {
                measType = "EDENsity";
            }
            else
                                    if (Sensor.MeasurementType.Equals("Energy"))
            {
                measType = "Energy";
            }

            device.writeRaw("CONF:" + measType);

            // Pulsed sensors are re-armed with a 10 ms pause, then ABORt and INIT, so the first
            // poll can find a fresh pulse.
            if (Sensor is Pyro || (Sensor is PhotoPM103 && (Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
            {
                Thread.Sleep(helperSizeListFastLogging);
                device.writeRaw("ABORt" + Sensor.ChannelIndex.ToString());
                device.writeRaw("INIT" + Sensor.ChannelIndex.ToString());
            }
        }
    }

    /// <summary>
    /// Converts one fast-array block into text rows, but only when the record queue runs the
    /// closure. By then counterRecord may already be at its limit, in which case the block is
    /// dropped. The arrays must not be reused by the caller until the closure has run.
    /// </summary>
    public void SaveDataLogging(ushort count, uint[] timestamps, float[] values, float[] values2)
    {
        actionQueueRecord.Enqueue(new System.Action(() =>
        {
            if (!useSecondsForRecord && counterRecord >= samplesForRecord)
                return;

            var strsb = new StringBuilder();
            if (lastTimeStamp == 0)
            {
                lastTimeStamp = timestamps[0];
            }

            double maxMillisecondsToWait = secondsForLogging * tempSensorConnectionToWait;

            int i = 0;
            while (i < count)
            {
                // Only `count` entries are read, never the full array length. Timestamps are
                // assumed to increase. The difference divided by 1000 is added to the running
                // time, so a step of 250 adds 0.250 to the first column.
                float tvalue = (timestamps[i] - lastTimeStamp) / 1000.0f;
                totalmilliseconds += tvalue;

                var data = totalmilliseconds.ToString("F3", CultureInfo.InvariantCulture) + delimiterForRecord + values[i].ToString("G5", CultureInfo.InvariantCulture) + "\n";

                // In count mode, rows are appended until counterRecord reaches samplesForRecord.
                // The loop stops mid-block at that point, so a block of 200 samples with 30
                // remaining writes 30 rows.
                if (!useSecondsForRecord)
                {
                    strsb.Append(data);
                    lastTimeStamp = timestamps[i];
                    counterRecord++;

                    if (counterRecord >= samplesForRecord)
                        break;
                }
                else if (useSecondsForRecord)
                {
                    // In duration mode, the sample that first pushes the time past the limit is
                    // not written, and the loop ends there.
                    if (totalmilliseconds > maxMillisecondsToWait)
                        break;

                    strsb.Append(data);
                    lastTimeStamp = timestamps[i];
                    counterRecord++;
                }

                if (!IsRecording)
                    break;
                i++;
            }

            // When the loop finishes normally, i equals count, so lastValidIndex is the final
            // sample. The value is copied only when lastValidIndex is at least 1.
            int lastValidIndex = i - 1;
            if (values.Length > lastValidIndex && values.Length > 0 && lastValidIndex > 0)
                Sensor.LastMeasurementValidValue = values[lastValidIndex];

            if (strsb.Length > 0)
            {
                fileRecord.Write(strsb.ToString());
            }
        }));
    }

    public void SetCustomName(string name)
    {
        // The display name is changed only while Name is exactly "PM5020". The write runs later on
        // the command queue, and a driver exception is logged instead of thrown.
        if (Name.Equals("PM5020"))
        {
            actionQueue.Enqueue(new System.Action(() =>
            {
                try
                {
                    device.setDisplayName(name);
                }
                catch (Exception e)
                { logger.SaveOnLogfile(e.ToString()); }
            }));
        }
    }

    public override void SearchUpdatetemperatureSensor()
    {
        // Temperature sensors are polled only with the TLPM driver. Serial devices get a 60 ms
        // pause first. Polls less than 1000 ms apart return early unless `init` is set, and `init`
        // is cleared at the end of every full pass.
        if (!device.IsUsingTLPMDriver())
            return;

        if (IsSerialDevice)
            Thread.Sleep(60);
        if (watchTempSensorConnection.Elapsed.TotalMilliseconds < 1000 && !init)
            return;

        const int BIT_EXT_TEMP_0_PRESENT = 0x10;   //Bit-4
        const int BIT_EXT_TEMP_1_PRESENT = 0x20;   //Bit-5
        const int BIT_I2C_ENV_PRESENT = 0x2000;    //Bit-13
        // One read of the adapter-info register decides all three sensors. For example, 0x2010
        // marks the first NTC and the I2C sensor as present and the second NTC as absent.
        device.readRegister((short)CR_Register.ADAPTER_INFO, out registerValue);
        watchTempSensorConnection.Restart();
        if ((registerValue & BIT_EXT_TEMP_0_PRESENT) > 0)
        {
            // The object is created on the polling thread, but the property flag and reload are
            // posted to the UI. A construction or initialization exception is swallowed, leaving
            // the field null so the next poll tries again.
            if (extTemperatureSensor1 == null)
            {
                try
                {
                    extTemperatureSensor1 = new ExtNTCTemperatureSensor1(this.Sensor);
                    extTemperatureSensor1.ChannelIndex = (ushort)ChannelId.EXT_ONBOARD_NTC;
                    extTemperatureSensor1.initializeTemperatureSensor();
                    Common.FireAsyncActionOnUI(() =>
                    {
                        AddExtTempProperties1 = true;
                        OnReload(EventArgs.Empty);
                    },
                    System.Windows.Threading.DispatcherPriority.Background);
                }
                catch
                { }
            }
            if (extTemperatureSensor1 != null)
            {
                double extNTCTemp;
                try
                {
                    // The reading goes to the UI thread in Celsius and Fahrenheit, each rounded to
                    // 3 decimals. For example, 25 °C becomes 77 °F. If the measurement throws,
                    // both values are set to NaN directly on this thread.
                    device.measExtNtcTemperature(out extNTCTemp, extTemperatureSensor1.ChannelIndex);
                    Common.FireAsyncActionOnUI(() =>
                    {
                        extTemperatureSensor1.ExtNtcTemperatureCelsius = Math.Round(extNTCTemp, 3);
                        extTemperatureSensor1.ExtNtcTemperatureFahrenheit = Math.Round(extNTCTemp * 9 / 5 + 32, 3);
                    },
                        System.Windows.Threading.DispatcherPriority.Background);
                }
                catch
                {
                    extTemperatureSensor1.ExtNtcTemperatureCelsius = double.NaN;
                    extTemperatureSensor1.ExtNtcTemperatureFahrenheit = double.NaN;
                }
            }
        }
        if ((registerValue & BIT_EXT_TEMP_1_PRESENT) > 0)
        {
            if (extTemperatureSensor2 == null)
            {
                try
                {
                    extTemperatureSensor2 = new ExtNTCTemperatureSensor2(this.Sensor);
                    extTemperatureSensor2.ChannelIndex = (ushort)ChannelId.EXT_ADAPTER_NTC;
                    extTemperatureSensor2.initializeTemperatureSensor();
                    Common.FireAsyncActionOnUI(() =>
                    {
                        AddExtTempProperties2 = true;
                        OnReload(EventArgs.Empty);
                    },
                    System.Windows.Threading.DispatcherPriority.Background);
                }
                catch
                { }
            }
            if (extTemperatureSensor2 != null)
            {
                double extNTCTemp;
                try
                {
                    device.measExtNtcTemperature(out extNTCTemp, extTemperatureSensor2.ChannelIndex);
                    Common.FireAsyncActionOnUI(() =>
                    {
                        extTemperatureSensor2.ExtNtcTemperatureCelsius = Math.Round(extNTCTemp, 3);
                        extTemperatureSensor2.ExtNtcTemperatureFahrenheit = Math.Round(extNTCTemp * 9 / 5 + 32, 3);
                    },
                        System.Windows.Threading.DispatcherPriority.Background);
                }
                catch
                {
                    extTemperatureSensor2.ExtNtcTemperatureCelsius = double.NaN;
                    extTemperatureSensor2.ExtNtcTemperatureFahrenheit = double.NaN;
                }
            }
        }
        if ((registerValue & BIT_I2C_ENV_PRESENT) > 0)
        {
            if (i2cTemperatureSensor == null)
            {
                try
                {
                    // The I2C sensor is built from two channel ids, temperature and humidity, and
                    // needs no separate initialize call. Humidity is stored unrounded.
                    i2cTemperatureSensor = new I2CEnviromentSensor((ushort)ChannelId.I2C_TEMEPRATURE_SENSOR,
                        (ushort)ChannelId.I2C_HUMIDITY_SENSOR);
                    Common.FireAsyncActionOnUI(() =>
                    {
                        AddExtTempPropertiesI2C = true;
                        OnReload(EventArgs.Empty);
                    },
                    System.Windows.Threading.DispatcherPriority.Background);
                }
                catch
                { }
            }
            if (i2cTemperatureSensor != null)
            {
                double i2cTemp;
                double i2cHum;
                try
                {
                    device.measEmmTemperature(out i2cTemp, i2cTemperatureSensor.ChannelIndexTemp);
                    device.measEmmHumidity(out i2cHum, i2cTemperatureSensor.ChannelIndexHum);
                    Common.FireAsyncActionOnUI(() =>
                    {
                        i2cTemperatureSensor.I2CTemperatureCelsius = Math.Round(i2cTemp, 3);
                        i2cTemperatureSensor.I2CTemperatureFahrenheit = Math.Round(i2cTemp * 9 / 5 + 32, 3);
                        i2cTemperatureSensor.I2CHumidity = i2cHum;
                    },
                        System.Windows.Threading.DispatcherPriority.Background);
                }
                catch
                {
                    i2cTemperatureSensor.I2CTemperatureCelsius = double.NaN;
                    i2cTemperatureSensor.I2CTemperatureFahrenheit = double.NaN;
                    i2cTemperatureSensor.I2CHumidity = double.NaN;
                }
            }
        }

        // When a presence bit clears, the sensor is disposed and nulled on the UI thread. Until
        // that posted action runs, the field is still non-null here.
        if (((registerValue & BIT_EXT_TEMP_0_PRESENT) == 0) && (extTemperatureSensor1 != null))
        {
            Common.FireAsyncActionOnUI(() =>
            {
                extTemperatureSensor1.Dispose();
                extTemperatureSensor1 = null;
                RemoveExtTempProperties1 = true;
                OnReload(EventArgs.Empty);
            },
                System.Windows.Threading.DispatcherPriority.Background);
        }

        if (((registerValue & BIT_EXT_TEMP_1_PRESENT) == 0) && (extTemperatureSensor2 != null))
        {
            Common.FireAsyncActionOnUI(() =>
            {
                extTemperatureSensor2.Dispose();
                extTemperatureSensor2 = null;
                RemoveExtTempProperties2 = true;
                OnReload(EventArgs.Empty);
            },
                System.Windows.Threading.DispatcherPriority.Background);
        }

        if (((registerValue & BIT_I2C_ENV_PRESENT) == 0) && (i2cTemperatureSensor != null))
        {
            Common.FireAsyncActionOnUI(() =>
            {
                i2cTemperatureSensor = null;
                RemoveExtTempPropertiesI2C = true;
                OnReload(EventArgs.Empty);
            },
                System.Windows.Threading.DispatcherPriority.Background);
        }

        init = false;
    }

    /// <summary>
    /// The change is queued on the command queue. If the driver throws, `enable` is inverted before
    /// logging and publishing, so EnableDHCP shows the value that was requested and then reverted,
    /// not the failed request.
    /// </summary>
    public void SetDHCP(bool enable)
    {
        actionQueue.Enqueue(new System.Action(() =>
        {
            try
            {
                device.setDHCP(enable);
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile(e.ToString());
                enable = !enable; // reset to old value
            }

            logger.SaveOnLogfile("Device " + SerialNumber + " set DHCP to " + enable.ToString());
            Common.FireActionOnUI(() =>
            {
                EnableDHCP = enable.ToString();
            },
                System.Windows.Threading.DispatcherPriority.Background);
        }));
    }

    /// <summary>
    /// Same queue, revert and publish pattern as SetDHCP, applied to LAN propagation.
    /// </summary>
    public void SetLanPropagation(bool enable)
    {
        actionQueue.Enqueue(new System.Action(() =>
        {
            try
            {
                device.setLANPropagation(enable);
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile(e.ToString());
                enable = !enable; // reset to old value
            }

            logger.SaveOnLogfile("Device " + SerialNumber + " set lan propagation to " + enable);
            Common.FireActionOnUI(() =>
            {
                EnableLANProp = enable.ToString();
            },
                System.Windows.Threading.DispatcherPriority.Background);
        }));
    }

    /// <summary>
    /// Doubles each quote so the text can sit inside a quoted SCPI string parameter. For example,
    /// ab"c becomes ab""c. A null input returns null, and string.Format then writes it as empty.
    /// </summary>
    private static string EscapeQuotes(string text)
    {
        return text?.Replace("\"", "\"\"");
    }

    /// <summary>
    /// Sends SYST:PASS with the same password in both quoted fields and 1 or 0 for the enable flag.
    /// Success is then confirmed through the SYST:ERR? reply. If the error query throws, `result`
    /// keeps its initial 0, which is VI_SUCCESS in VISA.
    /// </summary>
    public void SetEncryption(string password, bool enable)
    {
        actionQueue.Enqueue(new System.Action(() =>
        {
            int result = 0;
            try
            {
                string enableStr = enable ? "1" : "0";
                string data = string.Format("SYST:PASS \"{0}\", \"{1}\", {2}", EscapeQuotes(password), EscapeQuotes(password), enableStr);
                device.writeRaw(data);
                try
                {
                    device.writeRaw("SYST:ERR?");
                    StringBuilder buffer = new StringBuilder(256);
                    uint ok;
                    result = device.readRaw(buffer, 256, out ok);
                    // A reply read without error that lacks "no error", compared in lower case, is
                    // turned into -1, so a device-side rejection counts as failure.
                    if (!buffer.ToString().ToLower().Contains("no error") && result == VisaNativeMethods.VI_SUCCESS)
                    {
                        result = -1;
                    }
                }
                catch { }

                if (result == VisaNativeMethods.VI_SUCCESS)
                {
                    PasswordEncryption = password;
                    this.IsCommunicationEncrypted = enable;
                    Common.FireActionOnUI(() =>
                    {
                        EncryptionChangeResult = 1;
                    },
                        System.Windows.Threading.DispatcherPriority.Background);
                    // Over TCPIP the connection is closed after a successful change, because the
                    // link's encryption settings no longer match. USB and serial connections stay
                    // open.
                    if (this.ResourceName.StartsWith("TCPIP"))
                    {
                        logger.SaveOnLogfile(this.CustomName + " was closed due to encryption settings changed.");
                        Close();
                    }
                }
                else
                {
                    Common.FireActionOnUI(() =>
                    {
                        EncryptionChangeResult = -1;
                    },
                        System.Windows.Threading.DispatcherPriority.Background);
                    enable = !enable; // reset to old value
                }
            }
            catch (Exception e)
            {
                Common.FireActionOnUI(() =>
                {
                    EncryptionChangeResult = -1;
                },
                    System.Windows.Threading.DispatcherPriority.Background);
                logger.SaveOnLogfile(e.ToString());
                enable = !enable; // reset to old value
            }

            logger.SaveOnLogfile("Device " + SerialNumber + " set encrpytion to " + enable.ToString() + " : " + result.ToString());
            Common.FireActionOnUI(() =>
            {
                EnableEncryption = enable.ToString();
            },
                System.Windows.Threading.DispatcherPriority.Background);
        }));
    }

    /// <summary>
    /// Same SYST:PASS and SYST:ERR? handshake as SetEncryption, but with distinct old and new
    /// passwords. The enable flag is taken from the current EnableEncryption text. On failure no
    /// state is reverted, and a TCPIP link is closed only when encryption is enabled.
    /// </summary>
    public void SetPassword(string oldPassword, string newPassword)
    {
        actionQueue.Enqueue(new System.Action(() =>
        {
            int result = 0;
            try
            {
                bool ecEnble = false;
                bool.TryParse(EnableEncryption, out ecEnble);
                const string commCenValue = "1";
                const string commCenValue_disbale = "0";
                string enableStr = ecEnble ? commCenValue : commCenValue_disbale;
                string data = string.Format("SYST:PASS \"{0}\", \"{1}\", {2}", EscapeQuotes(oldPassword), EscapeQuotes(newPassword), enableStr);
                device.writeRaw(data);
                try
                {
                    device.writeRaw("SYST:ERR?");
                    StringBuilder buffer = new StringBuilder(256);
                    uint ok;
                    result = device.readRaw(buffer, 256, out ok);
                    if (!buffer.ToString().ToLower().Contains("no error") && result == VisaNativeMethods.VI_SUCCESS)
                    {
                        result = -1;
                    }
                }
                catch { }

                if (result == VisaNativeMethods.VI_SUCCESS)
                {
                    PasswordEncryption = newPassword;

                    Common.FireActionOnUI(() =>
                    {
                        EncryptionChangeResult = 1;
                    },
                        System.Windows.Threading.DispatcherPriority.Background);
                    if (this.ResourceName.StartsWith("TCPIP") & ecEnble)
                    {
                        logger.SaveOnLogfile(this.CustomName + " was closed due to encryption settings changed.");
                        Close();
                    }
                }
                else
                {
                    Common.FireActionOnUI(() =>
                    {
                        EncryptionChangeResult = -1;
                    },
                        System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (Exception e)
            {
                Common.FireActionOnUI(() =>
                {
                    EncryptionChangeResult = -1;
                },
                    System.Windows.Threading.DispatcherPriority.Background);
                logger.SaveOnLogfile(e.ToString());
            }

            logger.SaveOnLogfile("Device " + SerialNumber + " password changed " + result.ToString());
        }));
    }


    /// <summary>
    /// Loads one user calibration slot per call, numbered one past the slots already held, so
    /// repeated polls fill the slots in order up to MaxCalibrations. Each successful pass adds
    /// exactly one SensorCal, either read from the device or an empty placeholder, on the UI
    /// thread. CalibrationTypeReady becomes true when the list is full. PulseModeChangeDone is
    /// cleared while slots are loading.
    /// </summary>
    protected void GetCalibrationType(Sensor sens)
    {
        // Nothing is loaded when there is no calibration data or all slots are already loaded.
        // In that case PulseModeChangeDone is only set back
        // to true.
        if (sens.CalibrationData == null || sens.CalibrationData.UserCalibrations.Count == sens.CalibrationData.MaxCalibrations)
        {
            if (sens.CalibrationData != null)
            {
                if (sens is PhotoPM103 && !(sens as PhotoPM103).PulseModeChangeDone)
                {
                    Common.FireAsyncActionOnUI(() =>
                     { (sens as PhotoPM103).PulseModeChangeDone = true; },
                     System.Windows.Threading.DispatcherPriority.Normal);
                }
                else if (sens is ThermoScope && !(sens as ThermoScope).PulseModeChangeDone)
                {
                    Common.FireAsyncActionOnUI(() =>
                    { (sens as ThermoScope).PulseModeChangeDone = true; },
                    System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
            return;
        }
        if (sens is PhotoPM103)
        {
            Common.FireAsyncActionOnUI(() =>
            { (sens as PhotoPM103).PulseModeChangeDone = false; },
            System.Windows.Threading.DispatcherPriority.Normal);
        }
        else if (sens is ThermoScope)
        {
            Common.FireAsyncActionOnUI(() =>
            { (sens as ThermoScope).PulseModeChangeDone = false; },
            System.Windows.Threading.DispatcherPriority.Normal);
        }

        // In PEAK mode, an extra 125 ms pause comes before the calibration queries.
        if (sens is PhotoPM103 && (sens as PhotoPM103).PulsedMode == PM103PhotoState.PEAK)
        {
            Thread.Sleep(125);
        }

        // Slot numbers start at 1. For example, two slots already loaded means slot 3 is queried.
        ushort n = (ushort)(sens.CalibrationData.UserCalibrations.Count + 1);
        device.writeRaw("ABOR");
        Thread.Sleep(60);
        StringBuilder saveDllStr = new StringBuilder(256);
        StringBuilder dateStr = new StringBuilder(256);
        ushort cal_count = 0;
        StringBuilder str = new StringBuilder(256);
        ushort pos_filter = 0;
        CultureInfo enUs = new CultureInfo("en-US");
        uint count;
        bool calSetFirstTimeCorrectly = false;
        bool state = false;
        try
        {
            try
            {
                StringBuilder getStateStr = new StringBuilder(256);
                // The state counts as active when the STATe? reply contains a "1" anywhere.
                device.writeRaw("SENSe" + sens.ChannelIndex.ToString() + ":CORRection:CSET" + n.ToString() + ":STATe?");
                device.readRaw(getStateStr, 256, out count);
                if (!string.IsNullOrEmpty(getStateStr.ToString()))
                {
                    if (getStateStr.ToString().Equals("1") || getStateStr.ToString().Contains("1"))
                        state = true;
                }
                calSetFirstTimeCorrectly = true;
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                // A driver ExternalException on the state query means the slot is treated as
                // undefined. The error queue is logged, an empty preamble and DEFine are written
                // for slot n, and the queue is logged again. The flag then stays false, so a
                // placeholder entry is added.
                StringBuilder err = new StringBuilder(256);
                try
                {
                    device.writeRaw("SYST:ERR?");
                    device.readRaw(err, 256, out count);
                    logger.SaveOnLogfile(sens.SerialNumber + " : First Cal Set answer: " + err.ToString());
                }
                catch (Exception msg)
                {
                    logger.SaveOnLogfile(this.SerialNumber + " : First Cal Set Error: " + msg.Message);
                }

                try
                {
                    device.writeRaw("SENSe" + sens.ChannelIndex.ToString() + ":CORRection:CSET:PREamble \"\",\"\",\"\",1");
                    device.writeRaw("SENSe" + sens.ChannelIndex.ToString() + ":CORRection:CSET" + n.ToString() + ":DEFine");
                }
                catch (Exception msg)
                {
                    logger.SaveOnLogfile(sens.SerialNumber + " : Second Cal Set Error: " + msg.Message);
                }

                try
                {
                    device.writeRaw("SYST:ERR?");
                    device.readRaw(err, 256, out count);
                    logger.SaveOnLogfile(sens.SerialNumber + " : Third Cal Set answer: " + err.ToString());
                }
                catch (Exception msg)
                {
                    logger.SaveOnLogfile("Third Cal Set Error: " + msg.Message);
                }

                calSetFirstTimeCorrectly = false;
            }
            logger.SaveOnLogfile(sens.SerialNumber + " : Cal " + n.ToString() + " state " + state.ToString());
            string convertedDate = string.Empty;

            if (calSetFirstTimeCorrectly)
            {
                Thread.Sleep(125);
                device.getPowerCalibrationPointsInformation(n, saveDllStr, dateStr, out cal_count, str, out pos_filter, sens.ChannelIndex);

                logger.SaveOnLogfile(sens.SerialNumber + " : Cal " + n.ToString() + " : " + saveDllStr.ToString() + " : has points " + cal_count.ToString() + " : " + str.ToString() + " : " + pos_filter.ToString() + ":" + state.ToString());

                string dateString = dateStr.ToString();
                convertedDate = dateString;
                try
                {
                    // The date is parsed with the current culture. When parsing succeeds, it is
                    // rewritten as day, abbreviated month and four-digit year in en-US. Otherwise
                    // the raw device text is kept.
                    if (!string.IsNullOrEmpty(dateString) && DateTime.TryParse(dateStr.ToString(), out DateTime dCalDate))
                    {
                        convertedDate = dCalDate.ToString("dd-MMM-yyyy", enUs);
                    }
                }
                catch
                { }
                SensorCal cal = new()
                {
                    Serialnumber = saveDllStr.ToString(),
                    Author = str.ToString(),
                    Date = convertedDate,
                    State = state,
                    FilterPosition = pos_filter,
                    Index = n,
                    SupportPoints = cal_count,
                };
                calSetFirstTimeCorrectly = !string.IsNullOrEmpty(cal.Serialnumber);
                if (cal_count > 0)
                {
                    double[] wavelengthPoints = new double[cal_count];
                    double[] wavelengthivalues = new double[cal_count];
                    device.getPowerCalibrationPoints(n, cal_count, wavelengthPoints, wavelengthivalues, sens.ChannelIndex);
                    // The correction table is padded with two extra points, 10 units below
                    // LowerBound and 10 above UpperBound, carrying the first and last values. With
                    // bounds 400–1100 and a first point at 500, an entry at 390 repeats the value
                    // at 500.
                    cal.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(sens.Wavelength.LowerBound - 10.0, wavelengthivalues[0], "", ""));
                    for (int i = 0; i < cal_count; i++)
                    {
                        cal.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(wavelengthPoints[i], wavelengthivalues[i], "", ""));
                    }
                    cal.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(sens.Wavelength.UpperBound + 10.0, wavelengthivalues[cal_count - 1], "", ""));
                }

                Thread.Sleep(60);
                Common.FireActionOnUI(() =>
                {
                    // The calibration type switches to user only when the slot has a serial
                    // number, is active, and names this sensor's serial number. The filter
                    // position must also match the main data, or the SC13 data, or both. In that
                    // case the PM and sensor calibration strings are cleared.
                    if (!string.IsNullOrEmpty(saveDllStr.ToString()) & state)
                    {
                        logger.SaveOnLogfile(saveDllStr.ToString() + " : Position filter from user calibration is " + pos_filter.ToString());
                        if (sens.SerialNumber.Equals(saveDllStr.ToString()))
                        {
                            if (pos_filter == sens.CalibrationData.FilterPosition)
                            {
                                sens.CalibrationData.CalibrationType = UserCalibration.TypeUser;
                                sens.CalibrationData.CustomCalibration = convertedDate;
                                sens.CalibrationData.CustomCalibrationInvalid = _PMD.IsCustomCalibrationOlder(convertedDate, sens.CalibrationData.SensorCalibration);
                                sens.CalibrationData.PMCalibration = string.Empty;
                                sens.CalibrationData.SensorCalibration = string.Empty;
                            }
                            if (sens.CalibrationDataSC13 != null && pos_filter == sens.CalibrationDataSC13.FilterPosition)
                            {
                                sens.CalibrationDataSC13.CalibrationType = UserCalibration.TypeUser;
                                sens.CalibrationDataSC13.CustomCalibration = convertedDate;
                                sens.CalibrationDataSC13.CustomCalibrationInvalid = _PMD.IsCustomCalibrationOlder(convertedDate, sens.CalibrationData.SensorCalibration);
                                sens.CalibrationDataSC13.PMCalibration = string.Empty;
                                sens.CalibrationDataSC13.SensorCalibration = string.Empty;
                            }
                        }
                    }
                    // The slot is appended even when it was not applied, so slot numbering keeps
                    // advancing on later calls.
                    sens.CalibrationData.UserCalibrations.Add(cal);
                    if(sens.CalibrationDataSC13 != null)
                        sens.CalibrationDataSC13.UserCalibrations.Add(cal);

                    if (sens.CalibrationData.UserCalibrations.Count == sens.CalibrationData.MaxCalibrations)
                    {
                        sens.CalibrationData.CalibrationTypeReady = true;
                    }
                },
                    System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                logger.SaveOnLogfile(this.SerialNumber + " : Cal " + n.ToString() + " has no valid user calibration.");
                SensorCal cal = new()
                {
                    Serialnumber = string.Empty,
                    Author = string.Empty,
                    Date = convertedDate,
                    State = state,
                    FilterPosition = pos_filter,
                    Index = n,
                    SupportPoints = cal_count,
                };
                Common.FireActionOnUI(() =>
                {
                    sens.CalibrationData.UserCalibrations.Add(cal);
                    if (sens.CalibrationDataSC13 != null)
                        sens.CalibrationDataSC13.UserCalibrations.Add(cal);

                    if (sens.CalibrationData.UserCalibrations.Count == sens.CalibrationData.MaxCalibrations)
                    {
                        sens.CalibrationData.CalibrationTypeReady = true;
                    }
                },
                    System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
        catch (Exception e)
        {
            // On any other exception nothing is added, so the same slot number is tried again on
            // the next call, after a 500 ms pause.
            logger.SaveOnLogfile(this.SerialNumber + " : Error getting calibration data index " + n.ToString() + " : " + e.ToString());
            Thread.Sleep(500);
        }
        // The device error queue is read once more after every attempt, whatever the outcome.
        StringBuilder error = new StringBuilder(256);
        device.writeRaw("SYST:ERR?");
        Thread.Sleep(30);
        device.readRaw(error, 256, out count);

        // The measurement is restarted only when a single sensor is connected. With two sensors,
        // the alternating update in UpdateMeasurements restarts each channel itself.
        if (this.ConnectedSensors == 1)
        {
            Thread.Sleep(30);
            if (sens is Photodiode)
                sens.RestartMeasurement("Current");
            else
                sens.RestartMeasurement("Voltage");
            Thread.Sleep(30);
        }
    }


    /// <summary>
    /// The firmware string is read again on every call. Without the TLPM driver, the result is
    /// always false.
    /// </summary>
    public bool SupportsNewFeaturesVersion_1_2()
    {
        if (device.IsUsingTLPMDriver())
        {
            string[] parts = this.Firmware.Split('.');

            if (parts.Length > 2)
            {
                int major;
                Int32.TryParse(parts[0], out major);
                int num;
                // The major and middle parts of the firmware string are checked: "1.2.0" and
                // "2.0.5" pass, "1.1.0" fails. Fewer than three dot-separated parts always
                // gives false.
                Int32.TryParse(parts[1], out num);
                return major > 1 || (major == 1 && num >= 2);
            }
        }

        return false;
    }

    /// <summary>
    /// Writes its answer to SupportsPM5020NewFeaturesVersion_1_4_1 instead of returning it.
    /// InitializePowermeter calls it before reading the gateway. Without the TLPM driver, or with
    /// fewer than three version parts, the flag is false.
    /// </summary>
    public void CheckSupportPM5020NewFeaturesVersion_1_4_1()
    {
        if (device.IsUsingTLPMDriver())
        {
            string[] parts = this.Firmware.Split('.');

            if (parts.Length > 2)
            {
                int num;
                Int32.TryParse(parts[0], out num);

                int num1;
                Int32.TryParse(parts[1], out num1);

                int num2;
                Int32.TryParse(parts[2], out num2);
                // The parts are compared in order, so 1.4.1, 1.5.0, 2.0.1 and 2.5.3 pass, while
                // 1.4.0 and 1.3.9 fail. A part that
                // does not parse counts as 0.
                SupportsPM5020NewFeaturesVersion_1_4_1 = (num > 1) || (num == 1 && (num1 > 4 || (num1 == 4 && num2 >= 1)));
                return;
            }
        }

        SupportsPM5020NewFeaturesVersion_1_4_1 = false;
    }

}
