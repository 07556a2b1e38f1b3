/*
 * Loads a recorded power-meter measurement file into bindable chart data and drives zooming and
 * panning over it. SendPathOfFileToLoad reads a file's first lines to pick a FileType and
 * publishes a LoadMeasurementFileRequest, which this class itself subscribes to with
 * LoadNewMeasurement. LoadNewMeasurement reads the header and samples on a background task and
 * pushes results to the UI thread through Common.FireActionOnUI. Data holds the points currently
 * shown and DataZoomedOut the full-range set. The zoom, pan and reset methods hand both lists,
 * plus shared compression and state fields, to ChartManager, while ChartSettingsChanged and
 * LocalizeDictionaryChanged recompute axis limits, unit prefixes and titles.
 */
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.LoadedData;
using Thorlabs.PMGUI.SharedResources;
using WPFLocalizeExtension.Engine;
using System.Threading.Tasks;

namespace Thorlabs.PMGUI.LoadedData.ViewModels
{
    public class LoadedDataManager : BindableBase
    {
        /// <summary>
        /// Used in the constructor to subscribe to UpdateSettings, CloseApplication and
        /// LoadMeasurementFileRequest, and later to publish SaveSettings on close and
        /// LoadMeasurementFileRequest from SendPathOfFileToLoad.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Each load, zoom and pan failure below is reported twice: as a log file line and as a
        /// localized status bar key such as "CouldntLoadFile" or "FailedZoomIn".
        /// </summary>
        private readonly IMessenger logger;

        /// <summary>
        /// Copy of FolderPath taken on the UI thread once chart settings exist for a tabular file;
        /// UpdateCurrentlyStoredChartSettings writes it into each rebuilt ChartSettings so the path
        /// survives replacing the settings object.
        /// </summary>
        private string realFolderPath = string.Empty;

        /// <summary>
        /// Column separator for sample lines. The ';' default is replaced by Item6 of the header
        /// meta information on each tabular load and is then passed to every ChartManager reload
        /// during zoom and pan.
        /// </summary>
        private char usedDelimiter = ';';

        /// <summary>
        /// Point budget for one chart dataset. The compression step is derived from it as
        /// ceil(SamplesSaved * 2 / 8000), so 20000 samples give a step of 5 and 100 samples a step
        /// of 1; CompressList runs only when more than 8000 points were read.
        /// </summary>
        private const int arraySize = 8000;
        /// <summary>
        /// Equals 604800; it becomes maxMeasurementsPerFile for Monitoring loads and is passed
        /// directly to the zoom-out recalculation.
        /// </summary>
        private const int maxMeasurementsPerPMGUIFile = 7 * 24 * 60 * 60;
        /// <summary>
        /// Each of these products equals 8640000. The PM400 value is the constructor default and is
        /// used for PM400 and PM100D loads; the scope value is used for PM5020 loads.
        /// </summary>
        private const int maxMeasurementsPerPM400File = 100 * 24 * 60 * 60;
        private const int maxMeasurementsPerPM5020File = 100 * 24 * 60 * 60;
        private const int maxMeasurementsPerPM5020ScopeFile = 100 * 24 * 60 * 60;


        /// <summary>
        /// Passed by reference into every ChartManager zoom, pan and reset call, which may change
        /// it; IsPanningRightPossible and IsZoomOutPossible read it back.
        /// </summary>
        private bool keepUpdatingData;

        /// <summary>
        /// Set by the zoom-in methods, from the argument or to true, then passed by reference to
        /// the zoom-out and reset calls and read by IsZoomOutPossible.
        /// </summary>
        private bool isZoomedIn;

        /// <summary>
        /// Handed to ChartManager for zoom-in and panning; LoadNewMeasurement picks it per file
        /// type and ClearData resets it to the Monitoring value.
        /// </summary>
        private int maxMeasurementsPerFile;

        /// <summary>
        /// Compression step of the full-range DataZoomedOut set. It is computed once per load and
        /// not changed by zooming, so the pan checks can compare the current density against the
        /// original one.
        /// </summary>
        private int amountOfItemsToCompressBeforeAddingANewValueZoomedOutData;

        /// <summary>
        /// Compression step of the dataset currently in Data. It starts equal to the zoomed-out
        /// step and is passed by reference to zoom-in, zoom-out and reset, so ChartManager can
        /// change it as the view changes.
        /// </summary>
        private int amountOfItemsToCompressBeforeAddingANewValue;

        /// <summary>
        /// True only when a Monitoring load points at a single .csv file; it is forwarded to the
        /// meta information reader and to every ChartManager reload to select that file layout.
        /// </summary>
        private bool isSingleCSVNotPM400File;

        /// <summary>
        /// FileIndex values of the lines selected in each chart's settings, rebuilt on load and in
        /// ChartSettingsChanged; they choose which value columns feed the minimum/maximum
        /// calculation.
        /// </summary>
        private List<int> columnIndezeesMeasurementTypeChartOne;
        private List<int> columnIndezeesMeasurementTypeChartTwo;

        /// <summary>
        /// Largest value of the selected columns per chart, fed to ComputeMeasurementUnitPrefix;
        /// the double.MinValue start is overwritten once a load reaches the limits calculation.
        /// </summary>
        private double maxValueFirstChart;
        private double maxValueSecondChart;

        /// <summary>
        /// Unit symbol (Item3) and unit name (Item2) of AvailableMeasurements behind each chart,
        /// cached so LocalizeDictionaryChanged can rebuild the y-axis titles without rereading the
        /// file.
        /// </summary>
        private string unitFirstChart;

        private string unitSecondChart;

        private string unitNameFirstChart;

        private string unitNameSecondChart;

        /// <summary>
        /// One entry per value column of the file header, read as (device, parameter, unit) by
        /// SetParameterInSettingsManager; a chart line's FileIndex indexes into this list.
        /// </summary>
        public List<Tuple<string, string, string>> AvailableMeasurements;

        /// <summary>
        /// Unit symbols of AvailableMeasurements in the same order, so units[FileIndex] gives a
        /// column's unit; ChartSettingsChanged stops early while it is empty.
        /// </summary>
        private List<string> units;



        /// <summary>
        /// Recording start parsed from the header by ParseStartTime; it goes to the initial read
        /// and to each ChartManager reload, whereas StartTime is taken from the first sample read.
        /// </summary>
        private DateTime actualMeasurementStartTime;

        /// <summary>
        /// Parses and formats numbers with '.' as decimal separator, independent of the UI culture.
        /// </summary>
        private NumberFormatInfo formatProvider { get; } = new NumberFormatInfo() { NumberDecimalSeparator = "." };

        /// <summary>
        /// Carries the legend and marker flags to SaveSettings on close; the constructor sets
        /// FullClassNameWithDll to the type name, a comma and the assembly name, and
        /// UniqueIdentifier to "None".
        /// </summary>
        private LoadChartSettings loadChartSettings;

        private string title;

        private Visibility defaultView;

        /// <summary>
        /// Receives the output of ChartManager.CompressList during load; the zoom, pan and reset
        /// methods use fresh local lists instead of this one.
        /// </summary>
        public List<Tuple<DateTime, List<double>>> helperList;

        private bool activateLegend = true;

        private bool activateMarker = true;

        /// <summary>
        /// Backing fields of the y-axis limits; the public setters are fed by UpdateMinMaxYValues,
        /// which adds 5% padding on each side.
        /// </summary>
        private double firstMaximumY;

        private double firstMinimumY;

        private double secondMaximumY;

        private double secondMinimumY;

        /// <summary>
        /// Raised to true when a load starts and around ResetZoom; the load continuation sets it
        /// back to false when the task ends, whatever the outcome.
        /// </summary>
        private bool isBusy;

        private string yAxisFirstChartTitle;

        private string yAxisSecondChartTitle;

        /// <summary>
        /// Numeric format string for axis labels; "0.00" shows two decimals.
        /// </summary>
        private string yAxisResolution = "0.00";

        private string prefixFirstChart;

        private string prefixSecondChart;

        /// <summary>
        /// True when the localization culture name is exactly "de-DE"; set in the constructor and
        /// again on each culture change.
        /// </summary>
        private bool isGerman;

        /// <summary>
        /// StartTime and EndTime hold the times of the first and last sample, and the string fields
        /// hold their DateTimeParser text, which LocalizeDictionaryChanged refreshes.
        /// </summary>
        private DateTime startTime;

        private string startTimeString;

        private DateTime endTime;

        private string endTimeString;

        private string folderPath;

        private TimeSpan elapsedTime;

        private double loggingInterval;

        private string loggingIntervalString;

        private int samplesSaved;

        private bool isPM100DFile;

