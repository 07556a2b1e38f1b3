/*
 * Drives one power-meter model: it adds analog-output, dBm-range, debug-log and device-clock
 * settings to the shared analog base class, and handles that model's recording loop. Setting
 * changes come in through the Set… and Change… methods. Each one enqueues a device command on
 * actionQueue and then calls Sensor.updateSettings. InitializeSensor rebuilds the option lists to
 * match the attached sensor type. AquireRecord configures the instrument and stores measType.
 * UpdateMeasurements then either pulls samples into the record buffer while recording is active,
 * or refreshes live values and the debug log when it is not.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using Thorlabs.PMGUI.BaseDevice;
using WPFLocalizeExtension.Engine;
using System.Windows.Threading;
using System.Linq;
using System.Collections.ObjectModel;
using System.Text;

namespace Powermeter
{
    [Device(Name = "0x8099&PM100Dx")]
    public class PM100Dx : PMAnalog
    {
        #region storage fields
        /// <summary>
        /// Device timestamp of the first sample in the current recording. AquireRecord sets it back
        /// to 0, and the next binary batch then adopts its first timestamp as the zero point for
        /// record times.
        /// </summary>
        private uint firstTimeStamp = 0;
        /// <summary>
        /// Text placed after "CONF:" when the measurement is configured. AquireRecord sets it, and
        /// the four-quadrant recording path sends it again after every position read. It stays
        /// empty until AquireRecord matches a measurement type.
        /// </summary>
        private string measType = string.Empty;

        protected string anOUTFUnction;
        private bool anOUTFunctionEnabled = true;
        /// <summary>
        /// Upper end of the logarithmic analog output in dBm, kept between -95 and 50.
        /// SetMaxRangedBm and SetDynRangedB clamp against these bounds.
        /// </summary>
        private LimitedDouble maxRangdBm = new LimitedDouble { LowerBound = -95, Value = 1, UpperBound = 50 };
        /// <summary>
        /// Span of the logarithmic analog output in dB, kept between 0.1 and 90. It is always sent
        /// to the device together with the dBm maximum.
        /// </summary>
        private LimitedDouble dynRangedB = new LimitedDouble { LowerBound = 0.1, Value = 1, UpperBound = 90 };
        private BindKeyDouble analogSlope;
        private bool analogSlopeEnabled = false;
        /// <summary>
        /// X and Y output slopes for the position outputs, each limited to 0.1–999.9. They are only
        /// used on the model whose name is "PM100D3" and only with a four-quadrant sensor.
        /// </summary>
        private LimitedDouble analogXSlope = new LimitedDouble { LowerBound = 0.1, Value = 1, UpperBound = 999.9 };
        private LimitedDouble analogYSlope = new LimitedDouble { LowerBound = 0.1, Value = 1, UpperBound = 999.9 };
        private bool logDebugInfo;
        private string gogDebugMsg = "";
        private bool logDebugEnabled = false;
        private string deviceDate = string.Empty;
        private string deviceDateTime = string.Empty;
        private bool dateTimeInvalid = false;
        #endregion

        /// <summary>
        /// True only when Name equals "PM100D3". It is set in InitializePowermeter and again in
        /// InitializeSensor. It gates the X/Y slopes, the temperature-sensor search and the
        /// visibility of the slope settings.
        /// </summary>
        public bool IsProVersion
        {
            get;
            set;
        }

        /// <summary>
        /// The Settings attribute binds this to a combo box filled from ANOUTFunctions, names
        /// ChangeAOFunction as its MethodToCall, and hides it through ANOUTFunctionEnabled.
        /// </summary>
        [Settings(Binding = "ANOUTFunction", ControlType = "ComboBox", Name = "OUTFunction", MethodToCall = "ChangeAOFunction", BindingVisibility = "ANOUTFunctionEnabled", Node = "Device", Source = "ANOUTFunctions", Index = 29, DisplayPath = "", Saved = true)]        
        public string ANOUTFunction
        {
            get
            {
                return this.anOUTFUnction;
            }
            set
            {
                // A null value is ignored, so the last selection stays in place. An equal value is
                // also ignored, so no change notification is raised.
                if (value == null)
                    return;

                if (value != null && value.Equals(this.anOUTFUnction))
                {
                    return;
                }

                this.anOUTFUnction = value;
                RaisePropertyChanged("ANOUTFunction");
            }
        }

        /// <summary>
        /// Choices offered for the analog output. InitializeSensor clears and refills this list
        /// each time a sensor is initialised.
        /// </summary>
        public List<string> ANOUTFunctions
        {
            get;
            set;
        }
        
        public bool ANOUTFunctionEnabled
        {
            get
            {
                return this.anOUTFunctionEnabled;
            }
            set
            {
                if (this.anOUTFunctionEnabled == value)
                {
                    return;
                }

                this.anOUTFunctionEnabled = value;
                RaisePropertyChanged("ANOUTFunctionEnabled");
            }
        }

        /// <summary>
        /// The setter stores the value without raising a change notification. SetAnalogSlope
        /// assigns it through here before queuing the device command.
        /// </summary>
        [Settings(Binding = "AnalogSlope", ControlType = "AnalogRespControl", MethodToCall = "SetAnalogSlope", Name = "AnalogSlope", Unit = "", Node = "Device",
            Source = "AnalogSlopes", TitleKey = "EditAnalogSlope", UnitsSource = "AnalogSlopeUnits", BindingVisibility = "AnalogSlopeEnabled", Index = 30)]
        public BindKeyDouble AnalogSlope
        {
            get
            {
                return this.analogSlope;
            }
            set
            {
                this.analogSlope = value;
            }
        }

        /// <summary>
        /// Preset slopes and free-entry unit factors offered by the slope editor. They are refilled
        /// per sensor type, with V/J units for pyro sensors and V/W units for all others.
        /// </summary>
        public ObservableCollection<BindKeyDouble> AnalogSlopes
        {
            get;
            set;
        }

        public ObservableCollection<Tuple<string, double>> AnalogSlopeUnits
        {
            get;
            set;
        }

        public bool AnalogSlopeEnabled
        {
            get
            {
                return this.analogSlopeEnabled;
            }
            set
            {
                if (this.analogSlopeEnabled == value)
                {
                    return;
                }

                this.analogSlopeEnabled = value;
                RaisePropertyChanged("AnalogSlopeEnabled");
            }
        }

        [Settings(Binding = "MaxRangdBm", ControlType = "NumericInput", MethodToCall = "SetMaxRangedBm", Name = "MaxRange", Node = "Device", Index = 30)]        
        public LimitedDouble MaxRangdBm
        {
            get
            {
                return this.maxRangdBm;
            }
            set
            {
                if (maxRangdBm == value)
                    return;

                this.maxRangdBm = value;
                RaisePropertyChanged("MaxRangdBm");
            }
        }

        [Settings(Binding = "DynRangedB", ControlType = "NumericInput", MethodToCall = "SetDynRangedB", Name = "DynRange", Node = "Device", Index = 31)]
        public LimitedDouble DynRangedB
        {
            get
            {
                return this.dynRangedB;
            }
            set
            {
                if (dynRangedB == value)
                    return;

                this.dynRangedB = value;
                RaisePropertyChanged("DynRangedB");
            }
        }

        [Settings(Binding = "AnalogXSlope", ControlType = "NumericInput", MethodToCall = "SetAnalogXSlope", Name = "OUTXSlope", Node = "Device", BindingVisibility="IsProVersion", Index = 32)]
        public LimitedDouble AnalogXSlope
        {
            get
            {
                return this.analogXSlope;
            }
            set
            {
                if (analogXSlope == value)
                    return;

                this.analogXSlope = value;
                RaisePropertyChanged("AnalogXSlope");
            }
        }

        [Settings(Binding = "AnalogYSlope", ControlType = "NumericInput", MethodToCall = "SetAnalogYSlope", Name = "OUTYSlope", Node = "Device", BindingVisibility = "IsProVersion", Index = 33)]        
        public LimitedDouble AnalogYSlope
        {
            get
            {
                return this.analogYSlope;
            }
            set
            {
                if (analogYSlope == value)
                    return;

                this.analogYSlope = value;
                RaisePropertyChanged("AnalogYSlope");
            }
        }

        [Settings(Binding = "LogDebugInfo", MethodToCall = "SetLogDebugInfo", ControlType = "ToggleButtonOnOffDebug", Name = "LogDebug", Node = "Device", BindingVisibility = "LogDebugEnabled", 
            MessageBoxText = "LogDebugMsg", Index = 34)]        
        public bool LogDebugInfo
        {
            get
            {
                return this.logDebugInfo;
            }
            set
            {
                if (this.logDebugInfo == value)
                {
                    return;
                }

                this.logDebugInfo = value;
                RaisePropertyChanged("LogDebugInfo");
            }
        }
                
        public string LogDebugMsg
        {
            get
            {
                return this.gogDebugMsg;
            }
            set
            {
                if (this.gogDebugMsg == value)
                {
                    return;
                }

                this.gogDebugMsg = value;
                RaisePropertyChanged("LogDebugMsg");
            }
        }

        public bool LogDebugEnabled
        {
            get
            {
                return this.logDebugEnabled;
            }
            set
            {
                if (this.logDebugEnabled == value)
                {
                    return;
                }

                this.logDebugEnabled = value;
                RaisePropertyChanged("LogDebugEnabled");
            }
        }
        
        /// <summary>
        /// The attribute names UpdateDeviceTime as its MethodToCall and DeviceDateTime as its Mask,
        /// and it shows a warning while DateTimeInvalid is true. GetDateTime fills both strings.
        /// </summary>
        [Settings(Binding = "DeviceDate", ClassType = typeof (PM100Dx), ControlType = "DateUpdateControl", Index = 10, 
           MethodToCall = "UpdateDeviceTime", Name = "DateTime", Node = "PowerMeter", PropertyType = typeof (string), Unit = "", WarningVisible = "DateTimeInvalid", Mask="DeviceDateTime")]
        public string DeviceDate
        {
            get
            {
                return this.deviceDate;
            }
            set
            {
                if (this.deviceDate == value)
                {
                    return;
                }

                this.deviceDate = value;
                RaisePropertyChanged("DeviceDate");
            }
        }
        
        public string DeviceDateTime
        {
            get
            {
                return this.deviceDateTime;
            }
            set
            {
                if (this.deviceDateTime == value)
                {
                    return;
                }

                this.deviceDateTime = value;
                RaisePropertyChanged("DeviceDateTime");
            }
        }

        /// <summary>
        /// Set by GetDateTime when the device clock is more than one minute behind the PC clock.
        /// </summary>
        public bool DateTimeInvalid
        {
            get
            {
                return this.dateTimeInvalid;
            }
            set
            {
                if (this.dateTimeInvalid == value)
                {
                    return;
                }

                this.dateTimeInvalid = value;
                RaisePropertyChanged("DateTimeInvalid");
            }
        }

        /// <summary>
        /// The three option collections start empty. InitializeSensor fills them later.
        /// </summary>
        public PM100Dx(IMessenger logger) : base(logger)
        {
            this.ANOUTFunctions = new List<string>();
            this.AnalogSlopes = new ObservableCollection<BindKeyDouble>();
            this.AnalogSlopeUnits = new ObservableCollection<Tuple<string, double>>();
        }

        public override void InitializePowermeter(string resrcName)
        {
            // The base initialisation runs first, because Name and device are read immediately
            // after it.
            base.InitializePowermeter(resrcName);
            this.IsProVersion = Name.Equals("PM100D3");
            if (!this.IsProVersion)
            {
                this.watchTempSensorConnection.Stop();
            }

            // Without the TLPM driver, every analog-output setting is hidden or marked unused. The
            // temperature watch is also stopped, even on the "PM100D3" model.
            if (!device.IsUsingTLPMDriver())
            {
                this.watchTempSensorConnection.Stop();
                ANOUTFunctionEnabled = false;
                MaxRangdBm.IsUsed = false;
                DynRangedB.IsUsed = false;
                AnalogSlopeEnabled = false;
                AnalogXSlope.IsUsed = false;
                AnalogYSlope.IsUsed = false;
            }
            // Reads the device clock once at startup so that DeviceDate and the warning flag are
            // filled before the user asks for anything.
            this.GetDateTime();
        }

        public override bool InitializeSensor(ushort channel = 1)
        {
            var result = base.InitializeSensor(channel);
            if (result)
            {
                // Analog voltage and responsivity are cleared on every successful sensor
                // initialisation of this model.
                this.Sensor.AnalogVoltageValue = null;
                this.Sensor.AnalogResponsivity = null;

                // The option collections are bound to the UI, so they are rebuilt on the UI
                // thread.
                Common.FireActionOnUI(() =>
                {
                    this.IsProVersion = Name.Equals("PM100D3");
                    // X/Y slopes apply only to the "PM100D3" model with a FourQuadrant or
                    // FourQuadrantAdapter sensor. Any other sensor marks them unused again.
                    if (IsProVersion && (this.Sensor is FourQuadrantAdapter || this.Sensor is FourQuadrant))
                    {
                        this.AnalogXSlope.IsUsed = true;
                        this.AnalogYSlope.IsUsed = true;
                    }
                    else
                    {
                        this.AnalogXSlope.IsUsed = false;
                        this.AnalogYSlope.IsUsed = false;
                    }

                    // The lists are cleared before filling, so switching sensors never leaves
                    // entries from the previous sensor type.
                    this.ANOUTFunctions.Clear();
                    this.AnalogSlopes.Clear();
                    this.AnalogSlopeUnits.Clear();

                    this.ANOUTFunctions.Add("RawSignal");
                    // Pyro sensors get "J" as their output function. All other sensors get "W" and
                    // "dBm". "RawSignal" is always the first entry.
                    if (this.Sensor is Pyro)
                    {
                        this.ANOUTFunctions.Add("J");

                        this.AnalogSlopes.Add(new BindKeyDouble("1.0 mV/J", 0.001));
                        this.AnalogSlopes.Add(new BindKeyDouble("1.0 V/J", 1));
                        this.AnalogSlopes.Add(new BindKeyDouble("1.0 KV/J", 1000));

                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("µV/J", 0.000001));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("mV/J", 0.001));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("V/J", 1));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("KV/J", 1000));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("MV/J", 1000000));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("GV/J", 1000000000));
                    }
                    else
                    {
                        this.ANOUTFunctions.Add("W");
                        this.ANOUTFunctions.Add("dBm");

                        this.AnalogSlopes.Add(new BindKeyDouble("1.0 mV/W", 0.001));
                        this.AnalogSlopes.Add(new BindKeyDouble("1.0 V/W", 1));
                        this.AnalogSlopes.Add(new BindKeyDouble("1.0 KV/W", 1000));


                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("µV/W", 0.000001));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("mV/W", 0.001));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("V/W", 1));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("KV/W", 1000));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("MV/W", 1000000));
                        this.AnalogSlopeUnits.Add(new Tuple<string, double>("GV/W", 1000000000));
                    }

                    // Temperature measurement is switched off for sensors reached over Bluetooth.
                    if (this.IsBluetoothDevice && this.Sensor.CanMeasTemperature)
                    {
                        this.Sensor.CanMeasTemperature = false;
                    }                    
                }, DispatcherPriority.Normal);

                
                // On serial or Bluetooth connections, PM103 photodiodes are forced to frequency
                // mode 0 and pulse mode is made unavailable. The mode is then read back from the
                // device.
                if (this.Sensor is PhotoPM103)
                {
                    if (this.IsSerialDevice || this.IsBluetoothDevice)
                    {
                        this.device?.setFreqMode(0, channel);
                        Common.FireActionOnUI(() => (this.Sensor as PhotoPM103).PulseModeAvalaible = false, DispatcherPriority.Normal);
                    }

                    ushort localMode = 0;
                    this.device?.getFreqMode(out localMode, channel);
                    Common.FireActionOnUI(
                        () =>
                        {
                            // The mode read back sets the pulsed state: 0 gives CW, and any other
                            // value gives PEAK. The ready-bit polling in UpdateMeasurements and
                            // the INIT choice in AquireRecord both depend on this state.
                            if (localMode == 0)
                            {
                                (this.Sensor as PhotoPM103).PulsedMode = PM103PhotoState.CW;
                            }
                            else
                            {
                                (this.Sensor as PhotoPM103).PulsedMode = PM103PhotoState.PEAK;
                            }

                        }, DispatcherPriority.Normal);
                }
            }

            return result;
        }

        /// <summary>
        /// Called once per polling pass. Each pass either records samples, while the record
        /// stopwatch runs and is under the time or sample limit, or refreshes live values. In both
        /// cases it then checks whether recording has to be finished.
        /// </summary>
        public override void UpdateMeasurements()
        {
            // CommandLoop runs on every pass, before the connection check.
            this.CommandLoop();
            if (!this.connected || this.Sensor == null)
            {
                return;
            }
            
            // Recording ends either by elapsed seconds or by sample count, depending on
            // useSecondsForRecord.
            if (this.watchRecord.IsRunning && ((useSecondsForRecord && watchRecord.Elapsed.TotalSeconds < secondsForLogging) ||
                (!useSecondsForRecord && (counterRecord < samplesForRecord))))
            {
                // Four-quadrant sensors are read one text value per pass through "Read?". After
                // that, the acquisition is aborted so the beam position can be measured.
                if (this.Sensor is FourQuadrant)
                {
                    StringBuilder buffer = new StringBuilder(252);
                    uint lengthOfData = 0;

                    this.device.writeRaw("Read?");
                    this.device.readRaw(buffer, 252, out lengthOfData);
                    double val;
                    // The value string is parsed into val and written as five significant digits.
                    // This text and the numeric val feed the record line,
                    // LastMeasurementValidValue and the pass/fail statistics.
                    PMDevice.GetDoubleFromStringData(buffer.ToString(), out val);
                    string tempMeasValue = val.ToString("G5", CultureInfo.InvariantCulture);

                    this.Sensor.LastMeasurementValidValue = val;

                    PassFailCalculator.AddMeasValue(val);

                    this.device.writeRaw("ABORt");
                    double x = 0.0;
                    double y = 0.0;

                    this.device?.meas4QPositions(out x, out y, Sensor.ChannelIndex);
                    // Positions are divided by 1000 before being written with three decimals. For
                    // example, 1500 is written as "1.500".
                    x /= 1000.0;
                    y /= 1000.0;

                    // An invalid power reading also blanks the position, so the record line shows
                    // NaN for x and y.
                    if (double.IsNaN(val) || double.IsInfinity(val))
                    {
                        x = double.NaN;
                        y = double.NaN;
                    }

                    double currentTime = watchRecord.Elapsed.TotalMilliseconds;
                    // Record line layout: value, delimiter, x, delimiter, y, passed to FormatData
                    // together with the elapsed stopwatch milliseconds.
                    string tempData = tempMeasValue + this.delimiterForRecord + x.ToString("N3", CultureInfo.InvariantCulture) + this.delimiterForRecord +
                                      y.ToString("N3", CultureInfo.InvariantCulture);
                    string data = this.FormatData(currentTime, tempData);
                    this.device.writeRaw("ABORt");
                    // The measurement configuration that AquireRecord stored in measType is
                    // restored so the next "Read?" measures the same quantity.
                    this.device.writeRaw("CONF:" + measType);

                    if ((useSecondsForRecord && currentTime <= (secondsForLogging * tempSensorConnectionToWait)) ||
                        (!useSecondsForRecord && (counterRecord <= this.samplesForRecord)))
                    {
                        this.helperListRecord.Append(data);
                        this.helperCounterRecord++;
                        counterRecord++;
                    }

                }
                else
                {
                    bool dataReady = true;
                    // Pyro sensors and PM103 photodiodes in PEAK mode deliver data only after an
                    // event. For these, register 4 is read and bit 0x0200 is treated as the
                    // data-ready flag. All other sensors are fetched on every pass.
                    if (this.Sensor is Pyro || (this.Sensor is PhotoPM103 && (this.Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
                    {
                        if (this.IsSerialDevice)
                        {
                            // Serial connections wait 15 ms before the register read.
                            Thread.Sleep(15);
                        }

                        short stat = 0;
                        this.device.readRegister(4, out stat);
                        dataReady = (stat & 0x0200) != 0;
                    }

                    if (dataReady)
                    {
                        var buffer = new byte[1024];
                        uint retlen = 0;
                        // "FETC:ARR? 0,100" returns binary data. The first 4 bytes hold a count,
                        // followed by 8-byte records of a uint32 timestamp and a float32 value.
                        // 100 records need 4 + 800 = 804 bytes, which fits the 1024-byte buffer.
                        this.device.writeRaw("FETC:ARR? 0,100");
                        this.device.readRaw(buffer, 1024, out retlen);

                        if (buffer != null && buffer.Length >= 4)
                        {
                            int offset = 0;
                            var numberOfValues = BitConverter.ToUInt32(buffer, offset);
                            offset += 4;

                            for (int i = 0; i < numberOfValues; i++)
                            {
                                // Parsing stops at the number of bytes actually returned, even if
                                // the count promises more records.
                                if (offset >= retlen)
                                {
                                    break;
                                }

                                var tempTime = BitConverter.ToUInt32(buffer, offset);
                                offset += 4;

                                var tempMeasValue = BitConverter.ToSingle(buffer, offset);
                                offset += 4;

                                if (this.firstTimeStamp == 0)
                                {
                                    this.firstTimeStamp = tempTime;
                                }

                                // Record time is counted from the first timestamp of the recording
                                // and divided by 1000. For example, a first stamp of 5000 and a
                                // stamp of 7500 give 2.5.
                                var currentTime = (tempTime - this.firstTimeStamp) / 1000.0;
                                var measValue = tempMeasValue.ToString("G5", CultureInfo.InvariantCulture);
                                this.Sensor.LastMeasurementValidValue = tempMeasValue;

                                PassFailCalculator.AddMeasValue(tempMeasValue);

                                var data = this.FormatData(currentTime, measValue);
                                // The line is buffered only while the time or sample limit holds.
                                // Each accepted line advances both the flush counter and the
                                // record counter.
                                if ((useSecondsForRecord && currentTime <= (secondsForLogging * tempSensorConnectionToWait)) ||
                                    (!useSecondsForRecord && (counterRecord <= this.samplesForRecord)))
                                {
                                    this.helperListRecord.Append(data);
                                    this.helperCounterRecord++;
                                    counterRecord++;
                                }
                            }
                        }
                    }
                }

                // Buffered lines are written out in batches whenever tempSensorConnectionToWait
                // lines have accumulated. This keeps file writes off the per-sample path.
                if (this.helperCounterRecord >= tempSensorConnectionToWait)
                {
                    this.SaveRecordData(this.helperListRecord.ToString());
                    this.helperListRecord.Clear();
                    this.helperCounterRecord = 0;
                }
            }
            else
            {
                // A meter that is neither selected nor logging is polled with a 750 ms pause,
                // which slows its loop.
                if (!Selected && !IsLogging)
                {
                    Thread.Sleep(750);
                }

                this.Sensor?.UpdateMeasurementValues();

                if (this.IsProVersion)
                {
                    this.SearchUpdatetemperatureSensor();
                }

                if (this.useTLDriver && !isAdapaterPyroOr4Q)
                {
                    this.GetCalibrationType();
                }

                if (this.logDebugInfo)
                {
                    this.device.writeRaw("DIAG:LOG:READ?");
                    StringBuilder buffer = new StringBuilder(1024);
                    uint logLen = 0;
                    this.device.readRaw(buffer, 1024, out logLen);

                    string msg = buffer.ToString();

                    // Replies beginning with "0" are skipped. Otherwise everything after the first
                    // comma is appended to LogDebugMsg, so "3,abc" adds "abc". A reply without a
                    // comma gives IndexOf -1 and is appended whole.
                    if (!msg.StartsWith("0"))
                    {
                        int indexOfFirstComma = msg.IndexOf(',');
                        msg = msg.Substring(indexOfFirstComma + 1);

                        Common.FireActionOnUI(() => LogDebugMsg += msg,DispatcherPriority.Normal);
                    }
                }
            }

            // User aborted logging, or the measured values were sufficient
            if ((watchRecord.IsRunning && ((useSecondsForRecord && watchRecord.Elapsed.TotalSeconds > secondsForLogging) ||
                (!useSecondsForRecord && (counterRecord >= samplesForRecord)))) ||
                (watchRecord.IsRunning && !this.IsRecording))
            {
                // The remaining buffered lines are written before the buffer and stopwatch are
                // reset, so a partial batch is not lost when recording ends.
                if (this.helperCounterRecord >= 0)
                {
                    this.SaveRecordData(this.helperListRecord.ToString());
                }

                this.helperListRecord.Clear();
                this.helperCounterRecord = 0;

                watchRecord.Reset();

                // Power sensors get power unit 0 again, which undoes the unit 1 that AquireRecord
                // sets for "PowerdBm".
                if (this.Sensor is SensorWithPowerMeasurement)
                {
                    this.device.setPowerUnit(0, Sensor.ChannelIndex);
                }

                this.SaveFrequencyForRecord();

                // After recording, photodiodes restart measuring "Current" and every other sensor
                // restarts measuring "Voltage". The worker thread goes back to normal priority.
                if (this.Sensor is Photodiode)
                {
                    this.Sensor.RestartMeasurement("Current");
                }
                else
                {
                    this.Sensor.RestartMeasurement("Voltage");
                }

                this.worker.Priority = ThreadPriority.Normal;
            }
        }

        /// <summary>
        /// Prepares the instrument for recording. It must run before UpdateMeasurements records,
        /// because it sets measType and resets the timestamp origin.
        /// </summary>
        public override void AquireRecord()
        {
            this.device.writeRaw("ABORt");
            // Maps the sensor's MeasurementType to the name sent after "CONF:". "Power" and
            // "PowerdBm" both send "Power" and differ only in the power unit (0 or 1). An
            // unmatched type leaves measType at its previous value.
            if (Sensor.MeasurementType.Equals("Power"))
            {
                this.device.setPowerUnit(0, Sensor.ChannelIndex);
                this.measType = "Power";
            }
            else if (Sensor.MeasurementType.Equals("PowerdBm"))
            {
                this.device.setPowerUnit(1, Sensor.ChannelIndex);
                this.measType = "Power";
            }
            else if (Sensor.MeasurementType.Equals("Current"))
            {
                this.measType = "Current";
            }
            else if (Sensor.MeasurementType.Equals("Voltage"))
            {
                this.measType = "Voltage";
            }
            else if (Sensor.MeasurementType.Equals("Irradiance"))
            {
                this.measType = "PDENsity";
            }
            else if (Sensor.MeasurementType.Equals("Fluence"))
            {
                this.measType = "EDENsity";
            }
            else if (Sensor.MeasurementType.Equals("Energy"))
            {
                this.measType = "Energy";
            }
            
            this.device.writeRaw("CONF:" + this.measType);

            // Event-driven sensors get a single "INIT" after a 10 ms pause and an extra "ABORt".
            // Four-quadrant sensors get no INIT at all, because each recording pass triggers its
            // own "Read?". All other sensors run continuously with "INIT:CONT".
            if (this.Sensor is Pyro || (this.Sensor is PhotoPM103 &&
                (this.Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
            {
                Thread.Sleep(10);
                this.device.writeRaw("ABORt");
                this.device.writeRaw("INIT");
            }
            else if (!(Sensor is FourQuadrant))
            {
                this.device.writeRaw("INIT:CONT");
            }

            this.firstTimeStamp = 0;
        }

        /// <summary>
        /// Runs on the calling thread only to reject null or empty names. The route change itself
        /// runs later from actionQueue.
        /// </summary>
        public void ChangeAOFunction(string function)
        {
            if (string.IsNullOrEmpty(function))
            {
                return;
            }

            this.actionQueue.Enqueue(() =>
            {
                // "RawSignal", "W"/"J" and "dBm" select output routes 0, 3 and 6 on output 2. Any
                // other name changes no route, but settings are still refreshed.
                if(function.Equals("RawSignal"))
                {
                    this.device.setAnalogOutputRoute(0, 2);
                }
                else if(function.Equals("W") || function.Equals("J"))
                {
                    this.device.setAnalogOutputRoute(3, 2);
                }
                else if(function.Equals("dBm"))
                {
                    this.device.setAnalogOutputRoute(6, 2);
                }

                this.Sensor.updateSettings(true);
            });
        }

        /// <summary>
        /// Acts only when the TLPM driver is in use. Otherwise the call is ignored and AnalogSlope
        /// keeps its old value.
        /// </summary>
        public void SetAnalogSlope(double slope, string slopeAsString)
        {
            if (this.device.IsUsingTLPMDriver())
            {
                this.AnalogSlope = new BindKeyDouble(slopeAsString, slope);
                this.actionQueue.Enqueue(() =>
                {
                    if (this.Sensor is Pyro)
                    {
                        // The log entry names V/J for pyro sensors and V/W for all others,
                        // matching the unit lists built in InitializeSensor.
                        logger.SaveOnLogfile(SerialNumber + " : Set Analog Slope to " + slopeAsString + " : " + slope.ToString() + " V/J");
                    }
                    else
                    {
                        logger.SaveOnLogfile(SerialNumber + " : Set Analog Slope to " + slopeAsString + " : " + slope.ToString() + " V/W");
                    }

                    this.device.setAnalogOutputSlope(slope, 2);
                    this.Sensor.updateSettings(true);
                });
            }
        }
        
        /// <summary>
        /// setAnalogLogConf always takes the maximum and the span together, so the current span is
        /// read and clamped alongside the new maximum. For example, 60 dBm is sent as 50 and -120
        /// dBm as -95. The clamped values are captured when the command is queued.
        /// </summary>
        public void SetMaxRangedBm(double maxdBm)
        {
            double dynRange = this.DynRangedB.Value;
            if (dynRange < this.DynRangedB.LowerBound)
            {
                dynRange = this.DynRangedB.LowerBound;
            }

            if (dynRange > this.DynRangedB.UpperBound)
            {
                dynRange = this.DynRangedB.UpperBound;
            }

            if (maxdBm < this.MaxRangdBm.LowerBound)
            {
                maxdBm = this.MaxRangdBm.LowerBound;
            }

            if (maxdBm > this.MaxRangdBm.UpperBound)
            {
                maxdBm = this.MaxRangdBm.UpperBound;
            }

            this.actionQueue.Enqueue(() =>
            {
                this.device.setAnalogLogConf(maxdBm, dynRange, 2);
                this.Sensor.updateSettings(true);
            });
        }
        
        /// <summary>
        /// Mirror of SetMaxRangedBm: the new span is clamped and paired with the current dBm
        /// maximum. For example, 120 dB is sent as 90 and 0 dB as 0.1.
        /// </summary>
        public void SetDynRangedB(double dynRange)
        {
            if (dynRange < this.DynRangedB.LowerBound)
            {
                dynRange = this.DynRangedB.LowerBound;
            }

            if (dynRange > this.DynRangedB.UpperBound)
            {
                dynRange = this.DynRangedB.UpperBound;
            }

            double maxdBm = this.MaxRangdBm.Value;
            if (maxdBm < this.MaxRangdBm.LowerBound)
            {
                maxdBm = this.MaxRangdBm.LowerBound;
            }

            if (maxdBm > this.MaxRangdBm.UpperBound)
            {
                maxdBm = this.MaxRangdBm.UpperBound;
            }

            this.actionQueue.Enqueue(() =>
            {
                this.device.setAnalogLogConf(maxdBm, dynRange, 2);
                this.Sensor.updateSettings(true);
            });
        }

        /// <summary>
        /// Slopes are sent divided by 1000 to output 3, so an entry of 500 is sent as 0.5. The call
        /// does nothing unless the model is "PM100D3".
        /// </summary>
        public void SetAnalogXSlope(double xSlope)
        {
            if (!this.IsProVersion)
            {
                return;
            }

            this.actionQueue.Enqueue(() =>
            {
                this.device.setAnalogOutputSlope(xSlope/1000.0, 3);
                this.Sensor.updateSettings(true);
            });
        }

        /// <summary>
        /// Same conversion as the X slope, but sent to output 4. For example, 250 is sent as 0.25.
        /// </summary>
        public void SetAnalogYSlope(double ySlope)
        {
            if (!this.IsProVersion)
            {
                return;
            }

            this.actionQueue.Enqueue(() =>
            {
                this.device.setAnalogOutputSlope(ySlope / 1000.0, 4);
                this.Sensor.updateSettings(true);
            });
        }

        /// <summary>
        /// The flag changes at once, so UpdateMeasurements starts or stops reading the log. The
        /// device command and the clearing of LogDebugMsg follow from the queue.
        /// </summary>
        public void SetLogDebugInfo(bool enable)
        {
            this.LogDebugInfo = enable;
            this.actionQueue.Enqueue(() =>
            {
                Common.FireActionOnUI(() => LogDebugMsg = "", DispatcherPriority.Normal);

                if (enable)
                {
                    this.device.writeRaw("DIAG:LOG:RED 1");
                }
                else
                {
                    this.device.writeRaw("DIAG:LOG:RED 0");
                }
            });
        }

        /// <summary>
        /// Writes the PC's current local time to the device, then reads it back through GetDateTime
        /// so the display and the warning flag reflect what the device now holds.
        /// </summary>
        public void UpdateDeviceTime()
        {
            this.actionQueue.Enqueue(() =>
            {
                try
                {
                    DateTime date = DateTime.Now;
                    device.setTime((short) date.Year, (short) date.Month, (short) date.Day,
                            (short) date.Hour, (short) date.Minute, (short) date.Second);
                    GetDateTime();
                }
                catch (Exception e)
                {
                    // On failure the exception is logged and DeviceDateTime is blanked. DeviceDate
                    // keeps its previous text.
                    logger.SaveOnLogfile(e.ToString());
                    this.DeviceDateTime = "";
                }
            });
        }

        /// <summary>
        /// Reads the device clock and formats it as a date plus a two-line date and time. Any UI
        /// culture whose name contains "de" gets German month names; every other culture gets
        /// en-US.
        /// </summary>
        private void GetDateTime()
        {
            try
            {
                short year, month, day, hour, minute, second;
                this.device.getTime(out year, out month, out day, out hour, out minute, out second);
                // An out-of-range field from the device, such as month 0, makes this constructor
                // throw. The catch below then logs the exception and blanks DeviceDateTime.
                DateTime date = new DateTime(year, month, day, hour, minute, second);
                if (LocalizeDictionary.Instance.Culture.Name.ToLower().Contains("de"))
                {
                    this.DeviceDate = date.ToString("MMM dd yyyy", CultureInfo.CreateSpecificCulture("de"));
                    this.DeviceDateTime = date.ToString("MMM dd yyyy\nHH:mm:ss", CultureInfo.CreateSpecificCulture("de"));
                }
                else
                {
                    this.DeviceDate = date.ToString("MMM dd yyyy", CultureInfo.CreateSpecificCulture("en-US"));
                    this.DeviceDateTime = date.ToString("MMM dd yyyy\nHH:mm:ss", CultureInfo.CreateSpecificCulture("en-US"));
                }

                // Only a device clock that lags the PC by more than one minute sets the flag. A
                // clock running ahead gives a negative delta and leaves the flag false.
                TimeSpan delta = DateTime.Now - date;
                this.DateTimeInvalid = delta.TotalMinutes > 1;

            }
            catch (Exception e)
            {
                logger.SaveOnLogfile(e.ToString());
                this.DeviceDateTime = "";
            }
        }
    }
}
