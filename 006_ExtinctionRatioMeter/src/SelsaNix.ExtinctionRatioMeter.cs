namespace ExtinctionRatioMeter
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Media;
    using Thorlabs.ERM200_32.Interop;

    using Thorlabs.PMGUI.BaseDevice;
    using WPFLocalizeExtension.Engine;

    /// <summary>
    /// Attribute values are read by the host to register the device: the "8032" base key and the
    /// three unit strings, each written as "unit;measurement", describe what the device reports.
    /// </summary>
    [Device(Name = "0x8032&ERM200")]
    [DeviceInfo(BaseKeys = new string[] { "8032" }, DeviceClass = "Extinction Ratio Meter", HasSensor = false, ValidTypes = new Type[] { }, SupportedUnits = new[] { "dBm;Power", "dB;ER", "°;Phi" }, Region = "DevicesTabERMRegion")]
    public class ERM200 : RecordData, IBaseDevice
    {
        #region "Constants"

        /// <summary>The maximum resource splitted.</summary>
        private const int MaxResourceSplitted = 5;

        #endregion

        #region "Fields"

        /// <summary>The logger.</summary>
        protected volatile IMessenger logger;

        /// <summary>The device.</summary>
        private TLERM200 device;

        /// <summary>The worker thread</summary>
        protected Thread worker;

        /// <summary>Monitors the performance for measuring the time</summary>
        protected Stopwatch presicionTimer = new Stopwatch();

        /// <summary>Stopwatch for restart timer</summary>
        protected DateTime startTimer;

        /// <summary>Wavelength in nm.</summary>
        private LimitedDouble wavelength;

        // Default range 1..100 applies only until updateAveraging replaces it with the range
        // reported by the instrument.
        private LimitedDouble averaging = new LimitedDouble() { LowerBound = 1, Value = 1, UpperBound = 100 };

        /// <summary>Unit of power.</summary>
        private string powerUnit = "dBm";

        // Backing field for CustomName; its setter mirrors every change into the ERMSettings
        // object.
        private string customName;

        /// <summary>
        /// Indicates if calibration check for the device could not be done and no calibration status is available.
        /// </summary>
        private bool needsCalibration;
        // Not read or written anywhere in this class.
        public bool DisplayMode { get; set; }

        /// <summary>
        /// Gets or sets the helper list for performance measurements.
        /// </summary>
        public List<Tuple<DateTime, double>> LastMeassurementsHelperList { get; set; }

        #endregion

        #region "UI Binding Properties"

        /// <summary>Gets or sets the name.</summary>
        ///
        /// <value>The name.</value>
        [Settings(Name = "Name", Index = 0, ControlType = "Label", PropertyType = typeof(string),
            ClassType = typeof(ERM200), MethodToCall = "", Binding = "Name", Node = "Extinction Ratio Meter", Unit = "")]
        public string Name { get; set; }

        /// <summary>Gets or sets the wavelength.</summary>
        ///
        /// <value>The wavelength.</value>
        [Settings(Name = "Wavelength", Index = 2, ControlType = "SpecialControl", PropertyType = typeof(LimitedDouble),
            MethodToCall = "SetWavelength", Unit = "nm", Mask = "-nnnnnn",  Node = "Device", Source = "Wavelengths", Binding = "Wavelength" , EnableDisabling = true)]
        public LimitedDouble Wavelength
        {
            // Returns the shared instance, so code that edits Value on it changes the device's
            // wavelength object directly.
            get { return this.wavelength; }
            set
            {
                // The whole object is replaced rather than copied field by field, so a bound view
                // sees a new instance and the change notification.
                this.wavelength = value;
                this.RaisePropertyChanged(nameof(Wavelength));
            }
        }

        /// <summary>Gets or sets the averaging.</summary>
        ///
        /// <value>The averaging.</value>
        [Settings(Name = "Averaging", Index = 3, ControlType = "NumericInput", Mask = "nnnnn", Node = "Device", MethodToCall = "SetAveraging", Binding = "Averaging", Saved = true)]
        public LimitedDouble Averaging
        {
            // Returns the shared instance; the setter copies fields into it instead of replacing
            // it, so references taken earlier stay valid.
            get { return this.averaging; }
            set
            {
                // Value is copied before the bounds, so for a moment the value can sit outside the
                // old range.
                this.averaging.Value = value.Value;
                this.averaging.LowerBound = value.LowerBound;
                // No change notification is raised here; bindings see the new numbers only if
                // LimitedDouble notifies on its own properties.
                this.averaging.UpperBound = value.UpperBound;
            }
        }

        /// <summary>Gets or sets the power unit.</summary>
        ///
        /// <value>The power unit.</value>
        [Settings(Name = "Parameter", Index = 1, ControlType = "ComboBox",  Node = "Device", MethodToCall = "ChangePowerUnit", Source = "PowerUnits", DisplayPath = "", Binding = "PowerUnit", Saved = true)]
        public string PowerUnit
        {
            get { return this.powerUnit; }
            set
            {
                // A null assignment from the view, for example while its item source is empty, is
                // ignored and keeps the previous unit.
                if (value == null)
                {
                    return;
                }

                // Assigning the same unit again raises no PropertyChanged, which avoids a
                // redundant refresh.
                if (value != null && value.Equals(this.powerUnit))
                {
                    return;
                }

                this.powerUnit = value;
                this.RaisePropertyChanged(nameof(PowerUnit));
            }
        }

        /// <summary>Gets or sets the power units.</summary>
        ///
        /// <value>The power units.</value>
        public List<string> PowerUnits { get; set; } = new List<string>() { "Watt", "dBm" };

        /// <summary>Gets or sets the wavelengths.</summary>
        ///
        /// <value>The wavelengths.</value>
        public ObservableCollection<LimitedDouble> Wavelengths { get; set; }

        /// <summary>Gets the device color.</summary>
        /// <value>The device color.</value>
        public Color DeviceColor { get; set; } = Colors.Transparent;


        #endregion

        #region "IBaseDevice Properties"

        /// <summary>Gets or sets the IP address.</summary>
        ///
        /// <value>The IP address.</value>
        public virtual string IPAddress { get; set; } = "";

        /// <summary>Gets or sets the DFU port.</summary>
        ///
        /// <value>The DFU port.</value>
        public string DFUPort { get; set; } = "";

        /// <summary>Gets or sets a value indicating whether a firmware update is supported.</summary>
        ///
        /// <value>true if firmware update is supported, false if not.</value>
        public bool SupportsFirmwareUpdate { get; set; } = true;

        /// <summary>Gets or sets the unique identifier.</summary>
        ///
        /// <value>The unique identifier.</value>
        public string UniqueIdentifier { get; set; }

        /// <summary>Gets or sets the name of the custom.</summary>
        ///
        /// <value>The name of the custom.</value>
        public string CustomName
        {
            get { return this.customName; }
            set
            {
                // Skipping an unchanged value avoids a redundant notification and a redundant
                // write to Settings.
                if (this.customName == value)
                {
                    return;
                }

                this.customName = value;

                // Settings is typed as object, so the cast yields null for any other type and the
                // following member access would throw.
                if (this.Settings != null)
                {
                    (this.Settings as ERMSettings).CustomName = this.customName;
                }

                this.RaisePropertyChanged(nameof(CustomName));
            }
        }

        /// <summary>Gets or sets the name of the resource.</summary>
        ///
        /// <value>The name of the resource.</value>
        public string ResourceName { get; set; }

        /// <summary>Gets or sets a value indicating whether [use battery].</summary>
        ///
        /// <value>true if [use battery], false if not.</value>
        public bool UseBattery { get; set; }

        /// <summary>Gets or sets the battery charge.</summary>
        ///
        /// <value>The battery charge.</value>
        public double BatteryCharge { get; set; }

        /// <summary>Gets or sets a value indicating whether this PM is logging.</summary>
        ///
        /// <value>true if this object is logging, false if not.</value>
        public bool IsLogging { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is recording.
        /// </summary>
        /// <value>
        ///   <c>true</c> if recording; otherwise, <c>false</c>.
        /// </value>
        bool IBaseDevice.IsRecording { get { return IsRecording; } set { IsRecording = value; } }

        /// <summary>Gets or sets a value indicating whether this PM is a NI VISA device.</summary>
        ///
        /// <value>true if this object is NI VISA, false if not.</value>
        public bool IsNIVisa { get; set; }

        /// <summary>Gets or sets a value indicating whether communiacation is encrypted.</summary>
        ///
        /// <value>true if is communiacation encrypted, false if not.</value>
        public bool IsCommunicationEncrypted { get; set; }

        /// <summary>Gets or sets the settings.</summary>
        ///
        /// <value>The settings.</value>
        public object Settings { get; set; }

        /// <summary>Gets or sets a value indicating whether the device is selected.</summary>
        /// <value>true if selected, false if not.</value>
        public bool Selected { get; set; }

        /// <summary>Gets or sets the serial number.</summary>
        ///
        /// <value>The serial number.</value>
        [Settings(Name = "SerialNumber", Index = 1, ControlType = "Label", PropertyType = typeof(string),
            ClassType = typeof(ERM200), MethodToCall = "", Binding = "SerialNumber", Node = "Extinction Ratio Meter", Unit = "")]
        public string SerialNumber { get; set; }

        /// <summary>Gets or sets the firmware revision.</summary>
        ///
        /// <value>The firmware revision.</value>
        [Settings(Name = "FirmwareRevision", Index = 3, ControlType = "FirmUpdateControl", PropertyType = typeof(string),
            ClassType = typeof(ERM200), MethodToCall = "", Binding = "Firmware", Node = "Extinction Ratio Meter", Unit = "")]
        public string Firmware { get; set; }

        /// <summary>
        /// Gets or sets the Calibration.
        /// </summary>
        /// <value>
        /// The calibration value either a date in format DE (Calibration date: 14.05.2024) or EN (Calibration date: 5/14/2024).
        /// For newer firmware also a string is possible with value [factory calibration] or [uncalibrated].
        /// </value>
        [Settings(Name = "Calibration", Index = 4, ControlType = "WarningLabel", PropertyType = typeof(string),
            MethodToCall = "", Binding = "Calibration", Node = "Sensor", WarningText = "CalibrationWarning", WarningVisible = "NeedsCalibration")]
        public string Calibration { get; set; }

		/// <summary>
		/// Indicates whether a calibration is needed or not.
		/// </summary>
		public bool NeedsCalibration
		{
			// Set once during Initialize from the calibration string read from the device.
			get { return needsCalibration; }
			set
			{
				// Notifies only on a real change, so the warning label is not refreshed
				// repeatedly.
				if (needsCalibration == value)
				{
					return;
				}

                needsCalibration = value;
                RaisePropertyChanged(nameof(NeedsCalibration));
            }
		}

        /// <summary>Gets or sets the power value.</summary>
        ///
        /// <value>The power value.</value>
        [Measurement(Name = "Power", Binding = "PowerValue", Unit = "W", PropertyType = typeof(double),
            ClassType = typeof(ERM200), Range = "PowerRange")]
        public double PowerValue { get; set; }

        /// <summary>Gets or sets the power value.</summary>
        ///
        /// <value>The power value.</value>
        [Measurement(Name = "PowerdBm", Binding = "PowerValuedBm", Unit = "dBm", PropertyType = typeof(double),
            ClassType = typeof(ERM200), Range = "Range")]
        public double PowerValuedBm { get; set; }

        /// <summary>Gets or sets the er value.</summary>
        ///
        /// <value>The er value.</value>
        [Measurement(Name = "ER", Binding = "ERValue", Unit = "dB", PropertyType = typeof(double),
            ClassType = typeof(ERM200), Range = "Range")]
        public double ERValue { get; set; }

        /// <summary>Gets or sets the phi value.</summary>
        ///
        /// <value>The phi value.</value>
        [Measurement(Name = "Phi", Binding = "PhiValue", Unit = "°", PropertyType = typeof(double),
            ClassType = typeof(ERM200), Range = "Range")]
        public double PhiValue { get; set; }

        // Display range used by the Power measurement, referenced by name through the Measurement
        // attribute.
        public double PowerRange { get; set; } = 99.9;

        // Shared display range for dBm power, ER and Phi, referenced by name through the
        // Measurement attributes.
        public double Range { get; set; } = 99.9;

        #endregion

        #region "Constructor and Destructor"

        /// <summary>Initializes a new instance of the ERM200 class.</summary>
        ///
        public ERM200()
        {
            // Created here so it is never null; nothing in this class adds entries to it.
            this.LastMeassurementsHelperList = new List<Tuple<DateTime, double>>();
            // Settings must be an ERMSettings from the start because later code casts it and
            // writes into it without checking.
            this.Settings = new ERMSettings();
            (this.Settings as ERMSettings).FullClassNameWithDll = typeof(ERMSettings).ToString() + "," +
                                                                  typeof(ERMSettings).Assembly.GetName().Name;
            this.IsNIVisa = false;
            // Starts empty so UpdateWavelengthSource fills it once the device range is known.
            Wavelengths = new ObservableCollection<LimitedDouble>();
            // A placeholder until updateWavelength loads the real value and bounds from the
            // device.
            Wavelength = new LimitedDouble();
        }

        /// <summary>Initializes a new instance of the ERM200 class.</summary>
        /// <param name="logger">The logger.</param>
        public ERM200(IMessenger logger) : this()
        {
            // The parameterless constructor leaves logger null; FindResources, Initialize and the
            // worker call it without a null check.
            this.logger = logger;
        }
        #endregion

        #region "Events"

        /// <summary>Event queue for all interested subscribers.</summary>
        public event EventHandler Reload;

        /// <summary>Raises the reload event.</summary>
        /// <param name="e">Event information to send to registered event handlers.</param>
        protected void OnReload(EventArgs e)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the check and the call cannot cause a null call.
            var handler = this.Reload;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region "IBaseDevice methods"
        /// <summary>Closes this object.</summary>
        public void Close()
        {
            // Recording is stopped before the flag is cleared, so any pending data goes through
            // the recording path first.
            this.StopRecording();

            // Identity, name and colour are copied back into Settings so they can be saved after
            // the device goes away.
            var parameters = this.Settings as ERMSettings;
            if (parameters != null)
            {
                parameters.UniqueIdentifier = this.UniqueIdentifier;
                parameters.CustomName = this.CustomName;
                parameters.DeviceColor = DeviceColor;
            }

            // Clearing this ends the worker loop and makes CommandLoop stop draining the queue.
            this.connected = false;
        }

        /// <summary>Find resources.</summary>
        ///
        /// <returns>A List of all resources.</returns>
        public virtual List<string> FindResources()
        {
            var settingsList = new List<string>();

            try
            {
                // A default HandleRef gives a zero handle, so this instance only enumerates
                // resources and opens no unit.
                HandleRef hw = default(HandleRef);
                TLERM200 tempDevice = new TLERM200(hw.Handle);
                uint resourceCount = 0;
                // Any failure in the search is swallowed by the outer catch and an empty list is
                // returned.
                tempDevice.findRsrc(out resourceCount);

                for (uint i = 0; i < resourceCount; i++)
                {
                    // 1024 characters is the buffer capacity given to the native call for the
                    // resource name.
                    var resourceName = new StringBuilder(1024);
                    try
                    {
                        tempDevice.getRsrcName(i, resourceName);

                        // try to retrieve the serial number
                        string[] split = resourceName.ToString().Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        Int32 serial = 0;
                        // Only names that split into exactly MaxResourceSplitted (5) pieces are
                        // taken; other shapes are skipped silently.
                        if (split.Length == MaxResourceSplitted)
                        {
                            // The fourth piece is taken to hold the serial number.
                            int idSplitIndex = 3;

                            // get specific substring from resource
                            string result = Regex.Match(split[idSplitIndex], @"\d+", RegexOptions.RightToLeft).Value;
                            // serial number always consists of integer numbers
                            if (result != null && Int32.TryParse(result, out serial))
                            {
                                // The full resource name is added, not the parsed number, because
                                // Initialize needs that name; serials too large for Int32 are
                                // dropped.
                                settingsList.Add(resourceName.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.logger.SaveOnLogfile(
                            "Error searching Device.\nError : " + ex.Message + ".");
                    }
                }

                // Skipped when findRsrc throws, because the exception goes straight to the outer
                // catch.
                tempDevice.Dispose();
            }
            catch
            {
            }

            return settingsList;
        }

        /// <summary>Initialises this ERM200 object.</summary>
        ///
        /// <param name="resrcName">Name of the device.</param>
        ///
        /// <returns>A Tuple(bool indicating if initialisation was successfull, string for error message).</returns>
        public virtual Tuple<bool, string> Initialize(string resrcName)
        {
            // Every out buffer gets 1024 characters of capacity for the native calls to fill.
            var tempManufacturer = new StringBuilder(1024);
            StringBuilder tempVendor = new StringBuilder(1024);
            StringBuilder tempSerialno = new StringBuilder(1024);
            StringBuilder tempFirmware = new StringBuilder(1024);
            StringBuilder tempCalDate = new StringBuilder(1024);

            try
            {
                // Logged before the open, so this line appears even when the device then fails to
                // open.
                this.logger.SaveOnLogfile("Device initialized erm200");

                // Opening the session may throw; the catch below returns false and the worker
                // never starts.
                this.device = new TLERM200(resrcName, true, false);

                this.device.identificationQuery(tempManufacturer, tempVendor, tempSerialno, tempFirmware);
                device.getCalibrationMsg(tempCalDate);

                this.ResourceName = resrcName;
                this.Name = tempVendor.ToString();
                this.SerialNumber = tempSerialno.ToString();
                this.Firmware = tempFirmware.ToString();
                this.Calibration = tempCalDate.ToString();

                // Must be true before the worker starts, because UpdateWorkerThread exits at once
                // when it is false.
                this.connected = true;
                // The identifier is derived from the serial, e.g. serial "M001" gives
                // "ERM200-M001"; CustomName starts with the same text.
                this.UniqueIdentifier = "ERM200-" + this.SerialNumber;
                this.CustomName = "ERM200-" + this.SerialNumber;
                this.logger.SaveOnLogfile("Device initialized: " + this.UniqueIdentifier);


                (this.Settings as ERMSettings).UniqueIdentifier = this.UniqueIdentifier;
                (this.Settings as ERMSettings).CustomName = this.CustomName;
                // Derived from the calibration text just read, so Calibration must be set first.
                NeedsCalibration = IsNewCalibrationNecessary(Calibration);

                // Loads wavelength, averaging and unit from the device; UpdateWavelengthSource
                // below relies on the bounds set here.
                updateSettings(true);
                UpdateWavelengthSource();

                // One worker thread per device; it runs until connected turns false and then
                // closes and disposes the device.
                ThreadStart ts = new ThreadStart(this.UpdateWorkerThread);
                this.worker = new Thread(ts);
                this.worker.Start();

                return new Tuple<bool, string>(true, string.Empty);
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile(
                    "Exception on initialize device: " + resrcName + " - " + ex.Message);
                // No message is passed to the caller; the cause is written only to the log file.
                return new Tuple<bool, string>(false, string.Empty);
            }
        }

        /// <summary>Query if this object is connected.</summary>
        ///
        /// <returns>true if connected, false if not.</returns>
        public bool IsConnected()
        {
            // Plain read of the field that the worker thread clears when an error occurs.
            return this.connected;
        }

        /// <summary>Sets the logger.</summary>
        ///
        /// <param name="logger">The logger.</param>
        public void SetLogger(IMessenger logger)
        {
            this.logger = logger;
        }

        /// <summary>Sets the logging interval.</summary>
        ///
        /// <param name="intervalSeconds">The interval seconds.</param>
        public void SetLoggingInterval(double intervalSeconds)
        {
        }

        /// <summary>Sets the selection state.</summary>
        ///
        /// <param name="selected">true to selected.</param>
        public void SetSelectionState(bool selected)
        {
            // While not selected, the update methods write backing fields instead of marshalling
            // onto the UI thread.
            this.Selected = selected;
        }

        /// <summary>Sets the settings.</summary>
        ///
        /// <param name="sendedSettings">The sended settings.</param>
        ///
        /// <returns>true if it succeeds, false if it fails.</returns>
        public bool SetSettings(object sendedSettings)
        {
            try
            {
                // Only the exact ERMSettings type is accepted; a null argument throws, is logged,
                // and the method returns false.
                if (sendedSettings.GetType() == typeof(ERMSettings))
                {
                    var settings = sendedSettings as ERMSettings;
                    var ermSettings = this.Settings as ERMSettings;
                    ermSettings.UniqueIdentifier = settings.UniqueIdentifier;
                    ermSettings.CustomName = settings.CustomName;
                    // Assigning through the property also raises the change notification for the
                    // view.
                    CustomName = settings.CustomName;
                    ermSettings.DeviceColor = settings.DeviceColor;
                    DeviceColor = settings.DeviceColor;
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile(
                    "Error on set settings for tsp01 " + this.SerialNumber + " : " + ex.Message);
            }

            return false;
        }

        /// <summary>Queries if a should reconnect is it possible to get handle.</summary>
        ///
        /// <returns>true if it succeeds, false if it fails.</returns>
        public bool ShouldReconnect()
        {
            // Always reports true, so the caller always tries to reconnect.
            return true;
        }
        #endregion

        /// <summary>Updates the worker thread.</summary>
        public void UpdateWorkerThread()
        {
            // Each pass drains queued commands and then polls the device; any exception ends the
            // loop.
            while (this.connected)
            {
                try
                {
                    UpdateMeasurements();
                }
                catch (ExternalException ex)
                {
                    this.logger.SaveOnLogfile(
                        this.SerialNumber + " : ExternalException on update values: " + ex.Message + "\n Error Code : " + ex.ErrorCode + "\n Help : " + ex.HelpLink + "\n Source of Error : " + ex.Source);
                    // Any failure marks the device disconnected, so the loop ends and the close
                    // steps below run.
                    this.connected = false;
                }
                catch (Exception ex)
                {
                    this.logger.SaveOnLogfile(
                        this.SerialNumber + " : Exception on update values:" + ex.Message + "\n Help : " + ex.HelpLink + "\n Source of Error : " + ex.Source);
                    this.connected = false;
                }
            }

            try
            {
                // Close and the dispose below each have their own handler so that a failure in one
                // still lets the other run.
                this.Close();
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile("Error calling Close and end of worker thread: " + ex.ToString());
            }

            try
            {
                // The null-conditional call covers a worker ending before a device was opened.
                this.device?.Dispose();
                this.logger.DisplayOnStatusBar(
                    "DeviceClosed",
                    Prism.Logging.Category.Info,
                    new string[] { this.SerialNumber });
                this.logger.SaveOnLogfile("Device closed: " + this.SerialNumber);
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile(
                    "Exception on close device: " + this.SerialNumber + " - " + ex.Message);
            }
        }

        /// <summary>Command loop. Checs if an action was called and executes it until the device is disconnected.</summary>
        protected void CommandLoop()
        {
            // Queued setting changes run on this worker thread, which is the thread that polls the
            // device, so calls into the device do not run at the same time from two threads.
            if (this.actionQueue.Count > 0)
            {
                while (this.actionQueue.Count > 0)
                {
                    try
                    {
                        Action ret;
                        if (this.actionQueue.TryDequeue(out ret))
                        {
                            if (ret != null)
                            {
                                // Each action runs inside its own try, so one failing command does
                                // not throw away the ones queued after it.
                                ret();
                            }
                        }
                    }
                    catch (Exception aex)
                    {
                        this.logger.SaveOnLogfile(this.SerialNumber + "- Error On Command Loop: " + aex.Message + "\n" + aex.StackTrace);
                    }

                    // Stops draining once a command has led to a disconnect; the remaining actions
                    // stay in the queue.
                    if (!IsConnected())
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>Updates the measurements.</summary>
        public void UpdateMeasurements()
        {
            this.CommandLoop();

            // A command may have disconnected the device; polling is skipped so the worker loop
            // can end.
            if (!this.connected)
            {
                return;
            }

            // Polls when no record timer is running, or once the record interval (seconds or
            // sample count, depending on useSecondsForRecord) has passed.
            if (!this.watchRecord.IsRunning || ((!this.useSecondsForRecord || this.watchRecord.Elapsed.TotalSeconds >= this.secondsForLogging) &&
                (this.useSecondsForRecord || this.counterRecord >= this.samplesForRecord)))
            {
                // Slows polling to roughly 850 ms per cycle, with the 100 ms in
                // UpdateMeasurementValues, when the device is neither logging nor selected.
                if (!this.IsLogging && !this.Selected)
                {
                    Thread.Sleep(750);
                }
                this.UpdateMeasurementValues();
            }

            // Flushes once a record interval has finished, or when recording has stopped and
            // buffered text is still waiting.
            if ((this.watchRecord.IsRunning && (this.useSecondsForRecord && this.watchRecord.Elapsed.TotalSeconds > this.secondsForLogging || !this.useSecondsForRecord && this.counterRecord >= this.samplesForRecord)) ||
                (!this.IsRecording && this.helperListRecord.Length > 0))
            {
                // The flush is queued and runs at the start of the next cycle inside CommandLoop,
                // on this same thread.
                this.actionQueue.Enqueue(
                    () =>
                    {
                        // helperCounterRecord is always reset to 0 here, so this check passes
                        // whenever the flush runs.
                        if (this.helperCounterRecord >= 0) this.SaveRecordData(this.helperListRecord.ToString());
                        this.helperListRecord.Clear();
                        this.helperCounterRecord = 0;
                        this.watchRecord.Stop();
                        this.watchRecord.Reset();
                    });
                // Priority goes back to Normal after each flush request, whatever
                // ChangeWorkerThreadPriority set before.
                this.worker.Priority = ThreadPriority.Normal;
            }
        }

        public override void ChangeWorkerThreadPriority(ThreadPriority threadPriority)
        {
            // Throws if called before Initialize has created the worker.
            this.worker.Priority = threadPriority;
        }

        /// <summary>Aquires the record.</summary>
        public override void AquireRecord()
        {
        }

        /// <summary>Writes a record header.</summary>
        public override void WriteRecordHeader()
        {
            // write the name of the program and its version
            try
            {
                // The product name and version come from a fixed executable next to the entry
                // assembly; any failure just leaves that header line out.
                string directory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string productName = FileVersionInfo.GetVersionInfo(directory + "\\Thorlabs Optical Parameter Monitor.exe").ProductName;
                string appVersion = FileVersionInfo.GetVersionInfo(directory + "\\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                this.fileRecord.WriteLine(productName + " " + appVersion);
            }
            catch
            {
            }

            // write an empty line
            this.fileRecord.WriteLine(string.Empty);

            // write the actual time and date in international format
            string dt = string.Empty;
            // Culture "en" fixes the date order, e.g. 5/14/2024, whatever the system locale is.
            CultureInfo ci = new CultureInfo("en");
            DateTime dateNow = DateTime.Now;
            try
            {
                dt = dateNow.ToString(ci);
                // Keeps only the date part before the first space and then adds a 24-hour time,
                // e.g. "5/14/2024 14:03:07".
                dt = dt.Substring(0, dt.IndexOf(" "));
                dt += dateNow.ToString(" HH:mm:ss");
            }
            catch (Exception)
            {
                // Fallback if no space is found: the full string in the current culture.
                dt = dateNow.ToString();
            }

            this.fileRecord.WriteLine("Start of Measurement ; " + dt);
        }

        /// <summary>Formats the measurement value.</summary>
        ///
        /// <param name="measValue">The measurement value.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="unitPrefix">[out] The unit prefix.</param>
        ///
        /// <returns>The Formatted measurement value.</returns>
        public string FormatMeasurementValue(double measValue, string unit, out string unitPrefix)
        {
            // Picks an SI prefix for the value and then rounds the scaled number to an integer.
            unitPrefix = MathRanges.ComputeMeasurementUnitPrefix(measValue, unit);
            double factor = MathRanges.GetFactorFromPrefix(unitPrefix);
            double result = Math.Round(measValue * factor, 0);

            // Rounding up can reach 1000, e.g. 999.6 becomes 1000; the prefix is computed again
            // from the rounded value so the mantissa falls back below 1000.
            if (result >= 1000)
            {
                unitPrefix = MathRanges.ComputeMeasurementUnitPrefix(result / factor, unit);
                factor = MathRanges.GetFactorFromPrefix(unitPrefix);
                result = Math.Round(measValue * factor, 0);
            }

            // The rounded mantissa only decides how many decimals to show; the text itself is
            // built from the raw value and the factor.
            string resStr = this.FormatMeasValueToString(measValue, result, factor);
            return resStr;
        }

        // Decimals shrink as the mantissa grows: below 9.999 three, below 99.99 two, otherwise
        // one.
        private string FormatMeasValueToString(double value, double mantisse, double factor)
        {
            string resultStr;

            // A mantissa of 999.99 or more is printed with no decimals at all.
            if (Math.Abs(mantisse) >= 999.99)
            {
                // Numbers are formatted in the UI culture chosen through WPFLocalizeExtension, so
                // the decimal separator follows the UI language.
                resultStr = Math.Round(value * factor, 0).ToString(LocalizeDictionary.Instance.Culture);
            }
            else if (Math.Abs(mantisse) < 9.999)
            {
                resultStr = Math.Round(
                    value * factor,
                    3).ToString("F3", LocalizeDictionary.Instance.Culture);
            }
            else if (Math.Abs(mantisse) < 99.99)
            {
                resultStr = Math.Round(
                    value * factor,
                    2).ToString("F2", LocalizeDictionary.Instance.Culture);
            }
            else
            {
                resultStr = Math.Round(
                    value * factor,
                    1).ToString("F1", LocalizeDictionary.Instance.Culture);
            }

            return resultStr;
        }

        /// <summary>Updates the measurement values.</summary>
        public void UpdateMeasurementValues()
        {
            uint iPowerUnit;
            // The unit is read on every poll, so readings stay correct if the unit is changed on
            // the instrument itself.
            this.device.getPowerUnit(out iPowerUnit);

            double power;
            this.device.getPower(out power);

            double iER, iPhi;
            this.device.getMeasurement(out iER, out iPhi); 
            // Unit 0 is watts and anything else dBm, matching the mapping in ChangePowerUnit and
            // updatePowerUnit.
            if (iPowerUnit == 0)
            {
                PowerValue = power;
                // dBm = 10·log10(P/1 mW); e.g. 0.001 W gives 0 dBm; zero power gives negative
                // infinity.
                PowerValuedBm = 10*Math.Log10(1000 * power);
            }
            else
            {
                // Inverse conversion: e.g. 0 dBm gives 10^0/1000 = 0.001 W, and 30 dBm gives 1 W.
                PowerValue = Math.Pow(10, power / 10) / 1000;
                // These plain auto-properties raise no change notification here.
                PowerValuedBm = power;                
            }

            ERValue = iER;
            PhiValue = iPhi;
            // The 100 ms pause paces the device queries on every poll.
            Thread.Sleep(100);
        }

        /// <summary>Sets a wavelength.</summary>
        ///
        /// <param name="wl">The wavelength.</param>
        public void SetWavelength(double wl)
        {
            this.actionQueue.Enqueue(
                () =>
                {
                    // The cast to ushort drops the fractional part, e.g. 1550.7 becomes 1550;
                    // values out of range are corrected by updateWavelength.
                    this.device.setWavelength((ushort)wl);
                    // Reads back what the device really applied, so the view shows the corrected
                    // value.
                    this.updateSettings(true);
                });
        }

        /// <summary>Updates the wavelength source.</summary>
        public void UpdateWavelengthSource()
        {
            Common.FireActionOnUI(() =>
            {
                // Filled only once; later changes to the range do not rebuild the list.
                if (Wavelengths.Count == 0)
                {
                    // Preset wavelengths offered in the list; only those inside the device range
                    // are added.
                    var mylist = new List<double> { 633.0, 1064.0, 1550.0 };

                    var found = false;
                    foreach (var dwl in mylist)
                    {
                        if (dwl >= Wavelength.LowerBound && dwl <= Wavelength.UpperBound)
                        {
                            var newWl = new LimitedDouble { Value = dwl, LowerBound = Wavelength.LowerBound, UpperBound = Wavelength.UpperBound };
                            Wavelengths.Add(newWl);
                        }

                        // Exact double comparison; a current wavelength that is not one of the
                        // presets is appended below so the selection still has an item.
                        if (dwl == Wavelength.Value)
                        {
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        var newWl = new LimitedDouble { Value = Wavelength.Value, LowerBound = Wavelength.LowerBound, UpperBound = Wavelength.UpperBound };
                        Wavelengths.Add(newWl);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>Updates the wavelength.</summary>
        ///
        /// <param name="sendSettingsToGUI">true to send settings to graphical user interface.</param>
        ///
        /// <returns>true if it succeeds, false if it fails.</returns>
        public bool updateWavelength(bool sendSettingsToGUI = true)
        {
            ushort iWavelength;
            ushort iWavelengthLowerBound;
            ushort iWavelengthUpperBound;

            bool settingsChanged = false;

            this.device.getWavelength(out iWavelength);
            this.device.getWavelengthRange(out iWavelengthLowerBound, out iWavelengthUpperBound);

            // A stored wavelength outside the range is reset to the lower bound on the device
            // itself. The NaN test never matches a ushort.
            if (iWavelength < iWavelengthLowerBound || iWavelength > iWavelengthUpperBound || double.IsNaN(iWavelength))
            {
                device.setWavelength(iWavelengthLowerBound);
                iWavelength = iWavelengthLowerBound;
            }

            // Reports no change only when value and both bounds all match.
            if (this.Wavelength.Value == iWavelength &&
                this.Wavelength.LowerBound == iWavelengthLowerBound &&
                this.Wavelength.UpperBound == iWavelengthUpperBound)
            {
                return settingsChanged;
            }

            settingsChanged = true;

            // With false, a change is only reported and neither the property nor the field is
            // updated.
            if (!sendSettingsToGUI)
            {
                return settingsChanged;
            }

            // When selected, the setter runs on the UI thread so bound controls update; otherwise
            // the field is written directly with no notification.
            if (this.Selected)
            {
                Common.FireActionOnUI(
                () =>
                {
                    this.Wavelength = new LimitedDouble
                    {
                        Value = iWavelength,
                        LowerBound = iWavelengthLowerBound,
                        UpperBound = iWavelengthUpperBound
                    };
                },
                System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                wavelength = new LimitedDouble
                {
                    Value = iWavelength,
                    LowerBound = iWavelengthLowerBound,
                    UpperBound = iWavelengthUpperBound
                };
            }

            return settingsChanged;
        }

        /// <summary>Sets an average.</summary>
        ///
        /// <param name="avrg">The average.</param>
        public void SetAveraging(double avrg)
        {
            this.actionQueue.Enqueue(
                () =>
                {
                    // Clamped on the worker before it is sent, so the device never gets a value
                    // outside the known range.
                    if (avrg < Averaging.LowerBound)
                    {
                        avrg = Averaging.LowerBound;
                    }
                    if (avrg > Averaging.UpperBound)
                    {
                        avrg = Averaging.UpperBound;
                    }
                    // The view is updated asynchronously and may catch up after the device call.
                    Common.FireActionOnUI(
                () =>
                {
                    Averaging.Value = avrg;
                },
                System.Windows.Threading.DispatcherPriority.Normal);
                    // Casting to uint drops the fractional part, e.g. 2.9 becomes 2.
                    this.device.setAveraging((uint)avrg);
                    this.updateSettings(true);
                });
        }

        /// <summary>Updates the average described by sendSettingsToGUI.</summary>
        ///
        /// <param name="sendSettingsToGUI">true to send settings to graphical user interface.</param>
        ///
        /// <returns>true if it succeeds, false if it fails.</returns>
        public bool updateAveraging(bool sendSettingsToGUI = true)
        {
            uint iAvg;
            uint iAvgLowerBound;
            uint iAvgUpperBound;
            bool settingChanged = false;

            this.device.getAveraging(out iAvg);
            this.device.getAveragingRange(out iAvgLowerBound, out iAvgUpperBound);

            // A stored averaging value outside the range is reset to the lower bound on the
            // device.
            if (iAvg < iAvgLowerBound || iAvg > iAvgUpperBound)
            {
                device.setAveraging(iAvgLowerBound);
                iAvg = iAvgLowerBound;
            }

            if (this.Averaging.Value == iAvg &&
                this.Averaging.LowerBound == iAvgLowerBound &&
                this.Averaging.UpperBound == iAvgUpperBound)
            {
                return settingChanged;
            }

            settingChanged = true;
            if (!sendSettingsToGUI)
            {
                return settingChanged;
            }

            if (this.Selected)
            {
                Common.FireActionOnUI(
                    () =>
                    {
                        // This goes through the Averaging setter, which copies fields into the
                        // existing instance.
                        this.Averaging = new LimitedDouble
                        {
                            Value = iAvg,
                            LowerBound = iAvgLowerBound,
                            UpperBound = iAvgUpperBound
                        };
                    },
                    System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                // Replacing the field here means references taken earlier through Averaging keep
                // the old object.
                averaging = new LimitedDouble
                {
                    Value = iAvg,
                    LowerBound = iAvgLowerBound,
                    UpperBound = iAvgUpperBound
                };
            }

            return settingChanged;
        }

        /// <summary>Changes a power unit.</summary>
        ///
        /// <param name="pUnit">The power unit.</param>
        public void ChangePowerUnit(string pUnit)
        {
            this.actionQueue.Enqueue(
                () =>
                {
                    uint powerUnit = 0;
                    // Only "dBm" maps to 1; any other string, including "Watt", maps to 0.
                    if (pUnit.Equals("dBm"))
                    {
                        powerUnit = (uint)1;
                    }
                    // Throws NullReferenceException for a null unit before the device is touched;
                    // the command loop logs it.
                    this.device.setPowerUnit(powerUnit);
                  
                    Common.FireActionOnUI(
                        () =>
                        {
                            // Updated on the UI thread after the device call, so the view may show
                            // the old unit for a moment.
                            this.PowerUnit = pUnit; // Watt or dBm
                        },
                        System.Windows.Threading.DispatcherPriority.Normal);
                    this.updateSettings(true);
                });
        }

        /// <summary>Updates the power unit.</summary>
        ///
        /// <param name="sendSettingsToGUI">true to send settings to graphical user interface.</param>
        ///
        /// <returns>true if it succeeds, false if it fails.</returns>
        public bool updatePowerUnit(bool sendSettingsToGUI = true)
        {
            uint iPowerUnit;
            bool settingChanged = false;

            this.device.getPowerUnit(out iPowerUnit);

            uint uiPowerUnit = 0;
            // Throws if PowerUnit is null; the field starts as "dBm" and the setter ignores null,
            // so it stays set.
            if (this.PowerUnit.Equals("dBm"))
            {
                uiPowerUnit = (uint)1;
            }
            if (uiPowerUnit == iPowerUnit)
            {
                return settingChanged;
            }

            settingChanged = true;
            if (!sendSettingsToGUI)
            {
                return settingChanged;
            }

            if (this.Selected)
            {
                Common.FireActionOnUI(
                    () =>
                    {
                        // Device unit 0 is shown as "Watt", anything else as "dBm".
                        this.PowerUnit = (iPowerUnit == 0 ? "Watt" : "dBm");
                    },
                    System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                powerUnit = (iPowerUnit == 0 ? "Watt" : "dBm");
            }

            return settingChanged;
        }

        // All three updates always run, since each result is stored before the ||, so none of them
        // is skipped.
        public bool updateSettings(bool sendSettingsToGUI = true)
        {
            var wlChanged = this.updateWavelength(sendSettingsToGUI);
            var avgChanged = this.updateAveraging(sendSettingsToGUI);
            var pwUnitChanged = this.updatePowerUnit(sendSettingsToGUI);
            return wlChanged || avgChanged || pwUnitChanged;
        }

        /// <summary>
        /// Checks if its necesary to calibrate the device by calsulating differecen between date of last calibration and actual date.
        /// </summary>
        /// <param name="calibrationDate">The date of last calibration.</param>
        /// <returns>True if last calibration older than 360 days.</returns>
        public static bool IsNewCalibrationNecessary(string calibrationDate)
        {
            try
            {
                // An empty or missing calibration text raises no warning.
                if (string.IsNullOrEmpty(calibrationDate))
                {
                    return false;
                }

                // Texts reporting no calibration, e.g. containing "not" or equal to
                // "Uncalibrated", count as needing calibration; the match is case sensitive.
                if (calibrationDate.Contains("not") || calibrationDate.Contains("Not") || calibrationDate.Equals("Uncalibrated"))
                {
                    return true;
                }

                // Substrings that point to German month names or text decide whether the de-DE
                // culture is used to parse.
                string[] germanParts = { "z", "k", "ai", "uli", "uni", "ä" };
                bool contains = false;
                foreach (var part in germanParts)
                {
                    if (calibrationDate.Contains(part))
                    {
                        contains = true;
                        break;
                    }
                }
                DateTime readDate = DateTime.Now;
                if (contains)
                {
                    CultureInfo ci = new CultureInfo("de-DE");
                    // Parse throws on bad input, and the catch below turns that into false.
                    readDate = DateTime.Parse(calibrationDate, ci.DateTimeFormat);
                }
                else
                {
                    // if the date stored in the device is not parseable then no calibration is reported
                    if (!DateTime.TryParse(calibrationDate, out readDate))
                    {
                        return false;
                    }
                }
                var diff = DateTime.Now - readDate;

                // A calibration 360 days old or older sets the warning; e.g. one dated 400 days
                // ago gives true.
                if (diff.TotalDays >= 360)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
