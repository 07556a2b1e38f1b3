/*
 * Drives a scope view for a power meter whose sensor supports scope capture. It takes sample
 * buffers from the sensor, rebuilds the chart series, works out axis bounds, the selected
 * statistics and the pulse energy, and keeps per-device view choices in a ScopeSettings object.
 * Event-aggregator subscriptions made in the constructor bring in device changes, stored settings,
 * CSV format changes, logging start and stop, and application close. Sensor events are attached in
 * DeviceChangeMethod and detached when the device is replaced. Cached averaging, time base and
 * horizontal position show whether the sensor's settings changed and whether the energy cursors
 * X1/X2 must be reset. Changes to per-device entries are written back by publishing SaveSettings.
 */
namespace Thorlabs.PMGUI.Scope.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Threading;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.PMGUI.SharedResources;
    using Thorlabs.PMGUI.SharedResources.Converters;
    using Prism.Events;
    using Powermeter;
    using System.Windows.Media;
    using System.ComponentModel;
    using WPFLocalizeExtension.Engine;
    using System.Globalization;
    using System.Diagnostics;
    using Thorlabs.PMGUI.Contracts.Events;

    /// <summary>
    /// Provides the data context for the measurements view.
    /// </summary>
    public class ScopeManager : BaseMainViewManager, ISetupCSV
    {
        #region Private Fields

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly IMessenger logger;

        /// <summary>
        /// Used to subscribe in the constructor and, later, to publish SaveSettings and
        /// ChangeCSVFormatInfo.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Holds one entry per device seen (FoundDevices) plus the CSV and toolbar options; this
        /// whole object is what every SaveSettings publish sends.
        /// </summary>
        private ScopeSettings settings;

        /// <summary>
        /// The FoundDevices entry whose SourceID matches the current source's ResourceName. It is
        /// the object held in that list, so writing its positions or energy flag changes what the
        /// next SaveSettings publish carries.
        /// </summary>
        private ScopeDeviceSettings infoSettings;

        #endregion

        #region Fields
        /// <summary>
        /// Culture for every number shown; it is only ever de-DE or en-US, chosen from the
        /// localization culture in the constructor and again on each language change.
        /// </summary>
        private System.Globalization.CultureInfo actualCulture = new CultureInfo("en-US", false);

        /// <summary>
        /// Set when a new device is attached. The next processed buffer or energy tick places the
        /// cursors (half the time base when both are zero), and the energy path clears the flag
        /// after snapping them.
        /// </summary>
        private bool deviceJustChanged;

        #endregion        

        #region Public Fields

        /// <summary>
        /// The measurements to show.
        /// </summary>
        public ObservableCollection<Info> MeasurementsToShow { get; set; }

        /// <summary>
        /// The measurements to show.
        /// </summary>
        public ObservableCollection<Info> MeasurementsToSelect { get; set; }

        /// <summary>
        /// Column-separator choices keyed "CSV" and "Tab"; index 0 (CSV) is the fallback when a
        /// selection has no key.
        /// </summary>
        public ObservableCollection<StringKeyValue> PossibleDelimiters { get; } = new ObservableCollection<StringKeyValue>();
        /// <summary>
        /// Index 0 is comma and index 1 is point; the fallback code that picks by culture relies on
        /// this order.
        /// </summary>
        public ObservableCollection<StringKeyValue> DecimalSeparators { get; } = new ObservableCollection<StringKeyValue> ();
        /// <summary>
        /// One tuple per sample of the last drawn buffer: time, displayed value and power. The
        /// energy timer integrates the power column.
        /// </summary>
        public ObservableCollectionFast<Tuple<float, float, float>> Data { get; }
        /// <summary>
        /// Series for the energy area. Samples left of X1 are stored with NaN values, samples
        /// inside the cursor window keep their values, and nothing right of X2 is added.
        /// </summary>
        public ObservableCollectionFast<Tuple<float, float>> AreaData { get; }
        public string YAxisTitle
        {
            get { return yAxisTitle; }
            // Like the other notifying setters here, an equal value returns early so no change
            // notification is raised.
            set
            {
                if (yAxisTitle == value)
                {
                    return;
                }

                yAxisTitle = value;
                RaisePropertyChanged(nameof(YAxisTitle));
            }
        }

        public string XAxisTitle
        {
            get { return xAxisTitle; }
            set
            {
                if (xAxisTitle == value)
                {
                    return;
                }

                xAxisTitle = value;
                RaisePropertyChanged(nameof(XAxisTitle));
            }
        }

        /// <summary>
        /// While true, live buffers are not drawn during continuous recording; single shots and
        /// forced snapshots are still drawn.
        /// </summary>
        public bool ZoomIn { get; set; }

        /// <summary>
        /// Cached sensor averaging, time base and horizontal position. ScopeSettingsChanged
        /// compares the sensor against these to report which setting is pending, and they are
        /// refreshed on device change and when a buffer arrives with the sensor's SettingsChanged
        /// flag set.
        /// </summary>
        private double averaging = 1;
        /// <summary>
        /// The old* copies hold the values from the previous applied change; UpdateArrayData resets
        /// the cursors only when averaging or time base differ from them.
        /// </summary>
        private double oldAveraging = 1;
        private double baseTime = 1;
        private double oldBaseTime = 1;

        /// <summary>
        /// Cached like the others, but a change in horizontal position alone never resets the
        /// cursors.
        /// </summary>
        private double horizontalPosition = 1;
        private double oldHorizontalPosition = 1;

        public bool Recording
        {
            get { return recording; }
            // Also raises TriggerLight, because the indicator in continuous mode depends on
            // recording.
            set
            {
                if (recording == value)
                {
                    return;
                }

                recording = value;
                RaisePropertyChanged(nameof(Recording));
                RaisePropertyChanged(nameof(TriggerLight));
            }
        }

        public bool RecordSingle
        {
            get { return recordSingle; }
            // Also raises TriggerLight, because that getter switches on this flag.
            set
            {
                if (recordSingle == value)
                {
                    return;
                }

                recordSingle = value;
                RaisePropertyChanged(nameof(RecordSingle));
                RaisePropertyChanged(nameof(TriggerLight));
            }
        }

        /// <summary>
        /// Gets whether the scope is triggered or not
        /// </summary>
        public bool TriggerLight
        {
            get {
                // In single-shot mode the light follows only the sensor's trigger state. In
                // continuous mode it also needs Recording to be true. Without a scope-capable
                // sensor it stays false.
                var triggered = false;
                if (!recordSingle)
                {
                    if (Source != null && Source is PMDevice && (Source as PMDevice).Sensor is IScopeDevice)                    
                        triggered = ((Source as PMDevice).Sensor as IScopeDevice).IsTriggered;
                    
                    return recording && triggered;
                }
                else
                {
                    if (Source != null && Source is PMDevice && (Source as PMDevice).Sensor is IScopeDevice)
                        triggered = ((Source as PMDevice).Sensor as IScopeDevice).IsTriggered;
                    return triggered;
                }
            }
        }

        public bool ComputeEnergy
        {
            get { return computeEnergy; }
            // Turns on the AreaData series and the energy readout, both in UpdateArrayData and in
            // the energy timer tick.
            set
            {
                if (computeEnergy == value)
                {
                    return;
                }

                computeEnergy = value;
                RaisePropertyChanged(nameof(ComputeEnergy));
            }
        }

        public string YAxisResolution
        {
            get
            {
                return yAxisResolution;
            }

            set
            {
                if (yAxisResolution == value)
                {
                    return;
                }

                yAxisResolution = value;
                RaisePropertyChanged(nameof(YAxisResolution));
            }
        }

        public string UnitPrefix
        {
            get
            {
                return unitPrefix;
            }

            // Written as a side effect of GetFactorFromUnitPrefix on every buffer; unlike most
            // setters here it notifies even when the value is unchanged.
            set
            {
                unitPrefix = value;
                RaisePropertyChanged(nameof(UnitPrefix));
            }
        }

        /// <summary>
        /// Gets or sets the measurement unit.
        /// </summary>
        public string Unit
        {
            get
            {
                return unit;
            }

            set
            {
                unit = value;
                RaisePropertyChanged(nameof(Unit));
            }
        }

        public string TimeUnit
        {
            get
            {
                return timeUnit;
            }

            set
            {
                timeUnit = value;
                RaisePropertyChanged(nameof(TimeUnit));
            }
        }

        public double MinimumScope
        {
            get { return minimumScope; }
            // Chart y-axis lower and upper bounds, recomputed from each drawn buffer in
            // UpdateArrayData.
            set
            {
                if (minimumScope == value)
                {
                    return;
                }

                minimumScope = value;
                RaisePropertyChanged(nameof(MinimumScope));
            }
        }

        public double MaximumScope
        {
            get { return maximumScope; }
            set
            {
                if (maximumScope == value)
                {
                    return;
                }

                maximumScope = value;
                RaisePropertyChanged(nameof(MaximumScope));
            }
        }

        public double YReferenceValue
        {
            get { return yReferenceValue; }
            // Position of the chart reference line: the lower bound for "PowerdBm", otherwise
            // zero.
            set
            {
                if (yReferenceValue == value)
                {
                    return;
                }

                yReferenceValue = value;
                RaisePropertyChanged(nameof(YReferenceValue));
            }
        }

        public double RealTriggerValue
        {
            get { return realTriggerValue; }
            // Trigger threshold in measurement units. It is recomputed per buffer unless
            // UpdateFromUser is set, and it feeds the TriggerValue statistic.
            set
            {
                if (realTriggerValue == value)
                {
                    return;
                }

                realTriggerValue = value;
                RaisePropertyChanged(nameof(RealTriggerValue));
            }
        }

        public double HorizontalValue
        {
            get { return horizontalValue; }
            // Horizontal position given as a sample index: the position divided by the sample
            // step.
            set
            {
                if (horizontalValue == value)
                {
                    return;
                }

                horizontalValue = value;
                RaisePropertyChanged(nameof(HorizontalValue));
            }
        }

        public double X1HValue
        {
            get { return x1HValue; }
            // Left cursor as a sample index: the snapped cursor time divided by the sample step.
            set
            {
                if (x1HValue == value)
                {
                    return;
                }

                x1HValue = value;
                RaisePropertyChanged(nameof(X1HValue));
            }
        }

        public double X1Value
        {
            get { return x1Value; }
            // Left energy cursor time; X2Value is the right one.
            set
            {
                if (x1Value == value)
                {
                    return;
                }
                x1Value = value;
                
                // Each cursor change sends the full pair to the sensor, so setting X1 and then X2
                // sends an intermediate pair with one old value.
                if (Source != null && Source is PMDevice && (Source as PMDevice).Sensor != null && (Source as PMDevice).Sensor is IScopeDevice)
                    ((Source as PMDevice).Sensor as IScopeDevice).SetStartAndEndTimes((float)x1Value, (float)x2Value);

                RaisePropertyChanged(nameof(X1Value));
            }
        }
        public double X2HValue
        {
            get { return x2HValue; }
            // Right cursor as a sample index, found the same way as X1HValue.
            set
            {
                if (x2HValue == value)
                {
                    return;
                }

                x2HValue = value;
                RaisePropertyChanged(nameof(X2HValue));
            }
        }

        public double X2Value
        {
            get { return x2Value; }
            set
            {
                if (x2Value == value)
                {
                    return;
                }
                x2Value = value;
                // Same as the X1Value setter: the current pair is sent to the sensor as floats.
                if(Source!=null && Source is PMDevice && (Source as PMDevice).Sensor!=null && (Source as PMDevice).Sensor is IScopeDevice)
                    ((Source as PMDevice).Sensor as IScopeDevice).SetStartAndEndTimes((float)x1Value, (float)x2Value);
                RaisePropertyChanged(nameof(X2Value));
            }
        }

        public double MaxSelection
        {
            get { return maxSelection; }
            // Upper limit for the cursors, taken from the sensor time base on each buffer and
            // energy tick; a cursor beyond it is set back to zero.
            set
            {
                if (maxSelection == value)
                {
                    return;
                }

                maxSelection = value;
                RaisePropertyChanged(nameof(MaxSelection));
            }
        }

        public string EnergyUnit
        {
            get
            {
                return energyUnit;
            }

            set
            {
                // Prefixed joule unit chosen together with Energy in UpdateArrayData and the timer
                // tick.
                if (energyUnit == value)
                {
                    return;
                }

                energyUnit = value;
                RaisePropertyChanged(nameof(EnergyUnit));
            }
        }

        public string Energy
        {
            get
            {
                return energy;
            }

            // Holds already formatted text. The setter also refreshes EnergyWithUnit.
            set
            {
                if (energy == value)
                {
                    return;
                }

                energy = value;
                RaisePropertyChanged(nameof(Energy));
                RaisePropertyChanged(nameof(EnergyWithUnit));
            }
        }

        public string EnergyWithUnit
        {
            // Joins the formatted energy text and its unit with one space, e.g. "12.345 mJ".
            get { return energy + " " + energyUnit; }
        }

        public bool AverageActualized
        {
            // False while a changed averaging, time base or horizontal position has not yet
            // arrived in a buffer. It becomes true again when a buffer or device change refreshes
            // the caches.
            get { return averageActualized; }

            set
            {
                if (averageActualized == value)
                {
                    return;
                }

                averageActualized = value;
                RaisePropertyChanged(nameof(AverageActualized));
            }
        }

        public bool IsLogging
        {
            get { return isLogging; }
            // Set by the StartDataLoggingEvent subscription and cleared by StopDataLoggingEvent.
            set
            {
                if (isLogging == value)
                {
                    return;
                }

                isLogging = value;
                RaisePropertyChanged(nameof(IsLogging));
            }
        }

        /// <summary>
        /// The energy timer does nothing unless this is true.
        /// </summary>
        public bool IsViewSelected { get; set; }

        public double X1ValuePercent
        {
            get { return x1ValuePercent; }
            // Left cursor as a percentage of MaxSelection; e.g. X1Value 20 with a time base of 100
            // gives 20.
            set
            {
                if (x1ValuePercent == value)
                {
                    return;
                }

                x1ValuePercent = value;
                RaisePropertyChanged(nameof(X1ValuePercent));
            }
        }

        public double X2ValuePercent
        {
            get { return x2ValuePercent; }
            // Right cursor as a percentage of MaxSelection, worked out like X1ValuePercent.
            set
            {
                if (x2ValuePercent == value)
                {
                    return;
                }

                x2ValuePercent = value;
                RaisePropertyChanged(nameof(X2ValuePercent));
            }
        }

        public double SmallInterval
        {
            get { return smallInterval; }
            // Sample step from the last drawn buffer, taken as its second time value.
            set
            {
                if (smallInterval == value)
                {
                    return;
                }

                smallInterval = value;
                RaisePropertyChanged(nameof(SmallInterval));
            }
        }

        /// <summary>
        /// Gets or sets the path that will be saved beside the default path.
        /// </summary>
        public string SavePathFolder { get; set; }

        /// <summary>
        /// Largest finite sample of the last drawn buffer, or NaN when it had none; feeds the Max
        /// statistic.
        /// </summary>
        public float RealMax { get; set; }

        /// <summary>
        /// Smallest finite sample of the last drawn buffer, or NaN when it had none; feeds the Min
        /// statistic.
        /// </summary>
        public float RealMin { get; set; }

        public bool IsChartToolBarOpen
        {
            get { return isChartToolBarOpen; }
            set
            {
                if (isChartToolBarOpen == value)
                {
                    return;
                }

                isChartToolBarOpen = value;
                RaisePropertyChanged(nameof(IsChartToolBarOpen));
            }
        }

        /// <summary>
        /// Set in the constructor and never assigned null afterwards. A key lookup that finds no
        /// match leaves the current selection in place.
        /// </summary>
        public StringKeyValue ColumnSeparator
        {
            get { return columnSeparator; }
            set
            {
                columnSeparator = value;
                RaisePropertyChanged(nameof(ColumnSeparator));
            }
        }

        /// <summary>
        /// Chosen by key from DecimalSeparators; its Key is what SendNewCSVFormat and
        /// CloseAppMethod pass on.
        /// </summary>
        public StringKeyValue DecimalSeparator
        {
            get { return decimalSeparator; }
            set
            {
                decimalSeparator = value;
                RaisePropertyChanged(nameof(DecimalSeparator));
            }
        }

        public bool IsAutoTrigger
        {
            get { return isAutoTrigger; }
            // Read from the sensor when a scope device is attached.
            set
            {
                if (isAutoTrigger == value)
                {
                    return;
                }

                isAutoTrigger = value;
                RaisePropertyChanged(nameof(IsAutoTrigger));
            }
        }

        public bool HideCSVsettings { get; set; }
        /// <summary>
        /// While true, per-buffer updates leave HorizontalValue and RealTriggerValue alone; it is
        /// reset to false on device change.
        /// </summary>
        public bool UpdateFromUser { get; set; }

        public string SettingsUpdateMessage
        {
            get { return settingsUpdateMessage;}
            // An empty value always notifies, while a non-empty value equal to the current one is
            // ignored. It shows "CollectingData" after a device change and the pending-settings
            // text from ScopeSettingsChanged, and the next drawn buffer clears it.
            set {
                if (!string.IsNullOrEmpty(value) && settingsUpdateMessage.Equals(value))
                {
                    return;
                }

                settingsUpdateMessage = value;
                RaisePropertyChanged(nameof(SettingsUpdateMessage));
            }
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Set by ForceMeasurement so the next sensor buffer is drawn even when neither continuous
        /// nor single recording would take it; cleared after that buffer.
        /// </summary>
        private bool forceMeasurement;

        /// <summary>
        /// Ticks every 250 ms to recompute the energy from stored data.
        /// </summary>
        private DispatcherTimer energyDisplayTimer;

        private Stopwatch watchChangeofSettings;

        private bool recording;

        private bool recordSingle;

        private bool computeEnergy;

        private double minimumScope;

        private double maximumScope;

        private double yReferenceValue;

        private double realTriggerValue;

        private double horizontalValue;

        private double x1HValue;

        private double x1Value;

        private double x2HValue;

        private double x2Value;

        private double maxSelection;

        private bool isLogging;

        private string yAxisTitle = "Power (W)";

        private string xAxisTitle = "Time";

        private double x1ValuePercent;

        private double x2ValuePercent;

        private StringKeyValue columnSeparator;

        private StringKeyValue decimalSeparator;

        private bool isAutoTrigger;

        #endregion

        #region  Private properties
        private string yAxisResolution = "0.00";
        private string unitPrefix = "W";
        private string unit = "W";
        private string timeUnit = " ms";
        private string energyUnit = "J";
        private string energy = "0";
        private bool averageActualized = true;
        private double smallInterval = 0.01;
        private bool isChartToolBarOpen = true;

        /// <summary>
        /// Starts as an empty string, not null, because the setter calls Equals on the current
        /// value.
        /// </summary>
        private string settingsUpdateMessage = "";


        #endregion       
        public ScopeManager(IEventAggregator eventAggregator, IMessenger logger) : base(eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            Data = new ObservableCollectionFast<Tuple<float, float, float>>();
            AreaData = new ObservableCollectionFast<Tuple<float, float>>();
            MeasurementsToShow = new ObservableCollection<Info>();
            // The order of these seven entries is fixed: UpdateMeasurements addresses them by
            // index (0 Max, 1 Min, 2 Range, 3 TriggerValue, 4 Saturation, 5 Frequency, 6 Samples)
            // and returns when fewer than seven exist.
            MeasurementsToSelect = new ObservableCollection<Info>
            {
                 CreateInfo("Max", string.Empty, false),
                 CreateInfo("Min", string.Empty, false),
                 CreateInfo("Range", string.Empty, false),
                 CreateInfo("TriggerValue", string.Empty, false),
                 CreateInfo("Saturation", "%", false),
                 CreateInfo("Frequency", "Hz", false),
                 CreateInfo("Samples", string.Empty, false)
            };

            settings = new ScopeSettings();
            // Stores the settings type as "full type name,assembly name" alongside the data.
            settings.FullClassNameWithDll = typeof(ScopeSettings).ToString() + "," + typeof(ScopeSettings).Assembly.GetName().Name;
            settings.UniqueIdentifier = "None";

            PossibleDelimiters.Add(new StringKeyValue() { Key = "CSV", USValue = "CSV" , CustomValue = LocalizationProvider.GetLocalizedValue("CSV") });
            PossibleDelimiters.Add(new StringKeyValue() { Key = "Tab", USValue = "Tab", CustomValue = LocalizationProvider.GetLocalizedValue("Tab") });

            DecimalSeparators.Add(new StringKeyValue() { Key = ",", USValue = "Comma", CustomValue = LocalizationProvider.GetLocalizedValue("Comma") });
            DecimalSeparators.Add(new StringKeyValue() { Key = ".", USValue = "Point", CustomValue = LocalizationProvider.GetLocalizedValue("Point") });

            ColumnSeparator = PossibleDelimiters[0];
            // The default decimal separator follows the installed UI culture: comma when its
            // number decimal separator is ",", otherwise point.
            DecimalSeparator = CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",") ? DecimalSeparators[0] : DecimalSeparators[1];


            //Subscribe to the event when the device changes.
            var deviceChangeEvent = eventAggregator.GetEvent<Contracts.Events.DeviceChange>();
            // The null-conditional only guards against GetEvent returning null.
            deviceChangeEvent?.Subscribe(DeviceChangeMethod);

            //Subscribe to the event when the device has a custom name or a color changed.
            var deviceCustomNameColor = eventAggregator.GetEvent<Contracts.Events.DeviceCustomNameColorChanged>();
            deviceCustomNameColor?.Subscribe(DeviceCustomNameColorChangeMethod);

            //Subscribe to the event when the a update of the settings is needed.
            var updateManagerSettings = eventAggregator.GetEvent<Contracts.Events.UpdateSettings>();
            updateManagerSettings?.Subscribe(UpdateManagerSettings);

            //Subscribe to the event when the decimal separator or the column delimiter changes.
            var changeCSVformat = eventAggregator.GetEvent<Contracts.Events.ChangeCSVFormatInfo>();
            changeCSVformat?.Subscribe(UpdateChangeCSVFormatInfo);

            //Subscribe to the event when start data Logginh
            var startLogging = eventAggregator.GetEvent<Contracts.Events.StartDataLoggingEvent>();
            startLogging?.Subscribe(StartDataLogging);

            //Subscribe to the event when stop data Logginh
            var stopLogging = eventAggregator.GetEvent<Contracts.Events.StopDataLoggingEvent>();
            stopLogging?.Subscribe(StopDataLogging);

            ///Subscribe to the event when the application is about to close.
            var closeApplicationEvent = eventAggregator.GetEvent<Contracts.Events.CloseApplication>();
            closeApplicationEvent?.Subscribe(CloseAppMethod);

            // Number culture: de-DE when the localization culture name is exactly "de-DE",
            // otherwise en-US.
            actualCulture = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ? new System.Globalization.CultureInfo("de-DE", false) : new System.Globalization.CultureInfo("en-US", false);

            // The timer runs on the dispatcher of the constructing thread from construction
            // onward. A tick does nothing unless a scope sensor is present, the view is selected,
            // the sensor is in Scope mode and energy is on.
            energyDisplayTimer = new DispatcherTimer();
            energyDisplayTimer.Tick += EnergyDisplayTimerTick;
            energyDisplayTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            energyDisplayTimer.Start();

            watchChangeofSettings = new Stopwatch();

            //After the constructor, everytime a property changes the instance property change method will be called.  
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;
        }

        #region Public Methods

        /// <summary>
        /// The device change method.
        /// </summary>
        /// <param name="newSource">
        /// The new source.
        /// </param>
        public void DeviceChangeMethod(object newSource)
        {
            try
            {
                bool updateFromUser = false;
                // Before the switch, the outgoing device's cursor window and energy flag are
                // written into its entry and settings are published. Then every handler attached
                // to it is removed, so its buffers and events no longer reach this manager.
                if (Source != null && Source is PMDevice && (Source as PMDevice).Sensor is IScopeDevice)
                {

                    settings.SavePathFolder = SavePathFolder;

                    // infoSettings is only written back when FoundDevices holds entries and one
                    // was found for the outgoing device.
                    if (settings.FoundDevices.Count > 0 && infoSettings != null)
                    {
                        infoSettings.IsEnergyActive = ComputeEnergy;
                        infoSettings.X1Position = X1Value;
                        infoSettings.X2Position = X2Value;
                    }

                    //Publish the settings.
                    eventAggregator.GetEvent<Contracts.Events.SaveSettings>().Publish(settings);

                    if (Source is PMDevice)
                    {
                        (Source as PMDevice).UpdateRecord -= UpdateRecord;
                        (Source as PMDevice).FinishRecord -= FinishRecord;
                        (Source as PMDevice).Sensor.PulseModeChanged -= PulseModeChange;
                        (Source as PMDevice).Sensor.UpdateArrayMeasurement -= SensorUpdateArrayMeasurement;

                        if ((Source as PMDevice).Sensor is IScopeDevice)
                        {
                            ((Source as PMDevice).Sensor as IScopeDevice).ScopeSettingsChanged -= ScopeSettingsChanged;
                        }
                        // Cleared through the property, so Recording and TriggerLight
                        // notifications are raised.
                        Recording = false;
                    }

                }
                // We have to eliminate the Influx PMDs, select the sensor or the powerMeter?
                else if ((newSource != null && !(newSource is PMDevice)) || (newSource != null && newSource is PMDevice && (newSource as PMDevice).IsNIVisa))
                {
                    // A source that is not a PMDevice, or a PMDevice with IsNIVisa set, becomes
                    // null. This filter is reached only when the previous source had no scope
                    // sensor.
                    newSource = null;
                }

                Source = newSource;
                // Data is emptied on every switch, including a switch to null.
                Data.Clear();

                // Only a source accepted by IsSourceTLvisaPM103orPM5020 gets handlers, cached
                // settings and cursor setup; any other source leaves the view inactive.
                if (IsSourceTLvisaPM103orPM5020(Source))
                {


                    PMDevice dev = Source as PMDevice;
                    DeviceColor = new SolidColorBrush(dev.DeviceColor);

                    // The view is active unless the sensor is in CW mode.
                    IsActive = dev.Sensor.PulsedMode == PM103PhotoState.CW ? false : true;
                    // Writes the field directly, so no Recording or TriggerLight notification is
                    // raised.
                    recording = true;

                    // DO NOT INCLUDE 2 OR MORE DEVICES OF THE SAME SN. PROGRAM CANNOT SAVE 2 DEVICES OF THE SAME SN.
                    string sourceID = dev.ResourceName;

                    // Reset before the lookup below, so a missing entry is detected and a new one
                    // is created.
                    infoSettings = null;
                    UpdateFromUser = false;

                    dev.UpdateRecord += UpdateRecord;
                    dev.FinishRecord += FinishRecord;
                    if (Source is PMDevice && dev.Sensor is IScopeDevice)
                    {
                        var currentSensor = (Source as PMDevice).Sensor as IScopeDevice;
                        currentSensor.ScopeSettingsChanged += ScopeSettingsChanged;

                        // Each cache starts equal to its old* copy, so the first settings change
                        // is measured against the values read here.
                        averaging = currentSensor.AveragingMS.Value;
                        baseTime = currentSensor.TimeBase.Value;
                        horizontalPosition = currentSensor.HorizontalPosition.Value;

                        oldAveraging = averaging;
                        oldBaseTime = baseTime;
                        oldHorizontalPosition = horizontalPosition;

                        IsAutoTrigger = currentSensor.getIsAutoTrigger();

                    }

                    // Lookup by ResourceName; the first match wins.
                    foreach (ScopeDeviceSettings deviceS in settings.FoundDevices)
                    {
                        if (deviceS.SourceID.Equals(sourceID))
                        {
                            infoSettings = deviceS;
                            break;
                        }
                    }

                    MeasurementsToShow.Clear();
                    if (infoSettings != null)
                    {
                        // We have to change the Checkbox of the Measurements to select.
                        ComputeEnergy = infoSettings.IsEnergyActive;
                        // X2 is restored before X1, and each setter sends the current pair to the
                        // sensor.
                        X2Value = infoSettings.X2Position;
                        X1Value = infoSettings.X1Position;

                        // A stored window narrower than 2 time units is replaced by 0 to one tenth
                        // of the time base; e.g. a time base of 100 gives 0 to 10. With a time
                        // base of zero or less the right cursor goes to 5.
                        if(X2Value - X1Value< 2)
                        {
                            X1Value = 0;
                            X2Value = (baseTime > 0) ? baseTime * 0.1 : 5;
                        }

                        // Restores stored statistics in their stored order, so MeasurementsToShow
                        // follows the order saved by SortMeasurementSettings. Names with no
                        // matching KeyName are skipped.
                        foreach (string s in infoSettings.SelectedMeasurements)
                        {
                            foreach (Info measurement in MeasurementsToSelect)
                            {
                                if (measurement.KeyName.Equals(s))
                                {
                                    measurement.IsSelected = true;
                                    MeasurementsToShow.Add(measurement);
                                    break;
                                }
                            }
                        }
                    }

                    else
                    {
                        // First time this ResourceName is seen. The entry is added to FoundDevices
                        // before AddMeasurementSettings runs, so those calls find it and append
                        // the four default statistics, publishing SaveSettings for each one added.
                        infoSettings = new ScopeDeviceSettings
                        {
                            SourceID = dev.ResourceName,
                            IsEnergyActive = false,
                            X1Position = 0,
                            X2Position = 5
                        };

                        settings.FoundDevices.Add(infoSettings);

                        foreach (Info measurement in MeasurementsToSelect)
                        {
                            if (measurement.KeyName.Equals("Max") || measurement.KeyName.Equals("Min") || measurement.KeyName.Equals("Range") || measurement.KeyName.Equals("TriggerValue"))
                            {
                                measurement.IsSelected = true;
                                MeasurementsToShow.Add(measurement);
                                AddMeasurementSettings(measurement.KeyName);
                            }
                        }

                        // The live cursor does not use the stored X2Position of 5; it starts at
                        // one tenth of the time base, as in the reset case above.
                        ComputeEnergy = false;
                        X1Value = 0;
                        X2Value = (baseTime > 0) ? baseTime * 0.1 : 5;
                    }

                    // Sensor handlers are attached last, after the cursors and statistics exist.
                    dev.Sensor.PulseModeChanged += PulseModeChange;
                    dev.Sensor.UpdateArrayMeasurement += SensorUpdateArrayMeasurement;

                    // Controls stay disabled while the device is recording.
                    IsEnabled = !dev.IsRecording;
                    AverageActualized = true;
                    // Makes the next buffer or energy tick place the cursors for this device.
                    deviceJustChanged = true;
                }

                else
                {
                    IsActive = false;
                }

                // Shown until the next drawn buffer clears it.
                SettingsUpdateMessage = LocalizationProvider.GetLocalizedValue("CollectingData");

                // Raised for every device change that gets this far, including a change to null.
                DeviceChanged?.Invoke(this, EventArgs.Empty);
            }

            catch (Exception e)
            {
                // Any failure during the switch is logged and not rethrown.
                logger.SaveOnLogfile($"Error on measurement view manager device change method : { e }");
            }
        }

        /// <summary>
        /// Draws one buffer: localSize samples with times, displayed values and powers, plus the
        /// pulse area from the sensor. It refreshes cached settings, repositions cursors, rebuilds
        /// Data and AreaData, sets axis bounds and units, fills the selected statistics and, with
        /// energy on, formats the area as energy.
        /// </summary>
        private void UpdateArrayData(uint localSize, float area, float[] localTimes, float[] localValues, float[] arrayPower)
        {
            // An empty buffer changes nothing, not even the cached settings.
            if (localSize == 0)
                return;
            ///We wont receive a second buffer until we finish the processing of this one, so there is no need to lock the process.
            if (Source != null && Source is PMDevice && (Source as PMDevice).Sensor is IScopeDevice)

            {
                var powerMeter = Source as PMDevice;

                var scopeSensor = powerMeter.Sensor as IScopeDevice;

              

                // When the sensor reports new settings, the caches take its values. Cursors are
                // reset only if the window is narrower than 2 and averaging or time base changed
                // from the previous change, so a wider window chosen by the user survives setting
                // changes.
                if (scopeSensor.SettingsChanged)
                {
                    averaging = scopeSensor.AveragingMS.Value;
                    baseTime = scopeSensor.TimeBase.Value;
                    horizontalPosition = scopeSensor.HorizontalPosition.Value;
                   

                    //To disable the automatic zooming in, just by pre-setting the value of X2Value.
                   
                    if (X2Value- X1Value < 2)
                    {
                        if (oldAveraging != averaging || oldBaseTime != baseTime)
                        {
                            X1Value = 0;
                            X2Value = (baseTime > 0) ? baseTime * 0.1 : 5;
                        }
                    }

                    oldAveraging = averaging;
                    oldBaseTime = baseTime;
                    oldHorizontalPosition = horizontalPosition;

                    // Clearing the sensor's flag makes later buffers skip this block until the
                    // settings change again.
                    scopeSensor.SettingsChanged = false;
                    AverageActualized = true;
                }



                // The second time value is used as the sample step; it equals the spacing only
                // when times start at zero. A buffer with fewer than two times, or a step at or
                // below float epsilon, is logged and dropped before Data is touched, so the
                // previous plot stays.
                float timeSmallInterval = 0;
                if (localTimes.Length > 1)
                {
                    timeSmallInterval = localTimes[1];
                    if (timeSmallInterval < Single.Epsilon)
                    {
                        logger.SaveOnLogfile("Time array doesnt have valid data.");
                        return;

                    }
                }
                else
                {
                    logger.SaveOnLogfile("Time array doesnt have valid data. Reconnect the power meter and try again.");
                    return;
                }

                // Data and AreaData are cleared and refilled without notifications; one
                // NotifiyChange per series follows after the loop.
                Data.ClearWithoutNotify();
                AreaData.ClearWithoutNotify();

                MaxSelection = scopeSensor.TimeBase.Value;

                // Cursors beyond the time base are set back to zero; e.g. a time base of 50 with
                // X2 at 80 sets X2 to 0.
                if (X1Value > MaxSelection)
                {
                    X1Value = 0;
                }

                if (X2Value > MaxSelection)
                {
                    X2Value = 0;
                }

                // For a just-changed device with both cursors at zero, the right cursor goes to
                // half the time base, e.g. 25 for a time base of 50.
                if(deviceJustChanged && X1Value == 0 && X2Value == 0)
                {
                    X2Value = MaxSelection/2;
                }

                X1ValuePercent = 100 * (double)X1Value / MaxSelection;
                X2ValuePercent = 100 * (double)X2Value / MaxSelection;
                if (!UpdateFromUser)
                {
                    // Converts the horizontal position into a sample index; e.g. position 2 with a
                    // step of 0.01 gives 200.
                    HorizontalValue = (scopeSensor.HorizontalPosition.Value) / timeSmallInterval;
                }
                SmallInterval = (double)timeSmallInterval;

                // localX1HVal receives the time of the first sample inside the cursor window.
                // localX2HVal is not assigned in the loop, so it later takes the time of the last
                // AreaData point.
                var localX1HVal = double.NaN;
                var localX2HVal = double.NaN;

                // Cursor times are copied once, so every sample in this pass is tested against the
                // same window.
                double localX1Value = X1Value;
                double localX2Value = X2Value;

                string measurementType = powerMeter.Sensor.MeasurementType;
                // These start at the opposite extremes so the first finite sample replaces them;
                // if no sample is finite they keep these values, which later mean "no data".
                float maximumNotInfinity = float.MinValue;
                float minimumNotInfinity = float.MaxValue;

                for (int i = 0; i < localSize; i++)
                {
                    float localTime = localTimes[i];
                    float localValue = localValues[i];
                    // Infinite values become NaN, so they neither affect the range nor get drawn
                    // as points.
                    if (float.IsInfinity(localValue) || float.IsNaN(localValue))
                    {
                        localValue = float.NaN;
                    }

                    if (!float.IsNaN(localValue))
                    {
                        if (localValue > maximumNotInfinity)
                            maximumNotInfinity = localValue;
                        if (localValue < minimumNotInfinity)
                            minimumNotInfinity = localValue;
                    }

                    if (computeEnergy)
                    {
                        // A sample is inside when X1 − ε ≤ time < X2 + ε, ε being float epsilon;
                        // the first inside sample gives the snapped left cursor time.
                        if (localTime >= ((float)localX1Value - Single.Epsilon) && localTime < ((float)localX2Value + Single.Epsilon))
                        {
                            AreaData.AddItemWithOutNotifiy(new Tuple<float, float>(localTime, localValue));
                            if (Double.IsNaN(localX1HVal))
                                localX1HVal = localTime;
                        }
                        else if (localTime > localX1Value && localTime <= ((float)localX2Value + Single.Epsilon))
                        {
                            // Reached only by a time equal to X2 + ε within float precision, which
                            // the strict upper bound above leaves out.
                            AreaData.AddItemWithOutNotifiy(new Tuple<float, float>(localTime, localValue));
                        }
                        else if (localTime < localX1Value)
                        {
                            // Samples left of the window are added with NaN, so the area series
                            // spans the chart from its start but draws nothing there.
                            AreaData.AddItemWithOutNotifiy(new Tuple<float, float>(localTime, float.NaN));
                        }

                    }
                    // Every sample goes to Data with its value (NaN for non-finite ones) and its
                    // unchanged power entry.
                    Data.AddItemWithOutNotifiy(new Tuple<float, float, float>(localTime, localValue, arrayPower[i]));

                }

                // Upper bound is the largest finite sample plus one tenth of the larger of it and
                // the sensor maximum; e.g. peak 0.8 with sensor maximum 1 gives 0.9, and peak 1.5
                // gives 1.65. With no positive finite sample it is one tenth of the sensor
                // maximum.
                if (!double.IsInfinity(maximumNotInfinity) && maximumNotInfinity > Double.MinValue && maximumNotInfinity > 0)
                {
                    MaximumScope = maximumNotInfinity + ((maximumNotInfinity > powerMeter.Sensor.MeasurementValueMax) ? Math.Abs(maximumNotInfinity) / 10 : Math.Abs(powerMeter.Sensor.MeasurementValueMax) / 10);
                }
                else
                {
                    MaximumScope = powerMeter.Sensor.MeasurementValueMax / 10;
                }
                // The lower bound stays 0 unless a finite minimum is at or below zero. Then it is
                // floored to a multiple of 10 in prefixed units and divided back; e.g. with a
                // factor of 1000, a minimum of -0.0034 gives floor(-0.34)·10 = -10, so -0.01.
                var MinimumScopelocal = 0.0;

                // This call also sets UnitPrefix, from the larger of the peak and the upper bound,
                // with "W" as unit.
                double factorMeasurement = GetFactorFromUnitPrefix(maximumNotInfinity, "W", MaximumScope);
                if ((!double.IsNaN(minimumNotInfinity) && !double.IsInfinity(minimumNotInfinity)) && minimumNotInfinity < float.MaxValue)
                {
                    MinimumScopelocal = minimumNotInfinity > 0 ? 0 : Math.Floor(minimumNotInfinity * factorMeasurement / 10) * 10;
                }

                MinimumScope = MinimumScopelocal / factorMeasurement;

                // NaN when the buffer had no finite value.
                RealMax = !double.IsNaN(maximumNotInfinity) && !double.IsInfinity(maximumNotInfinity) && maximumNotInfinity > float.MinValue ? maximumNotInfinity : float.NaN;
                RealMin = !double.IsNaN(minimumNotInfinity) && !double.IsInfinity(minimumNotInfinity) && minimumNotInfinity < float.MaxValue ? minimumNotInfinity : float.NaN;

                // For "PowerdBm" the chart reference line sits at the lower bound; otherwise it
                // sits at zero.
                YReferenceValue = measurementType.Equals("PowerdBm") ? MinimumScope : 0;

                Data.NotifiyChange();

                // Snapping runs only when energy is on and a sample fell inside the window; the
                // index positions use the same time/step division as HorizontalValue.
                if (computeEnergy && AreaData.Count > 0 && !double.IsNaN(localX1HVal))
                {
                    X1HValue = (localX1HVal) / timeSmallInterval;

                    if (Double.IsNaN(localX2HVal))
                    {
                        localX2HVal = AreaData[AreaData.Count - 1].Item1;
                    }
                    X2HValue = (localX2HVal) / timeSmallInterval;

                    // When these checks pass, the cursor times are replaced by the snapped sample
                    // times, so a cursor placed between samples moves onto a sample.
                    if (x1HValue != X1Value && !double.IsNaN(localX1HVal))
                    {
                        X1Value = localX1HVal;
                    }

                    if (x2HValue != X2Value && !double.IsNaN(localX2HVal))
                    {
                        X2Value = localX2HVal;
                    }

                    // For a new device the cursors are first zeroed and then set, so the setters
                    // see a change and send the window to the sensor even if the snapped times
                    // equal the current ones.
                    if (deviceJustChanged)
                    {
                        X1Value = 0;
                        X2Value = 0;
                        X2Value = localX2HVal;
                        X1Value = localX1HVal;
                        deviceJustChanged = false;
                    }

                    AreaData.NotifiyChange();
                }

                // Decimal places default to 3. When the text before the first space of the range
                // key parses as a number, ResolutionConverter derives them from it and the sensor
                // resolution. Any exception here keeps the default.
                int resolution = 3;
                try
                {
                    double maximumCorresponding = 0.0;
                    if (powerMeter.Sensor.MeasurementValueRange != null && !String.IsNullOrEmpty(powerMeter.Sensor.MeasurementValueRange.Key))
                    {
                        var taux = powerMeter.Sensor.MeasurementValueRange.Key.Split(' ');
                        if (taux != null && double.TryParse(taux[0], out maximumCorresponding))
                        {
                            resolution = ResolutionConverter.GetResolution(powerMeter.Sensor.Resolution, maximumCorresponding);
                        }
                    }
                }
                catch { };

                // Unit is the prefix just chosen plus the sensor unit; UpdateMeasurements
                // recomputes the prefix from the sensor's own unit and maximum and sets Unit
                // again.
                Unit = UnitPrefix + powerMeter.Sensor.MeasurementUnit;
                // Statistics use the buffer peak, the decimal places found above and the sample
                // count.
                UpdateMeasurements(powerMeter, (SensorWithPowerMeasurement)powerMeter.Sensor, maximumNotInfinity, resolution, localSize);

                // dBm measurement types are titled with the localized "Power"; any other type is
                // localized by its own name.
                if (measurementType.Contains("dBm"))
                {
                    YAxisTitle = LocalizationProvider.GetLocalizedValue("Power") + " (" + Unit + ")";
                }
                else
                {
                    YAxisTitle = LocalizationProvider.GetLocalizedValue(measurementType) + " (" + Unit + ")";
                }

                if (!UpdateFromUser)
                {
                    // Trigger threshold from the sensor maximum and the trigger level in percent;
                    // e.g. maximum 2 with level 25 gives 0.5.
                    RealTriggerValue = powerMeter.Sensor.MeasurementValueMax * (powerMeter.Sensor.TriggerLevel.Value / 100.0);
                }

                TimeUnit = " ms";

                // Any pending message is cleared once a buffer has been drawn.
                if (!String.IsNullOrEmpty(SettingsUpdateMessage))
                {
                    SettingsUpdateMessage = "";
                }

                // The sensor area is scaled by 0.001, matching the millisecond time axis, and
                // given the joule prefix MathRanges picks for it. Infinite or NaN areas keep plain
                // "J", and their text passes through InfinityToOutOfRange.
                if (computeEnergy)
                {
                    area *= 0.001f;

                    var unitPrefix = MathRanges.ComputeMeasurementUnitPrefix(area, "J");
                    double factorArea = MathRanges.GetFactorFromPrefix(unitPrefix);
                    EnergyUnit = (float.IsInfinity(area) || float.IsNaN(area)) ? "J" : unitPrefix + "J";
                    Energy = OutOfRangeConverter.InfinityToOutOfRange(Math.Round(area * factorArea, resolution).ToString("F" + resolution.ToString(), actualCulture));
                }
            }
        }



        /// <summary>
        /// Fills Value, and Unit where it applies, for each selected statistic, addressing
        /// MeasurementsToSelect by position in constructor order; unselected entries keep their
        /// last text. Max, Min, Range and TriggerValue are scaled by the prefix factor and rounded
        /// to roundFactorMeasurement places in actualCulture.
        /// </summary>
        private void UpdateMeasurements(PMDevice powerMeter, SensorWithPowerMeasurement sensor, float maximumNotInfinity, int roundFactorMeasurement, uint size)
        {
            double factorMeasurement = 1;
            int roundFactor = 1;

            // Guards the index-based access below, which reads seven positions.
            if (MeasurementsToSelect.Count < 7)
                return;

            #region Do the conversion of units was here

            // The prefix is chosen from the larger of the buffer peak and the sensor maximum, in
            // the sensor's own unit.
            factorMeasurement = GetFactorFromUnitPrefix(maximumNotInfinity, sensor.MeasurementUnit, sensor.MeasurementValueMax);
            Unit = UnitPrefix + powerMeter.Sensor.MeasurementUnit;

            #endregion

            int counter = 0;

            if (MeasurementsToSelect[counter].IsSelected)
            {
                MeasurementsToSelect[counter].Value = OutOfRangeConverter.InfinityToOutOfRange(Math.Round((RealMax * factorMeasurement), roundFactorMeasurement).ToString("F" + roundFactorMeasurement.ToString(), actualCulture));
                MeasurementsToSelect[counter].Unit = Unit;
            }

            counter++;

            if (MeasurementsToSelect[counter].IsSelected)
            {
                MeasurementsToSelect[counter].Value = OutOfRangeConverter.InfinityToOutOfRange(Math.Round((RealMin * factorMeasurement), roundFactorMeasurement).ToString("F" + roundFactorMeasurement.ToString(), actualCulture));
                MeasurementsToSelect[counter].Unit = Unit;
            }

            counter++;

            if (MeasurementsToSelect[counter].IsSelected)
            {
                // Range shows the sensor's MeasurementValueRange value, not the spread of this
                // buffer.
                MeasurementsToSelect[counter].Value = OutOfRangeConverter.InfinityToOutOfRange(Math.Round((sensor.MeasurementValueRange.Value * factorMeasurement), roundFactorMeasurement).ToString("F" + roundFactorMeasurement.ToString(), actualCulture));
                MeasurementsToSelect[counter].Unit = Unit;
            }
            counter++;

            if (MeasurementsToSelect[counter].IsSelected)
            {
                MeasurementsToSelect[counter].Value = OutOfRangeConverter.InfinityToOutOfRange(Math.Round((RealTriggerValue * factorMeasurement), roundFactorMeasurement).ToString("F" + roundFactorMeasurement.ToString(), actualCulture));
                MeasurementsToSelect[counter].Unit = Unit;
            }
            counter++;

            if (MeasurementsToSelect[counter].IsSelected)
            {
                // Saturation is rounded to places derived from the sensor resolution and
                // saturation range, and keeps its fixed % unit.
                roundFactor = ResolutionConverter.GetResolution(sensor.Resolution, sensor.SaturationRange);
                MeasurementsToSelect[counter].Value = OutOfRangeConverter.InfinityToOutOfRange(Math.Round(sensor.Saturation, roundFactor).ToString("F" + roundFactor.ToString(), actualCulture));
            }
            counter++;

            // Frequency needs a scope-capable sensor. From 1000 Hz up it is shown with no
            // decimals; otherwise it uses the places left in roundFactor, which is 1, or the
            // saturation places when Saturation is selected.
            if (MeasurementsToSelect[counter].IsSelected && sensor is IScopeDevice)
            {
                if ((sensor as IScopeDevice).MeasFrequency >= 1000)
                {
                    roundFactor = 0;
                }
                MeasurementsToSelect[counter].Value = OutOfRangeConverter.InfinityToOutOfRange(Math.Round((sensor as IScopeDevice).MeasFrequency, roundFactor).ToString("F" + roundFactor.ToString(), actualCulture));

            }
            counter++;

            if (MeasurementsToSelect[counter].IsSelected)
            {
                // Samples shows the buffer length as a whole number.
                MeasurementsToSelect[counter].Value = size.ToString("F0");

            }
        }

        /// <summary>
        /// The sensor_ on update measurement.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void SensorUpdateArrayMeasurement(object sender, Tuple<uint, float, float[], float[], float[]> e)
        {
            // e.Item1: number of samples
            // e.Item2: area of the pulse
            // e.Item3: times array
            // e.Item4: values array
            // e.Item5: power array
            if ((!ZoomIn && recording) || (recordSingle && e.Item1 > 0))
            {
                // A buffer is drawn during continuous recording unless zoomed in, or as a single
                // shot when it holds samples. TriggerLight is raised first, so the indicator
                // reflects the sensor's trigger state for this buffer.
                RaisePropertyChanged(nameof(TriggerLight));
                UpdateArrayData(e.Item1, e.Item2, e.Item3, e.Item4, e.Item5);
                forceMeasurement = false;

                // In Single Record, we should stop snapshot only when the device is triggered
                if (RecordSingle)
                {
                    // A single shot ends after the first accepted buffer: both recording flags go
                    // false and raise their notifications.
                    Recording = false;
                    RecordSingle = false;
                }
            }
            else
            {
                // Otherwise, only a buffer requested through ForceMeasurement is drawn.
                if (forceMeasurement)
                {
                    UpdateArrayData(e.Item1, e.Item2, e.Item3, e.Item4, e.Item5);
                    forceMeasurement = false;
                }
                else
                {
                    // Undrawn buffers still refresh the cached settings and clear the sensor's
                    // flag, so the pending state ends while the chart is idle; the cursors are not
                    // reset on this path.
                    if ((Source != null && Source is PMDevice && (Source as PMDevice).Sensor is IScopeDevice))
                    {
                        var currentSensor = (Source as PMDevice).Sensor as IScopeDevice;
                        if (currentSensor.SettingsChanged)
                        {
                            averaging = currentSensor.AveragingMS.Value;
                            baseTime = currentSensor.TimeBase.Value;
                            horizontalPosition = currentSensor.HorizontalPosition.Value;
                            oldAveraging = averaging;
                            oldBaseTime = baseTime;
                            oldHorizontalPosition = horizontalPosition;
                            currentSensor.SettingsChanged = false;
                            AverageActualized = true;

                        }

                    }
                }
            }
        }

        /// <summary>
        /// The get factor from unit prefix.
        /// </summary>
        /// <param name="maxValue">
        /// The max value.
        /// </param>
        /// <param name="measurementUnit">
        /// The measurement unit.
        /// </param>
        /// <param name="sensorMaxValue">
        /// The sensor max value.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        private double GetFactorFromUnitPrefix(double maxValue, string measurementUnit, double sensorMaxValue)
        {
            // Picks the prefix from the larger of the two values, stores it in UnitPrefix and
            // returns the matching factor from MathRanges.
            UnitPrefix = maxValue > sensorMaxValue ? MathRanges.ComputeMeasurementUnitPrefix(maxValue, measurementUnit) : MathRanges.ComputeMeasurementUnitPrefix(sensorMaxValue, measurementUnit);
            return MathRanges.GetFactorFromPrefix(UnitPrefix);
        }

        #endregion


        public event EventHandler DeviceChanged;

        public void ForceMeasurement()
        {
            //When the power meter is no longer reading:
            if (Source != null && Source is PMDevice && (Source as PMDevice).Sensor is IScopeDevice)
            {
                // Marks the next buffer as one that must be drawn, then asks the sensor for a
                // snapshot. The running or stopped variant is chosen by whether either recording
                // mode is on.
                forceMeasurement = true;
                if (Recording || RecordSingle)
                    ((Source as PMDevice).Sensor as IScopeDevice).ForcePulseSnapshotOnRun();
                else
                    ((Source as PMDevice).Sensor as IScopeDevice).ForcePulseSnapshotOnStop();
            }
        }

        /// <summary>
        /// Applies the received scope settings.
        /// </summary>
        /// <param name="settings">
        /// The settings.
        /// </param>
        public void UpdateManagerSettings(object settings)
        {
            try
            {
                // Only an object whose exact type is ScopeSettings is applied. In a list, the
                // first such item is applied and the rest are ignored. Any exception is logged.
                if (settings.GetType() == typeof(ScopeSettings))
                {
                    ScopeSettings scopeSettings = settings as ScopeSettings;
                    ApplyNewSettings(scopeSettings);
                }

                else if (settings is List<object>)
                {

                    foreach (var item in settings as List<object>)
                    {
                        if (item.GetType() == typeof(ScopeSettings))
                        {
                            ScopeSettings scopeSettings = item as ScopeSettings;
                            ApplyNewSettings(scopeSettings);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile("Error on measurement view manager : " + e.Message);
            }
        }

        /// <summary>
        /// Replaces the held device entries and options with the received ones and selects the
        /// matching separator entries. When a source is present, it also restores that source's
        /// energy flag, cursors and statistics.
        /// </summary>
        public void ApplyNewSettings(ScopeSettings measurementsSettings)
        {
            settings.FoundDevices.Clear();
            settings.FoundDevices.AddRange(measurementsSettings.FoundDevices);
            settings.SavePathFolder = measurementsSettings.SavePathFolder;
            settings.IsChartToolBarOpen = measurementsSettings.IsChartToolBarOpen;
            settings.ColumnSeparator = measurementsSettings.ColumnSeparator;
            settings.DecimalSeparator = measurementsSettings.DecimalSeparator;

            SavePathFolder = measurementsSettings.SavePathFolder;
            IsChartToolBarOpen = measurementsSettings.IsChartToolBarOpen;

            // An unknown column key leaves the current selection; the fallback below only replaces
            // a null selection or one with an empty key.
            if (!string.IsNullOrEmpty(measurementsSettings.ColumnSeparator))
            {
                foreach (var aux in PossibleDelimiters)
                {
                    if (!string.IsNullOrEmpty(measurementsSettings.ColumnSeparator) && measurementsSettings.ColumnSeparator.Equals(aux.Key))
                    {
                        ColumnSeparator = aux;
                        break;
                    }
                }
            }
            if (ColumnSeparator == null || string.IsNullOrEmpty(ColumnSeparator.Key))
            {
                ColumnSeparator = PossibleDelimiters[0];
            }

            if (!string.IsNullOrEmpty(measurementsSettings.DecimalSeparator))
            {
                foreach (var aux in DecimalSeparators)
                {
                    if (!string.IsNullOrEmpty(measurementsSettings.DecimalSeparator) && measurementsSettings.DecimalSeparator.Equals(aux.Key))
                    {
                        DecimalSeparator = aux;
                        break;
                    }
                }

            }

            // Decimal fallback: with CSV columns it follows the installed UI culture, otherwise it
            // is comma.
            if (DecimalSeparator == null || string.IsNullOrEmpty(DecimalSeparator.Key))
            {
                if (ColumnSeparator.Key.Equals("CSV"))
                {
                    DecimalSeparator = CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",") ? DecimalSeparators[0] : DecimalSeparators[1];
                }
                else
                { 
                    DecimalSeparator = DecimalSeparators[0];
                }
            }
            // Without a current source the device-specific part is skipped.
            if (Source == null)
                return;

            string sourceID = (Source as PMDevice).ResourceName;

            ScopeDeviceSettings loadedSettings = null;

            // Get the measurements already selected for this device.
            foreach (ScopeDeviceSettings deviceS in settings.FoundDevices)
            {
                if (deviceS.SourceID.Equals(sourceID))
                {
                    loadedSettings = deviceS;
                    break;
                }
            }

            if (loadedSettings != null)
            {
                ComputeEnergy = loadedSettings.IsEnergyActive;
                // NaN or infinite stored positions are skipped and the current cursor is kept.
                if (!double.IsNaN(loadedSettings.X2Position) && !double.IsInfinity(loadedSettings.X2Position))
                {
                    X2Value = loadedSettings.X2Position;
                }

                if (!double.IsNaN(loadedSettings.X1Position) && !double.IsInfinity(loadedSettings.X1Position))
                {
                    X1Value = loadedSettings.X1Position;
                }


                // Displayed statistics are rebuilt in stored order; PreviousIsSelected is also set
                // here, which DeviceChangeMethod does not do.
                MeasurementsToShow.Clear();

                foreach (string measurementType in loadedSettings.SelectedMeasurements)
                {
                    foreach (Info measurement in MeasurementsToSelect)
                    {
                        if (measurement.KeyName.Equals(measurementType))
                        {
                            measurement.IsSelected = true;
                            measurement.PreviousIsSelected = true;
                            MeasurementsToShow.Add(measurement);
                            break;
                        }
                    }
                }
            }
        }

        public void SendNewCSVFormat()
        {
            // Publishes the column and decimal keys of the current selections. This manager also
            // subscribes to the event, so UpdateChangeCSVFormatInfo runs on it too.
            eventAggregator.GetEvent<Contracts.Events.ChangeCSVFormatInfo>().Publish(new Tuple<string, string>(columnSeparator.Key, decimalSeparator.Key));
        }

        #region Private Methods

        /// <summary>
        /// Updates the device color when it changes.
        /// </summary>
        /// <param name="valuesToUpdate">
        /// The values to update.
        /// </param>
        public void DeviceCustomNameColorChangeMethod(Tuple<string, string, Color, bool> valuesToUpdate)
        {
            if (Source != null && Source is PMDevice)
            {
                //So far, just the color
                if (!valuesToUpdate.Item3.Equals(Colors.Transparent))
                {
                    (Source as PMDevice).DeviceColor = valuesToUpdate.Item3;
                    DeviceColor = new SolidColorBrush(valuesToUpdate.Item3);
                }
            }
        }



        #endregion

        public void CloseAppMethod()
        {
            // Writes the toolbar state and separator keys into settings and publishes them,
            // together with the device entries as they stand.
            settings.IsChartToolBarOpen = isChartToolBarOpen;
            settings.ColumnSeparator = ColumnSeparator.Key;
            settings.DecimalSeparator = DecimalSeparator.Key;
            eventAggregator.GetEvent<Contracts.Events.SaveSettings>().Publish(settings);
        }

        private void UpdateChangeCSVFormatInfo(Tuple<string, string> csvInfo)
        {
            // Applies a (column key, decimal key) pair. Null, empty or unknown keys keep the
            // current selection, with the same fallbacks as ApplyNewSettings.
            foreach (var aux in PossibleDelimiters)
            {
                if (!string.IsNullOrEmpty(csvInfo.Item1) && csvInfo.Item1.Equals(aux.Key))
                {
                    ColumnSeparator = aux;
                    break;
                }

            }
            if ((ColumnSeparator == null || string.IsNullOrEmpty(ColumnSeparator.Key)))
            {
                ColumnSeparator = PossibleDelimiters[0];
            }


            foreach (var aux in DecimalSeparators)
            {
                if (!string.IsNullOrEmpty(csvInfo.Item2) && csvInfo.Item2.Equals(aux.Key))
                {
                    DecimalSeparator = aux;
                    break;
                }

            }
            if ((DecimalSeparator == null || string.IsNullOrEmpty(DecimalSeparator.Key)))
            {
                if (ColumnSeparator.Key.Equals("CSV"))
                {
                    DecimalSeparator = CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",") ? DecimalSeparators[0] : DecimalSeparators[1];
                }               
                else
                { 
                    DecimalSeparator = DecimalSeparators[0];
                }
            }
        }

        private void StartDataLogging(Tuple<object, string, string, bool, double> msg)
        {
            // If the scope view is active, the sensor is switched to CW pulse mode and the view is
            // deactivated before logging is flagged; IsLogging is set in every case.
            if (IsActive && Source != null && Source is PMDevice && (Source as PMDevice).Sensor is IScopeDevice)
            {
                ((Source as PMDevice).Sensor as IScopeDevice).SetPulseMode(PM103PhotoState.CW);
                IsActive = false;

            }
            IsLogging = true;
        }

        private void StopDataLogging(object data)
        {
            IsLogging = false;
        }

        private void ScopeSettingsChanged(object source, EventArgs args)
        {

            // Compares the sensor's averaging, time base and horizontal position with the cached
            // values using a tolerance of 1e-7. Any difference marks the average as not actualized
            // and adds that setting's localized name to a comma-separated list.
            if (Source != null && Source is PMDevice && (Source as PMDevice).Sensor is IScopeDevice)
            {
                var currentSensor = (Source as PMDevice).Sensor as IScopeDevice;


                var updateMessageAux = "";
                if (Math.Abs(averaging - currentSensor.AveragingMS.Value) > 0.0000001)
                {
                    AverageActualized = false;
                    updateMessageAux = LocalizationProvider.GetLocalizedValue("Averaging"); 

                }
                if (Math.Abs(baseTime - currentSensor.TimeBase.Value) > 0.0000001)
                {
                    AverageActualized = false;
                    
                    if (!string.IsNullOrEmpty(updateMessageAux))
                        updateMessageAux += ", ";
                    updateMessageAux += LocalizationProvider.GetLocalizedValue("TimeBase");
                    
                }
                if (Math.Abs(horizontalPosition - currentSensor.HorizontalPosition.Value) > 0.0000001)
                {
                    AverageActualized = false;
                    if (!string.IsNullOrEmpty(updateMessageAux))
                        updateMessageAux += ", ";
                    updateMessageAux += LocalizationProvider.GetLocalizedValue("HorizontalPosition");

                }
                // The message is shown only when something changed and the cached averaging is at
                // least 0.1. E.g. a change to the time base alone with averaging 0.05 sets
                // AverageActualized false but shows no text.
                if (!string.IsNullOrEmpty(updateMessageAux) && averaging >= 0.100000) 
                {
                    SettingsUpdateMessage = updateMessageAux + " " + LocalizationProvider.GetLocalizedValue("ScopeSettingsChange"); 
                }

               

            }
        }

        #region Measurements

        public void AddMeasurementSettings(string name)
        {
            // Adds a statistic name to the current device's entry, creating the entry if no
            // SourceID matches its ResourceName. Duplicates are ignored, and SaveSettings is
            // published only when something was added. Exceptions are logged.
            try
            {
                if (settings == null || settings.FoundDevices == null)
                    return;

                if (Source != null && Source is PMDevice)
                {
                    ScopeDeviceSettings measurementsDeviceS = null;
                    for (int i = 0; i < settings.FoundDevices.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(settings.FoundDevices[i].SourceID) && settings.FoundDevices[i].SourceID.Equals((Source as PMDevice).ResourceName))
                        {
                            measurementsDeviceS = settings.FoundDevices[i];
                            break;
                        }
                    }

                    if (measurementsDeviceS == null)
                    {
                        measurementsDeviceS = new ScopeDeviceSettings { SourceID = (Source as PMDevice).ResourceName };
                        measurementsDeviceS.SelectedMeasurements.Add(name);
                        settings.FoundDevices.Add(measurementsDeviceS);
                        eventAggregator.GetEvent<Contracts.Events.SaveSettings>().Publish(settings);
                    }
                    else
                    {
                        bool alreadyInSetting = false;

                        for (int i = 0; i < measurementsDeviceS.SelectedMeasurements.Count; i++)
                        {
                            if (measurementsDeviceS.SelectedMeasurements[i].Equals(name))
                            {
                                alreadyInSetting = true;
                                break;
                            }
                        }

                        if (!alreadyInSetting)
                        {
                            measurementsDeviceS.SelectedMeasurements.Add(name);
                            eventAggregator.GetEvent<Contracts.Events.SaveSettings>().Publish(settings);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile("Error on measurement view manager add measurement settings : " + e.Message);
            }
        }


        public void RemoveMeasurementSettings(string name)
        {
            // Removes the first occurrence of the name from the current device's entry and
            // publishes SaveSettings. Without an entry or a match, nothing is published.
            try
            {
                if (settings == null || settings.FoundDevices == null)
                    return;

                if (Source != null && Source is PMDevice)
                {
                    ScopeDeviceSettings measurementsDeviceS = null;
                    for (int i = 0; i < settings.FoundDevices.Count; i++)
                    {
                        if (settings.FoundDevices[i].SourceID.Equals((Source as PMDevice).ResourceName))
                        {
                            measurementsDeviceS = settings.FoundDevices[i];
                            break;
                        }
                    }

                    if (measurementsDeviceS != null)
                    {
                        for (int i = 0; i < measurementsDeviceS.SelectedMeasurements.Count; i++)
                        {
                            if (measurementsDeviceS.SelectedMeasurements[i].Equals(name))
                            {
                                measurementsDeviceS.SelectedMeasurements.RemoveAt(i);
                                eventAggregator.GetEvent<Contracts.Events.SaveSettings>().Publish(settings);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile("Error on measurement view manager remove measurement settings : " + e.Message);
            }
        }

        public void SortMeasurementSettings()
        {
            try
            {
                // Rewrites the current device's stored statistic list in the order of
                // MeasurementsToShow and publishes it; an empty display list leaves the stored
                // list as it was.
                if (Source != null && Source != null && Source is PMDevice && MeasurementsToShow.Count > 0)
                {
                    var sourceID = (Source as PMDevice).ResourceName;

                    foreach (var sensorSetting in settings.FoundDevices)
                    {
                        if (sensorSetting.SourceID.Equals(sourceID))
                        {
                            sensorSetting.SelectedMeasurements.Clear();
                            foreach (Info item in MeasurementsToShow)
                            {
                                sensorSetting.SelectedMeasurements.Add(item.KeyName);
                            }

                            eventAggregator.GetEvent<Contracts.Events.SaveSettings>().Publish(settings);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile("Error on measurement view manager sort measurement settings : " + e.Message);
            }
        }

        private void EnergyDisplayTimerTick(object sender, EventArgs e)
        {
            // Recomputes the energy between the cursors from the buffer stored in Data, so moving
            // a cursor updates the readout without waiting for a new buffer. It repeats the
            // clamping and snapping of UpdateArrayData but integrates the power column itself
            // instead of using the sensor's area.
            if (Source != null && Source is PMDevice && (Source as PMDevice).Sensor is IScopeDevice && IsViewSelected)
            {
                var powerMeter = (Source as PMDevice);
                var sensor = (powerMeter.Sensor as IScopeDevice);

                if (powerMeter.Sensor.PulsedMode == PM103PhotoState.Scope && computeEnergy)
                {
                    float area = 0;
                    float timeSmallInterval = 0;
                    // Same step check as UpdateArrayData, using the second stored time; it logs on
                    // every tick while Data holds fewer than two samples.
                    if (Data.Count > 1)
                    {
                        timeSmallInterval = Data[1].Item1;
                        if (timeSmallInterval < Single.Epsilon)
                        {
                            logger.SaveOnLogfile("Time array doesnt have valid data.");
                            return;

                        }
                    }
                    else
                    {
                        logger.SaveOnLogfile("Time array doesnt have valid data. Reconnect the power meter and try again.");
                        return;
                    }
                    // Only AreaData is rebuilt here; Data is read but not changed.
                    AreaData.ClearWithoutNotify();

                    MaxSelection = sensor.TimeBase.Value;

                    if (X1Value > MaxSelection)
                    {
                        X1Value = 0;
                    }

                    if (X2Value > MaxSelection)
                    {
                        X2Value = 0;
                    }

                    if (deviceJustChanged && X1Value == 0 && X2Value == 0)
                    {
                        X2Value = MaxSelection / 2;
                    }

                    X1ValuePercent = 100 * (double)X1Value / MaxSelection;
                    X2ValuePercent = 100 * (double)X2Value / MaxSelection;

                    var localX1HVal = double.NaN;
                    var localX2HVal = double.NaN;

                    double localX1Value = X1Value;
                    double localX2Value = X2Value;

                    string measurementType = powerMeter.Sensor.MeasurementType;
                    float maximumNotInfinity = float.MinValue;
                    float minimumNotInfinity = float.MaxValue;

                    for (int i = 0; i < Data.Count; i++)
                    {
                        float localTime = Data[i].Item1;
                        float localValue = Data[i].Item2;
                        if (float.IsInfinity(localValue) || float.IsNaN(localValue))
                        {
                            localValue = float.NaN;
                        }

                        if (!float.IsNaN(localValue))
                        {
                            if (localValue > maximumNotInfinity)
                                maximumNotInfinity = localValue;
                            if (localValue < minimumNotInfinity)
                                minimumNotInfinity = localValue;
                        }

                        // Same window test and NaN padding as in UpdateArrayData.
                        if (localTime >= ((float)localX1Value - Single.Epsilon) && localTime < ((float)localX2Value + Single.Epsilon))
                        {
                            AreaData.AddItemWithOutNotifiy(new Tuple<float, float>(localTime, localValue));
                            if (Double.IsNaN(localX1HVal))
                                localX1HVal = localTime;
                        }
                        else if (localTime > localX1Value && localTime <= ((float)localX2Value + Single.Epsilon))
                        {
                            AreaData.AddItemWithOutNotifiy(new Tuple<float, float>(localTime, localValue));
                        }
                        else if (localTime < localX1Value)
                        {
                            AreaData.AddItemWithOutNotifiy(new Tuple<float, float>(localTime, float.NaN));
                        }


                        // Each pair of neighbouring samples lying fully within [X1, X2] adds
                        // PhotoPM103.ComputeArea of their powers over the sample step. Once the
                        // sum is infinite, no further pairs are added.
                        if (i + 1 < Data.Count && !float.IsInfinity(area))
                        {
                            float time2 = Data[i + 1].Item1;
                            if (localTime >= localX1Value && time2 <= localX2Value)
                            {
                                float power1 = Data[i].Item3;
                                float power2 = Data[i + 1].Item3;
                                area += PhotoPM103.ComputeArea(power1, power2, timeSmallInterval);
                            }
                        }
                    }



                    // Unlike UpdateArrayData, the energy text is only rewritten when a sample fell
                    // inside the window; otherwise the previous Energy text stays.
                    if (AreaData.Count > 0 && !double.IsNaN(localX1HVal))
                    {
                        X1HValue = (localX1HVal) / timeSmallInterval;

                        if (Double.IsNaN(localX2HVal))
                        {
                            localX2HVal = AreaData[AreaData.Count - 1].Item1;
                        }
                        X2HValue = (localX2HVal) / timeSmallInterval;

                        if (x1HValue != X1Value && !double.IsNaN(localX1HVal))
                        {
                            X1Value = localX1HVal;
                        }

                        if (x2HValue != X2Value && !double.IsNaN(localX2HVal))
                        {
                            X2Value = localX2HVal;
                        }

                        if (deviceJustChanged)
                        {
                            X1Value = 0;
                            X2Value = 0;
                            X2Value = localX2HVal;
                            X1Value = localX1HVal;
                            deviceJustChanged = false;
                        }

                        AreaData.NotifiyChange();

                        int resolution = 3;
                        try
                        {
                            double maximumCorresponding = 0.0;
                            if (powerMeter.Sensor.MeasurementValueRange != null && !String.IsNullOrEmpty(powerMeter.Sensor.MeasurementValueRange.Key))
                            {
                                var taux = powerMeter.Sensor.MeasurementValueRange.Key.Split(' ');
                                if (taux != null && double.TryParse(taux[0], out maximumCorresponding))
                                {
                                    resolution = ResolutionConverter.GetResolution(powerMeter.Sensor.Resolution, maximumCorresponding);
                                }
                            }
                        }
                        catch { };

                        // Scaled, prefixed and formatted exactly like the sensor area in
                        // UpdateArrayData.
                        area *= 0.001f;

                        var unitPrefix = MathRanges.ComputeMeasurementUnitPrefix(area, "J");
                        double factorArea = MathRanges.GetFactorFromPrefix(unitPrefix);
                        EnergyUnit = (float.IsInfinity(area) || float.IsNaN(area)) ? "J" : unitPrefix + "J";
                        Energy = OutOfRangeConverter.InfinityToOutOfRange(Math.Round(area * factorArea, resolution).ToString("F" + resolution.ToString(), actualCulture));
                    }

                }
            }

        }
        private Info CreateInfo(string name, string unit, bool selected = false)
        {
            // KeyName stays the untranslated name used for settings and lookups; Name is its
            // localized text, refreshed on language change.
            return new Info
            {
                KeyName = name,
                Name = LocalizationProvider.GetLocalizedValue(name),
                Unit = unit,
                IsSelected = selected
            };
        }

        #endregion

        private void PulseModeChange(object sender, EventArgs e)
        {
            // Marks the view active only in Scope mode and copies the current cursors and energy
            // flag into the device's entry without publishing. It then raises PulseModeChanged
            // with the new state.
            if (IsSourceTLvisaPM103orPM5020(Source))
            {
                IsActive = (Source as PMDevice).Sensor.PulsedMode == PM103PhotoState.Scope;

                if (settings != null)
                {
                    settings.SavePathFolder = SavePathFolder;
                }

                if (infoSettings != null)
                {
                    infoSettings.IsEnergyActive = ComputeEnergy;
                    infoSettings.X1Position = X1Value;
                    infoSettings.X2Position = X2Value;
                }

                PulseModeChanged?.Invoke(this, IsActive);
            }
        }

        public event EventHandler<bool> PulseModeChanged;

        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on any LocalizeDictionary property change. It relocalizes the decimal-separator
            // labels and statistic names and resets the number culture and the time axis title;
            // exceptions are ignored.
            try
            {
                foreach (var aux in DecimalSeparators)
                {
                    aux.CustomValue = LocalizationProvider.GetLocalizedValue(aux.USValue);
                }

                //Update the current culture for formatting of numbers.
                actualCulture = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ? new System.Globalization.CultureInfo("de-DE", false) : new System.Globalization.CultureInfo("en-US", false);

                XAxisTitle = LocalizationProvider.GetLocalizedValue("Time") + " (ms)";

                foreach (Info item in MeasurementsToSelect)
                {
                    item.Name = LocalizationProvider.GetLocalizedValue(item.KeyName);
                }

                foreach (Info item in MeasurementsToShow)
                {
                    item.Name = LocalizationProvider.GetLocalizedValue(item.KeyName);
                }
            }
            catch
            {
                //nothing
            }

        }
    }
}
