/*
 * Simulates a PM400 powermeter that has no hardware behind it. Initialize fills in fixed identity
 * values and builds a virtual sensor, picked from keywords in the resource name. That sensor
 * becomes the only sensor on channel 1, and then the data update starts. UpdateWorkerThread loops
 * while the connected flag is set: it checks settings, then calls UpdateMeasurements, which either
 * appends formatted samples to the record buffer or just refreshes the sensor's live values. When
 * the loop ends, the device is closed and the logger and device references are dropped, so nothing
 * may use them after the worker exits.
 */
namespace Powermeter
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Prism.Logging;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.TLPMX_32.Interop;

    /// <summary>
    /// Class that inherits from PM400 and represents a simulated powermeter that uses a virtual sensor and are not connected to a real device.
    /// </summary>
    [DeviceAttribute(
        Name = "0xV8075&Virtual PM400",
        IsVirtual = true,
        VirtualInformation = "PM400;Sensor;false;Photodiode;Thermopile;Pyro;4Q Thermal;Ext. NTC")]
    public class VirtualPM400 : PM400
    {
        #region Private Fields
        /// <summary>
        /// UpdateMeasurements uses this as the number of buffered record rows after which the
        /// buffer is written out. For example, the 1000th buffered row triggers SaveRecordData,
        /// clears the buffer and resets the helper counter.
        /// </summary>
        private const int tempSensorConnectionToWait = 1000;
        /// <summary>
        /// AquireRecord sets this to the recording keyword mapped from the sensor's measurement
        /// type; it stays empty until that method runs.
        /// </summary>
        private string measType = string.Empty;
        /// <summary>
        /// Set during Initialize when the resource name contains "Ext. NTC"; while not recording,
        /// it gates the call to SearchUpdatetemperatureSensor in UpdateMeasurements.
        /// </summary>
        private bool hasTempSensor = false;
        /// <summary>
        /// Created near the end of a successful Initialize, so it is null before that and after a
        /// failed sensor initialization.
        /// </summary>
        private Random tempRandom;
        #endregion

        #region constructors
        /// <summary>
        /// Creates an instance of VirtualPM400 with a given logger.
        /// </summary>
        /// <param name="logger">The logger used for feedback purposes.</param>
        public VirtualPM400(Thorlabs.PMGUI.BaseDevice.IMessenger logger) : base(logger)
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Initialize the device.
        /// </summary>
        /// <param name="resrcName">The resource name of the device.</param>
        /// <returns>True, if device could be initialized.</returns>
        public override Tuple<bool, string> Initialize(string resrcName)
        {
            // The name and serial number are constants because no hardware is queried;
            // UniqueIdentifier and the log lines below are built from these values.
            this.Name = "Virtual PM400";
            this.ResourceName = resrcName;

            // get serial number
            this.SerialNumber = "virtual02";

            // get firmware
            Common.FireActionOnUI(new Action(() =>
            {
                // The firmware string is assigned through the UI dispatcher helper at Normal
                // priority rather than directly on the calling thread.
                this.Firmware = "0.0.0.0";
            }), DispatcherPriority.Normal);

            // get calibration date and state
            string dateInfo = "Oct-12-1999";
            // The fixed date string has no "Calibrated:" prefix, so the else branch stores it
            // unchanged. A string of the form "Calibrated: X" would instead have the prefix
            // replaced by a space and then be trimmed to "X".
            if (dateInfo.Contains("Calibrated:"))
            {
                this.Calibrated = dateInfo.Replace("Calibrated:", " ").Trim();
            }
            else
            {
                this.Calibrated = dateInfo;
            }

            // Depends on Calibrated, so it must run after the branch above has set that value.
            this.NeedsCalibration = IsNewCalibrationNecessary(this.Calibrated);

            // set properties in order
            this.UseBattery = false;
            this.IsSerialDevice = false;

            // initialize
            if (!this.InitializeSensor(1))
            {
                // The failure text is the serial number plus ";NoSensorConnected", giving
                // "virtual02;NoSensorConnected". In that case connected stays false and the data
                // update is never started.
                return new Tuple<bool, string>(false, this.SerialNumber + ";" + "NoSensorConnected");
            }

            // Set only after a sensor exists. UpdateWorkerThread loops on this flag, and clearing
            // it anywhere ends the loop and closes the device.
            this.connected = true;

            // search for temperature sensor
            if (resrcName.Contains("Ext. NTC"))
            {
                // This check is case-sensitive on the original resource name, whereas InitSensor
                // lowercases the name before matching.
                this.hasTempSensor = true;
            }

            // Has to follow InitializeSensor, because the identifier and settings below read
            // Sensor.SType and Sensor.SerialNumber.
            this.MakeValidCustomName();

            // For a non-adapter photodiode this concatenates "virtual02" + "Photodiode" + "SC2000"
            // into "virtual02PhotodiodeSC2000". The same value is then copied into the settings
            // object together with the custom name.
            this.UniqueIdentifier = this.SerialNumber + this.Sensor.SType + this.Sensor.SerialNumber;
            (this.Settings as PowermeterSettings).UniqueIdentifier = this.UniqueIdentifier;
            (this.Settings as PowermeterSettings).CustomName = this.CustomName;

            // feedback
            this.logger.SaveOnLogfile("Device initialized: " + this.UniqueIdentifier);
            this.logger.SaveOnLogfile("serial number: " + this.SerialNumber);
            this.logger.SaveOnLogfile("Firmware: " + this.Firmware);

            // Open (Auto init)
            this.NeedsUSBDriver = false;
            // Mirrors NeedsUSBDriver, so both flags end up false for the virtual device.
            this.IsNIVisa = this.NeedsUSBDriver;

            // Created before the data update starts, so the generator exists by the time update
            // code runs.
            this.tempRandom = new Random();
            // Called last, once the sensor, the connected flag and the identifiers are all in
            // place.
            this.InitializeDataUpdate();
            return new Tuple<bool, string>(true, string.Empty);
        }

        /// <summary>
        /// Initialize the sensor inside the powermeter.
        /// </summary>
        /// <param name="channel">The channel used to read values.</param>
        /// <returns>A boolean corresponding to the status of the initialization.</returns>
        public override bool InitializeSensor(ushort channel = 1)
        {
            // When InitSensor finds no matching keyword or fails to build the sensor, this returns
            // early and leaves SensorList, SensorCH1 and the calibration objects untouched.
            if (!this.InitSensor(this.ResourceName))
            {
                return false;
            }
            // Listed as channel 1's sensor, as PMDevice's InitializeSensor and InitializeAllSensors list a real one.
            this.SensorList.Clear();
            // Clearing the list first ensures the virtual sensor is the only entry, even if
            // initialization runs again.
            this.SensorList.Add(this.Sensor);
            this.SensorCH1 = this.Sensor;

            // A sensor whose name contains "S13" gets two calibration objects, one with and one
            // without a filter. Every other sensor gets a single UserCalibration. All of them are
            // bound to the same channel.
            if (!string.IsNullOrEmpty(this.Sensor.Name) && this.Sensor.Name.Contains("S13"))
            {
                this.Sensor.CalibrationData = new UserCalibrationWithoutFilter(this, this.device, channel, this.logger);
                this.Sensor.CalibrationDataSC13 = new UserCalibrationWithFilter(this, this.device, channel, this.logger);
            }
            else
            {
                this.Sensor.CalibrationData = new UserCalibration(this, this.device, channel, this.logger);
            }

            // Both calibration types are cleared; the filter variant is touched only when it was
            // created above, because it is null otherwise.
            this.Sensor.CalibrationData.CalibrationType = string.Empty;
            if (this.Sensor.CalibrationDataSC13 != null)
            {
                this.Sensor.CalibrationDataSC13.CalibrationType = string.Empty;
            }

            // The override in this class has an empty body, so the call has no effect here.
            this.SearchUpdatetemperatureSensor();

            // Only the non-adapter 4Q sensor gets the fixed diameter, and it is logged as "4Q
            // diameter is 1.5".
            if (this.Sensor is Virtual4Q)
            {
                double diameterExtUsb = 1.5;
                (this.Sensor as Virtual4Q).Diameter = diameterExtUsb;
                this.logger.SaveOnLogfile("4Q diameter is " + diameterExtUsb.ToString());
            }

            return true;
        }

        /// <summary>
        /// Gets the calibrated wavelength range for the sensor.
        /// </summary>
        /// <param name="rsrcName">To get which sensor is connected, for divergence.</param>
        /// <returns>A bool value representing the status.</returns>
        private bool InitSensor(string rsrcName)
        {
            // Lowercasing makes the keyword checks case-insensitive, and their order decides the
            // sensor type. For example, "…;4Q Thermal" contains both "therm" and "4q", so the
            // thermopile branch excludes it and it falls through to the 4Q branch. A name
            // containing both "photo" and "pyro" always becomes a photodiode.
            string rsrcNameTemp = rsrcName.ToLower();

            // Calibrated wavelength range
            double wavelengthMin = 0.0;
            double wavelengthMax = 0.0;

            // actual sensor type
            string actSensorType = "none";

            if (rsrcNameTemp.Contains("photo"))
            {
                try
                {
                    // An "adapt" keyword selects the adapter variant, which reads its two
                    // responsivity limits from the device. Without it, a virtual sensor with a
                    // fixed 400 to 1900 range is built.
                    if (rsrcNameTemp.Contains("adapt"))
                    {
                        this.Sensor = new PhotoAdapter(this, this.device, 1, this.logger)
                        {
                            IsAdapter = true,
                            SType = "PhotoAdapter",
                        };

                        this.Sensor.SensorType = SensorType.PhotodiodeAdapter;

                        this.device.getPhotodiodeResponsivity(1, out wavelengthMin, 1);
                        this.device.getPhotodiodeResponsivity(2, out wavelengthMax, 1);
                        this.SensorName = "Photodiode Adapter";

                        // The minimum is raised to at least 0.001 before both limits are scaled by
                        // 1000. For example, device values 0.0005 and 0.25 become 1 and 250,
                        // giving "1 - 250 mA/W".
                        wavelengthMin = wavelengthMin < 0.001 ? 0.001 : wavelengthMin;
                        wavelengthMin *= 1000;
                        wavelengthMax *= 1000;
                        (this.Sensor as PhotoAdapter).PhotodiodeResponsivityRange = wavelengthMin.ToString("0") + " - " + wavelengthMax.ToString("0") + " mA/W";
                    }
                    else
                    {
                        // The virtual photodiode is built with channel 1 and hands its base class
                        // no device object.
                        this.Sensor = new VirtualPhotoWithFilterState(this, 1, this.logger);

                        this.Sensor.SensorType = SensorType.Photodiode;
                        this.Sensor.ChannelIndex = 1;

                        actSensorType = "Photodiode";
                        // These fixed limits become the sensor's "400 - 1900 nm" wavelength range
                        // in the non-adapter block below.
                        wavelengthMin = 400;
                        wavelengthMax = 1900;
                    }
                }
                catch (System.Exception exception)
                {
                    // Any exception raised while constructing the sensor or reading responsivities
                    // is logged, and the sensor counts as not connected.
                    this.logger.SaveOnLogfile("Error on creating sensor object : " + exception.Message);
                    return false;
                }
            }
            else if (rsrcNameTemp.Contains("therm") && !rsrcNameTemp.Contains("4q"))
            {
                try
                {
                    if (rsrcNameTemp.Contains("adapt"))
                    {
                        this.Sensor = new ThermoAdapter(this, this.device, 1, this.logger)
                        {
                            IsAdapter = true,
                            SType = "ThermoAdapater",
                        };

                        this.Sensor.SensorType = SensorType.ThermopileAdapter;

                        this.Sensor.ChannelIndex = 1;
                        this.device.getThermopileResponsivity(1, out wavelengthMin, 1);
                        this.device.getThermopileResponsivity(2, out wavelengthMax, 1);
                        this.SensorName = "Thermopile Adapter";

                        // Uses the same clamp-and-scale rule as the photodiode adapter, here with
                        // a "mV/W" suffix.
                        wavelengthMin = wavelengthMin < 0.001 ? 0.001 : wavelengthMin;
                        wavelengthMin *= 1000;
                        wavelengthMax *= 1000;
                        (this.Sensor as ThermoAdapter).ThermopileResponsivityRange = wavelengthMin.ToString("0") + " - " + wavelengthMax.ToString("0") + " mV/W";
                    }
                    else
                    {
                        // The virtual thermopile needs only the powermeter and logger; its channel
                        // index is set right after construction.
                        this.Sensor = new VirtualThermWithAcTau(this, this.logger);

                        this.Sensor.SensorType = SensorType.Thermopile;
                        this.Sensor.ChannelIndex = 1;
                        actSensorType = "Thermopile";
                        wavelengthMin = 400;
                        wavelengthMax = 1900;
                    }
                }
                catch (System.Exception exception)
                {
                    this.logger.SaveOnLogfile("Error on creating sensor object : " + exception.Message);
                    return false;
                }
            }
            else if (rsrcNameTemp.Contains("pyro"))
            {
                try
                {
                    if (rsrcNameTemp.Contains("adapt"))
                    {
                        this.Sensor = new PyroAdapter(this, this.device, 1, this.logger)
                        {
                            IsAdapter = true,
                            SType = "PyroAdapter",
                        };

                        this.Sensor.SensorType = SensorType.PyrosensorAdapter;

                        this.Sensor.ChannelIndex = 1;
                        this.device.getPyrosensorResponsivity(1, out wavelengthMin, 1);
                        this.device.getPyrosensorResponsivity(2, out wavelengthMax, 1);
                        this.SensorName = "Pyro Sensor Adapter";

                        // Uses the same clamp-and-scale rule as the other adapters, producing a
                        // range in "mV/J".
                        wavelengthMin = wavelengthMin < 0.001 ? 0.001 : wavelengthMin;
                        wavelengthMin *= 1000;
                        wavelengthMax *= 1000;
                        (this.Sensor as PyroAdapter).PyrosensorResponsivityRange = wavelengthMin.ToString("0") + " - " + wavelengthMax.ToString("0") + " mV/J";
                    }
                    else
                    {
                        this.Sensor = new VirtualPyro(this, this.logger);

                        this.Sensor.SensorType = SensorType.Pyrosensor;
                        this.Sensor.ChannelIndex = 1;
                        actSensorType = "Pyro Sensor";
                        wavelengthMin = 400;
                        wavelengthMax = 1900;
                    }
                }
                catch (System.Exception exception)
                {
                    this.logger.SaveOnLogfile("Error on creating sensor object : " + exception.Message);
                    return false;
                }
            }
            else if (rsrcNameTemp.Contains("4q"))
            {
                try
                {
                    if (rsrcNameTemp.Contains("adapt"))
                    {
                        // The 4Q adapter reads thermopile responsivities before it is constructed,
                        // and reports the result in "mV/W" like the thermopile adapter.
                        this.device.getThermopileResponsivity(1, out wavelengthMin, 1);
                        this.device.getThermopileResponsivity(2, out wavelengthMax, 1);

                        wavelengthMin = wavelengthMin < 0.001 ? 0.001 : wavelengthMin;
                        wavelengthMin *= 1000;
                        wavelengthMax *= 1000;

                        this.Sensor = new FourQuadrantAdapter(this, this.device, 1, this.logger)
                        {
                            IsAdapter = true,
                            SType = "4QAdapter",
                        };

                        this.Sensor.SensorType = SensorType.FourQuadrantAdapter;

                        this.Sensor.ChannelIndex = 1;
                        this.SensorName = "Thermal 4Q Adapter";
                        (this.Sensor as FourQuadrantAdapter).ThermopileResponsivityRange = wavelengthMin.ToString("0") + " - " + wavelengthMax.ToString("0") + " mV/W";
                    }
                    else
                    {
                        // Making this a Virtual4Q is what triggers the fixed diameter in
                        // InitializeSensor and the three-column record rows in UpdateMeasurements.
                        this.Sensor = new Virtual4Q(this, this.logger);
                        this.Sensor.SensorType = SensorType.FourQuadrant;
                        this.Sensor.ChannelIndex = 1;
                        actSensorType = "Thermal 4Q";
                        wavelengthMin = 400;
                        wavelengthMax = 1900;
                    }
                }
                catch (System.Exception exception)
                {
                    this.logger.SaveOnLogfile("Error on creating sensor object : " + exception.Message);
                    return false;
                }
            }
            else
            {
                // With no recognised keyword no sensor is created, and Initialize reports
                // "NoSensorConnected".
                return false;
            }

            // if sensor is an adapter then we set this values in the init
            if (!this.Sensor.IsAdapter)
            {
                // For non-adapters, the device-level name and range are cleared and a fixed
                // identity is put on the sensor. Adapters keep the SensorName and responsivity
                // range set in their branch.
                this.SensorName = string.Empty;
                this.WavelengthRange = string.Empty;

                this.Sensor.Name = "ThorSensor";
                this.Sensor.SerialNumber = "SC2000";
                this.Sensor.Calibration = "None";

                // Evaluated after Calibration is set to "None", so it judges that fixed value.
                this.Sensor.NeedsCalibration = IsNewCalibrationNecessary(this.Sensor.Calibration);

                this.Sensor.SType = actSensorType; // Either Photodiode or Thermopile or Pyro or 4Q or "none"

                this.Sensor.WavelengthRange = wavelengthMin.ToString("0") + " - " + wavelengthMax.ToString("0") + " nm";
            }

            // load calibration data of sensor and set the values
            this.Sensor.updateSettings(true);
            // Settings are loaded before the wavelength source is updated, so the latter works on
            // freshly loaded values.
            this.Sensor.UpdateWavelengthSource();
            return true;
        }

        /// <summary>
        /// Contains the main loop of PMDevices abstraction.
        /// </summary>
        public override void UpdateWorkerThread()
        {
            // The loop runs until connected is cleared, either by the exception handler below or
            // by code called from inside the loop.
            while (this.connected)
            {
                try
                {
                    // Settings are checked before measuring. The connected check in between means
                    // a disconnect found here skips the measurement and exits without another
                    // pause.
                    this.CheckDeviceSettings();

                    if (!this.connected)
                    {
                        break;
                    }

                    this.UpdateMeasurements();
                }
                catch (System.Exception exception)
                {
                    // Any exception is logged with its message, help link, source and stack trace.
                    // It then ends the loop by clearing connected, after a short 100 ms pause.
                    this.logger.SaveOnLogfile(this.SerialNumber + " : Exception on update values:" + exception.Message + "\n Help : " + exception.HelpLink + "\n Source of Error : " + exception.Source + "\n" + exception.StackTrace);
                    this.connected = false;
                    Thread.Sleep(100);
                }

                // A 15 ms pause between passes throttles the loop; unselected devices wait a
                // further 750 ms inside UpdateMeasurements.
                Thread.Sleep(15);
            }

            try
            {
                // Errors while closing or disposing the temperature sensor are swallowed, so the
                // status bar message and log line below still run.
                this.Close();

                if (this.extTemperatureSensor != null)
                {
                    this.extTemperatureSensor.Dispose();
                    this.extTemperatureSensor = null;
                }
            }
            catch
            {
            }

            try
            {
                this.logger.DisplayOnStatusBar("DeviceClosed", Category.Info, this.SerialNumber);
                this.logger.SaveOnLogfile("Device closed: " + this.SerialNumber);
            }
            catch (System.Exception exception)
            {
                this.logger.SaveOnLogfile("Exception on close device: " + this.SerialNumber + " - " + exception.Message);
            }

            // The references are released last, because the lines above still log through logger;
            // after this the instance can no longer log.
            this.logger = null;
            this.device = null;
        }

        /// <summary>
        /// Updates the measurements from the virtual sensor and stores it in a buffer.
        /// </summary>
        public override void UpdateMeasurements()
        {
            this.CommandLoop();

            // check if we are still connected, because maybe the device has been disconnected in the commandloop.
            if (!this.connected)
            {
                return;
            }

            // Records one sample while the stopwatch runs and the limit is not yet reached. The
            // limit is either elapsed seconds below secondsForLogging or counterRecord below
            // samplesForRecord. For example, with samplesForRecord 100, counts 0 to 99 are
            // recorded and count 100 falls to the else branch.
            if (this.watchRecord.IsRunning && ((this.useSecondsForRecord && (this.watchRecord.Elapsed.TotalSeconds < this.secondsForLogging)) || (!this.useSecondsForRecord && (this.counterRecord < this.samplesForRecord))))
            {
                // In place of the device's "Read?", the virtual sensor simulates a new reading, which
                // is converted to the recorded measurement type as PMDevice does for a raw reading.
                this.Sensor.UpdateMeasurementValues();
                double powerValue = this.GetSelectedRecordMeasurement(this.Sensor.LastMeasurementValidValue);
                string outputPower = powerValue.ToString("G5", CultureInfo.InvariantCulture);

                // The pass/fail calculator receives the converted value, and the sensor's last
                // valid value is then overwritten with it.
                this.PassFailCalculator.AddMeasValue(powerValue);
                this.Sensor.LastMeasurementValidValue = powerValue;
                string dataFormatted = string.Empty;

                // A 4Q row has three fields joined by delimiterForRecord: the power in "G5" format
                // and x and y in "N3" format. With x and y at 0 and a comma delimiter, a row looks
                // like "1.2345E-05,0.000,0.000". A NaN or infinite power turns x and y into NaN.
                if (this.Sensor is Virtual4Q)
                {
                    double x = 0.0;
                    double y = 0.0;

                    x = x / 1000.0;
                    y = y / 1000.0;

                    if (double.IsNaN(powerValue) || double.IsInfinity(powerValue))
                    {
                        x = double.NaN;
                        y = double.NaN;
                    }

                    // The timestamp is the recording stopwatch's elapsed time in milliseconds and
                    // is handed to FormatData together with the data string.
                    double timestamp = this.watchRecord.Elapsed.TotalMilliseconds;
                    string data = outputPower + this.delimiterForRecord + x.ToString("N3", CultureInfo.InvariantCulture) + this.delimiterForRecord + y.ToString("N3", CultureInfo.InvariantCulture);
                    dataFormatted = this.FormatData(timestamp, data);
                }
                else
                {
                    double timestamp = this.watchRecord.Elapsed.TotalMilliseconds;
                    dataFormatted = this.FormatData(timestamp, outputPower);
                }

                // helperCounterRecord counts rows since the last write-out; counterRecord counts
                // every row of this recording and is compared with samplesForRecord.
                this.helperListRecord.Append(dataFormatted);
                this.helperCounterRecord++;

                this.counterRecord++;
                // Writes the buffer out every 1000 rows, so memory stays bounded during long
                // recordings.
                if (this.helperCounterRecord >= tempSensorConnectionToWait)
                {
                    this.SaveRecordData(this.helperListRecord.ToString());
                    this.helperListRecord.Clear();
                    this.helperCounterRecord = 0;
                }
            }
            else
            {
                // An unselected device sleeps 3 × 250 = 750 ms on each pass, which cuts its
                // refresh rate well below the selected device's.
                if (!this.Selected)
                {
                    // ugly but works
                    Thread.Sleep(3 * 250);
                }

                // Outside recording the sensor is refreshed but no row is buffered.
                this.Sensor.UpdateMeasurementValues();

                // Runs only when Initialize found "Ext. NTC" in the resource name.
                if (this.hasTempSensor)
                {
                    this.SearchUpdatetemperatureSensor();
                }
            }

            // Recording ends when the time or sample limit has passed, or when the stopwatch is
            // still running but IsRecording has been turned off.
            if (this.watchRecord.IsRunning && ((this.useSecondsForRecord && (this.watchRecord.Elapsed.TotalSeconds > this.secondsForLogging)) || (!this.useSecondsForRecord && (this.counterRecord >= this.samplesForRecord))) || (this.watchRecord.IsRunning && !this.IsRecording))
            {
                // The write-out and stopwatch reset are queued on actionQueue instead of running
                // inline.
                this.actionQueue.Enqueue(new Action(() =>
                {
                    if (this.helperCounterRecord >= 0)
                    {
                        this.SaveRecordData(this.helperListRecord.ToString());
                    }

                    this.helperListRecord.Clear();
                    this.helperCounterRecord = 0;
                    // Stop followed by Reset clears the elapsed time, so the next recording's
                    // timestamps start again from zero.
                    this.watchRecord.Stop();
                    this.watchRecord.Reset();
                }));
            }
        }

        /// <summary>
        /// Sees if a temperature sensor is connected and if we are able to fetch which sensor it is and does the related update when found.
        /// </summary>
        public override void SearchUpdatetemperatureSensor()
        {
        }

        /// <summary>
        /// Starts aquiring measurement data.
        /// </summary>
        public override void AquireRecord()
        {
            // The abort command is sent only when a device object exists; with no device the
            // null-conditional skips it.
            this.device?.writeRaw("ABORt");

            // Maps the sensor's measurement type to a recording keyword. "PowerdBm" also maps to
            // "Power", "Irradiance" to "PDENsity" and "Fluence" to "EDENsity". Any other type
            // leaves the previous value in place.
            if (this.Sensor.MeasurementType.Equals("Power"))
            {
                this.measType = "Power";
            }
            else if (this.Sensor.MeasurementType.Equals("PowerdBm"))
            {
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
                this.measType = "Energy";
            }
        }
        #endregion
    }
}
