/*
 * Turns lists of timed power readings, some with X/Y positions, into statistics, histograms,
 * down-sampled chart series, a position point cloud and record navigation for a scope view. A
 * worker thread started by StartBackgroundCommunication drains actionQueueSSM, which the
 * DataLoader also holds, and then calls the virtual DispatcherTimerTick, pacing each pass to about
 * 125 ms. Many public methods enqueue their work on that queue instead of running it.
 * ComputeMinMaxMean must run before the histogram methods, which reuse its minimum, maximum and
 * mean fields. Per-device settings, keyed by Sourceidentifier, live in one StatisticsScopeSettings
 * object that is published through SaveSettings.
 */
namespace Thorlabs.PMGUI.SharedResources
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Prism.Events;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.PMGUI.Contracts.Events;
    using WPFLocalizeExtension.Engine;

    /// <summary>
    /// Statistics scope manager
    /// </summary>
    /// <seealso cref="Thorlabs.PMGUI.SharedResources.BaseMainViewManager" />
    /// <seealso cref="Thorlabs.PMGUI.SharedResources.ISetupCSV" />
    public class StatisticsScopeManager : BaseMainViewManager, ISetupCSV
    {
        /// <summary>
        /// Chart modes of SelectedChartMode: live scope, a single record, or burst records.
        /// </summary>
        public enum StatisticsScopeChartMode
        {
            /// <summary>
            /// SelectedChartMode stores these values as plain ints, and ComputeIntervalUpdateDirect
            /// copies them into the per-device SelectLiveMode entry. Renumbering them would change
            /// what stored settings mean. Scope is the only mode that turns on live data collection
            /// on a RecordData source. Burst is the mode DeviceChange and the record navigation
            /// methods use to open recorded files.
            /// </summary>
            Scope = 0,
            Record = 1,
            Burst = 2
        }

        /// <summary>
        /// Record stop types of SelectedRecordStopAcquisitioType (keys of AcquitionModes).
        /// </summary>
        public enum StatisticsScopeRecordType
        {
            /// <summary>
            /// Compared with SelectedRecordStopAcquisitioType. StartLiveRecording and
            /// StartBurstMode pass true as the fourth StartRecord argument only for Custom (0),
            /// which is the time-based entry of AcquitionModes. Custom also enters the 120 s cap
            /// rule in the SelectedSampleRate setter.
            /// </summary>
            Custom = 0,
            Samples = 1
        }

        /// <summary>
        /// Sample rates of SelectedSampleRate (keys of SampleRates).
        /// </summary>
        public enum ScopeSampleModes
        {
            /// <summary>
            /// Matches the keys of SampleRates. Ks100PerSec (1) is the index that makes StartRecord
            /// receive true as its third argument, and the index for which the SelectedSampleRate
            /// setter lowers MaxSecondsLimit to 120.
            /// </summary>
            Ks1PerSec = 0,
            Ks100PerSec = 1
        }

        /// <summary>
        /// Maximum samples display
        /// </summary>
        public const int MaxSamplesDisplay = 100000;

        /// <summary>
        /// The buckets to display
        /// </summary>
        public const int BucketsToDisplay = 10;

        /// <summary>
        /// The action queue SSM
        /// </summary>
        public readonly ConcurrentQueue<Action> actionQueueSSM;

        /// <summary>
        /// The logger
        /// </summary>
        private IMessenger logger;

        /// <summary>
        /// The event aggregator
        /// </summary>
        private IEventAggregator eventAggregator;

        /// <summary>
        /// The samples to collect
        /// </summary>
        private int samplesToCollect;

        /// <summary>
        /// The miliseconds to collect
        /// </summary>
        private int milisecondsToCollect;

        /// <summary>
        /// The old measurement type
        /// </summary>
        private string oldMeasurementType = string.Empty;

        /// <summary>
        /// The old wavelength
        /// </summary>
        private double oldWavelength;

        /// <summary>
        /// The old responsivity
        /// </summary>
        private double oldResponsivity;

        /// <summary>
        /// The collect on samples
        /// </summary>
        private bool collectOnSamples;

        /// <summary>
        /// The is four q sensor
        /// </summary>
        private bool isFourQSensor;

        /// <summary>
        /// The localstandard deviation
        /// </summary>
        private double localstandardDeviation;

        /// <summary>
        /// The settings
        /// </summary>
        private StatisticsScopeSettings settings;

        /// <summary>
        /// The temporary measurements
        /// </summary>
        public List<Tuple<DateTime, double>> tmpListHelper = new List<Tuple<DateTime, double>>();

        /// <summary>
        /// The temporary measurements
        /// </summary>
        public List<Tuple<DateTime, double, float, float>> tmpListPosHelper = new List<Tuple<DateTime, double, float, float>>();

        /// <summary>
        /// The temporary measurements
        /// </summary>
        public List<Tuple<DateTime, double>> helpListOnZoomInMode = new List<Tuple<DateTime, double>>();

        /// <summary>
        /// The temporary measurements
        /// </summary>
        public List<Tuple<DateTime, double, float, float>> helpListOnZoomInModePos = new List<Tuple<DateTime, double, float, float>>();

        /// <summary>
        /// The actual culture
        /// </summary>
        private CultureInfo actualCulture = new CultureInfo("en-US", false);

        /// <summary>
        /// The run
        /// </summary>
        private bool run;

        /// <summary>
        /// The non NAN value counter
        /// </summary>
        private int nonNanValueCounter;

        /// <summary>
        /// The four q statistics ranges
        /// </summary>
        public readonly Tuple<double, int, double>[] FourQStatisticsRanges = new Tuple<double, int, double>[] 
        { 
        new Tuple<double, int, double>(0.5, 10, 0.1),   //Range 0
        new Tuple<double, int, double>(1, 10, 0.2),     //Range 1
        new Tuple<double, int, double>(2, 8, 0.5),      //Range 2
        new Tuple<double, int, double>(3, 12, 0.5),     //Range 3
        new Tuple<double, int, double>(4, 8, 1),        //Range 4
        new Tuple<double, int, double>(6, 12, 1),       //Range 5
        new Tuple<double, int, double>(8, 8, 2),        //Range 6
        new Tuple<double, int, double>(12, 12, 2),      //Range 7
        new Tuple<double, int, double>(16, 16, 2),      //Range 8
        };

        /// <summary>
        /// The point cloud delete
        /// </summary>
        private int pointCloudDelete;

        /// <summary>
        /// The update all statistic range
        /// </summary>
        private bool updateAllStatisticRange;

        /// <summary>
        /// The old range
        /// </summary>
        private string oldRange = string.Empty;

        /// <summary>
        /// The sourceidentifier
        /// </summary>
        private string sourceidentifier = string.Empty;

        /// <summary>
        /// The range change counter
        /// </summary>
        private int rangeChangeCounter;

        /// <summary>
        /// The maximum range change for counter
        /// </summary>
        private int maxRangeChangeForCounter;

        /// <summary>
        /// The is statistic view selected
        /// </summary>
        private bool isStatViewSelected;

        /// <summary>
        /// The is graph view selected
        /// </summary>
        private bool isGraphViewSelected;

        /// <summary>
        /// Gets or sets the sample rates.
        /// </summary>
        /// <value>
        /// The sample rates.
        /// </value>
        public List<KeyString> SampleRates { get; set; } = new List<KeyString>()
        {
            new KeyString() { Key = 0, Value = "1 ksps" },
            new KeyString() { Key = 1, Value = "100 ksps" }
        };

        /// <summary>
        /// Gets or sets the acquition modes.
        /// </summary>
        /// <value>
        /// The acquition modes.
        /// </value>
        public List<KeyString> AcquitionModes { get; set; } = new List<KeyString>()
        {
            new KeyString() { Key = 0, Value = LocalizationProvider.GetLocalizedValue("TimeWithUnit")},
            new KeyString() { Key = 1, Value = LocalizationProvider.GetLocalizedValue("Samples")}
        };

        /// <summary>
        /// Gets or sets the buckets to display xy pos.
        /// </summary>
        /// <value>
        /// The buckets to display xy pos.
        /// </value>
        public int BucketsToDisplayXYPos { get; set; } = 12;

        /// <summary>
        /// Gets or sets the interval position.
        /// </summary>
        /// <value>
        /// The interval position.
        /// </value>
        public double IntervalPos { get; set; } = 1.0;

        /// <summary>
        /// The is busy
        /// </summary>
        private bool isBusy;

        #region Binding Measurements Display

        /// <summary>
        /// The orientation
        /// </summary>
        private double orientation = -1;

        /// <summary>
        /// The y axis resolution
        /// </summary>
        private string yAxisResolution = "F2";

        /// <summary>
        /// The unit prefix
        /// </summary>
        private string unitPrefix = "W";

        /// <summary>
        /// The unit
        /// </summary>
        private string unit = "W";

        /// <summary>
        /// The decimals
        /// </summary>
        private string decimals = "0.00";

        /// <summary>
        /// The last measurement
        /// </summary>
        private double lastMeasurement = 0;

        /// <summary>
        /// The minimum
        /// </summary>
        private double minimum = 0;

        /// <summary>
        /// The maximum
        /// </summary>
        private double maximum = 0;

        /// <summary>
        /// The pyro last valid value
        /// </summary>
        private double pyroLastValidValue = double.NaN;

        /// <summary>
        /// The minimum on display
        /// </summary>
        private double minimumOnDisplay = 0;

        /// <summary>
        /// The maximum on display
        /// </summary>
        private double maximumOnDisplay = 0;

        /// <summary>
        /// The minimum scope
        /// </summary>
        private double minimumScope = 0;

        /// <summary>
        /// The maximum scope
        /// </summary>
        private double maximumScope = 0;

        /// <summary>
        /// The mean
        /// </summary>
        private double mean = 0;

        /// <summary>
        /// Gets or sets the mean value.
        /// </summary>
        /// <value>
        /// The mean value.
        /// </value>
        public double MeanValue { get; set; }

        /// <summary>
        /// The standard deviation
        /// </summary>
        private string standardDeviation = "0";

        /// <summary>
        /// Gets or sets the standard deviation value.
        /// </summary>
        /// <value>
        /// The standard deviation value.
        /// </value>
        public double StdDevValue { get; set; }

        /// <summary>
        /// The ratio
        /// </summary>
        private string ratio = "0:0";

        /// <summary>
        /// The measurement value resolution
        /// </summary>
        private string measurementValueResolution = " {0:F3}";

        /// <summary>
        /// The samples display
        /// </summary>
        private string samplesDisplay = "";

        /// <summary>
        /// The samples unit
        /// </summary>
        private string samplesUnit = "";

        /// <summary>
        /// The ellapsed time display
        /// </summary>
        private string ellapsedTimeDisplay = "";

        /// <summary>
        /// The start time display
        /// </summary>
        private DateTime startTimeDisplay = DateTime.Now;

        /// <summary>
        /// The playing
        /// </summary>
        private bool playing;

        /// <summary>
        /// The recording
        /// </summary>
        private bool recording;

        /// <summary>
        /// The supports100k s per s
        /// </summary>
        private bool supports100kSperS;

        /// <summary>
        /// The selected chart mode
        /// </summary>
        private int selectedChartMode;

        /// <summary>
        /// The selected sample rate
        /// </summary>
        private int selectedSampleRate;

        /// <summary>
        /// The selected stop acquisitio type
        /// </summary>
        private int selectedStopAcquisitioType;

        /// <summary>
        /// The selected record stop acquisitio type
        /// </summary>
        private int selectedRecordStopAcquisitioType;

        /// <summary>
        /// The maximum samples
        /// </summary>
        private int maxSamples = 100;

        /// <summary>
        /// The maximum seconds
        /// </summary>
        private int maxSeconds = 10;

        /// <summary>
        /// The maximum record samples
        /// </summary>
        private int maxRecordSamples = 100;

        /// <summary>
        /// The maximum record seconds
        /// </summary>
        private int maxRecordSeconds = 10;

        /// <summary>
        /// The maximum seconds limit
        /// </summary>
        private int maxSecondsLimit = 1000;

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        public IMessenger Logger
        {
            get
            {
                return this.logger;
            }
            set
            {
                if (this.logger == value)
                {
                    return;
                }

                this.logger = value;
            }
        }

        /// <summary>
        /// Gets or sets the samples to collect.
        /// </summary>
        /// <value>
        /// The samples to collect.
        /// </value>
        public int SamplesToCollect
        {
            // ComputeIntervalUpdate compares this value with MaxSamples to decide whether the
            // sample limit has to be recomputed. ComputeIntervalUpdateDirect refreshes it only in
            // sample mode. The setter raises no change notification.
            get
            {
                return this.samplesToCollect;
            }
            set
            {
                if (this.samplesToCollect == value)
                {
                    return;
                }

                this.samplesToCollect = value;
            }
        }

        /// <summary>
        /// Gets or sets the miliseconds to collect.
        /// </summary>
        /// <value>
        /// The miliseconds to collect.
        /// </value>
        public int MilisecondsToCollect
        {
            // Holds MaxSeconds times 1000 after ComputeIntervalUpdateDirect runs in time mode, so
            // MaxSeconds 10 gives 10000. ComputeIntervalUpdate compares the two values to detect a
            // changed time limit.
            get
            {
                return this.milisecondsToCollect;
            }
            set
            {
                if (this.milisecondsToCollect == value)
                {
                    return;
                }

                this.milisecondsToCollect = value;
            }
        }

        /// <summary>
        /// Gets or sets the old measurement type.
        /// </summary>
        /// <value>
        /// The old measurement type.
        /// </value>
        public string OldMeasurementType
        {
            get
            {
                return this.oldMeasurementType;
            }
            set
            {
                if (this.oldMeasurementType == value)
                {
                    return;
                }

                this.oldMeasurementType = value;
            }
        }

        /// <summary>
        /// Gets or sets the old wavelength.
        /// </summary>
        /// <value>
        /// The old wavelength.
        /// </value>
        public double OldWavelength
        {
            get
            {
                return this.oldWavelength;
            }
            set
            {
                if (this.oldWavelength == value)
                {
                    return;
                }

                this.oldWavelength = value;
            }
        }

        /// <summary>
        /// Gets or sets the old responsivity.
        /// </summary>
        /// <value>
        /// The old responsivity.
        /// </value>
        public double OldResponsivity
        {
            get
            {
                return this.oldResponsivity;
            }
            set
            {
                if (this.oldResponsivity == value)
                {
                    return;
                }

                this.oldResponsivity = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether data is collected on samples.
        /// </summary>
        /// <value>
        ///   <c>true</c> if collected on samples; otherwise, <c>false</c>.
        /// </value>
        public bool CollectOnSamples
        {
            // True when the live stop type is 1 (samples). ComputeIntervalUpdateDirect derives it
            // from SelectedStopAcquisitioType. ComputeIntervalUpdate uses it to pick which limit
            // to compare: the sample count or the milliseconds.
            get
            {
                return this.collectOnSamples;
            }
            set
            {
                if (this.collectOnSamples == value)
                {
                    return;
                }

                this.collectOnSamples = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is four q sensor.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is four q sensor; otherwise, <c>false</c>.
        /// </value>
        public bool IsFourQSensor
        {
            // Chooses which data set the zoom code uses. With true, IsDataCompressed and
            // LoadDataBetweenTwoTimeStamps work on LastMeasAndPositions and CompressedDataPos, as
            // long as that list holds data. Otherwise they use LastMeasurements and
            // CompressedData.
            get
            {
                return this.isFourQSensor;
            }
            set
            {
                if (this.isFourQSensor == value)
                {
                    return;
                }

                this.isFourQSensor = value;
            }
        }

        /// <summary>
        /// Gets or sets the localstandard deviation.
        /// </summary>
        /// <value>
        /// The localstandard deviation.
        /// </value>
        public double LocalstandardDeviation
        {
            // CreateHistogram and ComputeHistograms set this to the square root of the accumulated
            // deviation divided by the number of non-NaN readings. It is NaN when no reading
            // counted.
            get
            {
                return this.localstandardDeviation;
            }
            set
            {
                if (this.localstandardDeviation == value)
                {
                    return;
                }

                this.localstandardDeviation = value;
            }
        }

        /// <summary>
        /// Gets or sets the point cloud delete.
        /// </summary>
        /// <value>
        /// The point cloud delete.
        /// </value>
        public int PointCloudDelete
        {
            // UpdatePointCloudGraph passes this value as the first item of the closing
            // Update2DPointCloud call of each incremental batch, with true as the third item.
            get
            {
                return this.pointCloudDelete;
            }
            set
            {
                if (this.pointCloudDelete == value)
                {
                    return;
                }

                this.pointCloudDelete = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all statistic ranges are updated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if all statistic ranges are updated; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateAllStatisticRange
        {
            // Set true when ComputeStatisticsPosData picks a different range row, by
            // ClearResourcesDirect and by ReinitializeDataForPointCloud. The next
            // UpdatePointCloudGraph then resets and replays the whole cloud and clears the flag.
            get
            {
                return this.updateAllStatisticRange;
            }
            set
            {
                if (this.updateAllStatisticRange == value)
                {
                    return;
                }

                this.updateAllStatisticRange = value;
            }
        }

        /// <summary>
        /// Gets or sets the old range.
        /// </summary>
        /// <value>
        /// The old range.
        /// </value>
        public string OldRange
        {
            get
            {
                return this.oldRange;
            }
            set
            {
                if (this.oldRange == value)
                {
                    return;
                }

                this.oldRange = value;
            }
        }

        /// <summary>
        /// Gets or sets the sourceidentifier.
        /// </summary>
        /// <value>
        /// The sourceidentifier.
        /// </value>
        public string Sourceidentifier
        {
            get
            {
                return this.sourceidentifier;
            }
            set
            {
                if (this.sourceidentifier == value)
                {
                    return;
                }

                this.sourceidentifier = value;
            }
        }

        /// <summary>
        /// Gets or sets the range change counter.
        /// </summary>
        /// <value>
        /// The range change counter.
        /// </value>
        public int RangeChangeCounter
        {
            // DeviceChange sets this counter and MaxRangeChangeForCounter back to zero through
            // their fields, so no notification is raised for either.
            get
            {
                return this.rangeChangeCounter;
            }
            set
            {
                if (this.rangeChangeCounter == value)
                {
                    return;
                }

                this.rangeChangeCounter = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum range change for counter.
        /// </summary>
        /// <value>
        /// The maximum range change for counter.
        /// </value>
        public int MaxRangeChangeForCounter
        {
            get
            {
                return this.maxRangeChangeForCounter;
            }
            set
            {
                if (this.maxRangeChangeForCounter == value)
                {
                    return;
                }

                this.maxRangeChangeForCounter = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the statistic view is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the statistic view is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsStatViewSelected
        {
            // Together with IsPositionDataDisplayed, this gates the X/Y position histograms in
            // ComputeHistograms. SelectStatView changes the same field through the worker queue,
            // while this setter writes it at once on the calling thread.
            get
            {
                return this.isStatViewSelected;
            }
            set
            {
                if (this.isStatViewSelected == value)
                {
                    return;
                }

                this.isStatViewSelected = value;
            }
        }

        /// <summary>
        /// The is last logging file valid
        /// </summary>
        public bool IsLastLoggingFileValid
        {
            // Recomputed on every read. It is true only when Source is RecordData, its last record
            // path is non-empty and the file exists, and the chart is in Scope mode. Because there
            // is no backing field, the SelectedChartMode setter and DeviceChange raise its change
            // notification by hand.
            get
            {
                if (this.Source is RecordData rd && !string.IsNullOrEmpty(rd.GetLastRecordFilepath()) && File.Exists(rd.GetLastRecordFilepath()) && SelectedChartMode == (int)StatisticsScopeChartMode.Scope)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [collect for scope].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [collect for scope]; otherwise, <c>false</c>.
        /// </value>
        public bool CollectForScope { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            // LoadDataBetweenTwoTimeStamps sets this flag before queuing its work and clears it
            // when the work ends or is refused. The scalar ComputeMinMaxMean clears it after
            // publishing a rebuilt series, and so does the position overload.
            get { return this.isBusy; }
            set
            {
                if (this.isBusy == value)
                {
                    return;
                }

                this.isBusy = value;
                RaisePropertyChanged(nameof(this.IsBusy));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StatisticsScopeManager" /> is run.
        /// </summary>
        /// <value>
        ///   <c>true</c> if run; otherwise, <c>false</c>.
        /// </value>
        public bool Run
        {
            // Mirrors the field that UpdateWorkerThread loops on. Setting it false ends the loop
            // after its current pass, as CloseAppMethod does.
            get
            {
                return run;
            }
            set
            {
                if (this.run == value)
                {
                    return;
                }

                this.run = value;
            }
        }

        /// <summary>
        /// Gets or sets the non NAN value counter.
        /// </summary>
        /// <value>
        /// The non NAN value counter.
        /// </value>
        public int NonNanValueCounter
        {
            // The scalar ComputeMinMaxMean resets this to zero and counts one per finite reading.
            // The position overload does not touch it.
            get
            {
                return this.nonNanValueCounter;
            }
            set
            {
                if (this.nonNanValueCounter == value)
                {
                    return;
                }

                this.nonNanValueCounter = value;
            }
        }

        /// <summary>
        /// Gets the data loader.
        /// </summary>
        /// <value>
        /// The data loader.
        /// </value>
        public StatisticsScopeDataLoader DataLoader { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance reset source.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance reset source; otherwise, <c>false</c>.
        /// </value>
        public bool ResetSource { get; set; }

        /// <summary>
        /// Gets the culture.
        /// </summary>
        /// <value>
        /// The culture.
        /// </value>
        public CultureInfo ActualCulture
        {
            // ComputeHistogramWithDefinedPrecision uses this culture to format Decimals, and
            // LoadRecord passes it to DataLoader.LoadData. It is de-DE when the localization
            // culture is de-DE and en-US for every other culture.
            get
            {
                return this.actualCulture;
            }
            set
            {
                if (this.actualCulture == value)
                {
                    return;
                }

                this.actualCulture = value;
            }
        }

        /// <summary>
        /// Gets or sets the last measurements including times
        /// </summary>
        public List<Tuple<DateTime, double>> LastMeasurements { get; set; }

        /// <summary>
        /// The last measurement and position.
        /// </summary>
        public List<Tuple<DateTime, double, float, float>> LastMeasAndPositions { get; set; }

        /// <summary>
        /// The compressed data.
        /// </summary>
        public ObservableCollectionFast<Tuple<double, double>> CompressedData { get; set; }

        /// <summary>
        /// The compressed data with position.
        /// </summary>
        public ObservableCollectionFast<Tuple<double, double, float, float>> CompressedDataPos { get; set; }

        /// <summary>
        /// Gets the histogram calculator.
        /// </summary>
        /// <value>
        /// The histogram calculator.
        /// </value>
        public Histogram HistogramCalculator { get; set; }

        /// <summary>
        /// Gets the histogram calculator.
        /// </summary>
        /// <value>
        /// The histogram calculator.
        /// </value>
        public Histogram HistogramPosX { get; set; }

        /// <summary>
        /// Gets the histogram calculator.
        /// </summary>
        /// <value>
        /// The histogram calculator.
        /// </value>
        public Histogram HistogramPosY { get; set; }

        /// <summary>
        /// The histogram position limits.
        /// </summary>
        public List<Tuple<double, double>> HistogramPosLimits { get; set; }

        /// <summary>
        /// The index actual statistic range.
        /// </summary>
        public int IndexActualStatisticRange { get; set; }

        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        /// <value>
        /// The orientation.
        /// </value>
        public double Orientation
        {
            // -1 is the starting value, and DeviceChange and ReinitializeDataForPointCloud restore
            // it.
            get
            {
                return this.orientation;
            }

            set
            {
                if (this.orientation == value)
                {
                    return;
                }

                this.orientation = value;
                RaisePropertyChanged(nameof(this.Orientation));
            }
        }

        /// <summary>
        /// Gets or sets Resolution for Y axis.
        /// </summary>
        /// <value>
        /// The Y axis resolution.
        /// </value>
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
                RaisePropertyChanged(nameof(this.YAxisResolution));
            }
        }

        /// <summary>
        /// Gets or sets Unit prefix for measurement.
        /// </summary>
        /// <value>
        /// The unit prefix.
        /// </value>
        public string UnitPrefix
        {
            // GetFactorFromUnitPrefix sets this prefix. LoadDataBetweenTwoTimeStamps turns it back
            // into a factor to round the Y axis limits, so the rounding follows whatever prefix
            // was set last.
            get { return this.unitPrefix; }
            // There is no equality guard here, unlike most setters in this class. Every assignment
            // raises a change notification, even when the value is the same.
            set
            {
                this.unitPrefix = value;
                RaisePropertyChanged(nameof(this.UnitPrefix));
            }
        }

        /// <summary>
        /// Gets or sets unit for measurement.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public string Unit
        {
            get { return this.unit; }
            set
            {
                this.unit = value;
                RaisePropertyChanged(nameof(this.Unit));
            }
        }

        /// <summary>
        /// Gets or sets Decimal places for measurement.
        /// </summary>
        /// <value>
        /// The decimals.
        /// </value>
        public string Decimals
        {
            get { return this.decimals; }
            set
            {
                this.decimals = value;
                RaisePropertyChanged(nameof(this.Decimals));
            }
        }

        /// <summary>
        /// Gets or sets last measured value for measurement.
        /// </summary>
        /// <value>
        /// The last measurement.
        /// </value>
        public double LastMeasurement
        {
            get
            {
                return this.lastMeasurement;
            }

            set
            {
                if (this.lastMeasurement == value)
                {
                    return;
                }

                this.lastMeasurement = value;
                RaisePropertyChanged(nameof(this.LastMeasurement));
            }
        }

        /// <summary>
        /// Gets or sets minimum displayed value for measurement.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        public double Minimum
        {
            get { return this.minimum; }
            set
            {
                this.minimum = value;
                RaisePropertyChanged(nameof(this.Minimum));
            }
        }

        /// <summary>
        /// Gets or sets maximum displayed value for measurement.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        public double Maximum
        {
            // ClearResourcesDirect sets Maximum to negative infinity and Minimum to positive
            // infinity as the no-data state. ComputeMinMaxMean writes the backing fields directly,
            // so these bound properties are not notified from there.
            get { return this.maximum; }
            set
            {
                this.maximum = value;
                RaisePropertyChanged(nameof(this.Maximum));
            }
        }

        /// <summary>
        /// Gets or sets the pyro last valid value.
        /// </summary>
        /// <value>
        /// The pyro last valid value.
        /// </value>
        public double PyroLastValidValue
        {
            // Holds the last finite reading the scalar ComputeMinMaxMean saw, or NaN if there was
            // none. ClearResourcesDirect resets it to NaN. The setter raises no notification.
            get
            {
                return this.pyroLastValidValue;
            }

            set
            {
                this.pyroLastValidValue = value;
            }
        }

        /// <summary>
        /// Gets or sets minimum on displayed value for measurement.
        /// </summary>
        /// <value>
        /// The minimum on display.
        /// </value>
        public double MinimumOnDisplay
        {
            // In non-pyro mode, ComputeMinMaxMean sets the backing field to NaN when any reading
            // was NaN, and to negative infinity when any reading was negative infinity. This lets
            // a display show those states instead of a finite minimum.
            get { return this.minimumOnDisplay; }
            set
            {
                this.minimumOnDisplay = value;
                RaisePropertyChanged(nameof(this.MinimumOnDisplay));
            }
        }

        /// <summary>
        /// Gets or sets maximum on displayed value for measurement.
        /// </summary>
        /// <value>
        /// The maximum on display.
        /// </value>
        public double MaximumOnDisplay
        {
            get { return this.maximumOnDisplay; }
            set
            {
                this.maximumOnDisplay = value;
                RaisePropertyChanged(nameof(this.MaximumOnDisplay));
            }
        }

        /// <summary>
        /// Gets or sets the minimum scope.
        /// </summary>
        /// <value>
        /// The minimum scope.
        /// </value>
        public double MinimumScope
        {
            // LoadDataBetweenTwoTimeStamps derives this from the visible window: the smallest
            // value minus a 5 % margin, truncated in prefixed units. For pyro sensors with only
            // positive values it is 0 instead.
            get
            {
                return this.minimumScope;
            }

            set
            {
                if (this.minimumScope == value)
                {
                    return;
                }

                this.minimumScope = value;
                RaisePropertyChanged(nameof(this.MinimumScope));
            }
        }

        /// <summary>
        /// Gets or sets the maximum scope.
        /// </summary>
        /// <value>
        /// The maximum scope.
        /// </value>
        public double MaximumScope
        {
            get
            {
                return this.maximumScope;
            }

            set
            {
                if (this.maximumScope == value)
                {
                    return;
                }

                this.maximumScope = value;
                RaisePropertyChanged(nameof(this.MaximumScope));
            }
        }

        /// <summary>
        /// Gets or sets the mean value for measurement.
        /// </summary>
        /// <value>
        /// The mean.
        /// </value>
        public double Mean
        {
            get { return this.mean; }
            set
            {
                this.mean = value;
                RaisePropertyChanged(nameof(this.Mean));
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation for measurement.
        /// </summary>
        /// <value>
        /// The standard deviation.
        /// </value>
        public string StandardDeviation
        {
            get { return this.standardDeviation; }
            set
            {
                this.standardDeviation = value;
                RaisePropertyChanged(nameof(this.StandardDeviation));
            }
        }

        /// <summary>
        /// Gets or sets the ratio for measurement.
        /// </summary>
        /// <value>
        /// The ratio.
        /// </value>
        public string Ratio
        {
            get { return this.ratio; }
            set
            {
                this.ratio = value;
                RaisePropertyChanged(nameof(this.Ratio));
            }
        }

        /// <summary>
        /// Gets or sets Format for the measured value for measurement.
        /// </summary>
        /// <value>
        /// The measurement value resolution.
        /// </value>
        public string MeasurementValueResolution
        {
            get
            {
                return this.measurementValueResolution;
            }

            set
            {
                if (this.measurementValueResolution == value)
                {
                    return;
                }

                this.measurementValueResolution = value;
                RaisePropertyChanged(nameof(this.MeasurementValueResolution));
            }
        }

        /// <summary>
        /// Gets or sets the samples.
        /// </summary>
        /// <value>
        /// The samples.
        /// </value>
        public int Samples { get; set; }

        /// <summary>
        /// Gets or sets the samples display.
        /// </summary>
        /// <value>
        /// The samples display.
        /// </value>
        public string SamplesDisplay
        {
            get
            {
                return this.samplesDisplay;
            }

            set
            {
                if (this.samplesDisplay == value)
                {
                    return;
                }

                this.samplesDisplay = value;
                RaisePropertyChanged(nameof(this.SamplesDisplay));
            }
        }

        /// <summary>
        /// Gets or sets the samples unit.
        /// </summary>
        /// <value>
        /// The samples unit.
        /// </value>
        public string SamplesUnit
        {
            get
            {
                return this.samplesUnit;
            }

            set
            {
                if (this.samplesUnit == value)
                {
                    return;
                }

                this.samplesUnit = value;
                RaisePropertyChanged(nameof(this.SamplesUnit));
            }
        }

        /// <summary>
        /// Gets or sets the ellapsed time.
        /// </summary>
        /// <value>
        /// The ellapsed time.
        /// </value>
        public TimeSpan EllapsedTime { get; set; }

        /// <summary>
        /// Gets or sets the ellapsed time display.
        /// </summary>
        /// <value>
        /// The ellapsed time display.
        /// </value>
        public string EllapsedTimeDisplay
        {
            get
            {
                return this.ellapsedTimeDisplay;
            }

            set
            {
                this.ellapsedTimeDisplay = value;
                RaisePropertyChanged(nameof(this.EllapsedTimeDisplay));
            }
        }

        /// <summary>
        /// Gets or sets the start time display.
        /// </summary>
        /// <value>
        /// The start time display.
        /// </value>
        public DateTime StartTimeDisplay
        {
            get { return this.startTimeDisplay; }
            set
            {
                this.startTimeDisplay = value;
                RaisePropertyChanged(nameof(this.StartTimeDisplay));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StatisticsScopeManager" /> is playing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if playing; otherwise, <c>false</c>.
        /// </value>
        public bool Playing
        {
            // DeviceChange sets this true when entering Scope mode. LoadRecord, LoadPreviousRecord
            // and LoadNextRecord set it false when a record file is opened.
            get
            {
                return this.playing;
            }

            set
            {
                if (this.playing == value)
                {
                    return;
                }

                this.playing = value;
                RaisePropertyChanged(nameof(this.Playing));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance stop.
        /// </summary>
        /// <value>
        ///   <c>true</c> if stop; otherwise, <c>false</c>.
        /// </value>
        public bool Stop { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StatisticsScopeManager" /> is recording.
        /// </summary>
        /// <value>
        ///   <c>true</c> if recording; otherwise, <c>false</c>.
        /// </value>
        public bool Recording
        {
            // While this is true, LoadDataBetweenTwoTimeStamps returns at once without calling its
            // end callback. LoadRecord clears it when a load completes.
            get
            {
                return this.recording;
            }

            set
            {
                if (this.recording == value)
                {
                    return;
                }

                this.recording = value;
                RaisePropertyChanged(nameof(this.Recording));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [support100k S per s].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [support100k S per s]; otherwise, <c>false</c>.
        /// </value>
        public bool Supports100kSperS
        {
            // When this is false, DeviceChange forces SelectedSampleRate back to 0 after applying
            // the stored or default settings.
            get
            {
                return this.supports100kSperS;
            }

            set
            {
                if (this.supports100kSperS == value)
                {
                    return;
                }

                this.supports100kSperS = value;
                RaisePropertyChanged(nameof(this.Supports100kSperS));
            }
        }

        /// <summary>
        /// Gets or sets the selected chart mode.
        /// </summary>
        /// <value>
        /// The selected chart mode.
        /// </value>
        public int SelectedChartMode
        {
            // Holds a StatisticsScopeChartMode value as an int. IsLastLoggingFileValid,
            // CanLoadPreivousOrNextRecord, ComputeIntervalUpdateDirect, DeviceChange and the
            // record loaders all branch on it.
            get
            {
                return this.selectedChartMode;
            }

            set
            {
                if (this.selectedChartMode == value)
                {
                    return;
                }

                this.selectedChartMode = value;
                // IsLastLoggingFileValid has no backing field and depends on the chart mode, so
                // its notification is raised here as well. Without it, a binding would keep
                // showing the result computed for the previous mode.
                RaisePropertyChanged(nameof(this.IsLastLoggingFileValid));
                RaisePropertyChanged(nameof(this.SelectedChartMode));
            }
        }

        /// <summary>
        /// Gets or sets the selected sample rate.
        /// </summary>
        /// <value>
        /// The selected sample rate.
        /// </value>
        public int SelectedSampleRate
        {
            get
            {
                return this.selectedSampleRate;
            }

            set
            {
                if (this.selectedSampleRate == value)
                {
                    return;
                }

                this.selectedSampleRate = value;
                // Switching to 100 ksps (1) while the record stop type is 0 (time) and maxSeconds
                // is above 120 caps MaxRecordSeconds and MaxSecondsLimit at 120. For example,
                // maxSeconds 300 leads to MaxRecordSeconds 120. The condition tests maxSeconds,
                // the live time limit.
                if (this.selectedSampleRate == 1 && this.selectedRecordStopAcquisitioType == 0 && this.maxSeconds > 120)
                {
                    MaxRecordSeconds = 120;
                    MaxSecondsLimit = 120;
                }
                else if (this.selectedSampleRate == 1)
                {
                    // At 100 ksps the limit still drops to 120 even when no cap on the duration
                    // was applied above.
                    MaxSecondsLimit = 120;
                }
                else if (this.selectedSampleRate == 0)
                {
                    // Returning to 1 ksps restores the 1000 s limit. Any index other than 0 or 1
                    // leaves the current limit unchanged.
                    MaxSecondsLimit = 1000;
                }

                RaisePropertyChanged(nameof(this.SelectedSampleRate));
            }
        }

        /// <summary>
        /// Gets or sets the type of the selected stop acquisitio.
        /// </summary>
        /// <value>
        /// The type of the selected stop acquisitio.
        /// </value>
        public int SelectedStopAcquisitioType
        {
            // 1 means the live acquisition stops on a sample count, and any other value means it
            // stops on time. ComputeIntervalUpdateDirect reads it this way.
            get
            {
                return this.selectedStopAcquisitioType;
            }

            set
            {
                if (this.selectedStopAcquisitioType == value)
                {
                    return;
                }

                this.selectedStopAcquisitioType = value;
                RaisePropertyChanged(nameof(this.SelectedStopAcquisitioType));
            }
        }

        /// <summary>
        /// Gets or sets the type of the selected record stop acquisitio.
        /// </summary>
        /// <value>
        /// The type of the selected record stop acquisitio.
        /// </value>
        public int SelectedRecordStopAcquisitioType
        {
            // Holds StatisticsScopeRecordType values. 0 (Custom) makes recordings time-limited
            // when StartRecord is called, and it is one of the conditions for the 120 s cap in the
            // SelectedSampleRate setter.
            get
            {
                return this.selectedRecordStopAcquisitioType;
            }

            set
            {
                if (this.selectedRecordStopAcquisitioType == value)
                {
                    return;
                }

                this.selectedRecordStopAcquisitioType = value;
                RaisePropertyChanged(nameof(this.SelectedRecordStopAcquisitioType));
            }
        }

        /// <summary>
        /// Gets or sets the maximum samples.
        /// </summary>
        /// <value>
        /// The maximum samples.
        /// </value>
        public int MaxSamples
        {
            get
            {
                return this.maxSamples;
            }

            set
            {
                this.maxSamples = value;
                // Values below BucketsToDisplay are raised to it, so 3 becomes 10, and MaxSamples
                // never falls below the histogram bucket count. With no equality guard, each
                // assignment notifies.
                if (this.maxSamples < BucketsToDisplay)
                {
                    this.maxSamples = BucketsToDisplay;
                }

                RaisePropertyChanged(nameof(this.MaxSamples));
            }
        }

        /// <summary>
        /// Gets or sets the maximum seconds.
        /// </summary>
        /// <value>
        /// The maximum seconds.
        /// </value>
        public int MaxSeconds
        {
            get
            {
                return this.maxSeconds;
            }

            set
            {
                this.maxSeconds = value;
                // Zero or negative values become 1, so -5 gives 1. ComputeIntervalUpdateDirect
                // multiplies this by 1000, which makes the shortest time window 1000 ms.
                if (this.maxSeconds <= 0)
                {
                    this.maxSeconds = 1;
                }

                RaisePropertyChanged(nameof(this.MaxSeconds));
            }
        }

        /// <summary>
        /// Gets or sets the maximum record samples.
        /// </summary>
        /// <value>
        /// The maximum record samples.
        /// </value>
        public int MaxRecordSamples
        {
            get
            {
                return this.maxRecordSamples;
            }

            set
            {
                // No lower bound is applied here. StartLiveRecording and StartBurstMode pass the
                // backing field straight to StartRecord.
                if (this.maxRecordSamples == value)
                {
                    return;
                }

                this.maxRecordSamples = value;
                RaisePropertyChanged(nameof(this.MaxRecordSamples));
            }
        }

        /// <summary>
        /// Gets or sets the maximum record seconds.
        /// </summary>
        /// <value>
        /// The maximum record seconds.
        /// </value>
        public int MaxRecordSeconds
        {
            get
            {
                return this.maxRecordSeconds;
            }

            set
            {
                this.maxRecordSeconds = value;
                // Zero or negative values become 1. The SelectedSampleRate setter may also cap
                // this value at 120 when 100 ksps and time-limited recording are selected
                // together.
                if (this.maxRecordSeconds <= 0)
                {
                    this.maxRecordSeconds = 1;
                }

                RaisePropertyChanged(nameof(this.MaxRecordSeconds));
            }
        }

        /// <summary>
        /// Gets or sets the maximum seconds limit.
        /// </summary>
        /// <value>
        /// The maximum seconds limit.
        /// </value>
        public int MaxSecondsLimit
        {
            get
            {
                return this.maxSecondsLimit;
            }

            set
            {
                this.maxSecondsLimit = value;
                // Zero or negative values become 1. Within this class, only the SelectedSampleRate
                // setter assigns it, choosing between 120 and 1000.
                if (this.maxSecondsLimit <= 0)
                {
                    this.maxSecondsLimit = 1;
                }

                RaisePropertyChanged(nameof(this.MaxSecondsLimit));
            }
        }

        /// <summary>
        /// Gets or sets the y axis title.
        /// </summary>
        /// <value>
        /// The y axis title.
        /// </value>
        public string YAxisTitle
        {
            get { return this.yAxisTitle; }
            set
            {
                if (this.yAxisTitle == value)
                {
                    return;
                }

                this.yAxisTitle = value;
                RaisePropertyChanged(nameof(this.YAxisTitle));
            }
        }

        /// <summary>
        /// Gets or sets the x axis title.
        /// </summary>
        /// <value>
        /// The x axis title.
        /// </value>
        public string XAxisTitle
        {
            get { return this.xAxisTitle; }
            set
            {
                if (this.xAxisTitle == value)
                {
                    return;
                }

                this.xAxisTitle = value;
                RaisePropertyChanged(nameof(this.XAxisTitle));
            }
        }

        /// <summary>
        /// The is pyro sensor.
        /// </summary>
        private bool isPyroSensor;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is pyro sensor.
        /// </summary>
        /// <value>
        /// A value indicating whether this instance is pyro sensor.
        /// </value>
        public bool IsPyroSensor
        {
            // Changes how the scalar statistics treat readings. Zeros are skipped for the minimum,
            // NaN and infinity do not replace the displayed extremes, and each chart point is
            // bracketed by zero-valued points. LoadDataBetweenTwoTimeStamps also pins MinimumScope
            // to 0 when all values are positive.
            get
            {
                return this.isPyroSensor;
            }

            set
            {
                if (this.isPyroSensor == value)
                {
                    return;
                }

                this.isPyroSensor = value;
                RaisePropertyChanged(nameof(this.IsPyroSensor));
            }
        }

        /// <summary>
        /// Gets or sets the measurement pos x.
        /// </summary>
        /// <value>
        /// The measurement pos x.
        /// </value>
        public string MeasurementPosX
        {
            get { return this.measurementPosX; }
            set
            {
                this.measurementPosX = value;
                RaisePropertyChanged(nameof(this.MeasurementPosX));
            }
        }

        /// <summary>
        /// Gets or sets the measurement pos y.
        /// </summary>
        /// <value>
        /// The measurement pos y.
        /// </value>
        public string MeasurementPosY
        {
            get { return this.measurementPosY; }
            set
            {
                this.measurementPosY = value;
                RaisePropertyChanged(nameof(this.MeasurementPosY));
            }
        }

        /// <summary>
        /// Gets or sets the position unit.
        /// </summary>
        /// <value>
        /// The position unit.
        /// </value>
        public string PosUnit
        {
            get
            {
                return this.posUnit;
            }

            set
            {
                if (this.posUnit == value)
                {
                    return;
                }

                this.posUnit = value;
                RaisePropertyChanged(nameof(this.PosUnit));
            }
        }

        /// <summary>
        /// Gets or sets the real minimum posy scope.
        /// </summary>
        /// <value>
        /// The real minimum posy scope.
        /// </value>
        public double RealMinimumPoseScope { get; set; }

        /// <summary>
        /// The minimum position scope
        /// </summary>
        private double minimumPosScope;

        /// <summary>
        /// The internal minimum position scope
        /// </summary>
        private double internMinimumPosScope;

        /// <summary>
        /// Gets or sets the minimum position posScope.
        /// </summary>
        /// <value>
        /// The minimum position posScope.
        /// </value>
        public double MinimumPosScope
        {
            // Bound copy of internMinimumPosScope. ComputeStatisticsPosData computes the symmetric
            // scale on the calling thread and copies it here through Common.FireActionOnUI.
            // LoadDataBetweenTwoTimeStamps replaces a leftover double.MaxValue with -1.
            get
            {
                return this.minimumPosScope;
            }

            set
            {
                if (this.minimumPosScope == value)
                {
                    return;
                }

                this.minimumPosScope = value;
                RaisePropertyChanged(nameof(this.MinimumPosScope));
            }
        }

        /// <summary>
        /// Gets or sets the real maximum posy scope.
        /// </summary>
        /// <value>
        /// The real maximum posy scope.
        /// </value>
        public double RealMaximumPoseScope { get; set; }

        /// <summary>
        /// The maximum position scope
        /// </summary>
        private double maximumPosScope;

        /// <summary>
        /// The internal maximum position scope
        /// </summary>
        private double internMaximumPosScope;

        /// <summary>
        /// Gets or sets the maximum post scope.
        /// </summary>
        /// <value>
        /// The maximum post scope.
        /// </value>
        public double MaximumPosScope
        {
            get
            {
                return this.maximumPosScope;
            }

            set
            {
                if (this.maximumPosScope == value)
                {
                    return;
                }

                this.maximumPosScope = value;
                RaisePropertyChanged(nameof(this.MaximumPosScope));
            }
        }

        /// <summary>
        /// Gets or sets the maximum post statistics.
        /// </summary>
        /// <value>
        /// The maximum post statistics.
        /// </value>
        public double MaxPosStatistics { get; set; }

        /// <summary>
        /// Gets or sets the minimum x axis.
        /// </summary>
        /// <value>
        /// The minimum x axis.
        /// </value>
        public double MinXAxis { get; set; }

        /// <summary>
        /// Gets or sets the maximum x axis.
        /// </summary>
        /// <value>
        /// The maximum x axis.
        /// </value>
        public double MaxXAxis { get; set; }

        /// <summary>
        /// The minimum x axis display
        /// </summary>
        private double minXAxisDisplay;

        /// <summary>
        /// The maximum x axis display
        /// </summary>
        private double maxXAxisDisplay = 1;

        /// <summary>
        /// Gets or sets the minimum x axis display.
        /// </summary>
        /// <value>
        /// The minimum x axis display.
        /// </value>
        public double MinXAxisDisplay
        {
            // The displayed start time. ComputeMinMaxMean floors MinXAxis and snaps results below
            // 1.5 to 0, so MinXAxis 1.2 shows as 0 and 7.8 shows as 7.
            // LoadDataBetweenTwoTimeStamps only floors it.
            get
            {
                return this.minXAxisDisplay;
            }

            set
            {
                if (this.minXAxisDisplay == value)
                {
                    return;
                }

                this.minXAxisDisplay = value;
                RaisePropertyChanged(nameof(this.MinXAxisDisplay));
            }
        }

        /// <summary>
        /// Gets or sets the maximum x axis display.
        /// </summary>
        /// <value>
        /// The maximum x axis display.
        /// </value>
        public double MaxXAxisDisplay
        {
            // Starts at 1. ComputeMinMaxMean and LoadDataBetweenTwoTimeStamps recompute it from
            // MaxXAxis using the same magnitude-dependent rounding.
            get
            {
                return this.maxXAxisDisplay;
            }

            set
            {
                if (this.maxXAxisDisplay == value)
                {
                    return;
                }

                this.maxXAxisDisplay = value;
                RaisePropertyChanged(nameof(this.MaxXAxisDisplay));
            }
        }

        /// <summary>
        /// The display frequency
        /// </summary>
        private string measFrequency = "0";

        /// <summary>
        /// Gets or sets the display frequency.
        /// </summary>
        /// <value>
        /// The display frequency.
        /// </value>
        public string MeasFrequency
        {
            get
            {
                return this.measFrequency;
            }

            set
            {
                if (this.measFrequency == value)
                {
                    return;
                }

                this.measFrequency = value;
                RaisePropertyChanged(nameof(this.MeasFrequency));
            }
        }

        /// <summary>
        /// The range converted
        /// </summary>
        private string rangeConverted = string.Empty;

        /// <summary>
        /// Gets or sets the range converted.
        /// </summary>
        /// <value>
        /// The range converted.
        /// </value>
        public string RangeConverted
        {
            get
            {
                return this.rangeConverted;
            }

            set
            {
                if (this.rangeConverted == value)
                {
                    return;
                }

                this.rangeConverted = value;
                RaisePropertyChanged(nameof(this.RangeConverted));
            }
        }

        #endregion

        #region "Toolbar Properties"

        /// <summary>
        /// The is chart tool bar open
        /// </summary>
        private bool isChartToolBarOpen = true;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is chart tool bar open.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is chart tool bar open; otherwise, <c>false</c>.
        /// </value>
        public bool IsChartToolBarOpen
        {
            // Kept across sessions. CloseAppMethod copies the field into settings before
            // SaveSettings is published, and ApplyNewSettings restores it.
            get
            {
                return this.isChartToolBarOpen;
            }

            set
            {
                if (this.isChartToolBarOpen == value)
                {
                    return;
                }

                this.isChartToolBarOpen = value;
                RaisePropertyChanged(nameof(this.IsChartToolBarOpen));
            }
        }

        /// <summary>
        /// Gets the possible delimiters.
        /// </summary>
        /// <value>
        /// The possible delimiters.
        /// </value>
        public ObservableCollection<StringKeyValue> PossibleDelimiters { get; } = new ObservableCollection<StringKeyValue>();

        /// <summary>
        /// Gets the decimal separators.
        /// </summary>
        /// <value>
        /// The decimal separators.
        /// </value>
        public ObservableCollection<StringKeyValue> DecimalSeparators { get; } = new ObservableCollection<StringKeyValue>();

        /// <summary>
        /// The display sample rate
        /// </summary>
        private string displaySampleRate = string.Empty;

        /// <summary>
        /// Gets or sets the actual sample rate.
        /// </summary>
        /// <value>
        /// The actual sample rate.
        /// </value>
        public string DisplaySampleRate
        {
            get
            {
                return this.displaySampleRate;
            }

            set
            {
                if (this.displaySampleRate == value)
                {
                    return;
                }

                this.displaySampleRate = value;
                RaisePropertyChanged(nameof(this.DisplaySampleRate));
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the real scrollbar width.
        /// </summary>
        /// <value>
        /// The real scrollbar width.
        /// </value>
        public double RealScrollbarWidth { get; set; } = 1.0;

        /// <summary>
        /// Gets or sets the maximal compress rate.
        /// </summary>
        public int MaximalCompressRate { get; set; } = 1;

        /// <summary>
        /// Occurs when [record load ready].
        /// </summary>
        public event EventHandler RecordLoadReady;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticsScopeManager"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="logger">The logger.</param>
        public StatisticsScopeManager(IEventAggregator eventAggregator, IMessenger logger)
            : base(eventAggregator)
        {
            // The base class receives the same aggregator. This field is what CloseAppMethod,
            // ComputeIntervalUpdateDirect, UpdateSettings and SendNewCSVFormat publish through.
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            // The queue must exist before DataLoader is built because the loader is given this
            // same instance. Whatever either side enqueues is run by the one worker thread in
            // UpdateWorkerThread, in enqueue order.
            this.actionQueueSSM = new ConcurrentQueue<Action>();
            this.DataLoader = new StatisticsScopeDataLoader(this.actionQueueSSM, logger);
            this.CompressedData = new ObservableCollectionFast<Tuple<double, double>>();
            this.CompressedDataPos = new ObservableCollectionFast<Tuple<double, double, float, float>>();
            this.LastMeasurements = new List<Tuple<DateTime, double>>();
            this.LastMeasAndPositions = new List<Tuple<DateTime, double, float, float>>();
            // Three separate histograms. HistogramCalculator holds the power readings, and
            // HistogramPosX and HistogramPosY hold the coordinates that ComputeHistograms sorts
            // into symmetric buckets.
            this.HistogramCalculator = new Histogram();
            this.HistogramPosX = new Histogram();
            this.HistogramPosY = new Histogram();
            this.HistogramPosLimits = new List<Tuple<double, double>>();

            this.settings = new StatisticsScopeSettings();
            // The string is the type's full name, a comma and the short assembly name, built from
            // reflection so it follows the type if it is renamed or moved.
            this.settings.FullClassNameWithDll = typeof(StatisticsScopeSettings).ToString() + "," + typeof(StatisticsScopeSettings).Assembly.GetName().Name;
            this.settings.UniqueIdentifier = "None";

            // Any localization culture other than de-DE falls back to en-US, so fr-FR also gives
            // en-US. InstancePropertyChanged repeats this choice on the worker thread when the
            // localization changes.
            this.actualCulture = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ? new CultureInfo("de-DE", false) : new CultureInfo("en-US", false);

            // The keys 'CSV' and 'Tab' are what ColumnSeparator.Key holds, what CloseAppMethod
            // stores and what ApplyNewSettings and UpdateChangeCSVFormatInfo match against.
            this.PossibleDelimiters.Add(new StringKeyValue() { Key = "CSV", USValue = "CSV", CustomValue = LocalizationProvider.GetLocalizedValue("CSV") });
            this.PossibleDelimiters.Add(new StringKeyValue() { Key = "Tab", USValue = "Tab", CustomValue = LocalizationProvider.GetLocalizedValue("Tab") });
            // The decimal separator keys are the characters themselves. Index 0 is comma and index
            // 1 is point, and several fallbacks in this class rely on that order.
            this.DecimalSeparators.Add(new StringKeyValue() { Key = ",", USValue = "Comma", CustomValue = LocalizationProvider.GetLocalizedValue("Comma") });
            this.DecimalSeparators.Add(new StringKeyValue() { Key = ".", USValue = "Point", CustomValue = LocalizationProvider.GetLocalizedValue("Point") });
            ColumnSeparator = this.PossibleDelimiters[0];
            // The default comes from the installed OS UI culture's number format, not from the
            // localization culture. A system whose installed culture uses a comma therefore starts
            // with comma even when the UI language differs.
            DecimalSeparator = CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",") ? this.DecimalSeparators[0] : this.DecimalSeparators[1];

            // The ?. operator skips a subscription if GetEvent returns null. DeviceChange events
            // reach DeviceChangeMethod, not the virtual DeviceChange method.
            eventAggregator.GetEvent<DeviceChange>()?.Subscribe(DeviceChangeMethod);
            eventAggregator.GetEvent<SensorChanged>()?.Subscribe(SensorChangeMethod);
            eventAggregator.GetEvent<DeviceCustomNameColorChanged>()?.Subscribe(DeviceCustomNameColorChangeMethod);
            eventAggregator.GetEvent<UpdateSettings>()?.Subscribe(UpdateManagerSettings);
            eventAggregator.GetEvent<ChangeCSVFormatInfo>()?.Subscribe(UpdateChangeCSVFormatInfo);
            // Data logging start and stop only toggle LoggingStarted.
            eventAggregator.GetEvent<StartDataLoggingEvent>()?.Subscribe(StartDataLogging);
            eventAggregator.GetEvent<StopDataLoggingEvent>()?.Subscribe(StopDataLogging);
            // CloseApplication reaches CloseAppMethod, which stops the worker loop and publishes
            // the settings.
            eventAggregator.GetEvent<CloseApplication>()?.Subscribe(CloseAppMethod);

            this.isPyroSensor = false;
            CollectForScope = true;
            ResetSource = false;
            // Stop type 1 means samples for both the live and the record limits, which matches
            // collectOnSamples being set to true below. The property setters notify, while the
            // field writes that follow do not.
            SelectedStopAcquisitioType = 1;
            SelectedRecordStopAcquisitioType = 1;
            // Seeds the collected limits from the field defaults: 100 samples, and 10 s as 10000
            // ms. ComputeIntervalUpdate then sees no change until MaxSamples or MaxSeconds differ
            // from these values.
            this.samplesToCollect = this.maxSamples;
            this.milisecondsToCollect = this.maxSeconds * 1000;
            this.collectOnSamples = true;
            // When an Application with a dispatcher exists, the clear is queued and waits until
            // StartBackgroundCommunication starts the worker. Without one, it runs immediately on
            // this thread.
            ClearResources();

            // Published after every subscription above is in place, so a reply through
            // UpdateSettings is handled by UpdateManagerSettings.
            eventAggregator.GetEvent<UpdateSettingRequest>().Publish(this.settings);
            // The handler relabels the decimal separator entries and queues a culture update
            // whenever a localization property changes.
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;
        }

        #region "Data collection and computing"

        /// <summary>
        /// Starts the background communication.
        /// </summary>
        public void StartBackgroundCommunication()
        {
            // Returns when the worker loop is already running. The loop sets run itself, and
            // CloseAppMethod or Run = false clears it.
            if (this.run)
            {
                return;
            }

            // The thread is not marked as a background thread, so it keeps the process alive until
            // run is cleared and the loop exits.
            Thread workerThread = new Thread(UpdateWorkerThread);
            workerThread.Start();
        }

        /// <summary>
        /// Updateds the worker thread.
        /// </summary>
        private void UpdateWorkerThread()
        {
            // Measures each pass so that the loop can pace itself to about 125 ms per iteration.
            Stopwatch stopWatch = new Stopwatch();
            // Set on the worker itself. The loop below keeps going until another thread or a
            // queued action clears it.
            this.run = true;

            stopWatch.Start();

            while (this.run)
            {
                try
                {
                    // Every queued action runs before the tick, so settings, view selections,
                    // record loads and clears requested from other threads are applied between
                    // computations, never during one.
                    if (this.actionQueueSSM.Count > 0)
                    {
                        while (this.actionQueueSSM.Count > 0)
                        {
                            try
                            {
                                // A failed dequeue or a null action is skipped. The inner while
                                // keeps going until Count reports the queue empty.
                                if (this.actionQueueSSM.TryDequeue(out Action action) && action != null)
                                {
                                    action();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Each action's exception is logged separately, so one failing
                                // action does not keep the rest of the queue from running.
                                this.logger.SaveOnLogfile(ex.ToString());
                            }
                        }

                        // A 30 ms pause after a non-empty drain. It counts toward the pass time
                        // measured below, so it shortens the later sleep.
                        Thread.Sleep(30);
                    }

                    // Rechecked after the drain so that a stop requested in the meantime skips the
                    // tick.
                    if (!this.run)
                    {
                        break;
                    }

                    // After a null sensor has been reported and until the next device change, the
                    // tick is skipped while queued actions keep running.
                    if (!this.isSensorChanging)
                    {
                        // Virtual and empty in this class, so the periodic work of each pass comes
                        // from an override.
                        DispatcherTimerTick();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the tick or the drain are logged, and the loop continues
                    // with its next pass.
                    this.logger.SaveOnLogfile(ex.ToString());
                }

                // A pass that took 40 ms sleeps 85 ms. One that took 118 ms would have to wait
                // only 7 ms, which is not above the 10 ms threshold, so it does not sleep at all.
                double milliseconds = stopWatch.Elapsed.TotalMilliseconds;
                double waitms = 125 - milliseconds;
                if (waitms > 10)
                {
                    Thread.Sleep((int)waitms);
                }

                // Restarted after the sleep, so the sleep is not counted in the next pass's
                // elapsed time.
                stopWatch.Restart();
            }
        }

        /// <summary>
        /// The is sensor changing
        /// </summary>
        protected bool isSensorChanging;

        /// <summary>
        /// The last seconds
        /// </summary>
        protected double lastSeconds;

        /// <summary>
        /// The first seconds
        /// </summary>
        protected double firstSeconds = double.NaN;

        /// <summary>
        /// The first time maximum zoom out
        /// </summary>
        protected double firstTimeMaxZoomOut = double.NaN;

        /// <summary>
        /// The last time maximum zoom out
        /// </summary>
        protected double lastTimeMaxZoomOut = double.NaN;

        /// <summary>
        /// The pan left counter
        /// </summary>
        protected int panLeftCounter = 0;

        /// <summary>
        /// The pan right counter
        /// </summary>
        protected int panRightCounter = 0;

        /// <summary>
        /// The maximal points read
        /// </summary>
        protected int maximalPointsRead = 0;

        /// <summary>
        /// Dispatchers timer tick.
        /// </summary>
        protected virtual void DispatcherTimerTick()
        {
        }

        /// <summary>
        /// Gets or sets the factor from unit prefix.
        /// </summary>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="sensorMaxValue">The sensor maximum value.</param>
        /// <returns></returns>
        public double GetFactorFromUnitPrefix(double maxValue, string measurementUnit, double sensorMaxValue)
        {
            // The larger of the data maximum and the sensor maximum chooses the prefix. When the
            // two are equal, the sensor maximum is used.
            if (maxValue > sensorMaxValue)
            {
                UnitPrefix = MathRanges.ComputeMeasurementUnitPrefix(maxValue, measurementUnit);
            }
            else
            {
                UnitPrefix = MathRanges.ComputeMeasurementUnitPrefix(sensorMaxValue, measurementUnit);
            }

            // Returns the factor for the prefix just stored. Setting UnitPrefix has already
            // notified its bindings.
            return MathRanges.GetFactorFromPrefix(UnitPrefix);
        }

        #endregion

        /// <summary>
        /// Computes the minimum maximum mean.
        /// </summary>
        /// <param name="tempMeasurements">The temporary measurements.</param>
        public void ComputeMinMaxMean(List<Tuple<DateTime, double>> tempMeasurements, bool update = false)
        {
            // Starts at the opposite extremes so the first finite reading replaces both. If no
            // finite reading arrives they stay double.MaxValue and double.MinValue, and the
            // histogram methods test for double.MinValue to detect that case.
            double minimum = double.MaxValue;
            double maximum = double.MinValue;
            double sum = 0.0d;
            int counter = 0;

            double lastValidValue = double.NaN;
            this.NonNanValueCounter = 0;

            // Collects the readings of the current group while down-sampling. Each full group is
            // reduced to one minimum point and one maximum point, then the list is cleared.
            List<Tuple<float, double>> tempData = new List<Tuple<float, double>>();

            // An empty list leaves every field, CompressedData, IsBusy and EnableChart untouched.
            // Only NonNanValueCounter, zeroed just above, changes.
            if (tempMeasurements.Count > 0)
            {
                bool nanContaind = false;
                bool infPosContaind = false;
                bool infNegContaind = false;
                // nonNanCounter counts the emitted groups of neededPoints readings, whatever their
                // values. hasToAdd is the number of such larger groups, and neededPoints their
                // size.
                int nonNanCounter = 0;
                int neededPoints = 0;
                int compressRate = 0;
                int hasToAdd = 0;

                // Only a refresh (update true) with the graph view selected rebuilds the chart
                // series. Otherwise the method computes statistics only and leaves CompressedData
                // as it was.
                if (update && isGraphViewSelected)
                {
                    firstSeconds = double.NaN;
                    this.CompressedData.ClearWithoutNotify();
                    maximalPointsRead = tempMeasurements.Count;
                    // Picks a group size so that about 5000 groups result. For example, 23,000
                    // readings give compressRate 4 and hasToAdd 3000. The first 3000 groups take 5
                    // readings (15,000), and the remaining 8000 form 2000 groups of 4, which is
                    // exactly 5000 groups, with MaximalCompressRate 5.
                    compressRate = maximalPointsRead / 5000;

                    if (compressRate >= 1)
                    {
                        hasToAdd = (maximalPointsRead - (5000 * compressRate));
                        MaximalCompressRate = compressRate;
                        if (hasToAdd > 0)
                        {
                            neededPoints = compressRate + 1;
                            MaximalCompressRate = neededPoints;
                        }
                    }
                    else
                    {
                        // Below 5000 readings every reading is kept, and MaximalCompressRate
                        // reports 1.
                        compressRate = 1;
                        MaximalCompressRate = compressRate;
                    }
                }

                // X values are seconds since the first reading in the list, so chart times start
                // at 0 and are independent of the wall clock.
                DateTime time1 = tempMeasurements[0].Item1;
                int tempMeasuresCount = tempMeasurements.Count;
                bool needcompressedData = false;
                // Above 10,000 readings the chart gets min/max pairs. At 10,000 or fewer, every
                // reading is plotted individually, even when compressRate came out as 1 or 2.
                if (tempMeasuresCount > 10000)
                {
                    needcompressedData = true;
                }

                this.firstTimeMaxZoomOut = double.NaN;
                foreach (Tuple<DateTime, double> tempMeasure in tempMeasurements)
                {
                    // Only finite readings feed the minimum, maximum, sum and counters. NaN and
                    // each sign of infinity only set their flag, which later decides the displayed
                    // extremes.
                    if (!double.IsNaN(tempMeasure.Item2) && !double.IsInfinity(tempMeasure.Item2))
                    {
                        if (isPyroSensor)
                        {
                            // For pyro sensors a reading of exactly 0 is skipped for the minimum
                            // but still counts toward the maximum, the sum and the mean.
                            if (minimum >= tempMeasure.Item2 && tempMeasure.Item2 != 0.0)
                            {
                                minimum = tempMeasure.Item2;
                            }
                        }
                        else
                        {
                            if (minimum >= tempMeasure.Item2)
                            {
                                minimum = tempMeasure.Item2;
                            }
                        }

                        if (maximum < tempMeasure.Item2)
                        {
                            maximum = tempMeasure.Item2;
                        }

                        sum = sum + tempMeasure.Item2;
                        counter++;
                        this.NonNanValueCounter++;
                        // Overwritten by each finite reading, so after the loop it holds the last
                        // one. It is then stored as pyroLastValidValue.
                        lastValidValue = tempMeasure.Item2;
                    }
                    else if (double.IsNaN(tempMeasure.Item2))
                    {
                        nanContaind = true;
                    }
                    else if (double.IsPositiveInfinity(tempMeasure.Item2))
                    {
                        infPosContaind = true;
                    }
                    else if (double.IsNegativeInfinity(tempMeasure.Item2))
                    {
                        infNegContaind = true;
                    }

                    //Fill compressed data list
                    if (update && isGraphViewSelected)
                    {
                        // The elapsed time of the current reading. When the loop ends,
                        // firstSeconds holds the first reading's time (0) and lastSeconds the last
                        // processed one. The zoom, pan and range conversions use these two values
                        // as the data bounds.
                        this.lastSeconds = (tempMeasure.Item1 - time1).TotalSeconds;
                        if (double.IsNaN(firstSeconds))
                        {
                            firstSeconds = lastSeconds;
                        }

                        if (needcompressedData)
                        {
                            double localMin = double.MaxValue;
                            double localMax = double.MinValue;
                            // The first hasToAdd groups take neededPoints readings, one more than
                            // compressRate. This absorbs the remainder of the division by 5000, so
                            // the readings split into whole groups with nothing left over.
                            if (hasToAdd > 0 && nonNanCounter < hasToAdd)
                            {
                                tempData.Add(new Tuple<float, double>((float)(tempMeasure.Item1 - time1).TotalSeconds, tempMeasure.Item2));
                                if (tempData.Count == neededPoints)
                                {
                                    float x1;
                                    float x2;
                                    // GetDataPoints reduces the group to two times and two values,
                                    // which are stored as (x1, localMin) and (x2, localMax).
                                    // Infinite results are turned into NaN below so that they do
                                    // not stretch the chart.
                                    BaseGraphRecordLoader.GetDataPoints(tempData, out x1, out x2, out localMin, out localMax);
                                    if (double.IsInfinity(localMin))
                                    {
                                        localMin = double.NaN;
                                    }

                                    if (double.IsInfinity(localMax))
                                    {
                                        localMax = double.NaN;
                                    }

                                    // firstTimeMaxZoomOut keeps the first emitted X and
                                    // lastTimeMaxZoomOut the latest one. Together they are the
                                    // full-range bounds for MinXAxis, MaxXAxis and the pan limits.
                                    if (double.IsNaN(firstTimeMaxZoomOut))
                                    {
                                        firstTimeMaxZoomOut = x1;
                                    }

                                    lastTimeMaxZoomOut = x2;

                                    // For pyro sensors each value is placed between zero-valued
                                    // points 0.0000001 s before and after it, so a line drawn
                                    // through the series returns to zero around every value. A
                                    // group therefore adds six points instead of two.
                                    if (isPyroSensor)
                                    {
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x1 - 0.0000001, 0));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x1, localMin));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x1 + 0.0000001, 0));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x2 - 0.0000001, 0));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x2, localMax));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x2 + 0.0000001, 0));
                                    }
                                    else
                                    {
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x1, localMin));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x2, localMax));
                                    }

                                    tempData.Clear();
                                    // Counts the larger groups. Once hasToAdd of them are done,
                                    // later readings go to the compressRate branch.
                                    nonNanCounter++;
                                }
                            }
                            else if (compressRate > 1)
                            {
                                // The remaining readings are grouped by compressRate. The
                                // arithmetic at the top makes them divide evenly, so a partial
                                // group is left only when the loop stops early.
                                tempData.Add(new Tuple<float, double>((float)(tempMeasure.Item1 - time1).TotalSeconds, tempMeasure.Item2));
                                if (tempData.Count == compressRate)
                                {
                                    float x1;
                                    float x2;
                                    BaseGraphRecordLoader.GetDataPoints(tempData, out x1, out x2, out localMin, out localMax);
                                    if (double.IsInfinity(localMin))
                                    {
                                        localMin = double.NaN;
                                    }

                                    if (double.IsInfinity(localMax))
                                    {
                                        localMax = double.NaN;
                                    }

                                    if (double.IsNaN(firstTimeMaxZoomOut))
                                    {
                                        firstTimeMaxZoomOut = x1;
                                    }

                                    lastTimeMaxZoomOut = x2;

                                    if (isPyroSensor)
                                    {
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x1 - 0.0000001, 0));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x1, localMin));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x1 + 0.0001, 0));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x2 - 0.0000001, 0));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x2, localMax));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x2 + 0.0000001, 0));
                                    }
                                    else
                                    {
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x1, localMin));
                                        this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x2, localMax));
                                    }

                                    tempData.Clear();
                                }
                            }
                            else
                            {
                                localMin = tempMeasure.Item2;
                                if (double.IsInfinity(localMin))
                                {
                                    localMin = double.NaN;
                                }

                                double x3 = (tempMeasure.Item1 - time1).TotalSeconds;

                                if (double.IsNaN(firstTimeMaxZoomOut))
                                {
                                    firstTimeMaxZoomOut = x3;
                                }

                                lastTimeMaxZoomOut = x3;

                                if (isPyroSensor)
                                {
                                    this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x3 - 0.0000001, 0));
                                    this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x3, localMin));
                                    this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x3 + 0.0000001, 0));
                                }
                                else
                                {
                                    this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x3, localMin));
                                }
                            }
                        }
                        else
                        {
                            // With 10,000 readings or fewer, each reading is plotted as it is.
                            // Infinity is turned into NaN, and NaN readings stay as NaN points.
                            double tempV = tempMeasure.Item2;
                            if (double.IsInfinity(tempV))
                            {
                                tempV = double.NaN;
                            }

                            double x3 = (tempMeasure.Item1 - time1).TotalSeconds;

                            if (double.IsNaN(firstTimeMaxZoomOut))
                            {
                                firstTimeMaxZoomOut = x3;
                            }

                            lastTimeMaxZoomOut = x3;

                            if (isPyroSensor)
                            {
                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x3 - 0.0000001, 0));
                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x3, tempV));
                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x3 + 0.0000001, 0));
                            }
                            else
                            {
                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(x3, tempV));
                            }
                        }
                    }

                    // Stops early when the source reports itself disconnected. The statistics
                    // below are then computed from the readings seen up to that point.
                    if (this.Source != null && !(this.Source as IBaseDevice).IsConnected())
                    {
                        break;
                    }
                }

                // The fields are written directly, so Minimum, Maximum, Mean and the on-display
                // properties raise no notification here.
                this.minimum = minimum;
                this.maximum = maximum;
                this.pyroLastValidValue = lastValidValue;

                // With no finite reading the mean is NaN, as it is for a list containing only NaN
                // or infinite readings.
                if (counter > 0)
                {
                    this.mean = sum / counter;
                }
                else
                {
                    this.mean = double.NaN;
                }

                // Pyro displays show the plain extremes. Otherwise any NaN reading blanks both
                // ends, and infinities override the matching end. For example, readings 1, 2 and
                // positive infinity show 1 and positive infinity.
                if (IsPyroSensor)
                {
                    minimumOnDisplay = this.minimum;
                    maximumOnDisplay = this.maximum;
                }
                else
                {
                    minimumOnDisplay = nanContaind ? double.NaN : this.minimum;
                    maximumOnDisplay = nanContaind ? double.NaN : this.maximum;

                    if (infNegContaind)
                    {
                        minimumOnDisplay = double.NegativeInfinity;
                    }

                    if (infPosContaind)
                    {
                        maximumOnDisplay = double.PositiveInfinity;
                    }
                }

                // Publishes the rebuilt series. MinXAxis and MaxXAxis take the first and last
                // emitted times, and DataMaxZoomOut marks that the whole data set is on screen.
                if (update && isGraphViewSelected)
                {
                    maximalPointsRead = tempMeasurements.Count;
                    this.MinXAxis = firstTimeMaxZoomOut;
                    this.MaxXAxis = lastTimeMaxZoomOut;
                    this.DataMaxZoomOut = true;
                    Common.FireActionOnUI(
                        () =>
                        {
                            // MinXAxis 1.2 floors to 1, which is then snapped to 0. MinXAxis 7.8
                            // gives 7.
                            this.MinXAxisDisplay = System.Math.Floor(this.MinXAxis);
                            if (this.MinXAxisDisplay < 1.5)
                            {
                                this.MinXAxisDisplay = 0;
                            }

                            // MaxXAxis is rounded by magnitude. Up to 0.001 it rounds up in steps
                            // of 0.0001, so 0.00042 gives 0.0005. Below 1 it rounds up in steps of
                            // 0.001, so 0.4567 gives 0.457. Whole numbers stay as they are.
                            // Otherwise a fraction built from the tenths of the overshoot is
                            // added, so 12.05 gives 12.11.
                            double lastValue = System.Math.Floor(this.MaxXAxis);
                            if (this.MaxXAxis <= 0.001)
                            {
                                lastValue = this.MaxXAxis * 10000.0;
                                lastValue = System.Math.Ceiling(lastValue) / 10000.0;
                            }
                            else if (this.MaxXAxis < 1.0)
                            {
                                lastValue = this.MaxXAxis * 1000.0;
                                lastValue = System.Math.Ceiling(lastValue) / 1000.0;
                            }
                            else if (this.MaxXAxis > lastValue)
                            {
                                double v1 = (this.MaxXAxis - lastValue) * 1000.0;
                                double val = System.Math.Floor(v1 / 100) * 100;
                                if (val == 0.0)
                                {
                                    val = 100;
                                    v1 = (val + 10) / 1000.0;
                                }
                                else
                                {
                                    if (v1 >= val)
                                    {
                                        v1 = (val + 10) / 1000.0;
                                    }
                                }

                                lastValue = lastValue + v1;
                            }

                            this.MaxXAxisDisplay = lastValue;
                            // CompressedData was filled with AddItemWithOutNotifiy. This single
                            // NotifiyChange, sent after the axis limits are set, refreshes the
                            // chart once.
                            this.CompressedData.NotifiyChange();
                            // The busy flag is cleared and the chart is enabled only after the
                            // series and its axes are published.
                            IsBusy = false;
                            EnableChart = true;
                        });
                }
            }
        }

        /// <summary>
        /// Computes the minimum maximum mean.
        /// </summary>
        /// <param name="tempMeasurements">The temporary measurements.</param>
        public void ComputeMinMaxMean(List<Tuple<DateTime, double, float, float>> tempMeasurements, bool update = false)
        {
            // Computes the same statistics as the scalar overload, but for readings of (time,
            // power, x, y). It also tracks the smallest and largest coordinate across both x and
            // y, which ComputeStatisticsPosData then turns into the position scale.
            double minimum = double.MaxValue;
            double maximum = double.MinValue;
            double sum = 0;
            int counter = 0;
            double minimumX = double.MaxValue;
            double maximumX = double.MinValue;

            List<Tuple<float, double, float, float>> tempData = new List<Tuple<float, double, float, float>>();

            if (tempMeasurements.Count > 0)
            {
                bool nanContaind = false;
                bool infPosContaind = false;
                bool infNegContaind = false;
                int nonNanCounter = 0;
                int neededPoints = 0;
                int compressRate = 0;
                int hasToAdd = 0;

                if (update && isGraphViewSelected)
                {
                    firstSeconds = double.NaN;
                    this.CompressedDataPos.ClearWithoutNotify();
                    maximalPointsRead = tempMeasurements.Count;
                    compressRate = maximalPointsRead / 5000;

                    if (compressRate >= 1)
                    {
                        hasToAdd = (maximalPointsRead - (5000 * compressRate));
                        MaximalCompressRate = compressRate;
                        if (hasToAdd > 0)
                        {
                            neededPoints = compressRate + 1;
                            MaximalCompressRate = neededPoints;
                        }
                    }
                    else
                    {
                        compressRate = 1;
                        MaximalCompressRate = compressRate;
                    }
                }

                DateTime time1 = tempMeasurements[0].Item1;
                int tempMeasuresCount = tempMeasurements.Count;
                bool needcompressedData = false;
                if (tempMeasuresCount > 10000)
                {
                    needcompressedData = true;
                }

                this.firstTimeMaxZoomOut = double.NaN;
                foreach (Tuple<DateTime, double, float, float> tempMeasure in tempMeasurements)
                {
                    // There is no pyro case here. Zeros count toward the minimum, and
                    // NonNanValueCounter and pyroLastValidValue are not updated.
                    if (!double.IsNaN(tempMeasure.Item2) && !double.IsInfinity(tempMeasure.Item2))
                    {
                        if (minimum >= tempMeasure.Item2)
                        {
                            minimum = tempMeasure.Item2;
                        }

                        if (maximum < tempMeasure.Item2)
                        {
                            maximum = tempMeasure.Item2;
                        }

                        sum = sum + tempMeasure.Item2;
                        counter = counter + 1;
                    }
                    else if (double.IsNaN(tempMeasure.Item2))
                    {
                        nanContaind = true;
                    }
                    else if (double.IsPositiveInfinity(tempMeasure.Item2))
                    {
                        infPosContaind = true;
                    }
                    else if (double.IsNegativeInfinity(tempMeasure.Item2))
                    {
                        infNegContaind = true;
                    }

                    // Both coordinates feed a single range. For example, x in -0.2..0.4 and y in
                    // -0.7..0.1 give -0.7 and 0.4. NaN coordinates fail every comparison and are
                    // left out of it.
                    double v1 = tempMeasure.Item3;
                    double v2 = tempMeasure.Item4;
                    if (v1 < minimumX)
                    {
                        minimumX = v1;
                    }

                    if (v2 < minimumX)
                    {
                        minimumX = v2;
                    }

                    if (v1 > maximumX)
                    {
                        maximumX = v1;
                    }

                    if (v2 > maximumX)
                    {
                        maximumX = v2;
                    }

                    //Fill compressed data list
                    if (update && isGraphViewSelected)
                    {
                        this.lastSeconds = (tempMeasure.Item1 - time1).TotalSeconds;
                        if (double.IsNaN(firstSeconds))
                        {
                            firstSeconds = lastSeconds;
                        }

                        if (needcompressedData)
                        {
                            if (hasToAdd > 0 && nonNanCounter < hasToAdd)
                            {
                                tempData.Add(new Tuple<float, double, float, float>(
                                    (float)(tempMeasure.Item1 - time1).TotalSeconds, tempMeasure.Item2, tempMeasure.Item3, tempMeasure.Item4));
                                if (tempData.Count == neededPoints)
                                {
                                    float localMinX = 0, localMaxX = 0;
                                    double localMinLightpower, localMaxLightpower;
                                    float localMinXPos, localMinYPos, localMaxXPos, localMaxYPos;
                                    // GetPositionDataPoints returns two times, each with its power
                                    // and coordinates. A non-finite power also turns its
                                    // coordinates into NaN, so that chart point carries no
                                    // position.
                                    BaseGraphRecordLoader.GetPositionDataPoints(tempData, out localMinX, out localMaxX, out localMinLightpower, out localMaxLightpower,
                out localMinXPos, out localMinYPos, out localMaxXPos, out localMaxYPos);
                                    if (double.IsInfinity(localMinLightpower) || double.IsNaN(localMinLightpower))
                                    {
                                        localMinLightpower = double.NaN;
                                        localMinXPos = float.NaN;
                                        localMinYPos = float.NaN;
                                    }

                                    if (double.IsInfinity(localMaxLightpower) || double.IsNaN(localMinLightpower))
                                    {
                                        localMaxLightpower = double.NaN;
                                        localMaxXPos = float.NaN;
                                        localMaxYPos = float.NaN;
                                    }

                                    if (double.IsNaN(firstTimeMaxZoomOut))
                                    {
                                        firstTimeMaxZoomOut = localMinX;
                                    }

                                    lastTimeMaxZoomOut = localMaxX;
                                    // Each group adds a minimum entry and a maximum entry with
                                    // their coordinates. The position series gets no zero
                                    // bracketing for pyro sensors.
                                    this.CompressedDataPos.AddItemWithOutNotifiy(
                                        new Tuple<double, double, float, float>(localMinX, localMinLightpower, localMinXPos, localMinYPos));
                                    this.CompressedDataPos.AddItemWithOutNotifiy(
                                        new Tuple<double, double, float, float>(localMaxX, localMaxLightpower, localMaxXPos, localMaxYPos));
                                    tempData.Clear();
                                    nonNanCounter++;
                                }
                            }
                            else if (compressRate > 1)
                            {
                                tempData.Add(new Tuple<float, double, float, float>((float)(tempMeasure.Item1 - time1).TotalSeconds,
                                    tempMeasure.Item2, tempMeasure.Item3, tempMeasure.Item4));
                                if (tempData.Count == compressRate)
                                {
                                    float localMinX = 0, localMaxX = 0;
                                    double localMinLightpower, localMaxLightpower;
                                    float localMinXPos, localMinYPos, localMaxXPos, localMaxYPos;
                                    BaseGraphRecordLoader.GetPositionDataPoints(tempData, out localMinX, out localMaxX, out localMinLightpower, out localMaxLightpower,
out localMinXPos, out localMinYPos, out localMaxXPos, out localMaxYPos);
                                    if (double.IsInfinity(localMinLightpower) || double.IsNaN(localMinLightpower))
                                    {
                                        localMinLightpower = double.NaN;
                                        localMinXPos = float.NaN;
                                        localMinYPos = float.NaN;
                                    }

                                    if (double.IsInfinity(localMaxLightpower) || double.IsNaN(localMinLightpower))
                                    {
                                        localMaxLightpower = double.NaN;
                                        localMaxXPos = float.NaN;
                                        localMaxYPos = float.NaN;
                                    }

                                    if (double.IsNaN(firstTimeMaxZoomOut))
                                    {
                                        firstTimeMaxZoomOut = localMinX;
                                    }

                                    lastTimeMaxZoomOut = localMaxX;
                                    this.CompressedDataPos.AddItemWithOutNotifiy(
                                        new Tuple<double, double, float, float>(localMinX, localMinLightpower, localMinXPos, localMinYPos));
                                    this.CompressedDataPos.AddItemWithOutNotifiy(
                                        new Tuple<double, double, float, float>(localMaxX, localMaxLightpower, localMaxXPos, localMaxYPos));
                                    tempData.Clear();
                                }
                            }
                            else
                            {
                                double localMinLightpower = tempMeasure.Item2;
                                float localMinXPos = tempMeasure.Item3;
                                float localMinYPos = tempMeasure.Item4;

                                if (double.IsInfinity(localMinLightpower) || double.IsNaN(localMinLightpower))
                                {
                                    localMinLightpower = double.NaN;
                                    localMinXPos = float.NaN;
                                    localMinYPos = float.NaN;
                                }

                                double localMinX = (tempMeasure.Item1 - time1).TotalSeconds;

                                if (double.IsNaN(firstTimeMaxZoomOut))
                                {
                                    firstTimeMaxZoomOut = localMinX;
                                }

                                lastTimeMaxZoomOut = localMinX;
                                this.CompressedDataPos.AddItemWithOutNotifiy(
                                 new Tuple<double, double, float, float>(localMinX, localMinLightpower, localMinXPos, localMinYPos));
                            }
                        }
                        else
                        {
                            // At 10,000 readings or fewer, each reading is added as it is. A
                            // non-finite power sets both of its coordinates to NaN.
                            double localMinLightpower = tempMeasure.Item2;
                            float localMinXPos = tempMeasure.Item3;
                            float localMinYPos = tempMeasure.Item4;
                            if (double.IsInfinity(localMinLightpower) || double.IsNaN(localMinLightpower))
                            {
                                localMinLightpower = double.NaN;
                                localMinXPos = float.NaN;
                                localMinYPos = float.NaN;
                            }

                            double localMinX = (tempMeasure.Item1 - time1).TotalSeconds;
                            if (double.IsNaN(firstTimeMaxZoomOut))
                            {
                                firstTimeMaxZoomOut = localMinX;
                            }

                            lastTimeMaxZoomOut = localMinX;
                            this.CompressedDataPos.AddItemWithOutNotifiy(
                               new Tuple<double, double, float, float>(localMinX, localMinLightpower, localMinXPos, localMinYPos));
                        }
                    }

                    // Unlike the scalar overload, a disconnect returns at once. Minimum, maximum,
                    // mean, the display values and the position scale keep whatever the previous
                    // call left.
                    if (this.Source != null && !(this.Source as IBaseDevice).IsConnected())
                    {
                        return;
                    }
                }

                this.minimum = minimum;
                this.maximum = maximum;

                if (counter > 0)
                {
                    this.mean = sum / counter;
                }
                else
                {
                    this.mean = double.NaN;
                }

                // NaN and infinity flags always apply here, since pyro handling exists only in the
                // scalar overload.
                minimumOnDisplay = nanContaind ? double.NaN : this.minimum;
                maximumOnDisplay = nanContaind ? double.NaN : this.maximum;

                if (infNegContaind)
                {
                    minimumOnDisplay = double.NegativeInfinity;
                }

                if (infPosContaind)
                {
                    maximumOnDisplay = double.PositiveInfinity;
                }

                // Runs on update alone, without checking the graph view. It leaves EnableChart
                // unchanged.
                if (update)
                {
                    maximalPointsRead = tempMeasurements.Count;
                    this.MinXAxis = firstTimeMaxZoomOut;
                    this.MaxXAxis = lastTimeMaxZoomOut;
                    this.DataMaxZoomOut = true;
                    Common.FireActionOnUI(
                     () =>
                     {
                         this.MinXAxisDisplay = System.Math.Floor(this.MinXAxis);

                         if (this.MinXAxisDisplay < 1.5)
                         {
                             this.MinXAxisDisplay = 0;
                         }

                         double lastValue = System.Math.Floor(this.MaxXAxis);
                         if (this.MaxXAxis <= 0.001)
                         {
                             lastValue = this.MaxXAxis * 10000.0;
                             lastValue = System.Math.Ceiling(lastValue) / 10000.0;
                         }
                         else if (this.MaxXAxis < 1.0)
                         {
                             lastValue = this.MaxXAxis * 1000.0;
                             lastValue = System.Math.Ceiling(lastValue) / 1000.0;
                         }
                         else if (this.MaxXAxis > lastValue)
                         {
                             double v1 = (this.MaxXAxis - lastValue) * 1000.0;
                             double val = System.Math.Floor(v1 / 100) * 100;
                             if (val == 0.0)
                             {
                                 val = 100;
                                 v1 = (val + 10) / 1000.0;
                             }
                             else
                             {
                                 if (v1 >= val)
                                 {
                                     v1 = (val + 10) / 1000.0;
                                 }
                             }

                             lastValue = lastValue + v1;
                         }

                         this.MaxXAxisDisplay = lastValue;
                         this.CompressedDataPos.NotifiyChange();
                         IsBusy = false;
                     });
                }

                // The coordinate range found above sets the position scale and the histogram range
                // row.
                this.ComputeStatisticsPosData(minimumX, maximumX);
            }
        }

        /// <summary>
        /// Computes the statistics position data.
        /// </summary>
        /// <param name="tmpPosMin">The temporary position minimum.</param>
        /// <param name="tmpPosMax">The temporary position maximum.</param>
        public void ComputeStatisticsPosData(double tmpPosMin, double tmpPosMax)
        {
            // The Real values keep the raw coordinate range. The intern values become the
            // displayed symmetric scale.
            this.RealMaximumPoseScope = tmpPosMax;
            this.RealMinimumPoseScope = tmpPosMin;
            this.internMaximumPosScope = tmpPosMax;
            this.internMinimumPosScope = tmpPosMin;

            // The span is widened to at least ±0.5, and this widened span is used only to choose
            // the range row. Tiny spreads therefore land in the smallest row.
            if (tmpPosMin > -0.5)
            {
                tmpPosMin = -0.5;
            }

            if (tmpPosMax < 0.5)
            {
                tmpPosMax = 0.5;
            }

            // The larger magnitude of either end picks the row, so -3.4..1.2 gives 3.4.
            double valueToCalculate = tmpPosMax;

            if (System.Math.Abs(tmpPosMin) > tmpPosMax)
            {
                valueToCalculate = System.Math.Abs(tmpPosMin);
            }

            // Makes the scale symmetric around zero using the larger magnitude, so -0.3..1.4
            // becomes -1.4..1.4.
            if (System.Math.Abs(this.internMinimumPosScope) > this.internMaximumPosScope)
            {
                this.internMaximumPosScope = System.Math.Abs(this.internMinimumPosScope);
            }
            else
            {
                this.internMinimumPosScope = this.internMaximumPosScope * (-1.0);
            }

            // Small spreads snap to fixed scales: below 1 gives ±3, below 2 gives ±6, below 6
            // gives ±8 and below 12 gives ±15. A magnitude of 12 or more keeps its own value. For
            // example, 1.4 becomes ±6.
            if (this.internMaximumPosScope < 1)
            {
                this.internMaximumPosScope = 3;
                this.internMinimumPosScope = -3;
            }
            else if (this.internMaximumPosScope < 2)
            {
                this.internMaximumPosScope = 6;
                this.internMinimumPosScope = -6;
            }
            else if (this.internMaximumPosScope < 6)
            {
                this.internMaximumPosScope = 8;
                this.internMinimumPosScope = -8;
            }
            else if (this.internMaximumPosScope < 12)
            {
                this.internMaximumPosScope = 15;
                this.internMinimumPosScope = -15;
            }

            // Rounding to two decimals matters only for the unsnapped scales, so 12.3456 becomes
            // 12.35.
            this.internMaximumPosScope = System.Math.Round(this.internMaximumPosScope, 2);
            this.internMinimumPosScope = System.Math.Round(this.internMinimumPosScope, 2);

            // Walks FourQStatisticsRanges until the magnitude fits. In every row, buckets times
            // interval equals twice the limit, so the edges run exactly from -limit to +limit. For
            // example, 1.4 stops at row 2 (limit 2): 8 buckets of 0.5 from -2 to 2.
            int indexNewRange = 0;

            foreach (Tuple<double, int, double> newStat in FourQStatisticsRanges)
            {
                if (valueToCalculate <= newStat.Item1)
                {
                    //Position found do not search anymore
                    break;
                }

                indexNewRange++;
            }

            // A different row makes the next UpdatePointCloudGraph reset the cloud to the new
            // scale and replay every stored position.
            if (indexNewRange != IndexActualStatisticRange)
            {
                this.updateAllStatisticRange = true;
            }

            this.IndexActualStatisticRange = indexNewRange;

            // Magnitudes above the last limit of 16 leave the index past the table end, so it is
            // clamped to the last row. Such coordinates then lie beyond the ±16 bucket edges.
            if (IndexActualStatisticRange >= FourQStatisticsRanges.Length)
            {
                IndexActualStatisticRange = FourQStatisticsRanges.Length - 1;
            }

            // These three values are what ComputeHistograms and the point cloud reset read for the
            // bucket count, bucket width and scale limit.
            this.BucketsToDisplayXYPos = FourQStatisticsRanges[IndexActualStatisticRange].Item2;
            IntervalPos = FourQStatisticsRanges[IndexActualStatisticRange].Item3;
            MaxPosStatistics = FourQStatisticsRanges[IndexActualStatisticRange].Item1;

            if (this.internMaximumPosScope != this.MaximumScope || this.internMinimumPosScope != this.MinimumPosScope)
            {
                Common.FireActionOnUI(
                        () =>
                        {
                            this.MaximumPosScope = this.internMaximumPosScope;
                            this.MinimumPosScope = this.internMinimumPosScope;
                        });
            }
        }

        /// <summary>
        /// Computes the histogram with defined precision.
        /// </summary>
        /// <param name="tempMeasurements">The temporary measurements.</param>
        /// <param name="precision">The precision.</param>
        public void ComputeHistogramWithDefinedPrecision(List<Tuple<DateTime, double>> tempMeasurements, uint precision)
        {
            // Formats zero with the requested precision to build the Decimals pattern. Precision 3
            // gives "0.000" under en-US and "0,000" under de-DE.
            uint afterComma = 0;

            // double.MinValue as the maximum means ComputeMinMaxMean saw no finite reading, so
            // Decimals keeps its previous value.
            if (this.maximum != double.MinValue)
            {
                this.Decimals = afterComma.ToString("F" + precision.ToString(), ActualCulture);
            }

            // Must follow ComputeMinMaxMean, because the buckets and the deviation use
            // this.minimum, this.maximum and this.mean.
            CreateHistogram(tempMeasurements);
        }

        /// <summary>
        /// Computes the histogram.
        /// </summary>
        /// <param name="tempMeasurements">The temporary measurements.</param>
        /// <param name="factor">The factor.</param>
        public void ComputeHistogram(List<Tuple<DateTime, double>> tempMeasurements, double factor)
        {
            if (this.maximum != double.MinValue)
            {
                // Decimals comes from the maximum scaled by the caller's factor, such as the one
                // GetFactorFromUnitPrefix returns.
                this.Decimals = StatisticsExtensionMethods.GetAfterCommaDigits(this.maximum * factor);
            }

            CreateHistogram(tempMeasurements);
        }

        /// <summary>
        /// Creates the histogram.
        /// </summary>
        /// <param name="tempMeasurements">The temporary measurements.</param>
        private void CreateHistogram(List<Tuple<DateTime, double>> tempMeasurements)
        {
            // BucketsToDisplay (10) buckets with 11 edges. CalculateBucketLimits fills the edges
            // from this.minimum and this.maximum and returns the step and the lowest edge, which
            // DisplayBucketsOfBaseSensor uses to detect a changed layout.
            double[] histovalues = new double[BucketsToDisplay];
            double[] limits = new double[BucketsToDisplay + 1];
            double standardDeviation = 0;
            double bucketsMin = 0;
            double step = 0;

            StatisticsExtensionMethods.CalculateBucketLimits(this, limits, this.minimum, this.maximum, out step, out bucketsMin);

            int tempMeasCount = 0;
            foreach (Tuple<DateTime, double> tempMeasure in tempMeasurements)
            {
                double rangeValue = tempMeasure.Item2;
                // Infinities are passed on as NaN and are not counted, so only finite readings
                // make up the divisor below.
                if (double.IsInfinity(rangeValue))
                {
                    rangeValue = double.NaN;
                }

                if (!double.IsNaN(rangeValue))
                {
                    tempMeasCount++;
                }

                // Called for every reading, NaN included. It receives the bucket array and the
                // deviation accumulator, the latter by reference, along with the current mean and
                // maximum.
                StatisticsExtensionMethods.ComputeDeviationAndBuckets(rangeValue, histovalues, limits, BucketsToDisplay, this.mean, this.maximum, ref standardDeviation);

                // A disconnect ends the method before the deviation is finished and before the
                // histogram display is updated.
                if (this.Source != null && !(this.Source as IBaseDevice).IsConnected())
                {
                    return;
                }
            }

            // The accumulator is divided by the number of non-NaN readings and square-rooted. An
            // accumulated 8 over 2 readings gives sqrt(4) = 2. With no readings the result is NaN.
            if (tempMeasCount > 0)
            {
                standardDeviation = standardDeviation / tempMeasCount;
                this.localstandardDeviation = System.Math.Sqrt(standardDeviation);
            }
            else
            {
                standardDeviation = double.NaN;
                this.localstandardDeviation = double.NaN;
            }

            DisplayBucketsOfBaseSensor(histovalues, limits, step, bucketsMin);
        }

        /// <summary>
        /// Computes the histograms.
        /// </summary>
        /// <param name="tempMeasurements">The temporary measurements.</param>
        /// <param name="factor">The factor.</param>
        public void ComputeHistograms(List<Tuple<DateTime, double, float, float>> tempMeasurements, double factor)
        {
            double[] histovaluesRangeData = new double[BucketsToDisplay];
            double[] limits = new double[BucketsToDisplay + 1];
            double standardDeviation = 0;
            double bucketsMin = 0;
            double step = 0;

            if (this.maximum != double.MinValue)
            {
                this.Decimals = StatisticsExtensionMethods.GetAfterCommaDigits(this.maximum * factor);
            }

            StatisticsExtensionMethods.CalculateBucketLimits(this, limits, this.minimum, this.maximum, out step, out bucketsMin);

            // The XY histogram spans -limit to +limit of the current row. Row 2 gives rangeMin -2
            // and interval 0.5.
            double rangeMin = (this.FourQStatisticsRanges[this.IndexActualStatisticRange].Item1) * (-1.0);
            double intervalXYPos = this.FourQStatisticsRanges[this.IndexActualStatisticRange].Item3;
            double[] histovaluesX = null;
            double[] histovaluesY = null;
            double[] limitsOfXY = null;
            // Position histograms are built only when position data is displayed and the
            // statistics view is selected. Otherwise the arrays stay null and the later position
            // steps are skipped.
            if (IsPositionDataDisplayed && isStatViewSelected)
            {
                histovaluesX = new double[BucketsToDisplayXYPos];
                histovaluesY = new double[BucketsToDisplayXYPos];
                limitsOfXY = new double[BucketsToDisplayXYPos + 1];
                // Edges are rangeMin + i × interval for i = 0 to the bucket count, so row 2 gives
                // -2, -1.5, and so on up to 2.
                for (int i = 0; i < BucketsToDisplayXYPos + 1; i++)
                {
                    limitsOfXY[i] = rangeMin + (i * intervalXYPos);
                }
            }

            int tempMeasCount = 0;

            foreach (Tuple<DateTime, double, float, float> tempMeasure in tempMeasurements)
            {
                double rangeValue = tempMeasure.Item2;
                float xpos = tempMeasure.Item3;
                float ypos = tempMeasure.Item4;

                // An infinite power reading also discards that sample's coordinates, keeping the
                // position histograms in step with the power data.
                if (double.IsInfinity(rangeValue))
                {
                    rangeValue = double.NaN;
                    xpos = float.NaN;
                    ypos = float.NaN;
                }

                if (!double.IsNaN(rangeValue))
                {
                    tempMeasCount++;
                }

                StatisticsExtensionMethods.ComputeDeviationAndBuckets(rangeValue, histovaluesRangeData, limits, BucketsToDisplay, this.mean, this.maximum, ref standardDeviation);

                if (IsPositionDataDisplayed && isStatViewSelected)
                {
                    // X and Y go into separate histograms that share the same edges.
                    StatisticsExtensionMethods.ComputeDeviationAndBuckets(xpos, histovaluesX, limitsOfXY, BucketsToDisplayXYPos);

                    StatisticsExtensionMethods.ComputeDeviationAndBuckets(ypos, histovaluesY, limitsOfXY, BucketsToDisplayXYPos);
                }

                if (this.Source != null && !(this.Source as IBaseDevice).IsConnected())
                {
                    return;
                }
            }

            if (tempMeasCount > 0)
            {
                standardDeviation = standardDeviation / tempMeasCount;
                this.localstandardDeviation = System.Math.Sqrt(standardDeviation);
            }
            else
            {
                standardDeviation = double.NaN;
                this.localstandardDeviation = double.NaN;
            }

            DisplayBucketsOfBaseSensor(histovaluesRangeData, limits, step, bucketsMin);

            if (IsPositionDataDisplayed && isStatViewSelected)
            {
                Tuple<double, double> min = null;
                Tuple<double, double> max = null;

                // The cached first and last edges are compared with values computed from this row.
                // The result chooses between rebuilding the bucket lists and updating their values
                // in place.
                if (this.HistogramPosLimits.Count > 0)
                {
                    min = this.HistogramPosLimits[0];
                    max = this.HistogramPosLimits[this.HistogramPosLimits.Count - 1];
                }

                if (min == null || min.Item1 != rangeMin || max.Item1 != rangeMin + ((BucketsToDisplayXYPos + 1) * intervalXYPos))
                {
                    // Rebuilds HistogramPosLimits with the new edges, each with 0 as its second
                    // item.
                    this.HistogramPosLimits.Clear();
                    for (int i = 0; i < BucketsToDisplayXYPos + 1; i++)
                    {
                        Tuple<double, double> limit = new Tuple<double, double>(rangeMin + (i * intervalXYPos), 0d);
                        this.HistogramPosLimits.Add(limit);
                    }
                }

                double maxHistoChartXPercent = double.MinValue;
                double maxHistoChartYPercent = double.MinValue;

                if (min == null || min.Item1 != rangeMin || max.Item1 != rangeMin + ((BucketsToDisplayXYPos + 1) * intervalXYPos))
                {
                    this.HistogramPosX.Buckets.ClearWithoutNotify();
                    this.HistogramPosY.Buckets.ClearWithoutNotify();
                    for (int i = 0; i < BucketsToDisplayXYPos; i++)
                    {
                        double percent;
                        // The share of all Samples: 12 hits out of 200 samples give 6 %. With
                        // Samples 0, the double division gives NaN or infinity instead of
                        // throwing.
                        percent = (double)(histovaluesX[i] * 100) / (double)(this.Samples);
                        StatisticsExtensionMethods.AddBucket(this.HistogramPosX, limitsOfXY, histovaluesX, i, percent);
                        if (maxHistoChartXPercent < percent)
                        {
                            maxHistoChartXPercent = percent;
                        }

                        percent = (double)(histovaluesY[i] * 100) / (double)(this.Samples);
                        StatisticsExtensionMethods.AddBucket(this.HistogramPosY, limitsOfXY, histovaluesY, i, percent);
                        if (maxHistoChartYPercent < percent)
                        {
                            maxHistoChartYPercent = percent;
                        }
                    }

                    // The buckets were rebuilt without notifications. One notification per
                    // histogram refreshes both charts.
                    Common.FireActionOnUI(
                                            () =>
                                            {
                                                this.HistogramPosX.Buckets.NotifiyChange();
                                                this.HistogramPosY.Buckets.NotifiyChange();
                                            });
                }
                else
                {
                    // In-place branch. The bucket objects are kept, and only their Y and YPercent
                    // values change through Common.FireActionOnUI.
                    Common.FireActionOnUI(
                                            () =>
                                            {
                                                for (int i = 0; i < BucketsToDisplayXYPos; i++)
                                                {
                                                    double percent = (double)(histovaluesX[i] * 100) / (double)(this.Samples);
                                                    this.HistogramPosX.Buckets[i].Y = histovaluesX[i];
                                                    this.HistogramPosX.Buckets[i].YPercent = percent;
                                                    if (maxHistoChartXPercent < percent)
                                                    {
                                                        maxHistoChartXPercent = percent;
                                                    }

                                                    percent = (double)(histovaluesY[i] * 100) / (double)(this.Samples);
                                                    this.HistogramPosY.Buckets[i].Y = histovaluesY[i];
                                                    this.HistogramPosY.Buckets[i].YPercent = percent;
                                                    if (maxHistoChartYPercent < percent)
                                                    {
                                                        maxHistoChartYPercent = percent;
                                                    }
                                                }
                                            });
                }

                Common.FireActionOnUI(
                                        () =>
                                        {
                                            // The chart maximum has hysteresis. The candidate is
                                            // the top percentage plus 10, rounded up, and it
                                            // replaces the current maximum only when it exceeds it
                                            // by more than 5 or falls below it by more than 10 %.
                                            // With 50 now, a top of 42.3 gives 53 and 50 is kept.
                                            // A top of 47 gives 57, which replaces it. A top of 20
                                            // gives 30, and since 33 is below 50 it also replaces
                                            // it.
                                            double newMaximum = System.Math.Ceiling(maxHistoChartXPercent + 10.0d);
                                            if (newMaximum > this.HistogramPosX.MaximumChart + 5.0d || (newMaximum * 1.1) < this.HistogramPosX.MaximumChart)
                                            {
                                                this.HistogramPosX.MaximumChart = newMaximum;
                                            }

                                            newMaximum = System.Math.Ceiling(maxHistoChartYPercent + 10.0d);
                                            if (newMaximum > this.HistogramPosY.MaximumChart + 5.0d || (newMaximum * 1.1) < this.HistogramPosY.MaximumChart)
                                            {
                                                this.HistogramPosY.MaximumChart = newMaximum;
                                            }
                                        });
            }
        }

        /// <summary>
        /// Updates the point cloud graph.
        /// </summary>
        public void UpdatePointCloudGraph()
        {
            // After a range change or a clear, the cloud is reset to the new scale and every
            // stored position is replayed. Otherwise only the newest positions in tmpListPosHelper
            // are added.
            if (updateAllStatisticRange)
            {
                this.Reset2DPointCloud?.Invoke(this, new Tuple<double, double>(this.MaxPosStatistics, IntervalPos));
                // Zoomed data in helpListOnZoomInModePos takes precedence over the full
                // LastMeasAndPositions list.
                if (helpListOnZoomInModePos.Count > 0)
                {
                    foreach (Tuple<DateTime, double, float, float> graphValue in helpListOnZoomInModePos)
                    {
                        // These events are raised on the calling thread, whereas
                        // AddNewValueToPointCloudGraph and ResetPointCloudGraph go through
                        // Common.FireActionOnUI.
                        this.Update2DPointCloud?.Invoke(this, new Tuple<double, double, bool>(graphValue.Item3, graphValue.Item4, false));
                        // Returning on disconnect skips the clearing of updateAllStatisticRange
                        // below, so the next call resets and replays the cloud again.
                        if (this.Source != null && !(this.Source as IBaseDevice).IsConnected())
                        {
                            return;
                        }
                    }
                }
                else if (LastMeasAndPositions.Count > 0)
                {
                    foreach (Tuple<DateTime, double, float, float> graphValue in LastMeasAndPositions)
                    {
                        this.Update2DPointCloud?.Invoke(this, new Tuple<double, double, bool>(graphValue.Item3, graphValue.Item4, false));
                        if (this.Source != null && !(this.Source as IBaseDevice).IsConnected())
                        {
                            return;
                        }
                    }
                }

                updateAllStatisticRange = false;
            }
            else
            {
                foreach (Tuple<DateTime, double, float, float> graphValue in tmpListPosHelper)
                {
                    this.Update2DPointCloud?.Invoke(this, new Tuple<double, double, bool>(graphValue.Item3, graphValue.Item4, false));
                    if (this.Source != null && !(this.Source as IBaseDevice).IsConnected())
                    {
                        return;
                    }
                }

                // Each incremental batch ends with this event, which carries pointCloudDelete as
                // its first item and true as its third.
                this.Update2DPointCloud?.Invoke(this, new Tuple<double, double, bool>(this.pointCloudDelete, 0, true));
            }
        }

        /// <summary>
        /// Displays the buckets of base sensor.
        /// </summary>
        /// <param name="histovaluesRangeData">The histovalues range data.</param>
        /// <param name="limits">The limits.</param>
        /// <param name="step">The bucket step.</param>
        /// <param name="bucketsMin">The buckets minimum.</param>
        private void DisplayBucketsOfBaseSensor(double[] histovaluesRangeData, double[] limits, double step, double bucketsMin)
        {
            Tuple<double, double> min = null;
            Tuple<double, double> max = null;

            // The cached first and last limits are compared with bucketsMin and with the edge this
            // step would give. An empty cache or a mismatch leads to a full rebuild by
            // CalculateBucketsContent.
            if (this.HistogramCalculator.Limits.Count > 0)
            {
                min = this.HistogramCalculator.Limits[0];
                max = this.HistogramCalculator.Limits[this.HistogramCalculator.Limits.Count - 1];
            }

            if (min == null || min.Item1 != bucketsMin || max.Item1 != bucketsMin + ((BucketsToDisplay + 1) * step))
            {
                StatisticsExtensionMethods.CalculateBucketsContent(this, histovaluesRangeData, limits, bucketsMin, this.maximum, step, this.Samples);
            }
            else
            {
                //Update the percentages only
                double maxHistoChartPercent = double.MinValue;
                // Same layout: only the counts and percentages change, and the chart maximum
                // follows the same hysteresis rule as the position histograms.
                Common.FireActionOnUI(
                                        () =>
                                        {
                                            for (int i = 0; i < BucketsToDisplay; i++)
                                            {
                                                double percent = (double)(histovaluesRangeData[i] * 100) / (double)(this.Samples);
                                                this.HistogramCalculator.Buckets[i].Y = histovaluesRangeData[i];
                                                this.HistogramCalculator.Buckets[i].YPercent = percent;
                                                if (maxHistoChartPercent < percent)
                                                {
                                                    maxHistoChartPercent = percent;
                                                }
                                            }

                                            double newMaximum = System.Math.Ceiling(maxHistoChartPercent + 10.0d);
                                            if (newMaximum > this.HistogramCalculator.MaximumChart + 5.0d || (newMaximum * 1.1) < this.HistogramCalculator.MaximumChart)
                                            {
                                                this.HistogramCalculator.MaximumChart = newMaximum;
                                            }
                                        });
            }
        }

        #region "Update settings"

        /// <summary>
        /// Devices the change method.
        /// </summary>
        /// <param name="newSource">The new source.</param>
        protected virtual void DeviceChangeMethod(object newSource)
        {
            // Handler for DeviceChange events. It only ends the pause of the worker tick. The
            // fuller reset is in the virtual DeviceChange, which is not subscribed here.
            this.isSensorChanging = false;
        }

        /// <summary>
        /// Sensors the change method.
        /// </summary>
        /// <param name="newSensor">The new sensor.</param>
        private void SensorChangeMethod(object newSensor)
        {
            // A null sensor pauses DispatcherTimerTick in the worker loop until the next device
            // change. A non-null sensor changes nothing here.
            if (newSensor == null)
            {
                this.isSensorChanging = true;
            }
        }

        /// <summary>
        /// Devices the change.
        /// </summary>
        /// <param name="newSource">The new source.</param>
        protected virtual void DeviceChange(object newSource)
        {
            this.isSensorChanging = false;
            try
            {
                // Live playback is stopped only when there is a current source.
                if (this.Source != null)
                {
                    Playing = false;
                }

                // The clear runs directly, not through the queue, so the helper lists are already
                // empty before the settings are applied.
                ClearResourcesDirect();

                Orientation = -1;
                CollectForScope = true;
                ResetSource = false;
                IsPositionDataDisplayed = false;
                StatisticsScopeDeviceSettings actualsettings = null;
                // Finds stored settings for this source by SourceID. The first matching entry
                // wins.
                foreach (StatisticsScopeDeviceSettings setting in this.settings.FoundDevices)
                {
                    if (setting.SourceID.Equals(this.Sourceidentifier))
                    {
                        actualsettings = setting;
                        break;
                    }
                }

				Common.FireActionOnUI(
					 () =>
					 {
						 // The device colour and stored settings change bound properties, so they
						 // are applied through Common.FireActionOnUI.
						 if (this.Source is IBaseDevice source)
						 {
							 this.DeviceColor = new SolidColorBrush(source.DeviceColor);
						 }

						 if (actualsettings != null)
						 {
							 // Order matters here. SelectedSampleRate is set before
							 // MaxRecordSeconds, so the stored record duration overrides any 120 s
							 // cap that the rate setter applies.
							 SelectedChartMode = actualsettings.SelectLiveMode;
							 SelectedSampleRate = actualsettings.Is1KsPerSec;
							 MaxSamples = actualsettings.MaxSamples;
							 MaxSeconds = actualsettings.MaxSeconds;
							 MaxRecordSamples = actualsettings.MaxRecordSamples;
							 MaxRecordSeconds = actualsettings.MaxRecordSeconds;
							 SelectedStopAcquisitioType = actualsettings.ActivateSamples;
							 SelectedRecordStopAcquisitioType = actualsettings.ActivateRecordSamples;
							 // Recomputes the collection limits from the values just applied,
							 // writes them into settings.FoundDevices and publishes SaveSettings.
							 ComputeIntervalUpdateDirect();
						 }
						 else
						 {
							 // Without stored settings, the defaults are Scope mode, 1 ksps, 100
							 // samples, BucketsToDisplay (10) seconds for both the live and the
							 // record limits, and stop type 0.
							 SelectedChartMode = 0;
							 SelectedSampleRate = 0;
							 MaxSamples = 100;
							 MaxSeconds = StatisticsScopeManager.BucketsToDisplay;
							 MaxRecordSamples = 100;
							 MaxRecordSeconds = StatisticsScopeManager.BucketsToDisplay;
							 SelectedStopAcquisitioType = 0;
							 SelectedRecordStopAcquisitioType = 0;
							 actualsettings = new StatisticsScopeDeviceSettings();
							 actualsettings.SourceID = this.Sourceidentifier;
							 actualsettings.SelectLiveMode = SelectedChartMode;
							 actualsettings.Is1KsPerSec = SelectedSampleRate;
							 actualsettings.MaxSamples = MaxSamples;
							 actualsettings.MaxSeconds = MaxSeconds;
							 actualsettings.ActivateSamples = SelectedStopAcquisitioType;
							 actualsettings.ActivateRecordSamples = SelectedRecordStopAcquisitioType;
							 ComputeIntervalUpdateDirect();
						 }

						 // A source without 100 ksps support is forced back to 1 ksps after the
						 // stored or default rate has been applied.
						 if (!Supports100kSperS)
						 {
							 SelectedSampleRate = 0;
						 }

						 RaisePropertyChanged(nameof(IsLastLoggingFileValid));
					 });

                // The mode is read here on the calling thread. The Scope, Burst and fallback
                // handling below use whatever value it holds at that moment.
                RecordData recordDevice = this.Source as RecordData;
                if (SelectedChartMode == (int)StatisticsScopeChartMode.Scope)
                {
                    Common.FireActionOnUI(
                        () =>
                        {
                            this.Playing = true;
                            this.Recording = false;
                        });
                }
                else
                {
                    // In Burst mode with an idle recorder, the last record file is reopened if it
                    // exists. Otherwise the view falls back to live Scope mode. Record mode, and
                    // Burst mode while recording, change nothing here.
                    if (SelectedChartMode == (int)StatisticsScopeChartMode.Burst && recordDevice != null && !recordDevice.IsRecording)
                    {
                        if (recordDevice != null && !string.IsNullOrEmpty(recordDevice.GetLastRecordFilepath()) && File.Exists(recordDevice.GetLastRecordFilepath()))
                        {
                            Common.FireActionOnUI(
                                () =>
                                {
                                    this.Playing = false;
                                });

                            // LoadRecord marks the loader busy and queues the file load on the
                            // worker.
                            LoadRecord(recordDevice.GetLastRecordFilepath());
                        }
                        else
                        {
                            Common.FireActionOnUI(
                                () =>
                                {
                                    SelectedChartMode = (int)StatisticsScopeChartMode.Scope;
                                    this.Playing = true;
                                    this.Recording = false;
                                });
                        }
                    }
                }

                this.rangeChangeCounter = 0;
                this.maxRangeChangeForCounter = 0;

                // Enable only the stop button after device change
                Common.FireActionOnUI(
                    () =>
                {
                    if (recordDevice != null)
                    {
                        // Controls are disabled while the recorder is recording and enabled
                        // otherwise.
                        IsEnabled = !recordDevice.IsRecording;
                    }

                    // Refreshes HasPreviousRecord and HasNextRecord for the new source and mode.
                    CanLoadPreivousOrNextRecord();
                });

                // DeviceChanged fires after the UI work has been handed off. It is inside the try,
                // so an earlier exception skips it and only logs.
                this.DeviceChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile("Error on statistics scope manager device change : " + ex.ToString());
            }
        }

        /// <summary>
        /// Devices the custom name color change method.
        /// </summary>
        /// <param name="valuesToUpdate">The values to update.</param>
        private void DeviceCustomNameColorChangeMethod(Tuple<string, string, System.Windows.Media.Color, bool> valuesToUpdate)
        {
            Application app = Application.Current;
            // With an Application dispatcher present, the colour change is queued to the worker.
            // Without one, it runs immediately.
            if (app != null && app.Dispatcher != null)
            {
                this.actionQueueSSM.Enqueue(
                    () =>
                {
                    DeviceCustomNameColorChangeAsync(valuesToUpdate);
                });
            }
            else
            {
                DeviceCustomNameColorChangeAsync(valuesToUpdate);
            }
        }

        /// <summary>
        /// Devices the custom name color change asynchronous.
        /// </summary>
        /// <param name="valuesToUpdate">The values to update.</param>
        private void DeviceCustomNameColorChangeAsync(Tuple<string, string, System.Windows.Media.Color, bool> valuesToUpdate)
        {
            if (this.Source != null && this.Source is IBaseDevice tempDevice)
            {
                // Transparent stands for no colour, so such an update leaves the colours alone.
                if (!valuesToUpdate.Item3.Equals(System.Windows.Media.Colors.Transparent))
                {
                    Common.FireActionOnUI(
                            () =>
                            {
                                (this.Source as IBaseDevice).DeviceColor = valuesToUpdate.Item3;
                                this.DeviceColor = new SolidColorBrush(valuesToUpdate.Item3);
                            });
                }
            }
        }
        #endregion

        /// <summary>
        /// Closes the application.
        /// </summary>
        private void CloseAppMethod()
        {
            // Ends the worker loop after its current pass. Actions queued after the loop exits are
            // never run.
            this.run = false;
            this.DataLoader?.ClearTempFolder();

            // Copies the CSV and toolbar choices into settings so that SaveSettings carries the
            // current selections. ComputeIntervalUpdateDirect and UpdateSettings keep the
            // per-device entries up to date.
            settings.ColumnSeparator = ColumnSeparator.Key;
            settings.DecimalSeparator = DecimalSeparator.Key;
            settings.HideCSVsettings = HideCSVsettings;
            settings.SelectedDirectoryPath = SelectedDirectoryPath;
            settings.IsChartToolBarOpen = isChartToolBarOpen;
            this.eventAggregator.GetEvent<SaveSettings>().Publish(this.settings);
        }

        /// <summary>
        /// Clears the resources.
        /// </summary>
        protected virtual void ClearResourcesDirect()
        {
            // Resets the scroll state and the plain helper lists on the calling thread. Bound
            // collections and properties are cleared in the UI action below.
            this.RealScrollbarX = 0;
            this.RealScrollbarWidth = 1;

            this.helpListOnZoomInMode.Clear();
            this.tmpListHelper.Clear();
            this.helpListOnZoomInModePos.Clear();
            this.tmpListPosHelper.Clear();
            this.LastMeasurements.Clear();
            this.LastMeasAndPositions.Clear();
            this.HistogramPosLimits.Clear();
            // Makes the next UpdatePointCloudGraph reset and replay the cloud.
            this.updateAllStatisticRange = true;
            pyroLastValidValue = double.NaN;
            Common.FireActionOnUI(
                                    () =>
                                    {
                                        this.CompressedData.Clear();
                                        this.CompressedDataPos.Clear();
                                        this.HistogramCalculator.Buckets.Clear();
                                        this.HistogramCalculator.Limits.Clear();
                                        // Positive infinity for Minimum and negative infinity for
                                        // Maximum mark that there is no data yet, and the
                                        // on-display values become NaN.
                                        this.Minimum = double.PositiveInfinity;
                                        this.Maximum = double.NegativeInfinity;
                                        this.MinimumOnDisplay = double.NaN;
                                        this.MaximumOnDisplay = double.NaN;
                                        this.MinXAxis = 0.0d;
                                        this.MaxXAxis = 1.0d;
                                        this.HistogramPosX.Buckets.Clear();
                                        this.HistogramPosY.Buckets.Clear();
                                        this.Ratio = "0:0";
                                        this.Mean = 0;
                                        this.StandardDeviation = "0";
                                        this.Samples = 0;
                                        this.SamplesDisplay = string.Empty;
                                        this.SamplesUnit = string.Empty;
                                        this.NonNanValueCounter = 0;
                                        this.EllapsedTime = TimeSpan.FromSeconds(0);
                                        this.LastMeasurement = 0;
                                        this.Unit = string.Empty;
                                        this.UnitPrefix = string.Empty;
                                        // The loader's buffers are cleared with everything else,
                                        // so the next load starts empty.
                                        this.DataLoader.Data.Clear();
                                        this.DataLoader.DataWithPos.Clear();
                                    });
        }

        /// <summary>
        /// Clears the resources.
        /// </summary>
        public void ClearResources()
        {
            Application app = Application.Current;
            // Queued when an Application with a dispatcher exists, so the clear runs on the worker
            // between computations. Otherwise it runs immediately.
            if (app != null && app.Dispatcher != null)
            {
                this.actionQueueSSM.Enqueue(
                    () =>
                {
                    ClearResourcesDirect();
                });
            }
            else
            {
                ClearResourcesDirect();
            }
        }

        /// <summary>
        /// Computes the interval update direct.
        /// </summary>
        public void ComputeIntervalUpdateDirect()
        {
            Common.FireActionOnUI(
                                () =>
                                {
                                    // Stop type 1 selects the sample limit, and any other value
                                    // selects the time limit. Only the active limit is refreshed:
                                    // time mode with MaxSeconds 5 sets 5000 ms and leaves
                                    // samplesToCollect unchanged.
                                    this.collectOnSamples = SelectedStopAcquisitioType == 1;
                                    if (!this.collectOnSamples)
                                    {
                                        this.milisecondsToCollect = MaxSeconds * 1000;
                                    }
                                    else
                                    {
                                        this.samplesToCollect = MaxSamples;
                                    }

                                    if (this.SelectedChartMode == (int)StatisticsScopeChartMode.Scope)
                                    {
                                        // ResetSource is set only in Scope mode, and only when
                                        // DataLoader reports nothing loaded.
                                        if (!this.DataLoader.IsLoaded())
                                        {
                                            this.ResetSource = true;
                                        }
                                    }
                                });

            // Live data collection on a RecordData source is enabled in Scope mode and disabled in
            // Record and Burst modes.
            if (this.Source != null)
            {
                RecordData rd = this.Source as RecordData;
                if (this.SelectedChartMode == (int)StatisticsScopeChartMode.Scope)
                {
                    if (rd != null)
                    {
                        rd.EnableDataCollection();
                    }
                }
                else
                {
                    if (rd != null)
                    {
                        rd.DisableDataCollection();
                    }
                }
            }

            // For an IBaseDevice source, the current selections are written into its entry, which
            // is created for a new SourceID. The whole settings object is then published through
            // SaveSettings.
            if (this.Source is IBaseDevice)
            {
                StatisticsScopeDeviceSettings actualsettings = null;
                foreach (StatisticsScopeDeviceSettings setting in this.settings.FoundDevices)
                {
                    if (setting.SourceID.Equals(this.Sourceidentifier))
                    {
                        actualsettings = setting;
                        break;
                    }
                }

                if (actualsettings == null)
                {
                    actualsettings = new StatisticsScopeDeviceSettings();
                    actualsettings.SourceID = this.Sourceidentifier;
                    this.settings.FoundDevices.Add(actualsettings);
                }

                actualsettings.SelectLiveMode = SelectedChartMode;
                actualsettings.Is1KsPerSec = SelectedSampleRate;
                actualsettings.MaxSamples = MaxSamples;
                actualsettings.MaxSeconds = MaxSeconds;
                actualsettings.MaxRecordSamples = MaxRecordSamples;
                actualsettings.MaxRecordSeconds = MaxRecordSeconds;
                actualsettings.ActivateSamples = SelectedStopAcquisitioType;
                actualsettings.ActivateRecordSamples = SelectedRecordStopAcquisitioType;
                this.eventAggregator.GetEvent<SaveSettings>().Publish(this.settings);
            }
        }

        /// <summary>
        /// Updates the settings.
        /// </summary>
        public void UpdateSettings()
        {
            Application app = Application.Current;
            // Unlike ComputeIntervalUpdate, this method does nothing when there is no Application
            // with a dispatcher.
            if (app != null && app.Dispatcher != null)
            {
                this.actionQueueSSM.Enqueue(
                    () =>
                {
                    // The lookup and the SaveSettings publish run on the worker, after any queued
                    // changes to the selections have been applied.
                    if (this.Source is IBaseDevice)
                    {
                        StatisticsScopeDeviceSettings actualsettings = null;
                        foreach (StatisticsScopeDeviceSettings setting in this.settings.FoundDevices)
                        {
                            if (setting.SourceID.Equals(this.Sourceidentifier))
                            {
                                actualsettings = setting;
                                break;
                            }
                        }

                        if (actualsettings == null)
                        {
                            actualsettings = new StatisticsScopeDeviceSettings();
                            actualsettings.SourceID = this.Sourceidentifier;
                            this.settings.FoundDevices.Add(actualsettings);
                        }

                        actualsettings.SelectLiveMode = SelectedChartMode;
                        actualsettings.Is1KsPerSec = SelectedSampleRate;
                        actualsettings.MaxSamples = MaxSamples;
                        actualsettings.MaxSeconds = MaxSeconds;
                        actualsettings.MaxRecordSamples = MaxRecordSamples;
                        actualsettings.MaxRecordSeconds = MaxRecordSeconds;
                        actualsettings.ActivateSamples = SelectedStopAcquisitioType;
                        actualsettings.ActivateRecordSamples = SelectedRecordStopAcquisitioType;
                        this.eventAggregator.GetEvent<SaveSettings>().Publish(this.settings);
                    }
                });
            }
        }

        /// <summary>
        /// Computes the interval update.
        /// </summary>
        /// <param name="settingsChanged">if set to <c>true</c> [settings changed].</param>
        public void ComputeIntervalUpdate(bool settingsChanged = false)
        {
            // Detects whether the active limit differs from what was last collected. Time mode
            // with MaxSeconds 12 and milisecondsToCollect 10000 counts as changed. A caller can
            // force the update by passing settingsChanged as true.
            if ((!this.collectOnSamples && this.MaxSeconds * 1000 != this.milisecondsToCollect) || (this.collectOnSamples && this.MaxSamples != this.samplesToCollect))
            {
                settingsChanged = true;
            }

            if (!settingsChanged)
            {
                return;
            }

            Application app = Application.Current;
            if (app != null && app.Dispatcher != null)
            {
                this.actionQueueSSM.Enqueue(
                    () =>
                {
                    ComputeIntervalUpdateDirect();
                });
            }
            else
            {
                ComputeIntervalUpdateDirect();
            }
        }

        /// <summary>
        /// Updates the manager settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        private void UpdateManagerSettings(object settings)
        {
            try
            {
                // The type check is exact, so a subclass of StatisticsScopeSettings is not
                // applied. For a List<object>, only the first exact match is applied.
                if (settings.GetType() == typeof(StatisticsScopeSettings))
                {
                    StatisticsScopeSettings newsettings = settings as StatisticsScopeSettings;
                    ApplyNewSettings(newsettings);
                }
                else if (settings is List<object>)
                {
                    foreach (object objSettings in settings as List<object>)
                    {
                        if (objSettings.GetType() == typeof(StatisticsScopeSettings))
                        {
                            StatisticsScopeSettings newsettings = objSettings as StatisticsScopeSettings;
                            ApplyNewSettings(newsettings);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the stack trace.
                this.logger.SaveOnLogfile("Error on satistics scope manager update manager settings : " + ex.Message);
            }
        }

        /// <summary>
        /// Applies the new settings.
        /// </summary>
        /// <param name="statisticScopeSettings">The statistic scope settings.</param>
        public void ApplyNewSettings(StatisticsScopeSettings statisticScopeSettings)
        {
            // FoundDevices is replaced by the incoming list, so entries for other sources survive
            // only if the new settings contain them.
            settings.FoundDevices.Clear();
            settings.ColumnSeparator = statisticScopeSettings.ColumnSeparator;
            settings.DecimalSeparator = statisticScopeSettings.DecimalSeparator;
            settings.HideCSVsettings = statisticScopeSettings.HideCSVsettings;
            settings.SelectedDirectoryPath = statisticScopeSettings.SelectedDirectoryPath;
            settings.IsChartToolBarOpen = statisticScopeSettings.IsChartToolBarOpen;
            settings.FoundDevices.AddRange(statisticScopeSettings.FoundDevices);

            // Stored keys are mapped back to the shared StringKeyValue entries. An unknown key
            // keeps the current ColumnSeparator.
            if (!string.IsNullOrEmpty(settings.ColumnSeparator))
            {
                foreach (StringKeyValue keyValue in this.PossibleDelimiters)
                {
                    if (!string.IsNullOrEmpty(settings.ColumnSeparator) && settings.ColumnSeparator.Equals(keyValue.Key))
                    {
                        ColumnSeparator = keyValue;
                        break;
                    }
                }
            }

            // Falls back to CSV only when no separator is selected at all.
            if (ColumnSeparator == null || string.IsNullOrEmpty(ColumnSeparator.Key))
            {
                ColumnSeparator = this.PossibleDelimiters[0];
            }

            if (!string.IsNullOrEmpty(settings.DecimalSeparator))
            {
                foreach (StringKeyValue keyValue in this.DecimalSeparators)
                {
                    if (!string.IsNullOrEmpty(settings.DecimalSeparator) && settings.DecimalSeparator.Equals(keyValue.Key))
                    {
                        DecimalSeparator = keyValue;
                        break;
                    }
                }
            }

            // The decimal separator falls back only when none is selected: CSV uses the OS number
            // format, and Tab uses comma.
            if (DecimalSeparator == null || string.IsNullOrEmpty(DecimalSeparator.Key))
            {
                if (ColumnSeparator.Key.Equals("CSV"))
                {
                    DecimalSeparator = CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",") ? this.DecimalSeparators[0] : this.DecimalSeparators[1];
                }
                else
                {
                    DecimalSeparator = this.DecimalSeparators[0];
                }
            }

            // These setters notify their bindings, so the restored values reach the UI
            // immediately.
            HideCSVsettings = settings.HideCSVsettings;
            SelectedDirectoryPath = settings.SelectedDirectoryPath;
            IsChartToolBarOpen = settings.IsChartToolBarOpen;

            // Device values are applied only when a source is set and an entry matches its
            // Sourceidentifier.
            if (this.Source != null)
            {
                foreach (StatisticsScopeDeviceSettings singleSetting in settings.FoundDevices)
                {
                    if (singleSetting.SourceID.Equals(this.Sourceidentifier))
                    {
                        SelectedChartMode = singleSetting.SelectLiveMode;
                        SelectedSampleRate = singleSetting.Is1KsPerSec;
                        MaxSamples = singleSetting.MaxSamples;
                        MaxSeconds = singleSetting.MaxSeconds;
                        SelectedStopAcquisitioType = singleSetting.ActivateSamples;
                        // Queues a limit recomputation only if the applied values differ from what
                        // is being collected.
                        ComputeIntervalUpdate();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the new CSV format.
        /// </summary>
        public void SendNewCSVFormat()
        {
            // This instance is also subscribed to ChangeCSVFormatInfo, so its own publish reaches
            // UpdateChangeCSVFormatInfo here as well.
            this.eventAggregator.GetEvent<ChangeCSVFormatInfo>().Publish(new Tuple<string, string>(columnSeparator.Key, decimalSeparator.Key));
        }

        /// <summary>
        /// Occurs when [start fired].
        /// </summary>
        public event EventHandler StartFired;

        /// <summary>
        /// Occurs when [device changed].
        /// </summary>
        public event EventHandler DeviceChanged;

        /// <summary>
        /// Occurs when [reset chart zoom].
        /// </summary>
        public event EventHandler ResetChartZoom;

        /// <summary>
        /// Resets the point cloud graph.
        /// </summary>
        public void ResetPointCloudGraph()
        {
            Common.FireActionOnUI(
                () =>
                {
                    // Resets the cloud to the current scale limit and bucket interval.
                    this.Reset2DPointCloud?.Invoke(this, new Tuple<double, double>(this.MaxPosStatistics, IntervalPos));
                });
        }

        /// <summary>
        /// Adds the new value to point cloud graph.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void AddNewValueToPointCloudGraph(double x, double y)
        {
            Common.FireActionOnUI(
                                () =>
            {
                this.Update2DPointCloud?.Invoke(this, new Tuple<double, double, bool>(x, y, false));
            });
        }

        /// <summary>
        /// Occurs when [2d point cloud].
        /// </summary>
        public event EventHandler<Tuple<double, double, bool>> Update2DPointCloud;

        /// <summary>
        /// Occurs when 2d point cloud [reset2d point cloud].
        /// </summary>
        public event EventHandler<Tuple<double, double>> Reset2DPointCloud;

        /// <summary>
        /// Reinitlralizes the data for point cloud.
        /// </summary>
        public void ReinitializeDataForPointCloud()
        {
            this.actionQueueSSM.Enqueue(
                () =>
                {
                    // Queued so that the flag changes between worker computations. The next
                    // UpdatePointCloudGraph then resets and replays the cloud.
                    this.updateAllStatisticRange = true;
                    Orientation = -1;
                });
        }

        /// <summary>
        /// Selects the stat view.
        /// </summary>
        /// <param name="select">if set to <c>true</c> [select].</param>
        public void SelectStatView(bool select)
        {
            this.actionQueueSSM.Enqueue(
                () =>
                {
                    // The field is written on the worker thread, whereas the IsStatViewSelected
                    // setter writes it directly.
                    this.isStatViewSelected = select;
                });
        }

        /// <summary>
        /// Selects the graph view.
        /// </summary>
        /// <param name="select">if set to <c>true</c> [select].</param>
        public void SelectGraphView(bool select)
        {
            this.actionQueueSSM.Enqueue(
                () =>
                {
                    // This flag decides whether ComputeMinMaxMean rebuilds the scalar chart series
                    // on an update.
                    this.isGraphViewSelected = select;
                });
        }

        /// <summary>
        /// Fires the reset chart zoom.
        /// </summary>
        public void FireResetChartZoom()
        {
            this.ResetChartZoom?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Calls the start fired.
        /// </summary>
        public void CallStartFired()
        {
            this.StartFired?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The has previous record
        /// </summary>
        private bool hasPreviousRecord;

        /// <summary>
        /// The has next record
        /// </summary>
        private bool hasNextRecord;

        /// <summary>
        /// Gets or sets a value indicating whether [previous file exists].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [previous file exists]; otherwise, <c>false</c>.
        /// </value>
        public bool HasPreviousRecord
        {
            get
            {
                return hasPreviousRecord;
            }
            set
            {
                if (hasPreviousRecord == value)
                {
                    return;
                }

                hasPreviousRecord = value;
                RaisePropertyChanged(nameof(this.HasPreviousRecord));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [next file exists].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [next file exists]; otherwise, <c>false</c>.
        /// </value>
        public bool HasNextRecord
        {
            get
            {
                return hasNextRecord;
            }
            set
            {
                if (hasNextRecord == value)
                {
                    return;
                }

                hasNextRecord = value;
                RaisePropertyChanged(nameof(this.HasNextRecord));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [range change in live mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [range change in live mode]; otherwise, <c>false</c>.
        /// </value>
        public bool RangeChangeInLiveMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether position data is displayed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if position data is displayed; otherwise, <c>false</c>.
        /// </value>
        public bool IsPositionDataDisplayed { get; set; }

        /// <summary>
        /// Checks the files exist.
        /// </summary>
        public void CanLoadPreivousOrNextRecord()
        {
            // Both flags are false unless the source is both RecordData and IBaseDevice.
            if (this.Source == null || !(this.Source is RecordData) || !(this.Source is IBaseDevice))
            {
                HasPreviousRecord = false;
                HasNextRecord = false;
                return;
            }

            string lastfilePath = (this.Source as RecordData).GetLastRecordFilepath();
            string uniqueIdentifier = (this.Source as IBaseDevice).UniqueIdentifier;
            // In Scope mode, the last record counts as previous when its file exists, and there is
            // never a next one. Record mode matches neither branch and leaves both flags
            // unchanged.
            if (SelectedChartMode == (int)StatisticsScopeChartMode.Scope)
            {
                if (!string.IsNullOrEmpty(lastfilePath) && File.Exists(lastfilePath))
                {
                    HasPreviousRecord = true;
                    HasNextRecord = false;
                    return;
                }
                else
                {
                    HasPreviousRecord = false;
                    HasNextRecord = false;
                    return;
                }
            }
            else if (SelectedChartMode == (int)StatisticsScopeChartMode.Burst)
            {
                // In Burst mode, FilesRecorded is scanned forward for next and backward for
                // previous, counting only entries of the same device whose file still exists. With
                // A1, B1, A2, A3 and A2 current, A3 is next and A1 is previous.
                HasPreviousRecord = false;
                HasNextRecord = false;
                bool recordFound = false;
                foreach (Tuple<string, string> record in this.DataLoader.FilesRecorded)
                {
                    // The check that finds the current entry comes after this test, so the current
                    // entry itself is never taken as next.
                    if (record.Item1.Equals(uniqueIdentifier) && !record.Item2.Equals(lastfilePath) && File.Exists(record.Item2) && recordFound)
                    {
                        HasNextRecord = true;
                        break;
                    }

                    if (record.Item1.Equals(uniqueIdentifier) && record.Item2.Equals(lastfilePath) && File.Exists(record.Item2))
                    {
                        recordFound = true;
                    }
                }

                // Reset before the backward pass, which has to find the current entry again from
                // the other end.
                recordFound = false;
                for (int i = this.DataLoader.FilesRecorded.Count - 1; i >= 0; i--)
                {
                    Tuple<string, string> record = this.DataLoader.FilesRecorded[i];
                    if (record.Item1.Equals(uniqueIdentifier) && !record.Item2.Equals(lastfilePath) && File.Exists(record.Item2) && recordFound)
                    {
                        HasPreviousRecord = true;
                        return;
                    }

                    if (record.Item1.Equals(uniqueIdentifier) && record.Item2.Equals(lastfilePath) && File.Exists(record.Item2))
                    {
                        recordFound = true;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the previous record.
        /// </summary>
        public void LoadPreviousRecord()
        {
            // Does nothing while the loader is busy, or when the source cannot record.
            if (this.Source == null || !(this.Source is RecordData) || !(this.Source is IBaseDevice) || this.DataLoader.IsBusy)
            {
                return;
            }

            string lastfilePath = (this.Source as RecordData).GetLastRecordFilepath();
            string uniqueIdentifier = (this.Source as IBaseDevice).UniqueIdentifier;
            if (SelectedChartMode == (int)StatisticsScopeChartMode.Scope)
            {
                if (!string.IsNullOrEmpty(lastfilePath) && File.Exists(lastfilePath))
                {
                    // From Scope mode, both LoadPreviousRecord and LoadNextRecord switch to Burst
                    // and open the last record.
                    SelectedChartMode = (int)StatisticsScopeChartMode.Burst;
                    Playing = false;
                    ClearResources();
                    LoadRecord(lastfilePath);
                }
            }
            else if (SelectedChartMode == (int)StatisticsScopeChartMode.Burst)
            {
                bool recordFound = false;
                // Walks backward from the newest entry and loads the first earlier file of this
                // device that still exists.
                for (int i = this.DataLoader.FilesRecorded.Count - 1; i >= 0; i--)
                {
                    Tuple<string, string> record = this.DataLoader.FilesRecorded[i];
                    if (record.Item1.Equals(uniqueIdentifier) && !record.Item2.Equals(lastfilePath) && File.Exists(record.Item2) && recordFound)
                    {
                        ClearResources();
                        LoadRecord(record.Item2);
                        break;
                    }

                    if (record.Item1.Equals(uniqueIdentifier) && record.Item2.Equals(lastfilePath) && File.Exists(record.Item2))
                    {
                        recordFound = true;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the next record.
        /// </summary>
        public void LoadNextRecord()
        {
            if (this.Source == null || !(this.Source is RecordData) || !(this.Source is IBaseDevice) || this.DataLoader.IsBusy)
            {
                return;
            }

            string lastfilePath = (this.Source as RecordData).GetLastRecordFilepath();
            string uniqueIdentifier = (this.Source as IBaseDevice).UniqueIdentifier;
            if (SelectedChartMode == (int)StatisticsScopeChartMode.Scope)
            {
                if (!string.IsNullOrEmpty(lastfilePath) && File.Exists(lastfilePath))
                {
                    SelectedChartMode = (int)StatisticsScopeChartMode.Burst;
                    Playing = false;
                    ClearResources();
                    LoadRecord(lastfilePath);
                }
            }
            else if (SelectedChartMode == (int)StatisticsScopeChartMode.Burst)
            {
                bool recordFound = false;
                // Walks forward and loads the first later file of this device that still exists.
                foreach (Tuple<string, string> record in this.DataLoader.FilesRecorded)
                {
                    if (record.Item1.Equals(uniqueIdentifier) && !record.Item2.Equals(lastfilePath) && File.Exists(record.Item2) && recordFound)
                    {
                        ClearResources();
                        LoadRecord(record.Item2);
                        break;
                    }

                    if (record.Item1.Equals(uniqueIdentifier) && record.Item2.Equals(lastfilePath) && File.Exists(record.Item2))
                    {
                        recordFound = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the live recording.
        /// </summary>
        public void StartLiveRecording()
        {
            // Ignored without a RecordData source, or while that source is already recording.
            if (this.Source == null || !(this.Source is RecordData) || (this.Source as RecordData).IsRecording)
            {
                return;
            }

            this.actionQueueSSM.Enqueue(
                () =>
                {
                    // The name is cap_ followed by the local time to the second, placed in
                    // DataLoader.TempFolder. The 100 ksps flag, the Custom (time) stop flag and
                    // the record limits come from the current selections.
                    string filename = this.DataLoader.TempFolder + "\\cap_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                    (this.Source as RecordData).StartRecord(filename, ";", SelectedSampleRate == (int)ScopeSampleModes.Ks100PerSec, SelectedRecordStopAcquisitioType == (int)StatisticsScopeRecordType.Custom, maxRecordSeconds, maxRecordSamples);
                });
        }

        /// <summary>
        /// Finishes the record.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="string" /> instance containing the event data.</param>
        protected override void FinishRecord(object sender, string e)
        {
            // e carries the finished file's path. The base handling runs first, and then the file
            // is loaded for display.
            base.FinishRecord(sender, e);

            LoadRecord(e);
        }

        /// <summary>
        /// Loads the record.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        private void LoadRecord(string filePath)
        {
            // DataLoader.IsBusy is set first, which makes LoadPreviousRecord and LoadNextRecord
            // ignore requests until the load finishes.
            Common.FireActionOnUI(
                                    () =>
                                    {
                                        this.DataLoader.IsBusy = true;
                                    });

            // The load runs on the worker, so it is ordered after any queued clear, such as the
            // ClearResources calls the navigation methods make before loading.
            this.actionQueueSSM.Enqueue(
                () =>
                {
                    try
                    {
                        this.DataLoader.LoadData(this, filePath, ActualCulture);
                        if (this.Source != null && this.Source is IBaseDevice)
                        {
                            string uniqueIdentifier = (this.Source as IBaseDevice).UniqueIdentifier;
                            // A path is registered only once, whichever device recorded it, so the
                            // navigation order follows the order in which files were first loaded.
                            if (this.DataLoader.FilesRecorded.Where(x => x.Item2.Equals(filePath)).Count() == 0)
                            {
                                this.DataLoader.FilesRecorded.Add(new Tuple<string, string>(uniqueIdentifier, filePath));
                            }
                        }

                        // The loaded file becomes the source's last record, which navigation and
                        // IsLastLoggingFileValid compare against.
                        if (this.Source != null && this.Source is RecordData)
                        {
                            (this.Source as RecordData).SetLastRecordFilepath(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.SaveOnLogfile(ex.ToString());
                    }

                    // Runs after success or failure alike, so the busy flag is always cleared and
                    // listeners get RecordLoadReady even when loading threw.
                    Common.FireActionOnUI(
                                        () =>
                                        {
                                            Playing = false;
                                            Recording = false;
                                            this.RecordLoadReady?.Invoke(this, EventArgs.Empty);
                                            this.DataLoader.RealScrollbarX = 0;
                                            this.DataLoader.RealScrollbarWidth = 1;
                                            this.DataLoader.IsBusy = false;
                                            CanLoadPreivousOrNextRecord();
                                        });
                });
        }

        /// <summary>
        /// Starts the burst mode.
        /// </summary>
        public void StartBurstMode()
        {
            // Starts the same recording as StartLiveRecording, with the same file naming and
            // parameters.
            if (this.Source == null || !(this.Source is RecordData) || (this.Source as RecordData).IsRecording)
            {
                return;
            }

            this.actionQueueSSM.Enqueue(
                    () =>
                    {
                        string filename = this.DataLoader.TempFolder + "\\cap_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                        (this.Source as RecordData).StartRecord(filename, ";", SelectedSampleRate == (int)ScopeSampleModes.Ks100PerSec, SelectedRecordStopAcquisitioType == (int)StatisticsScopeRecordType.Custom, maxRecordSeconds, maxRecordSamples);
                    });
        }

        /// <summary>
        /// The measurement position y
        /// </summary>
        private string measurementPosY = "0.000";

        /// <summary>
        /// The position unit
        /// </summary>
        private string posUnit = string.Empty;

        /// <summary>
        /// The measurement position x
        /// </summary>
        private string measurementPosX = "0.000";

        /// <summary>
        /// The y axis title
        /// </summary>
        private string yAxisTitle = "Power (W)";

        /// <summary>
        /// The x axis title
        /// </summary>
        private string xAxisTitle = "Time";

        /// <summary>
        /// Happens on file change, update units etc
        /// </summary>
        /// <param name="csvInfo">
        /// The column and decimal separator.
        /// </param>
        private void UpdateChangeCSVFormatInfo(Tuple<string, string> csvInfo)
        {
            // An empty or unknown column key keeps the current separator.
            foreach (StringKeyValue keyValue in this.PossibleDelimiters)
            {
                if (!string.IsNullOrEmpty(csvInfo.Item1) && csvInfo.Item1.Equals(keyValue.Key))
                {
                    ColumnSeparator = keyValue;
                    break;
                }
            }

            if (ColumnSeparator == null)
            {
                ColumnSeparator = this.DecimalSeparators[0];
            }

            // The same rule applies to the decimal separator. The fallback below applies only when
            // no separator has been set yet.
            foreach (StringKeyValue keyValue in this.DecimalSeparators)
            {
                if (!string.IsNullOrEmpty(csvInfo.Item2) && csvInfo.Item2.Equals(keyValue.Key))
                {
                    DecimalSeparator = keyValue;
                    break;
                }
            }

            if (DecimalSeparator == null)
            {
                if (ColumnSeparator.Key.Equals("CSV"))
                {
                    DecimalSeparator = CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",") ? this.DecimalSeparators[0] : this.DecimalSeparators[1];
                }
                else
                {
                    DecimalSeparator = this.DecimalSeparators[0];
                }
            }
        }

        /// <summary>
        /// Starts the data logging.
        /// </summary>
        /// <param name="msg">The Item1 - source: IBaseDevice
        /// Item2 - session name: string
        /// Item3 - directory of file: string
        /// Item4 - recording daily directory: bool
        /// Item5 - report rate: double.</param>
        public void StartDataLogging(Tuple<object, string, string, bool, double> msg)
        {
            // Only the state is recorded; the message contents are not used here.
            LoggingStarted = true;
        }

        /// <summary>
        /// Stops the data logging.
        /// </summary>
        /// <param name="data">The data.</param>
        public void StopDataLogging(object data)
        {
            LoggingStarted = false;
        }

        /// <summary>
        /// Activates the data collection.
        /// </summary>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        public void ActivateDataCollection(bool activate)
        {
            this.actionQueueSSM.Enqueue(
                () =>
                {
                    // Applied on the worker thread between computations.
                    this.CollectForScope = activate;
                });
        }

        /// <summary>
        /// Determines whether [is data compressed].
        /// </summary>
        /// <returns></returns>
        public bool IsDataCompressed()
        {
            // Uses the same 10,000 threshold above which ComputeMinMaxMean plots grouped min/max
            // points. Position data is counted only for a four-quadrant sensor whose list holds
            // data.
            if (IsFourQSensor && this.LastMeasAndPositions.Count > 0)
            {
                return this.LastMeasAndPositions.Count > 10000;
            }
            else
            {
                return this.LastMeasurements.Count > 10000;
            }
        }

        public bool DataMaxZoomOut { get; set; }

        public double RealScrollbarX { get; set; }

        public void LoadDataBetweenTwoTimeStamps(double firstTime, double secondTime, Action<bool> end, bool moveLeft = false, bool moveRight = false)
        {
            // During recording the request is dropped without calling end.
            if (this.Recording)
            {
                return;
            }

            if (this.IsFourQSensor)
            {
                // Operator precedence matters here: a count between 1 and 10,000, or a busy state,
                // ends the request with end(false). An empty list with no work in progress still
                // goes ahead and finishes with end(true).
                if (this.LastMeasAndPositions.Count > 0 && this.LastMeasAndPositions.Count <= 10000 || this.IsBusy)
                {
                    end(false);
                    this.IsBusy = false;
                    return;
                }
            }
            else
            {
                if (this.LastMeasurements.Count > 0 && this.LastMeasurements.Count <= 10000 || this.IsBusy)
                {
                    end(false);
                    this.IsBusy = false;
                    return;
                }
            }

            // Busy is set before queuing, so a second request that arrives before this one
            // finishes is answered with end(false).
            IsBusy = true;
            this.actionQueueSSM.Enqueue(
                () =>
                {
                    try
                    {
                        if (this.IsFourQSensor && this.LastMeasAndPositions.Count > 0)
                        {
                            // Times are seconds since the first stored reading, which matches the
                            // X values of the chart series.
                            DateTime time1 = this.LastMeasAndPositions.First().Item1;
                            int maxRecordPoints = 0;
                            double maxSecondsFounds = 0;
                            // First pass sizes the window: it counts the samples from firstTime to
                            // secondTime, then past secondTime only while fewer than 5000 are
                            // counted, and keeps the time of the last one counted. The second pass
                            // stops once it goes past that time.
                            foreach (Tuple<DateTime, double, float, float> temp in this.LastMeasAndPositions)
                            {
                                double secondsFromStart = (temp.Item1 - time1).TotalSeconds;
                                if (secondsFromStart >= firstTime && secondsFromStart <= secondTime)
                                {
                                    maxRecordPoints++;
                                    maxSecondsFounds = secondsFromStart;
                                }
                                else if (secondsFromStart > secondTime && maxRecordPoints < 5000)
                                {
                                    maxRecordPoints++;
                                    maxSecondsFounds = secondsFromStart;
                                }
                                else if (maxRecordPoints > 0)
                                {
                                    break;
                                }
                            }

                            // DataMaxZoomOut is true when the window covers the whole series: it
                            // starts at or before firstSeconds and ends at or after lastSeconds.
                            DataMaxZoomOut = (firstTime <= this.firstSeconds && secondTime >= this.lastSeconds);

                            //Minimize the points first if needed
                            List<Tuple<float, double, float, float>> helpListTuple = new List<Tuple<float, double, float, float>>();
                            int savedPoints = 0;
                            // Uses the same grouping as ComputeMinMaxMean, applied to the window's
                            // point count. 12,500 points give divider 2 and rest 2500: 2500 groups
                            // of 3, then 2500 groups of 2, 5000 groups in all. 7000 points give
                            // 2000 groups of 2 followed by 3000 single points. Under 5000 points,
                            // every point is plotted.
                            int divider = maxRecordPoints / 5000;
                            int neededPoints = 0;
                            int rest = 0;
                            if (divider >= 1)
                            {
                                rest = maxRecordPoints - (5000 * divider);
                                this.MaximalCompressRate = divider;
                                if (rest > 0)
                                {
                                    neededPoints = divider + 1;
                                    this.MaximalCompressRate = neededPoints;
                                }
                            }
                            else
                            {
                                divider = 1;
                                this.MaximalCompressRate = divider;
                            }

                            double minScopeYAxis = double.MaxValue;
                            double maxScopeYAxis = double.MinValue;
                            // The previous first and last X values are kept to tell afterwards
                            // whether a pan moved the window. CompressedDataPos must hold data
                            // here; when it is empty, First() throws, the catch logs it and
                            // end(true) still runs.
                            double oldMinXAxis = this.CompressedDataPos.First().Item1;
                            double oldMaxXAxis = this.CompressedDataPos.Last().Item1;

                            this.CompressedDataPos.ClearWithoutNotify();
                            foreach (Tuple<DateTime, double, float, float> temp in this.LastMeasAndPositions)
                            {
                                double secondsFromStart = (temp.Item1 - time1).TotalSeconds;
                                // Points before firstTime are skipped. From there on, each point
                                // is grouped or added until the loop passes the window end found
                                // in the first pass.
                                if (secondsFromStart >= firstTime)
                                {
                                    double localMinLightpower = double.MaxValue;
                                    double localMaxLightpower = double.MinValue;
                                    // The larger groups come first, then groups of divider, or
                                    // single points when divider is 1.
                                    if (rest > 0 && savedPoints < rest)
                                    {
                                        helpListTuple.Add(new Tuple<float, double, float, float>((float)(temp.Item1 - time1).TotalSeconds, temp.Item2, temp.Item3, temp.Item4));
                                        if (helpListTuple.Count == neededPoints)
                                        {
                                            float localMinX = 0, localMaxX = 0;
                                            float localMinXPos, localMinYPos, localMaxXPos, localMaxYPos;
                                            BaseGraphRecordLoader.GetPositionDataPoints(helpListTuple, out localMinX, out localMaxX, out localMinLightpower, out localMaxLightpower,
            out localMinXPos, out localMinYPos, out localMaxXPos, out localMaxYPos);
                                            if (double.IsInfinity(localMinLightpower))
                                            {
                                                localMinLightpower = double.NaN;
                                                localMinXPos = float.NaN;
                                                localMinYPos = float.NaN;
                                            }

                                            if (double.IsInfinity(localMaxLightpower))
                                            {
                                                localMaxLightpower = double.NaN;
                                                localMaxXPos = float.NaN;
                                                localMaxYPos = float.NaN;
                                            }

                                            this.CompressedDataPos.AddItemWithOutNotifiy(
                                                new Tuple<double, double, float, float>(localMinX, localMinLightpower, localMinXPos, localMinYPos));
                                            this.CompressedDataPos.AddItemWithOutNotifiy(
                                                new Tuple<double, double, float, float>(localMaxX, localMaxLightpower, localMaxXPos, localMaxYPos));
                                            // The visible Y range is tracked over every minimum
                                            // and maximum added. NaN values fail the comparisons
                                            // and are ignored.
                                            if (localMinLightpower > maxScopeYAxis)
                                            {
                                                maxScopeYAxis = localMinLightpower;
                                            }

                                            if (localMaxLightpower > maxScopeYAxis)
                                            {
                                                maxScopeYAxis = localMaxLightpower;
                                            }

                                            if (localMinLightpower < minScopeYAxis)
                                            {
                                                minScopeYAxis = localMinLightpower;
                                            }

                                            if (localMaxLightpower < minScopeYAxis)
                                            {
                                                minScopeYAxis = localMaxLightpower;
                                            }

                                            helpListTuple.Clear();
                                            savedPoints++;
                                        }
                                    }
                                    else if (divider > 1)
                                    {
                                        helpListTuple.Add(new Tuple<float, double, float, float>((float)(temp.Item1 - time1).TotalSeconds, temp.Item2, temp.Item3, temp.Item4));
                                        if (helpListTuple.Count == divider)
                                        {
                                            float localMinX = 0, localMaxX = 0;
                                            float localMinXPos, localMinYPos, localMaxXPos, localMaxYPos;
                                            BaseGraphRecordLoader.GetPositionDataPoints(helpListTuple, out localMinX, out localMaxX, out localMinLightpower, out localMaxLightpower,
            out localMinXPos, out localMinYPos, out localMaxXPos, out localMaxYPos);
                                            if (double.IsInfinity(localMinLightpower))
                                            {
                                                localMinLightpower = double.NaN;
                                                localMinXPos = float.NaN;
                                                localMinYPos = float.NaN;
                                            }

                                            if (double.IsInfinity(localMaxLightpower))
                                            {
                                                localMaxLightpower = double.NaN;
                                                localMaxXPos = float.NaN;
                                                localMaxYPos = float.NaN;
                                            }

                                            this.CompressedDataPos.AddItemWithOutNotifiy(
                                                new Tuple<double, double, float, float>(localMinX, localMinLightpower, localMinXPos, localMinYPos));
                                            this.CompressedDataPos.AddItemWithOutNotifiy(
                                                new Tuple<double, double, float, float>(localMaxX, localMaxLightpower, localMaxXPos, localMaxYPos));
                                            if (localMinLightpower > maxScopeYAxis)
                                            {
                                                maxScopeYAxis = localMinLightpower;
                                            }

                                            if (localMaxLightpower > maxScopeYAxis)
                                            {
                                                maxScopeYAxis = localMaxLightpower;
                                            }

                                            if (localMinLightpower < minScopeYAxis)
                                            {
                                                minScopeYAxis = localMinLightpower;
                                            }

                                            if (localMaxLightpower < minScopeYAxis)
                                            {
                                                minScopeYAxis = localMaxLightpower;
                                            }

                                            helpListTuple.Clear();
                                        }
                                    }
                                    else
                                    {
                                        localMinLightpower = temp.Item2;
                                        float localMinXPos = temp.Item3;
                                        float localMinYPos = temp.Item4;

                                        if (double.IsInfinity(localMinLightpower))
                                        {
                                            localMinLightpower = double.NaN;
                                            localMinXPos = float.NaN;
                                            localMinYPos = float.NaN;
                                        }

                                        double localMinX = (temp.Item1 - time1).TotalSeconds;

                                        this.CompressedDataPos.AddItemWithOutNotifiy(
                                               new Tuple<double, double, float, float>(localMinX, localMinLightpower, localMinXPos, localMinYPos));
                                        if (localMinLightpower > maxScopeYAxis)
                                        {
                                            maxScopeYAxis = localMinLightpower;
                                        }

                                        if (localMinLightpower < minScopeYAxis)
                                        {
                                            minScopeYAxis = localMinLightpower;
                                        }
                                    }
                                }

                                // Checked after the point has been handled, so the first point
                                // past the window end is processed too.
                                if (secondsFromStart > maxSecondsFounds)
                                {
                                    break;
                                }
                            }

                            Common.FireActionOnUI(
        () =>
        {
            // When the window holds no finite value, the Y range defaults to 0 to 1.
            if (maxScopeYAxis == double.MinValue)
            {
                maxScopeYAxis = 1.0;
            }

            if (minScopeYAxis == double.MaxValue)
            {
                minScopeYAxis = 0;
            }

            if (MaximumPosScope == double.MinValue)
            {
                MaximumPosScope = 1.0;
            }

            if (MinimumPosScope == double.MaxValue)
            {
                MinimumPosScope = -1;
            }

            // Adds 5 % of the span on each side, so 2..12 becomes 1.5..12.5.
            double valueWithBorders = ((maxScopeYAxis - minScopeYAxis) * 5) / 100;
            MinimumScope = minScopeYAxis - valueWithBorders;
            MaximumScope = maxScopeYAxis + valueWithBorders;
            // The limits are rounded in prefixed units. The maximum is raised to the next whole
            // number above it unless it is a multiple of 10, so 12.5 gives 13 and 47.0 gives 48.
            // Both ends are cast to int, which truncates toward zero, so 1.5 gives 1.
            double factor = MathRanges.GetFactorFromPrefix(UnitPrefix);
            double minToFormat = MinimumScope * factor;
            double maxToFormate = MaximumScope * factor;
            if (MinimumScope != 0)
            {
                double lowerValue = System.Math.Floor(minToFormat / 10.0) * 10;
                if (minToFormat < lowerValue)
                {
                    double addition = System.Math.Floor(lowerValue - minToFormat) + 1;
                    minToFormat = lowerValue - addition;
                }

                MinimumScope = ((int)minToFormat) / factor;
            }

            double heigherV = System.Math.Floor(maxToFormate / 10.0) * 10;
            if (maxToFormate > heigherV)
            {
                double addition = System.Math.Floor(maxToFormate - heigherV) + 1;
                maxToFormate = heigherV + addition;
            }

            MaximumScope = ((int)maxToFormate) / factor;

            // Notifies the chart once, after the whole window has been added without
            // notifications.
            this.CompressedDataPos.NotifiyChange();

            this.MinXAxis = this.CompressedDataPos.First().Item1;
            this.MaxXAxis = this.CompressedDataPos.Last().Item1;

            // A left pan that leaves the first X unchanged increments panLeftCounter, and the
            // right edge works the same way. ReloadLoggingDataPanningLeft and
            // ReloadLoggingDataPanningRight then multiply their step by 10, 100 or 1000. Any
            // movement, the opposite direction or a request that is not a pan resets the counters.
            if (oldMinXAxis == this.MinXAxis)
            {
                if (moveLeft)
                {
                    this.panLeftCounter++;
                }
            }

            if (oldMaxXAxis == this.MaxXAxis)
            {
                if (moveRight)
                {
                    this.panRightCounter++;
                }
            }

            if (oldMinXAxis != this.MinXAxis)
            {
                this.panLeftCounter = 0;
            }

            if (oldMaxXAxis != this.MaxXAxis)
            {
                this.panRightCounter = 0;
            }

            if (!moveLeft && !moveRight)
            {
                this.panLeftCounter = 0;
                this.panRightCounter = 0;
            }

            if (moveLeft)
            {
                this.panRightCounter = 0;
            }

            if (moveRight)
            {
                this.panLeftCounter = 0;
            }

            // Here the start is only floored, without the snap to 0 used in ComputeMinMaxMean. The
            // end uses the same rounding as there.
            this.MinXAxisDisplay = System.Math.Floor(this.MinXAxis);
            double lastValue = System.Math.Floor(this.MaxXAxis);
            if (this.MaxXAxis <= 0.001)
            {
                lastValue = this.MaxXAxis * 10000.0;
                lastValue = System.Math.Ceiling(lastValue) / 10000.0;
            }
            else if (this.MaxXAxis < 1.0)
            {
                lastValue = this.MaxXAxis * 1000.0;
                lastValue = System.Math.Ceiling(lastValue) / 1000.0;
            }
            else if (this.MaxXAxis > lastValue)
            {
                double v1 = (this.MaxXAxis - lastValue) * 1000.0;
                double val = System.Math.Floor(v1 / 100) * 100;
                if (val == 0.0)
                {
                    val = 100;
                    v1 = (val + 10) / 1000.0;
                }
                else
                {
                    if (v1 >= val)
                    {
                        v1 = (val + 10) / 1000.0;
                    }
                }

                lastValue = lastValue + v1;
            }

            this.MaxXAxisDisplay = lastValue;
        });
                        }
                        else if (this.LastMeasurements.Count > 0)
                        {
                            // maximalPointsRead is set to the full list size, which the Reload
                            // methods test against 10,000. The position branch leaves it
                            // unchanged.
                            this.maximalPointsRead = this.LastMeasurements.Count;
                            DateTime time1 = this.LastMeasurements.First().Item1;
                            int maxRecordPoints = 0;
                            double maxSecondsFounds = 0;
                            foreach (Tuple<DateTime, double> temp in this.LastMeasurements)
                            {
                                double secondsFromStart = (temp.Item1 - time1).TotalSeconds;
                                if (secondsFromStart >= firstTime && secondsFromStart <= secondTime)
                                {
                                    maxRecordPoints++;
                                    maxSecondsFounds = secondsFromStart;
                                }
                                else if (secondsFromStart > secondTime && maxRecordPoints < 5000)
                                {
                                    maxRecordPoints++;
                                    maxSecondsFounds = secondsFromStart;
                                }
                                else if (maxRecordPoints > 0)
                                {
                                    break;
                                }
                            }

                            DataMaxZoomOut = (firstTime <= this.firstSeconds && secondTime >= this.lastSeconds);

                            //Minimize the points first if needed
                            List<Tuple<float, double>> helpListTuple = new List<Tuple<float, double>>();
                            int savedPoints = 0;
                            int divider = maxRecordPoints / 5000;
                            int neededPoints = 0;
                            int rest = 0;
                            if (divider >= 1)
                            {
                                rest = maxRecordPoints - (5000 * divider);
                                this.MaximalCompressRate = divider;
                                if (rest > 0)
                                {
                                    neededPoints = divider + 1;
                                    this.MaximalCompressRate = neededPoints;
                                }
                            }
                            else
                            {
                                divider = 1;
                                this.MaximalCompressRate = divider;
                            }

                            double minScopeYAxis = double.MaxValue;
                            double maxScopeYAxis = double.MinValue;

                            double oldMinXAxis = this.CompressedData.First().Item1;
                            double oldMaxXAxis = this.CompressedData.Last().Item1;

                            this.CompressedData.ClearWithoutNotify();
                            foreach (Tuple<DateTime, double> temp in this.LastMeasurements)
                            {
                                double secondsFromStart = (temp.Item1 - time1).TotalSeconds;
                                if (secondsFromStart >= firstTime)
                                {
                                    double localMinLightpower = double.MaxValue;
                                    double localMaxLightpower = double.MinValue;
                                    if (rest > 0 && savedPoints < rest)
                                    {
                                        helpListTuple.Add(new Tuple<float, double>((float)(temp.Item1 - time1).TotalSeconds, temp.Item2));
                                        if (helpListTuple.Count == neededPoints)
                                        {
                                            float localMinX;
                                            float localMaxX;
                                            BaseGraphRecordLoader.GetDataPoints(helpListTuple, out localMinX, out localMaxX, out localMinLightpower, out localMaxLightpower);
                                            if (double.IsInfinity(localMinLightpower))
                                            {
                                                localMinLightpower = double.NaN;
                                            }

                                            if (double.IsInfinity(localMaxLightpower))
                                            {
                                                localMaxLightpower = double.NaN;
                                            }

                                            // Pyro values are placed between zero-valued points
                                            // here too, as in ComputeMinMaxMean.
                                            if (this.isPyroSensor)
                                            {
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX - 0.0000001, 0));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX, localMinLightpower));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX + 0.0000001, 0));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMaxX - 0.0000001, 0));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMaxX, localMaxLightpower));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMaxX + 0.0000001, 0));
                                            }
                                            else
                                            {
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX, localMinLightpower));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMaxX, localMaxLightpower));
                                            }

                                            if (localMinLightpower > maxScopeYAxis)
                                            {
                                                maxScopeYAxis = localMinLightpower;
                                            }

                                            if (localMaxLightpower > maxScopeYAxis)
                                            {
                                                maxScopeYAxis = localMaxLightpower;
                                            }

                                            if (localMinLightpower < minScopeYAxis)
                                            {
                                                minScopeYAxis = localMinLightpower;
                                            }

                                            if (localMaxLightpower < minScopeYAxis)
                                            {
                                                minScopeYAxis = localMaxLightpower;
                                            }

                                            helpListTuple.Clear();
                                            savedPoints++;
                                        }
                                    }
                                    else if (divider > 1)
                                    {
                                        helpListTuple.Add(new Tuple<float, double>((float)(temp.Item1 - time1).TotalSeconds, temp.Item2));
                                        if (helpListTuple.Count == divider)
                                        {
                                            float localMinX;
                                            float localMaxX;
                                            BaseGraphRecordLoader.GetDataPoints(helpListTuple, out localMinX, out localMaxX, out localMinLightpower, out localMaxLightpower);
                                            if (double.IsInfinity(localMinLightpower))
                                            {
                                                localMinLightpower = double.NaN;
                                            }

                                            if (double.IsInfinity(localMaxLightpower))
                                            {
                                                localMaxLightpower = double.NaN;
                                            }

                                            if (this.isPyroSensor)
                                            {
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX - 0.0000001, 0));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX, localMinLightpower));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX + 0.0001, 0));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMaxX - 0.0000001, 0));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMaxX, localMaxLightpower));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMaxX + 0.0000001, 0));
                                            }
                                            else
                                            {
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX, localMinLightpower));
                                                this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMaxX, localMaxLightpower));
                                            }

                                            if (localMinLightpower > maxScopeYAxis)
                                            {
                                                maxScopeYAxis = localMinLightpower;
                                            }

                                            if (localMaxLightpower > maxScopeYAxis)
                                            {
                                                maxScopeYAxis = localMaxLightpower;
                                            }

                                            if (localMinLightpower < minScopeYAxis)
                                            {
                                                minScopeYAxis = localMinLightpower;
                                            }

                                            if (localMaxLightpower < minScopeYAxis)
                                            {
                                                minScopeYAxis = localMaxLightpower;
                                            }

                                            helpListTuple.Clear();
                                        }
                                    }
                                    else
                                    {
                                        localMinLightpower = temp.Item2;
                                        if (double.IsInfinity(localMinLightpower))
                                        {
                                            localMinLightpower = double.NaN;
                                        }

                                        double localMinX = (temp.Item1 - time1).TotalSeconds;
                                        if (this.isPyroSensor)
                                        {
                                            this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX - 0.0000001, 0));
                                            this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX, localMinLightpower));
                                            this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX + 0.0000001, 0));
                                        }
                                        else
                                        {
                                            this.CompressedData.AddItemWithOutNotifiy(new Tuple<double, double>(localMinX, localMinLightpower));
                                        }

                                        if (localMinLightpower > maxScopeYAxis)
                                        {
                                            maxScopeYAxis = localMinLightpower;
                                        }

                                        if (localMinLightpower < minScopeYAxis)
                                        {
                                            minScopeYAxis = localMinLightpower;
                                        }
                                    }
                                }

                                if (secondsFromStart > maxSecondsFounds)
                                {
                                    break;
                                }
                            }

                            Common.FireActionOnUI(
        () =>
        {
            if (maxScopeYAxis == double.MinValue)
            {
                maxScopeYAxis = 1.0;
            }

            if (minScopeYAxis == double.MaxValue)
            {
                minScopeYAxis = 0;
            }

            if (MaximumPosScope == double.MinValue)
            {
                MaximumPosScope = 1.0;
            }

            if (MinimumPosScope == double.MaxValue)
            {
                MinimumPosScope = -1;
            }

            double valueWithBorders = ((maxScopeYAxis - minScopeYAxis) * 5) / 100;
            // For a pyro sensor whose values are all positive, the axis starts at 0. Otherwise it
            // gets the 5 % margin.
            if (minScopeYAxis > 0 && this.isPyroSensor)
            {
                MinimumScope = 0;
            }
            else
            {
                MinimumScope = minScopeYAxis - valueWithBorders;
            }

            MaximumScope = maxScopeYAxis + valueWithBorders;
            double factor = MathRanges.GetFactorFromPrefix(UnitPrefix);
            double minToFormat = MinimumScope * factor;
            double maxToFormate = MaximumScope * factor;

            if (MinimumScope != 0)
            {
                double lowerValue = System.Math.Floor(minToFormat / 10.0) * 10;
                if (minToFormat < lowerValue)
                {
                    double addition = System.Math.Floor(lowerValue - minToFormat) + 1;
                    minToFormat = lowerValue - addition;
                }

                MinimumScope = ((int)minToFormat) / factor;
            }

            double heigherV = System.Math.Floor(maxToFormate / 10.0) * 10;
            if (maxToFormate > heigherV)
            {
                double addition = System.Math.Floor(maxToFormate - heigherV) + 1;
                maxToFormate = heigherV + addition;
            }

            MaximumScope = ((int)maxToFormate) / factor;

            this.CompressedData.NotifiyChange();

            this.MinXAxis = this.CompressedData.First().Item1;
            this.MaxXAxis = this.CompressedData.Last().Item1;

            if (oldMinXAxis == this.MinXAxis)
            {
                if (moveLeft)
                {
                    this.panLeftCounter++;
                }
            }

            if (oldMaxXAxis == this.MaxXAxis)
            {
                if (moveRight)
                {
                    this.panRightCounter++;
                }
            }

            if (oldMinXAxis != this.MinXAxis)
            {
                this.panLeftCounter = 0;
            }

            if (oldMaxXAxis != this.MaxXAxis)
            {
                this.panRightCounter = 0;
            }

            if (!moveLeft && !moveRight)
            {
                this.panLeftCounter = 0;
                this.panRightCounter = 0;
            }

            if (moveLeft)
            {
                this.panRightCounter = 0;
            }

            if (moveRight)
            {
                this.panLeftCounter = 0;
            }

            this.MinXAxisDisplay = System.Math.Floor(this.MinXAxis);

            double lastValue = System.Math.Floor(this.MaxXAxis);
            if (this.MaxXAxis <= 0.001)
            {
                lastValue = this.MaxXAxis * 10000.0;
                lastValue = System.Math.Ceiling(lastValue) / 10000.0;
            }
            else if (this.MaxXAxis < 1.0)
            {
                lastValue = this.MaxXAxis * 1000.0;
                lastValue = System.Math.Ceiling(lastValue) / 1000.0;
            }
            else if (this.MaxXAxis > lastValue)
            {
                double v1 = (this.MaxXAxis - lastValue) * 1000.0;
                double val = System.Math.Floor(v1 / 100) * 100;
                if (val == 0.0)
                {
                    val = 100;
                    v1 = (val + 10) / 1000.0;
                }
                else
                {
                    if (v1 >= val)
                    {
                        v1 = (val + 10) / 1000.0;
                    }
                }

                lastValue = lastValue + v1;
            }

            this.MaxXAxisDisplay = lastValue;
        });
                        }
                    }
                    catch (Exception ex)
                    {
                        this.logger.SaveOnLogfile(ex.ToString());
                    }

                    // end(true) and the clearing of IsBusy run after success, failure or an empty
                    // list alike.
                    Common.FireActionOnUI(
                                        () =>
                                        {
                                            end(true);
                                            this.IsBusy = false;
                                        });
                });
        }

        /// <summary>
        /// Reloads the logging data zoom in.
        /// </summary>
        /// <param name="xPos">The x position.</param>
        /// <param name="xWidth">Width of the x.</param>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <returns></returns>
        public bool ReloadLoggingDataZoomIn(double xPos, double xWidth, out double minTime, out double maxTime)
        {
            minTime = Double.NaN;
            maxTime = Double.NaN;
            // When every point is already plotted (1 to 10,000 read), zooming needs no reload and
            // the method returns false.
            if (this.maximalPointsRead > 0 && this.maximalPointsRead <= 10000)
            {
                return false;
            }

            if (this.CompressedData.Count == 0 && this.CompressedDataPos.Count == 0)
            {
                return false;
            }

            double minX = Double.NaN, maxX = Double.NaN;

            // The scalar series is used when it holds data. The position series is used only when
            // the scalar one is empty.
            if (this.CompressedData.Count > 0)
            {
                minX = this.CompressedData.First().Item1;
                maxX = this.CompressedData.Last().Item1;
            }
            else if (CompressedDataPos.Count > 0)
            {
                minX = this.CompressedDataPos.First().Item1;
                maxX = this.CompressedDataPos.Last().Item1;
            }

            // xPos and xWidth are fractions of the shown span, and the offsets are floored to
            // whole seconds. With 0..100 s, xPos 0.25 and xWidth 0.5 give 25..75 s. With a span of
            // 3.2 s, xPos 0.5 moves the start by only 1 s.
            double worked = (maxX - minX);
            long number = (long)System.Math.Floor(worked * xPos);
            double minT = minX + number;
            number = (long)System.Math.Floor(worked * (xPos + xWidth));
            double maxT = minX + number;

            minTime = minT;
            maxTime = maxT;

            // Clamped to the data bounds that ComputeMinMaxMean recorded.
            if (minTime < firstSeconds)
            {
                minTime = firstSeconds;
            }

            if (maxTime > lastSeconds)
            {
                maxTime = lastSeconds;
            }

            // Succeeds only when both limits are numbers.
            if (!Double.IsNaN(minTime) && !Double.IsNaN(maxTime))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reloads the logging data zoom out.
        /// </summary>
        /// <param name="xPos">The x position.</param>
        /// <param name="xWidth">Width of the x.</param>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <returns></returns>
        public bool ReloadLoggingDataZoomOut(double xPos, double xWidth, out double minTime, out double maxTime)
        {
            minTime = Double.NaN;
            maxTime = Double.NaN;
            if (this.maximalPointsRead > 0 && this.maximalPointsRead <= 10000)
            {
                return false;
            }

            if (this.CompressedData.Count == 0 && this.CompressedDataPos.Count == 0)
            {
                return false;
            }

            double minX = Double.NaN, maxX = Double.NaN;

            if (this.CompressedData.Count > 0)
            {
                minX = this.CompressedData.First().Item1;
                maxX = this.CompressedData.Last().Item1;
            }
            else if (CompressedDataPos.Count > 0)
            {
                minX = this.CompressedDataPos.First().Item1;
                maxX = this.CompressedDataPos.Last().Item1;
            }

            // The full series is already shown, so there is nothing to zoom out to.
            if (minX == this.firstSeconds && maxX == this.lastSeconds)
            {
                return false;
            }

            // Widens by 10 % of the span on each side, so 20..80 s becomes 14..86 s.
            double worked = (maxX - minX);
            double minT = minX - (worked * 0.1);
            double maxT = maxX + (worked * 0.1);

            minTime = minT;
            maxTime = maxT;

            // A request covering the whole view (xPos 0 and xWidth 1) jumps straight to the full
            // series.
            if (xPos == 0 && xWidth == 1)
            {
                minTime = this.firstSeconds;
                maxTime = this.lastSeconds;
            }

            if (minTime < firstSeconds)
            {
                minTime = firstSeconds;
            }

            if (maxTime > lastSeconds)
            {
                maxTime = lastSeconds;
            }

            if (!Double.IsNaN(minTime) && !Double.IsNaN(maxTime))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reloads the logging data panning left.
        /// </summary>
        /// <param name="factor">The factor.</param>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <returns></returns>
        public bool ReloadLoggingDataPanningLeft(double factor, out double minTime, out double maxTime)
        {
            minTime = Double.NaN;
            maxTime = Double.NaN;
            if (this.maximalPointsRead > 0 && this.maximalPointsRead <= 10000)
            {
                return false;
            }

            if (this.CompressedData.Count == 0 && this.CompressedDataPos.Count == 0)
            {
                return false;
            }

            double minX = Double.NaN, maxX = Double.NaN;

            if (this.CompressedData.Count > 0)
            {
                minX = this.CompressedData.First().Item1;
                maxX = this.CompressedData.Last().Item1;
            }
            else if (CompressedDataPos.Count > 0)
            {
                minX = this.CompressedDataPos.First().Item1;
                maxX = this.CompressedDataPos.Last().Item1;
            }

            // No left pan when the window already starts at the first shown time or at the data
            // start.
            if (minX <= this.firstTimeMaxZoomOut || minX <= firstSeconds)
            {
                return false;
            }

            double worked = (maxX - minX);
            // Consecutive left pans that did not move the window scale the step: counter 1 gives
            // ×10, 2 gives ×100, and 3 or more gives ×1000.
            if (this.panLeftCounter > 2)
            {
                factor = factor * 1000;
            }
            else if (this.panLeftCounter > 1)
            {
                factor = factor * 100;
            }
            else if (this.panLeftCounter > 0)
            {
                factor = factor * 10;
            }
            double movePoints = worked * factor;
            // Steps of 1.2 s or less become 1.5 s. A 10 s window with factor 0.1 would move 1 s,
            // so it moves 1.5 s. After one pan that did not move the window, factor 1 moves it 10
            // s.
            if (movePoints <= 1.2)
            {
                movePoints = 1.5;
            }

            // Both ends move by the same amount before clamping. Near the start, the clamp narrows
            // the window instead of stopping it.
            double minT = minX - movePoints;
            double maxT = maxX - movePoints;

            minTime = minT;
            maxTime = maxT;

            if (minTime < firstSeconds)
            {
                minTime = firstSeconds;
            }

            if (maxTime > lastSeconds)
            {
                maxTime = lastSeconds;
            }

            if (!Double.IsNaN(minTime) && !Double.IsNaN(maxTime))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reloads the logging data panning right.
        /// </summary>
        /// <param name="factor">The factor.</param>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <returns></returns>
        public bool ReloadLoggingDataPanningRight(double factor, out double minTime, out double maxTime)
        {
            minTime = Double.NaN;
            maxTime = Double.NaN;
            if (this.maximalPointsRead > 0 && this.maximalPointsRead <= 10000)
            {
                return false;
            }

            if (this.CompressedData.Count == 0 && this.CompressedDataPos.Count == 0)
            {
                return false;
            }

            double minX = Double.NaN, maxX = Double.NaN;

            if (this.CompressedData.Count > 0)
            {
                minX = this.CompressedData.First().Item1;
                maxX = this.CompressedData.Last().Item1;
            }
            else if (CompressedDataPos.Count > 0)
            {
                minX = this.CompressedDataPos.First().Item1;
                maxX = this.CompressedDataPos.Last().Item1;
            }

            // Mirror of the left pan: it stops at the last shown time or at the data end.
            if (maxX >= this.lastTimeMaxZoomOut || maxX >= lastSeconds)
            {
                return false;
            }

            double worked = (maxX - minX);
            // The same escalation as panning left, driven by panRightCounter.
            if (this.panRightCounter > 2)
            {
                factor = factor * 1000;
            }
            else if (this.panRightCounter > 1)
            {
                factor = factor * 100;
            }
            else if (this.panRightCounter > 0)
            {
                factor = factor * 10;
            }
            double movePoints = worked * factor;
            if (movePoints <= 1.2)
            {
                movePoints = 1.5;
            }

            // Near the end, clamping the upper limit narrows the window.
            double minT = minX + movePoints;
            double maxT = maxX + movePoints;

            minTime = minT;
            maxTime = maxT;

            if (minTime < firstSeconds)
            {
                minTime = firstSeconds;
            }

            if (maxTime > lastSeconds)
            {
                maxTime = lastSeconds;
            }

            if (!Double.IsNaN(minTime) && !Double.IsNaN(maxTime))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes the rect of selected time spans.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="t1">The t1.</param>
        /// <param name="t2">The t2.</param>
        /// <param name="x">The x.</param>
        /// <param name="width">The width.</param>
        public void ComputeRectOfSelectedTimeSpans(double start, double end, double t1, double t2, out double x, out double width)
        {
            // Converts times t1..t2 into fractions of start..end. With 0..100, t1 20 and t2 50
            // give x 0.2 and width 0.3. When end equals start, the division by zero yields
            // infinity or NaN.
            double totalTime = (end - start);
            x = ((t1 - start) / totalTime);
            width = ((t2 - start) / totalTime) - x;
        }

        /// <summary>
        /// Computes the range of selected time spans.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        public void ComputeRangeOfSelectedTimeSpans(double start, double end, out double minimum, out double maximum)
        {
            // Fractions relative to the full series bounds from ComputeMinMaxMean. firstSeconds 0,
            // lastSeconds 200, start 50 and end 150 give 0.25 and 0.75.
            double totalTime = (this.lastSeconds - this.firstSeconds);
            minimum = ((start - this.firstSeconds) / totalTime);
            maximum = ((end - this.firstSeconds) / totalTime);
        }

        /// <summary>
        /// Computes the time spans of selected range.
        /// </summary>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public void ComputeTimeSpansOfSelectedRange(double minimum, double maximum, out double start, out double end)
        {
            // The inverse mapping, spanning firstSeconds to lastTimeMaxZoomOut, the last emitted
            // chart time. A span of 0..200 with 0.25 and 0.75 gives 50 and 150.
            double totalTime = (this.lastTimeMaxZoomOut - this.firstSeconds);
            start = this.firstSeconds + (totalTime * minimum);
            end = this.firstSeconds + (totalTime * maximum);
        }

        /// <summary>
        /// Computes the time spans of selected range.
        /// </summary>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <param name="mimRange">The mim range.</param>
        /// <param name="maxRange">The maximum range.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public void ComputeTimeSpansOfSelectedRange(double minTime, double maxTime, double mimRange, double maxRange, out double start, out double end)
        {
            // Maps fractions onto any given span, so 10..30 with 0.5 and 1 gives 20 and 30.
            double totalTime = (maxTime - minTime);
            start = minTime + (totalTime * mimRange);
            end = minTime + (totalTime * maxRange);
        }

        /// <summary>
        /// Instances the property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on any property change of the localization dictionary and relabels the decimal
            // separator entries from their US names.
            foreach (StringKeyValue keyValue in this.DecimalSeparators)
            {
                keyValue.CustomValue = LocalizationProvider.GetLocalizedValue(keyValue.USValue);
            }

            // The culture is switched on the worker thread, so actions queued ahead of this one,
            // such as a pending record load, still use the previous culture.
            this.actionQueueSSM.Enqueue(
                                        () =>
                                        {
                                            this.actualCulture = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ? new CultureInfo("de-DE", false) : new CultureInfo("en-US", false);
                                        });
        }

        /// <summary>
        /// The delimiters
        /// </summary>
        private StringKeyValue columnSeparator;

        /// <summary>
        /// The decimal separators
        /// </summary>
        private StringKeyValue decimalSeparator;

        /// <summary>
        /// Gets or sets the column separator.
        /// </summary>
        /// <value>
        /// The column separator.
        /// </value>
        public StringKeyValue ColumnSeparator
        {
            get
            {
                return columnSeparator;
            }
            set
            {
                // No equality guard, so every assignment notifies, including re-selections in
                // ApplyNewSettings and UpdateChangeCSVFormatInfo.
                columnSeparator = value;
                RaisePropertyChanged(nameof(ColumnSeparator));
            }
        }

        /// <summary>
        /// Gets or sets the decimal separator.
        /// </summary>
        /// <value>
        /// The decimal separator.
        /// </value>
        public StringKeyValue DecimalSeparator
        {
            get
            {
                return decimalSeparator;
            }
            set
            {
                // Also without a guard, so every assignment notifies. SendNewCSVFormat publishes
                // this entry's key.
                decimalSeparator = value;
                RaisePropertyChanged(nameof(DecimalSeparator));
            }
        }

        /// <summary>
        /// The hide CSV settings
        /// </summary>
        private bool hideCSVsettings;

        /// <summary>
        /// Gets or sets a value indicating whether [hide CSV settings].
        /// </summary>
        ///   <c>true</c> if [hide CSV settings]; otherwise, <c>false</c>.
        public bool HideCSVsettings
        {
            // Kept across sessions: CloseAppMethod stores it, and ApplyNewSettings restores it.
            get
            {
                return hideCSVsettings;
            }

            set
            {
                if (hideCSVsettings == value)
                {
                    return;
                }

                hideCSVsettings = value;
                RaisePropertyChanged(nameof(HideCSVsettings));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether[logging started].
        /// </summary>
        ///   <c>true</c> if[logging started]; otherwise, <c>false</c>.
        public bool LoggingStarted { get; set; }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public string SelectedDirectoryPath { get; set; }

        /// <summary>
        /// The enable chart
        /// </summary>
        private bool enableChart;

        /// <summary>
        /// Gets or sets a value indicating whether [enable chart].
        /// </summary>
        ///   <c>true</c> if [enable chart]; otherwise, <c>false</c>.
        public bool EnableChart
        {
            // Set true when the scalar ComputeMinMaxMean publishes a rebuilt series.
            get
            {
                return enableChart;
            }

            set
            {
                if (enableChart == value)
                {
                    return;
                }

                enableChart = value;
                RaisePropertyChanged(nameof(EnableChart));
            }
        }
    }
}
