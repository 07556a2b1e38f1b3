/*
 * Drives a temperature and humidity sensor through the TLTSP driver. FindResources lists matching
 * resources, and Initialize opens one, reads its identity and offset limits, then starts a worker
 * thread. While the connected flag stays true, that thread runs queued commands and refreshes
 * readings about once a second. Setters and commands called from the UI only enqueue actions, so
 * device calls happen on the worker thread, and their results are sent back to the UI through
 * Common.FireActionOnUI. Two external thermistor objects are created or dropped as their channels
 * report values, and the state mirrored in a TempSensSettings object is written back on Close.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Prism.Mvvm;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TSP;

namespace TemperatureSensor
{
    /// <summary>
    /// Each SupportedUnits entry joins a unit symbol and a label with a semicolon. ValidTypes lists
    /// the two thermistor classes that UpdateMeasurements creates at runtime.
    /// </summary>
    [Device(Name = "0x80F8&TSP01")]
    [DeviceInfo(BaseKeys = new string[] { "80F8" },
        DeviceClass = "Temperature Sensor",
        HasSensor = false,
        ValidTypes = new Type[]
        {
            typeof(ExtThermistor1),
            typeof(ExtThermistor2),
        },
        SupportedUnits = new string[]
        {
            "°C;Temperature",
            "°F;Temperature",
            "%;Percent",
        },
        Region = "DevicesTabTSPRegion") ]
    public class TSP01 : BindableBase, IBaseDevice
    {
        // Initialize sets this to "TSP01-" followed by the serial number, so serial "M00123" gives
        // "TSP01-M00123"; it also becomes the starting CustomName.
        public string UniqueIdentifier { get; set; }

        private string customName;
        public string CustomName {
            get => customName;
            set {
                // The equality guard stops a repeated value from raising PropertyChanged again.
                // Each real change is copied into Settings so that Close and SetSettings read the
                // same name.
                if ( customName == value ) return;
                customName = value;
                if ( Settings != null ) ( Settings as TempSensSettings ).CustomName = customName;
                RaisePropertyChanged(nameof(CustomName));
            }
        }
        public object Settings { get; set; }
        public string ResourceName { get; set; }

        // These label entries are filled by Initialize from identificationQuery, and Index orders
        // them under the "Temperature Sensor" node.
        [SettingsAttribute( Binding = "Name", ClassType = typeof( TSP01 ),
            ControlType = "Label", Index = 0, MethodToCall = "", Name = "Name", Node = "Temperature Sensor",
            PropertyType = typeof( string ), Unit = "" )]
        public string Name { get; set; }

        [SettingsAttribute( Binding = "SerialNumber", ClassType = typeof( TSP01 ),
            ControlType = "Label", Index = 1, MethodToCall = "", Name = "SerialNumber", Node = "Temperature Sensor",
            PropertyType = typeof( string ), Unit = "" )]
        public string SerialNumber { get; set; }

        [SettingsAttribute( Binding = "Firmware", ClassType = typeof( TSP01 ),
            ControlType = "Label", Index = 3, MethodToCall = "", Name = "FirmwareRevision", Node = "Temperature Sensor",
            PropertyType = typeof( string ), Unit = "" )]
        public string Firmware { get; set; }

        public bool SupportsFirmwareUpdate { get; set; }

        // The measurement setters run only on the UI thread, when the device is Selected.
        // Otherwise UpdateMeasurements writes the backing fields directly, without change
        // notification.
        [MeasurementAttribute( Name = "Humidity", Binding = "Humidity", Unit = "%", PropertyType = typeof( double ),
            ClassType = typeof( TSP01 ) )]
        public double Humidity
        {
            get => humidity;
            set
            {
                // Exact double comparison; an identical reading raises no PropertyChanged.
                if ( humidity == value ) return;
                humidity = value;
                RaisePropertyChanged( nameof( Humidity ) );
            }
        }

        [MeasurementAttribute( Name = "ExtNTCTempCelsius", Binding = "TemperatureC", Unit = "°C",
            PropertyType = typeof( double ), ClassType = typeof( TSP01 ) )]
        public double TemperatureC
        {
            get => temperatureC;
            set
            {
                if ( temperatureC == value ) return;
                temperatureC = value;
                RaisePropertyChanged( nameof( TemperatureC ) );
            }
        }

        [MeasurementAttribute( Name = "ExtNTCTempFahrenheit", Binding = "TemperatureF", Unit = "°F",
            PropertyType = typeof( double ), ClassType = typeof( TSP01 ) )]
        public double TemperatureF
        {
            get => temperatureF;
            set
            {
                if ( temperatureF == value ) return;
                temperatureF = value;
                RaisePropertyChanged( nameof( TemperatureF ) );
            }
        }

        public bool UseBattery { get; set; }
        public double BatteryCharge { get; set; }
        public bool Selected { get; set; }

        // There is no equality guard here, so every assignment rewrites Settings and notifies.
        // MethodToCall names ChangeTemperatureUnit, which queues the switch of the offset IsUsed
        // flags; Source names the TemperatureUnits list of choices.
        [SettingsAttribute( Binding = "TemperatureUnit", ControlType = "ComboBox",
            Name = "TemperatureUnit", Node = "Display", Source = "TemperatureUnits",
            MethodToCall = "ChangeTemperatureUnit", Index = 1, Saved = true )]
        public string TemperatureUnit
        {
            get => temperatureUnit;
            set
            {
                temperatureUnit = value;
                if ( Settings != null && Settings is TempSensSettings )
                    ( Settings as TempSensSettings ).TemperatureUnit = temperatureUnit;
                RaisePropertyChanged( nameof( TemperatureUnit ) );
            }
        }
        public List<string> TemperatureUnits { get; set; }

        // The value is stored and mirrored into Settings; ChangeResolution assigns it through the
        // command queue.
        [SettingsAttribute( Binding = "Resolution", ControlType = "ComboBox", Name = "Resolution", Node = "Display",
            Source = "Resolutions", MethodToCall = "ChangeResolution", Index = 2, Saved = true )]
        public string Resolution
        {
            get => resolution;
            set
            {
                resolution = value;
                if ( Settings != null ) ( Settings as TempSensSettings ).Resolution = resolution;
                RaisePropertyChanged( nameof( Resolution ) );
            }
        }

        // The setter copies Value and both bounds into the existing instance instead of replacing
        // the reference, so anything holding the old object sees the new numbers; IsUsed is not
        // copied.
        [SettingsAttribute( Binding = "TemperatureOffsetC", ControlType = "NumericInput", Name = "TemperatureOffsetC", Node = "Device",
            MethodToCall = "SetTemperatureOffset", Index = 3)]
        public LimitedDouble TemperatureOffsetC
        {
            get => temperatureOffsetC;
            set
            {
                temperatureOffsetC.Value = value.Value;
                temperatureOffsetC.LowerBound = value.LowerBound;
                temperatureOffsetC.UpperBound = value.UpperBound;
            }

        }

        // This entry shares Index 3 with the Celsius offset. Which of the two is in use is decided
        // by IsUsed, which ChangeTemperatureUnit flips.
        [SettingsAttribute(Binding = "TemperatureOffsetF", ControlType = "NumericInput", Name = "TemperatureOffsetF", Node = "Device",
            MethodToCall = "SetTemperatureOffset", Index = 3)]
        public LimitedDouble TemperatureOffsetF
        {
            get => temperatureOffsetF;
            set
            {
                temperatureOffsetF.Value = value.Value;
                temperatureOffsetF.LowerBound = value.LowerBound;
                temperatureOffsetF.UpperBound = value.UpperBound;
            }

        }

        [SettingsAttribute( Binding = "HumidityOffset", ControlType = "NumericInput", Name = "HumidityOffset", Node = "Device",
            MethodToCall = "SetHumidityOffset", Index = 4 )]
        public LimitedDouble HumidityOffset
        {
            get => humidityOffset;
            set
            {
                humidityOffset.Value = value.Value;
                humidityOffset.LowerBound = value.LowerBound;
                humidityOffset.UpperBound = value.UpperBound;
            }
        }

        // Each is null while its channel reports no valid reading; UpdateMeasurements creates and
        // disposes them.
        public ExtThermistor1 extThermistor1 { get; set; }
        public ExtThermistor2 extThermistor2 { get; set; }
        public List<string> Resolutions { get; set; }
        public bool IsRecording { get; set; }
        public bool IsLogging { get; set; }
        public bool IsNIVisa { get; set; }
        public bool IsCommunicationEncrypted { get; set; }
        // Started in the constructor. The worker refreshes measurements once the elapsed time
        // exceeds maxTimeToWait (milliseconds), then restarts it.
        protected Stopwatch watchMeasurementUpdate = new Stopwatch();
        protected double maxTimeToWait = 1000.0;
        public string DFUPort { get; set; } = "";
        public virtual string IPAddress { get; set; } = "";
        public Color DeviceColor { get; set; } = Colors.Transparent;

        // FindResources keeps only resource strings that split into exactly this many non-empty
        // parts.
        private const int MaxResourceSplitted = 5;
        // These selectors go to the driver get calls to choose the current value, the minimum or
        // the maximum.
        private const short AttrSetValue = 0;
        private const short AttrMinValue = 1;
        private const short AttrMaxValue = 2;
        private TLTSP device;
        // Static, so it is shared by every instance. Once CanTSP01BeLoaded clears it, no later
        // instance probes again and FindResources returns an empty list.
        protected static bool canbeLoaded = true;

        // Used from both the UI and worker threads. Initialize logs before anything else, so a
        // logger must be supplied through the constructor or SetLogger first.
        protected volatile IMessenger logger;
        // This is the worker loop condition. Close clears it on the caller's thread, and the
        // worker clears it on any error.
        protected volatile bool connected;
        // Passed to both thermistor objects, so their commands also run on the worker thread; only
        // CommandLoop dequeues.
        protected readonly ConcurrentQueue<Action> actionQueue;

        #region Private Members

        protected double humidity;
        protected double temperatureC;
        protected double temperatureF;
        protected string temperatureUnit;
        protected string resolution;
        protected LimitedDouble temperatureOffsetC;
        protected LimitedDouble temperatureOffsetF;
        protected LimitedDouble humidityOffset;

        #endregion

        #region Constructor

        public TSP01()
        {
            actionQueue = new ConcurrentQueue<Action>();
            // Settings is created before TemperatureUnit and Resolution are assigned below,
            // because those setters write into it. FullClassNameWithDll is the type name and the
            // assembly name joined by a comma.
            Settings = new TempSensSettings();
            ( Settings as TempSensSettings ).FullClassNameWithDll =
                typeof( TempSensSettings ).ToString() + "," + typeof( TempSensSettings ).Assembly.GetName().Name;

            TemperatureUnits = new List<string>();
            Resolutions = new List<string>();
            TemperatureUnits.Add( "°C" );
            TemperatureUnits.Add( "°F" );
            TemperatureUnit = "°C";
            Resolutions.Add( "Low" );
            Resolutions.Add( "Medium" );
            Resolutions.Add( "High" );
            Resolution = "Medium";
            // These are placeholder limits until checkDeviceSettings reads the device's own. The
            // IsUsed flags match the default °C unit.
            temperatureOffsetC = new LimitedDouble() {LowerBound = 0.01, Value = 1, UpperBound = 1000, IsUsed = true };
            temperatureOffsetF = new LimitedDouble() { LowerBound = 0.01, Value = 1, UpperBound = 1000, IsUsed = false };
            humidityOffset = new LimitedDouble() {LowerBound = 0.01, Value = 1, UpperBound = 1000, IsUsed = true};
            extThermistor1 = null;
            extThermistor2 = null;

            // The worker's first check measures from construction, while Initialize itself takes
            // the first reading directly.
            watchMeasurementUpdate.Start();
            IsNIVisa = false;

            // This probe decides, once per process, whether FindResources will try the native
            // driver at all.
            CanTSP01BeLoaded();
        }

        // Runs the parameterless constructor first, then stores the logger.
        public TSP01( IMessenger logger ) : this()
        {
            this.logger = logger;
        }

        #endregion Constructor

        #region IBaseDevice

        public void SetLogger( IMessenger logger )
        {
            this.logger = logger;
        }

        public virtual Tuple<bool, string> Initialize( string resrcName )
        {
            var firmwareVersion = new StringBuilder( 1024 );
            var instrumentName = new StringBuilder( 1024 );
            var serialNumber = new StringBuilder( 1024 );
            var driverVersion = new StringBuilder( 1024 );
            try
            {
                logger.SaveOnLogfile( "Device initialized tsp01" );
                device = new TLTSP( resrcName, true, true );
                // Identity strings come back through StringBuilders sized 1024 characters.
                device.identificationQuery( firmwareVersion, instrumentName, serialNumber, driverVersion );
                Name = instrumentName.ToString();
                ResourceName = resrcName;
                SerialNumber = serialNumber.ToString();
                Firmware = driverVersion.ToString();
                // This must be set before the worker starts, because UpdateWorkerThread exits at
                // once while connected is false.
                connected = true;
                UniqueIdentifier = "TSP01-" + SerialNumber;
                CustomName = "TSP01-" + SerialNumber;
                logger.SaveOnLogfile( "Device initialized: " + UniqueIdentifier );
                ( Settings as TempSensSettings ).UniqueIdentifier = UniqueIdentifier;
                ( Settings as TempSensSettings ).CustomName = CustomName;

                // Offsets and a first reading are taken on the calling thread, so values exist
                // before Initialize returns. Any exception here lands in the catch and reports
                // failure.
                checkDeviceSettings();
                UpdateMeasurements();

                // From here on the worker thread owns the device, and it disposes the device when
                // its loop ends.
                var worker = new Thread( UpdateWorkerThread );
                worker.Start();

                return new Tuple<bool, string>( true, string.Empty );
            }

            catch ( Exception ex )
            {
                logger.SaveOnLogfile( "Exception on initialize device: " + resrcName + " - " + ex.Message );
                // Failure details go only to the log; the returned message is empty in both
                // outcomes.
                return new Tuple<bool, string>( false, string.Empty );
            }
        }

        public void SetLoggingInterval( double intervalSeconds )
        {
        }
        // Each pass sleeps 100 ms. CommandLoop adds another 100 ms when it ran commands, so
        // command traffic stretches a pass to about 200 ms or more.
        public virtual void UpdateWorkerThread()
        {
            while ( connected == true )
            {
                try
                {
                    CommandLoop();

                    // With passes of about 100 ms, the first check past 1000 ms comes after about
                    // 11 passes, so readings refresh roughly every 1.1 s.
                    if ( watchMeasurementUpdate.Elapsed.TotalMilliseconds > maxTimeToWait )
                    {
                        UpdateMeasurements();
                        watchMeasurementUpdate.Restart();
                    }

                    Thread.Sleep( 100 );
                }
                catch ( ExternalException ext )
                {
                    logger.SaveOnLogfile( SerialNumber + " : ExternalException on update values: " + ext.Message
                        + "\n Error Code : " + ext.ErrorCode
                        + "\n Help : " + ext.HelpLink
                        + "\n Source of Error : " + ext.Source );
                    // Any exception escaping a pass ends the loop by clearing connected; the
                    // device is then disposed below.
                    connected = false;
                }
                catch ( Exception ex )
                {
                    logger.SaveOnLogfile( SerialNumber + " : Exception on update values:" + ex.Message
                        + "\n Help : " + ex.HelpLink + "\n Source of Error : " + ex.Source );
                    connected = false;
                }
            }
            try
            {
                // This runs after the loop for every exit path, including Close and errors.
                device?.Dispose();
                logger.SaveOnLogfile( "Device closed: " + SerialNumber );
            }
            catch ( Exception ex )
            {
                logger.SaveOnLogfile( "Exception on close device: " + SerialNumber + " - " + ex.Message );
            }
        }

        // Channel 1 is the one UpdateMeasurements reads as the main temperature. Values go into
        // the existing LimitedDouble instances through their getters.
        public virtual void checkDeviceSettings()
        {
            device.getTempSensOffset( 1, AttrSetValue, out var value );
            TemperatureOffsetC.Value = value;
            // An offset is a temperature difference, so only the 9/5 factor applies, with no +32:
            // an offset of 2 °C becomes 3.6 °F.
            TemperatureOffsetF.Value = ( value * 9 ) / 5;
            device.getTempSensOffset( 1, AttrMinValue, out value );
            TemperatureOffsetC.LowerBound = value;
            TemperatureOffsetF.LowerBound = ( value * 9 ) / 5;
            device.getTempSensOffset( 1, AttrMaxValue, out value );
            TemperatureOffsetC.UpperBound = value;
            TemperatureOffsetF.UpperBound = ( value * 9 ) / 5;

            device.getHumSensOffset( AttrSetValue, out value );
            HumidityOffset.Value = value;
            device.getHumSensOffset( AttrMinValue, out value );
            HumidityOffset.LowerBound = value;
            device.getHumSensOffset( AttrMaxValue, out value );
            HumidityOffset.UpperBound = value;
        }

        // Drains every queued action in turn. One action's exception is logged and the rest still
        // run.
        protected void CommandLoop()
        {
            if ( actionQueue.Count > 0 )
            {
                while ( actionQueue.Count > 0 )
                {
                    try
                    {
                        Action action;
                        if ( actionQueue.TryDequeue( out action ) == true && action != null )
                            action.Invoke();
                    }
                    catch ( Exception ex )
                    {
                        logger.SaveOnLogfile( SerialNumber + "- Error On Command Loop: " + ex.Message + "\n" +
                                              ex.StackTrace );
                        //continue for other commands....
                    }

                    // If an action or the device dropped the connection, draining stops and the
                    // remaining actions stay queued.
                    if ( IsConnected() == false )
                    {
                        break;
                    }
                }
                // This extra pause happens only when the queue held something on entry.
                Thread.Sleep( 100 );
            }
        }

        public virtual void UpdateMeasurements()
        {
            try
            {
                // Channel 1 temperature and humidity are required. If either call throws, the
                // outer catch clears connected and the worker stops.
                device.getTemperatureData( 1, AttrSetValue, out var tempVal );
                device.getHumidityData( AttrSetValue, out var humVal );

                #region Extention Thermistor 1

                try {
                    // A negative status or an infinite value means no thermistor. The value is
                    // kept for the else branch when the call succeeds.
                    if ( device.getTemperatureData( 2, AttrSetValue, out var tempCh1Val ) < 0 || double.IsInfinity( tempCh1Val ) == true )
                    {
                        //thermistor disconnected
                        if ( extThermistor1 != null) {
                            // The object is disposed and nulled, and Reload is raised on the UI
                            // thread so handlers see the changed set of thermistors.
                            extThermistor1?.Dispose();
                            extThermistor1 = null;
                            Common.FireActionOnUI( () => {
                                Reload?.Invoke( this, EventArgs.Empty);
                                }, DispatcherPriority.Normal );
                        }
                    }
                    else
                    {
                        //new thermistor connected
                        if ( extThermistor1 == null ) {
                            try {
                                // The new thermistor gets this device and the shared queue, its
                                // limits are read, and Reload is raised after that. Failures in
                                // this block are swallowed.
                                extThermistor1 = new ExtThermistor1( this, actionQueue );
                                InitializeThermistor( extThermistor1, 3);

                                Common.FireActionOnUI( () =>
                                {
                                    Reload?.Invoke( this, EventArgs.Empty );
                                }, DispatcherPriority.Normal );
                            }
                            catch  {
                                //null exception - trying in the next loop
                                }
                        }

                        if ( extThermistor1 != null )
                        {
                            Common.FireActionOnUI( () => {
                                // Rounded to three decimals. A reading of 25.12345 gives 25.123 °C
                                // and 9*25.12345/5+32 = 77.22221, shown as 77.222 °F.
                                extThermistor1.TemperatureCelsius = (float)Math.Round(tempCh1Val, 3);
                                extThermistor1.TemperatureFahrenheit = (float)(Math.Round( (9 * tempCh1Val / 5) + 32, 3));
                            }, DispatcherPriority.Normal );
                        }
                    }
                } catch (Exception) 		{
                    // Any exception in the thermistor block drops only that thermistor; the main
                    // connection stays up.
                    if ( extThermistor1 != null ) {
                        extThermistor1?.Dispose();
                        extThermistor1 = null;
                        Common.FireActionOnUI( () =>
                        {
                            Reload?.Invoke( this, EventArgs.Empty );
                        }, DispatcherPriority.Normal );
                    }
                }
                #endregion Extention Thermistor 1

                #region Extention Thermistor 2
                try
                {
                    if ( device.getTemperatureData( 3, AttrSetValue, out var tempCh2Val ) < 0 || double.IsInfinity( tempCh2Val ) == true )
                    {
                        //thermistor disconnected
                        if ( extThermistor2 != null ) {
                            extThermistor2?.Dispose();
                            extThermistor2 = null;
                            Common.FireActionOnUI( () => {
                                Reload?.Invoke( this, EventArgs.Empty);
                                }, DispatcherPriority.Normal );
                        }
                    }
                    else
                    {
                        if ( extThermistor2 == null ) {
                            //new thermistor connected
                            try {
                                extThermistor2 = new ExtThermistor2( this, actionQueue);
                                InitializeThermistor( extThermistor2, 4);

                                Common.FireActionOnUI( () =>
                                {
                                    Reload?.Invoke( this, EventArgs.Empty );
                                }, DispatcherPriority.Normal );
                            }
                            catch {
                                //null exception - trying in the next loop
                                }
                        }

                        if ( extThermistor2 != null )
                        {
                            Common.FireActionOnUI( () => {
                                // Only the float cast applies here; a reading of 25.12345 gives
                                // about 25.12345 °C and 77.22221 °F.
                                extThermistor2.TemperatureCelsius = (float)tempCh2Val;
                                extThermistor2.TemperatureFahrenheit = (float)(9 * tempCh2Val / 5) + 32;
                            }, DispatcherPriority.Normal );
                        }
                    }
                } catch (Exception) {
                    if ( extThermistor2 != null ) {
                        extThermistor2?.Dispose();
                        extThermistor2 = null;
                        Common.FireActionOnUI( () =>
                        {
                            Reload?.Invoke( this, EventArgs.Empty );
                        }, DispatcherPriority.Normal );
                    }
                }
                #endregion Extention Thermistor 2

                // A selected device updates through its properties on the UI thread, so bindings
                // refresh. Other devices only store the fields.
                if ( Selected )
                {
                    Common.FireActionOnUI( () =>
                    {
                        TemperatureC = (float)tempVal;
                        TemperatureF = (float)(9 * tempVal / 5) + 32;
                        Humidity = (float)humVal;
                    }, DispatcherPriority.Normal );
                }
                else
                {
                    // The cast to float limits precision before the value is stored as double. For
                    // example, 21.3 is stored as about 21.2999992.
                    temperatureC = (float)tempVal;
                    temperatureF = (float)(9 * tempVal / 5) + 32;
                    humidity = (float)humVal;
                }
            }
            catch ( Exception )
            {
                connected = false;
            }
        }

        public bool IsConnected()
        {
            return connected;
        }

        public bool ShouldReconnect()
        {
            return true;
        }

        public void SetSelectionState( bool selected )
        {
            Selected = selected;
        }

        /// <summary>
        /// Receive setting from settings text file and base the device with them
        /// </summary>
        /// <param name="sendedSettings">Received Settings</param>
        public bool SetSettings( object sendedSettings )
        {
            try
            {
                // Only exact TempSensSettings is accepted, not subclasses. A null argument throws
                // on GetType, which is caught, logged and reported as false.
                if ( sendedSettings.GetType() == typeof( TempSensSettings ) )
                {
                    var settings = sendedSettings as TempSensSettings;
                    ( Settings as TempSensSettings ).UniqueIdentifier = settings.UniqueIdentifier;
                    ( Settings as TempSensSettings ).CustomName = settings.CustomName;
                    CustomName = settings.CustomName;
                    ( Settings as TempSensSettings ).DeviceColor = settings.DeviceColor;
                    DeviceColor = settings.DeviceColor;
                    ( Settings as TempSensSettings ).Resolution = settings.Resolution;
                    ( Settings as TempSensSettings ).TemperatureUnit = settings.TemperatureUnit;
                    Resolution = settings.Resolution;
                    TemperatureUnit = settings.TemperatureUnit;
                    // Runs the IsUsed update through the queue, so the offset flags change on the
                    // worker's next pass.
                    ChangeTemperatureUnit( TemperatureUnit );
                    return true;
                }
            }
            catch ( Exception ex )
            {
                logger.SaveOnLogfile( "Error on set settings for tsp01 " + SerialNumber + " : " + ex.Message );
            }
            return false;
        }

        public void Close()
        {
            // Copies the current values into Settings so the caller can persist them after Close.
            if ( Settings != null && Settings is TempSensSettings )
            {
                ( Settings as TempSensSettings ).UniqueIdentifier = UniqueIdentifier;
                ( Settings as TempSensSettings ).CustomName = CustomName;
                ( Settings as TempSensSettings ).DeviceColor = DeviceColor;
                ( Settings as TempSensSettings ).Resolution = Resolution;
                ( Settings as TempSensSettings ).TemperatureUnit = TemperatureUnit;
            }
            // Close does not wait. The worker sees the cleared flag on its next pass, leaves the
            // loop and disposes the device.
            connected = false;
        }

        public virtual event EventHandler Reload;

        public virtual List<string> FindResources()
        {
            List<string> foundElements = new List<string>();
            if ( canbeLoaded)
            {
                try
                {
                    // A default HandleRef has a zero handle; the sensor object built from it is
                    // used only to count and list resources.
                    HandleRef initialHandle = new HandleRef();
                    TLTSP sensor = new TLTSP( initialHandle.Handle );
                    uint deviceCount = 0;
                    sensor.getDeviceCount( out deviceCount );
                    for ( uint i = 0; i < deviceCount; ++i )
                    {
                        StringBuilder desc = new StringBuilder( 1024 );
                        try
                        {
                            sensor.getDeviceResourceString( i, desc );
                            // Splitting on the ':' characters with empty entries removed turns
                            // "USB0::0x1313::0x80F8::M00123::RAW" into five parts.
                            var splitted = desc.ToString().Split( "::".ToCharArray(),
                                StringSplitOptions.RemoveEmptyEntries );
                            int pidInt;
                            if ( splitted.Length == MaxResourceSplitted )
                            {
                                var pid = splitted[ 3 ];
                                // The right-to-left search returns the last run of digits in part
                                // 3, so "M00123" yields "00123", which parses to 123.
                                var match = System.Text.RegularExpressions.Regex.Match( pid, @"\d+",
                                    System.Text.RegularExpressions.RegexOptions.RightToLeft );
                                var pidString = match.Value;
                                // match.Value is empty rather than null when there are no digits.
                                // TryParse then fails, as it does for digit runs beyond the int
                                // range, and the entry is skipped.
                                if ( pidString != null && int.TryParse( pidString, out pidInt ) )
                                {
                                    foundElements.Add( desc.ToString() );
                                }
                            }
                        }
                        catch ( Exception ex )
                        {
                            // A failure at one index is logged and the enumeration continues with
                            // the next.
                            logger.SaveOnLogfile( "Error searching Device.\nError : " + ex.Message + "." );
                        }
                    }

                    // If an exception escapes the loop, this is skipped and the outer catch
                    // returns the entries collected so far.
                    sensor.Dispose();
                }
                catch
                {
                }
            }
            return foundElements;
        }

        #endregion IBaseDevice

        #region Commands

        // There are two hops: the worker thread dequeues the action, which then posts the property
        // changes to the UI thread.
        public void ChangeTemperatureUnit( string unit )
        {
            actionQueue.Enqueue(() =>
            {
                Common.FireActionOnUI( () =>
                {
                    TemperatureUnit = unit;
                    // Any unit containing "F" (such as "°F") selects the Fahrenheit offsets. Every
                    // other string selects Celsius.
                    if ( TemperatureUnit.Contains( "F" ) )
                    {
                        TemperatureOffsetF.IsUsed = true;
                        TemperatureOffsetC.IsUsed = false;
                        if ( extThermistor1 != null )
                        {
                            extThermistor1.TemperatureOffsetF.IsUsed = true;
                            extThermistor1.TemperatureOffsetC.IsUsed = false;
                        }
                        if ( extThermistor2 != null )
                        {
                            extThermistor2.TemperatureOffsetF.IsUsed = true;
                            extThermistor2.TemperatureOffsetC.IsUsed = false;
                        }
                    }
                    else
                    {
                        TemperatureOffsetF.IsUsed = false;
                        TemperatureOffsetC.IsUsed = true;
                        if ( extThermistor1 != null )
                        {
                            extThermistor1.TemperatureOffsetF.IsUsed = false;
                            extThermistor1.TemperatureOffsetC.IsUsed = true;
                        }
                        if ( extThermistor2 != null )
                        {
                            extThermistor2.TemperatureOffsetF.IsUsed = false;
                            extThermistor2.TemperatureOffsetC.IsUsed = true;
                        }
                    }
                }, DispatcherPriority.Normal );
            });
        }

        public void ChangeResolution( string resolution )
        {
            actionQueue.Enqueue(() =>
            {
                Common.FireActionOnUI( () =>
                {
                    Resolution = resolution;
                }, DispatcherPriority.Normal );
            });
        }

        // Reads the temperatureUnit field when the queued action runs, not when it is enqueued.
        public virtual void SetTemperatureOffset( double offset )
        {
            actionQueue.Enqueue(() =>
            {
                double celsiusOffset = offset;
                if ( temperatureUnit.Contains( "F" ) )
                {
                    // Converts a Fahrenheit offset to Celsius: 9 °F gives 9*5/9 = 5 °C. In the
                    // Celsius branch, 5 °C is shown as 9 °F.
                    celsiusOffset = offset * 5/9;

                    TemperatureOffsetC.Value = celsiusOffset;
                    TemperatureOffsetF.Value = offset;
                }
                else
                {
                    TemperatureOffsetF.Value = offset * 1.8;
                    TemperatureOffsetC.Value = offset;
                }

                // The device always receives the Celsius offset on channel 1.
                device.setTempSensOffset( 1, celsiusOffset );
            });
        }

        // Queued like the other commands; the displayed value is updated before the device call.
        public virtual void SetHumidityOffset( double offset )
        {
            actionQueue.Enqueue(() =>
            {
                HumidityOffset.Value = offset;
                device.setHumSensOffset( offset );
            });
        }

        // Unlike SetTemperatureOffset, this calls the device immediately on the caller's thread
        // and not through actionQueue.
        public virtual void SetExtTemperatureOffset(ushort channel, double offset)
        {
            device?.setTempSensOffset(channel, offset);
        }

        public virtual void SetR0Coefficient( ushort channel, double r0coefficient )
        {
            // Reads the current parameters first so that beta and t0 are written back unchanged
            // and only r0 changes.
            device.getThermistorExpParams( channel, AttrSetValue, out var r0, out var beta, out var t0 );
            device?.setThermistorExpParams( channel, r0coefficient, beta, t0 );
        }
        public virtual void SetBeateCoefficient( ushort channel, double betacoefficient )
        {
            device.getThermistorExpParams( channel, AttrSetValue, out var r0, out var beta, out var t0 );
            device?.setThermistorExpParams( channel, r0, beta, betacoefficient );
        }

        #region Private Methods For Thermistors
        // Called right after a thermistor object is created and before Reload fires. It fills the
        // current value and bounds from the three selectors for the given channel.
        private void InitializeThermistor(ExtThermistor1 thermistor, ushort channel)
        {
            //initialize settings
            device.getThermistorExpParams( channel, AttrSetValue, out var r0, out var beta, out var t0 );
            thermistor.R0Coefficient.Value = r0;
            thermistor.BetaCoefficient.Value = t0;
            device.getThermistorExpParams( channel, AttrMinValue, out r0, out beta, out t0 );
            thermistor.R0Coefficient.LowerBound = r0;
            thermistor.BetaCoefficient.LowerBound = t0;
            device.getThermistorExpParams( channel, AttrMaxValue, out r0, out beta, out t0 );
            thermistor.R0Coefficient.UpperBound = r0;
            thermistor.BetaCoefficient.UpperBound = t0;

            device.getTempSensOffset( channel, AttrSetValue, out var value );
            thermistor.TemperatureOffsetC.Value = value;
            // The offsets use the same conversion as checkDeviceSettings: the Celsius value times
            // 9/5, without +32.
            thermistor.TemperatureOffsetF.Value = ( value * 9 ) / 5;
            device.getTempSensOffset( channel, AttrMinValue, out value );
            thermistor.TemperatureOffsetC.LowerBound = value;
            thermistor.TemperatureOffsetF.LowerBound = ( value * 9 ) / 5;
            device.getTempSensOffset( channel, AttrMaxValue, out value );
            thermistor.TemperatureOffsetC.UpperBound = value;
            thermistor.TemperatureOffsetF.UpperBound = ( value * 9 ) / 5;
        }
        #endregion Private Methods For Thermistors
        #endregion Commands

        #region Private Methods

        // Does nothing once canbeLoaded is false, so a failed probe is never retried in the same
        // process.
        private void CanTSP01BeLoaded()
        {
            if ( canbeLoaded == true )
            {
                try
                {
                    // The DLL load is attempted only when this file exists in the system
                    // directory; otherwise loading is disabled.
                    if ( File.Exists( Environment.SystemDirectory + "\\instrsup.dll" ) == true )
                    {
                        try
                        {
                            // This is a probe: the library is loaded and freed at once. A zero
                            // handle or an exception clears canbeLoaded.
                            IntPtr m = NativeMethods.LoadLibrary( "TLTSP_32.dll" );
                            if ( m == IntPtr.Zero )
                            {
                                canbeLoaded = false;
                                return;
                            }

                            NativeMethods.FreeLibrary( m );
                        }
                        catch
                        {
                            canbeLoaded = false;
                        }
                    }
                    else
                    {
                        canbeLoaded = false;
                    }
                }
                catch
                {
                    canbeLoaded = false;
                }
            }
        }
        #endregion Private Methods
    }
}