        /// <summary>
        /// Localized "DataViewer" text; LocalizeDictionaryChanged falls back to "Data Viewer" if
        /// the lookup throws.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                if (this.title == value)
                {
                    return;
                }
                this.title = value;
                base.RaisePropertyChanged("Title");
            }
        }

        public Thickness Margin { get; set; }

        /// <summary>
        /// Collapsed as soon as LoadNewMeasurement starts and not set visible again in this class.
        /// </summary>
        public Visibility DefaultView
        {
            get
            {
                return this.defaultView;
            }
            set
            {
                if (this.defaultView == value)
                {
                    return;
                }
                this.defaultView = value;
                base.RaisePropertyChanged("DefaultView");
            }
        }

        public DataChartSettingsManager ChartSettingsManager { get; set; }

        /// <summary>
        /// Raised on the UI thread once data, header entries and, for tabular files, prefixes and
        /// titles are in place, so the view can redraw.
        /// </summary>
        public event EventHandler UpdateChartInformation;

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
                base.RaisePropertyChanged("ActivateLegend");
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
                base.RaisePropertyChanged("ActivateMarker");
            }
        }

        /// <summary>
        /// Header entries of the loaded file; LocalizeDictionaryChanged relabels each entry's
        /// WavelengthName.
        /// </summary>
        public ObservableCollectionFast<HeaderInformation> PowermeterInformation { get; set; }

        /// <summary>
        /// Points currently shown. ChartManager rewrites it when zooming or panning, and the
        /// visible-time lookups in the zoom and pan methods map rectangle positions against it.
        /// </summary>
        public ObservableCollectionFast<Tuple<DateTime, List<double>>> Data { get; set; }

		/// <summary>
		/// Receives the same points as Data at load and serves as the full-range set for zoom-out,
		/// reset and the pan checks; while it is empty ChartSettingsChanged does nothing.
		/// </summary>
		public List<Tuple<DateTime, List<double>>> DataZoomedOut { get; set; }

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
                base.RaisePropertyChanged("FirstMaximumY");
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
                base.RaisePropertyChanged("FirstMinimumY");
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
                base.RaisePropertyChanged("SecondMaximumY");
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
                base.RaisePropertyChanged("SecondMinimumY");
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
                base.RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Replaced by a new instance on load, in UpdateCurrentlyStoredChartSettings and in
        /// ClearData, so a reference to an older instance does not follow later changes.
        /// </summary>
        public ChartSettings ChartSettings { get; set; }

        public string YAxisFirstChartTitle
        {
            get
            {
                return this.yAxisFirstChartTitle;
            }
            set
            {
                if (this.yAxisFirstChartTitle == value)
                {
                    return;
                }
                this.yAxisFirstChartTitle = value;
                base.RaisePropertyChanged("YAxisFirstChartTitle");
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
                if (this.yAxisSecondChartTitle == value)
                {
                    return;
                }
                this.yAxisSecondChartTitle = value;
                base.RaisePropertyChanged("YAxisSecondChartTitle");
            }
        }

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
                base.RaisePropertyChanged("YAxisResolution");
            }
        }

        public string PrefixFirstChart
        {
            get
            {
                return this.prefixFirstChart;
            }
            set
            {
                if (this.prefixFirstChart == value)
                {
                    return;
                }
                this.prefixFirstChart = value;
                base.RaisePropertyChanged("PrefixFirstChart");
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
                if (this.prefixSecondChart == value)
                {
                    return;
                }
                this.prefixSecondChart = value;
                base.RaisePropertyChanged("PrefixSecondChart");
            }
        }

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
                base.RaisePropertyChanged("IsGerman");
            }
        }

		public DateTime StartTime
		{
            get
            {
                return this.startTime;
            }
            set
            {
                if (this.startTime == value)
                {
                    return;
                }
                this.startTime = value;
                base.RaisePropertyChanged("StartTime");
            }
        }

		public string StartTimeString
		{
            get
            {
                return this.startTimeString;
            }
            set
            {
                if (this.startTimeString == value)
                {
                    return;
                }
                this.startTimeString = value;
                base.RaisePropertyChanged("StartTimeString");
            }
        }

		public DateTime EndTime
		{
            get
            {
                return this.endTime;
            }
            set
            {
                if (this.endTime == value)
                {
                    return;
                }
                this.endTime = value;
                base.RaisePropertyChanged("EndTime");
            }
        }

		public string EndTimeString
		{
            get
            {
                return this.endTimeString;
            }
            set
            {
                if (this.endTimeString == value)
                {
                    return;
                }
                this.endTimeString = value;
                base.RaisePropertyChanged("EndTimeString");
            }
        }

		public string FolderPath
		{
            get
            {
                return this.folderPath;
            }
            set
            {
                if (this.folderPath == value)
                {
                    return;
                }
                this.folderPath = value;
                base.RaisePropertyChanged("FolderPath");
            }
        }

		/// <summary>
		/// Holds the name with extension for device and graph-record files but without extension
		/// for a single Monitoring .csv; the zoom and pan methods pass FolderPath + "\\" + FileName
		/// on to ChartManager.
		/// </summary>
		public string FileName { get; set; }

		public TimeSpan ElapsedTime
		{
            get
            {
                return this.elapsedTime;
            }
            set
            {
                if (this.elapsedTime == value)
                {
                    return;
                }
                this.elapsedTime = value;
                base.RaisePropertyChanged("ElapsedTime");
            }
        }

		/// <summary>
		/// Interval between samples in seconds, since SamplesSaved divides the elapsed TotalSeconds
		/// by it; 0 makes SamplesSaved fall back to the count of lines read.
		/// </summary>
		public double LoggingInterval 
		{
            get
            {
                return this.loggingInterval;
            }
            set
            {
                if (this.loggingInterval == value)
                {
                    return;
                }
                this.loggingInterval = value;
                base.RaisePropertyChanged("LoggingInterval");
            }
        }

		public string LoggingIntervalString
		{
            get
            {
                return this.loggingIntervalString;
            }
            set
            {
                if (this.loggingIntervalString == value)
                {
                    return;
                }
                this.loggingIntervalString = value;
                base.RaisePropertyChanged("LoggingIntervalString");
            }
        }

		/// <summary>
		/// Estimated sample count of the recording; it is the input of both compression steps.
		/// </summary>
		public int SamplesSaved
		{
            get
            {
                return this.samplesSaved;
            }
            set
            {
                if (this.samplesSaved == value)
                {
                    return;
                }
                this.samplesSaved = value;
                base.RaisePropertyChanged("SamplesSaved");
            }
        }

        /// <summary>
        /// Set on the UI thread after each load completes; ConvertPM100DFile also checks
        /// LoadedFileType itself.
        /// </summary>
        public bool IsPM100DFile
        {
            get
            {
                return this.isPM100DFile;
            }
            set
            {
                if (this.isPM100DFile == value)
                {
                    return;
                }
                this.isPM100DFile = value;
                base.RaisePropertyChanged("IsPM100DFile");
            }
        }

        /// <summary>
        /// Names listed for the loaded measurement: the single file name, or, for a Monitoring
        /// folder, every .csv whose base name contains the first .tcsv file's base name.
        /// </summary>
        public ObservableCollection<string> FilesToLoad { get; set; }

        /// <summary>
        /// Holds and loads GraphRecord and GraphRecordPM5020 data; ClearData empties its Data,
        /// DataCHs and DataWithPos and clears DataLoaded.
        /// </summary>
        public GraphRecordLoader GraphRecord { get; }

		/// <summary>
		/// Set from the request in LoadNewMeasurement, reset to None by ClearData, and forwarded to
		/// every ChartManager reload so it can pick the file layout.
		/// </summary>
		public FileType LoadedFileType { get; set; }

        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException for either missing dependency before any state is built,
        /// then creates empty collections and default settings and wires the event and culture
        /// handlers.
        /// </summary>
        public LoadedDataManager(IEventAggregator eventAggregator, IMessenger logger)
        {
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("EventAggregator parameter has no valid object.");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("Logger parameter has no valid object.");
            }

            this.eventAggregator = eventAggregator;
            this.logger = logger;

            this.FilesToLoad = new ObservableCollection<string>();

            this.ChartSettingsManager = new DataChartSettingsManager(logger);
            this.Data = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
            this.DataZoomedOut = new List<Tuple<DateTime, List<double>>>();
            this.helperList = new List<Tuple<DateTime, List<double>>>();
            this.GraphRecord = new GraphRecordLoader(this.logger);
            this.PowermeterInformation = new ObservableCollectionFast<HeaderInformation>();
            this.ChartSettings = new ChartSettings();

            this.units = new List<string>();

            this.IsBusy = false;

            this.LoadedFileType = FileType.None;
            this.isSingleCSVNotPM400File = false;

            this.columnIndezeesMeasurementTypeChartOne = new List<int>();
            this.columnIndezeesMeasurementTypeChartTwo = new List<int>();

            this.maxValueFirstChart = double.MinValue;
            this.maxValueSecondChart = double.MinValue;

            this.maxMeasurementsPerFile = maxMeasurementsPerPM400File;

            this.actualMeasurementStartTime = new DateTime();

            this.loadChartSettings = new LoadChartSettings();
            this.loadChartSettings.FullClassNameWithDll = typeof(LoadChartSettings).ToString() + "," + typeof(LoadChartSettings).Assembly.GetName().Name;
            this.loadChartSettings.UniqueIdentifier = "None";

            this.Title = LocalizationProvider.GetLocalizedValue("DataViewer");
            this.Margin = new Thickness(0, 0, 0, 0);

            // The null-conditional skips a subscription if GetEvent returns null. Subscribing to
            // LoadMeasurementFileRequest means a publish from SendPathOfFileToLoad comes back into
            // LoadNewMeasurement on this instance.
            this.eventAggregator.GetEvent<UpdateSettings>()?.Subscribe(this.UpdateManagerSettings);
            this.eventAggregator.GetEvent<CloseApplication>()?.Subscribe(this.CloseEvent);
            this.eventAggregator.GetEvent<LoadMeasurementFileRequest>()?.Subscribe(this.LoadNewMeasurement);
            this.IsGerman = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ? true : false;
            // On any localization change the title, axis titles, header labels and time strings
            // are rebuilt.
            LocalizeDictionary.Instance.PropertyChanged += this.LocalizeDictionaryChanged;
        }

        #endregion

        /// <summary>
        /// Loads the file named in Item1 as the FileType in Item2. Each branch fills
        /// currentMetaInformation, a tuple of start time, end time, logging interval text, header
        /// entries, available measurements and delimiter, then either the graph-record loader or
        /// the tabular reader takes over.
        /// </summary>
        public void LoadNewMeasurement(Tuple<string, FileType> fileData)
        {
            if (this.DefaultView != Visibility.Collapsed)
            {
                this.DefaultView = Visibility.Collapsed;
            }

            // Set on the calling thread before the task starts, so the view shows the busy state
            // at once.
            this.IsBusy = true;

            // Runs the file work off the UI thread; every change to bound collections or UI-bound
            // state inside is queued through Common.FireActionOnUI.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Previous data, header entries, settings and units are cleared on the UI
                    // thread before anything new is added.
                    Common.FireActionOnUI(() =>
                    {
                        this.FilesToLoad.Clear();
                        this.ClearData();
                    });
                    string path = fileData.Item1;
                    this.LoadedFileType = fileData.Item2;
                    Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char> currentMetaInformation = null;
                    if (this.LoadedFileType == FileType.PM400)
                    {
                        this.isSingleCSVNotPM400File = false;
                        // FileName is the last segment after '\\' and FolderPath the text before
                        // that separator, e.g. "C:\\m\\a.txt" gives "a.txt" and "C:\\m".
                        this.FileName = path.Split('\\').Last();
                        this.FolderPath = path.Substring(0, path.Length - FileName.Length - 1);
                        Common.FireActionOnUI(() => { this.FilesToLoad.Add(this.FileName); });

                        // A failed header read returns from the task; the continuation still runs
                        // and clears IsBusy.
                        try
                        {
                            currentMetaInformation = MeasurementFileLoader.DetermineMeasurementMetaInformationPM400File(path);
                        }
                        catch
                        {
                            this.logger.SaveOnLogfile("Couldn't load " + path);
                            this.logger.DisplayOnStatusBar("CouldntLoadFile", Prism.Logging.Category.Info, path);
                            return;
                        }

                        // Takes the first space-separated token of Item3 and divides it by 1000,
                        // so a header value starting "500 " gives 0.5 and LoggingIntervalString
                        // "0.50"; this token is converted with the current culture.
                        this.LoggingInterval = Convert.ToDouble(currentMetaInformation.Item3.Split(' ')[0]) / 1000;
                        this.LoggingIntervalString = this.LoggingInterval.ToString("F2", CultureInfo.InvariantCulture);
                        this.maxMeasurementsPerFile = maxMeasurementsPerPM400File;
                    }
                    else if (this.LoadedFileType == FileType.PM100D)
                    {
                        this.isSingleCSVNotPM400File = false;
                        this.FileName = path.Split('\\').Last();
                        this.FolderPath = path.Substring(0, path.Length - FileName.Length - 1);
                        Common.FireActionOnUI(() => { this.FilesToLoad.Add(this.FileName); });

                        try
                        {
                            currentMetaInformation = MeasurementFileLoader.DetermineMeasurementMetaInformationPM100DFile(path);
                        }
                        catch
                        {
                            this.logger.SaveOnLogfile("Couldn't load " + path);
                            this.logger.DisplayOnStatusBar("CouldntLoadFile", Prism.Logging.Category.Info, path);
                            return;
                        }
                        // For PM100D files the whole Item3 string is the number, divided by 1000
                        // as for PM400.
                        this.LoggingInterval = Convert.ToDouble(currentMetaInformation.Item3) / 1000;
                        this.LoggingIntervalString = this.LoggingInterval.ToString("F2", CultureInfo.InvariantCulture);
                        this.maxMeasurementsPerFile = maxMeasurementsPerPM400File;
                    }
                    else if (fileData.Item2 == FileType.Monitoring || fileData.Item2 == FileType.MonitoringFolder)
                    {
                        // A path ending in "csv" is loaded as one file and marks
                        // isSingleCSVNotPM400File.
                        if (fileData.Item1.EndsWith("csv"))
                        {
                            path = fileData.Item1;
                            this.FileName = Path.GetFileNameWithoutExtension(path);
                            Common.FireActionOnUI(() => { this.FilesToLoad.Add(this.FileName); });
                            this.FolderPath = Path.GetDirectoryName(fileData.Item1);
                            this.isSingleCSVNotPM400File = true;
                        }
                        else if (Directory.Exists(fileData.Item1))
                        {
                            var filename = fileData.Item1;
                            var files = Directory.GetFiles(filename, "*.tcsv");
                            // A folder without any .tcsv file ends the load here without a status
                            // message.
                            if (files == null || files.Length == 0)
                            {
                                return;
                            }
                            path = files[0];
                            string tcsvFile = Path.GetFileNameWithoutExtension(path);
                            this.isSingleCSVNotPM400File = false;

                            this.FolderPath = fileData.Item1;

                            files = Directory.GetFiles(filename, "*.csv");
                            Common.FireActionOnUI(() =>
                            {
                                foreach (var file in files)
                                {
                                    var temp = Path.GetFileNameWithoutExtension(file);

                                    if (temp.Contains(tcsvFile))
                                    {
                                        this.FilesToLoad.Add(temp);
                                    }
                                }
                            });
                        }
                        try
                        {
                            currentMetaInformation = MeasurementFileLoader.DetermineMeasurementMetaInformation(path, this.isSingleCSVNotPM400File, this.formatProvider);
                        }
                        catch
                        {
                            this.logger.SaveOnLogfile("Couldn't load " + path);
                            this.logger.DisplayOnStatusBar("CouldntLoadFile", Prism.Logging.Category.Warn, path);
                            return;
                        }
                        // Trace for "1,5 s": the first 's' is at index 4, the substring keeps
                        // "1,5", the comma becomes a dot and the interval is 1.5 with text "1.50".
                        if (currentMetaInformation.Item3.Contains("s"))
                        {
                            var index = currentMetaInformation.Item3.IndexOf("s");
                            var temp = currentMetaInformation.Item3.Substring(0, index - 1); //take string without s at the end
                            var temp2 = temp;
                            if (temp.Contains(","))
                            {
                                temp2 = temp.Replace(',', '.');
                            }
                            this.LoggingInterval = Convert.ToDouble(temp2, CultureInfo.InvariantCulture);
                            this.LoggingIntervalString = this.LoggingInterval.ToString("F2", CultureInfo.InvariantCulture);
                        }
                        this.maxMeasurementsPerFile = maxMeasurementsPerPMGUIFile;
                    }
                    else if (fileData.Item2 == FileType.GraphRecord)
                    {
                        // DataLoaded is set on the UI thread before the header is read; the actual
                        // samples come from GraphRecord.LoadData further down.
                        Common.FireActionOnUI(() => { this.GraphRecord.DataLoaded = true; });
                        this.isSingleCSVNotPM400File = false;
                        this.FileName = path.Split('\\').Last();
                        this.FolderPath = path.Substring(0, path.Length - FileName.Length - 1);
                        Common.FireActionOnUI(() => { this.FilesToLoad.Add(this.FileName); });
                        try
                        {
                            currentMetaInformation = MeasurementFileLoader.DetermineMeasurementMetaInformationGraphRecordFile(path, this.formatProvider);
                        }
                        catch
                        {
                            this.logger.SaveOnLogfile("Couldn't load " + path);
                            this.logger.DisplayOnStatusBar("CouldntLoadFile", Prism.Logging.Category.Info, path);
                            return;
                        }

                    }
                    else if (fileData.Item2 == FileType.GraphRecordPM5020)
                    {
                        Common.FireActionOnUI(() => { this.GraphRecord.DataLoaded = true; });
                        this.isSingleCSVNotPM400File = false;
                        this.FileName = path.Split('\\').Last();
                        this.FolderPath = path.Substring(0, path.Length - FileName.Length - 1);
                        Common.FireActionOnUI(() => { this.FilesToLoad.Add(this.FileName); });
                        try
                        {
                            // The PM5020 graph record uses the same header reader as PM5020 files
                            // but sets no interval or file limit.
                            currentMetaInformation = MeasurementFileLoader.DetermineMeasurementMetaInformationPM5020File(path);
                        }
                        catch
                        {
                            this.logger.SaveOnLogfile("Couldn't load " + path);
                            this.logger.DisplayOnStatusBar("CouldntLoadFile", Prism.Logging.Category.Info, path);
                            return;
                        }

                    }
                    else if (this.LoadedFileType == FileType.PM5020)
                    {
                        this.isSingleCSVNotPM400File = false;
                        this.FileName = path.Split('\\').Last();
                        this.FolderPath = path.Substring(0, path.Length - FileName.Length - 1);
                        Common.FireActionOnUI(() => { this.FilesToLoad.Add(this.FileName); });

                        try
                        {
                            currentMetaInformation = MeasurementFileLoader.DetermineMeasurementMetaInformationPM5020File(path);
                        }
                        catch
                        {
                            this.logger.SaveOnLogfile("Couldn't load " + path);
                            this.logger.DisplayOnStatusBar("CouldntLoadFile", Prism.Logging.Category.Info, path);
                            return;
                        }
                        // Same interval parsing as for PM400 files.
                        this.LoggingInterval = Convert.ToDouble(currentMetaInformation.Item3.Split(' ')[0]) / 1000;
                        this.LoggingIntervalString = this.LoggingInterval.ToString("F2", CultureInfo.InvariantCulture);
                        this.maxMeasurementsPerFile = maxMeasurementsPerPM5020ScopeFile;
                    }
                    // Reached with null when no branch matched, for example FileType.None from
                    // SendPathOfFileToLoad when the file does not exist.
                    if (currentMetaInformation == null)
                    {
                        this.logger.SaveOnLogfile("Couldn't load " + fileData.Item1);
                        this.logger.DisplayOnStatusBar("CouldntLoadFile", Prism.Logging.Category.Info, fileData.Item1);
                        return;
                    }
                    // Graph-record files bypass the chart settings and compression path below and
                    // only publish their header entries.
                    if (fileData.Item2 == FileType.GraphRecord || fileData.Item2 == FileType.GraphRecordPM5020)
                    {
                        // open graphrecord data set
                        this.GraphRecord.LoadData(this, path, fileData.Item2);

                        Common.FireActionOnUI(() =>
                        {
                            this.PowermeterInformation.AddRange(currentMetaInformation.Item4);

                            this.UpdateChartInformation?.Invoke(this, EventArgs.Empty);
                        });
                    }
                    else
                    {
                        int amountOfData;
                        int skipInterval = 1;
                        // Measurements and delimiter are stored before the UI action that builds
                        // ChartSettings, which reads AvailableMeasurements.
                        this.AvailableMeasurements = currentMetaInformation.Item5;
                        this.usedDelimiter = currentMetaInformation.Item6;

                        Common.FireActionOnUI(() =>
                        {
                            this.PowermeterInformation.AddRange(currentMetaInformation.Item4);

                            // Chart settings are rebuilt from the file's columns through the
                            // settings manager, and the folder path is attached so it can be
                            // reused by UpdateCurrentlyStoredChartSettings.
                            this.ChartSettings = new ChartSettings(this.SetParameterInSettingsManager(this.AvailableMeasurements, this.ChartSettingsManager));

                            this.realFolderPath = this.FolderPath;
                            this.ChartSettings.Path = this.realFolderPath;
                        });

                        // Unit symbols are collected in column order, matching how
                        // ChartSettingsChanged indexes units by FileIndex.
                        foreach (var unit in AvailableMeasurements)
                        {
                            units.Add(unit.Item3);
                        }

                        this.actualMeasurementStartTime = this.ParseStartTime(currentMetaInformation.Item1, this.LoadedFileType);
                        
                        ObservableCollectionFast<Tuple<DateTime, List<double>>> dataTest = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();

                        // True whenever the requested path ends in "csv", i.e. device files with
                        // that extension and single Monitoring files, but false for a Monitoring
                        // folder.
                        bool arePSCompressed = fileData.Item1.EndsWith("csv") ? true : false;
                        
                        // Reads all samples from DateTime.MinValue up to now; Item1 of the result
                        // is the sample list and amountOfData receives the count read.
                        var DataAndHelperList = MeasurementFileLoader.ReadDataFromSingleFile(path, this.usedDelimiter, this.formatProvider, DateTime.MinValue, DateTime.Now, skipInterval, dataTest,
                            null, out amountOfData, arePSCompressed, this.LoadedFileType, this.actualMeasurementStartTime);

                        if (DataAndHelperList.Item1.Count > 0)
                        {
                            Common.FireActionOnUI(() =>
                            {
                                this.StartTime = DataAndHelperList.Item1.First().Item1;
                                this.StartTimeString = DateTimeParser.ToString(this.StartTime);
                                // Device files and .csv files take the end time from the last
                                // sample; other files use header Item2 parsed with en-US rules.
                                this.EndTime = this.LoadedFileType == FileType.PM400 || this.LoadedFileType == FileType.PM5020 || this.LoadedFileType == FileType.PM100D || fileData.Item1.EndsWith("csv") ?
                                DataAndHelperList.Item1.Last().Item1 : DateTime.Parse(currentMetaInformation.Item2, new CultureInfo("en-US", true));
                                this.EndTimeString = DateTimeParser.ToString(this.EndTime);
                                this.ElapsedTime = this.EndTime - this.StartTime;
                                // With an interval of 2 s and 3600 s elapsed, SamplesSaved is
                                // ceil(3600 / 2) = 1800; with an interval of 0 the line count is
                                // used.
                                if (this.LoggingInterval == 0)
                                {
                                    this.SamplesSaved = amountOfData;
                                }
                                else
                                {
                                    this.SamplesSaved = (int)Math.Ceiling(this.ElapsedTime.TotalSeconds / this.LoggingInterval);
                                }
                            });

                            // The cast to double before dividing keeps fractions: 1800 samples
                            // give ceil(0.45) = 1, while 0 samples give a step of 0.
                            this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData = (int)(Math.Ceiling((double)this.SamplesSaved / arraySize * 2));
                            this.amountOfItemsToCompressBeforeAddingANewValue = this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData;

                            // Only device files and .csv loads are compressed here, and only when
                            // more than 8000 samples were read.
                            if (this.LoadedFileType == FileType.PM400 || this.LoadedFileType == FileType.PM5020 ||
                                this.LoadedFileType == FileType.PM100D || fileData.Item1.EndsWith("csv"))
                            {
                                if (DataAndHelperList.Item1.Count > arraySize)
                                {
                                    ChartManager.CompressList(DataAndHelperList.Item1, this.helperList, this.amountOfItemsToCompressBeforeAddingANewValue);
                                }
                            }

                            // Fresh index lists are built from the lines marked Selected in the
                            // settings created above.
                            this.columnIndezeesMeasurementTypeChartOne = new List<int>();
                            this.columnIndezeesMeasurementTypeChartTwo = new List<int>();

                            foreach (var line in this.ChartSettings.SubSettingsFirstChart.Lines)
                            {
                                if (line.Selected)
                                {
                                    this.columnIndezeesMeasurementTypeChartOne.Add(line.FileIndex);
                                }
                            }

                            foreach (var line in this.ChartSettings.SubSettingsSecondChart.Lines)
                            {
                                if (line.Selected)
                                {
                                    this.columnIndezeesMeasurementTypeChartTwo.Add(line.FileIndex);
                                }
                            }
                            try
                            {
                                // Limits, units, prefixes and the y-axis range are computed on the
                                // UI thread; a failure caught here logs the path and ends the load
                                // before any points are added.
                                Common.FireActionOnUI(() =>
                                {
                                    var tmp1ChartLimits = ChartManager.RecalculateMinimumMaximum(DataAndHelperList.Item1.ToList(),
                                        this.columnIndezeesMeasurementTypeChartOne);

                                    this.maxValueFirstChart = tmp1ChartLimits.Item2;

                                    var tmp2ChartLimits = ChartManager.RecalculateMinimumMaximum(DataAndHelperList.Item1.ToList(),
                                        this.columnIndezeesMeasurementTypeChartTwo);

                                    this.maxValueSecondChart = tmp2ChartLimits.Item2;

                                    // The first selected column of each chart decides that chart's
                                    // unit and unit name.
                                    this.unitFirstChart = this.AvailableMeasurements[columnIndezeesMeasurementTypeChartOne[0]].Item3;
                                    this.unitSecondChart = this.AvailableMeasurements[columnIndezeesMeasurementTypeChartTwo[0]].Item3;
                                    this.unitNameFirstChart = this.AvailableMeasurements[columnIndezeesMeasurementTypeChartOne[0]].Item2;
                                    this.unitNameSecondChart = this.AvailableMeasurements[columnIndezeesMeasurementTypeChartTwo[0]].Item2;
                                    this.PrefixFirstChart = MathRanges.ComputeMeasurementUnitPrefix(maxValueFirstChart, unitFirstChart);
                                    this.PrefixSecondChart = MathRanges.ComputeMeasurementUnitPrefix(maxValueSecondChart, unitSecondChart);
                                    this.IsBusy = true;
                                    this.UpdateMinMaxYValues(tmp1ChartLimits.Item2, tmp1ChartLimits.Item1, tmp2ChartLimits.Item2, tmp2ChartLimits.Item1);
                                });
                            }
                            catch
                            {
                                this.logger.SaveOnLogfile("Couldn't load " + path);
                                this.logger.DisplayOnStatusBar("CouldntLoadFile", Prism.Logging.Category.Info, path);
                                return;
                            }

                            // Both lists receive separate copies of the same points, so later
                            // zooming can rewrite Data while DataZoomedOut keeps the full range.
                            Common.FireActionOnUI(() =>
                            {
                                this.IsBusy = true;
                                this.DataZoomedOut.AddRange(DataAndHelperList.Item1.ToList());
                                this.Data.AddRange(DataAndHelperList.Item1.ToList());

                                this.PrefixFirstChart = MathRanges.ComputeMeasurementUnitPrefix(maxValueFirstChart, unitFirstChart);
                                this.PrefixSecondChart = MathRanges.ComputeMeasurementUnitPrefix(maxValueSecondChart, unitSecondChart);

                                string temp = unitNameFirstChart;
                                string temp2 = " (" + PrefixFirstChart + unitFirstChart + ")";
                                // The unit name is kept as the title when it contains the unit but
                                // does not start with it; otherwise the prefixed unit is appended,
                                // e.g. name "Power", prefix "m", unit "W" gives "Power (mW)".
                                this.YAxisFirstChartTitle = temp.Contains(unitFirstChart) && !temp.StartsWith(unitFirstChart) ? temp : temp + temp2;

                                temp = unitNameSecondChart;
                                temp2 = " (" + PrefixSecondChart + unitSecondChart + ")";
                                // The second chart keeps the name whenever it contains the unit
                                // anywhere, without the starts-with test used for the first chart.
                                this.YAxisSecondChartTitle = temp.Contains(unitSecondChart) ? temp : temp + temp2;

                                this.UpdateChartInformation?.Invoke(this, EventArgs.Empty);
                            });
                        }
                        else
                        {
                            // An empty sample list leaves Data empty and shows
                            // "MeasurementNotFound".
                            this.logger.SaveOnLogfile("No measurement data found at " + path);
                            this.logger.DisplayOnStatusBar("MeasurementNotFound", Prism.Logging.Category.Warn, path);
                        }
                    }
                }
                catch(Exception e)
                {
                    // Any other exception inside the task is reported with the current FileName
                    // rather than rethrown, so the continuation still runs.
                    this.logger.SaveOnLogfile("No measurement data found at " + this.FileName);
                    this.logger.DisplayOnStatusBar("MeasurementNotFound", Prism.Logging.Category.Warn, this.FileName);
                }                
            })
            .ContinueWith((t) =>
            {
                // Runs after the task in every case and on the UI thread: updates IsPM100DFile,
                // raises LoadMeasurementFileReady and clears IsBusy.
                Common.FireActionOnUI(() =>
                {
                    this.IsPM100DFile = this.LoadedFileType == FileType.PM100D;
                    this.LoadMeasurementFileReady?.Invoke(this, EventArgs.Empty);
                    this.IsBusy = false;
                });
            });
            
        }

        /// <summary>
        /// Converts each (device, parameter, unit) tuple into a DeviceParameterPair in the same
        /// order and lets the settings manager build the ChartSettings for them.
        /// </summary>
        public ChartSettings SetParameterInSettingsManager(List<Tuple<string, string, string>> AvailableMeasurements, DataChartSettingsManager settingsManager)
        {
            var temp = new List<DeviceParameterPair>();

            foreach (var pair in AvailableMeasurements)
            {
                var device = new DeviceParameterPair() { Device = pair.Item1, Parameter = pair.Item2, Unit = pair.Item3 };

                temp.Add(device);
            }

            return settingsManager.LoadSettingsInfo(temp);
        }

        /// <summary>
        /// Copies the manager's current settings into a new ChartSettings, restores the folder path
        /// and recomputes limits and titles through ChartSettingsChanged.
        /// </summary>
        public void UpdateCurrentlyStoredChartSettings()
        {
            this.ChartSettings = new ChartSettings(this.ChartSettingsManager.ActualSettings);

            this.ChartSettings.Path = this.realFolderPath;
            this.ChartSettingsChanged(this.ChartSettings);
        }

        /// <summary>
        /// This method changes the start and end of the rectangle which is currently selected in the graph and either zooms in, pans to the left or to the right.
        /// It also recalculates the datacontainer that is displayed in the graph. The zoom progress ensures that there is no gap between datasets of different zoomlevels.
        /// </summary>
        /// <param name="isZoomedIn">isZoomedIn defines whether the user hits the zoom in button or hits the pan left/right button.</param>
        /// <param name="xPosition">The current left position of the selected rectangle in the graph. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <param name="width">The current width of the selected rectangle in the graph. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <returns>A tuple with values that reflect the new start position and width of the rectangle in the graph. The unit depends on the current xAxisUnitOfMeasurement.</returns>
        public Tuple<double, double> CalculateAndSetDataZoomInHelperFunction(bool isZoomedIn, double xPosition, double width)
        {
            try
            {
                // The visible start and end times are taken from Data before it is replaced, so
                // GetNewStartPositionAndNewRectangleWidth can place the same time span in the new
                // dataset.
                DateTime visibleChartAreaMinValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition);
                DateTime visibleChartAreaMaxValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition + width);
                double rectangleWidthZoom = width; //only affects width

                //This ensures that the zoom progress until ~50% is still in the same data set, so we don't have these small gaps at the borders where datapoints are missing.
                if (xPosition - 0.125 > 0)
                {
                    xPosition -= 0.125; //0.25 is the width of the selected rectangle in the graph and it widens each side by 0.125
                    rectangleWidthZoom += 0.25;
                }
                else
                {
                    // Near the left edge the widening is clamped at 0, e.g. xPosition 0.05 and
                    // width 0.5 become xPosition 0 and width 0.7.
                    rectangleWidthZoom += 0.25 - xPosition;
                    xPosition = 0;
                }

                this.CalculateAndSetDataZoomIn(xPosition, rectangleWidthZoom);
                // The zoom flag is updated only after the recalculation returned without throwing.
                this.isZoomedIn = isZoomedIn;

                return ChartManager.GetNewStartPositionAndNewRectangleWidth(this.Data.ToList(), visibleChartAreaMinValue, visibleChartAreaMaxValue);
            }
            catch
            {
                this.logger.SaveOnLogfile("Failed to zoom in further. Are you missing the raw datafiles? ");
                this.logger.DisplayOnStatusBar("FailedZoomIn", Prism.Logging.Category.Warn);

                // On failure the current xPosition and the passed width are returned.
                return new Tuple<double, double>(xPosition, width);
            }
        }

        /// <summary>
        /// Checks wether the zoom in button should be activated or deactivated.
        /// </summary>
        /// <returns>False is returned if the current dataset includes all points in time that are accessible, true if points in time are missing.</returns>
        public bool IsZoomInPossible()
        {
            // Decided by ChartManager from the current and full-range datasets, the current
            // compression step and the 8000-point budget.
            return ChartManager.IsZoomInPossible(this.Data, this.DataZoomedOut, this.amountOfItemsToCompressBeforeAddingANewValue, arraySize);
        }

        /// <summary>
        /// This method changes the start and the end of the rectangle in the graph in which the measurement data is displayed and zooms in. 
        /// It is only needed if the start and/or left border selection of the rectangle that defines the datacontainer is modified. 
        /// Also the datacontainer is recalculated.
        /// </summary>
        /// <param name="xPosition">The new left position of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <param name="width">The new width of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <returns>A tuple with values that reflect the new start position and width of the rectangle in the graph. The unit depends on the current xAxisUnitOfMeasurement.</returns>
        public Tuple<double, double> CalculateAndSetDataZoomInRightBorder(double xPosition, double width)
        {
            try
            {
                DateTime visibleChartAreaMinValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition);
                DateTime visibleChartAreaMaxValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition + width);

                // Zooms to the rectangle exactly as given, without the 0.125 widening used by the
                // helper function, and marks the view as zoomed in.
                this.CalculateAndSetDataZoomIn(xPosition, width);
                this.isZoomedIn = true;

                return ChartManager.GetNewStartPositionAndNewRectangleWidth(this.Data.ToList(), visibleChartAreaMinValue, visibleChartAreaMaxValue);
            }
            catch
            {
                this.logger.SaveOnLogfile("Failed to zoom in further. Are you missing the raw data files? ");
                this.logger.DisplayOnStatusBar("FailedZoomIn", Prism.Logging.Category.Warn);

                // On failure the rectangle is returned as passed, so the view stays where it was.
                return new Tuple<double, double>(xPosition, width);
            }
        }

        /// <summary>
        /// Offloads the recalculation of the ChartManager class and uses the information that is currently stored in this file to calculate the correct datacontainer.
        /// </summary>
        /// <param name="xPosition">The new left position of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <param name="rectangleWidthZoom">The new width of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        public void CalculateAndSetDataZoomIn(double xPosition, double rectangleWidthZoom)
        {
            // A fresh local list shadows the helperList field; the compression step and
            // keepUpdatingData go by reference, so ChartManager's updates land in this object's
            // fields.
            List<Tuple<DateTime, List<double>>> helperList = new List<Tuple<DateTime, List<double>>>();
            ChartManager.CalculateAndSetDataZoomIn(this.Data, helperList, this.maxMeasurementsPerFile, this.LoggingInterval, arraySize,
                ref this.amountOfItemsToCompressBeforeAddingANewValue, this.ChartSettings, ref this.keepUpdatingData, xPosition,
                rectangleWidthZoom, this.usedDelimiter, this.formatProvider, LoadedFileType, isSingleCSVNotPM400File, this.FolderPath + "\\" + FileName, this.actualMeasurementStartTime);
        }

        /// <summary>
        /// Checks whether the panning to the left button should be activated or deactivated.
        /// </summary>
        /// <returns>True if all datapoints are available in the current dataset or if all points in time of the zoomedOutData are available, false otherwise.</returns>
        public bool IsPanningLeftPossible()
        {
            // Compares the current step against the full-range step and uses StartTime and
            // LoggingInterval to judge whether earlier points exist.
            return ChartManager.IsPanningLeftPossible(this.Data, this.DataZoomedOut, this.amountOfItemsToCompressBeforeAddingANewValue, this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, arraySize, this.StartTime, this.LoggingInterval);
        }

        /// <summary>
        /// This method changes the start and the end of the rectangle in the graph in which the measurement data is displayed and pans to the left. 
        /// It is only needed if the start and/or left border selection of the rectangle that defines the datacontainer is modified. 
        /// Also the datacontainer is recalculated.
        /// </summary>
        /// <param name="xPosition">The new left position of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <param name="width">The new width of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <returns>A tuple with values that reflect the new start position and width of the rectangle in the graph. The unit depends on the current xAxisUnitOfMeasurement.</returns>
        public Tuple<double, double> CalculateAndSetDataPanningLeft(double xPosition, double width)
        {
            try
            {
                DateTime visibleChartAreaMinValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition);
                DateTime visibleChartAreaMaxValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition + width);

                List<Tuple<DateTime, List<double>>> helperList = new List<Tuple<DateTime, List<double>>>();
                // Unlike zoom-in, the compression step is passed by value here, so panning cannot
                // change it; StartTime bounds how far left the data may go.
                ChartManager.CalculateAndSetDataPanningLeft(this.Data, helperList, this.maxMeasurementsPerFile, this.LoggingInterval, arraySize,
                    this.amountOfItemsToCompressBeforeAddingANewValue, this.ChartSettings, this.StartTime, ref this.keepUpdatingData, this.usedDelimiter, this.formatProvider,
                    this.LoadedFileType, this.isSingleCSVNotPM400File, this.folderPath + "\\" + FileName, this.actualMeasurementStartTime);

                return ChartManager.GetNewStartPositionAndNewRectangleWidth(this.Data.ToList(), visibleChartAreaMinValue, visibleChartAreaMaxValue);

            }
            catch (Exception e)
            {
                this.logger.SaveOnLogfile("Failed to scroll to the left. Are you missing the raw data filess? " + e.ToString());
                this.logger.DisplayOnStatusBar("FailedScrollLeft", Prism.Logging.Category.Warn);

                return new Tuple<double, double>(xPosition, width);
            }
        }

        /// <summary>
        /// Checks whether the panning to the right button should be activated or deactivated.
        /// </summary>
        /// <returns>True if the points in time exceed the last recorded time or if all points in time of the zoomedOutData are available, false otherwise.</returns>
        public bool IsPanningRightPossible()
        {
            // Also passes EndTime and keepUpdatingData to judge whether later points exist.
            return ChartManager.IsPanningRightPossible(this.Data, this.DataZoomedOut, this.amountOfItemsToCompressBeforeAddingANewValue, this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, 
                arraySize, this.EndTime, this.LoggingInterval, this.keepUpdatingData);
        }

        /// <summary>
        /// This method changes the start and the end of the rectangle in the graph in which the measurement data is displayed and pans to the right. 
        /// It is only needed if the start and/or left border selection of the rectangle that defines the datacontainer is modified. 
        /// Also the datacontainer is recalculated.
        /// </summary>
        /// <param name="xPosition">The new left position of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <param name="width">The new width of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <returns>A tuple with values that reflect the new start position and width of the rectangle in the graph. The unit depends on the current xAxisUnitOfMeasurement.</returns>
        public Tuple<double, double> CalculateAndSetDataPanningRight(double xPosition, double width)
        {
            try
            {
                DateTime visibleChartAreaMinValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition);
                DateTime visibleChartAreaMaxValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition + width);
                
                List<Tuple<DateTime, List<double>>> helperList = new List<Tuple<DateTime, List<double>>>();
                // EndTime bounds the reload on the right; otherwise this mirrors the left pan.
                ChartManager.CalculateAndSetDataPanningRight(this.Data, helperList, this.maxMeasurementsPerFile, this.LoggingInterval, arraySize,
                    this.amountOfItemsToCompressBeforeAddingANewValue, this.ChartSettings, this.EndTime, ref this.keepUpdatingData, this.usedDelimiter, this.formatProvider,
                    this.LoadedFileType, this.isSingleCSVNotPM400File, this.FolderPath + "\\" + FileName, this.actualMeasurementStartTime);

                return ChartManager.GetNewStartPositionAndNewRectangleWidth(this.Data.ToList(), visibleChartAreaMinValue, visibleChartAreaMaxValue);
            }
            catch
            {
                this.logger.SaveOnLogfile("Failed to scroll to the right. Are you missing the raw data files? ");
                this.logger.DisplayOnStatusBar("FailedScrollRight", Prism.Logging.Category.Warn);

                return new Tuple<double, double>(xPosition, width);
            }
        }

        /// <summary>
        /// Checks whether the zoom out button should be activated or deactivated. The zoom out is only possible when the zoom in button was pressed previously.
        /// </summary>
        /// <returns>True if the zoom in button was pressed before, false otherwise.</returns>
        public bool IsZoomOutPossible()
        {
            // Both flags are set by the zoom methods and ResetZoom, and ChartManager decides from
            // them alone.
            return ChartManager.IsZoomOutPossible(this.keepUpdatingData, this.isZoomedIn);
        }

        /// <summary>
        /// This method changes the start and the end of the rectangle in the graph in which the measurement data is displayed and zooms out. 
        /// It is only needed if the start and/or left border selection of the rectangle that defines the datacontainer is modified. 
        /// Also the datacontainer is recalculated.
        /// </summary>
        /// <param name="xPosition">The new left position of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <param name="width">The new width of the rectangle. The unit depends on the current xAxisUnitOfMeasurement.</param>
        /// <returns>A tuple with values that reflect the new start position and width of the rectangle in the graph. The unit depends on the current xAxisUnitOfMeasurement.</returns>
        public Tuple<double, double> CalculateAndSetDataZoomedOut(double xPosition, double width)
        {
            try
            {
                DateTime visibleChartAreaMinValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition);
                DateTime visibleChartAreaMaxValue = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(this.Data, xPosition + width);

                List<Tuple<DateTime, List<double>>> helperList = new List<Tuple<DateTime, List<double>>>();
                List<Tuple<DateTime, List<double>>> helperListData = new List<Tuple<DateTime, List<double>>>();
                // Passes both the full-range set and its fixed step, plus StartTime and EndTime,
                // and lets ChartManager reset isZoomedIn, keepUpdatingData and the current step by
                // reference.
                ChartManager.CalculateAndSetDataZoomedOut(this.Data, this.DataZoomedOut, helperList, helperListData, this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData,
                    maxMeasurementsPerPMGUIFile, this.LoggingInterval, arraySize, ref this.amountOfItemsToCompressBeforeAddingANewValue, this.ChartSettings, this.StartTime,
                    this.EndTime, ref this.isZoomedIn, ref this.keepUpdatingData, xPosition, width, this.usedDelimiter, this.formatProvider, LoadedFileType, isSingleCSVNotPM400File, this.FolderPath + "\\" + this.FileName, this.actualMeasurementStartTime);

                return ChartManager.GetNewStartPositionAndNewRectangleWidth(this.Data.ToList(), visibleChartAreaMinValue, visibleChartAreaMaxValue);
            }
            catch (Exception x)
            {
                this.logger.SaveOnLogfile("Failed to zoom out further. " + x.Message + " : " + x.Source);
                this.logger.DisplayOnStatusBar("FailedZoomOut", Prism.Logging.Category.Warn);

                return new Tuple<double, double>(xPosition, width);
            }
        }

        /// <summary>
        /// Brackets the reset with IsBusy on the UI thread; ChartManager rebuilds Data and the zoom
        /// state from DataZoomedOut and the zoomed-out step.
        /// </summary>
        public void ResetZoom()
        {
            Common.FireActionOnUI(() =>
            {
                this.IsBusy = true;
            });
            List<Tuple<DateTime, List<double>>> helperList = new List<Tuple<DateTime, List<double>>>();
            List<Tuple<DateTime, List<double>>> helperListData = new List<Tuple<DateTime, List<double>>>();
            ChartManager.ResetZoom(this.Data, this.DataZoomedOut, helperList, helperListData, ref this.amountOfItemsToCompressBeforeAddingANewValue, this.amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, ref this.isZoomedIn, ref this.keepUpdatingData);
			// Recomputes axis limits, prefixes and titles for the data that the reset left in
			// Data.
			this.ChartSettingsChanged(this.ChartSettings);
            Common.FireActionOnUI(() =>
            {
                this.IsBusy = false;
            });
        }

        /// <summary>
        /// Clears the bound collections, so LoadNewMeasurement invokes it through
        /// Common.FireActionOnUI; isSingleCSVNotPM400File, LoggingInterval and the time fields are
        /// not reset here.
        /// </summary>
        public void ClearData()
        {
            this.Data.Clear();
            this.DataZoomedOut.Clear();
            this.GraphRecord.Data.Clear();
            this.GraphRecord.DataCHs.Clear();
            this.GraphRecord.DataWithPos.Clear();
            this.PowermeterInformation.Clear();
            this.ChartSettings = new ChartSettings();
            this.units.Clear();
            this.GraphRecord.DataLoaded = false;
            this.LoadedFileType = FileType.None;
            this.IsPM100DFile = false;
            this.maxMeasurementsPerFile = maxMeasurementsPerPMGUIFile;
        }

        /// <summary>
        /// Rebuilds the selected column indices from the given settings, then recomputes each
        /// chart's limits, prefix and title from the data currently in Data.
        /// </summary>
        public void ChartSettingsChanged(ChartSettings settings)
        {
            // Nothing is recomputed before a tabular load has filled DataZoomedOut or when any
            // settings part is missing.
            if (this.DataZoomedOut.Count == 0)
            {
                return;
            }

            if (settings == null || settings.SubSettingsFirstChart == null || settings.SubSettingsSecondChart == null)
            {
                return;
            }

            this.columnIndezeesMeasurementTypeChartOne.Clear();
            this.columnIndezeesMeasurementTypeChartTwo.Clear();

            foreach (var line in settings.SubSettingsFirstChart.Lines)
            {
                if (line.Selected)
                {
                    this.columnIndezeesMeasurementTypeChartOne.Add(line.FileIndex);
                }
            }

            foreach (var line in settings.SubSettingsSecondChart.Lines)
            {
                if (line.Selected)
                {
                    this.columnIndezeesMeasurementTypeChartTwo.Add(line.FileIndex);
                }
            }

            // UnitKey picks the axis caption; DeviceManager maps it to a localization key, and an
            // empty result is shown as "Param".
            string parameterFirstChart = settings.SubSettingsFirstChart.Parameter.UnitKey;
            string parameterSecondChart = settings.SubSettingsSecondChart.Parameter.UnitKey;

            // The unit is taken from the first line of each chart whether or not that line is
            // selected.
            var indexOne = settings.SubSettingsFirstChart.Lines[0].FileIndex;
            var indexTwo = settings.SubSettingsSecondChart.Lines[0].FileIndex;

            if (this.units.Count == 0)
            {
                return;
            }

            this.unitFirstChart = this.units[indexOne];
            // Limits are computed on the calling thread; only the property updates are queued to
            // the UI.
            var tmp1ChartLimits = ChartManager.RecalculateMinimumMaximum(this.Data.ToList(),
                        this.columnIndezeesMeasurementTypeChartOne);

            var maxFirst = tmp1ChartLimits.Item2;
            var prefixFirst = MathRanges.ComputeMeasurementUnitPrefix(maxFirst, unitFirstChart);

            this.unitSecondChart = this.units[indexTwo];
            var tmp2ChartLimits = ChartManager.RecalculateMinimumMaximum(this.Data.ToList(),
                        this.columnIndezeesMeasurementTypeChartTwo);

            var maxSecond = tmp2ChartLimits.Item2;
            var prefixSecond = MathRanges.ComputeMeasurementUnitPrefix(maxSecond, unitSecondChart);

            Common.FireActionOnUI(() =>
            {
                this.UpdateMinMaxYValues(tmp1ChartLimits.Item2, tmp1ChartLimits.Item1, tmp2ChartLimits.Item2, tmp2ChartLimits.Item1);

                this.maxValueFirstChart = maxFirst;
                this.PrefixFirstChart = prefixFirst;
                string temp = DeviceManager.GetSupportedUnit(string.Empty, parameterFirstChart);
                temp = temp == string.Empty ? "Param" : LocalizationProvider.GetLocalizedValue(temp);

                string temp2 = " (" + this.PrefixFirstChart + unitFirstChart + ")";
                this.YAxisFirstChartTitle = temp.Contains(unitFirstChart) && !temp.StartsWith(unitFirstChart) ? temp : temp + temp2;

                this.maxValueSecondChart = maxSecond;
                this.PrefixSecondChart = prefixSecond;

                temp = DeviceManager.GetSupportedUnit(string.Empty, parameterSecondChart);

                temp = temp == string.Empty ? "Param" : LocalizationProvider.GetLocalizedValue(temp);

                temp2 = " (" + this.PrefixSecondChart + unitSecondChart + ")";
                this.YAxisSecondChartTitle = temp.Contains(unitSecondChart) ? temp : temp + temp2;

            });
        }

        /// <summary>
        /// Pads each axis by 5% of its span on both sides, e.g. minimum 0 and maximum 10 give a
        /// range of -0.5 to 10.5; equal minimum and maximum give no padding.
        /// </summary>
        public void UpdateMinMaxYValues(double firstmaxy, double firstminy, double sencondmaxy, double secondminy)
        {
            double firstTmpDeltaPercent = (firstmaxy - firstminy) * 5 / 100;
            double secondTmpDeltaPercent = (sencondmaxy - secondminy) * 5 / 100;

            this.FirstMinimumY = firstminy - firstTmpDeltaPercent;
            this.FirstMaximumY = firstmaxy + firstTmpDeltaPercent;
            this.SecondMinimumY = secondminy - secondTmpDeltaPercent;
            this.SecondMaximumY = sencondmaxy + secondTmpDeltaPercent;
        }
        /// <summary>
        /// This method parses the date string that is read from the measurement file and returns the correct DateTime.
        /// </summary>
        /// <param name="date">The date string read from the measurement file.</param>
        /// <param name="fileType">The filetype is required for parsing the string. Different filetypes have different date formats.</param>
        /// <returns>A DateTime object that represents the recording start time.</returns>
        public DateTime ParseStartTime(string date, FileType fileType)
        {
            // A date containing '/' is parsed with en-US rules regardless of fileType, as are all
            // PM400 dates.
            if (date.Contains("/"))
            {
                return DateTime.Parse(date, new CultureInfo("en-US", true));
            }
            if (fileType == FileType.PM400)
            {
                return DateTime.Parse(date, new CultureInfo("en-US", true));
            }
            else if (fileType == FileType.PM5020)
            {
                try
                {
                    // ISO-style round-trip dates are tried first; if that throws, the dotted
                    // day-first layout is used, and a mismatch there propagates to the caller.
                    return DateTime.Parse(date, null, DateTimeStyles.RoundtripKind);
                }
                catch
                { }

                return DateTime.ParseExact(date, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else if (fileType == FileType.PM100D)
            {
                // PM100D headers must match "yyyy-MM-dd HH:mm:ss" exactly, otherwise ParseExact
                // throws.
                return DateTime.ParseExact(date, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else
            {
                // Any letter is taken to mean a month-name date such as "Jan 5 2024 3:04:05
                // PM". Otherwise the day-first dotted format is used.
                if (date.Any(char.IsLetter))
                {
                    return DateTime.ParseExact(date, "MMM d yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                }

                return DateTime.ParseExact(date, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }
        #region Events
        /// <summary>
        /// This method updates the 'Show Legend' and 'Show Indicator' properties when the Settings gets updated.
        /// </summary>
        /// <param name="settings">The object that contains the shared settings.</param>
        public void UpdateManagerSettings(object settings)
        {
            // Accepts a single LoadChartSettings or a list of settings objects; the exact type
            // check ignores subclasses, and only the first match in a list is applied.
            if (settings.GetType() == typeof(LoadChartSettings))
            {
                var tmpSetting = settings as LoadChartSettings;
                this.ApplyNewSettings(tmpSetting);
            }
            else if(settings is List<object>)
            {
                var test = settings as List<object>;
                foreach (var setting in test)
                {
                    if (setting.GetType() == typeof(LoadChartSettings))
                    {
                        var tmpSetting = setting as LoadChartSettings;
                        this.ApplyNewSettings(tmpSetting);
                        break;
                    }
                }   
            }
        }

        /// <summary>
        /// Only the legend and marker flags are taken from the received settings.
        /// </summary>
        public void ApplyNewSettings(LoadChartSettings settingsReceived)
        {
            this.ActivateLegend = settingsReceived.ActivateLegend;
            this.ActivateMarker = settingsReceived.ActivateMarker;
        }

        /// <summary>
        /// This method stores the last used 'Show Legend' and 'Show Indicator' property values when the application closes.
        /// </summary>
        public void CloseEvent()
        {
            // The current flags are written into the stored settings object that carries the type
            // name and identifier, and then published for saving.
            loadChartSettings.ActivateLegend = ActivateLegend;
            loadChartSettings.ActivateMarker = ActivateMarker;

            eventAggregator.GetEvent<SaveSettings>().Publish(loadChartSettings);
        }

        public event EventHandler LoadMeasurementFileReady;

        #endregion
        
        /// <summary>
        /// Picks a FileType from the first lines of the file and publishes the request; a missing
        /// file is published as FileType.None, which LoadNewMeasurement reports as not loadable.
        /// </summary>
        public void SendPathOfFileToLoad(string path)
        {
            FileType fileType = FileType.None;

            if (File.Exists(path))
            {
                // FileShare.ReadWrite lets the file be read while another process still writes it.
                FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader reader = new StreamReader(fileStream);

                var firstLine = reader.ReadLine();
                var secondLine = reader.ReadLine();

                // Checks run in order: a Monitoring title line first, then a Manufacturer and
                // Hostname line, then the PM100D unit line, and anything else is taken as PM400.
                if ((firstLine.Contains("Optical Power") || firstLine.Contains("Optical Parameter")) && firstLine.Contains("Monitor"))
                {
                    fileType = FileType.Monitoring;
                }
                else if (firstLine.Contains("Manufacturer") && firstLine.Contains("Hostname"))
                {
                    fileType = FileType.PM5020;

                    // A PM5020 file whose second line contains "us" is handled as a PM5020 graph
                    // record.
                    if (!string.IsNullOrEmpty(secondLine) && secondLine.Contains("us"))
                    {
                        fileType = FileType.GraphRecordPM5020;
                    }
                }
                else if (secondLine.Contains("value unit") && secondLine.Contains("time unit"))
                {
                    // ConvertPM100DFile writes the same "value unit" and "time unit" text into its
                    // second line, so a converted file is detected as PM100D again.
                    fileType = FileType.PM100D;
                }
                else
                {
                    fileType = FileType.PM400;
                }

                if (fileType == FileType.Monitoring)
                {
                    // A Monitoring file whose third line lacks "Delimiter" is loaded as a graph
                    // record instead.
                    firstLine = reader.ReadLine();
                    if (!firstLine.Contains("Delimiter"))
                    {
                        fileType = FileType.GraphRecord;
                    }

                }
                reader.Close();
                fileStream.Close();
            }

            Tuple<string, FileType> loadFile = new Tuple<string, FileType>(path, fileType);
            this.eventAggregator.GetEvent<LoadMeasurementFileRequest>().Publish(loadFile);

        }

        /// <summary>
        /// Writes a copy of the loaded PM100D file in which each value is divided by the given area
        /// in mm², yielding W/cm² or J/cm²; returns true only when every line was converted.
        /// </summary>
        public bool ConvertPM100DFile(double area_mm2)
        {
            bool success = false;
            string path = FolderPath + "\\" + FileName;
            // The last four characters of FileName are replaced, so "run.txt" becomes
            // "run_Irradiance.csv" in the same folder.
            string conv = FolderPath + "\\" + FileName.Substring(0, FileName.Length - 4) + "_Irradiance.csv";

            // Returns false without writing anything unless the file exists and the loaded type is
            // PM100D.
            if (!File.Exists(path) || this.LoadedFileType != Contracts.FileType.PM100D)
            {
                return success;
            }
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            StreamReader reader = null;
            StreamWriter writer = null;

            try
            {
                reader = new StreamReader(fileStream);
                string line = String.Empty;
                char sep = '\t';

                //insert changes to the header
                string name = reader.ReadLine();
                string unit = reader.ReadLine();
                string valunit = "W";
                bool is_dBm = false;

                // A second header line containing "W" or "dBm" is treated as power, one containing
                // "J" as energy; any other unit ends the conversion with false before the output
                // file is created.
                if (unit.Contains("W") || unit.Contains("dBm")) //assume Watt value
                {
                    valunit = "W/cm²";
                }
                else if (unit.Contains("J")) //assume Joule value
                {
                    valunit = "J/cm²";
                }
                else
                {//abort if unknown
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    return success;
                }

                is_dBm = unit.Contains("dBm");
                writer = new StreamWriter(new FileStream(conv, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));

                // The name line and the two further header lines are copied unchanged, and only
                // the unit line is rewritten.
                string header1 = reader.ReadLine();
                string header2 = reader.ReadLine();

                writer.WriteLine(name);
                writer.WriteLine(string.Format("value unit [{0}]\ttime unit [ms]", valunit));
                writer.WriteLine(header1);
                writer.WriteLine(header2);

                while ((line = reader.ReadLine()) != null)
                {
                    // Blank lines are skipped; the first tab-separated field is the value and the
                    // second is copied unchanged.
                    if (!line.Trim().Equals(""))
                    {
                        var values = line.Split(sep);

                        double valpW = double.Parse(values[0], CultureInfo.InvariantCulture);
                        if (is_dBm)
                        {
                            // dBm is converted to watts first: 0 dBm gives 10^0 / 1000 = 0.001 W.
                            valpW = Math.Pow(10, valpW / 10) / 1000;
                        }
                        // Dividing by the area in mm² and multiplying by 100 converts to per cm²,
                        // e.g. 0.001 W over 1 mm² gives 0.1 W/cm².
                        double valw = valpW / area_mm2 * 100;                        
                        // Values are written in invariant exponential format with 15 decimals, so
                        // the decimal separator is always '.'.
                        writer.WriteLine(valw.ToString("E15", CultureInfo.InvariantCulture) + "\t" + values[1]);
                    }
                }
                // Reached only when every data line parsed; a parse error is logged and leaves the
                // result false.
                success = true;

            }
            catch (Exception e)
            {
                this.logger.SaveOnLogfile(e.ToString());
            }

            if (reader != null)
            {
                reader.Close();
            }

            if (writer != null)
            {
                writer.Close();
            }

            return success;
        }

        /// <summary>
        /// Refreshes every culture-dependent text after a localization change, using the cached
        /// unit names and prefixes instead of rereading the file.
        /// </summary>
        private void LocalizeDictionaryChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                this.Title = LocalizationProvider.GetLocalizedValue("DataViewer");
            }
            catch
            {
                this.Title = "Data Viewer";
            }

            if(ChartSettings != null && ChartSettings.SubSettingsFirstChart != null && ChartSettings.SubSettingsFirstChart.Parameter != null)
            {
                string temp = unitNameFirstChart;
                string temp2 = " (" + PrefixFirstChart + unitFirstChart + ")";
                // Same title rule as at load: the first chart keeps its unit name only if it
                // contains the unit and does not start with it.
                YAxisFirstChartTitle = temp.Contains(unitFirstChart) && !temp.StartsWith(unitFirstChart) ? temp : temp + temp2;
            }
            if (ChartSettings != null && ChartSettings.SubSettingsSecondChart != null && ChartSettings.SubSettingsSecondChart.Parameter != null)
            {
                string temp = unitNameSecondChart;
                string temp2 = " (" + PrefixSecondChart + unitSecondChart + ")";
                YAxisSecondChartTitle = temp.Contains(unitSecondChart) ? temp : temp + temp2;
            }
            foreach (HeaderInformation info in this.PowermeterInformation)
            {
                // A wavelength text containing "nm" is labelled with the localized "Wavelength"
                // key, any other with "Responsivity".
                info.WavelengthName = info.Wavelength.Contains("nm") ? LocalizationProvider.GetLocalizedValue("Wavelength") : LocalizationProvider.GetLocalizedValue("Responsivity");
            }
            this.StartTimeString = DateTimeParser.ToString(this.startTime);
            this.EndTimeString = DateTimeParser.ToString(this.endTime);
            this.IsGerman = LocalizeDictionary.Instance.Culture.Name == "de-DE" ? true : false;
        }
    }
}
