/*
 * Drives a live chart of a TSP01 sensor's internal temperature, humidity and up to two external
 * thermistor readings. A one-second DispatcherTimer starts when a TSP01 becomes the source. On
 * each tick it reads the device, formats the display strings, appends a timestamped tuple to
 * LastMeasurements, trims that list to a sample-count or time window and recomputes the axis
 * limits. While CollectForScope or Recording is false, new points go to a side buffer instead, and
 * that buffer replaces LastMeasurements once collection resumes. Window settings are kept per
 * device in TSPGraphSettings.FoundDevices, keyed by the device's UniqueIdentifier, and are loaded
 * and saved through event-aggregator events. SaveScopeData writes the current points as a
 * semicolon-separated text file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Controls.Charts;
using Prism.Events;
using TemperatureSensor;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;
using WPFLocalizeExtension.Engine;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;

namespace Thorlabs.PMGUI.TSPgraph.ViewModels
{
    public class TSPGraphManager : BaseMainViewManager
    {
        #region Private Fields

        private readonly IMessenger logger;
        private readonly IEventAggregator eventAggregator;
        private readonly DispatcherTimer timer;
        private TSPGraphSettings settings;
        /// <summary>
        /// Last committed window values. ComputeIntervalUpdate writes them, and they are restored
        /// into MaxSamples, MaxSeconds and ActivateSamples when an edit is cancelled.
        /// </summary>
        private int oldMaxSamples;
        private int oldMaxSeconds;
        private bool oldActivateSelection;
        /// <summary>
        /// Trimming parameters that DeteletePoints actually uses. They change only in the
        /// constructor and in ComputeIntervalUpdate, so edits to MaxSamples or MaxSeconds do not
        /// affect the buffer until they are committed.
        /// </summary>
        private int samplesToCollect;
        private int milisecondsToCollect;
        private bool collectOnSamples;
        private string temperature;
        private string temperatureCH1;
        private string temperatureCH2;
        private string humidity;
        private double minimumScope;
        private double maximumScope;
        private double minimumScopeHumidity;
        private double maximumScopeHumidity;
        /// <summary>
        /// Temperature unit the buffered points were recorded in. A tick that sees a different unit
        /// on the device clears all points, so one chart never mixes Celsius and Fahrenheit values.
        /// </summary>
        private string oldUnit = string.Empty;
        private int samples;
        private TimeSpan ellapsedTime;
        private string titleTemperature = @"Temperature (°C)";
        private string titleHumidity = @"rel. Humidity (%)";
        private string timeTitle = "";
        private string titleCH1 = @"Temperature TH1";
        private string titleCH2 = @"Temperature TH2";
        private Visibility ch1Activ = Visibility.Collapsed;
        private Visibility ch2Activ = Visibility.Collapsed;
        private bool activateSamples;
        private bool activateTime;
        /// <summary>
        /// Together with CollectForScope, decides whether a tick appends to LastMeasurements or to
        /// helpListOnZoomInMode.
        /// </summary>
        private bool recording = false;

        private string unit = "°C";
        /// <summary>
        /// Defaults before any device is selected: a 100-sample window, or 10 seconds in time mode.
        /// </summary>
        private int maxSamples = 100;
        private int maxSeconds = 10;
        private bool isChartToolBarOpen = true;
        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TSPGraphManager"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="logger">The logger.</param>
        public TSPGraphManager(IEventAggregator eventAggregator, IMessenger logger) : base(eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            // Each tuple holds the timestamp, internal temperature, TH1 temperature, TH2
            // temperature and humidity, in that order. Temperatures are in the unit that was
            // current when the point was taken, and a missing thermistor is stored as NaN.
            LastMeasurements = new ObservableCollectionFast<Tuple<DateTime, float, float, float, float>>();
            settings = new TSPGraphSettings();
            // Stores the type's full name followed by a comma and its assembly's simple name.
            settings.FullClassNameWithDll = typeof(TSPGraphSettings) + "," + typeof(TSPGraphSettings).Assembly.GetName().Name;
			settings.UniqueIdentifier = "None";

			// Each subscription is made only if the aggregator returns the event; a missing event
			// leaves that notification unhandled without failing construction.
			DeviceChange deviceChangeEvent = eventAggregator.GetEvent<DeviceChange>();
            if (deviceChangeEvent != null)
            {
                deviceChangeEvent.Subscribe(DeviceChangeMethod);
            }

            DeviceCustomNameColorChanged deviceCustomizeChangeEvent = eventAggregator.GetEvent<DeviceCustomNameColorChanged>();
            if (deviceCustomizeChangeEvent != null)
            {
                deviceCustomizeChangeEvent.Subscribe(DeviceCustomNameColorChangeMethod);
            }

            CloseApplication closeAppEvent = eventAggregator.GetEvent<CloseApplication>();
            if (closeAppEvent != null)
            {
                closeAppEvent.Subscribe(CloseAppMethod);
            }

            UpdateSettings updateSettingsEvent = eventAggregator.GetEvent<UpdateSettings>();
            if (updateSettingsEvent != null)
            {
                updateSettingsEvent.Subscribe(UpdateManagerSettings);
            }

            // The initial state is sample mode with a 100-sample window; DeviceChangeMethod
            // overwrites these values when a device is selected.
            CollectForScope = true;
            ResetSource = false;
            activateSamples = true;
            activateTime = false;
            oldActivateSelection = activateSamples;
            oldMaxSamples = maxSamples;
            oldMaxSeconds = maxSeconds;
            samplesToCollect = maxSamples;
            milisecondsToCollect = maxSeconds * 1000;
            collectOnSamples = true;
            // helpListOnZoomInMode has a field initializer, so it already exists when this runs
            // even though it is declared further down.
            ClearResources();
            TitleHumidity = LocalizationProvider.GetLocalizedValue("Humidity") + @" (%)";
            TimeTitle = LocalizationProvider.GetLocalizedValue("Time") + @" (hh:mm:ss)";

            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;

            // Sent after all the subscriptions above, so UpdateManagerSettings is already
            // registered for whatever answers the request.
            eventAggregator.GetEvent<UpdateSettingRequest>().Publish(settings);

            // The timer is only created here; it starts in DeviceChangeMethod once a TSP01 is
            // selected. At one tick per second, a 100-sample window covers roughly 100 seconds of
            // data.
            timer = new DispatcherTimer();
            timer.Tick += DispatcherTimerTick;
            timer.Interval =  new TimeSpan(0, 0, 0, 1);
        }

        /// <summary>
        /// Switches the chart to a new source received through the DeviceChange event. It loads
        /// that device's stored window settings, or defaults to a 10-second time window, persists
        /// them through ComputeIntervalUpdate, clears the buffers and restarts sampling.
        /// </summary>
        public void DeviceChangeMethod(object newSource)
        {

            // Anything that is not a TSP01 is handled exactly like no device.
            if ((newSource != null) && !(newSource is TSP01))
            {

                newSource = null;
            }
            // The timer is stopped first and restarted below only for a TSP01, so with no device
            // no ticks run.
            timer.Stop();
            Source = newSource;
            if (Source != null)
            {
                CollectForScope = true;
                ResetSource = false;
                TSP01 device = Source as TSP01;
                if (device != null)
                {
                    DeviceColor = new SolidColorBrush(device.DeviceColor);
                    TSPGraphDeviceSettings graphDeviceSettings = null;
                    // Per-device entries are matched by UniqueIdentifier, and the first match
                    // wins.
                    foreach (TSPGraphDeviceSettings deviceSettings in settings.FoundDevices)
                    {
                        if (deviceSettings.SourceID.Equals((Source as IBaseDevice).UniqueIdentifier))
                        {
                            graphDeviceSettings = deviceSettings;
                            break;
                        }
                    }
                    if (graphDeviceSettings != null)
                    {
                        // The stored values pass through the clamping setters, so a stored
                        // MaxSamples of 5 shows as 10. ComputeIntervalUpdate then commits the
                        // clamped values and publishes SaveSettings.
                        UpdatingSettings = true;
                        MaxSamples = graphDeviceSettings.MaxSamples;
                        oldMaxSamples = graphDeviceSettings.MaxSamples;
                        MaxSeconds = graphDeviceSettings.MaxSeconds;
                        oldMaxSeconds = graphDeviceSettings.MaxSeconds;
                        ActivateSamples = graphDeviceSettings.ActivateSamples;
                        ActivateTime = graphDeviceSettings.ActivateTime;
                        ComputeIntervalUpdate(false);
                        UpdatingSettings = false;
                    }
                    else
                    {
                        // With no stored entry, a 10-second time window is the default.
                        // ComputeIntervalUpdate then finds no entry for this device, so it adds
                        // one to FoundDevices and publishes SaveSettings.
                        MaxSamples = 100;
                        MaxSeconds = 10;
                        ActivateSamples = false;
                        ActivateTime = true;
                        graphDeviceSettings = new TSPGraphDeviceSettings();
                        graphDeviceSettings.SourceID = device.UniqueIdentifier;
                        graphDeviceSettings.MaxSamples = MaxSamples;
                        graphDeviceSettings.MaxSeconds = MaxSeconds;
                        graphDeviceSettings.ActivateSamples = ActivateSamples;
                        graphDeviceSettings.ActivateTime = ActivateTime;

                        ComputeIntervalUpdate(false);
                    }
                    // Recording the current unit keeps the first tick from treating it as a unit
                    // change.
                    oldUnit = device.TemperatureUnit;

                    // Drops the previous device's points; the ResetSource flag set by
                    // ComputeIntervalUpdate clears the buffers once more on the first tick.
                    ClearResources();
                    timer.Start();
                }

            }
            else
            {
                // With no device the readouts show zero and the timer stays stopped, so the chart
                // keeps its last points.
                Temperature = @"0";
                Humidity = @"0";
                TemperatureCH1 = @"0";
                TemperatureCH2 = @"0";
            }

            // Recording is switched on for every source change, including a change to no device,
            // so a paused chart resumes.
            Recording = true;
            DeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles DeviceCustomNameColorChanged. Item3 is the new color, and Transparent means no
        /// change, in which case both the device color and the brush stay as they are.
        /// </summary>
        public void DeviceCustomNameColorChangeMethod(Tuple<string, string, Color, bool> valuesToUpdate)
        {
            if ((Source != null) && (Source is TSP01))
            {
                //check only if not empty
                if (!valuesToUpdate.Item3.Equals(Colors.Transparent))
                {
                    (Source as TSP01).DeviceColor = valuesToUpdate.Item3;
                    DeviceColor = new SolidColorBrush(valuesToUpdate.Item3);
                }
            }
        }
        /// <summary>
        /// Raised at the end of every DeviceChangeMethod call, after the source, settings and
        /// buffers are updated.
        /// </summary>
        public event EventHandler DeviceChanged;

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Display text of the latest internal temperature, formatted by the timer tick with the
        /// resolution it obtains. Setters of this kind raise PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public string Temperature
        {
            get => temperature;
            set
            {
                if (temperature == value)
                {
                    return;
                }

                temperature = value;
                RaisePropertyChanged(nameof(Temperature));
            }
        }
        public string TemperatureCH1
        {
            get => temperatureCH1;
            set
            {
                if (temperatureCH1 == value)
                {
                    return;
                }

                temperatureCH1 = value;
                RaisePropertyChanged(nameof(TemperatureCH1));
            }
        }
        public string TemperatureCH2
        {
            get => temperatureCH2;
            set
            {
                if (temperatureCH2 == value)
                {
                    return;
                }

                temperatureCH2 = value;
                RaisePropertyChanged(nameof(TemperatureCH2));
            }
        }

        public string Humidity
        {
            get => humidity;
            set
            {
                if (humidity == value)
                {
                    return;
                }

                humidity = value;
                RaisePropertyChanged(nameof(Humidity));
            }
        }

        /// <summary>
        /// Axis title; each tick and each language change replaces it with the localized Celsius or
        /// Fahrenheit text.
        /// </summary>
        public string TitleTemperature
        {
            get => titleTemperature;
            set
            {
                if (titleTemperature == value)
                {
                    return;
                }
                titleTemperature = value;
                RaisePropertyChanged(nameof(TitleTemperature));
            }
        }

        public string TitleHumidity
        {
            get => titleHumidity;
            set
            {
                if (titleHumidity == value)
                {
                    return;
                }
                titleHumidity = value;
                RaisePropertyChanged(nameof(TitleHumidity));
            }
        }
        public string TimeTitle
        {
            get => timeTitle;
            set
            {
                if (timeTitle == value)
                {
                    return;
                }
                timeTitle = value;
                RaisePropertyChanged(nameof(TimeTitle));
            }
        }

        public string TitleCH1
        {
            get => titleCH1;
            set
            {
                if (titleCH1 == value)
                {
                    return;
                }
                titleCH1 = value;
                RaisePropertyChanged(nameof(TitleCH1));
            }
        }

        public string TitleCH2
        {
            get => titleCH2;
            set
            {
                if (titleCH2 == value)
                {
                    return;
                }
                titleCH2 = value;
                RaisePropertyChanged(nameof(TitleCH2));
            }
        }

        /// <summary>
        /// Visibility of the TH1 and TH2 series, switched on each tick according to whether the
        /// device currently reports that thermistor.
        /// </summary>
        public Visibility CH1Activ
        {
            get => ch1Activ;
            set
            {
                if (ch1Activ == value)
                {
                    return;
                }
                ch1Activ = value;
                RaisePropertyChanged(nameof(CH1Activ));
            }
        }

        public Visibility CH2Activ
        {
            get => ch2Activ;
            set
            {
                if (ch2Activ == value)
                {
                    return;
                }
                ch2Activ = value;
                RaisePropertyChanged(nameof(CH2Activ));
            }
        }

        /// <summary>
        /// Temperature axis limits, recomputed on every collecting tick from the points in
        /// LastMeasurements.
        /// </summary>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public double MinimumScope
        {
            get => minimumScope;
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

        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public double MaximumScope
        {
            get => maximumScope;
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

        /// <summary>
        /// Humidity axis limits, computed the same way from the humidity values.
        /// </summary>
        public double MinimumScopeHumidity
        {
            get => minimumScopeHumidity;
            set
            {
                if (minimumScopeHumidity == value)
                {
                    return;
                }

                minimumScopeHumidity = value;
                RaisePropertyChanged(nameof(MinimumScopeHumidity));
            }
        }

        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public double MaximumScopeHumidity
        {
            get => maximumScopeHumidity;
            set
            {
                if (maximumScopeHumidity == value)
                {
                    return;
                }

                maximumScopeHumidity = value;
                RaisePropertyChanged(nameof(MaximumScopeHumidity));
            }
        }


        /// <summary>
        /// Set on every tick. Unlike most properties here, it raises PropertyChanged even when the
        /// value is unchanged, as do Samples, EllapsedTime, MaxSamples, MaxSeconds and Recording.
        /// </summary>
        public string Unit
        {
            get => unit;
            set
            {
                unit = value;
                RaisePropertyChanged(nameof(Unit));
            }
        }

        /// <summary>
        /// Number of points in LastMeasurements after the last collecting tick.
        /// </summary>
        public int Samples
        {
            get => samples;
            set
            {
                samples = value;
                RaisePropertyChanged(nameof(Samples));
            }
        }

        /// <summary>
        /// Time between the first and last point in LastMeasurements, for example about 99 seconds
        /// for 100 points taken one tick apart.
        /// </summary>
        public TimeSpan EllapsedTime
        {
            get => ellapsedTime;
            set
            {
                ellapsedTime = value;
                RaisePropertyChanged(nameof(EllapsedTime));
            }
        }

        /// <summary>
        /// Edited window size; values below 10 are stored as 10, so 3 becomes 10. It affects
        /// trimming only after ComputeIntervalUpdate copies it into samplesToCollect.
        /// </summary>
        public int MaxSamples
        {
            get => maxSamples;
            set
            {
                maxSamples = value;
                if (maxSamples < 10)
                {
                    maxSamples = 10;
                }

                RaisePropertyChanged(nameof(MaxSamples));
            }
        }

        /// <summary>
        /// Edited time window in seconds; zero or negative values are stored as 1. It takes effect
        /// only once ComputeIntervalUpdate converts it into milisecondsToCollect.
        /// </summary>
        public int MaxSeconds
        {
            get => maxSeconds;
            set
            {
                maxSeconds = value;
                if (maxSeconds <= 0)
                {
                    maxSeconds = 1;
                }

                RaisePropertyChanged(nameof(MaxSeconds));
            }
        }

        /// <summary>
        /// Sample-mode flag; ComputeIntervalUpdate keeps ActivateTime set to its inverse.
        /// </summary>
        public bool ActivateSamples
        {
            get => activateSamples;
            set
            {
                if (activateSamples == value)
                {
                    return;
                }

                activateSamples = value;
                RaisePropertyChanged(nameof(ActivateSamples));
            }
        }

        public bool ActivateTime
        {
            get => activateTime;
            set
            {
                if (activateTime == value)
                {
                    return;
                }

                activateTime = value;
                RaisePropertyChanged(nameof(ActivateTime));
            }
        }

        /// <summary>
        /// When false, ticks freeze LastMeasurements and collect into helpListOnZoomInMode instead.
        /// </summary>
        public bool CollectForScope { get; set; }

        public bool IsChartToolBarOpen
        {
            get => isChartToolBarOpen;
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
        /// Like CollectForScope, a false value pauses updates of LastMeasurements while points keep
        /// being collected in the side buffer.
        /// </summary>
        public bool Recording
        {
            get => recording;
            set
            {
                recording = value;
                RaisePropertyChanged(nameof(Recording));
            }
        }
        /// <summary>
        /// Set by ComputeIntervalUpdate so that the next tick clears both buffers, and resets this
        /// flag, before adding its point.
        /// </summary>
        public bool ResetSource { get; set; }

        /// <summary>
        /// Set true only while DeviceChangeMethod applies a stored device entry.
        /// </summary>
        public bool UpdatingSettings { get; set; }

        public ObservableCollectionFast<Tuple<DateTime, float, float, float, float>> LastMeasurements { get; set; }


        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Empties both the displayed buffer and the side buffer. Samples, EllapsedTime and the
        /// axis limits are refreshed only by the next collecting tick.
        /// </summary>
        public void ClearResources()
        {
            helpListOnZoomInMode.Clear();
            LastMeasurements.Clear();
        }


        /// <summary>
        /// Commits (cancel false) or reverts (cancel true) the window edits. It then writes the
        /// resulting values into the current device's FoundDevices entry, adding one if none
        /// exists. Only a commit publishes SaveSettings and schedules a buffer reset.
        /// </summary>
        public void ComputeIntervalUpdate(bool cancel)
        {
            if (!cancel)
            {
                // Only the active mode's value is committed, and the other one is reset to its
                // last committed value. For example, in sample mode with MaxSamples 200,
                // MaxSeconds edited to 30 and oldMaxSeconds 10: samplesToCollect and oldMaxSamples
                // become 200, and MaxSeconds returns to 10.
                oldActivateSelection = ActivateSamples;
                collectOnSamples = ActivateSamples;
                ActivateTime = !ActivateSamples;

                if (!collectOnSamples)
                {
                    // Converts seconds to milliseconds, so 10 becomes 10000; DeteletePoints widens
                    // this window by one more second.
                    milisecondsToCollect = MaxSeconds * 1000;
                    oldMaxSeconds = MaxSeconds;
                    MaxSamples = oldMaxSamples;
                }
                else
                {
                    samplesToCollect = MaxSamples;
                    oldMaxSamples = MaxSamples;
                    MaxSeconds = oldMaxSeconds;
                }

                ResetSource = true;

            }
            else
            {
                // Cancel restores the last committed values. The entry below is still updated with
                // them, but nothing is published.
                MaxSamples = oldMaxSamples;
                MaxSeconds = oldMaxSeconds;
                ActivateSamples = oldActivateSelection;
                ActivateTime = !ActivateSamples;
            }

            // A UniqueIdentifier key requires an IBaseDevice source; with no source nothing is
            // stored or published.
            if (Source is IBaseDevice)
            {
                TSPGraphDeviceSettings deviceData = null;
                foreach (TSPGraphDeviceSettings deviceSettings in settings.FoundDevices)
                {
                    if (deviceSettings.SourceID.Equals((Source as IBaseDevice).UniqueIdentifier))
                    {
                        deviceData = deviceSettings;
                        break;
                    }
                }

                if (deviceData != null)
                {
                    deviceData.MaxSamples = MaxSamples;
                    deviceData.MaxSeconds = MaxSeconds;
                    deviceData.ActivateSamples = ActivateSamples;
                    deviceData.ActivateTime = ActivateTime;
                }
                else
                {
                    deviceData = new TSPGraphDeviceSettings();
                    deviceData.SourceID = (Source as IBaseDevice).UniqueIdentifier;
                    deviceData.MaxSamples = MaxSamples;
                    deviceData.MaxSeconds = MaxSeconds;
                    deviceData.ActivateSamples = ActivateSamples;
                    deviceData.ActivateTime = ActivateTime;
                    settings.FoundDevices.Add(deviceData);
                }

                if (!cancel)
                {
                    eventAggregator.GetEvent<SaveSettings>().Publish(settings);
                }

            }

        }

        /// <summary>
        /// Handler for UpdateSettings. It accepts a TSPGraphSettings instance, or a
        /// List&lt;object&gt; from which it applies the first element whose type is exactly
        /// TSPGraphSettings; a subclass does not match. Any exception, including the one a null
        /// argument causes, is only logged.
        /// </summary>
        public void UpdateManagerSettings(object settings)
        {
            try
            {
                if (settings.GetType() == typeof(TSPGraphSettings))
                {
                    TSPGraphSettings gs = settings as TSPGraphSettings;

                    ApplyNewSettings(gs);
                }
                else if (settings is List<object>)
                {
                    foreach (object oneSetting in settings as List<object>)
                    {
                        if (oneSetting.GetType() == typeof(TSPGraphSettings))
                        {
                            TSPGraphSettings gs = oneSetting as TSPGraphSettings;

                            ApplyNewSettings(gs);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on satistics scope manager update manager settings : " + ex.Message);
            }
        }


        /// <summary>
        /// Writes the current points to path as UTF-8 text, overwriting any existing file: two
        /// device lines, a semicolon-separated header, the rows, then the sample count and elapsed
        /// time. It does nothing without a TSP01 source, and any failure is only logged, so the
        /// caller gets no error.
        /// </summary>
        public void SaveScopeData(string path)
        {
            TSP01 d = Source as TSP01;
            if (d == null)
            {
                return;
            }

            try
            {
                using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
                {
                    writer.WriteLine("serial number; " + d.SerialNumber);
                    writer.WriteLine("Type; " + d.Name);
                    writer.WriteLine("");

                    string header = "Date (MM/dd/yyyy) ; Time of day (hh:mm:ss.fff); Temperature (" + Unit + "); Humidity (%)";

                    // The TH1 and TH2 columns depend on which thermistors are present at save
                    // time. The rows below check the same conditions, so header and rows stay
                    // aligned.
                    if (d.extThermistor1 !=null)
                    {
                        header += "; Temperature TH1 (" + Unit + ")";
                    }

                    if (d.extThermistor2 != null)
                    {
                        header += "; Temperature TH2 (" + Unit + ")";
                    }

                    writer.WriteLine(header);
                    writer.WriteLine("");
                    // The rows come from a copy taken here, and the elapsed time is read once, so
                    // the row loop and the closing sample count describe the same points.
                    ObservableCollection<Tuple<DateTime,float,float,float,float>> toWrite = new ObservableCollection<Tuple<DateTime, float, float, float, float>>(LastMeasurements);
                    TimeSpan writeEllapsedTime = EllapsedTime;
                    foreach (Tuple<DateTime, float, float, float, float> value in toWrite)
                    {
                        CultureInfo en = new CultureInfo("en");
                        string date2Write = String.Empty;
                        try
                        {
                            // The date is the text before the first space of the English-culture
                            // form, followed by the 24-hour time with milliseconds. If that form
                            // has no space, Substring throws and the catch writes the yyyy-MM-dd
                            // HH:mm:ss.fff form instead.
                            date2Write = value.Item1.ToString(en);
                            date2Write = date2Write.Substring(0, date2Write.IndexOf(@" ") );
                            date2Write = date2Write + ";" + value.Item1.ToString("HH:mm:ss.fff");
                        }
                        catch
                        {
                            date2Write = value.Item1.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        }

                        // Column order is temperature, humidity, then TH1 and TH2, matching the
                        // header. N3 gives three decimals with the current culture's group and
                        // decimal separators.
                        string toWriteInFile = date2Write + "; " + value.Item2.ToString(@"N3") + @";" + value.Item5.ToString(@"N3");

                        if (d.extThermistor1 != null)
                        {
                            toWriteInFile += @";" + value.Item3.ToString(@"N3");
                        }
                        if (d.extThermistor2 != null)
                        {
                            toWriteInFile += @";" + value.Item4.ToString(@"N3");
                        }

                        writer.WriteLine(toWriteInFile);

                    }

                    writer.WriteLine("");
                    writer.WriteLine(@"Samples; " + toWrite.Count.ToString());
                    writer.WriteLine(@"Elapsed Time; " + writeEllapsedTime.ToString("hh\\:mm\\:ss\\:fff"));

                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile(@"Couldnt save file : " + ex.ToString());
            }
        }


        /// <summary>
        /// Shows the chart legend; the tick makes it visible whenever at least one external
        /// thermistor is present.
        /// </summary>
        public Visibility LegendActiv
        {
            get => legendActiv;
            set
            {
                if (legendActiv == value)
                {
                    return;
                }

                legendActiv = value;
                RaisePropertyChanged(nameof(LegendActiv));
            }
        }


        #endregion Public Methods

        #region Private Methods


        /// <summary>
        /// On application close, copies the toolbar state into the settings and publishes them,
        /// with the per-device entries, for saving.
        /// </summary>
        private void CloseAppMethod()
        {
            settings.IsChartToolBarOpen = isChartToolBarOpen;
            eventAggregator.GetEvent<SaveSettings>().Publish(settings);
        }


        /// <summary>
        /// Replaces the per-device entries with those from the received settings, keeping the same
        /// entry objects rather than copies. If a device is selected and has an entry, that entry
        /// is applied through ComputeIntervalUpdate, which also publishes SaveSettings.
        /// </summary>
        private void ApplyNewSettings(TSPGraphSettings statisticScopeSettings)
        {
            settings.FoundDevices.Clear();

            IsChartToolBarOpen = statisticScopeSettings.IsChartToolBarOpen;

            settings.FoundDevices.AddRange(statisticScopeSettings.FoundDevices);

             IsChartToolBarOpen = settings.IsChartToolBarOpen;

            if (Source!=null)
            {
                foreach (TSPGraphDeviceSettings deviceInfo in settings.FoundDevices)
                {
                    if (deviceInfo.SourceID.Equals((Source as IBaseDevice).UniqueIdentifier))
                    {
                        MaxSamples = deviceInfo.MaxSamples;
                        MaxSeconds = deviceInfo.MaxSeconds;
                        ActivateSamples = deviceInfo.ActivateSamples;
                        ActivateTime = deviceInfo.ActivateTime;
                        ComputeIntervalUpdate(false);
                        break;
                    }
                }
            }


        }

        /// <summary>
        /// Runs on any LocalizeDictionary property change and rebuilds the localized titles. The
        /// temperature title needs a TSP01 source, whose unit is checked for "C" to choose between
        /// Celsius and Fahrenheit.
        /// </summary>
        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TitleHumidity = LocalizationProvider.GetLocalizedValue("Humidity") + @" (%)";
            TimeTitle = LocalizationProvider.GetLocalizedValue("Time") + @" (hh:mm:ss)";
            if ((Source != null) && Source is TSP01)
            {
                if ((Source as TSP01).TemperatureUnit.Contains("C"))
                {
                    TitleTemperature = LocalizationProvider.GetLocalizedValue("ExtNTCTempCelsius");
                }
                else
                {
                    TitleTemperature = LocalizationProvider.GetLocalizedValue("ExtNTCTempFahrenheit");
                }
            }
            TitleCH1 = LocalizationProvider.GetLocalizedValue("Temperature")+" TH1";
            TitleCH2 = LocalizationProvider.GetLocalizedValue("Temperature") + " TH2";

        }

        /// <summary>
        /// Side buffer filled while CollectForScope or Recording is false. It starts as a copy of
        /// LastMeasurements, is trimmed and extended on its own, and replaces LastMeasurements on
        /// the first collecting tick afterwards.
        /// </summary>
        List<Tuple<DateTime, float, float, float, float>> helpListOnZoomInMode = new List<Tuple<DateTime, float, float, float, float>>();


        /// <summary>
        /// Removes the oldest points so that, after the caller adds one more, the list fits the
        /// active window. The list is expected in time order, oldest first, because only its front
        /// is removed.
        /// </summary>
        private void DeteletePoints(IList<Tuple<DateTime, float, float, float, float>> data, DateTime dateTimePoint)
        {
            int toRemoveCount = 0;
            if (collectOnSamples)
            {
                // Sample mode: 100 points with samplesToCollect 100 gives one removal, leaving 99
                // before the next point is added. A zero or negative result removes nothing.
                toRemoveCount = (data.Count + 1) - samplesToCollect;
            }
            else
            {

                // Time mode counts leading points older than the window plus one second and stops
                // at the first newer one. With 10000 ms, a point 11.5 s old is removed, while one
                // 10.8 s old is kept along with everything after it.
                foreach (Tuple<DateTime, float, float, float, float> valueInTest in data)
                {
                    TimeSpan valueTime = dateTimePoint - valueInTest.Item1;

                    if (valueTime.TotalMilliseconds <= (milisecondsToCollect + 1000) )
                    {
                        break;
                    }

                    toRemoveCount++;

                }
            }

            for (int i = 0; i < toRemoveCount; i++)
            {
                data.RemoveAt(0);
            }
        }

        /// <summary>
        /// Runs once per second on the dispatcher thread while a TSP01 is selected, and does
        /// nothing if the source is no longer a TSP01.
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            TSP01 source = Source as TSP01;


            if (source != null)
            {
                DateTime dtCurrent = DateTime.Now;

                // A unit change clears all points before the new reading is added.
                if (!oldUnit.Equals(source.TemperatureUnit))
                {
                    ClearResources();
                    oldUnit = source.TemperatureUnit;
                }

                if (ResetSource)
                {
                    ClearResources();
                    ResetSource = false;
                }

                // When collecting resumes, the side buffer, which was already trimmed and extended
                // during the pause, replaces LastMeasurements in one step. Trimming always happens
                // before the new point is added, as DeteletePoints expects.
                if (CollectForScope && recording)
                {
                    if (helpListOnZoomInMode.Count > 0)
                    {
                        LastMeasurements.Clear();
                        LastMeasurements.AddRange(helpListOnZoomInMode);
                        helpListOnZoomInMode.Clear();
                    }
                    DeteletePoints(LastMeasurements, dtCurrent);
                }
                else
                {
                    // On the first paused tick the side buffer starts as a copy of the displayed
                    // points, which then stay frozen.
                    if (helpListOnZoomInMode.Count == 0)
                    {
                        foreach (Tuple<DateTime, float, float, float, float>value in LastMeasurements )
                        {
                            helpListOnZoomInMode.Add(value);
                        }
                    }
                    DeteletePoints(helpListOnZoomInMode, dtCurrent);
                }

                // NaN marks a reading that was not taken. It survives rounding, is shown as the
                // culture's NaN text and is stored in the tuple for an absent thermistor.
                double temperatureMeasured = double.NaN;
                double humidityMeasured = double.NaN;
                double extTemperatureMeasured = double.NaN;
                double extTemperatureMeasured2 = double.NaN;
                // Number of decimal places for all readouts, humidity included; it stays 3 if
                // ResolutionConverter throws.
                int tempRes = 3;
                try
                {
                    double maxValue = 900;
                    tempRes = ResolutionConverter.GetResolution(source.Resolution, maxValue, 3);
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile(@"Error on getting resolution for temperature measurement values : " + ex.ToString());
                }

                if (source.extThermistor1 !=null)
                {
                    TitleCH1 = LocalizationProvider.GetLocalizedValue("Temperature") + " TH1";
                    CH1Activ = Visibility.Visible;
                }
                else
                {
                    CH1Activ = Visibility.Collapsed;
                }
                if (source.extThermistor2 != null)
                {
                    TitleCH2 = LocalizationProvider.GetLocalizedValue("Temperature") + " TH2";
                    CH2Activ = Visibility.Visible;
                }
                else
                {
                    CH2Activ = Visibility.Collapsed;
                }




                humidityMeasured = source.Humidity;


                // A unit string containing "C" selects Celsius for the internal sensor and both
                // thermistors; anything else selects Fahrenheit.
                if (source.TemperatureUnit.Contains("C"))
                {
                    TitleTemperature = LocalizationProvider.GetLocalizedValue("ExtNTCTempCelsius");
                    Unit = "°C";
                    temperatureMeasured = source.TemperatureC;
                    if (source.extThermistor1 != null)
                    {
                        extTemperatureMeasured = source.extThermistor1.TemperatureCelsius;
                    }
                    if (source.extThermistor2 != null)
                    {
                        extTemperatureMeasured2 = source.extThermistor2.TemperatureCelsius;
                    }
                }
                else
                {
                    TitleTemperature = LocalizationProvider.GetLocalizedValue("ExtNTCTempFahrenheit");
                    Unit = "°F";
                    temperatureMeasured = source.TemperatureF;
                    if (source.extThermistor1 != null)
                    {
                        extTemperatureMeasured = source.extThermistor1.TemperatureFahrenheit;
                    }
                    if (source.extThermistor2 != null)
                    {
                        extTemperatureMeasured2 = source.extThermistor2.TemperatureFahrenheit;
                    }
                }

                // Values are rounded before being stored, so the chart and SaveScopeData use the
                // readouts' precision; with 2 places, 23.456 becomes 23.46.
                temperatureMeasured = Math.Round(temperatureMeasured, tempRes);
                Temperature = temperatureMeasured.ToString(@"F" + tempRes.ToString());


                extTemperatureMeasured = Math.Round(extTemperatureMeasured, tempRes);
                TemperatureCH1 = extTemperatureMeasured.ToString(@"F" + tempRes.ToString());

                extTemperatureMeasured2 = Math.Round(extTemperatureMeasured2, tempRes);
                TemperatureCH2 = extTemperatureMeasured2.ToString(@"F" + tempRes.ToString());


                humidityMeasured = Math.Round(humidityMeasured, tempRes);
                Humidity = humidityMeasured.ToString(@"F" + tempRes.ToString());

                Tuple<DateTime, float, float, float, float> t = new Tuple<DateTime, float, float, float, float>(dtCurrent, (float)temperatureMeasured, (float)extTemperatureMeasured,(float)extTemperatureMeasured2, (float)humidityMeasured);


                // While paused, the point goes to the side buffer and the tick ends here, so
                // Samples, EllapsedTime and the axis limits keep their last values.
                if (CollectForScope && recording)
                {
                    
                    LastMeasurements.Add(t);
                }
                else
                {
                    helpListOnZoomInMode.Add(t);
                    return;
                }

                if (LastMeasurements.Count > 0)
                {
                    EllapsedTime = LastMeasurements[LastMeasurements.Count - 1].Item1 - LastMeasurements[0].Item1;
                }


                Samples = LastMeasurements.Count;
                // One temperature range covers the internal sensor and both thermistors. NaN
                // thermistor values are skipped, and a NaN internal value fails every comparison,
                // so it never changes the range.
                float minh = float.MaxValue;
                float maxh = float.MinValue;
                float minHumidity = float.MaxValue;
                float maxHumidity = float.MinValue;

                for (int i = 0; i < LastMeasurements.Count; ++i)
                {
                    Tuple<DateTime, float, float, float, float> item = LastMeasurements[i];

                    if (item.Item5 > maxHumidity)
                    {
                        maxHumidity = item.Item5;
                    }

                    if (item.Item5 < minHumidity)
                    {
                        minHumidity = item.Item5;
                    }

                    if (item.Item2 > maxh)
                    {
                        maxh = item.Item2;
                    }

                    if (item.Item2 < minh)
                    {
                        minh = item.Item2;
                    }
                    if (!Double.IsNaN(item.Item3))
                    {
                        if (item.Item3 > maxh)
                        {
                            maxh = item.Item3;
                        }

                        if (item.Item3 < minh)
                        {
                            minh = item.Item3;
                        }
                    }
                    if (!Double.IsNaN(item.Item4))
                    {
                        if (item.Item4 > maxh)
                        {
                            maxh = item.Item4;
                        }

                        if (item.Item4 < minh)
                        {
                            minh = item.Item4;
                        }
                    }
                }
                // The top adds 10% of the maximum's magnitude, so 25 gives 27.5 and -5 gives -4.5.
                // The bottom is 0 when the minimum is above 0 (21 gives 0); otherwise it is the
                // minimum itself (-3 gives -3). Humidity is scaled the same way.
                MaximumScope = maxh + Math.Abs(maxh) / 10;
                MinimumScope = minh > 0 ? 0 : minh;

                MaximumScopeHumidity = maxHumidity + Math.Abs(maxHumidity) / 10;
                MinimumScopeHumidity = minHumidity > 0 ? 0 : minHumidity;


                LegendActiv = (source.extThermistor1 != null || source.extThermistor2 != null) ? Visibility.Visible : Visibility.Collapsed;

            }
        }


        #endregion Private Methods
        /// <summary>
        /// Backing field of LegendActiv; the legend starts hidden.
        /// </summary>
        private Visibility legendActiv = System.Windows.Visibility.Collapsed;
    }
}
