/*
 * Wraps one powermeter reached through the TLPMX driver wrapper. It opens a resource string, reads
 * identity, calibration and channel count, builds one Sensor object per detected probe, and then
 * runs a dedicated worker thread that polls measurements while the shared connected flag stays
 * true. Other threads never read the device directly: SetSelectedSensor, SetSelectionState,
 * SetDualSensorMeasurement and LetLEDBlink enqueue actions on the inherited actionQueue, and
 * CommandLoop runs them on the worker between measurement steps. Saved PowermeterSettings hold
 * per-sensor SensorSettings whose identifiers contain the sensor serial and SType. SetSettings
 * uses them to push saved values into live sensors, and Close uses them to copy live values back.
 * Recording is also serviced on the worker inside UpdateMeasurements, next to static helpers for
 * discovery, type probing, value parsing and calibration-age checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Media;
using Prism.Logging;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    /// <summary>
    /// Representation of a powermeter device
    /// </summary>
    [DeviceInfoAttribute(BaseKeys = new string[] { "807", "80B0", "80BB", "80B4", "8099" },
        DeviceClass = "Powermeter",
        HasSensor = true,
        ValidTypes = new Type[] { typeof(Sensor), typeof(ExtNTCTemperatureSensor), typeof(ExtNTCTemperatureSensor1), typeof(ExtNTCTemperatureSensor2), typeof(I2CEnviromentSensor), typeof(UserCalibration) },
        SupportedUnits = new string[] { "V;Voltage", "A;Current", "W;Power", "dBm;Power", "%;Percent", "mm;Position", "a.u.;Position", "W/cm²;Irradiance", "J/cm²;Fluence", "J;Energy", "°C;Temperature", "°F;Temperature", "K;Temperature" },
        Region = "DevicesTabViewsRegion")]
    public class PMDevice : RecordData, IBaseDevice
    {
        #region Fields

        // Expected part counts when FindResources splits a resource string on ':' characters with
        // empty entries removed. A USB string gives five parts, and MaxResourceSplitted2 admits a
        // six-part variant of the same form.
        private const int MaxResourceSplitted = 5;
        private const int MaxResourceSplitted2 = 6;
        // A TCPIP socket resource splits into exactly four parts: prefix, host, port and SOCKET.
        private const int MaxNetResourceSplitted = 4;
        /// <summary>
        /// Determines if the device should reconnect, this is only implemented for PM103 devices because of the DFU mode
        /// </summary>
        private bool shouldReconnect = false;
        /// <summary>
        /// Logger for saveing messages
        /// </summary>
        protected volatile IMessenger logger;
        /// <summary>
        /// Physical powermeter device
        /// </summary>
        protected volatile Thorlabs.TLPMX_32.Interop.TLPMX device;
        /// <summary>
        /// thread that updates the connected sensors
        /// </summary>
        protected Thread worker;
        /// <summary>
        /// custom name for the device, should be shorter than 17 chars
        /// </summary>
        private string customName;
        /// <summary>
        /// Determines if the sensor firmware has to be updated
        /// </summary>
        private bool needsFirmwareUpdate = false;
        /// <summary>
        /// Determines if the sensor needs a new factory calibration
        /// </summary>
        private bool needsCalibration = false;
        /// <summary>
        /// Determines if the sensors connected to a single channel device are equal.
        /// </summary>
        private bool areSensorsEqual;
        /// <summary>
        /// local sensor for padding the property sensor
        /// </summary>
        private Sensor localSensor;
        /// <summary>
        /// Determines if the physical led of the device is blinking.
        /// </summary>
        private bool isBlinking;
        /// <summary>
        /// Determines if the sensor is changing
        /// </summary>
        private bool sensorChanging = false;
        #endregion

        #region Properties
        /// <summary>
        /// Determines if the Scope Mode of the PM103 and PM103HighFreq devices should be enabled at the same time.
        /// </summary>
        public bool IsDualMode { get; set; }
        // Copied from the settings identifier at the end of InitializeAllSensors, so it changes
        // when a different sensor is connected. CommandLoop and ClearLastErrors put it at the
        // start of their log lines.
        public string UniqueIdentifier { get; set; }
        /// <summary>
        /// Gets or sets the custom name from the device
        /// </summary>
        public string CustomName
        {
            get
            {
                return this.customName;
            }
            set
            {
                // Notifies only on a real change, so repeated MakeValidCustomName calls that
                // produce the same name raise no PropertyChanged.
                if (this.customName != value)
                {
                    this.customName = value;
                    this.RaisePropertyChanged("CustomName");
                }
            }
        }
        /// <summary>
        /// Gets or sets a flag if this device is selected
        /// </summary>
        public bool Selected { get; set; }
        /// <summary>
        /// Name of the device
        /// </summary>
        [SettingsAttribute(Binding = "Name", ClassType = typeof(PMDevice), ControlType = "Label", Index = 0, MethodToCall = "", Name = "Type", Node = "PowerMeter", PropertyType = typeof(String), Unit = "")]
        public string Name { get; set; }
        /// <summary>
        /// Full resource name to initialize powermeter
        /// </summary>
        public string ResourceName { get; set; }
        /// <summary>
        /// Serial number of the device
        /// </summary>
        [SettingsAttribute(Binding = "SerialNumber", ClassType = typeof(PMDevice), ControlType = "Label", Index = 1, MethodToCall = "", Name = "SerialNumber", Node = "PowerMeter", PropertyType = typeof(String), Unit = "")]
        public string SerialNumber { get; set; }
        /// <summary>
        /// Firmware of the device
        /// </summary>
        [SettingsAttribute(Binding = "Firmware", ClassType = typeof(PMDevice), ControlType = "FirmUpdateControl", Index = 3, MethodToCall = "", Name = "FirmwareRevision", Node = "PowerMeter", PropertyType = typeof(String), Unit = "", WarningText = "FirmwareUpdateInfo", WarningVisible = "NeedsFirmwareUpdate")]
        public string Firmware
        {
            get
            {
                return this.firmware;
            }
            set
            {
                // InitializePowermeter assigns this through the UI dispatcher. The equality check
                // keeps bound controls from refreshing when the same firmware text is set again.
                if (this.firmware != value)
                {
                    this.firmware = value;
                    this.RaisePropertyChanged("Firmware");
                }
            }
        }
        /// <summary>
        /// Gets or sets a flag if the firmware has to be updated
        /// </summary>
        public bool NeedsFirmwareUpdate
        {
            get
            {
                return this.needsFirmwareUpdate;
            }
            set
            {
                // Named as WarningVisible in the Firmware SettingsAttribute. It raises
                // PropertyChanged only when the value flips.
                if (this.needsFirmwareUpdate != value)
                {
                    this.needsFirmwareUpdate = value;
                    this.RaisePropertyChanged("NeedsFirmwareUpdate");
                }
            }
        }
        /// <summary>
        /// Gets a flag if the device supports the firmware update
        /// </summary>
        public bool SupportsFirmwareUpdate { get; set; } = true;
        /// <summary>
        /// Used if device needs a USB driver
        /// </summary>
        public bool NeedsUSBDriver { get; set; } = true;
        // Initialize writes a driver name into USBDriver only when the device is not on the TLPM
        // driver. In the same place it sets NeedsUSBDriver, the flag this attribute names as
        // WarningVisible.
        [SettingsAttribute(Binding = "USBDriver", ClassType = typeof(PMDevice), ControlType = "WarningLabel", Index = 4, MethodToCall = "", Name = "USBDriver", Node = "PowerMeter", PropertyType = typeof(String), Unit = "", WarningText = "USBDriverWarning", WarningVisible = "NeedsUSBDriver")]
        public string USBDriver { get; set; }
        /// <summary>
        /// Gets or sets a flag if the device is connected via USB using NI VISA.
        /// </summary>
        public bool IsNIVisa { get; set; }
        /// <summary>
        /// Calibration of the devices, should contain a string if calibration is . e.g Calibrated: ...
        /// </summary>
        [SettingsAttribute(Binding = "Calibrated", ClassType = typeof(PMDevice), ControlType = "WarningLabel", Index = 2, MethodToCall = "", Name = "Calibration", Node = "PowerMeter", PropertyType = typeof(String), Unit = "", WarningText = "CalibrationWarning", WarningVisible = "NeedsCalibration")]
        public virtual string Calibrated { get; set; }
        /// <summary>
        /// True if device needs calibration
        /// </summary>
        public bool NeedsCalibration
        {
            get
            {
                return this.needsCalibration;
            }
            set
            {
                // InitializePowermeter sets this from IsNewCalibrationNecessary on the stripped
                // calibration text. It therefore becomes true for text containing 'not' or 'Not',
                // or for a date at least 360 days old.
                if (this.needsCalibration != value)
                {
                    this.needsCalibration = value;
                    this.RaisePropertyChanged("NeedsCalibration");
                }
            }
        }
        /// <summary>
        /// Error message on display
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Gets the no of channels of this device
        /// </summary>
        public ushort Channels { get; set; }
        /// <summary>
        /// Gets or sets the no of connected sensors
        /// </summary>
        public ushort ConnectedSensors { get; set; }
        /// <summary>
        /// Gets or sets the name of the sensor
        /// </summary>
        [SettingsAttribute(Binding = "SensorName", ClassType = typeof(PMDevice), ControlType = "Label", Index = 5, MethodToCall = "", Name = "SensorType", Node = "PowerMeter", PropertyType = typeof(String), Unit = "")]
        public string SensorName { get; set; }
        /// <summary>
        /// Gets a string of the wavelength range
        /// </summary>
        [SettingsAttribute(Binding = "WavelengthRange", ClassType = typeof(PMDevice), ControlType = "Label", Index = 6, MethodToCall = "", Name = "WavelengthRange", Node = "PowerMeter", PropertyType = typeof(String), Unit = "")]
        public virtual string WavelengthRange { get; set; }
        /// <summary>
        /// Determines if the device has a battery chip.
        /// </summary>
        public bool UseBattery { get; set; }
        /// <summary>
        /// Gets or sets a charge value.
        /// </summary>
        public double BatteryCharge { get; set; }
        /// <summary>
        /// Determines if the sensors connected to a single channel device are equal.
        /// </summary>
        public bool AreSensorsEqual
        {
            get
            {
                return this.areSensorsEqual;
            }
            set
            {
                // The early return avoids a PropertyChanged event when InitializeAllSensors
                // recomputes the value it already holds.
                if (this.areSensorsEqual == value)
                {
                    return;
                }

                this.areSensorsEqual = value;
                this.RaisePropertyChanged("AreSensorsEqual");
            }
        }
        /// <summary>
        /// Gets or sets the  selected sensor
        /// </summary>
        [ExParam(UseForMonitoring = false, UseForSettingsInfo = true)]
        public Sensor Sensor
        {
            get
            {
                return this.localSensor;
            }
            set
            {
                // Both sides are cast to object, so the comparison is by reference. A different
                // Sensor instance always replaces the current one and notifies, even if it would
                // compare equal.
                if ((object)this.localSensor == (object)value)
                {
                    return;
                }

                this.localSensor = value;
                this.RaisePropertyChanged("Sensor");
            }
        }
        /// <summary>
        /// Gets or sets the sensor of channel 1
        /// </summary>
        [ExParam(UseForMonitoring = true, UseForSettingsInfo = false)]
        public Sensor SensorCH1 { get; set; }
        /// <summary>
        /// Gets or sets the sensor of channel 2
        /// </summary>
        [ExParam(UseForMonitoring = true, UseForSettingsInfo = false)]
        public Sensor SensorCH2 { get; set; }
        /// <summary>
        /// Gets or sets the list with connected sensors
        /// </summary>
        public List<Sensor> SensorList { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is serial device.
        /// </summary>
        public bool IsSerialDevice { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is network device.
        /// </summary>
        public bool IsNetworkDevice { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is a Bluetooth device.
        /// </summary>
        public bool IsBluetoothDevice { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the device is loggin meas vals to file
        /// </summary>
        public bool IsLogging { get; set; }
        /// <summary>
        /// Gets a value indicating if communication is encrypted
        /// </summary>
        public bool IsCommunicationEncrypted { get; set; }
        /// <summary>
        /// Determines if the physical led of the device is blinking.
        /// </summary>
        public bool IsBlinking
        {
            get { return this.isBlinking; }
            set
            {
                // LetLEDBlink uses this as a guard. The value is true from the moment a blink is
                // queued until the queued action ends, so a second request in between is ignored.
                if (this.isBlinking != value)
                {
                    this.isBlinking = value;
                    this.RaisePropertyChanged("IsBlinking");
                }
            }
        }
        /// <summary>
        /// Settings of this device
        /// </summary>
        public object Settings { get; set; }
        /// <summary>
        /// Gets the device color
        /// </summary>
        public System.Windows.Media.Color DeviceColor { get; set; } = Colors.Transparent;
        /// <summary>
        /// Gets the USB device port for DFU properties of the device
        /// </summary>
        public string DFUPort { get; set; } = "";

        /// <summary>
        /// Field for the firmware
        /// </summary>
        private string firmware = "";
        /// <summary>
        /// Gets the IP address
        /// </summary>
        public virtual string IPAddress { get; set; } = "";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PMDevice" /> class.
        /// </summary>
        public PMDevice() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PMDevice" /> class.
        /// </summary>
        /// <param name="logger">Messenger service for logging etc</param>
        public PMDevice(IMessenger logger) : this()
        {
            // Only this constructor prepares Channels, SensorList and Settings. The parameterless
            // one leaves SensorList and Settings null, so InitializeAllSensors, Close and
            // SetSettings need an instance built here.
            this.logger = logger;

            // Default of one channel. InitializePowermeter replaces it with the driver's count
            // when the TLPM driver answers getChannels with return code 0.
            this.Channels = 1;
            this.SensorList = new List<Sensor>();
            // The settings record their own type as 'FullTypeName,AssemblyName' in
            // FullClassNameWithDll. Both parts are taken from the PowermeterSettings type itself,
            // so they follow a rename or move of that class.
            this.Settings = new PowermeterSettings();
            (this.Settings as PowermeterSettings).FullClassNameWithDll = typeof(PowermeterSettings).ToString() + "," + typeof(PowermeterSettings).Assembly.GetName().Name;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Executes the queued commands while the device is connected.
        /// </summary>
        public void CommandLoop()
        {
            // Runs on the worker thread, both at the start of UpdateMeasurements and in the
            // sensor-changing branch of UpdateWorkerThread. It drains every action that other
            // threads enqueued.
            if (this.actionQueue.Count > 0)
            {
                while (actionQueue.Count > 0)
                {
                    // A disconnect stops the drain between two actions. Anything still queued
                    // stays there and runs only if a later pass finds the device connected again.
                    if (!this.IsConnected())
                        break;
                    try
                    {
                        Action action;
                        // Actions are taken one at a time. A null entry is skipped instead of
                        // being invoked.
                        if (this.actionQueue.TryDequeue(out action))
                        {
                            if (action != null)
                                action();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing action is logged with its stack trace and the loop moves on to
                        // the next one. One bad command therefore neither blocks the queue nor
                        // ends the worker.
                        this.logger.SaveOnLogfile(this.UniqueIdentifier + "- Error On Command Loop: " + ex.Message + "\n" + ex.StackTrace);
                    }
                }
            }
        }
        /// <summary>
        /// Initializes the powermeter, new method to  allow communication over ethernet and bluetooth.
        /// </summary>
        /// <param name="resrcName">Search string for the powermeter.</param>
        /// <remarks>
        /// "USB0::0x1313::0x8078::P0030322::INSTR"
        /// "USB0::0x1313::0x8078::INSTR"
        /// "ASRL5::INSTR"
        /// "ASRL5::INSTR;serial"  This is the command for an encrypted communication.
        /// "TCPIP0::169.254.6.49::5000::SOCKET"
        /// "BTHLE0::00:80:41:23:87:E0"
        /// "BTHLE0::00:80:41:23:87:E0;serial"  This is the command for an encrypted communication.
        /// </remarks>
        public virtual void InitializePowermeter(string resrcName)
        {
            /////// Example string for usb device
            // USB0::0x1313::0x8078::P0023361::INSTR
            /////// String on COM Port
            // ASRL5::INSTR
            /////// String on Network Socket
            // TCPIP0::169.254.6.49::5000::SOCKET
            /////// String on Bluetooth Low Energy
            // BTHLE0::00:80:41:23:87:E0

            // Buffers for identifying device
            StringBuilder instrumentNameBufferwithoutResourceString = new StringBuilder(256);

            // identificationQuery fills these 256-character buffers. Instrument name, serial
            // number and firmware revision become Name, SerialNumber and Firmware below.
            StringBuilder manufactoryNameBuffer = new StringBuilder(256);
            StringBuilder serialNumberBuffer = new StringBuilder(256);
            StringBuilder firmwareRevision = new StringBuilder(256);
            string secCode = "";
            // An optional security code can follow a ';' in the resource string. For example,
            // 'ASRL5::INSTR;serial' yields resource 'ASRL5::INSTR' and code 'serial'. Only the
            // text between the first and second ';' is kept as the code.
            if (resrcName.Contains(";"))
            {
                string[] actVals = resrcName.Split(';');
                resrcName = actVals[0];
                secCode = actVals[1];
            }
            // Bluetooth LE resources use the three-argument constructor, so the security code is
            // not handed to the driver for them. Every other resource receives the code, which is
            // an empty string when none was given.
            if (resrcName.StartsWith("BTH"))
            {
                this.device = new Thorlabs.TLPMX_32.Interop.TLPMX(resrcName, true, false);
            }
            else
            {
                this.device = new Thorlabs.TLPMX_32.Interop.TLPMX(resrcName, true, false, secCode);
            }
            // The flag reflects only whether a code was present in the resource string, whichever
            // constructor was used.
            IsCommunicationEncrypted = !String.IsNullOrEmpty(secCode);
            //Read info from device
            this.device.identificationQuery(manufactoryNameBuffer, instrumentNameBufferwithoutResourceString, serialNumberBuffer, firmwareRevision);

            //Write all important data to device meber variables
            this.Name = instrumentNameBufferwithoutResourceString.ToString();
            // ResourceName keeps the string without its ';' suffix. InitializeSensor later checks
            // it for 'COM' to decide on a 2 s wait.
            this.ResourceName = resrcName;
            this.SerialNumber = serialNumberBuffer.ToString();
            // Firmware is bound to the UI, so the assignment is dispatched to the UI thread at
            // background priority instead of being made on the calling thread.
            Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
            {
                this.Firmware = firmwareRevision.ToString();
            }, System.Windows.Threading.DispatcherPriority.Background);

            // The calibration text is read with argument 1, and a 'Calibrated:' prefix is replaced
            // and trimmed. 'Calibrated: <date>' therefore becomes '<date>', which
            // IsNewCalibrationNecessary can parse.
            StringBuilder userCalBuffer = new StringBuilder(256);
            this.device.getCalibrationMsg(userCalBuffer, 1);
            string calibmess = userCalBuffer.ToString();
            this.Calibrated = calibmess.Contains("Calibrated:") ? this.Calibrated = calibmess.Replace("Calibrated:", " ").Trim() : calibmess;
            this.NeedsCalibration = IsNewCalibrationNecessary(this.Calibrated);

            // PM16X meters on a serial (ASRL) resource are the only ones marked as battery
            // powered. Initialize then reads their battery voltage.
            if (resrcName.Contains("ASRL") && this is PM16X)
            {
                this.UseBattery = true;
            }

            // Transport flags are chosen by substring, and the first match wins. A 'COM' resource
            // also turns off firmware update support.
            if (resrcName.Contains("COM"))
            {
                this.IsSerialDevice = true;
                this.SupportsFirmwareUpdate = false;
            }
            else if (resrcName.Contains("TCPIP0"))
            {
                this.IsNetworkDevice = true;
            }
            else if (resrcName.Contains("BTHLE"))
            {
                this.IsBluetoothDevice = true;
            }

            // Only the TLPM driver path can report more than one channel. A non-zero return code
            // from getChannels keeps the current channel count.
            if (this.device.IsUsingTLPMDriver())
            {
                ushort chan = 0;
                var ret = this.device.getChannels(out chan);
                if (ret == 0)
                {
                    this.Channels = chan;
                }
            }
            else
            {
                this.Channels = 1;
            }

            // A fresh initialization clears any earlier reconnect request, so ShouldReconnect
            // reports false until the worker ends again.
            this.shouldReconnect = false;
        }
        /// <summary>
        /// Initializes the updating of the device in an extra thread.
        /// </summary>
        public void InitializeDataUpdate()
        {
            // Creates and starts the thread that runs UpdateWorkerThread. It must come after the
            // device is open and after connected is true, because the worker loop exits
            // immediately when connected is false.
            ThreadStart start = new ThreadStart(this.UpdateWorkerThread);
            this.worker = new Thread(start);
            this.worker.Start();
        }

        /// <summary>
        /// Initializes the powermeter
        /// </summary>
        /// <param name="resrcName">Resource name for the powermeter.</param>
        /// <returns>
        /// True if initialization was successfull
        /// </returns>
        public virtual Tuple<bool, String> Initialize(string resrcName)
        {
            // Order matters here. The device must be open before sensors are read, connected must
            // be true before the worker starts, and the worker starts only after every property it
            // reads has been set.
            try
            {
                this.InitializePowermeter(resrcName);
                // Set before sensor setup, so IsConnected already reports true while sensors are
                // created; it is set once more after logging.
                this.connected = true;
                bool sensorAvailable = this.InitializeAllSensors();
                this.logger.SaveOnLogfile("Device initialized: " + this.UniqueIdentifier);
                this.logger.SaveOnLogfile("Serial number: " + this.SerialNumber);
                this.logger.SaveOnLogfile("Firmware: " + this.Firmware);
                this.connected = true;
                if (this.UseBattery)
                {
                    /// Battery voltage, converted to a charge in percent
                    this.device.getBatteryVoltage(out double batteryChargeInPercent);
                    // The raw reading is mapped to a percentage step. For example, 3.8 falls in
                    // the 3.75 to 3.9 band, so BatteryCharge becomes 66.67.
                    this.BatteryCharge = PMDevice.GetBatteryCharge(batteryChargeInPercent);
                }

                // For PM6x meters the visible Name and SerialNumber are replaced by those of the
                // first sensor. Later messages, including the no-sensor result below, then show
                // the sensor's serial.
                if (this.Sensor != null && this is PM6x)
                {
                    this.Name = this.Sensor.Name;
                    this.SerialNumber = this.Sensor.SerialNumber;
                }

                // NeedsUSBDriver follows the driver in use: without the TLPM driver the warning
                // flag is set and a driver name is shown. IsNIVisa mirrors the same flag.
                if (!this.device.IsUsingTLPMDriver())
                {
                    this.NeedsUSBDriver = true;
                    this.USBDriver = "NI-VISA";
                }
                else
                {
                    this.NeedsUSBDriver = false;
                }

                this.IsNIVisa = this.NeedsUSBDriver;

                // The worker is started even when no sensor was found. It keeps trying to create
                // sensors in the branch of UpdateWorkerThread that handles a null Sensor.
                this.InitializeDataUpdate();
                // Having no sensor still counts as a successful initialization. The result is true
                // with 'SerialNumber;NoSensorConnected' so the caller can inform the user. An
                // empty message means at least one sensor was found.
                if (sensorAvailable == false)
                {
                    this.ClearLastErrors();
                    //Returns true because the sensor is created inside this process, user will get an message box. Second value of tuple is information about no sensor.
                    return Tuple.Create(true, this.SerialNumber + ";" + "NoSensorConnected");
                }
            }
            catch (Exception ex)
            {
                // On any failure the PM103 error state is cleared, the driver handle is disposed,
                // and the failure is returned as false with a short message rather than rethrown.
                this.ClearLastErrors();
                this.device?.Dispose();
                this.logger.SaveOnLogfile("Exception on initialize device: " + resrcName + " - " + ex.ToString());
                return Tuple.Create(false, "Error on initialize device " + this.SerialNumber + ".");
            }
            return Tuple.Create(true, "");
        }
        /// <summary>
        /// Initializes all sensors, stores this all in corresponding lists
        /// </summary>
        /// <returns>true if sensor is connected to device i.e. false if no sensor is connected</returns>
        public virtual bool InitializeAllSensors()
        {
            // Becomes true if any channel reports a sensor. InitializeSensor appends each created
            // sensor to SensorList and sets Sensor to it, so the loop must start from an empty
            // list and a null Sensor.
            bool sensorsAreOk = false;
            //Clear sensor list
            this.SensorList.Clear();
            //Sensor settings of the device are there, now he can create the sensors
            this.Sensor = null;
            // Channels are numbered from 1, so a two-channel meter calls InitializeSensor(1) and
            // then InitializeSensor(2). The later channel overwrites Sensor, which is reset to the
            // first list entry afterwards.
            for (ushort i = 1; i <= this.Channels; i++)
            {
                if (this.InitializeSensor(i))
                {
                    sensorsAreOk = true;
                }
            }

            // AreSensorsEqual is true for a single sensor and for several sensors of the same
            // SensorType; with no sensor it keeps its previous value. For example, a Photodiode on
            // channel 1 and a Thermopile on channel 2 make it false.
            if (this.SensorList.Count == 1)
            {
                this.AreSensorsEqual = true;
            }
            else if (this.SensorList.Count > 1)
            {
                this.AreSensorsEqual = true;
                SensorType type = this.SensorList[0].SensorType;
                for (int sensorindex = 1; sensorindex < this.SensorList.Count; ++sensorindex)
                {
                    if (type != this.SensorList[sensorindex].SensorType)
                    {
                        this.AreSensorsEqual = false;
                        break;
                    }
                }
            }

            // The first sensor in channel order becomes the selected one.
            if (this.SensorList.Count >= 1)
            {
                this.Sensor = this.SensorList[0];
            }

            // The settings identifier is Name plus SerialNumber when there is no sensor or the
            // meter is a PM5020. Otherwise it is device serial, sensor SType and sensor serial, so
            // the same meter with a different probe gets separate saved settings.
            if (this.Sensor == null || this is PM5020)
            {
                (this.Settings as PowermeterSettings).UniqueIdentifier = this.Name + this.SerialNumber;
            }
            else
            {
                (this.Settings as PowermeterSettings).UniqueIdentifier = this.SerialNumber + this.Sensor.SType + this.Sensor.SerialNumber;
            }
            (this.Settings as PowermeterSettings).CustomName = this.CustomName;
            (this.Settings as PowermeterSettings).SensorSettings.Clear();
            // Each sensor's SensorSettings identifier is Name, SerialNumber, SType and sensor
            // serial joined together. SetSettings and Close find the matching live sensor by
            // checking that this text contains both the sensor serial and the SType.
            if (this.SensorList.Count > 0)
            {
                this.SensorCH1 = this.SensorList[0];
                SensorSettings temp = new SensorSettings();
                temp.UniqueIdentifier = this.Name + this.SerialNumber + SensorCH1.SType + SensorCH1.SerialNumber;
                (this.Settings as PowermeterSettings).SensorSettings.Add(temp);
                // Burst mode is offered only on PM103 or PM5020 meters, and only for photodiode
                // sensors or photodiode adapters.
                this.SensorCH1.SupportsBurstMode = (this is PM103 || this is PM5020) && (SensorCH1.SensorType == SensorType.Photodiode || SensorCH1.SensorType == SensorType.PhotodiodeAdapter);
                this.logger.SaveOnLogfile("Sensor 1 initialized: " + this.SensorCH1.SerialNumber);
            }
            if (this.SensorList.Count > 1)
            {
                this.SensorCH2 = this.SensorList[1];
                SensorSettings temp = new SensorSettings();
                temp.UniqueIdentifier = this.Name + this.SerialNumber + SensorCH2.SType + SensorCH2.SerialNumber;
                (this.Settings as PowermeterSettings).SensorSettings.Add(temp);
                this.SensorCH2.SupportsBurstMode = (this is PM103 || this is PM5020) && (SensorCH2.SensorType == SensorType.Photodiode || SensorCH2.SensorType == SensorType.PhotodiodeAdapter);
                this.logger.SaveOnLogfile("Sensor 2 initialized: " + this.SensorCH2.SerialNumber);
            }
            // The averaging reset affects only the selected sensor's channel. It is skipped on
            // PM16X and PM5020 meters and for PyroPM103 sensors.
            if (!(this is PM16X) && !(this is PM5020) && this.Sensor != null && !(this.Sensor is PyroPM103))
            {
                /// reset to defualt value because higher AVG leads to 0 value on startup
                this.device?.setAvgCnt(1, this.Sensor.ChannelIndex);
            }

            // ConnectedSensors and the custom name are refreshed after the list is final.
            // MakeValidCustomName reads Sensor and Name, so both must already be set.
            this.ConnectedSensors = (ushort)this.SensorList.Count;
            this.MakeValidCustomName();
            // Copies the identifier computed above, so the device's UniqueIdentifier changes
            // whenever the connected sensor changes.
            this.UniqueIdentifier = (Settings as PowermeterSettings).UniqueIdentifier;

            // On these three models a thermopile sensor is switched out of accelerated mode and
            // its voltage measurement is restarted after setup.
            if ((this is PM100A || this is PM100DAndUSB || this is PM200))
            {
                var thermopile = this.Sensor as Thermopile;
                if (thermopile != null)
                {
                    this.device.setAccelState(false, this.Sensor.ChannelIndex);
                    this.Sensor.RestartMeasurement("Voltage");
                }
            }

            return sensorsAreOk;
        }
        /// <summary>
        /// Sets the logging interval in seconds.
        /// </summary>
        /// <param name="intervalSeconds">The value in seconds.</param>
        public void SetLoggingInterval(double intervalSeconds)
        {
            // Only the selected sensor receives the interval. With no sensor the call does
            // nothing.
            this.Sensor?.SetSecondsToUpdateForLogging(intervalSeconds);
        }
        /// <summary>
        /// Gets the battery charge.
        /// </summary>
        /// <param name="batteryVoltage">The battery voltage.</param>
        /// <returns>The charge value in %</returns>
        public static double GetBatteryCharge(double batteryVoltage)
        {
            // Maps a battery voltage to one of five fixed levels; each lower bound is inclusive.
            // At or above 3.9 gives 100, 3.75 up to 3.9 gives two thirds, 3.6 up to 3.75 gives one
            // third, 3.4 up to 3.6 gives 5, and anything lower, including NaN, gives 0. For
            // example, 3.75 returns 66.67 while 3.74 returns 33.33.
            if (batteryVoltage >= 3.9)
            {
                return 100;
            }
            else if (batteryVoltage < 3.9 && batteryVoltage >= 3.75)
            {
                return 66.66666666666666;
            }
            else if (batteryVoltage < 3.75 && batteryVoltage >= 3.6)
            {
                return 33.33333333333333;
            }
            else if (batteryVoltage < 3.6 && batteryVoltage >= 3.4)
            {
                return 5;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Creates a valid and short custom name. Maximum name length 16.
        /// </summary>
        public void MakeValidCustomName()
        {
            // Without a sensor the device Name is used unchanged, even when it is longer than 16
            // characters.
            if (this.Sensor == null)
            {
                this.CustomName = this.Name;
                return;
            }

            // The sensor serial is preferred. The device serial is used only for sensors without
            // one, such as PM16X sensors, whose identity fields InitializeSensor blanks.
            if (!string.IsNullOrEmpty(this.Sensor.SerialNumber))
            {
                // Two checks are needed because the joined name adds a space. With an 8-character
                // Name and an 8-character serial the sum is 16 and passes the first test, but
                // 'Name serial' has 17 characters, so the second test replaces it with 'PM ' plus
                // the serial.
                if (this.Name.Length + this.Sensor.SerialNumber.Length > 16)
                {
                    this.CustomName = "PM " + this.Sensor.SerialNumber;
                    return;
                }
                this.CustomName = this.Name + " " + this.Sensor.SerialNumber;
                if (this.CustomName.Length > 16)
                {
                    this.CustomName = "PM " + this.Sensor.SerialNumber;
                }
            }
            else
            {
                // Same rule using the device serial. The 'PM ' fallback is not shortened further,
                // so a long serial can still give more than 16 characters.
                if (this.Name.Length + this.SerialNumber.Length > 16)
                {
                    this.CustomName = "PM " + this.SerialNumber;
                    return;
                }
                this.CustomName = this.Name + " " + this.SerialNumber;
                if (this.CustomName.Length > 16)
                {
                    this.CustomName = "PM " + this.SerialNumber;
                }
            }
        }
        /// <summary>
        /// Closes the device and saves the settings of the device to the settings file.
        /// </summary>
        public void Close()
        {
            // Any running recording is stopped before the settings snapshot is taken.
            base.StopRecording();

            // Only PowermeterSettings are updated. Color, custom name and each sensor's live
            // values are copied into it, so the settings object reflects the state at the moment
            // of closing.
            if (this.Settings is PowermeterSettings settings)
            {
                settings.DeviceColor = this.DeviceColor;
                settings.CustomName = this.CustomName;

                foreach (var savedSetting in settings.SensorSettings)
                {
                    foreach (var sensor in this.SensorList)
                    {
                        // A saved entry is matched to a sensor when its identifier contains both
                        // the sensor serial and its SType. Entries or sensors with empty parts are
                        // skipped, because Contains with an empty string would match every
                        // identifier.
                        if (savedSetting != null && !string.IsNullOrEmpty(savedSetting.UniqueIdentifier) && !string.IsNullOrEmpty(sensor.SerialNumber) && !string.IsNullOrEmpty(sensor.SType))
                        {
                            if (savedSetting.UniqueIdentifier.Contains(sensor.SerialNumber) && savedSetting.UniqueIdentifier.Contains(sensor.SType))
                            {
                                UpdateSensorSettings(savedSetting, sensor);
                            }
                        }
                    }
                }
            }
            // Clearing connected makes the worker's loop end. The worker then calls Close once
            // more itself before disposing the device.
            this.connected = false;
        }
        /// <summary>
        /// Determines if the worker thread of the device is running
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            // Reads the flag shared with the worker loop. It is true from Initialize until Close,
            // SetConnected(false) or an error that the worker treats as fatal.
            return this.connected;
        }
        /// <summary>
        /// Sets a value determening if the workerthread is running
        /// </summary>
        /// <param name="connect"></param>
        public void SetConnected(bool connect)
        {
            // Sets the flag directly. False ends UpdateWorkerThread at its next check, which then
            // closes and disposes the device.
            this.connected = connect;
        }
        /// <summary>
        /// Determines if the device should reconnect, needed for PM103. After firmware update the PM103 needs to reconnect.
        /// </summary>
        /// <returns></returns>
        public bool ShouldReconnect()
        {
            // Meant to be read after the worker has finished. InitializePowermeter resets it to
            // false.
            return this.shouldReconnect;
        }
        /// <summary>
        /// Sets the selection state of the device
        /// </summary>
        /// <param name="selected">true if the device is tab  is displayed.</param>
        public void SetSelectionState(bool selected)
        {
            // With a sensor present, the change is queued for the worker, so Selected flips and
            // cached measurement ranges are cleared between two measurement steps. Selected itself
            // is set on the UI thread. Without a sensor it is set immediately. Selected also
            // decides whether an idle, non-logging worker sleeps 750 ms per step in
            // UpdateMeasurements.
            if (this.Sensor != null)
            {
                this.actionQueue.Enqueue(new Action(() =>
                {
                    Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                   {
                       this.Selected = selected;
                   }, System.Windows.Threading.DispatcherPriority.Normal);
                    this.Sensor.MeasurementValueRangesForCompute.Clear();
                }));
            }
            else
            {
                this.Selected = selected;
            }
        }
        /// <summary>
        /// Determines if the sensor is changing
        /// </summary>
        public bool IsChangingSensor => this.sensorChanging;
        /// <summary>
        /// Removes an external sensor from the powermeter while the sensor is changing.
        /// </summary>
        public void RemoveSensor()
        {
            // Acts only while a sensor change is pending. It clears Sensor on the UI thread and
            // resets the flag, after which the worker sees no sensor and retries
            // InitializeAllSensors.
            if (!this.sensorChanging)
            {
                return;
            }

            Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
            {
                this.Sensor = null;
            }, System.Windows.Threading.DispatcherPriority.Normal);
            this.sensorChanging = false;
        }
        /// <summary>
        /// Sets the selected sensor
        /// </summary>
        /// <param name="serialnumber">The serial number of the sensor to set.</param>
        public void SetSelectedSensor(string serialnumber)
        {
            // Without a current sensor there is nothing to switch away from, so the request is
            // dropped.
            if (this.Sensor == null)
            {
                return;
            }

            // The flag is raised before queueing, so UpdateWorkerThread stops measuring and only
            // runs CommandLoop until the queued action clears the flag.
            this.sensorChanging = true;
            // A PM103 photodiode in scope mode is stopped immediately on the calling thread, not
            // inside the queued action.
            if (this.localSensor is PhotoPM103 && (this.localSensor as PhotoPM103).PulsedMode == PM103PhotoState.Scope)
            {
                (this.localSensor as PhotoPM103).StopScopeModeImmediatly();
            }
            // The queued action turns dual mode off, then picks channel 1 or 2 by exact serial
            // comparison. A serial that matches neither channel leaves Sensor unchanged but still
            // clears the flag. SensorList[0] and [1] are the objects InitializeAllSensors also
            // stored in SensorCH1 and SensorCH2.
            this.actionQueue.Enqueue(new Action(() =>
             {
                 this.IsDualMode = false;
                 if (SensorCH1 != null && SensorCH1.SerialNumber.Equals(serialnumber))
                 {
                     Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                 {
                     this.Sensor = this.SensorList[0];
                     this.SensorName = SensorCH1.Name;
                 }, System.Windows.Threading.DispatcherPriority.Normal);
                 }
                 else if (SensorCH2 != null && SensorCH2.SerialNumber.Equals(serialnumber))
                 {
                     Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                     {
                         this.Sensor = this.SensorList[1];
                         this.SensorName = SensorCH2.Name;
                     }, System.Windows.Threading.DispatcherPriority.Normal);
                 }
                 // Range clearing and refresh use localSensor, the field behind Sensor. The flag
                 // is reset last, so measurements resume only after these steps.
                 this.localSensor.MeasurementValueRangesForCompute.Clear();
                 //Update measurement visualisation
                 localSensor.updateMeasurementRanges(true);
                 this.sensorChanging = false;
             }));
        }
        /// <summary>
        /// Sets dual sensor measurement
        /// </summary>
        /// <param name="enable">true to enable dual sensor measurement.</param>
        public void SetDualSensorMeasurement(bool enable)
        {
            // Queued rather than set directly, so the change takes effect between measurement
            // steps on the worker. A queued SetSelectedSensor action sets the flag back to false.
            this.actionQueue.Enqueue(new Action(() =>
            {
                this.IsDualMode = enable;
            }));
        }
        /// <summary>
        /// Sets the settings.
        /// </summary>
        /// <param name="sendedSettings">The settings.</param>
        public bool SetSettings(object sendedSettings)
        {
            try
            {
                // The exact type is required. Any other type, including a subclass of
                // PowermeterSettings, is ignored and the method still returns true.
                if (sendedSettings.GetType() == typeof(PowermeterSettings))
                {
                    PowermeterSettings sendSettings = sendedSettings as PowermeterSettings;
                    PowermeterSettings currentSettings = this.Settings as PowermeterSettings;
                    // Name, color and author are stored in the current settings. The live
                    // CustomName changes only for a non-empty name, while DeviceColor is always
                    // taken over.
                    currentSettings.CustomName = sendSettings.CustomName;
                    currentSettings.DeviceColor = sendSettings.DeviceColor;
                    currentSettings.Author = sendSettings.Author;

                    if (!String.IsNullOrEmpty(sendSettings.CustomName))
                    {
                        this.CustomName = sendSettings.CustomName;
                    }
                    this.DeviceColor = sendSettings.DeviceColor;


                    // Three nested searches run here. For each incoming sensor entry the loop
                    // finds the stored entry with an identical identifier, then the first live
                    // sensor whose serial and SType occur in that identifier. Entries without a
                    // stored twin are ignored, and the breaks limit each entry to one stored entry
                    // and one sensor.
                    for (int i = 0; i < sendSettings.SensorSettings.Count; i++)
                    {
                        for (int j = 0; j < currentSettings.SensorSettings.Count; j++)
                        {
                            if (sendSettings.SensorSettings[i].UniqueIdentifier.Equals(currentSettings.SensorSettings[j].UniqueIdentifier))
                            {
                                var setting = sendSettings.SensorSettings[i];
                                //Search for the correct sensor of this settings
                                for (int sensorIndex = 0; sensorIndex < this.SensorList.Count; sensorIndex++)
                                {
                                    if (setting.UniqueIdentifier.Contains(this.SensorList[sensorIndex].SerialNumber) && setting.UniqueIdentifier.Contains(this.SensorList[sensorIndex].SType))
                                    {
                                        this.SetSensorSettings(setting, currentSettings.SensorSettings[j], this.SensorList[sensorIndex]);
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                // Returns true whenever no exception occurred, even if nothing matched. An
                // exception is logged and yields false.
                return true;
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile("Error on set settings for powermeter " + this.SerialNumber + " : " + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Sets the sensor settings.
        /// </summary>
        /// <param name="newSettings">The new settings.</param>
        /// <param name="sensorSettings">The stored settings of the sensor.</param>
        /// <param name="sensor">The sensor.</param>
        public void SetSensorSettings(SensorSettings newSettings, SensorSettings sensorSettings, Sensor sensor)
        {
            // Works in two phases. First newSettings is copied into the stored sensorSettings,
            // then the same values are applied to the live sensor, with list changes dispatched to
            // the UI thread at background priority. An exception is logged and stops the remaining
            // steps, so a partial update can remain.
            try
            {
                // An empty measurement type or resolution keeps the stored value. Most other
                // fields are copied unconditionally.
                if (!String.IsNullOrEmpty(newSettings.MeasurementType))
                {
                    sensorSettings.MeasurementType = newSettings.MeasurementType;
                }

                if (!String.IsNullOrEmpty(newSettings.Resolution))
                {
                    sensorSettings.Resolution = newSettings.Resolution;
                }
                sensorSettings.Orientation = newSettings.Orientation;
                sensorSettings.TriggerLevel.Value = newSettings.TriggerLevel.Value;
                sensorSettings.Averaging = newSettings.Averaging;
                sensorSettings.Wavelenghts.Clear();
                foreach (var wl in newSettings.Wavelenghts)
                {
                    sensorSettings.Wavelenghts.Add(wl);
                }
                sensorSettings.UsedWavelength = newSettings.UsedWavelength;
                // && binds tighter than ||, so this matches names containing '100USB', or names
                // containing 'PM16' but not 'PM160'. For those meters a non-zero saved wavelength
                // is written straight to the selected Sensor, not to the sensor argument.
                if (this.Name.Contains("100USB") || this.Name.Contains("PM16") && !this.Name.Contains("PM160"))
                {
                    if (sensorSettings.UsedWavelength != 0)
                    {
                        this.Sensor.Wavelength.Value = sensorSettings.UsedWavelength;
                        this.Sensor.SetWavelength(sensorSettings.UsedWavelength);
                    }
                }
                sensorSettings.Attenuations.Clear();
                foreach (var att in newSettings.Attenuations)
                {
                    sensorSettings.Attenuations.Add(att);
                }
                sensorSettings.BeamDiameter.Value = newSettings.BeamDiameter.Value;
                sensorSettings.BeamDiameter.LowerBound = newSettings.BeamDiameter.LowerBound;
                sensorSettings.BeamDiameter.UpperBound = newSettings.BeamDiameter.UpperBound;
                sensorSettings.BeamDiameter.IsUsed = newSettings.BeamDiameter.IsUsed;
                sensorSettings.BeamSize.Value = newSettings.BeamSize.Value;
                sensorSettings.BeamSize.LowerBound = newSettings.BeamSize.LowerBound;
                sensorSettings.BeamSize.UpperBound = newSettings.BeamSize.UpperBound;
                sensorSettings.BeamSize.IsUsed = newSettings.BeamSize.IsUsed;
                sensorSettings.BeamSizeX.Value = newSettings.BeamSizeX.Value;
                sensorSettings.BeamSizeX.LowerBound = newSettings.BeamSizeX.LowerBound;
                sensorSettings.BeamSizeX.UpperBound = newSettings.BeamSizeX.UpperBound;
                sensorSettings.BeamSizeX.IsUsed = newSettings.BeamSizeX.IsUsed;
                sensorSettings.BeamSizeY.Value = newSettings.BeamSizeY.Value;
                sensorSettings.BeamSizeY.LowerBound = newSettings.BeamSizeY.LowerBound;
                sensorSettings.BeamSizeY.UpperBound = newSettings.BeamSizeY.UpperBound;
                sensorSettings.BeamSizeY.IsUsed = newSettings.BeamSizeY.IsUsed;
                sensorSettings.BeamType = newSettings.BeamType;
                sensorSettings.BeamShape = newSettings.BeamShape;

                //Dont take settings if PM103 has power readings setup
                if (this.Sensor is Pyro)
                {
                    // If the selected sensor is a Pyro and any incoming analog responsivity key
                    // contains 'W', the list in newSettings itself is cleared and the stored list
                    // is kept. The later apply step then sees an empty list and leaves the
                    // sensor's responsivities alone. In every other case the stored list is
                    // replaced by the incoming one.
                    bool wHasAdded = false;
                    foreach (var anaSens in newSettings.AnalogResponsivities)
                    {
                        if (!wHasAdded)
                        {
                            if (anaSens.Key.Contains("W"))
                            {
                                wHasAdded = true;
                            }
                        }
                    }
                    if (wHasAdded)
                    {
                        newSettings.AnalogResponsivities.Clear();
                    }
                    else
                    {
                        sensorSettings.AnalogResponsivities.Clear();
                        foreach (var anaSens in newSettings.AnalogResponsivities)
                        {
                            sensorSettings.AnalogResponsivities.Add(anaSens);
                        }
                    }
                }
                else
                {
                    sensorSettings.AnalogResponsivities.Clear();
                    foreach (var anaSens in newSettings.AnalogResponsivities)
                    {
                        sensorSettings.AnalogResponsivities.Add(anaSens);
                    }
                }

                // Position slopes and pulse timing fields are copied as given. They reach the live
                // sensor only for PM102 four-quadrant sensors and PhotoPM103 sensors, further
                // below.
                sensorSettings.PosAnalogSlopes.Clear();
                foreach (var posanaSens in newSettings.PosAnalogSlopes)
                {
                    sensorSettings.PosAnalogSlopes.Add(posanaSens);
                }

                sensorSettings.AveragingMS = newSettings.AveragingMS;
                sensorSettings.TimeBase = newSettings.TimeBase;
                sensorSettings.HorizontalPosition = newSettings.HorizontalPosition;
                sensorSettings.TriggerType = newSettings.TriggerType;

                // Attenuations are applied only when the saved list is non-empty. Each saved value
                // gets the sensor's current attenuation bounds, and the current attenuation is
                // appended if it is missing, so the active value stays selectable.
                if (newSettings.Attenuations.Count > 0)
                {
                    Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                    {
                        // Remove all attentuations which are not supported by the new sensor
                        sensor.Attenuations.Clear();
                        bool needToAddCurrentAttenuation = false;
                        foreach (var att in newSettings.Attenuations)
                        {
                            var limitedWl = new LimitedDouble { Value = att, LowerBound = sensor.Attenuation.LowerBound, UpperBound = sensor.Attenuation.UpperBound };
                            sensor.Attenuations.Add(limitedWl);
                            if (att == sensor.Attenuation.Value)
                            {
                                needToAddCurrentAttenuation = true;
                            }
                        }
                        if (!needToAddCurrentAttenuation)
                        {
                            var limitedWl = new LimitedDouble { Value = sensor.Attenuation.Value, LowerBound = sensor.Attenuation.LowerBound, UpperBound = sensor.Attenuation.UpperBound };
                            sensor.Attenuations.Add(limitedWl);
                        }
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }

                // The wavelength list is rebuilt the same way. For adapters the list holds
                // responsivity values instead, so the current value and bounds come from the
                // adapter's responsivity; for other sensors they come from Wavelength.
                if (newSettings.Wavelenghts.Count > 0)
                {
                    // Clearing and refilling are two separate dispatches at the same priority.
                    // Value and bounds are read on this thread between them and then used by the
                    // second dispatch.
                    Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                    {
                        sensor.Wavelengths.Clear();
                    }, System.Windows.Threading.DispatcherPriority.Background);

                    bool containsWL = false;

                    // These stay 0 for an adapter class not listed below, giving a 0 to 0 range
                    // and a current value of 0.
                    double wlnow = 0;
                    double minwl = 0;
                    double maxwl = 0;

                    if (sensor.SensorType.Equals(SensorType.PhotodiodeAdapter))
                    {
                        if (sensor is PhotoAdapter)
                        {
                            wlnow = (sensor as PhotoAdapter).PhotodiodeResponsivity.Value;
                            minwl = (sensor as PhotoAdapter).PhotodiodeResponsivity.LowerBound;
                            maxwl = (sensor as PhotoAdapter).PhotodiodeResponsivity.UpperBound;
                        }
                        else if (sensor is PhotoAdapterPM103)
                        {
                            wlnow = (sensor as PhotoAdapterPM103).PhotodiodeResponsivity.Value;
                            minwl = (sensor as PhotoAdapterPM103).PhotodiodeResponsivity.LowerBound;
                            maxwl = (sensor as PhotoAdapterPM103).PhotodiodeResponsivity.UpperBound;
                        }
                    }
                    else if (sensor.SensorType.Equals(SensorType.ThermopileAdapter))
                    {
                        if (sensor is ThermoAdapter)
                        {
                            wlnow = (sensor as ThermoAdapter).ThermopileResponsivity.Value;
                            minwl = (sensor as ThermoAdapter).ThermopileResponsivity.LowerBound;
                            maxwl = (sensor as ThermoAdapter).ThermopileResponsivity.UpperBound;
                        }
                        else if (sensor is ThermoAdapterPM5020)
                        {
                            wlnow = (sensor as ThermoAdapterPM5020).ThermopileResponsivity.Value;
                            minwl = (sensor as ThermoAdapterPM5020).ThermopileResponsivity.LowerBound;
                            maxwl = (sensor as ThermoAdapterPM5020).ThermopileResponsivity.UpperBound;
                        }
                    }
                    else if (sensor.SensorType.Equals(SensorType.FourQuadrantAdapter))
                    {
                        wlnow = (sensor as FourQuadrantAdapter).ThermopileResponsivity.Value;
                        minwl = (sensor as FourQuadrantAdapter).ThermopileResponsivity.LowerBound;
                        maxwl = (sensor as FourQuadrantAdapter).ThermopileResponsivity.UpperBound;
                    }
                    else if (sensor.SensorType.Equals(SensorType.PyrosensorAdapter))
                    {
                        if (sensor is PyroAdapter)
                        {
                            wlnow = (sensor as PyroAdapter).PyrosensorResponsivity.Value;
                            minwl = (sensor as PyroAdapter).PyrosensorResponsivity.LowerBound;
                            maxwl = (sensor as PyroAdapter).PyrosensorResponsivity.UpperBound;
                        }
                        else if (sensor is PyroAnalogAdapter)
                        {
                            wlnow = (sensor as PyroAnalogAdapter).PyrosensorResponsivity.Value;
                            minwl = (sensor as PyroAnalogAdapter).PyrosensorResponsivity.LowerBound;
                            maxwl = (sensor as PyroAnalogAdapter).PyrosensorResponsivity.UpperBound;
                        }
                        else if (sensor is PyroAdapterPM103)
                        {
                            wlnow = (sensor as PyroAdapterPM103).PyrosensorResponsivity.Value;
                            minwl = (sensor as PyroAdapterPM103).PyrosensorResponsivity.LowerBound;
                            maxwl = (sensor as PyroAdapterPM103).PyrosensorResponsivity.UpperBound;
                        }
                    }
                    else
                    {
                        // Plain sensors use their wavelength value and limits. For example, saved
                        // 633 and 1064 with a current value of 850 give the list 633, 1064, 850,
                        // all with the sensor's wavelength bounds.
                        wlnow = sensor.Wavelength.Value;
                        minwl = sensor.Wavelength.LowerBound;
                        maxwl = sensor.Wavelength.UpperBound;
                    }

                    Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                    {
                        foreach (var wl in newSettings.Wavelenghts)
                        {
                            var limitedWl = new LimitedDouble { Value = wl, LowerBound = minwl, UpperBound = maxwl };
                            sensor.Wavelengths.Add(limitedWl);
                            // Exact equality decides whether the current value is already in the
                            // list.
                            if (wl == wlnow)
                            {
                                containsWL = true;
                            }
                        }
                        if (!containsWL)
                        {
                            var limitedWl = new LimitedDouble { Value = wlnow, LowerBound = minwl, UpperBound = maxwl };
                            sensor.Wavelengths.Add(limitedWl);
                        }
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }


                // A saved measurement type the sensor does not support falls back to the sensor's
                // first supported type, which ChangeMeasurementType then activates.
                if (!String.IsNullOrEmpty(newSettings.MeasurementType))
                {
                    string setMeasType = newSettings.MeasurementType;

                    if (!sensor.MeasurementTypes.Contains(setMeasType))
                    {
                        setMeasType = sensor.MeasurementTypes[0];
                    }
                    sensor.MeasurementType = setMeasType;

                    sensor.ChangeMeasurementType(sensor.MeasurementType);
                }

                // An averaging count of 0 or less becomes 1.
                sensor.Averaging.Value = newSettings.Averaging;

                if (sensor.Averaging.Value <= 0)
                {
                    sensor.Averaging.Value = 1;
                }

                // A zero beam value stands for 'unset'. A zero value or lower bound becomes 0.01,
                // and a zero upper bound becomes 1000. For example, 0, 0 and 0 give 0.01 within
                // 0.01 to 1000.
                if (newSettings.BeamDiameter != null)
                {
                    sensor.BeamDiameter.Value = newSettings.BeamDiameter.Value == 0 ? 0.01 : newSettings.BeamDiameter.Value;
                    sensor.BeamDiameter.LowerBound = newSettings.BeamDiameter.LowerBound == 0 ? 0.01 : newSettings.BeamDiameter.LowerBound;
                    sensor.BeamDiameter.UpperBound = newSettings.BeamDiameter.UpperBound == 0 ? 1000 : newSettings.BeamDiameter.UpperBound;
                    sensor.BeamDiameter.IsUsed = newSettings.BeamDiameter.IsUsed;
                }
                if (newSettings.BeamSize != null)
                {
                    sensor.BeamSize.Value = newSettings.BeamSize.Value == 0 ? 0.01 : newSettings.BeamSize.Value;
                    sensor.BeamSize.LowerBound = newSettings.BeamSize.LowerBound == 0 ? 0.01 : newSettings.BeamSize.LowerBound;
                    sensor.BeamSize.UpperBound = newSettings.BeamSize.UpperBound == 0 ? 1000 : newSettings.BeamSize.UpperBound;
                    sensor.BeamSize.IsUsed = newSettings.BeamSize.IsUsed;
                }
                // X and Y are applied only as a pair; if either one is null, both are left as they
                // are.
                if (newSettings.BeamSizeX != null && newSettings.BeamSizeY != null)
                {
                    sensor.BeamSizeX.Value = newSettings.BeamSizeX.Value == 0 ? 0.01 : newSettings.BeamSizeX.Value;
                    sensor.BeamSizeX.LowerBound = newSettings.BeamSizeX.LowerBound == 0 ? 0.01 : newSettings.BeamSizeX.LowerBound;
                    sensor.BeamSizeX.UpperBound = newSettings.BeamSizeX.UpperBound == 0 ? 1000 : newSettings.BeamSizeX.UpperBound;

                    sensor.BeamSizeX.IsUsed = newSettings.BeamSizeX.IsUsed;

                    sensor.BeamSizeY.Value = newSettings.BeamSizeY.Value == 0 ? 0.01 : newSettings.BeamSizeY.Value;
                    sensor.BeamSizeY.LowerBound = newSettings.BeamSizeY.LowerBound == 0 ? 0.01 : newSettings.BeamSizeY.LowerBound;
                    sensor.BeamSizeY.UpperBound = newSettings.BeamSizeY.UpperBound == 0 ? 1000 : newSettings.BeamSizeY.UpperBound;
                    sensor.BeamSizeY.IsUsed = newSettings.BeamSizeY.IsUsed;
                }
                // Beam type and shape are always taken over, and SetBeamShape then applies the
                // shape to the sensor.
                sensor.BeamType = newSettings.BeamType;
                sensor.BeamShape = newSettings.BeamShape;
                sensor.SetBeamShape(sensor.BeamShape);

                if (!string.IsNullOrEmpty(newSettings.Resolution))
                {
                    Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                    {
                        sensor.Resolution = newSettings.Resolution;
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }

                // Orientation only applies to four-quadrant sensors and is set on the UI thread.
                if (!string.IsNullOrEmpty(newSettings.Orientation) && sensor is FourQuadrant)
                {
                    Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                    {
                        (sensor as FourQuadrant).Orientation = newSettings.Orientation;
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }

                // Only Pyro sensors take the trigger level, including its bounds and IsUsed flag.
                // SetTriggerLevel then sends the value.
                if (newSettings.TriggerLevel != null)
                {
                    if (sensor is Pyro)
                    {
                        (sensor as Pyro).TriggerLevel.Value = newSettings.TriggerLevel.Value;
                        (sensor as Pyro).TriggerLevel.LowerBound = newSettings.TriggerLevel.LowerBound;
                        (sensor as Pyro).TriggerLevel.UpperBound = newSettings.TriggerLevel.UpperBound;
                        (sensor as Pyro).TriggerLevel.IsUsed = newSettings.TriggerLevel.IsUsed;
                        (sensor as Pyro).SetTriggerLevel((sensor as Pyro).TriggerLevel.Value);
                    }
                }

                // Analog responsivities are applied only on PMAnalog meters using the TLPM driver,
                // and only if the sensor has both an analog voltage and a responsivity. The
                // current responsivity counts as present when an entry lies within 1e-7 of it;
                // otherwise it is appended under its own key.
                if (this is PMAnalog && this.device.IsUsingTLPMDriver())
                {
                    // Only for these devices
                    if (sensor.AnalogVoltageValue != null && sensor.AnalogResponsivity != null)
                    {

                        bool containsResp = false;

                        double rspnow = sensor.AnalogResponsivity.Value;
                        string rspnowdisplay = sensor.AnalogResponsivity.Key;

                        Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                        {
                            // An empty incoming list, including one emptied by the Pyro rule
                            // above, leaves the sensor's list unchanged.
                            if (newSettings.AnalogResponsivities.Count > 0)
                            {
                                sensor.AnalogResponsivities.Clear();
                                foreach (var wl in newSettings.AnalogResponsivities)
                                {
                                    sensor.AnalogResponsivities.Add(wl);
                                    if (Math.Abs(wl.Value - rspnow) < 0.0000001)
                                    {
                                        containsResp = true;
                                    }
                                }
                                if (!containsResp)
                                {
                                    sensor.AnalogResponsivities.Add(new BindKeyDouble(rspnowdisplay, rspnow));
                                }
                            }
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
                // PM102 four-quadrant sensors and adapters get their position output slopes
                // rebuilt the same way. Here the values are compared exactly, and the current
                // slope is appended if missing.
                if (this is PMAnalog)
                {
                    if (sensor is FourQPM102 || sensor is FourQAdapterPM102)
                    {
                        if ((sensor as FourQuadrant).PositonAnalogOutputSlope != null)
                        {
                            double rspnow = (sensor as FourQuadrant).PositonAnalogOutputSlope.Value;
                            string rspnowdisplay = (sensor as FourQuadrant).PositonAnalogOutputSlope.Key;
                            Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                            {
                                if (newSettings.PosAnalogSlopes.Count > 0)
                                {
                                    bool contP = false;
                                    if ((sensor as FourQuadrant).PositonAnalogOutputSlopes != null)
                                    {
                                        (sensor as FourQuadrant).PositonAnalogOutputSlopes.Clear();
                                        foreach (var wl in newSettings.PosAnalogSlopes)
                                        {
                                            (sensor as FourQuadrant).PositonAnalogOutputSlopes.Add(wl);
                                            if (wl.Value == rspnow)
                                            {
                                                contP = true;
                                            }
                                        }
                                        if (!contP)
                                        {
                                            (sensor as FourQuadrant).PositonAnalogOutputSlopes.Add(new BindKeyDouble(rspnowdisplay, rspnow));
                                        }
                                    }
                                }
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                }
                // PhotoPM103 timing is scaled: live AveragingMS is the saved value times 0.01,
                // time base bounds are 100 and 10000 times that, and position bounds 1 and 9999
                // times it. For example, saved 10, 5 and 20 give 0.1, a time base of 50 within 10
                // to 1000, and a position of 2 within 0.1 to 999.9. UpdateInternValues gets the
                // unscaled saved numbers.
                if (sensor is PhotoPM103)
                {
                    (sensor as PhotoPM103).AveragingMS.Value = newSettings.AveragingMS * 0.01;
                    (sensor as PhotoPM103).TimeBase.LowerBound = (sensor as PhotoPM103).AveragingMS.Value * 100;
                    (sensor as PhotoPM103).TimeBase.UpperBound = (sensor as PhotoPM103).AveragingMS.Value * 100 * 100;
                    (sensor as PhotoPM103).TimeBase.Value = ((sensor as PhotoPM103).AveragingMS.Value * 100) * newSettings.TimeBase;
                    (sensor as PhotoPM103).HorizontalPosition.LowerBound = (sensor as PhotoPM103).AveragingMS.Value;
                    (sensor as PhotoPM103).HorizontalPosition.UpperBound = (sensor as PhotoPM103).AveragingMS.Value * 9999;
                    (sensor as PhotoPM103).HorizontalPosition.Value = (sensor as PhotoPM103).AveragingMS.Value * newSettings.HorizontalPosition;

                    (sensor as PhotoPM103).UpdateInternValues(newSettings.AveragingMS, newSettings.TimeBase, newSettings.HorizontalPosition);

                    (sensor as PhotoPM103).SetAutoTrigger(newSettings.TriggerType);
                }
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile("Error on set settings for powermeter " + this.SerialNumber + " : " + ex.Message);
            }
        }
        /// <summary>
        /// Updates the sensor settings.
        /// </summary>
        /// <param name="sensorSettings">The sensor settings.</param>
        /// <param name="sensor">The sensor.</param>
        private void UpdateSensorSettings(SensorSettings sensorSettings, Sensor sensor)
        {
            // Reverse of SetSensorSettings, called from Close. The stored lists are rebuilt from
            // the live sensor, keeping only the numbers and dropping the bounds.
            sensorSettings.Wavelenghts.Clear();
            foreach (var item in sensor.Wavelengths)
            {
                sensorSettings.Wavelenghts.Add(item.Value);
            }
            sensorSettings.UsedWavelength = sensor.Wavelength.Value;
            sensorSettings.Attenuations.Clear();
            foreach (var item in sensor.Attenuations)
            {
                sensorSettings.Attenuations.Add(item.Value);
            }
            sensorSettings.MeasurementType = sensor.MeasurementType;
            sensorSettings.Averaging = sensor.Averaging.Value;
            sensorSettings.BeamDiameter.Value = sensor.BeamDiameter.Value;
            sensorSettings.BeamDiameter.LowerBound = sensor.BeamDiameter.LowerBound;
            sensorSettings.BeamDiameter.UpperBound = sensor.BeamDiameter.UpperBound;
            sensorSettings.BeamDiameter.IsUsed = sensor.BeamDiameter.IsUsed;
            sensorSettings.BeamSizeX.Value = sensor.BeamSizeX.Value;
            sensorSettings.BeamSizeX.LowerBound = sensor.BeamSizeX.LowerBound;
            sensorSettings.BeamSizeX.UpperBound = sensor.BeamSizeX.UpperBound;
            sensorSettings.BeamSizeX.IsUsed = sensor.BeamSizeX.IsUsed;
            sensorSettings.BeamSizeY.Value = sensor.BeamSizeY.Value;
            sensorSettings.BeamSizeY.LowerBound = sensor.BeamSizeY.LowerBound;
            sensorSettings.BeamSizeY.UpperBound = sensor.BeamSizeY.UpperBound;
            sensorSettings.BeamSizeY.IsUsed = sensor.BeamSizeY.IsUsed;
            sensorSettings.BeamShape = sensor.BeamShape;
            sensorSettings.BeamType = sensor.BeamType;
            sensorSettings.Resolution = sensor.Resolution;
            // Analog responsivities are saved only on PMAnalog meters. Position slopes are saved
            // only for PM102 four-quadrant sensors and adapters; a null slope list leaves the
            // stored list empty.
            if (this is PMAnalog)
            {
                sensorSettings.AnalogResponsivities.Clear();
                foreach (var item in sensor.AnalogResponsivities)
                {
                    sensorSettings.AnalogResponsivities.Add(item);
                }
            }
            if (this is PMAnalog && sensor is FourQPM102)
            {
                sensorSettings.PosAnalogSlopes.Clear();
                if ((sensor as FourQPM102).PositonAnalogOutputSlopes != null)
                {
                    foreach (var item in (sensor as FourQPM102).PositonAnalogOutputSlopes)
                    {
                        sensorSettings.PosAnalogSlopes.Add(item);
                    }
                }
            }
            else if (this is PMAnalog && sensor is FourQAdapterPM102)
            {
                sensorSettings.PosAnalogSlopes.Clear();
                if ((sensor as FourQAdapterPM102).PositonAnalogOutputSlopes != null)
                {
                    foreach (var item in (sensor as FourQAdapterPM102).PositonAnalogOutputSlopes)
                    {
                        sensorSettings.PosAnalogSlopes.Add(item);
                    }
                }
            }
            // For PhotoPM103 sensors the trigger type is saved and pulse mode is interrupted, so
            // closing also ends a running pulse measurement.
            if (sensor is PhotoPM103)
            {
                sensorSettings.TriggerType = (sensor as PhotoPM103).Trigger;
                (sensor as PhotoPM103)?.InterruptPulseMode();
            }
        }

        /// <summary>
        /// Happens, when reload and reinit is needed after EEProm update is invalid.
        /// </summary>
        public event EventHandler Reload;
        /// <summary>
        /// Called when [desired action].
        /// </summary>
        /// <param name="e">EventArgs with Text</param>
        protected void OnReload(EventArgs e)
        {
            // Raises Reload on the calling thread. With no subscriber nothing is called.
            this.Reload?.Invoke(this, e);
        }
        /// <summary>
        /// This event is called, when a new sensor was  plugg
        /// </summary>
        public event EventHandler<Sensor> PMSensorChanged;
        /// <summary>
        /// Updates the tasks
        /// </summary>
        public virtual void UpdateMeasurements()
        {
            // Read data loop
            this.CommandLoop();
            // Queued commands run first. If one of them, or a disconnect, cleared connected, this
            // step ends before any read.
            if (this.connected == false)
            {
                return;
            }

            // A sample is recorded while the record stopwatch runs and its limit is not yet
            // reached. Depending on useSecondsForRecord, the limit is elapsed seconds below
            // secondsForLogging or counterRecord below samplesForRecord.
            bool recordSample = this.watchRecord.IsRunning &&
                (this.useSecondsForRecord ? this.watchRecord.Elapsed.TotalSeconds < this.secondsForLogging : this.counterRecord < this.samplesForRecord);

            if (recordSample)
            {
                string index = "";
                // Single-channel meters take the SCPI commands without a number. Multi-channel
                // meters append the selected sensor's channel index, for example 'Read2?'.
                if (this.Channels > 1)
                {
                    index = this.Sensor.ChannelIndex.ToString();
                }
                // Pyro sensors are read only when bit 0x200 of register 4 is set. Otherwise this
                // step records nothing and the next pass checks again.
                if (this.Sensor is Pyro)
                {
                    short reg = 0;
                    device.readRegister(4, out reg);
                    if ((reg & 0x200) != 0)
                    {
                        // FETC? returns the pending result. ABOR and INIT afterwards re-arm the
                        // measurement, continuing the cycle AquireRecord started.
                        device.writeRaw("FETC" + index + "?");
                        uint retVal;
                        StringBuilder buffer = new StringBuilder(252);
                        device.readRaw(buffer, 252, out retVal);
                        double totalms = this.watchRecord.Elapsed.TotalMilliseconds;
                        double measVal;
                        // GetDoubleFromStringData turns 'nan', exact zero and unparsable text into
                        // NaN and handles infinities. GetSelectedRecordMeasurement then converts
                        // the raw value to the chosen measurement type.
                        PMDevice.GetDoubleFromStringData(buffer.ToString(), out measVal);

                        measVal = this.GetSelectedRecordMeasurement(measVal);

                        // Tell PassFailCalculator about the new value.
                        PassFailCalculator.AddMeasValue(measVal);

                        // Each line pairs the elapsed milliseconds with the value formatted to
                        // five significant digits in invariant culture. For example, 0.0012345678
                        // becomes '0.0012346'.
                        string newd = this.FormatData(totalms, measVal.ToString("G5", CultureInfo.InvariantCulture));
                        // The limit is checked again using the time taken after the read, so a
                        // sample that finishes after the time limit is not stored.
                        if (this.useSecondsForRecord && totalms <= (this.secondsForLogging * 1000))
                        {
                            this.helperListRecord.Append(newd);
                            this.helperCounterRecord += 1;
                            this.counterRecord += 1;
                        }
                        else if (!this.useSecondsForRecord && this.counterRecord <= this.samplesForRecord)
                        {
                            this.helperListRecord.Append(newd);
                            this.helperCounterRecord += 1;
                            this.counterRecord += 1;
                        }
                        device.writeRaw("ABOR" + index);
                        device.writeRaw("INIT" + index);
                        this.Sensor.LastMeasurementValidValue = measVal;
                    }
                }
                else
                {
                    // Other sensors use READ?, which in SCPI starts a measurement and returns its
                    // result in one exchange.
                    device.writeRaw("Read" + index + "?");
                    uint bufferLength;
                    StringBuilder measurementValueString = new StringBuilder(252);
                    device.readRaw(measurementValueString, 252, out bufferLength);
                    double totalms = this.watchRecord.Elapsed.TotalMilliseconds;
                    double measVal;
                    PMDevice.GetDoubleFromStringData(measurementValueString.ToString(), out measVal);
                    measVal = this.GetSelectedRecordMeasurement(measVal);

                    // Tell PassFailCalculator about the new value.
                    PassFailCalculator.AddMeasValue(measVal);

                    string newd = this.FormatData(totalms, measVal.ToString("G5", CultureInfo.InvariantCulture));
                    if (this.useSecondsForRecord && totalms <= (this.secondsForLogging * 1000))
                    {
                        this.helperListRecord.Append(newd);
                        this.helperCounterRecord += 1;
                        this.counterRecord += 1;
                    }
                    else if (!this.useSecondsForRecord && this.counterRecord <= this.samplesForRecord)
                    {
                        this.helperListRecord.Append(newd);
                        this.helperCounterRecord += 1;
                        this.counterRecord += 1;
                    }
                    // The converted value is also kept as the sensor's last valid value.
                    this.Sensor.LastMeasurementValidValue = measVal;
                }

                // The buffer is written to the record file every 1000 samples, so memory stays
                // bounded during long recordings.
                if (this.helperCounterRecord >= 1000)
                {
                    this.SaveRecordData(this.helperListRecord.ToString());
                    this.helperListRecord.Clear();
                    this.helperCounterRecord = 0;
                }
            }
            else
            {
                // Outside recording, a meter that is neither selected nor logging sleeps 750 ms
                // before each update. Meters not on screen are therefore polled far less often.
                if (!this.Selected && !this.IsLogging)
                    Thread.Sleep(750);

                // Normal display updates go through the sensor's own UpdateMeasurementValues.
                this.Sensor.UpdateMeasurementValues();
            }

            // Stop recording
            if ((this.watchRecord.IsRunning && ((this.useSecondsForRecord && (this.watchRecord.Elapsed.TotalSeconds > this.secondsForLogging)) || (!this.useSecondsForRecord && this.counterRecord >= this.samplesForRecord))) ||
                (!this.IsRecording && this.helperListRecord.Length > 0))
            {
                // Save rest of data
                if (this.helperCounterRecord >= 0)
                {
                    // Recording ends when the time or sample limit is reached, or when recording
                    // was stopped while data is still buffered. The remaining buffer is written
                    // out first.
                    this.SaveRecordData(this.helperListRecord.ToString());
                }
                this.helperListRecord.Clear();
                this.helperCounterRecord = 0;

                // After saving, the stopwatch is reset, setPowerUnit(0) is sent for power-capable
                // sensors, and the pulse frequency may be saved. The sensor is then restarted in
                // the mode AquireRecord replaced: Current for photodiodes, Voltage for pyro and
                // thermopile sensors.
                this.watchRecord.Reset();
                if (this.Sensor is SensorWithPowerMeasurement)
                {
                    device.setPowerUnit(0, this.Sensor.ChannelIndex);
                }
                this.SaveFrequencyForRecord();
                if (this.Sensor is Photodiode)
                {
                    this.Sensor.RestartMeasurement("Current");
                }
                else if (this.Sensor is Pyro || this.Sensor is Thermopile)
                {
                    this.Sensor.RestartMeasurement("Voltage");
                }
                // Sets the worker back to normal priority, undoing any change made through
                // ChangeWorkerThreadPriority for the recording.
                this.worker.Priority = ThreadPriority.Normal;
            }
        }



        /// <summary>
        /// Updates the worker thread.
        /// </summary>
        public virtual void UpdateWorkerThread()
        {
            bool iscrashed = false;

            // Runs until connected is false. Each pass first calls CheckDeviceSettings, then takes
            // one of three paths: only queued commands while a sensor change is pending, sensor
            // creation when there is no sensor, or one measurement step.
            while (this.connected)
            {
                try
                {
                    this.CheckDeviceSettings();

                    if (!this.connected)
                    {
                        break;
                    }

                    // While a sensor change is pending no measurement is taken. The loop keeps
                    // running CommandLoop so the queued SetSelectedSensor action can finish.
                    if (this.IsChangingSensor)
                    {
                        this.CommandLoop();
                        continue;
                    }
                    else if (this.Sensor == null)
                    {
                        // A successful retry clears the change flag and raises PMSensorChanged
                        // with the new sensor. A failed retry sets sensorChanging and sleeps 250
                        // ms, so later passes take the branch above and run only queued commands
                        // until RemoveSensor clears the flag.
                        if (this.InitializeAllSensors())
                        {
                            this.sensorChanging = false;
                            this.PMSensorChanged?.Invoke(this, this.Sensor);
                        }
                        else
                        {
                            this.sensorChanging = true;
                            Thread.Sleep(250);
                        }
                    }
                    else
                    {
                        this.UpdateMeasurements();
                    }
                }
                catch (Exception ex)
                {
                    // Every exception is logged. The code after the log decides whether to treat
                    // it as a sensor change or end the connection.
                    this.logger.SaveOnLogfile(this.SerialNumber + " : Exception on update values:" + ex.Message + "\n Help : " + ex.HelpLink + "\n Source of Error : " + ex.Source + "\n" + ex.StackTrace);

                    // Exceptions other than ExternalException get code 0 here and therefore end
                    // the connection.
                    uint result = (uint)(ex is ExternalException a ? a.ErrorCode : 0);
                    // For this code the sensor on the selected channel is probed once more. If the
                    // probe fails with either of the two codes below, the error is reclassified as
                    // the sensor-changed code handled next. A successful probe keeps the first
                    // code, which ends the connection.
                    if (0xBFFF0015 == result)
                    {
                        StringBuilder buffer1 = new StringBuilder(256);
                        StringBuilder buffer2 = new StringBuilder(256);
                        StringBuilder producerNumberBuffer = new StringBuilder(256);
                        short txd = 0;
                        short scfa = 0;
                        short eaat = 0;
                        try
                        {
                            this.device.getSensorInfo(buffer1, buffer2, producerNumberBuffer, out txd, out scfa, out eaat, this.Sensor.ChannelIndex);
                        }
                        catch (ExternalException ex2) when (unchecked((int)0xBFFF0011) == ex2.ErrorCode || unchecked((int)0xBFFF0200) == ex2.ErrorCode)
                        {
                            result = 0xBFFC091F;
                        }

                    }
                    // Handle that the sensor on an analog device changed
                    if (0xBFFC091F == result)
                    {
                        // A sensor change keeps the worker alive. The flag stops measurements, and
                        // PMSensorChanged is raised with null so listeners can drop the old
                        // sensor.
                        this.sensorChanging = true;
                        this.PMSensorChanged?.Invoke(this, null);
                    }
                    else
                    {
                        // Any other error ends the loop, which then closes and disposes the
                        // device.
                        this.connected = false;
                    }
                }
            }
            try
            {
                // Close saves settings and clears connected. Its errors are only logged, so the
                // disposal below still runs.
                this.Close();
            }
            catch (Exception ex) { logger.SaveOnLogfile("Error calling Close and end of worker thread: " + ex.ToString()); }

            if (iscrashed)
            {
                try
                {
                    this.ClearLastErrors();

                    // On this path a PM103 asks GetSensorAvailability whether it may reconnect,
                    // while other models always request a reconnect.
                    if (this is PM103)
                    {
                        this.shouldReconnect = this.GetSensorAvailability();
                    }
                    else
                    {
                        this.shouldReconnect = true;
                    }
                }
                catch (Exception ex)
                {
                    this.shouldReconnect = true;
                    this.logger.SaveOnLogfile("Error on close getting last error: " + ex.ToString());
                }
            }

            try
            {
                // Driver details are logged while the device object still exists; then it is
                // disposed and a closed message goes to the status bar.
                this.logger.SaveOnLogfile("Device use TLPMX driver " + this.device.IsUsingTLPMDriver().ToString());
                this.logger.SaveOnLogfile("TLPMX driver support NI Visa " + TLPMX.GetPM100DriverSupport().ToString());
                this.device.Dispose();

                if (this is PM200 & iscrashed)
                {
                    this.logger.DisplayOnStatusBar("PM200CloseError", Category.Info, this.SerialNumber);
                }
                else
                {
                    this.logger.DisplayOnStatusBar("DeviceClosed", Category.Info, this.SerialNumber);
                }

                this.logger.SaveOnLogfile("Device closed: " + this.SerialNumber);
            }
            catch (Exception ex)
            {

                this.logger.SaveOnLogfile("Exception on close device: " + this.SerialNumber + " - " + ex.Message);
            }

            // logger and device are cleared last, so this instance can no longer log or talk to
            // the meter. Reusing it through Initialize requires SetLogger first, because
            // Initialize writes to the logger.
            this.logger = null;
            this.device = null;
        }
        /// <summary>
        /// Checks the device settings and can be used to update settings from the device, called on each iteration of the device thread.
        /// </summary>
        public virtual void CheckDeviceSettings()
        {
            //Dont do anything by default
        }
        /// <summary>
        /// Initializes the sensor. With pyro not ipmlementd.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns> True if a sensor was connected to the powermeter</returns>
        public virtual bool InitializeSensor(ushort channel = 1)
        {
            // Buffers for getSensorInfo: sensor name, serial number and calibration text. They are
            // logged below and copied to the Sensor object at the end.
            StringBuilder buffer1 = new StringBuilder(256);
            StringBuilder buffer2 = new StringBuilder(256);
            StringBuilder producerNumberBuffer = new StringBuilder(256);
            short sensorType = 0;
            short sensorSubType = 0;
            short flags = 0;
            double responsBlen, responsBhigh;
            bool sensorCanMeasEnvTemp;
            string sensorTypeName;
            try
            {
                // One specific error code is treated like an empty socket, and so is any exception
                // that is not an ExternalException. Every other ExternalException is rethrown to
                // InitializeAllSensors and from there to Initialize or the worker.
                this.device.getSensorInfo(buffer1, buffer2, producerNumberBuffer, out sensorType, out sensorSubType, out flags, channel);
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile(ex.ToString());
                if (ex is ExternalException)
                {
                    uint error = (uint)(ex as ExternalException).ErrorCode;
                    if (error != 0xBFFF0011)
                    {
                        this.logger.SaveOnLogfile("Exception on reading the sensor information from the device: " + this.SerialNumber + " - " + ex.ToString());
                        throw;
                    }
                }
                sensorType = 0;
            }
            // Type 0 means no sensor. A PM100Dx then disables its analog output options, and the
            // method returns false without touching SensorList.
            if (sensorType == 0)
            {
                if (this is PM100Dx)
                {
                    (this as PM100Dx).ANOUTFunctionEnabled = false;
                    (this as PM100Dx).AnalogSlopeEnabled = false;
                    (this as PM100Dx).MaxRangdBm.IsUsed = false;
                    (this as PM100Dx).DynRangedB.IsUsed = false;
                    (this as PM100Dx).AnalogXSlope.IsUsed = false;
                    (this as PM100Dx).AnalogYSlope.IsUsed = false;
                }
                return false;
            }
            // The analog output options are enabled again for the first sensor found with the TLPM
            // driver. The X and Y slopes are enabled only on the pro version.
            if (this is PM100Dx && !(this as PM100Dx).ANOUTFunctionEnabled && this.device.IsUsingTLPMDriver())
            {
                (this as PM100Dx).ANOUTFunctionEnabled = true;
                (this as PM100Dx).MaxRangdBm.IsUsed = true;
                (this as PM100Dx).DynRangedB.IsUsed = true;
                (this as PM100Dx).AnalogXSlope.IsUsed = (this as PM100Dx).IsProVersion;
                (this as PM100Dx).AnalogYSlope.IsUsed = (this as PM100Dx).IsProVersion;
            }
            responsBlen = 0;
            responsBhigh = 0;
            this.logger.SaveOnLogfile("Sensor name: " + buffer1.ToString());
            this.logger.SaveOnLogfile("Sensor serial number: " + buffer2.ToString());
            this.logger.SaveOnLogfile("Sensor cal message: " + producerNumberBuffer.ToString());
            this.logger.SaveOnLogfile("Sensor type: " + sensorType.ToString());
            this.logger.SaveOnLogfile("Sensor subType: " + sensorSubType.ToString());
            this.logger.SaveOnLogfile("Sensor flags: " + flags.ToString());
            // Bit 0x100 of the flags marks a sensor that can measure ambient temperature. The
            // value is applied to the Sensor near the end.
            sensorCanMeasEnvTemp = (flags & 0x100) != 0;
            sensorTypeName = "none";
            // sensorType selects the family: 1 photodiode, 2 thermopile, 3 pyro, 5 thermal
            // four-quadrant, matching the names GetSensortype returns. In every family a subtype
            // of 1 means an adapter.
            if (sensorType == 1) //Photodiode
            {
                try
                {
                    // Subtype 1 builds an adapter. For other subtypes, PM16X and PM102 use
                    // CreateDefaultPhotodiodeSensor, and the remaining meters choose a
                    // model-specific photodiode class.
                    if (sensorSubType == 1)
                    {
                        // PM103, PM100Dx and TestPlattform share the PM103 adapter class and
                        // PM5020 has its own. PM101 uses the analog one, and every other model, or
                        // any meter without the TLPM driver, gets the basic PhotoAdapter.
                        if ((this is PM103 || this is PM100Dx || this is TestPlattform) && this.device.IsUsingTLPMDriver())
                        {
                            this.Sensor = new PhotoAdapterPM103(this, this.device, channel, this.logger)
                            {
                                IsAdapter = true,
                                SType = "PhotoAdapter"
                            };
                        }
                        else if (this is PM5020 && this.device.IsUsingTLPMDriver())
                        {
                            this.Sensor = new PhotoAdapterPM5020(this, this.device, channel, this.logger)
                            {
                                IsAdapter = true,
                                SType = "PhotoAdapter"
                            };
                        }
                        else
                        {
                            if (this is PM101 && this.device.IsUsingTLPMDriver())
                            {
                                this.Sensor = new PhotoAnalogAdapter(this, this.device, channel, this.logger)
                                {
                                    IsAdapter = true,
                                    SType = "PhotoAdapter"
                                };
                            }
                            else
                            {
                                this.Sensor = new PhotoAdapter(this, this.device, channel, this.logger)
                                {
                                    IsAdapter = true,
                                    SType = "PhotoAdapter"
                                };
                            }
                        }

                        //Take the default spectral range limits for the Photodiode Adapter
                        this.Sensor.SensorType = SensorType.PhotodiodeAdapter;
                        // Adapters read their allowed responsivity range. The lower limit is
                        // raised to at least 0.001 and both limits are multiplied by 1000 for the
                        // mA/W text; for example, 0.0005 and 0.6 become '1 - 600 mA/W'.
                        this.device.getPhotodiodeResponsivity(1, out responsBlen, channel);
                        this.device.getPhotodiodeResponsivity(2, out responsBhigh, channel);
                        this.SensorName = "Photodiode Adapter";
                        responsBlen = responsBlen < 0.001 ? 0.001 : responsBlen;
                        responsBlen *= 1000;
                        responsBhigh *= 1000;
                        if (this.Sensor is PhotoAdapter)
                        {
                            (this.Sensor as PhotoAdapter).PhotodiodeResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mA/W";
                        }
                        else if (this.Sensor is PhotoAdapterPM103)
                        {
                            (this.Sensor as PhotoAdapterPM103).PhotodiodeResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mA/W";
                        }
                    }
                    else if (this is PM16X || this is PM102)
                    {
                        /// Sensor needs to be initialized after product register is read
                        this.CreateDefaultPhotodiodeSensor(channel, out responsBlen, out responsBhigh, out sensorTypeName);
                        // The default sensor was created on the line above, after the product
                        // register was read.
                        this.logger.SaveOnLogfile("Sensor subtype not found. Creating default sensor.");
                    }
                    else
                    {
                        if ((this is PM103 || this is PM100Dx || this is TestPlattform) && this.device.IsUsingTLPMDriver())
                        {
                            this.Sensor = new PhotoPM103(this, this.device, channel, this.logger);
                        }
                        else if (this is PM5020 && this.device.IsUsingTLPMDriver())
                        {
                            this.Sensor = new PhotoPM5020(this, this.device, channel, this.logger);
                        }
                        else
                        {
                            if (this is PM101 && this.device.IsUsingTLPMDriver())
                            {
                                this.Sensor = new PhotoAnalog(this, this.device, channel, this.logger);
                            }
                            else if (this is PM6x && this.device.IsUsingTLPMDriver())
                            {
                                this.Sensor = new PhotoPM6x(this, this.device, channel, this.logger);
                            }
                            else
                            {
                                this.Sensor = new PhotodiodeWithInputFilterState(this, this.device, channel, this.logger);
                            }
                        }
                        // Subtype bits 0 and 1 both set marks a sensor with a filter slider. For
                        // example, subtype 3 or 7 qualifies and 2 does not.
                        if ((sensorSubType & 3) == 3)
                        {
                            this.Sensor.HasFilterSlider = true;
                        }
                        this.Sensor.SensorType = SensorType.Photodiode;
                        sensorTypeName = "Photodiode";
                        // For real sensors the two limits are wavelengths, used later for the nm
                        // range text.
                        this.device.getWavelength(1, out responsBlen, channel);
                        this.device.getWavelength(2, out responsBhigh, channel);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while building the sensor object is logged and reported as no
                    // sensor on this channel.
                    this.logger.SaveOnLogfile("Error on creating sensor object : " + ex.Message);
                    return false;
                }
                // Photodiodes start in current measurement. Thermopile, pyro and four-quadrant
                // sensors start in voltage below.
                this.Sensor.RestartMeasurement("Current");
            }
            else if (sensorType == 2) //Thermopile
            {
                try
                {
                    if (sensorSubType == 1)
                    {
                        // PM101, PM102 and PM100Dx use the analog thermopile adapter. The SType
                        // set here becomes part of the settings identifiers, so changing the text
                        // would stop saved settings from matching.
                        if ((this is PM101 || this is PM102 || this is PM100Dx) && this.device.IsUsingTLPMDriver())
                        {
                            this.Sensor = new ThermoAnalogAdapter(this, this.device, channel, this.logger)
                            {
                                IsAdapter = true,
                                SType = "ThermoAdapater"
                            };
                        }
                        else if (this is PM5020 && this.device.IsUsingTLPMDriver())
                        {
                            this.Sensor = new ThermoAdapterPM5020(this, this.device, channel, this.logger)
                            {
                                IsAdapter = true,
                                SType = "ThermoAdapater"
                            };
                        }
                        else
                        {
                            this.Sensor = new ThermoAdapter(this, this.device, channel, this.logger)
                            {
                                IsAdapter = true,
                                SType = "ThermoAdapater"
                            };
                        }

                        this.Sensor.SensorType = SensorType.ThermopileAdapter;
                        //Take the default spectral range limits for the Thermopile Adapter
                        this.device.getThermopileResponsivity(1, out responsBlen, channel);
                        this.device.getThermopileResponsivity(2, out responsBhigh, channel);

                        this.SensorName = "Thermopile Adapter";
                        // Same clamping and ×1000 scaling as the photodiode adapter, shown as
                        // mV/W.
                        responsBlen = responsBlen < 0.001 ? 0.001 : responsBlen;
                        responsBlen *= 1000;
                        responsBhigh *= 1000;

                        if (this.Sensor is ThermoAdapterPM5020)
                        {
                            (this.Sensor as ThermoAdapterPM5020).ThermopileResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mV/W";
                        }
                        else if (this.Sensor is ThermoAnalogAdapter)
                        {
                            (this.Sensor as ThermoAnalogAdapter).ThermopileResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mV/W";
                        }
                        else if (this.Sensor is ThermoAdapter)
                        {
                            (this.Sensor as ThermoAdapter).ThermopileResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mV/W";
                        }
                    }
                    else
                    {
                        // Subtypes 2 and 0x12 give a full thermopile sensor, except on PM16X. Any
                        // other subtype, and PM16X always, gets the default thermopile.
                        if ((sensorSubType == 2 || sensorSubType == 0x12) && !(this is PM16X))
                        {
                            if ((this is PM101 || this is PM102 || this is PM100Dx) && this.device.IsUsingTLPMDriver())
                            {
                                this.Sensor = new ThermoAnalog(this, this.device, channel, this.logger);
                            }
                            else if (this is PM5020 && this.device.IsUsingTLPMDriver())
                            {
                                this.Sensor = new ThermoPM5020(this, this.device, channel, this.logger);
                            }
                            else
                            {
                                this.Sensor = new ThermopileWithAccelerationTau(this, this.device, channel, this.logger);
                            }
                            this.Sensor.SensorType = SensorType.Thermopile;
                            sensorTypeName = "Thermopile";
                            this.device.getWavelength(1, out responsBlen, channel);
                            this.device.getWavelength(2, out responsBhigh, channel);
                        }
                        else
                        {
                            /// Sensor needs to be initialized after product register is read
                            this.CreateDefaultThermopileSensor(channel, out responsBlen, out responsBhigh, out sensorTypeName);
                            this.logger.SaveOnLogfile("Sensor subtype not found. Creating default sensor.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logger.SaveOnLogfile("Error on creating sensor object : " + ex.Message);
                    return false;
                }
                // The thermopile branch waits 2 s before restarting the voltage measurement.
                System.Threading.Thread.Sleep(2000);
                this.Sensor?.RestartMeasurement("Voltage");
            }
            else if (sensorType == 3)
            {
                try
                {
                    if (sensorSubType == 1)
                    {
                        if ((this is PM103 || this is PM100Dx) && this.device.IsUsingTLPMDriver())
                        {
                            this.Sensor = new PyroAdapterPM103(this, this.device, channel, this.logger)
                            {
                                IsAdapter = true,
                                SType = "PyroAdapter"
                            };
                        }
                        else if (this is PM5020 && this.device.IsUsingTLPMDriver())
                        {
                            this.Sensor = new PyroAdapterPM5020(this, this.device, channel, this.logger)
                            {
                                IsAdapter = true,
                                SType = "PyroAdapter"
                            };
                        }
                        else
                        {
                            this.Sensor = new PyroAdapter(this, this.device, channel, this.logger)
                            {
                                IsAdapter = true,
                                SType = "PyroAdapter"
                            };
                        }

                        this.Sensor.SensorType = SensorType.PyrosensorAdapter;
                        // The pyro adapter path sets ChannelIndex explicitly after construction.
                        this.Sensor.ChannelIndex = channel;
                        //Take the default spectral range limits for the Pyro Adapter
                        this.device.getPyrosensorResponsivity(1, out responsBlen, channel);
                        this.device.getPyrosensorResponsivity(2, out responsBhigh, channel);

                        this.SensorName = "Pyro Sensor Adapter";
                        // Shown as mV/J after the same clamping and scaling.
                        responsBlen = responsBlen < 0.001 ? 0.001 : responsBlen;
                        responsBlen *= 1000;
                        responsBhigh *= 1000;
                        if (this.Sensor is PyroAdapterPM5020)
                        {
                            (this.Sensor as PyroAdapterPM5020).PyrosensorResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mV/J";
                        }
                        else if (this.Sensor is PyroAdapterPM103)
                        {
                            (this.Sensor as PyroAdapterPM103).PyrosensorResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mV/J";
                        }
                        else if (this.Sensor is PyroAdapter)
                        {
                            (this.Sensor as PyroAdapter).PyrosensorResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mV/J";
                        }
                    }
                    else
                    {
                        // Non-adapter pyro sensors always come from CreateDefaultPyroSensor, which
                        // picks the class by model.
                        this.CreateDefaultPyroSensor(channel, out responsBlen, out responsBhigh, out sensorTypeName);
                        //Sensor needs to be initialized after product register is read
                    }
                }
                catch (Exception ex)
                {
                    this.logger.SaveOnLogfile("Error on creating sensor object : " + ex.Message);
                    return false;
                }
                this.Sensor?.RestartMeasurement("Voltage");
            }
            else if (sensorType == 5)
            {
                try
                {
                    if (sensorSubType == 1)
                    {
                        // Four-quadrant adapters read thermopile responsivity limits before the
                        // class is chosen, and the limits are scaled the same way.
                        this.device.getThermopileResponsivity(1, out responsBlen, channel);
                        this.device.getThermopileResponsivity(2, out responsBhigh, channel);
                        responsBlen = responsBlen < 0.001 ? 0.001 : responsBlen;
                        responsBlen *= 1000;
                        responsBhigh *= 1000;
                        // With the TLPM driver, a four-quadrant adapter class is chosen by model.
                        // Without it, the input is switched with setInputAdapterType(2) and, after
                        // a 1 s pause, handled as a plain thermopile adapter.
                        if (this.device.IsUsingTLPMDriver())
                        {
                            if (this is PM102)
                            {
                                this.Sensor = new FourQAdapterPM102(this, this.device, channel, this.logger)
                                {
                                    IsAdapter = true,
                                    SType = "4QAdapter"
                                };
                            }
                            else if (this is PM5020)
                            {
                                this.Sensor = new FourQAdapterPM5020(this, this.device, channel, this.logger)
                                {
                                    IsAdapter = true,
                                    SType = "4QAdapter"
                                };
                            }
                            else
                            {
                                this.Sensor = new FourQuadrantAdapter(this, this.device, channel, this.logger)
                                {
                                    IsAdapter = true,
                                    SType = "4QAdapter"
                                };
                            }
                            this.Sensor.SensorType = SensorType.FourQuadrantAdapter;
                            this.Sensor.ChannelIndex = channel;
                            //Take the default spectral range limits for the Thermopile Adapter
                            this.SensorName = "Thermal 4Q Adapter";
                            (this.Sensor as FourQuadrantAdapter).ThermopileResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mV/W";
                        }
                        else
                        {
                            this.device.setInputAdapterType(2, channel);
                            //Wait a bit until the eeprom of the sensor is read!!!
                            Thread.Sleep(1000);
                            this.Sensor = new ThermoAdapter(this, this.device, channel, this.logger)
                            {
                                IsAdapter = true
                            };
                            this.Sensor.SensorType = SensorType.ThermopileAdapter;
                            this.Sensor.ChannelIndex = channel;
                            //Take the default spectral range limits for the Thermopile Adapter
                            this.SensorName = "Thermopile Adapter";
                            (this.Sensor as ThermoAdapter).ThermopileResponsivityRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " mV/W";
                        }
                    }
                    else
                    {
                        // Non-adapter type 5 sensors become four-quadrant sensors on the TLPM
                        // driver and plain thermopiles otherwise.
                        if (this.device.IsUsingTLPMDriver())
                        {
                            if (this is PM102)
                            {
                                this.Sensor = new FourQPM102(this, this.device, channel, this.logger);

                            }
                            else if (this is PM5020)
                            {
                                this.Sensor = new FourQPM5020(this, this.device, channel, this.logger);

                            }
                            else
                            {
                                this.Sensor = new FourQuadrant(this, this.device, channel, this.logger);
                            }
                            this.Sensor.SensorType = SensorType.FourQuadrant;
                            this.Sensor.ChannelIndex = channel;
                            sensorTypeName = "Thermal 4Q";
                        }
                        else
                        {
                            this.Sensor = new Thermopile(this, this.device, channel, this.logger);
                            this.Sensor.SensorType = SensorType.Thermopile;
                            this.Sensor.ChannelIndex = channel;
                            sensorTypeName = "Thermopile";
                        }
                        this.device.getWavelength(1, out responsBlen, channel);
                        this.device.getWavelength(2, out responsBhigh, channel);
                    }
                    //Sensor needs to be initialized after product register is read
                }
                catch (Exception ex)
                {
                    this.logger.SaveOnLogfile("Error on creating sensor object : " + ex.Message);
                    return false;
                }
                this.Sensor?.RestartMeasurement("Voltage");
            }
            // Only the exact PM16X type, not a subclass, keeps sensor details on the meter itself.
            // SensorName and WavelengthRange are filled and the Sensor's identity fields are
            // blanked; for example, limits 400 and 1100 give '400 - 1100 nm'.
            if (this.GetType() == typeof(PM16X))
            {
                this.SensorName = sensorTypeName;
                this.WavelengthRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " nm";
                this.Sensor.Name = string.Empty;
                this.Sensor.SerialNumber = string.Empty;
                this.Sensor.Calibration = string.Empty;
                this.Sensor.SType = string.Empty;
                this.Sensor.WavelengthRange = string.Empty;
            }
            else
            {
                // Other meters show no device-level sensor text. A full sensor gets name, serial,
                // calibration, SType and wavelength range, while an adapter keeps the SType it got
                // when it was created and gets no range.
                if (!this.Sensor.IsAdapter)
                {
                    this.SensorName = string.Empty;
                    this.WavelengthRange = string.Empty;
                    this.Sensor.Name = buffer1.ToString();
                    this.Sensor.SerialNumber = buffer2.ToString();
                    this.Sensor.Calibration = producerNumberBuffer.ToString();
                    // The sensor's calibration text is checked with the same 360-day rule as the
                    // meter's.
                    this.Sensor.NeedsCalibration = IsNewCalibrationNecessary(this.Sensor.Calibration);
                    this.Sensor.SType = sensorTypeName;
                    this.Sensor.WavelengthRange = responsBlen.ToString("0") + " - " + responsBhigh.ToString("0") + " nm";
                }
                else
                {
                    this.SensorName = string.Empty;
                    this.WavelengthRange = string.Empty;
                    this.Sensor.Name = buffer1.ToString();
                    this.Sensor.SerialNumber = buffer2.ToString();
                    this.Sensor.Calibration = producerNumberBuffer.ToString();
                    this.Sensor.NeedsCalibration = IsNewCalibrationNecessary(this.Sensor.Calibration);
                }
            }

            //needs to wait til USB connection is back (microcontroller needs to restart)
            if (this.ResourceName.Contains("COM"))
            {
                // This runs once per initialized channel, so a 'COM' resource adds 2 s for each
                // sensor.
                Thread.Sleep(2000);
            }

            // Four-quadrant sensors refresh their zeroing position before the generic setup.
            if (this.Sensor is FourQuadrant)
            {
                (this.Sensor as FourQuadrant).updateZeroingPosValue();
            }

            // Final generic setup on the new sensor. It is appended to SensorList only after these
            // calls return, so an exception here leaves it out of the list.
            this.Sensor.CanMeasTemperature = sensorCanMeasEnvTemp;
            this.Sensor.updateSettings(true);
            this.Sensor.UpdateWavelengthSource();

            // Add Sensor to list
            SensorList.Add(this.Sensor);

            return true;
        }
        // Replaces the messenger. It is needed before reusing the instance after the worker has
        // cleared logger.
        public void SetLogger(IMessenger logger) => this.logger = logger;
        /// <summary>
        /// Finds a resources on a powermeter
        /// </summary>
        /// <returns>List of all resources found</returns>
        public List<string> FindResources()
        {
            // Returns every usable resource string. Failures while enumerating are logged, and the
            // entries found so far are returned.
            List<string> devList = new List<string>();
            //Create new instance of testDev
            Thorlabs.TLPMX_32.Interop.TLPMX testDev = null;
            try
            {
                // A scratch driver object on a default handle is used only for the search and is
                // disposed on every path.
                testDev = new TLPMX(new System.Runtime.InteropServices.HandleRef().Handle);
                // The extra information lookup is turned off before resources are counted.
                testDev.setLookForInfoOnSearch(false);
                uint devCount = 0;
                try
                {
                    testDev.findRsrc(out devCount);
                    this.logger.SaveOnLogfile("Find resources method find : " + devCount);
                }
                catch (Exception ex)
                {
                    // If counting fails, the empty list is returned immediately.
                    testDev?.Dispose();
                    this.logger.SaveOnLogfile("Error on calling findRsrc : " + ex.ToString());
                    return devList;
                }
                for (uint i = 0; i < devCount; i++)
                {
                    StringBuilder resourceName = new StringBuilder(1024);
                    try
                    {
                        // Each index is read into its own 1024-character buffer. An error on one
                        // index is logged and the search continues with the next.
                        testDev.getRsrcName(i, resourceName);
                        this.logger.SaveOnLogfile("Find dev : " + resourceName);
                        string retStr = resourceName.ToString();
                        // If device is already active then skip further steps
                        if (retStr.Contains("no_device") || retStr.Equals("no_device"))
                        {
                            continue;
                        }

                        // Serial resources are kept only when PowermeterTypeOnComport recognizes
                        // the attached model.
                        if (retStr.Contains("ASRL"))
                        {
                            if (!String.IsNullOrEmpty(this.PowermeterTypeOnComport(retStr)))
                            {
                                devList.Add(retStr);
                            }
                        }
                        else
                        {
                            // A '::0::INSTR' ending is shortened to '::INSTR' before splitting.
                            if (resourceName.ToString().Contains("::0::INSTR"))
                            {
                                retStr = resourceName.ToString().Replace("::0::INSTR", "::INSTR");
                            }
                            // Splitting on ':' characters with empty entries removed turns
                            // 'a::b::c::P0001234::INSTR' into five parts. Index 3 must contain
                            // digits, searched from the right, so 'P0001234' gives 1234 and is
                            // accepted. A field without digits gives an empty match and is
                            // rejected.
                            string[] resrcString = retStr.ToString().Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            //USB
                            int serial = 0;
                            if (resrcString.Length == MaxResourceSplitted || resrcString.Length == MaxResourceSplitted2)
                            {
                                int index = 3;
                                string value = System.Text.RegularExpressions.Regex.Match(resrcString[index],
                                    @"\d+", System.Text.RegularExpressions.RegexOptions.RightToLeft).Value;
                                if (value != null && int.TryParse(value, out serial))
                                {
                                    devList.Add(retStr);
                                }
                            }
                            //Network
                            else if (retStr.StartsWith("TCPIP") && resrcString.Length == MaxNetResourceSplitted)
                            {
                                devList.Add(retStr);
                            }
                            //BTLE
                            else if (retStr.StartsWith("BTHLE"))
                            {
                                devList.Add(retStr);
                            }
                            else
                            {
                                // Any other string is logged and left out of the list.
                                this.logger.SaveOnLogfile("Found pm not avaliable " + retStr);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.logger.SaveOnLogfile("Error searching Device.\nError : " + ex.Message + ".");
                    }
                }
                testDev?.Dispose();
            }
            catch (Exception ex)
            {
                testDev?.Dispose();
                this.logger.SaveOnLogfile("Error on find resource : " + ex.ToString());
            }
            return devList;
        }
        /// <summary>
        /// Gets the type of the powermeter on COM port. Only needed to identify PM160T and PM160 on serial port
        /// </summary>
        /// <param name="resourceString">The resource string.</param>
        /// <returns>
        /// string with Model name
        /// </returns>
        public string PowermeterTypeOnComport(string resourceString)
        {
            // Works as a chain: COM number from the resource string, then the Plug and Play device
            // ID of that port from WMI, then the PID, then a fixed PID-to-model table. Anything
            // missing along the way gives an empty string, and FindResources then drops the
            // resource.
            var comport = this.DetermineComport(resourceString);
            if (string.IsNullOrEmpty(comport))
            {
                return string.Empty;
            }

            var pnpdeviceID = this.GetPNPDeviceID(comport);
            var PID = "0";
            // A PID is looked up only for IDs containing '1313'. Other IDs keep '0', which matches
            // no entry below.
            if (pnpdeviceID.Contains("1313"))
            {
                PID = this.GetPIDFromDescription(pnpdeviceID);
            }

            // Virtual: Full serial port native
            if (PID.Equals("807B") || PID.Equals("8073"))
            {
                return "PM160";
            }
            // Standard: Full serial port native
            else if (PID.Equals("8074") || PID.Equals("807C"))
            {
                return "PM160T";
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Determines whether calibration is necessary or not.
        /// </summary>
        /// <param name="calibrationDate">The calibration date as string</param>
        /// <returns>
        /// 	<c>true</c> if [is new calibration necessary] [the specified calibration date]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNewCalibrationNecessary(string calibrationDate)
        {
            try
            {
                // Empty text means there is no calibration information and is not flagged. Text
                // containing 'not' or 'Not' is always flagged.
                if (string.IsNullOrEmpty(calibrationDate))
                {
                    return false;
                }

                if (calibrationDate.Contains("not") || calibrationDate.Contains("Not"))
                {
                    return true;
                }

                // If any of these fragments occurs, the text is parsed as a German date; otherwise
                // the current culture is tried, and text that will not parse counts as not due. A
                // German-looking string that fails to parse throws and lands in the empty catch,
                // which also returns false.
                string[] germanMonth = new string[] { "z", "k", "ai", "uli", "uni", "ä" };
                bool isGerman = false;
                DateTime date = DateTime.Now;
                foreach (var item in germanMonth)
                {
                    if (calibrationDate.Contains(item))
                    {
                        isGerman = true;
                        break;
                    }
                }
                if (isGerman)
                {
                    CultureInfo provider = new CultureInfo("de-DE");
                    date = DateTime.Parse(calibrationDate, provider.DateTimeFormat);
                }
                else
                {
                    if (!DateTime.TryParse(calibrationDate, out date))
                    {
                        return false;
                    }
                }

                // A calibration is due at 360 days or more. For example, a date 359 days back
                // gives false and 360 days back gives true; a future date gives a negative span
                // and false.
                TimeSpan available = DateTime.Now - date;
                if (available.TotalDays >= 360)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static bool IsCustomCalibrationOlder(string customCalDate, string factoryCalDate)
        {
            try
            {
                // Missing text, or 'not'/'Not' on either side, returns true.
                if (string.IsNullOrEmpty(customCalDate) || string.IsNullOrEmpty(factoryCalDate))
                {
                    return true;
                }

                if (customCalDate.Contains("not") || customCalDate.Contains("Not") || factoryCalDate.Contains("not") || factoryCalDate.Contains("Not"))
                {
                    return true;
                }

                // Each date is checked separately for German fragments. Unlike in
                // IsNewCalibrationNecessary the loop does not stop early, so both flags are
                // evaluated.
                string[] germanMonth = new string[] { "z", "k", "ai", "uli", "uni", "ä" };
                bool isGermanCustom = false;
                bool isGermanFactory = false;
                foreach (var item in germanMonth)
                {
                    if (customCalDate.Contains(item))
                    {
                        isGermanCustom = true;
                    }

                    if (factoryCalDate.Contains(item))
                    {
                        isGermanFactory = true;
                    }
                }
                DateTime date = DateTime.Now;
                if (isGermanFactory)
                {
                    CultureInfo provider = new CultureInfo("de-DE");
                    date = DateTime.Parse(factoryCalDate, provider.DateTimeFormat);
                }
                else
                {
                    // A factory or custom date that cannot be parsed gives false, the opposite of
                    // the missing-text case above.
                    if (!DateTime.TryParse(factoryCalDate, out date))
                    {
                        return false;
                    }
                }
                DateTime dateCustom = DateTime.Now;
                if (isGermanCustom)
                {
                    CultureInfo provider = new CultureInfo("de-DE");
                    dateCustom = DateTime.Parse(customCalDate, provider.DateTimeFormat);
                }
                else
                {
                    if (!DateTime.TryParse(customCalDate, out dateCustom))
                    {
                        return false;
                    }
                }


                // Only the calendar dates are compared, so a custom calibration made on the same
                // day as the factory one is not older.
                if (dateCustom.Date < date.Date)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Creates the default sensor. Needed if  PM16 or PM100USB readings or PM103, old driver or PM102
        /// </summary>
        /// <param name="chIndex">The channel index.</param>
        private void CreateDefaultPhotodiodeSensor(ushort chIndex, out double min, out double max, out string stype)
        {
            // The exact PM16X type gets its own photodiode class, which takes no channel argument.
            // Other meters use the generic Photodiode on the requested channel. In both cases
            // ChannelIndex is then forced to 1 and the wavelength limits are read from channel 1.
            if (this.GetType() == typeof(PM16X))
            {
                this.Sensor = new PhotoPM16x(this, this.device, this.logger);
            }
            else
            {
                this.Sensor = new Photodiode(this, this.device, chIndex, this.logger);
            }
            this.Sensor.SensorType = SensorType.Photodiode;
            this.Sensor.ChannelIndex = 1;
            stype = "Photodiode";
            this.device.getWavelength(1, out min, this.Sensor.ChannelIndex);
            this.device.getWavelength(2, out max, this.Sensor.ChannelIndex);
        }
        /// <summary>
        /// Creates the default sensor. Needed if  PM16 or PM100USB readings or PM103, old driver or PM102
        /// </summary>
        /// <param name="chIndex">The channel index.</param>
        private void CreateDefaultThermopileSensor(ushort chIndex, out double min, out double max, out string stype)
        {
            // Same pattern for thermopiles: PM16X gets its own class, others the generic
            // Thermopile, and channel 1 is forced before the limits are read.
            if (this.GetType() == typeof(PM16X))
            {
                this.Sensor = new ThermopilePM16X(this, this.device, this.logger);
            }
            else
            {
                this.Sensor = new Thermopile(this, this.device, chIndex, this.logger);
            }
            this.Sensor.SensorType = SensorType.Thermopile;
            this.Sensor.ChannelIndex = 1;
            stype = "Thermopile";
            this.device.getWavelength(1, out min, this.Sensor.ChannelIndex);
            this.device.getWavelength(2, out max, this.Sensor.ChannelIndex);

            // Only for Thermal Sensor
            if (this.GetType() == typeof(PM16X) && this.Name.Equals("PM160T") && max > 10600)
            {
                // A PM160T whose upper wavelength limit is above 10600 is renamed. The new Name is
                // what MakeValidCustomName and the record header later use.
                this.Name = "PM160T-HP";
            }
        }
        /// <summary>
        /// Creates the default sensor. Needed if  PM16 or PM100USB readings or PM103, old driver or PM102
        /// </summary>
        /// <param name="chIndex">The channel index.</param>
        private void CreateDefaultPyroSensor(ushort chIndex, out double min, out double max, out string stype)
        {
            // Picks the pyro class by model and driver. Unlike the two helpers above, it does not
            // force ChannelIndex to 1 and reads the limits from the sensor's own channel index.
            if ((this is PM103 || this is PM100Dx) && this.device.IsUsingTLPMDriver())
            {
                this.Sensor = new PyroPM103(this, this.device, chIndex, this.logger);
            }
            else if (this is PM5020 && this.device.IsUsingTLPMDriver())
            {
                this.Sensor = new PyroPM5020(this, this.device, chIndex, this.logger);
            }
            else
            {
                this.Sensor = new Pyro(this, this.device, chIndex, this.logger);
            }

            this.Sensor.SensorType = SensorType.Pyrosensor;
            stype = "Pyro Sensor";
            this.device.getWavelength(1, out min, this.Sensor.ChannelIndex);
            this.device.getWavelength(2, out max, this.Sensor.ChannelIndex);
        }
        /// <summary>
        /// Determines the COM port of the resource string
        /// </summary>
        /// <param name="resourceString">resource string</param>
        /// <returns>COMx</returns>
        private string DetermineComport(string resourceString)
        {
            // Takes the text before the first ':' and drops its first four characters. For
            // example, 'ASRL5::INSTR' gives '5' and 'ASRL12::INSTR' gives '12'; a first part of
            // four characters or fewer gives an empty string.
            var split = resourceString.Split(':');
            if (split != null && split.Length > 0)
            {
                if (split[0].Length > 4)
                {
                    return split[0].Trim().Substring(4);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Gets the  PNP device ID from the specified COM port identifier.
        /// </summary>
        /// <param name="comportId">string with COM port id i.e. 3</param>
        /// <returns>PNPDeviceID as string</returns>
        private string GetPNPDeviceID(string comportId)
        {
            string pnpdeviceID = null;
            // Queries all serial ports through WMI and returns the PNPDeviceID of the first port
            // whose caption names this COM number. No match yields an empty string.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    string caption = queryObj["Caption"].ToString();
                    // The caption ends with the port in parentheses, so "COM5)" matches "(COM5)"
                    // but not "(COM15)".
                    if (!string.IsNullOrEmpty(caption) && caption.Contains("COM" + comportId + ")"))
                    {
                        pnpdeviceID = queryObj["PNPDeviceID"].ToString();
                        if (!string.IsNullOrEmpty(pnpdeviceID))
                        {
                            return pnpdeviceID;
                        }
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Gets the PID from a PNP device description
        /// </summary>
        /// <param name="description">PNP description</param>
        /// <returns>PID as string G.e. 8073</returns>
        private string GetPIDFromDescription(string description)
        {
            // Splits the ID on backslashes and returns the last four characters of the first
            // segment containing 'PID'. For example, 'USB\VID_AAAA&PID_BBBB\X1' gives 'BBBB'; no
            // such segment gives an empty string.
            var splitted = description.Split('\\');
            foreach (var item in splitted)
            {
                if (item.Contains("PID"))
                {
                    return item.Substring(item.Length - 4, 4);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Changes the priority of the worker thread.
        /// </summary>
        /// <param name="threadPriority">The thread priority.</param>
        public override void ChangeWorkerThreadPriority(ThreadPriority threadPriority)
        {
            // worker exists only after InitializeDataUpdate has run. UpdateMeasurements sets the
            // priority back to Normal when a recording ends.
            this.worker.Priority = threadPriority;
        }
        /// <summary>
        /// Aquires one value for recording
        /// </summary>
        public override void AquireRecord()
        {
            // Prepares the selected channel for recording. Any measurement is aborted, the sensor
            // is configured for current (photodiodes) or voltage (all others), and pyro sensors
            // are armed with ABORt and INIT after 10 ms. UpdateMeasurements then reads with FETC?
            // for pyro and READ? otherwise, and restores the normal mode when recording stops.
            string index = "";
            if (this.Channels > 1)
            {
                index = this.Sensor.ChannelIndex.ToString();
            }
            //Abort any Measurement
            device.writeRaw("ABORt" + index);
            //configure measurement for aquisition of n aquisitions 
            if (this.Sensor is Photodiode)
            {
                device.writeRaw("CONF" + index + ":Current");
            }
            else
            {
                device.writeRaw("CONF" + index + ":Voltage");
            }

            if (this.Sensor is Pyro)
            {
                //Start Measurement
                System.Threading.Thread.Sleep(10);
                device.writeRaw("ABORt" + index);
                device.writeRaw("INIT" + index);
            }
        }
        /// <summary>
        /// Gets the selected record measurement.
        /// </summary>
        /// <param name="measVal">The meas val.</param>
        /// <returns>The calculated record measurement.</returns>
        protected double GetSelectedRecordMeasurement(double measVal)
        {
            // The sensor's zero offset is removed only for sensors with power measurement, and
            // never on PM400 or PMAnalog meters.
            if (!(this is PM400) && !(this is PMAnalog) && this.Sensor is SensorWithPowerMeasurement)
            {
                measVal -= (this.Sensor as SensorWithPowerMeasurement).zeroOffsetValue;
            }

            // Calculate power from photocurrent.
            double power = measVal / this.Sensor.currentlySetResponsivity;

            // Correct for attenuation.  This needs to be done to both power- and power-related measurement.
            if (!this.GetType().Equals(typeof(PM16X)))
            {
                // The attenuation is given in dB: 3 dB multiplies by about 1.995 and 10 dB by 10.
                // PM16X meters skip this step.
                power *= Math.Pow(10.0, this.Sensor.Attenuation.Value / 10.0);
            }

            // Example for 'PowerdBm': 0.001 W gives 10*log10(1) = 0 dBm, and 0.01 W gives 10 dBm.
            // Zero, negative or NaN power returns negative infinity.
            if (this.Sensor.MeasurementType.Equals("Power"))
            {
                return power;
            }
            if (this.Sensor.MeasurementType.Equals("PowerdBm"))
            {
                if (power > 0.0)
                {
                    return 10 * Math.Log10(power * 1000.0);
                }
                return double.NegativeInfinity;
            }
            // Irradiance divides power by the sensor's BeamArea and multiplies by 100. For
            // example, 0.5 W over an area of 2 gives 25.
            if (this.Sensor.MeasurementType.Equals("Irradiance"))  // [W/m²]
            {
                return power / this.Sensor.BeamArea * 100;      // convert [W/cm²] to [W/m²]
            }
            // Fluence and Energy start from the offset-corrected raw value, not from power.
            // Fluence divides it by BeamArea and multiplies by 100. Energy divides by the
            // responsivity and applies the attenuation factor, on PM16X as well.
            if (this.Sensor.MeasurementType.Equals("Fluence"))     // [J/m²]
            {
                return measVal / this.Sensor.BeamArea * 100;    // convert [J/cm²] to [J/m²]
            }
            if (this.Sensor.MeasurementType.Equals("Energy"))
            {
                return measVal / this.Sensor.currentlySetResponsivity * Math.Pow(10.0, this.Sensor.Attenuation.Value / 10.0);
            }
            else
            {
                // Any other measurement type returns the offset-corrected raw value unchanged.
                return measVal;
            }
        }
        /// <summary>
        /// Write the record header for the record file.
        /// </summary>
        public override void WriteRecordHeader()
        {
            // Writes a semicolon-separated header to fileRecord in this order: application name
            // and version, meter and sensor identity, responsivity for adapters or wavelength
            // otherwise, sample rate for PM103 and PM5020 sensor types, range, start time and
            // column titles.
            try
            {
                // The application executable is looked up in the entry assembly's folder. If this
                // fails the product line is skipped, but the blank line below is still written.
                string exeFileDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                string name = System.Diagnostics.FileVersionInfo.GetVersionInfo(exeFileDirectory + "\\Thorlabs Optical Parameter Monitor.exe").ProductName;
                string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(exeFileDirectory + "\\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                fileRecord.WriteLine(name + " " + version);
            }
            catch { }
            fileRecord.WriteLine("");
            fileRecord.WriteLine("Power Meter;" + this.Name);
            fileRecord.WriteLine("Power Meter SN;" + this.SerialNumber);
            fileRecord.WriteLine("Sensor;" + this.Sensor.Name);
            fileRecord.WriteLine("Sensor SN;" + this.Sensor.SerialNumber);
            fileRecord.WriteLine("Sensor Type;" + this.Sensor.SType);
            // Adapter checks run in this order and the first match wins, so a class deriving from
            // an earlier one gets that earlier line.
            if (this.Sensor is PhotoAdapter)
            {
                fileRecord.WriteLine("Responsivity; " + (this.Sensor as PhotoAdapter).PhotodiodeResponsivity.Value.ToString("G5") + " A/W");
            }
            else if (this.Sensor is PhotoAdapterPM103)
            {
                fileRecord.WriteLine("Responsivity; " + (this.Sensor as PhotoAdapterPM103).PhotodiodeResponsivity.Value.ToString("G5") + " A/W");
            }
            else if (this.Sensor is ThermoAdapter)
            {
                fileRecord.WriteLine("Responsivity; " + (this.Sensor as ThermoAdapter).ThermopileResponsivity.Value.ToString("G5") + " V/W");
            }
            else if (this.Sensor is ThermoAdapterPM5020)
            {
                fileRecord.WriteLine("Responsivity; " + (this.Sensor as ThermoAdapterPM5020).ThermopileResponsivity.Value.ToString("G5") + " V/W");
            }
            else if (this.Sensor is PyroAdapter)
            {
                fileRecord.WriteLine("Responsivity; " + (this.Sensor as PyroAdapter).PyrosensorResponsivity.Value.ToString("G5") + " V/J");
            }
            else if (this.Sensor is PyroAnalogAdapter)
            {
                fileRecord.WriteLine("Responsivity; " + (this.Sensor as PyroAnalogAdapter).PyrosensorResponsivity.Value.ToString("G5") + " V/J");
            }
            else if (this.Sensor is PyroAdapterPM103)
            {
                fileRecord.WriteLine("Responsivity; " + (this.Sensor as PyroAdapterPM103).PyrosensorResponsivity.Value.ToString("G5") + " V/J");
            }
            else if (this.Sensor is FourQuadrantAdapter)
            {
                fileRecord.WriteLine("Responsivity; " + (this.Sensor as FourQuadrantAdapter).ThermopileResponsivity.Value.ToString("G5") + " V/W");
            }
            else
            {
                fileRecord.WriteLine("Wavelength;" + this.Sensor.Wavelength.Value.ToString("F0") + " nm");
            }
            if (this.Sensor is PhotoPM103)
            {
                // isHighSampling chooses between the two sample rate lines. PhotoPM103 also
                // records whether it is in PEAK or CW mode.
                if (this.isHighSampling)
                {
                    fileRecord.WriteLine("Sample rate;100 ksps");
                }
                else
                {
                    fileRecord.WriteLine("Sample rate;1 ksps");
                }

                fileRecord.WriteLine("Mode;" + ((this.Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK ? "PEAK" : "CW"));
            }
            else if (this.Sensor is PyroPM103 || this.Sensor is PyroPM5020 || this.Sensor is PyroAdapterPM5020)
            {
                if (this.isHighSampling)
                {
                    fileRecord.WriteLine("Sample rate;100 ksps");
                }
                else
                {
                    fileRecord.WriteLine("Sample rate;1 ksps");
                }
            }
            //Is AutoRange ?
            if (this.Sensor is SensorWithPowerMeasurement && (this.Sensor as SensorWithPowerMeasurement).AutoRange)
            {
                // Auto range is reported only for sensors with power measurement that have
                // AutoRange on. Otherwise the key of the current range is written.
                fileRecord.WriteLine("Range;Auto");
            }
            else
            {
                fileRecord.WriteLine("Range;" + this.Sensor.MeasurementValueRange.Key);
            }

            string toDay = "";
            // The start time is the date part of the English-culture string (the text before the
            // first space) followed by a 24-hour time. If that fails, the current culture's full
            // string is used instead.
            CultureInfo provider = new CultureInfo("en");
            DateTime dateTime = DateTime.Now;
            try
            {
                toDay = dateTime.ToString(provider);
                toDay = toDay.Substring(0, toDay.IndexOf(" "));
                toDay += dateTime.ToString(" HH:mm:ss");
            }
            catch (Exception)
            {
                toDay = dateTime.ToString();
            }
            fileRecord.WriteLine("Start of Measurement ; " + toDay);
            // Four-quadrant sensors get two extra position columns unless high sampling is on.
            // Adapters report positions in a.u., other sensors in mm.
            if (this.Sensor is FourQuadrant && !this.isHighSampling)
            {
                string unit = "mm";
                if (this.Sensor is FourQuadrantAdapter)
                {
                    unit = "a.u.";
                }

                fileRecord.WriteLine("Time (ms);" + this.Sensor.MeasurementType + " (" + this.Sensor.MeasurementUnit + ");Position X (" + unit + ");Position Y (" + unit + ")");
            }
            else
            {
                fileRecord.WriteLine("Time (ms);" + this.Sensor.MeasurementType + " (" + this.Sensor.MeasurementUnit + ")");
            }
        }
        /// <summary>
        /// Quickly connects to the device and gets the device type and closes the resource
        /// </summary>
        /// <param name="resourceName">Resource identifier or ip address for network devices</param>
        /// <returns>Name of the device connected e.G PM103, if communication fails returns empty sting</returns>
        public static string ConnectToGetTypeAndClose(string resourceName)
        {
            // Opens the resource briefly, sends the IEEE 488.2 identification query and returns
            // the second comma-separated field, the model. For example, 'Maker,ModelX,123,1.0'
            // returns 'ModelX'. Fewer than three fields, or any error, give an empty string, and
            // the temporary device is always disposed.
            Thorlabs.TLPMX_32.Interop.TLPMX tempDevice = null;
            string retVal = string.Empty;
            try
            {
                string secStr = "";
                // Same ';' handling as InitializePowermeter, including not passing the code for
                // Bluetooth LE resources.
                if (resourceName.Contains(";"))
                {
                    string[] actVals = resourceName.Split(';');
                    resourceName = actVals[0];
                    secStr = actVals[1];
                }

                if (resourceName.StartsWith("BTHLE"))
                {
                    tempDevice = new Thorlabs.TLPMX_32.Interop.TLPMX(resourceName, true, false);
                }
                else
                {
                    tempDevice = new Thorlabs.TLPMX_32.Interop.TLPMX(resourceName, true, false, secStr);
                }
                tempDevice.writeRaw("*IDN?");
                System.Text.StringBuilder stringBuilder = new StringBuilder(1024);
                uint lengthOfBuffer;
                tempDevice.readRaw(stringBuilder, 1024, out lengthOfBuffer);
                string processString = stringBuilder.ToString();
                if (!String.IsNullOrEmpty(processString))
                {
                    string[] processStringSplitted = processString.Split(',');
                    if (processStringSplitted != null && processStringSplitted.Length > 2)
                    {
                        retVal = processStringSplitted[1];
                    }
                }
            }
            catch (Exception)
            {
                retVal = string.Empty;
            }
            finally
            {
                tempDevice?.Dispose();
            }
            return retVal;
        }
        /// <summary>
        /// Opens the connection to check if a sensor is present.
        /// </summary>
        /// <param name="resourceName">Resource Name of the device.</param>
        /// <param name="logger">The messenger interface for logging.</param>
        /// <returns>
        /// True if a sensor is present, false if the device has no sensor or an error has occured.
        /// </returns>
        public static bool HasSensor(string resourceName, IMessenger logger)
        {
            // Strings without '::' return false without opening anything.
            if (!resourceName.Contains("::"))
            {
                return false;
            }

            Thorlabs.TLPMX_32.Interop.TLPMX tempDevice = null;
            try
            {
                // Opens with the first flag false, unlike the other two open paths, and asks only
                // about channel 1. A non-zero sensor type means a sensor is present.
                tempDevice = new Thorlabs.TLPMX_32.Interop.TLPMX(resourceName, false, false);
                StringBuilder instrumentNameBufferwithoutResourceString = new StringBuilder(256);
                StringBuilder manufactoryNameBuffer = new StringBuilder(256);
                StringBuilder serialNumberBuffer = new StringBuilder(256);
                short txd = 0;
                short scfa = 0;
                short eaat = 0;
                tempDevice.getSensorInfo(instrumentNameBufferwithoutResourceString, manufactoryNameBuffer, serialNumberBuffer, out txd, out scfa, out eaat, 1);
                tempDevice?.Dispose();
                if (txd != 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // On failure the instrument status is reset, one error entry is read and logged,
                // and the handle is disposed. Errors during this cleanup are swallowed.
                if (tempDevice != null)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(15);
                        tempDevice.writeRaw("*CLS;*SRE 0;*ESE 0;:STAT:PRES\n");
                        System.Threading.Thread.Sleep(15);
                        StringBuilder errorBuffer = new StringBuilder(255);
                        uint bufferLength;
                        tempDevice.writeRaw("SYST:ERR?\n");
                        tempDevice.readRaw(errorBuffer, 255, out bufferLength);
                        logger.SaveOnLogfile("Device close with error: " + errorBuffer.ToString());
                    }
                    catch { }
                    tempDevice?.Dispose();
                }
                logger.SaveOnLogfile("Error on getting sensor info: " + ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Enables and disables NI VISA search for USB devices
        /// </summary>
        /// <param name="enable">True to enable</param>
        public static void EnableDisableNIVisaSearchForUSBDevices(bool enable)
        {
            try
            {
                // Forwards to the driver's static switch. Failures are ignored.
                Thorlabs.TLPMX_32.Interop.TLPMX.UseNIVisa(enable);
            }
            catch { }
        }
        /// <summary>
        /// Enables and disables search for devices.
        /// </summary>
        /// <param name="enable">True to enable.</param>
        /// <param name="logger">The messenger service logging</param>
        public static void EnableDisableSearchForNetDevices(bool enable, IMessenger logger)
        {
            // A scratch driver object on a default handle exists only to change the search setting
            // and is disposed afterwards. Exceptions from creating it or from the setter reach the
            // caller.
            Thorlabs.TLPMX_32.Interop.TLPMX tempDevice = new Thorlabs.TLPMX_32.Interop.TLPMX(new System.Runtime.InteropServices.HandleRef().Handle);
            tempDevice.setEnableNetSearch(enable);
            tempDevice?.Dispose();
        }
        /// <summary>
        /// Enables and disables search for Bluetooth devices
        /// </summary>
        /// <param name="enable">True to enable.</param>
        /// <param name="logger">The messenger service logging</param>
        public static void EnableDisableSearchForBluetoothDevices(bool enable, IMessenger logger)
        {
            // Same pattern for the Bluetooth search setting, with exceptions also reaching the
            // caller.
            Thorlabs.TLPMX_32.Interop.TLPMX tempDevice = new Thorlabs.TLPMX_32.Interop.TLPMX(new System.Runtime.InteropServices.HandleRef().Handle);
            tempDevice.setEnableBthSearch(enable);
            tempDevice?.Dispose();
        }
        /// <summary>
        /// Sets the net mask for ethernet searching.
        /// </summary>
        /// <param name="mask">The new mask. E.G 169.*.*.* </param>
        /// <param name="logger">The messanger for logging.</param>
        public static void SetNetMaskSearchForNetDevices(string mask, IMessenger logger)
        {
            Thorlabs.TLPMX_32.Interop.TLPMX tempDevice = null;
            try
            {
                // Unlike the two setters above, a failure here is logged instead of thrown.
                tempDevice = new Thorlabs.TLPMX_32.Interop.TLPMX(new System.Runtime.InteropServices.HandleRef().Handle);
                tempDevice.setNetSearchMask(mask);
                logger.SaveOnLogfile("Set net mask for ethernet device search to: " + mask);
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile(ex.ToString());
            }
            tempDevice?.Dispose();
        }
        /// <summary>
        /// Gets the sensortype.
        /// </summary>
        /// <param name="index">The index. Reference to TLPM -> Sensor Class -> SensTypes enum.</param>
        /// <param name="subIndex">Type of the sens sub. Reference to TLPM -> Sensor Class -> SensTypeSubTypes enum.</param>
        /// <param name="useTLPMDriver">If the device is using the TLPM driver</param>
        /// <returns>The string of the sensor name e.g 'Pyroelectric Adapter'</returns>
        public static string GetSensortype(int index, int subIndex, bool useTLPMDriver)
        {
            // Read sensor name and if adapter
            string tempStr = string.Empty;
            // Maps the driver's sensor type and subtype to display text, where subtype 1 marks an
            // adapter; for example, (3, 1) gives 'Pyroelectric Adapter'. For type 5, a non-adapter
            // is 'Thermal 4Q' only with the TLPM driver, matching InitializeSensor. An unknown
            // type returns an empty string.
            if (index == 1)
            {
                if (subIndex == 1)
                {
                    tempStr = "Photodiode Adapter";
                }
                else
                {
                    tempStr = "Photodiode";
                }
            }
            else if (index == 2)
            {
                if (subIndex == 1)
                {
                    tempStr = "Thermopile Adapter";
                }
                else
                {
                    tempStr = "Thermopile";
                }
            }
            else if (index == 3)
            {
                if (subIndex == 1)
                {
                    tempStr = "Pyroelectric Adapter";
                }
                else
                {
                    tempStr = "Pyroelectric";
                }
            }
            else if (index == 5)
            {
                if (subIndex == 1)
                {
                    tempStr = "Thermopile Adapter";
                }
                else
                {
                    if (useTLPMDriver)
                    {
                        tempStr = "Thermal 4Q";
                    }
                    else
                    {
                        tempStr = "Thermopile";
                    }
                }
            }
            return tempStr;
        }
        /// <summary>
        /// Measures the current frequency of the device and saves it beside the record file.
        /// </summary>
        protected void SaveFrequencyForRecord()
        {
            try
            {
                // Only pyro sensors and PM103 photodiodes in PEAK mode have a pulse frequency to
                // save. It is measured on the selected channel and written with two decimals to a
                // file named after the record path plus '_frequency'. Errors are logged, not
                // thrown.
                if (this.Sensor is Pyro || (this.Sensor is PhotoPM103 && (this.Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
                {
                    double freqRead = 0;
                    this.device.measFreq(out freqRead, this.Sensor.ChannelIndex);
                    File.WriteAllText(this.pathForRecord + "_frequency", (freqRead).ToString("F2"));
                }
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile("Failed to write frequency: " + ex.ToString());
            }
        }
        /// <summary>
        /// Parses the value of the powermeter.
        /// </summary>
        /// <param name="resultAsString">The result as string from the device.G.e 1.234E-2</param>
        /// <param name="lastSeenMeasurementValue">The parsed value.</param>
        public static void GetDoubleFromStringData(string resultAsString, out double lastSeenMeasurementValue)
        {
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            // Any text containing 'nan' becomes 'NaN', which the invariant-culture conversion
            // below turns into double.NaN.
            if (resultAsString.Equals("nan") || resultAsString.Contains("nan"))
            {
                resultAsString = "NaN";
            }
            // Infinity arrives with or without a trailing dot, for example '-inf.' or 'inf', and
            // surrounding whitespace is ignored.
            if (resultAsString.Trim().Equals("-inf.") || resultAsString.Trim().Equals("-inf"))
            {
                lastSeenMeasurementValue = double.NegativeInfinity;
                return;
            }
            if (resultAsString.Trim().Equals("inf.") || resultAsString.Trim().Equals("inf"))
            {
                lastSeenMeasurementValue = double.PositiveInfinity;
                return;
            }
            try
            {
                double num = Convert.ToDouble(resultAsString, invariantCulture);
                // A parsed value of exactly zero is reported as NaN, since only ±0 is smaller in
                // magnitude than double.Epsilon. Text that does not parse also gives NaN. For
                // example, '1.234E-2' gives 0.01234 and '0' gives NaN.
                lastSeenMeasurementValue = (Math.Abs(num) < double.Epsilon) ? double.NaN : num;
            }
            catch
            {
                lastSeenMeasurementValue = double.NaN;
            }
        }
        /// <summary>
        /// Clears the last error, only for PM103 device.
        /// </summary>
        private void ClearLastErrors()
        {
            try
            {
                // Only a PM103 with an open device is handled. Status registers are reset with
                // short pauses before and after, then one SYST:ERR? entry is read after 100 ms and
                // logged. Any error is logged and swallowed, so callers on failure paths are not
                // interrupted.
                if (this.device != null && this is PM103)
                {
                    System.Threading.Thread.Sleep(15);
                    device.writeRaw("*CLS;*SRE 0;*ESE 0;:STAT:PRES\n");
                    System.Threading.Thread.Sleep(15);
                    StringBuilder errorBuffer = new StringBuilder(255);
                    uint bufferLength;
                    device.writeRaw("SYST:ERR?");
                    System.Threading.Thread.Sleep(100);
                    device.readRaw(errorBuffer, 255, out bufferLength);
                    this.logger.SaveOnLogfile(this.UniqueIdentifier + " close with error: " + errorBuffer.ToString());
                }
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile("Error on clearing last errors: " + ex.ToString());
            }
        }
        /// <summary>
        /// Check if the device is realy recovering and not just a sensorerror. Only for PM103 device.
        /// </summary>
        /// <returns>True if device is working</returns>
        private bool GetSensorAvailability()
        {
            // Reads register 4 and returns whether bit 256 is set. Without a device it returns
            // false.
            if (this.device == null)
            {
                return false;
            }

            short reg = 0;
            short statb = 4;
            this.device.readRegister(statb, out reg);
            if ((reg & 256) == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Logs the error message.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void LogErrorMessage(string message)
        {
            // The serial number is prepended with no separator, so messages carry their own
            // leading separator.
            this.logger.SaveOnLogfile(SerialNumber + message);
        }
        /// <summary>
        /// This function blinks the physical LED on the device panel. 
        /// </summary>
        /// <param name="secondsToBlink">Defines the on period of the LED. 
        /// (The off state is always 250 ms)</param>
        public void LetLEDBlink(int secondsToBlink)
        {
            // IsBlinking is set before queueing and cleared at the end of the queued action, so
            // requests made while one is pending or running are ignored. If the worker never runs
            // the queue, the flag stays set.
            if (this.IsBlinking)
            {
                return;
            }

            this.IsBlinking = true;
            // The blink runs on the worker thread and holds it for secondsToBlink seconds,
            // checking every 250 ms, so measurements pause meanwhile.
            this.actionQueue.Enqueue(new Action(() =>
                 {
                     try
                     {
                         // These three models get the SCPI identify-blink command. All others get
                         // a fixed raw write, the same wait, and then two SYST:ERR? reads.
                         if (this.Name.Equals("PM103E") || this.Name.Equals("PM100D3") || this.Name.Equals("PM100D2"))
                         {
                             device.writeRaw("SYSTem:IDENtify:BLINk");
                             System.Diagnostics.Stopwatch myWatch = new System.Diagnostics.Stopwatch();
                             myWatch.Start();
                             while (myWatch.Elapsed.TotalSeconds < secondsToBlink)
                             {
                                 Thread.Sleep(250);
                             }
                             myWatch.Stop();
                         }
                         else
                         {
                             device.writeRaw("asdf");
                             //since I did not find a better solution than waiting here,
                             //if we have the blocking serial port, our effectivly blocking the main thread from executing another LED blink too early
                             System.Diagnostics.Stopwatch myWatch = new System.Diagnostics.Stopwatch();
                             myWatch.Start();
                             while (myWatch.Elapsed.TotalSeconds < secondsToBlink)
                             {
                                 Thread.Sleep(250);
                             }
                             myWatch.Stop();
                             device.writeRaw("SYST:ERR?");
                             StringBuilder errorBuffer = new StringBuilder(256);
                             uint bufferLength;
                             device.readRaw(errorBuffer, 256, out bufferLength);
                             device.writeRaw("SYST:ERR?");
                             device.readRaw(errorBuffer, 256, out bufferLength);
                         }
                     }
                     catch (Exception ex)
                     {
                         this.logger.SaveOnLogfile(ex.ToString());
                     }
                     // Reset even after an exception, because the catch above only logs.
                     this.IsBlinking = false;

                 }));
        }
        /// <summary>
        /// Determines if the PC hat a VPN connection.
        /// </summary>
        /// <returns>True if the PC has a VPN connection</returns>
        public bool IsVNPConnected()
        {
            // Returns true as soon as one interface is up and is either point-to-point or an
            // Ethernet adapter whose lower-cased description contains one of three keywords. If
            // the OS reports no network at all, the answer is false.
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                foreach (System.Net.NetworkInformation.NetworkInterface netInt in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (netInt.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        if (netInt.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ppp || (netInt.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet && (netInt.Description.ToLower().Contains("cisco") || netInt.Description.ToLower().Contains("citrix") || netInt.Description.ToLower().Contains("vpn"))))
                        {
                            if (netInt.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        // Explicit interface implementation that forwards to the recording state kept by
        // RecordData.
        bool IBaseDevice.IsRecording
        {
            get => base.IsRecording;
            set => base.IsRecording = value;
        }
    }
}
