/*
 * Keeps the state behind two live monitoring charts. Each logged measurement from the Prism event
 * aggregator is appended to two lists: DataZoomedOut holds the whole run, and Data holds the range
 * on screen. ChartManager compresses both lists and rebuilds them for zoom and pan, reading the
 * monitoring file at ActualSettings.Path with the current delimiter and decimal separator. Running
 * minima and maxima per chart set the unit prefixes, the Y-axis titles and the padded axis ranges,
 * and UI-bound properties are changed through Common.FireActionOnUI. Settings come from
 * ChartSettingsChanged or StartDataLoggingEvent, and measurements arriving while ActualSettings is
 * null are ignored. On close, the legend and marker flags are published for saving.
 */
namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    using Microsoft.Win32;
    using Prism.Events;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.PMGUI.Contracts;
    using Thorlabs.PMGUI.Contracts.Events;
    using Thorlabs.PMGUI.SharedResources;
    using WPFLocalizeExtension.Engine;
    /// <summary>
    /// Derives from Prism BindableBase; every property setter returns early on an equal value and
    /// otherwise raises PropertyChanged under the literal property name.
    /// </summary>
    public class LiveChartManager : BindableBase
    {
        /// <summary>
        /// Used in the constructor to subscribe to six events, and later to publish LiveChartData
        /// and SaveSettings.
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        private readonly IMessenger logger;

        // Used to set the NumberDecimalSeparator so that the string.Parse(value, provider) uses the right decimal for either '.' or ','
        private readonly NumberFormatInfo formatProvider = new NumberFormatInfo() { NumberDecimalSeparator = "." };

        /// <summary>
        /// Replaced in StartDataLoggingMethode: a "tab" delimiter gives a tab character, a ","
        /// decimal separator gives ';', and anything else gives ','. It is passed to every
        /// ChartManager call that reads the file.
        /// </summary>
        private char usedDelimiter = ';';

        /// <summary>
        /// Initial capacity for Data, DataZoomedOut and both helper lists, so early appends do not
        /// reallocate.
        /// </summary>
        private int maxDataInitSize = 10000;
        /// <summary>
        /// Volatile because it is read and written from event handlers. It is set whenever a
        /// measurement arrives while keepUpdatingData is false, and cleared once updating resumes
        /// and prefixes have been recomputed.
        /// </summary>
        private volatile bool dataWasPaused = false;
        /// <summary>
        /// Passed unchanged to every ChartManager insert, zoom, pan and possibility check as the
        /// arraySize for both lists.
        /// </summary>
        public int arraySize = 8000;
        /// <summary>
        /// 604800 is 7 × 24 × 3600 seconds.
        /// </summary>
        public int maxMeasurementsPerFile = 604800; // one week at 1 second per Measurement
        /// <summary>
        /// Compression step handed to InsertNewItemToListAndReturnNewCompressionLevel for both
        /// lists.
        /// </summary>
        public int amountOfItemsToCompressPerNewCompression = 4;

        /// <summary>
        /// While false, new points still go into DataZoomedOut, but Data, the min/max tracking and
        /// the prefix updates are skipped. ChartManager receives it by ref from zoom, pan and
        /// reset, so those calls can change it.
        /// </summary>
        public bool keepUpdatingData = true;
        /// <summary>
        /// Recalculated from the first two stored points once DataZoomedOut holds exactly two. For
        /// example, points at 10:00:00 and 10:00:02 give 2.0.
        /// </summary>
        public double TimeBetweenMeasurementsInSeconds = 1.0;

        /// <summary>
        /// Column indices of the selected lines of the first chart. They are rebuilt in
        /// SetUnitsWithPrefixInGUI and restrict the min/max search to those columns.
        /// </summary>
        private List<int> columnIndezeesMeasurementTypeChartOne;
        private List<int> columnIndezeesMeasurementTypeChartTwo;

        /// <summary>
        /// Holds only the legend and marker flags that CloseEvent publishes. Its class name and
        /// identifier are filled in the constructor.
        /// </summary>
        private LiveChartSettings liveChartSettings;

        private bool activateLegend = true;

        private bool activateMarker = true;

        public bool ActivateLegend
        {
            get
            {
                return this.activateLegend;
            }

            set
            {
                if (this.activateLegend == value)
                {
                    return;
                }

                this.activateLegend = value;
                this.RaisePropertyChanged("ActivateLegend");
            }
        }

        public bool ActivateMarker
        {
            get
            {
                return this.activateMarker;
            }

            set
            {
                if (this.activateMarker == value)
                {
                    return;
                }

                this.activateMarker = value;
                this.RaisePropertyChanged("ActivateMarker");
            }
        }

        public DateTime MonitoringStartTime
        {
            get
            {
                return this.monitoringStartTime;
            }

            set
            {
                if (this.monitoringStartTime == value)
                {
                    return;
                }

                this.monitoringStartTime = value;
                this.RaisePropertyChanged("MonitoringStartTime");
            }
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                if (this.isBusy == value)
                {
                    return;
                }

                this.isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        public DateTime LastMeasurementTime
        {
            get
            {
                return this.lastMeasurementTime;
            }

            set
            {
                if (this.lastMeasurementTime == value)
                {
                    return;
                }

                this.lastMeasurementTime = value;
                this.RaisePropertyChanged("LastMeasurementTime");
            }
        }

        /// <summary>
        /// Series currently drawn. Each entry pairs a timestamp with one value per file column,
        /// indexed the same way as the units list and the column index lists.
        /// </summary>
        public ObservableCollectionFast<Tuple<DateTime, List<double>>> Data { get; set; }

        /// <summary>
        /// Series covering the whole run. Every received measurement is inserted here, and its
        /// count decides when the start time and the measurement interval are set.
        /// </summary>
        public List<Tuple<DateTime, List<double>>> DataZoomedOut { get; set; }

        /// <summary>
        /// Buffers raw points for DataZoomedOut until enough have gathered to add one compressed
        /// value.
        /// </summary>
        public List<Tuple<DateTime, List<double>>> helperListZoomedOutData;
        /// <summary>
        /// Same buffering role as the field above, but for Data.
        /// </summary>
        public List<Tuple<DateTime, List<double>>> helperList;
        /// <summary>
        /// Both counts are set to 1 when the first point of a run arrives, then replaced by the
        /// value ChartManager returns on each insert.
        /// </summary>
        public int amountOfItemsToCompressBeforeAddingANewValueZoomedOutData;
        public int amountOfItemsToCompressBeforeAddingANewValue;

        /// <summary>
        /// Passed to ChartManager by ref for zoom out and reset, and passed by value on every
        /// insert.
        /// </summary>
        public bool isZoomedIn;

        #region Chart Axis Declaration

        public double FirstMaximumY
        {
            get
            {
                return this.firstMaximumY;
            }

            set
            {
                if (this.firstMaximumY == value)
                {
                    return;
                }

                this.firstMaximumY = value;
                this.RaisePropertyChanged("FirstMaximumY");
            }
        }

        public double FirstMinimumY
        {
            get
            {
                return this.firstMinimumY;
            }

            set
            {
                if (this.firstMinimumY == value)
                {
                    return;
                }

                this.firstMinimumY = value;
                this.RaisePropertyChanged("FirstMinimumY");
            }
        }

        public double SecondMaximumY
        {
            get
            {
                return this.secondMaximumY;
            }

            set
            {
                if (this.secondMaximumY == value)
                {
                    return;
                }

                this.secondMaximumY = value;
                this.RaisePropertyChanged("SecondMaximumY");
            }
        }

        public double SecondMinimumY
        {
            get
            {
                return this.secondMinimumY;
            }

            set
            {
                if (this.secondMinimumY == value)
                {
                    return;
                }

                this.secondMinimumY = value;
                this.RaisePropertyChanged("SecondMinimumY");
            }
        }

        #endregion

        #region Axis and Data Title

        public string YAxisFirstChartTitle
        {
            get
            {
                return this.yAxisFirstChartTitle;
            }

            set
            {
                // A null value skips the comparison and is always stored and announced; an equal
                // non-null value returns early.
                if ((value != null) && this.yAxisFirstChartTitle.Equals(value))
                {
                    return;
                }

                this.yAxisFirstChartTitle = value;
                this.RaisePropertyChanged("YAxisFirstChartTitle");
            }
        }

        public string YAxisSecondChartTitle
        {
            get
            {
                return this.yAxisSecondChartTitle;
            }

            set
            {
                if ((value != null) && this.yAxisSecondChartTitle.Equals(value))
                {
                    return;
                }

                this.yAxisSecondChartTitle = value;
                this.RaisePropertyChanged("YAxisSecondChartTitle");
            }
        }

        public TimeSpan EllapsedTime
        {
            get
            {
                return this.ellapsedTime;
            }

            set
            {
                if (this.ellapsedTime == value)
                {
                    return;
                }

                this.ellapsedTime = value;
                this.RaisePropertyChanged("EllapsedTime");
            }
        }

        #endregion

        public bool IsGerman
        {
            get
            {
                return this.isGerman;
            }

            set
            {
                if (this.isGerman == value)
                {
                    return;
                }

                this.isGerman = value;
                this.RaisePropertyChanged("IsGerman");
            }
        }

        public ChartSettings ActualSettings
        {
            get
            {
                return this.actualSettings;
            }

            set
            {
                if (this.actualSettings == value)
                {
                    return;
                }

                this.actualSettings = value;
                this.RaisePropertyChanged("ActualSettings");
            }
        }

        /// <summary>
        /// Number format string for the Y axis. It starts at two decimals and becomes three when
        /// WavelengthMeterSettings arrive through UpdateManagerSettings.
        /// </summary>
        public string YAxisResolution
        {
            get
            {
                return this.yAxisResolution;
            }

            set
            {
                if (this.yAxisResolution == value)
                {
                    return;
                }

                this.yAxisResolution = value;
                this.RaisePropertyChanged("YAxisResolution");
            }

        }

        #region Prefixes

        public string PrefixFirstChart
        {
            get
            {
                return this.prefixFirstChart;
            }

            set
            {
                // Same null handling as the title setters: null always assigns, and an equal
                // string returns early.
                if ((value != null) && this.prefixFirstChart.Equals(value))
                {
                    return;
                }

                this.prefixFirstChart = value;
                this.RaisePropertyChanged("PrefixFirstChart");
            }
        }

        public string PrefixSecondChart
        {
            get
            {
                return this.prefixSecondChart;
            }

            set
            {
                if ((value != null) && this.prefixSecondChart.Equals(value))
                {
                    return;
                }

                this.prefixSecondChart = value;
                this.RaisePropertyChanged("PrefixSecondChart");
            }
        }

        #endregion
        /// <summary>
        /// Starts empty rather than null so that the Equals comparison in the setter has an object
        /// to call on.
        /// </summary>
        private string yAxisFirstChartTitle = string.Empty;

        private string yAxisSecondChartTitle = string.Empty;

        public bool IsSingleCSVNotPM400File { get; set; }

        private bool isReady;
        /// <summary>
        /// The max trackers start at Double.MinValue and the min trackers at Double.MaxValue, so
        /// the first real reading replaces both.
        /// </summary>
        private double MaxValueFirstChart;

        private double MaxValueSecondChart;

        private double MinValueFirstChart;

        private double MinValueSecondChart;

        private string yAxisResolution = "0.00";

        private string prefixFirstChart = string.Empty;

        private string prefixSecondChart = string.Empty;
        /// <summary>
        /// The unit string of the first chart and the second chart, taken from units at the
        /// FileIndex of each chart's first line. They are empty until units are known.
        /// </summary>
        private string unitFirstChart;
        private string unitSecondChart;

        /// <summary>
        /// Per-column unit strings from the latest measurement message. Replacing the list with an
        /// empty one makes the next measurement adopt its units wholesale.
        /// </summary>
        private List<string> units;
        private DateTime monitoringStartTime;
        private bool isBusy;
        private DateTime lastMeasurementTime;
        private double firstMaximumY;

        private double firstMinimumY;

        private double secondMaximumY;

        private double secondMinimumY;

        private TimeSpan ellapsedTime;

        private bool isGerman;
        private ChartSettings actualSettings;

        /// <summary>
        /// Throws ArgumentNullException when either dependency is null. It then builds empty lists,
        /// subscribes to the events, sets the trackers to their sentinel extremes and reads the
        /// current culture.
        /// </summary>
        public LiveChartManager(IEventAggregator eventAggregator, IMessenger logger)
        {
            if (eventAggregator == null)
                throw new ArgumentNullException("EventAggregator parameter has no valid object.");

            if (logger == null)
                throw new ArgumentNullException("Logger parameter has no valid object.");

            this.eventAggregator = eventAggregator;
            this.logger = logger;

            Data = new ObservableCollectionFast<Tuple<DateTime, List<double>>>(new List<Tuple<DateTime, List<double>>>(maxDataInitSize));

            // DataZoomedOut copies an empty pre-sized list, so it starts empty.
            this.DataZoomedOut = new List<Tuple<DateTime, List<double>>>(new List<Tuple<DateTime, List<double>>>(maxDataInitSize));
            IsBusy = false;

            IsSingleCSVNotPM400File = false;

            helperListZoomedOutData = new List<Tuple<DateTime, List<double>>>(maxDataInitSize);
            helperList = new List<Tuple<DateTime, List<double>>>(maxDataInitSize);

            MonitoringStartTime = new DateTime();
            LastMeasurementTime = new DateTime();

            this.isZoomedIn = false;
            keepUpdatingData = true;

            units = new List<string>();
            // ActualSettings starts as an empty ChartSettings rather than null, so measurements
            // are processed before any settings event. SetUnitsWithPrefixInGUI rejects such
            // settings only if the sub-settings are null or have no lines.
            actualSettings = new ChartSettings();
            
            // IsReady stays false until LiveChartSettingsChangedMethod has handled a non-null
            // settings object.
            this.IsReady = false;

            #region Event Subscriptions

            // Each subscription uses ?. so a missing event instance skips that subscription
            // instead of throwing.
            ChartSettingsChanged eventSettngsChanged = this.eventAggregator.GetEvent<ChartSettingsChanged>();
            eventSettngsChanged?.Subscribe(this.LiveChartSettingsChangedMethod);

            LiveChartDataRequest requestLiveChartData = this.eventAggregator.GetEvent<LiveChartDataRequest>();
            requestLiveChartData?.Subscribe(SendLiveChartData);

            NewLoggedMeasurement eventNewMeasuerement = this.eventAggregator.GetEvent<NewLoggedMeasurement>();
            eventNewMeasuerement?.Subscribe(this.NewLoggedMeasurementReceived);

            StartDataLoggingEvent eventStartLogging = this.eventAggregator.GetEvent<StartDataLoggingEvent>();
            eventStartLogging?.Subscribe(this.StartDataLoggingMethode);

            #endregion

            liveChartSettings = new LiveChartSettings();
            // Stored as "<full type name>,<assembly name>" together with the fixed identifier
            // "None" for the save publication in CloseEvent.
            liveChartSettings.FullClassNameWithDll = typeof(LiveChartSettings).ToString() + "," + typeof(LiveChartSettings).Assembly.GetName().Name;
            liveChartSettings.UniqueIdentifier = "None";

            UpdateSettings updateSettingsEvent = this.eventAggregator.GetEvent<UpdateSettings>();
            updateSettingsEvent?.Subscribe(UpdateManagerSettings);

            CloseApplication closingEvent = this.eventAggregator.GetEvent<CloseApplication>();
            closingEvent?.Subscribe(this.CloseEvent);

            // Sentinel extremes; see the comment on the tracker fields.
            this.MaxValueFirstChart = Double.MinValue;
            this.MaxValueSecondChart = Double.MinValue;

            this.MinValueFirstChart = Double.MaxValue;
            this.MinValueSecondChart = Double.MaxValue;

            this.unitFirstChart = "";
            this.unitSecondChart = "";

            this.columnIndezeesMeasurementTypeChartOne = new List<int>();
            this.columnIndezeesMeasurementTypeChartTwo = new List<int>();

            // True only for the exact culture name "de-DE". LocalizeDictionaryChanged recomputes
            // it whenever the localization dictionary raises PropertyChanged.
            this.IsGerman = LocalizeDictionary.Instance.Culture.Name == "de-DE" ? true : false;
            LocalizeDictionary.Instance.PropertyChanged += this.LocalizeDictionaryChanged;
        }

        /// <summary>
        /// Message layout as used here: Item2 is the delimiter name, Item3 the decimal separator
        /// and Item4 the single-CSV flag; Item1 and Item5 are not read. It ends by re-running the
        /// settings handler on the current settings.
        /// </summary>
        public void StartDataLoggingMethode(Tuple<object, string, string, bool, double> message)
        {
            string Delimiter = message.Item2;
            string NumberDecimalSeparator = message.Item3;

            // Passing false as the second item makes LiveChartSettingsChangedMethod clear all
            // chart data, so each logging start begins with empty charts.
            Tuple<object, bool> settings = new Tuple<object, bool>(this.actualSettings, false);

            // The comparison ignores case, so "Tab" or "TAB" also selects a tab. With "," as the
            // decimal separator, ';' is chosen so values such as "1,5" are not split into two
            // columns.
            if (Delimiter.ToLower().Equals("tab"))
                this.usedDelimiter = "\t".ToCharArray()[0];
            else if (NumberDecimalSeparator.Equals(","))
                this.usedDelimiter = ';';
            else
                this.usedDelimiter = ',';

            this.formatProvider.NumberDecimalSeparator = NumberDecimalSeparator;
            this.IsSingleCSVNotPM400File = message.Item4;

            this.LiveChartSettingsChangedMethod(settings);
        }

        /// <summary>
        /// Raised after SetUnitsWithPrefixInGUI succeeds, either through FireActionOnUI or directly
        /// through UpdateChartInformationMethod.
        /// </summary>
        public event EventHandler UpdateChartInformation;

        /// <summary>
        /// Item1 is the new ChartSettings and Item2 says whether existing data is kept. A null
        /// tuple or null Item1 sets ActualSettings to null and leaves IsReady unchanged; from then
        /// on NewLoggedMeasurementReceived ignores every measurement.
        /// </summary>
        public void LiveChartSettingsChangedMethod(Tuple<object, bool> settings)
        {
            if ((settings == null) || (settings.Item1 == null))
            {
                this.ActualSettings = null;
                return;
            }

            // Stores a copy made with the ChartSettings copy constructor, so later changes to the
            // sender's object do not reach this manager.
            this.ActualSettings = new ChartSettings(settings.Item1 as ChartSettings);

            if (!settings.Item2)
            {
                this.ClearChartManagerData(false);
            }

            // UpdateChartInformation is raised only when units and prefixes could be resolved.
            // That needs valid sub-settings with lines and a non-empty units list.
            if (this.SetUnitsWithPrefixInGUI(this.ActualSettings))
            {
                Common.FireActionOnUI(new Action(() =>
                {
                    UpdateChartInformation?.Invoke(this, EventArgs.Empty);
                }), DispatcherPriority.Normal);
            }

            // ResetZoom runs after IsReady is set. It rebuilds the lists through ChartManager and
            // recomputes the prefixes a second time on the possibly reset data.
            this.IsReady = true;

            this.ResetZoom();
        }

        /// <summary>
        /// Empties all four lists and resets the times and units. The busy, updating and zoom flags
        /// are reset only when resetUpdateData is true; the min/max trackers are left as they are.
        /// </summary>
        public void ClearChartManagerData(bool resetUpdateData)
        {
            this.Data.Clear();
            this.DataZoomedOut.Clear();
            this.helperList.Clear();
            this.helperListZoomedOutData.Clear();

            this.MonitoringStartTime = new DateTime();
            this.LastMeasurementTime = new DateTime();

            this.EllapsedTime = new TimeSpan();

            // A new empty list, not a Clear, so the next measurement's unit list is adopted as a
            // whole.
            this.units = new List<string>();

            if (resetUpdateData)
            {
                this.IsBusy = false;
                this.keepUpdatingData = true;
                this.isZoomedIn = false;
            }

            this.columnIndezeesMeasurementTypeChartOne.Clear();
            this.columnIndezeesMeasurementTypeChartTwo.Clear();
        }

        /// <summary>
        /// Raises the event synchronously on the caller's thread, unlike the internal paths that go
        /// through FireActionOnUI.
        /// </summary>
        public void UpdateChartInformationMethod()
        {
            UpdateChartInformation?.Invoke(this, EventArgs.Empty);
        }

        #region Zoom in

        /// <summary>
        /// Reads the times at the old rectangle edges, widens the rectangle, rebuilds Data, then
        /// asks ChartManager where those old times now lie. The returned tuple is the new start
        /// position and width of the old range.
        /// </summary>
        public Tuple<double, double> CalculateAndSetDataZoomInHelperFunction(bool isZoomedIn, double xPosition, double width)
        {
            var oldXStart = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition);
            var oldXEnd = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition + width);
            double rectangleWidthZoom = width;

            // Workaround to even be able to just left zoom into the last element of the collection/chart. Resulting Problem: When zoomed in and
            // and keep updating datapoints are set, then a +0.25 zoom places the old latest datapoint in the middle of the graph. I chose to not
            // change this behaviour because it is more important that we se the latest datapoint rather to pseudo prevent a small issue for a very
            // specific use case.
            if ((xPosition - (0.5 / 4)) > 0)
            {
                xPosition = xPosition - (0.5 / 4);
                rectangleWidthZoom = rectangleWidthZoom + (0.5 / 2);
            }
            else
            {
                rectangleWidthZoom = rectangleWidthZoom + ((0.5 / 2) - xPosition);
                xPosition = 0;
            }
            this.CalculateAndSetDataZoomIn(xPosition, rectangleWidthZoom);

            // The flag comes from the caller and is stored only after Data has been rebuilt, so
            // the zoom calculation never sees it.
            this.isZoomedIn = isZoomedIn;
            // Data.ToList() hands ChartManager a snapshot of the rebuilt series.
            return ChartManager.GetNewStartPositionAndNewRectangleWidth(this.Data.ToList(), oldXStart, oldXEnd);
        }

        public bool IsZoomInPossible()
        {
            // Compares the visible and full lists together with the current compression count of
            // Data and arraySize.
            return ChartManager.IsZoomInPossible(this.Data, this.DataZoomedOut, this.amountOfItemsToCompressBeforeAddingANewValue, this.arraySize);
        }

        /// <summary>
        /// Unlike the helper above, the rectangle is not widened. Afterwards keepUpdatingData and
        /// isZoomedIn are forced to true, so the zoomed view keeps taking new points.
        /// </summary>
        public Tuple<double, double> CalculateAndSetDataZoomInRightBorder(double xPosition, double width)
        {
            var oldXStart = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition);
            var oldXEnd = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition + width);

            CalculateAndSetDataZoomIn(xPosition, width);
            this.keepUpdatingData = true;
            this.isZoomedIn = true;

            return ChartManager.GetNewStartPositionAndNewRectangleWidth(this.Data.ToList(), oldXStart, oldXEnd);
        }

        /// <summary>
        /// Needs a non-null ActualSettings, because its Path is dereferenced. The compression count
        /// and keepUpdatingData are passed by ref, so ChartManager can change both while rebuilding
        /// Data from memory or from the monitoring file.
        /// </summary>
        public void CalculateAndSetDataZoomIn(double xPosition, double rectangleWidthZoom)
        {
            ChartManager.CalculateAndSetDataZoomIn(this.Data, helperList, maxMeasurementsPerFile, TimeBetweenMeasurementsInSeconds, arraySize, ref amountOfItemsToCompressBeforeAddingANewValue,
                this.actualSettings, ref keepUpdatingData, xPosition, rectangleWidthZoom, usedDelimiter, formatProvider, FileType.Monitoring, IsSingleCSVNotPM400File, this.actualSettings.Path, MonitoringStartTime);
        }

        #endregion

        #region Pan

        public bool IsPanningLeftPossible()
        {
            // Both compression counts and the run start time take part, since panning left means
            // reaching back towards MonitoringStartTime.
            return ChartManager.IsPanningLeftPossible(Data, DataZoomedOut, amountOfItemsToCompressBeforeAddingANewValue, amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, arraySize, this.MonitoringStartTime, TimeBetweenMeasurementsInSeconds);
        }

        public Tuple<double, double> CalculateAndSetDataPanningLeft(double xPosition, double width)
        {
            var oldXStart = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(Data, xPosition);
            var oldXEnd = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(Data, xPosition + width);

            // The compression count of Data is passed by value here, so panning left cannot change
            // it; keepUpdatingData is passed by ref.
            ChartManager.CalculateAndSetDataPanningLeft(Data, helperList, maxMeasurementsPerFile, TimeBetweenMeasurementsInSeconds, arraySize, amountOfItemsToCompressBeforeAddingANewValue,
                actualSettings, this.MonitoringStartTime, ref keepUpdatingData, usedDelimiter, formatProvider, FileType.Monitoring, IsSingleCSVNotPM400File, actualSettings.Path, default);

            return ChartManager.GetNewStartPositionAndNewRectangleWidth(this.Data.ToList(), oldXStart, oldXEnd);
        }

        public bool IsPanningRightPossible()
        {
            // Uses LastMeasurementTime and the current keepUpdatingData, since panning right means
            // moving towards the newest point.
            return ChartManager.IsPanningRightPossible(this.Data, this.DataZoomedOut, this.amountOfItemsToCompressBeforeAddingANewValue, this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData,
                this.arraySize, this.LastMeasurementTime, this.TimeBetweenMeasurementsInSeconds, this.keepUpdatingData);
        }

        public Tuple<double, double> CalculateAndSetDataPanningRight(double xPosition, double width)
        {
            // The edge times are read before ChartManager replaces Data, so the return value
            // places the previous range inside the new one.
            var newXStartDate = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition);
            var newXEndDate = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition + width);

            ChartManager.CalculateAndSetDataPanningRight(this.Data, helperList, this.maxMeasurementsPerFile, this.TimeBetweenMeasurementsInSeconds, this.arraySize, this.amountOfItemsToCompressBeforeAddingANewValue,
                this.actualSettings, this.LastMeasurementTime, ref this.keepUpdatingData, usedDelimiter, formatProvider, FileType.Monitoring, IsSingleCSVNotPM400File, actualSettings.Path, MonitoringStartTime);
            return ChartManager.GetNewStartPositionAndNewRectangleWidth(this.Data.ToList(), newXStartDate, newXEndDate);
        }

        #endregion

        #region Zoom out

        public bool IsZoomOutPossible()
        {
            // Depends only on keepUpdatingData; the second argument is fixed to true for this
            // manager.
            return ChartManager.IsZoomOutPossible(this.keepUpdatingData, true);
        }

        public Tuple<double, double> CalculateAndSetDataZoomedOut(double xPosition, double width)
        {
            var oldXStart= MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(Data, xPosition);
            var oldXEnd = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(Data, xPosition + width);

            // The only operation that hands ChartManager both list pairs and both compression
            // counts. isZoomedIn and keepUpdatingData go by ref, so zooming out can end the zoomed
            // state.
            ChartManager.CalculateAndSetDataZoomedOut(this.Data, this.DataZoomedOut, this.helperList, this.helperListZoomedOutData, this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, this.maxMeasurementsPerFile,
                this.TimeBetweenMeasurementsInSeconds, this.arraySize, ref this.amountOfItemsToCompressBeforeAddingANewValue, this.actualSettings, this.MonitoringStartTime, this.LastMeasurementTime, ref this.isZoomedIn,
                ref this.keepUpdatingData, xPosition, width, usedDelimiter, formatProvider, FileType.Monitoring, IsSingleCSVNotPM400File, actualSettings.Path, default);

            return ChartManager.GetNewStartPositionAndNewRectangleWidth(Data.ToList(), oldXStart, oldXEnd);
        }

        #endregion

        /// <summary>
        /// The argument is ignored. The published tuple carries the start time, the last time, the
        /// interval and a ToList copy of DataZoomedOut, so later appends do not change what
        /// subscribers receive.
        /// </summary>
        public void SendLiveChartData(object o)
        {
            Tuple<DateTime, DateTime, double, List<Tuple<DateTime, List<double>>>> livechartdata =
                new Tuple<DateTime, DateTime, double, List<Tuple<DateTime, List<double>>>>(this.MonitoringStartTime, this.LastMeasurementTime, this.TimeBetweenMeasurementsInSeconds, this.DataZoomedOut.ToList());

            this.eventAggregator.GetEvent<LiveChartData>().Publish(livechartdata);
        }

        /// <summary>
        /// Expects a tuple of (timestamp with one value per column, per-column unit strings).
        /// Returns at once when ActualSettings or data is null.
        /// </summary>
        public void NewLoggedMeasurementReceived(object data)
        {
            if (this.actualSettings == null || data == null)
            {
                return;
            }

            var receivedObject = data as Tuple<Tuple<DateTime, List<double>>, List<string>>;
            var receivedMeasurement = receivedObject.Item1;

            //When starting a device, units are loaded from XML. The units received here contain prefixes so comparing them wouldn´t help. 
            //Therefore when units are loaded, they are just `overwritten`-assigned once then received.
            //However, in the beggining, when no device is connected and therefore no units are also delivered, a "" unit is delivered.
            //Once the device is started and therefore all units available the prefix shouldn´t be deleted

            if (units == null || units.Count == 0)
            {
                // First message of a run: the received units are adopted outright, so the loop
                // below finds no difference.
                units = receivedObject.Item2;
            }

            bool deviceConnectedForTheFirstTime = false;
            // Detects a column whose stored unit was "" but now arrives non-empty. For example,
            // stored ["", ""] and received ["W", ""] set the flag. The received list must be at
            // least as long as the stored one.
            for (int i = 0; i < units.Count; i++)
            {

                if (units[i].Equals("") && !receivedObject.Item2[i].Equals(""))
                {
                    deviceConnectedForTheFirstTime = true;
                    break;
                }
            }

            // Units are replaced on every message; the "" check above runs before this assignment.
            units = receivedObject.Item2;

            // An empty DataZoomedOut marks the first point of a run, which sets the start time and
            // restarts compression at 1, so early points are stored one for one.
            if (this.DataZoomedOut.Count == 0)
            {
                this.MonitoringStartTime = receivedMeasurement.Item1;

                // amountOfItemsToCompressBeforeAddingANewValueZoomedOutData. Used for the DataZoomedOut List. We add a measurement value only if amountOfItemsToCompressBeforeAddingANewValueZoomedOutData
                // measurements have been added to the helper list.
                this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData = 1;

                // amountOfItemsToCompressBeforeAddingANewValue. Used for the Data List. We add a measurement value only if amountOfItemsToCompressBeforeAddingANewValue
                // measurements have been added to the helper list.
                this.amountOfItemsToCompressBeforeAddingANewValue = 1;
            }

            // The insert happens at the end of the method, so a count of 1 here means this is the
            // second measurement. SetUnitsWithPrefixInGUI is called only when the count is 1,
            // because && stops early.
            if (this.DataZoomedOut.Count == 1 && SetUnitsWithPrefixInGUI(this.ActualSettings))
            {
                Common.FireActionOnUI(new Action(() =>
                {
                    UpdateChartInformation?.Invoke(this, EventArgs.Empty);
                }), DispatcherPriority.Normal);
            }
            else
            {
                if (deviceConnectedForTheFirstTime)
                {
                    if (SetUnitsWithPrefixInGUI(this.ActualSettings))
                    {
                        Common.FireActionOnUI(new Action(() =>
                        {
                            UpdateChartInformation?.Invoke(this, EventArgs.Empty);

                        }), DispatcherPriority.Normal);
                    }
                }
            }

            if (DataZoomedOut.Count == 2)
            {
                // With both counts starting at 1, the first two stored points are the first two
                // raw measurements, so their gap is the logging interval.
                TimeBetweenMeasurementsInSeconds = (DataZoomedOut[1].Item1 - DataZoomedOut[0].Item1).TotalSeconds;
            }

            // Helper if isZoomedIn is true but this.keepUpdatingData is false, to Update List so Zoomf In in datavisualization shows correct data
            if (!keepUpdatingData)
            {
                dataWasPaused = true;
            }

            // When keepUpdatingData turned back on again, while new data is already written to csv but not shown on chart until update button is pressed,
            // wouldn´t show the `old` datapoint since no `new` datapoint has been delivered since then yet which would otherwise update the chart areas immedidately. 
            // Therefore this if statement is needed to show the chart areas after the unused datapoints were added.
            if (dataWasPaused && keepUpdatingData)
            {
                // The return value is ignored here; the call only rebuilds indices, prefixes and
                // axis ranges from the data held now.
                SetUnitsWithPrefixInGUI(this.ActualSettings);
                dataWasPaused = false;
            }


            // Min/max and prefix tracking run only while the chart follows new data.
            if (keepUpdatingData)
            { 
                #region FirstChart
                {
                    bool changedMaxChartValue = false;
                    // Item1 of the result is used as the new minimum and Item2 as the new maximum
                    // over the selected columns, combined with the running values passed in.
                    var firstMinMaxResult = ChartManager.DetermineMinMaxValue(receivedMeasurement.Item2, columnIndezeesMeasurementTypeChartOne,
                        this.MaxValueFirstChart, this.MinValueFirstChart);
                    var firstChartTMPMax = firstMinMaxResult.Item2;
                    if (this.MaxValueFirstChart < firstChartTMPMax)
                    {
                        this.MaxValueFirstChart = firstChartTMPMax;
                        // The prefix depends on the largest value so far. The titles are rebuilt
                        // only when the prefix differs from the one shown.
                        var currentPrefixFirstChart = MathRanges.ComputeMeasurementUnitPrefix(firstChartTMPMax, unitFirstChart);

                        if (!currentPrefixFirstChart.Equals(this.PrefixFirstChart))
                        {
                            Common.FireActionOnUI(new Action(() =>
                            {
                                this.PrefixFirstChart = currentPrefixFirstChart;

                                var currentUnit = this.actualSettings.SubSettingsFirstChart.Parameter.UnitName;

                                // alle Chart Beschreibungen
                                string scale = " (" + PrefixFirstChart + this.unitFirstChart + ")";
                                // For units longer than one character, the suffix is left out when
                                // the parameter name already contains the unit. A name "P" with
                                // prefix "m" and unit "W" gives "P (mW)".
                                if (unitFirstChart.Length > 1)
                                    YAxisFirstChartTitle = currentUnit.Contains(unitFirstChart) ? currentUnit : currentUnit + scale;
                                else
                                    YAxisFirstChartTitle = currentUnit + scale;
                            }), DispatcherPriority.Normal);
                        }
                        changedMaxChartValue = true;
                    }

                    var secondMinMaxResult = ChartManager.DetermineMinMaxValue(receivedMeasurement.Item2, columnIndezeesMeasurementTypeChartTwo, this.MaxValueSecondChart, this.MinValueSecondChart);
                    var secondChartTMPMax = secondMinMaxResult.Item2;

                    if (this.MaxValueSecondChart < secondChartTMPMax)
                    {
                        this.MaxValueSecondChart = secondChartTMPMax;
                        var currentPrefixSecondChart = MathRanges.ComputeMeasurementUnitPrefix(secondChartTMPMax, unitSecondChart);

                        // Mirrors the first-chart block for the second chart's columns, unit and
                        // title.
                        if (!currentPrefixSecondChart.Equals(this.PrefixSecondChart))
                        {
                            Common.FireActionOnUI(new Action(() =>
                            {
                                this.PrefixSecondChart = currentPrefixSecondChart;

                                var currentUnit = this.actualSettings.SubSettingsSecondChart.Parameter.UnitName;

                                // alle Chart Beschreibungen
                                string scale = " (" + PrefixSecondChart + this.unitSecondChart + ")";
                                if (unitSecondChart.Length > 1)
                                    YAxisSecondChartTitle = currentUnit.Contains(unitSecondChart) ? currentUnit : currentUnit + scale;
                                else
                                    YAxisSecondChartTitle = currentUnit + scale;
                            }), DispatcherPriority.Normal);
                        }
                        changedMaxChartValue = true;
                    }

                    // Axis ranges are refreshed when either minimum fell or either maximum rose.
                    if ((secondMinMaxResult.Item1 < MinValueSecondChart || firstMinMaxResult.Item1 < MinValueFirstChart) || changedMaxChartValue)
                    {
                        if (firstMinMaxResult.Item1 < this.MinValueFirstChart)
                        {
                            this.MinValueFirstChart = firstMinMaxResult.Item1;
                        }

                        if (secondMinMaxResult.Item1 < this.MinValueSecondChart)
                        {
                            this.MinValueSecondChart = secondMinMaxResult.Item1;
                        }

                        // The lambda reads the tracker fields when it runs, not when it is queued,
                        // so a later update can already be included.
                        Common.FireActionOnUI(new Action(() =>
                        {
                            this.UpdateMinMaxYValues(MaxValueFirstChart, MinValueFirstChart, MaxValueSecondChart, MinValueSecondChart);
                        }), DispatcherPriority.Normal);
                    }
                }
                #endregion
            }

            // Runs even while updating is paused, so the last time and the elapsed time follow the
            // device.
            Common.FireActionOnUI(new Action(() =>
            {
                // Always Update - Outside of isBusy
                this.LastMeasurementTime = receivedMeasurement.Item1;
                // Uses the backing field lastMeasurementTime, which was set just above. Elapsed
                // time is that value minus MonitoringStartTime.
                this.EllapsedTime = lastMeasurementTime.Subtract(this.MonitoringStartTime);
            }), DispatcherPriority.Normal);

            // DataZoomedOut gets every point, so the full history keeps growing even while Data is
            // frozen.
            this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData =
                ChartManager.InsertNewItemToListAndReturnNewCompressionLevel(DataZoomedOut, helperListZoomedOutData, receivedMeasurement, amountOfItemsToCompressPerNewCompression, amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, arraySize, isZoomedIn, keepUpdatingData);


            if (keepUpdatingData)
            {
                // Data receives the point only while updating, which is why panning right later
                // has to catch up from the file.
                this.amountOfItemsToCompressBeforeAddingANewValue =
                ChartManager.InsertNewItemToListAndReturnNewCompressionLevel(this.Data, helperList, receivedMeasurement, amountOfItemsToCompressPerNewCompression, amountOfItemsToCompressBeforeAddingANewValue, arraySize, isZoomedIn, keepUpdatingData);

                
            }
        }

        /// <summary>
        /// Resets the trackers, checks the settings and rebuilds the selected column indices. It
        /// takes each chart's unit from the FileIndex of its first line, whether or not that line
        /// is selected, then recomputes limits and prefixes over Data. Returns true only when all
        /// of that succeeds.
        /// </summary>
        public bool SetUnitsWithPrefixInGUI(ChartSettings newActualSettings)
        {
            this.MaxValueFirstChart = Double.MinValue;
            this.MaxValueSecondChart = Double.MinValue;
            this.MinValueFirstChart = Double.MaxValue;
            this.MinValueSecondChart = Double.MaxValue;
            this.unitFirstChart = "";
            this.unitSecondChart = "";

            // On invalid settings only the labels are cleared. The trackers stay at their
            // sentinels and the column index lists keep their previous contents.
            if (newActualSettings == null || newActualSettings.SubSettingsFirstChart == null || newActualSettings.SubSettingsSecondChart == null || newActualSettings.SubSettingsFirstChart.Lines.Count == 0 || newActualSettings.SubSettingsSecondChart.Lines.Count == 0)
            {
                Common.FireActionOnUI(new Action(() =>
                {
                    this.PrefixFirstChart = "";
                    this.PrefixSecondChart = "";
                    this.YAxisFirstChartTitle = "";
                    this.YAxisSecondChartTitle = "";
                }), DispatcherPriority.Normal);
                return false;
            }

            var UnitKeyFirstChart = newActualSettings.SubSettingsFirstChart.Parameter.UnitKey;
            var UnitKeySecondChart = newActualSettings.SubSettingsSecondChart.Parameter.UnitKey;

            var parameterNameFirstChart = newActualSettings.SubSettingsFirstChart.Parameter.UnitName;
            var parameterNameSecondChart = newActualSettings.SubSettingsSecondChart.Parameter.UnitName;

            // Each FileIndex must be below units.Count, because it indexes units directly further
            // down.
            int unitIndexFirstChart = newActualSettings.SubSettingsFirstChart.Lines[0].FileIndex;
            int unitIndexSecondChart = newActualSettings.SubSettingsSecondChart.Lines[0].FileIndex;

            columnIndezeesMeasurementTypeChartOne = new List<int>();
            columnIndezeesMeasurementTypeChartTwo = new List<int>();

            foreach (var line in newActualSettings.SubSettingsFirstChart.Lines)
            {
                if (line.Selected)
                {
                    columnIndezeesMeasurementTypeChartOne.Add(line.FileIndex);
                }
            }

            foreach (var line in newActualSettings.SubSettingsSecondChart.Lines)
            {
                if (line.Selected)
                {
                    columnIndezeesMeasurementTypeChartTwo.Add(line.FileIndex);
                }
            }

            // An empty units list means no measurement has arrived since the last clear, so every
            // prefix and title is blanked and the method returns false.
            if (units.Count != 0)
            {
                unitFirstChart = units[unitIndexFirstChart];

                // RecalculateMinimumMaximum returns (minimum, maximum) over the selected columns
                // of a snapshot of Data.
                var tmp1ChartLimits = ChartManager.RecalculateMinimumMaximum(Data.ToList(), columnIndezeesMeasurementTypeChartOne);

                double tempOverAllMaxFirstChart = tmp1ChartLimits.Item2;
                string tempPrefixFirstChart = MathRanges.ComputeMeasurementUnitPrefix(tempOverAllMaxFirstChart, this.unitFirstChart);

                unitSecondChart = units[unitIndexSecondChart];

                var tmp2ChartLimits = ChartManager.RecalculateMinimumMaximum(Data.ToList(), columnIndezeesMeasurementTypeChartTwo);
                double tempOverAllMaxSecondChart = tmp2ChartLimits.Item2;

                string tempPrefixSecondChart = MathRanges.ComputeMeasurementUnitPrefix(tempOverAllMaxSecondChart, this.unitSecondChart);

                // The trackers were reset synchronously above but are assigned again only when
                // this action runs, so until then they hold the sentinel extremes.
                Common.FireActionOnUI(new Action(() =>
                {
                    this.MaxValueFirstChart = tempOverAllMaxFirstChart;
                    this.PrefixFirstChart = tempPrefixFirstChart;

                    this.MaxValueSecondChart = tempOverAllMaxSecondChart;
                    this.PrefixSecondChart = tempPrefixSecondChart;

                    this.MinValueFirstChart = tmp1ChartLimits.Item1;
                    this.MinValueSecondChart = tmp2ChartLimits.Item1;

                    // alle Chart Beschreibungen
                    string scale = " (" + PrefixFirstChart + this.unitFirstChart + ")";
                    if (unitFirstChart.Length > 1)
                        YAxisFirstChartTitle = parameterNameFirstChart.Contains(unitFirstChart) ? parameterNameFirstChart : parameterNameFirstChart + scale;
                    else
                        YAxisFirstChartTitle = parameterNameFirstChart + scale;

                    // alle Chart Beschreibungen
                    scale = " (" + PrefixSecondChart + this.unitSecondChart + ")";
                    if (unitSecondChart.Length > 1)
                        YAxisSecondChartTitle = parameterNameSecondChart.Contains(unitSecondChart) ? parameterNameSecondChart : parameterNameSecondChart + scale;
                    else
                        YAxisSecondChartTitle = parameterNameSecondChart + scale;

                    // Axis ranges come from the freshly computed limits, not from the tracker
                    // fields.
                    this.UpdateMinMaxYValues(tmp1ChartLimits.Item2, tmp1ChartLimits.Item1, tmp2ChartLimits.Item2, tmp2ChartLimits.Item1);

                }), DispatcherPriority.Normal);

                return true;
            }
            else
            {
                Common.FireActionOnUI(new Action(() =>
                {
                    this.unitFirstChart = "";
                    this.unitSecondChart = "";
                    this.MaxValueFirstChart = Double.MinValue;
                    this.MaxValueSecondChart = Double.MinValue;
                    this.MinValueFirstChart = Double.MaxValue;
                    this.MinValueSecondChart = Double.MaxValue;
                    this.PrefixFirstChart = "";
                    this.PrefixSecondChart = "";
                    this.YAxisFirstChartTitle = "";
                    this.YAxisSecondChartTitle = "";
                }), DispatcherPriority.Normal);

                return false;
            }
        }

        public bool IsReady
        {
            get
            {
                return this.isReady;
            }

            set
            {
                if (this.isReady == value)
                {
                    return;
                }

                this.isReady = value;
                this.RaisePropertyChanged("IsReady");
            }
        }

        /// <summary>
        /// Pads each axis by 5% of its span on both sides. A maximum of 10 and minimum of 2 give a
        /// padding of 0.4 and a range of 1.6 to 10.4. Math.Abs keeps the padding positive when the
        /// maximum is below the minimum.
        /// </summary>
        public void UpdateMinMaxYValues(double firstmaxy, double firstminy, double sencondmaxy, double secondminy)
        {
            // Axis Adjusting (5% of maxium)
            double fiveoutof100 = Math.Abs((firstmaxy - firstminy) * 5 / 100);
            this.FirstMinimumY = firstminy - fiveoutof100;
            this.FirstMaximumY = firstmaxy + fiveoutof100;

            double fiveoutof100forSecondChart = Math.Abs((sencondmaxy - secondminy) * 5 / 100);
            this.SecondMinimumY = secondminy - fiveoutof100forSecondChart;
            this.SecondMaximumY = sencondmaxy + fiveoutof100forSecondChart;
        }

        /// <summary>
        /// In Case Properties Change (i.E. Settings, Measuring Mode) we need to recalculate everything. This method does this.
        /// </summary>
        public void ResetZoom()
        {
            // IsBusy brackets the rebuild. ChartManager.ResetZoom can change the Data compression
            // count, isZoomedIn and keepUpdatingData through ref, and prefixes are recomputed
            // afterwards.
            Common.FireActionOnUI(new Action(() =>
            {
                this.IsBusy = true;
            }), DispatcherPriority.Normal);

            ChartManager.ResetZoom(this.Data, this.DataZoomedOut, this.helperList, this.helperListZoomedOutData, ref this.amountOfItemsToCompressBeforeAddingANewValue,
                this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, ref this.isZoomedIn, ref this.keepUpdatingData);

            this.SetUnitsWithPrefixInGUI(this.ActualSettings);

            Common.FireActionOnUI(new Action(() =>
            {
                this.IsBusy = false;
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Accepts either a single LiveChartSettings or a List&lt;object&gt;, from which only the
        /// first LiveChartSettings is applied. The exact GetType comparison skips derived types.
        /// </summary>
        public void UpdateManagerSettings(object settings)
        {
            if (settings.GetType() == typeof(LiveChartSettings))
            {
                LiveChartSettings tempSettings = settings as LiveChartSettings;
                this.applyNewSettings(tempSettings);
            }
            else if (settings is List<object> settingslistloaded)
            {
                foreach (var item in settingslistloaded)
                {
                    if (item.GetType() == typeof(LiveChartSettings))
                    {
                        LiveChartSettings tempSettings = item as LiveChartSettings;
                        applyNewSettings(tempSettings);
                        break;
                    }
                }
            }

            // Tested on the argument itself, not on list items, so WavelengthMeterSettings inside
            // a loaded list do not change the resolution.
            if (settings is WavelengthMeter.WavelengthMeterSettings)
            {
                YAxisResolution = "0.000";
            }
        }

        /// <summary>
        /// Copies the two flags through the property setters, so bindings update only when a value
        /// actually changes.
        /// </summary>
        public void applyNewSettings(LiveChartSettings settingsReceived)
        {
            this.ActivateLegend = settingsReceived.ActivateLegend;
            this.ActivateMarker = settingsReceived.ActivateMarker;
        }

        /// <summary>
        /// Writes the current flags into the stored LiveChartSettings and publishes it with
        /// SaveSettings.
        /// </summary>
        public void CloseEvent()
        {
            this.liveChartSettings.ActivateLegend = ActivateLegend;
            this.liveChartSettings.ActivateMarker = ActivateMarker;

            this.eventAggregator.GetEvent<SaveSettings>().Publish(this.liveChartSettings);
        }

        /// <summary>
        /// Runs on any PropertyChanged of the localization dictionary and rebuilds both titles from
        /// localized unit names. "Param" is used when no supported unit exists for the key.
        /// </summary>
        private void LocalizeDictionaryChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.actualSettings != null && this.actualSettings.SubSettingsFirstChart != null && this.actualSettings.SubSettingsFirstChart.Parameter != null)
            {
                var currentUnitFirstChart = DeviceManager.GetSupportedUnit(string.Empty, this.actualSettings.SubSettingsFirstChart.Parameter.UnitKey);
                var currentUnit = currentUnitFirstChart == string.Empty ? "Param" : LocalizationProvider.GetLocalizedValue(currentUnitFirstChart);

                // alle Chart Beschreibungen
                string scale = " (" + PrefixFirstChart + unitFirstChart + ")";
                // There is no length check here. With unitFirstChart empty, Contains("") is true,
                // so the title is just the localized name with no scale suffix.
                YAxisFirstChartTitle = currentUnit.Contains(unitFirstChart) ? currentUnit : currentUnit + scale;
            }

            if (this.actualSettings != null && this.actualSettings.SubSettingsSecondChart != null && this.actualSettings.SubSettingsSecondChart.Parameter != null)
            {
                var currentUnitSecondChart = DeviceManager.GetSupportedUnit(string.Empty, this.actualSettings.SubSettingsSecondChart.Parameter.UnitKey);
                var currentUnit = currentUnitSecondChart == string.Empty ? "Param" : LocalizationProvider.GetLocalizedValue(currentUnitSecondChart);

                // alle Chart Beschreibungen
                string scale = " (" + PrefixSecondChart + unitSecondChart + ")";
                YAxisSecondChartTitle = currentUnit.Contains(unitSecondChart) ? currentUnit : currentUnit + scale;
            }

            // Same exact "de-DE" test as in the constructor, repeated so IsGerman follows culture
            // switches.
            this.IsGerman = LocalizeDictionary.Instance.Culture.Name == "de-DE" ? true : false;
        }
    }
}
