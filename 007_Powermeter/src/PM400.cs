/*
 * Drives one power meter model over the device wrapper: it reads firmware and clock at start-up,
 * prepares sensor calibration objects, and then serves as the body of a repeatedly called update
 * loop. Each UpdateMeasurements call first runs queued actions through CommandLoop.
 * UpdateDeviceTime and SetCustomName only enqueue work, so their device calls happen inside that
 * loop. While the record stopwatch runs and limits are not reached, the loop polls raw SCPI
 * readings, buffers formatted lines and flushes them in batches. Otherwise it refreshes sensor
 * values, polls the external temperature sensor at most once a second, and reads one user
 * calibration set per call. AquireRecord must run before recording, since it sets measType, which
 * the four-quadrant branch reuses to reconfigure the device.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
	/// <summary>
	/// Class that handles the connection and controls the polling of internal data, communicates with the low level devicewrappers
	/// and fires different events to update the new values.
	/// </summary>
	[Device(Name = "0x8075&PM400;0x807D&PM400" )]
	public class PM400 : PMDevice,ICustomName
	{
		/// <summary>
		/// Store last temperature sensor register values and re-check only when elapsed
		/// </summary>
		protected readonly Stopwatch watchTempSensorConnection;

		/// <summary>
		/// Time intervall in ms to check the temperature sensor connection status 
		/// </summary>
		private const int tempSensorConnectionToWait = 1000;

	    /// <summary>
	    /// Last value read from the external NTC register, kept between calls; only its lowest bit
	    /// is tested.
	    /// </summary>
	    private short registerValue;
        /// <summary>
        /// True until the first SearchUpdatetemperatureSensor pass, forcing that first register
        /// read whatever the stopwatch shows.
        /// </summary>
        private bool init = true;
        /// <summary>
        /// SCPI CONF suffix chosen by AquireRecord and reused by the four-quadrant record branch to
        /// re-arm the device; stays empty until AquireRecord matches a measurement type.
        /// </summary>
        private string measType = string.Empty;

        /// <summary>
        /// Cached in InitializeSensor; together with isAdapaterPyroOr4Q it decides whether
        /// GetCalibrationType runs in the update loop.
        /// </summary>
        private bool useTLDriver;
        /// <summary>
        /// True for adapters, Pyro and FourQuadrant sensors, which skip the user calibration
        /// handling.
        /// </summary>
        private bool isAdapaterPyroOr4Q;

		/// <summary>
		/// Set only to true, by the firmware parse in InitializePowermeter; SetCustomName does
		/// nothing while it is false.
		/// </summary>
		public bool SupportFirmwareNewerAs1_2_8 { get; set; }
        /// <summary>
        /// True when the capability bit from CanGetUserCalibration is set and the TLPM driver is in
        /// use.
        /// </summary>
        public bool SupportNewFirmware { get; set; }

        /// <summary>
        /// Null while no external NTC sensor is plugged; SearchUpdatetemperatureSensor creates and
        /// disposes it.
        /// </summary>
        public ExtNTCTemperatureSensor extTemperatureSensor { get; set; }
		/// <summary>
		/// Set to true on the UI thread right before OnReload when the external sensor appears or
		/// disappears; nothing in this class sets them back to false.
		/// </summary>
		public bool AddExtTempProperties { get; set; }
        public bool RemoveExtTempProperties { get; set; }

        private string deviceDate = string.Empty;

        /// <summary>
        /// The attribute binds DeviceDate, names DateTimeInvalid as the warning flag and
        /// DeviceDateTime as the mask, and names UpdateDeviceTime as the method to call.
        /// </summary>
        [Settings(PropertyType = typeof(string), Index = 10, Name = "DateTime", Node = "PowerMeter", Unit = "", ClassType = typeof(PM400), Binding = "DeviceDate", ControlType = "DateUpdateControl", WarningVisible="DateTimeInvalid", Mask="DeviceDateTime", MethodToCall = "UpdateDeviceTime")]
        public string DeviceDate
        {
            get
            {
                return this.deviceDate;
            }
            set
            {
                // Returning on an equal value avoids raising PropertyChanged when the value has
                // not changed.
                if (this.deviceDate == value)
                {
                    return;
                }
                deviceDate = value;
                RaisePropertyChanged("DeviceDate");
            }
        }
         /// <summary>
         /// Date and time separated by a line break, written by GetDateTime; it is set to empty
         /// when reading or setting the clock fails.
         /// </summary>
         private string deviceDateTime = string.Empty;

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
                deviceDateTime = value;
                RaisePropertyChanged("DeviceDateTime");
            }
        }

        /// <summary>
        /// True when the device clock lags the PC clock by more than one minute, as computed in
        /// GetDateTime.
        /// </summary>
        private bool dateTimeInvalid = false;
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
                dateTimeInvalid = value;
                RaisePropertyChanged("DateTimeInvalid");
            }
        }


        public PM400(IMessenger logger) : base(logger)
        {
            // The stopwatch starts at construction, but the first temperature check is forced by
            // init regardless of the elapsed time.
            watchTempSensorConnection = new Stopwatch();
            extTemperatureSensor = null;
            watchTempSensorConnection.Start();
        }

        /// <summary>
        /// The base call fills Firmware, which is then split on dots to decide
        /// SupportFirmwareNewerAs1_2_8. For example, "1.2.9" gives 1, 2 and 9 with 9 &gt; 8, so the
        /// flag becomes true, while "1.2.8" leaves it false. A non-numeric part makes Int32.Parse
        /// throw, and this method does not catch that.
        /// </summary>
        public override void InitializePowermeter(string resrcName)
        {
            base.InitializePowermeter(resrcName);

	        if (!string.IsNullOrEmpty(Firmware))
	        {   
		        string[] fwItems = Firmware.Split('.');

		        // Three-part versions compare major, then minor, then build; other part counts
		        // except two leave the flag unchanged.
		        if (fwItems.Length == 3)
		        {
			        int major = Int32.Parse(fwItems[0]);
			        int minor = Int32.Parse(fwItems[1]);
			        int build = Int32.Parse(fwItems[2]);
			                
			        if (major > 1)
			        {
				        SupportFirmwareNewerAs1_2_8 = true;
			        } else if (major == 1 && minor > 2)
			        {
				        SupportFirmwareNewerAs1_2_8 = true;
			        }
			        else if (major == 1 && minor == 2 && build > 8)
			        {
				        SupportFirmwareNewerAs1_2_8 = true;
			        }	
		        }
		        else if (fwItems.Length == 2)
		        {
			        // Two-part versions have no build number, so "1.3" sets the flag but "1.2"
			        // does not.
			        int major = Int32.Parse(fwItems[0]);
			        int minor = Int32.Parse(fwItems[1]);
			                
			        if (major > 1)
			        {
				        SupportFirmwareNewerAs1_2_8 = true;
			        } 
			        else if (major == 1 && minor > 2)
			        {
				        SupportFirmwareNewerAs1_2_8 = true;
			        }
		        }
	        }

	        // The clock is read once at start-up; later refreshes come only through
	        // UpdateDeviceTime.
	        GetDateTime();
        }

        public override bool InitializeSensor(ushort channel = 1)
        {
            bool result = base.InitializeSensor(channel);

            if (result)
            {
	            // Adapters, pyroelectric and four-quadrant sensors are grouped, because later
	            // steps skip user calibration handling for all three.
	            this.isAdapaterPyroOr4Q = this.Sensor.IsAdapter || this.Sensor is Pyro || this.Sensor is FourQuadrant;
                useTLDriver = device.IsUsingTLPMDriver();

                // Because && binds tighter than ||, this reads as (the name is non-empty and
                // contains "S13") or HasFilterSlider. Those sensors get two calibration objects,
                // one without and one with a filter; all others get only CalibrationData.
                if (!string.IsNullOrEmpty(this.Sensor.Name) && this.Sensor.Name.Contains("S13") || this.Sensor.HasFilterSlider) 
                {
                    this.Sensor.CalibrationData = new UserCalibrationWithoutFilter(this,device,channel, logger);
                    this.Sensor.CalibrationDataSC13 = new UserCalibrationWithFilter(this, device, channel, logger);
                }
                else
                {
                    this.Sensor.CalibrationData = new UserCalibration(this, device, channel, logger);
                }
                
                // Note that CanGetUserCalibration reads the same register as the temperature
                // check, but tests a different bit.
                SupportNewFirmware = CanGetUserCalibration() && device.IsUsingTLPMDriver();
                if (SupportNewFirmware && !this.isAdapaterPyroOr4Q)
                {
                    // Clearing the user calibration lists makes GetCalibrationType start again at
                    // index 1. The type is reset to factory and marked not ready until all sets
                    // have been read. This runs through the UI dispatcher, as do the later list
                    // additions.
                    Common.FireActionOnUI(() =>
                    {
                        this.Sensor.CalibrationData.UserCalibrations.Clear();
                        this.Sensor.CalibrationData.CalibrationType = UserCalibration.TypeFactory;
                        if (this.Sensor.CalibrationDataSC13 != null)
                        {
                            this.Sensor.CalibrationDataSC13.UserCalibrations.Clear();
                            this.Sensor.CalibrationDataSC13.CalibrationType = UserCalibration.TypeFactory;
                        }
                        this.Sensor.CalibrationData.CalibrationTypeReady = false;
                    }, System.Windows.Threading.DispatcherPriority.Normal);

                    // The PM and sensor calibration dates move into the calibration objects, and
                    // the device-level strings are blanked afterwards.
                    this.Sensor.CalibrationData.PMCalibration = this.Calibrated;
                    this.Sensor.CalibrationData.SensorCalibration = this.Sensor.Calibration;
                    this.Sensor.CalibrationData.CustomCalibration = string.Empty;

                    if (this.Sensor.CalibrationDataSC13 != null)
                    {
                        this.Sensor.CalibrationDataSC13.PMCalibration = this.Calibrated;
                        this.Sensor.CalibrationDataSC13.SensorCalibration = this.Sensor.Calibration;
                        this.Sensor.CalibrationDataSC13.CustomCalibration = string.Empty;
                    }

                    this.Calibrated = string.Empty;
                    this.Sensor.Calibration = string.Empty;
                }
                else
                {
                    // Without user calibration support, or for adapter, pyro and four-quadrant
                    // sensors, the calibration type stays empty.
                    this.Sensor.CalibrationData.CalibrationType = string.Empty;
                    if (this.Sensor.CalibrationDataSC13 != null)
                    {
                        this.Sensor.CalibrationDataSC13.CalibrationType = string.Empty;
                    }
                }
                // Without new firmware, adapter sensors drop a trailing "FourQuadrant" entry from
                // their adapter type list; only the last entry is checked.
                if (!SupportNewFirmware && this.isAdapaterPyroOr4Q)
                {
                    if (this.Sensor is PhotoAdapter || this.Sensor is ThermoAdapter || this.Sensor is PyroAdapter)
				    {
                        if (this.Sensor.AdapterTypes[this.Sensor.AdapterTypes.Count - 1].Key.Equals("FourQuadrant"))
                        {
						    this.Sensor.AdapterTypes.RemoveAt(this.Sensor.AdapterTypes.Count - 1);
                        }
				    }
                }

	            // An initial temperature sensor poll runs here, because init is still true at this
	            // point.
	            SearchUpdatetemperatureSensor();
	            if (this.Sensor is FourQuadrant)
	            {
		            double dia = 0.0;
		            // The beam diameter read from the device is stored on the sensor and logged.
		            device.getBeamDia(2, out dia, this.Sensor.ChannelIndex);
		            (this.Sensor as FourQuadrant).Diameter = dia;
		            logger.SaveOnLogfile("4Q diameter is " + dia.ToString());	
	            }
            }

            return result;
        }

	    /// <summary>
        /// Updates measured data. A request to get a value is send to the PMWrapper.
        ///	Also the PassFailCalculator will be updated. 
        /// </summary>
        public override void UpdateMeasurements()
        {
            // Queued actions run even while disconnected, before the early return below.
            CommandLoop(); //process actioncommands in the queue

            if (!connected)
            {
                return;
            }

            // Record mode continues while the stopwatch runs and the limit is not reached. With
            // secondsForLogging = 10, a call at 9.5 s records and a call at 10.2 s does not. In
            // sample mode, recording continues while counterRecord < samplesForRecord.
            if (watchRecord.IsRunning && ((this.useSecondsForRecord && watchRecord.Elapsed.TotalSeconds < this.secondsForLogging) || (!this.useSecondsForRecord && this.counterRecord < this.samplesForRecord)))
            {
                // A pyroelectric sensor is fetched only when the READY_TO_FETCH bit is set in the
                // status register; otherwise this call records nothing.
                if (this.Sensor is Pyro)
                {
                    short register = 0;
                    device.readRegister((short)RegisterTyp.RegisterStatus, out register);
                    if ((register & OpStatusRegister.SCPI_STATUS_READY_TO_FETCH) != 0)
                    {
                        // A FETC? query is sent and its answer is read into a buffer of at most
                        // 252 characters.
                        device.writeRaw("FETC?");
                        StringBuilder sb = new StringBuilder(252);
                        uint byteLength = 0;
                        device.readRaw(sb, 252, out byteLength);
                        double timestamp = watchRecord.Elapsed.TotalMilliseconds;

                        double dVal;
                        PMDevice.GetDoubleFromStringData(sb.ToString(), out dVal);
                        PassFailCalculator.AddMeasValue(dVal);

                        string sampleLine = this.FormatData(timestamp, dVal.ToString("G5", CultureInfo.InvariantCulture));

                        // The timestamp is in milliseconds, and the seconds limit is multiplied by
                        // the 1000 stored in tempSensorConnectionToWait. For example, 10 s allows
                        // timestamps up to 10000 ms.
                        if ((this.useSecondsForRecord && timestamp <= this.secondsForLogging * PM400.tempSensorConnectionToWait) ||
                            (!this.useSecondsForRecord && this.counterRecord <= this.samplesForRecord))
                        {
                            this.helperListRecord.Append(sampleLine);
                            this.helperCounterRecord++;
                            this.counterRecord++;
                        }

                        // Aborting and re-initiating arms the device for the next pulse.
                        device.writeRaw("ABOR");
                        device.writeRaw("INIT");

                        Sensor.LastMeasurementValidValue = dVal;

                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder(252);
                    uint byteLength = 0;
                    // For all sensors other than Pyro, a single Read? query returns one value per
                    // call.
                    device.writeRaw("Read?");
                    device.readRaw(sb, 252, out byteLength);

                    double dVal;
                    PMDevice.GetDoubleFromStringData(sb.ToString(), out dVal);
                    string sValue = dVal.ToString("G5", CultureInfo.InvariantCulture);

                    Sensor.LastMeasurementValidValue = dVal;
                    PassFailCalculator.AddMeasValue(dVal);

                    string sampleLine = String.Empty;
                    double timestamp = 0.0;
                    // For four-quadrant sensors, the positions are read after an abort and then
                    // divided by 1000; for example, 1234 becomes 1.234, printed as "1.234" with
                    // N3. If the power value is NaN or infinite, both offsets are forced to NaN.
                    if (Sensor is FourQuadrant)
		            {
                        // X and Y offset position
                        device.writeRaw("ABORt");

                        double offsetX = 0.0;
                        double offsetY = 0.0;

                        device?.meas4QPositions(out offsetX, out offsetY, Sensor.ChannelIndex);

                        offsetX /= 1000.0;
                        offsetY /= 1000.0;

                        if (double.IsNaN(dVal) || double.IsInfinity(dVal))
                        {
                            offsetX = double.NaN;
                            offsetY = double.NaN;    
                        }
                        
                        timestamp = watchRecord.Elapsed.TotalMilliseconds;
                        string data = sValue + delimiterForRecord + offsetX.ToString("N3", CultureInfo.InvariantCulture)
                            + delimiterForRecord + offsetY.ToString("N3", CultureInfo.InvariantCulture);
                        sampleLine = this.FormatData(timestamp, data);

                        device.writeRaw("ABORt");
                        // Reconfiguring with measType from AquireRecord restores the measurement
                        // that reading the positions interrupted.
                        device.writeRaw("CONF:" + measType);
                    }
                    else
                    {
                        timestamp = watchRecord.Elapsed.TotalMilliseconds;
                        sampleLine = this.FormatData(timestamp, sValue);
                    }

                    // The same limit check applies as in the Pyro branch; the sample check uses
                    // <=, so the line is kept when counterRecord equals samplesForRecord.
                    if ((this.useSecondsForRecord && timestamp <= this.secondsForLogging * PM400.tempSensorConnectionToWait) ||
                        (!this.useSecondsForRecord && this.counterRecord <= this.samplesForRecord))
                    {
                        this.helperListRecord.Append(sampleLine);
                        this.helperCounterRecord++;
                        this.counterRecord++;
                    }
                }

                // Buffered lines are flushed to the record file in batches of 1000 (the same
                // constant); for example, the 1000th appended line triggers a save and resets the
                // counter.
                if (this.helperCounterRecord >= PM400.tempSensorConnectionToWait)
                {
                    base.SaveRecordData(this.helperListRecord.ToString());
                    this.helperListRecord.Clear();
                    this.helperCounterRecord = 0;
                }
            }
            else
            {
                if (!Selected && !IsLogging)
                {
                    // When the device is neither selected nor logging, the loop is slowed by a 750
                    // ms pause.
                    Thread.Sleep(750);
                }

                Sensor?.UpdateMeasurementValues();

	            SearchUpdatetemperatureSensor();
                // Each pass reads at most one user calibration set, so a full table takes
                // MaxCalibrations passes.
                if (this.useTLDriver && !this.isAdapaterPyroOr4Q)
                {
                    GetCalibrationType();
                }
            }

            // Recording stops when the time or sample limit is passed, or when IsRecording turns
            // false while the stopwatch still runs.
            if ((watchRecord.IsRunning && ((this.useSecondsForRecord && watchRecord.Elapsed.TotalSeconds > this.secondsForLogging)
                                           || (!this.useSecondsForRecord && this.counterRecord >= this.samplesForRecord))) || (watchRecord.IsRunning && !IsRecording))
            {
                //save not yet saved list if it is not empty
                if (this.helperCounterRecord >= 0)
                {
                    base.SaveRecordData(this.helperListRecord.ToString());
                }
                //set marker to stop record process (on timeout or update of frequency)
                this.helperListRecord.Clear();
                this.helperCounterRecord = 0;
                // Resetting the stopwatch stops it, so later calls take the normal, non-record
                // branch.
                watchRecord.Reset();

                //reset power unit
                if (this.Sensor is SensorWithPowerMeasurement)
                {
                    // Unit code 0 is the one AquireRecord sets for "Power", which undoes a dBm
                    // selection made for recording.
                    device.setPowerUnit(0, this.Sensor.ChannelIndex);
                }

                SaveFrequencyForRecord();

                if (this.Sensor is Photodiode)
                {
                    // Photodiodes restart in "Current", all other sensors in "Voltage";
                    // GetCalibrationType ends the same way.
                    this.Sensor.RestartMeasurement("Current");
                }
                else
                {
                    this.Sensor.RestartMeasurement("Voltage");
                }
                // The worker thread priority is set back to Normal after recording.
                this.worker.Priority = ThreadPriority.Normal;

            }

        }

        /// <summary>
        /// Updates if needed temperature sensor connection and measured value of once is available
        /// </summary>
        public virtual void SearchUpdatetemperatureSensor()
        {
            // The check runs at most once per 1000 ms, or on the very first call.
            if (watchTempSensorConnection.Elapsed.TotalMilliseconds >= PM400.tempSensorConnectionToWait || init)
            {
                device.readRegister((short)RegisterTyp.RegisterExtNtcTempSensorPlugged,out registerValue);
	            // Restarting the stopwatch right after the read measures the next interval from
	            // this read.
	            watchTempSensorConnection.Restart();
	            // A set lowest bit means a sensor is plugged. The sensor object is created only
	            // once; if its creation throws, the exception is swallowed and the next check
	            // tries again.
	            if ((registerValue & 1) > 0)
	            {
		            if (this.extTemperatureSensor == null)
		            {
			            try
			            {
				            this.extTemperatureSensor = new ExtNTCTemperatureSensor(this.Sensor);
				            this.extTemperatureSensor.initializeTemperatureSensor();

				            // The property change and reload are posted asynchronously at
				            // background priority, so the measuring thread does not wait for the
				            // UI.
				            Common.FireAsyncActionOnUI(() =>
				            {
					            this.AddExtTempProperties = true;
					            OnReload(EventArgs.Empty);
				            }, System.Windows.Threading.DispatcherPriority.Background);
			            }
			            catch { }
		            }

		            if (this.extTemperatureSensor != null)
		            {
			            double extNtcTemperatureCelsius;
			            try
			            {
				            // The Celsius value is rounded to 3 decimals, and Fahrenheit is 9·C/5
				            // + 32; for example, 25.0 °C becomes 77.0 °F.
				            device.measExtNtcTemperature(out extNtcTemperatureCelsius, this.Sensor.ChannelIndex);
				            Common.FireAsyncActionOnUI(() =>
				            {
					            this.extTemperatureSensor.ExtNtcTemperatureCelsius = Math.Round(extNtcTemperatureCelsius, 3);
					            this.extTemperatureSensor.ExtNtcTemperatureFahrenheit =
						            Math.Round(9.0 * extNtcTemperatureCelsius / 5.0 + 32.0, 3);
				            }, System.Windows.Threading.DispatcherPriority.Background);
			            }
			            catch
			            {
				            // On a failed measurement, both values are set to NaN directly on this
				            // thread.
				            extTemperatureSensor.ExtNtcTemperatureCelsius = double.NaN;
				            extTemperatureSensor.ExtNtcTemperatureFahrenheit = double.NaN;
			            }
		            }
	            }

	            // A cleared bit with an existing sensor object means it was unplugged: the object
	            // is disposed, set to null, and the UI is told to remove its properties.
	            if ((registerValue & 1) == 0 && this.extTemperatureSensor != null)
	            {
		            this.extTemperatureSensor.Dispose();
		            this.extTemperatureSensor = null;
		            Common.FireAsyncActionOnUI(() =>
		            {
			            this.RemoveExtTempProperties = true;
			            OnReload(EventArgs.Empty);
		            }, System.Windows.Threading.DispatcherPriority.Background);
	            }

                // Clearing init hands the check over to the one-second stopwatch rule.
                init = false;
            }
        }

        public void UpdateDeviceTime()
        {
            // The work is queued and runs in CommandLoop on the next UpdateMeasurements. It writes
            // the PC's local time to the device and then reads it back, which refreshes
            // DeviceDate, DeviceDateTime and DateTimeInvalid.
            this.actionQueue.Enqueue(new Action(() =>
            {
                try
                {
                    DateTime date = DateTime.Now;

                    device.setTime((short)date.Year, (short)date.Month, (short)date.Day, (short)date.Hour, (short)date.Minute, (short)date.Second);

                    GetDateTime();
                }
                catch (Exception e)
                {
                    logger.SaveOnLogfile(e.ToString());
                    this.DeviceDateTime = "";
                }
            }));
        }

        public void SetCustomName(string name)
        {
            // On older firmware the name is silently ignored; otherwise it is queued like
            // UpdateDeviceTime, and errors are only logged.
            if (this.SupportFirmwareNewerAs1_2_8)
            {
                this.actionQueue.Enqueue(new Action(() =>
                {
                    try
                    {
                        device.setDisplayName(name);
                    }
                    catch (Exception e)
                    {
                        logger.SaveOnLogfile(e.ToString());
                    }
                }));
            }
        }

        /// <summary>
        /// Reads the device clock and formats it as month, day and year, with German names when the
        /// UI culture name contains "de" and US English otherwise. If the device is 90 s behind,
        /// the difference is 1.5 minutes and DateTimeInvalid becomes true. A device clock ahead of
        /// the PC gives a negative difference and is not flagged.
        /// </summary>
        private void GetDateTime()
        {
            try
            {
                short year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
                device.getTime(out year, out month, out day, out hour, out minute, out second);

                // A value the DateTime constructor rejects, such as month 0, throws; the exception
                // is caught, DeviceDateTime is cleared and DeviceDate keeps its old value.
                System.DateTime deviceDate = new System.DateTime(year, month, day, hour, minute, second);
                if (WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.Name.ToLower().Contains("de"))
                {
                    this.DeviceDate = deviceDate.ToString("MMM dd yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("de"));
                    this.DeviceDateTime = deviceDate.ToString("MMM dd yyyy\nHH:mm:ss", System.Globalization.CultureInfo.CreateSpecificCulture("de"));
                }
                else
                {
                    this.DeviceDate = deviceDate.ToString("MMM dd yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                    this.DeviceDateTime = deviceDate.ToString("MMM dd yyyy\nHH:mm:ss", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                }

                TimeSpan difference = DateTime.Now - deviceDate;

                this.DateTimeInvalid = difference.TotalMinutes > 1;
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile(e.ToString());
                this.DeviceDateTime = "";
            }

        }

        /// <summary>
        /// Prepares recording: the device is aborted, the sensor's measurement type is mapped to a
        /// CONF suffix, and the device is configured with it. "Power" and "PowerdBm" both map to
        /// "Power" but set unit codes 0 and 1. An unmatched type leaves the previous measType in
        /// place, initially empty.
        /// </summary>
        public override void AquireRecord()
        {
            device.writeRaw("ABORt");
            if (this.Sensor.MeasurementType.Equals("Power"))
            {
                device.setPowerUnit(0, this.Sensor.ChannelIndex);
                this.measType = "Power";
            }
            else if (this.Sensor.MeasurementType.Equals("PowerdBm"))
            {
                device.setPowerUnit(1, this.Sensor.ChannelIndex);
                this.measType = "Power";
            }
            else if (this.Sensor.MeasurementType.Equals("Current"))
            {
                this.measType = "Current";
            }
            else if (this.Sensor.MeasurementType.Equals("Voltage"))
            {
                this.measType = "Voltage";
            }
            else if (this.Sensor.MeasurementType.Equals("Irradiance"))
            {
                this.measType = "PDENsity";
            }
            else if (this.Sensor.MeasurementType.Equals("Fluence"))
            {
                this.measType = "EDENsity";
            }
            else if (this.Sensor.MeasurementType.Equals("Energy"))
            {
                measType = "Energy";
            }

            device.writeRaw("CONF:" + this.measType);

            // A pyroelectric sensor is additionally re-armed with ABORt and INIT after a 10 ms
            // pause.
            if (this.Sensor is Pyro)
            {
                Thread.Sleep(10);
                device.writeRaw("ABORt");
                device.writeRaw("INIT");
            }
        }

        /// <summary>
        /// Reads one user calibration set per call, at index Count + 1. With MaxCalibrations = 3,
        /// successive calls read sets 1, 2 and 3 and then return early. Once the count reaches the
        /// maximum, CalibrationTypeReady is set.
        /// </summary>
        private void GetCalibrationType()
        {
            if (this.Sensor.CalibrationData == null || this.Sensor.CalibrationData.UserCalibrations.Count == this.Sensor.CalibrationData.MaxCalibrations)
            {
                return;
            }

            ushort index = (ushort)(this.Sensor.CalibrationData.UserCalibrations.Count + 1);

            // The running measurement is aborted and the device is given 60 ms before the
            // calibration queries.
            device.writeRaw("ABOR");
            Thread.Sleep(60);
            StringBuilder csetSerialNo = new StringBuilder(256);
            StringBuilder csetDate = new StringBuilder(256);
            ushort numPoints = 0;
            StringBuilder csetAuthor = new StringBuilder(256);
            ushort posFilter = 0;
            CultureInfo culture = new CultureInfo("en-US");

            uint readBytes = 0;

            try
            {
                bool hasValidCalSet = false;
                bool state = false;
                try
                {
                    StringBuilder csetStateAnswer = new StringBuilder(256);
                    // The set counts as active when its state answer contains "1".
                    device.writeRaw("SENSe1:CORRection:CSET" + index + ":STATe?");

                    device.readRaw(csetStateAnswer, 256, out readBytes);

                    string stateString = csetStateAnswer.ToString();

                    if (!string.IsNullOrEmpty(stateString))
                    {
                        if (stateString.Equals("1") || stateString.Contains("1"))
                        {
                            state = true;
                        }
                    }

                    // Only reached when the state query did not throw, so the set's details are
                    // read afterwards.
                    hasValidCalSet = true;
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    // When the state query fails at the interop level, the error queue is read, an
                    // empty preamble is written and the set is defined at this index, and the
                    // error queue is read again, with each step logged. The set is then treated as
                    // invalid.
                    StringBuilder systErrAnswer = new StringBuilder(256);

                    try
                    {
                        device.writeRaw("SYST:ERR?");
                        device.readRaw(systErrAnswer, 256, out readBytes);

                        logger.SaveOnLogfile("First Cal Set answer: " + systErrAnswer.ToString());
                        
                    }
                    catch (Exception e)
                    {
                        logger.SaveOnLogfile("First Cal Set Error: " + e.Message);
                    }

                    try
                    {
                        device.writeRaw("SENSe1:CORRection:CSET:PREamble \"\",\"\",\"\",1");
                        device.writeRaw("SENSe1:CORRection:CSET" + index + ":DEFine");
                    }
                    catch (Exception e)
                    {
                        logger.SaveOnLogfile("Second Cal Set Error: " + e.Message);
                    }

                    try
                    {
                        device.writeRaw("SYST:ERR?");
                        device.readRaw(systErrAnswer, 256, out readBytes);

                        logger.SaveOnLogfile("Third Cal Set answer: " + systErrAnswer.ToString());
                        
                    }
                    catch (Exception e)
                    {
                        logger.SaveOnLogfile("Third Cal Set Error: " + e.Message);
                    }

                    hasValidCalSet = false;
                }
                logger.SaveOnLogfile("Cal " + index + " state " + state);

                string convertedDate = string.Empty;
                if (hasValidCalSet)
             {
                    Thread.Sleep(50);
                   
                    // Reads the set's sensor serial number, date, number of points, author and
                    // filter position.
                    device.getPowerCalibrationPointsInformation(index, csetSerialNo, csetDate, out numPoints, csetAuthor,
                        out posFilter, this.Sensor.ChannelIndex);

                    logger.SaveOnLogfile(this.SerialNumber + " : Cal " + index + " : " +
                                         csetSerialNo.ToString() + " : has points " + numPoints + " : " +
                                         csetAuthor.ToString() + " : " + posFilter.ToString());

                    string fromDate = csetDate.ToString();
                    convertedDate = fromDate;
                    try
                    {
                        DateTime dt;
                        // A parsable date is rewritten as dd-MMM-yyyy with US English month names;
                        // an unparsable one is kept as read.
                        if (!string.IsNullOrEmpty(fromDate) && DateTime.TryParse(csetDate.ToString(), out dt))
                        {
	                        convertedDate = dt.ToString("dd-MMM-yyyy", culture);
                        }
                    }
                    catch
                    {
                    }

                    SensorCal cal = new SensorCal
                    {
                        Serialnumber = csetSerialNo.ToString(),
                        Author = csetAuthor.ToString(),
                        Date = convertedDate,
                        State = state,
                        FilterPosition = posFilter,
                        Index = index,
                        SupportPoints = numPoints
                    };

                    // The correction table gets one extra point on each side, 10 beyond the
                    // sensor's wavelength bounds, repeating the first and last factors. For
                    // example, 3 points with bounds 400 to 1100 give 5 entries, starting at 390
                    // and ending at 1110.
                    if (numPoints > 0)
                    {
                        double[] wavelengths = new double[numPoints];
                        double[] corrvalues = new double[numPoints];
                        device.getPowerCalibrationPoints(index, numPoints, wavelengths, corrvalues, this.Sensor.ChannelIndex);
                        cal.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(this.Sensor.Wavelength.LowerBound - 10, corrvalues[0], string.Empty, string.Empty));
                        for (int i = 0; i < numPoints; i++)
                        {
                            cal.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(wavelengths[i], corrvalues[i], string.Empty, string.Empty));
                        }
                        cal.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(this.Sensor.Wavelength.UpperBound + 10, corrvalues[numPoints - 1], string.Empty, string.Empty));

                        Thread.Sleep(50);
                        
                    }
                    Common.FireActionOnUI(() =>
                    {
                        // A set that is active and has a serial number becomes the user
                        // calibration of each calibration object whose filter position matches,
                        // provided the sensor's serial number also matches. The factory PM and
                        // sensor strings are then cleared.
                        if (!string.IsNullOrEmpty(csetSerialNo.ToString()) & state)
                        {
                            this.logger.SaveOnLogfile(this.SerialNumber + " :" + csetSerialNo.ToString() +
                                                      " : Position filter from user calibration is " + posFilter);
                            if (this.Sensor.SerialNumber.Equals(csetSerialNo.ToString()) &&
                                posFilter == this.Sensor.CalibrationData.FilterPosition)
                            {
                                this.Sensor.CalibrationData.CalibrationType = UserCalibration.TypeUser;
                                this.Sensor.CalibrationData.CustomCalibration = convertedDate;
	                            this.Sensor.CalibrationData.CustomCalibrationInvalid =
		                            PMDevice.IsCustomCalibrationOlder(convertedDate,
			                            this.Sensor.CalibrationData.SensorCalibration);
                                this.Sensor.CalibrationData.PMCalibration = string.Empty;
                                this.Sensor.CalibrationData.SensorCalibration = string.Empty;
                            }
                            if (this.Sensor.SerialNumber.Equals(csetSerialNo.ToString()) &&
                                this.Sensor.CalibrationDataSC13 != null &&
                                posFilter == this.Sensor.CalibrationDataSC13.FilterPosition)
                            {
                                this.Sensor.CalibrationDataSC13.CalibrationType = UserCalibration.TypeUser;
                                this.Sensor.CalibrationDataSC13.CustomCalibration = convertedDate;
	                            this.Sensor.CalibrationDataSC13.CustomCalibrationInvalid =
		                            PMDevice.IsCustomCalibrationOlder(convertedDate,
			                            this.Sensor.CalibrationData.SensorCalibration);
	                            this.Sensor.CalibrationDataSC13.PMCalibration = string.Empty;
                                this.Sensor.CalibrationDataSC13.SensorCalibration = string.Empty;
                            }
                        }

                        // The set is added to both lists whether or not it matched, so the next
                        // call moves on to the next index.
                        this.Sensor.CalibrationData.UserCalibrations.Add(cal);
                        if (this.Sensor.CalibrationDataSC13 != null)
                        {
                            this.Sensor.CalibrationDataSC13.UserCalibrations.Add(cal);
                        }
                        if (this.Sensor.CalibrationData.UserCalibrations.Count == this.Sensor.CalibrationData.MaxCalibrations)
                        {
                            this.Sensor.CalibrationData.CalibrationTypeReady = true;
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                else
                {
		            // An invalid set is still added as an empty entry, so the index advances
		            // instead of being read again.
		            logger.SaveOnLogfile(this.SerialNumber + " : Cal " + index + " has no valid user calibration.");
		            SensorCal cal = new SensorCal
		            {
			            Serialnumber = string.Empty,
			            Author = string.Empty,
			            Date = convertedDate,
			            State = state,
			            FilterPosition = posFilter,
			            Index = index,
			            SupportPoints = numPoints
		            };

		            Common.FireActionOnUI(() =>
		            {
			            this.Sensor.CalibrationData.UserCalibrations.Add(cal);
			            if (this.Sensor.CalibrationDataSC13 != null)
			            {
				            this.Sensor.CalibrationDataSC13.UserCalibrations.Add(cal);
			            }
			            if (this.Sensor.CalibrationData.UserCalibrations.Count == this.Sensor.CalibrationData.MaxCalibrations)
			            {
				            this.Sensor.CalibrationData.CalibrationTypeReady = true;
			            }
		            }, System.Windows.Threading.DispatcherPriority.Normal);
                }

            }
            catch (Exception e)
            {
                // Other exceptions add no entry, so the same index is tried again on the next
                // pass.
                logger.SaveOnLogfile(this.SerialNumber + ": Error getting calibration data index " + index + " : " + e.ToString());
            }
            StringBuilder systErrCheck = new StringBuilder(256);
            // The error queue is read after the queries, and the measurement is then restarted.
            device.writeRaw("SYST:ERR?");
            Thread.Sleep(30);
            device.readRaw(systErrCheck, 256, out readBytes);
            Thread.Sleep(30);

            if (this.Sensor is Photodiode)
            {
                this.Sensor.RestartMeasurement("Current");
            }
            else
            {
                this.Sensor.RestartMeasurement("Voltage");
            }

            Thread.Sleep(30);
        }

        /// <summary>
        /// Reports user calibration support when the value-4 bit of the register is set; a failed
        /// register read yields false.
        /// </summary>
        private bool CanGetUserCalibration()
        {
            short registerValue = 0;
            try
            {
                device.readRegister((short)RegisterTyp.RegisterExtNtcTempSensorPlugged, out registerValue);

                logger.SaveOnLogfile(this.SerialNumber + " : Can use user calibration : " + registerValue);
                if ((registerValue & 4) > 0)
                {
                    return true;
                }
            }
            catch
            {
                //do nothing
            }
            return false;
        }
    }
}
