using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Prism.Events;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;

// ReSharper disable ExplicitCallerInfoArgument

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    /// <summary>
    /// Runs one logging session: it polls the look-up table, writes one delimited line per sample,
    /// rolls over to a new raw file every amountOfMeasurementsPerFile samples and publishes every
    /// sample for the live displays. The compressed summary file is written later, when the chart
    /// data answers a request.
    /// </summary>
    public class MeasurementLogger : Prism.Mvvm.BindableBase
    {
        #region Members

        private readonly InformationManager informationManager;
        private readonly MonitoringInfo monitoringInfo;
        private readonly MeasurementLoggerSettings MeasurementLoggerSettings;
        private readonly IEventAggregator eventAggregator;
        private readonly IMessenger logger;
        private readonly Stopwatch watchDriftTime = new Stopwatch();
        private volatile string delimiter = "";
        private readonly Stopwatch watchStoptime = new Stopwatch();
        private int bytesCounter;
        private int totalSecondsNeededForStopCondition;
        /// <summary>
        /// 7 days * 24 h * 3600 s = 604800, so at a 1 s interval each raw file holds one week of
        /// samples.
        /// </summary>
        private readonly int amountOfMeasurementsPerFile = 604800; //7 days with 1 second sample time
        private int currentLogFileNumber;
        private readonly List<List<LookUpTableItem>> tableInformationCollected = new List<List<LookUpTableItem>>();
        private StreamWriter currentStreamLogger;
        /// <summary>
        /// Pause in milliseconds between polls of the look-up table. It bounds how late a sample
        /// can be written after its interval has passed.
        /// </summary>
        private const int timeToWaitToAsk = 30;
        private double tmpBytesCounter;
        private double averageBytesCounter;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Subscribes to LiveChartData here, so the compressed file is written whenever that event
        /// arrives, not only after OnStopLogging.
        /// </summary>
        public MeasurementLogger(InformationManager informationManager, MonitoringInfo monitoringInfo, MeasurementLoggerSettings MeasurementLoggerSettings, IEventAggregator eventAggregator, IMessenger logger)
        {
            this.informationManager = informationManager;
            this.monitoringInfo = monitoringInfo;
            this.MeasurementLoggerSettings = MeasurementLoggerSettings;
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            DevicesUsed = new List<string>();
            FilesToSave = new ObservableCollectionFast<string>();
            LiveChartData chartData = eventAggregator.GetEvent<LiveChartData>();

            chartData?.Subscribe(saveCompressedData);

            // Only "tab" keeps the chosen key. Any other choice becomes ";" when the decimal
            // separator is "," and "," otherwise, so a number never contains the delimiter.
            // WriteFileHeader and writeListEntryToFile repeat this rule and must stay in step with
            // it.
            if (MeasurementLoggerSettings.ChosenDelimiter.Key.ToLower().Equals("tab"))
            {
                delimiter = "\t";
            }
            else
            {
                delimiter = MeasurementLoggerSettings.ChosenDelimiter.Key;

                if (MeasurementLoggerSettings.DecimalSeparator.Key.Equals(","))
                    delimiter = ";"; // If Comma is used for Decimal point, semicolon is the logical choice of delimiter
                else
                    delimiter = ","; // Default is a comma
            }

            // Starting a Stopwatch that is already running has no effect, so the second Start in
            // WriteDataToFile does not reset the interval timing.
            watchDriftTime.Start();
        }

        #endregion Constructor

        #region Properties

        public List<string> DevicesUsed { get; set; }

        public ObservableCollectionFast<string> FilesToSave { get; set; }
        private DateTime startTime;

        public DateTime StartTime
        {
            get => startTime;
            set
            {
                if (startTime == value) return;

                startTime = value;
                RaisePropertyChanged();
            }
        }

        private string startTimeString;

        public string StartTimeString
        {
            get => startTimeString;
            set
            {
                if (startTimeString == value) return;

                startTimeString = value;
                RaisePropertyChanged();
            }
        }

        private DateTime stopTime;

        public DateTime StopTime
        {
            get => stopTime;
            set
            {
                if (stopTime == value) return;

                stopTime = value;
                RaisePropertyChanged();
            }
        }

        private string stopTimeString;
        private int samplesSaved;
        private TimeSpan elapsedTime;

        public string StopTimeString
        {
            get => stopTimeString;
            set
            {
                if (stopTimeString == value) return;

                stopTimeString = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The number of samples logged since logging started.
        /// </summary>
        public int SamplesSaved
        {
            get => samplesSaved;
            set
            {
                if (samplesSaved == value) return;

                samplesSaved = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The elapsed time since logging started.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get => elapsedTime;
            set
            {
                if (elapsedTime == value) return;

                elapsedTime = value;
                RaisePropertyChanged();
            }
        }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Called when the logging is initialized to start logging.
        /// </summary>
        public void StartLogging()
        {
            // File numbering restarts at 1 for each session. startNewFile increments it only when
            // it closes a previous file.
            currentLogFileNumber = 1;

            //create Folder for uncompressed data if needed
            string folderToUse = MeasurementLoggerSettings.Folder;
            // Format 1 keeps raw files in a subfolder named after FileName. Files from an earlier
            // run whose names contain FileName are deleted first, so files from two runs never
            // mix. For any other format, or when the folder is missing, files go straight into
            // Folder.
            if (Directory.Exists(folderToUse) && (MeasurementLoggerSettings.ChosenFormat == 1))
            {
                folderToUse = folderToUse + "\\" + MeasurementLoggerSettings.FileName;
                if (Directory.Exists(folderToUse))
                {
                    //remove old uncompressed data files
                    DirectoryInfo directoryInfo = new DirectoryInfo(folderToUse);

                    foreach (FileInfo fi in directoryInfo.GetFiles())
                    {
                        if (fi.Name.Contains(MeasurementLoggerSettings.FileName))
                            fi.Delete();
                    }
                }
                else
                    Directory.CreateDirectory(folderToUse);
            }

            // FilesToSave is bound to the UI, so it is changed only on the UI thread.
            Common.FireActionOnUI(() => { FilesToSave.Clear(); }, DispatcherPriority.Normal);

            logger.SaveOnLogfile("Logging started.");
            StartTime = DateTime.Now;
            currentStreamLogger = startNewFile(folderToUse, MeasurementLoggerSettings.FileName, null);
            // Blocks the calling thread until logging ends, so StartLogging must not be called on
            // the UI thread.
            WriteDataToFile(currentStreamLogger);
        }

        /// <summary>
        /// Called when the logging is beeing stopped. Closes the stream logger and requests the compressed data.
        /// </summary>
        public void OnStopLogging()
        {
            try
            {
                currentStreamLogger?.Close();
                // Only publishes a request. The data comes back through the LiveChartData
                // subscription and is written by saveCompressedData.
                requestAndSaveCompressedData();
            }
            catch (Exception exc)
            {
                logger.SaveOnLogfile("Error on OnStopLogging : " + exc);
            }

            // Releases the devices that WriteDataToFile locked through DeviceSettingsBlocked. This
            // runs even if closing the stream threw.
            Common.FireActionOnUI(() => { eventAggregator.GetEvent<DeviceSettingsUnlocked>().Publish(DevicesUsed); }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Writes the header of the file with user and device information
        /// </summary>
        /// <param name="currentStreamLogger">The stream writer writing to the target file</param>
        /// <param name="displaySamplesColumn">If true, the samples column is added to the header column</param>
        public void WriteFileHeader(StreamWriter currentStreamLogger, bool displaySamplesColumn = false, bool writeStartAndEndTime = false, DateTime StartingTime = new DateTime(), DateTime EndTime = new DateTime(), double SampleInterval = 1)
        {
            //set Delimiter first
            string delimiter = "";
            if (MeasurementLoggerSettings.ChosenDelimiter.Key.ToLower().Equals("tab"))
            {
                delimiter = "\t";
            }
            else
            {
                delimiter = MeasurementLoggerSettings.ChosenDelimiter.Key;

                if (MeasurementLoggerSettings.DecimalSeparator.Key.Equals(","))
                    delimiter = ";"; // If Comma is used for Decimal point, semicolon is the logical choice of delimiter
                else
                    delimiter = ","; // Default is a comma
            }

            string event_time;
            CultureInfo dateCulture;
            string startString;
            // Missing version information must not stop logging, so any failure here just leaves
            // out the two product lines.
            try
            {
                // Read the product version from the executable
                string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string ProductVersion = FileVersionInfo.GetVersionInfo(path + "\\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                string ProductTitle = FileVersionInfo.GetVersionInfo(path + "\\Thorlabs Optical Parameter Monitor.exe").ProductName;

                currentStreamLogger.WriteLine(ProductTitle);
                currentStreamLogger.WriteLine(ProductVersion);
            }
            catch
            {
                //do nothing
            }
            if (!displaySamplesColumn)
            {
                currentStreamLogger.WriteLine("This file contains a compressed version of the data. It is intended for import into the Optical Parameter Monitor application. The raw data files containg all measured data are located in the subfolder of the same name.");
            }

            if (MeasurementLoggerSettings.ChosenDelimiter.Key.ToLower().Equals("tab"))
            {
                currentStreamLogger.WriteLine("Delimiter Used: " + delimiter + " '" + MeasurementLoggerSettings.ChosenDelimiter.Key.ToLower() + "'");
            }
            else
            {
                currentStreamLogger.WriteLine("Delimiter Used: " + delimiter + " '" + delimiter + "'");
            }
            // This empty line is kept so the header layout matches files that existing readers
            // expect.
            currentStreamLogger.WriteLine(""); // empty line not necessary anymore, but backwards compability (source GUIP-15)

            // Start of Measurement
            event_time = "";
            // "en" fixes the date order regardless of the user's culture. The text before the
            // first space is the date, and the time is appended separately in 24-hour form.
            dateCulture = new CultureInfo("en");
            try
            {
                event_time = StartingTime.ToString(dateCulture);
                event_time = event_time.Substring(0, event_time.IndexOf(" "));
                event_time += StartingTime.ToString(" HH:mm:ss");
            }
            catch (Exception)
            {
                event_time = StartingTime.ToString();
            }
            startString = "Start of Measurement " + delimiter + " " + event_time;
            currentStreamLogger.WriteLine(startString);

            if (writeStartAndEndTime)
            {
                // End of Measurement

                try
                {
                    event_time = EndTime.ToString(dateCulture);
                    event_time = event_time.Substring(0, event_time.IndexOf(" "));
                    event_time += EndTime.ToString(" HH:mm:ss");
                }
                catch (Exception)
                {
                    event_time = EndTime.ToString();
                }
                startString = "End of Measurement " + delimiter + " " + event_time;
                currentStreamLogger.WriteLine(startString);
            }
            // Sample Time
            var cultInfo = CultureInfo.InvariantCulture;
            // The "de" culture writes a comma as the decimal point, for example 0.5 becomes "0,5".
            // This matches the ";" delimiter chosen for a comma separator.
            if(MeasurementLoggerSettings.DecimalSeparator != null)
                if (MeasurementLoggerSettings.DecimalSeparator.Key.Equals(","))
                    cultInfo = new CultureInfo("de");
            startString = "Sample Interval " + delimiter + " " + SampleInterval.ToString(cultInfo) + " s";
            currentStreamLogger.WriteLine(startString);

            // display some information about the logger
            foreach (string head in monitoringInfo.HeaderData)
            {
                currentStreamLogger.WriteLine(head);
            }

            //End of file comments
            currentStreamLogger.WriteLine("");

            //Write the header line with all parameters used in this logging
            string headerLineParam = monitoringInfo.HeaderLineParametersTCSV;
            string headerLineDevices = monitoringInfo.HeaderLineDevices;
            // Raw files use HeaderLineParameters, while the compressed file uses the TCSV variant.
            // The parameter columns must follow the same order as MonitoringElements, which sets
            // the value order in each data line.
            if (displaySamplesColumn)
            {
                headerLineParam = monitoringInfo.HeaderLineParameters;
            }
            currentStreamLogger.WriteLine(headerLineDevices);
            currentStreamLogger.WriteLine(headerLineParam);
        }

        /// <summary>
        /// Writes the data of a measurement to the file
        /// </summary>
        /// <param name="currentStreamLogger">The stream writer writing to the target file</param>
        public void WriteDataToFile(StreamWriter currentStreamLogger)
        {            
            var errorTimer = new Stopwatch();
            // If no look-up data arrives for this many seconds after the first empty result, the
            // loop ends and the session counts as interrupted.
            const int maxSecondsWaitBeforeStop = 20; // wait 20 seconds before logging is stopped due to missing measurements
            DateTime LastDateTime = DateTime.Now;

            //get the correct path name for the StopLtMonitoringCase
            string path = MeasurementLoggerSettings.Folder;

            // Rollover files must go into the same raw subfolder that StartLogging chose for
            // format 1.
            if (MeasurementLoggerSettings.ChosenFormat == 1)
            {
                path = MeasurementLoggerSettings.Folder + "\\" + MeasurementLoggerSettings.FileName;
            }

            SamplesSaved = 0;
            bytesCounter = 0;
            tmpBytesCounter = 0;
            averageBytesCounter = 0;
            MeasurementLoggerSettings.ActualProgress = 0;

            bool fileFinishedSuccessfully = false;
            int fileCounter = 0;
            // Stop-time fields are bound to the UI, so they are set through the dispatcher. For a
            // Time stop the end is known up front. For other stop conditions watchStoptime paces
            // the once-a-minute estimate in IsStopConditionFulfilled.
            Common.FireActionOnUI(() =>
            {
                StartTimeString = DateTimeParser.ToString(StartTime);
                if (MeasurementLoggerSettings.StopCondition == LtmStopCondition.Time)
                {
                    // Converts the user's duration to seconds. For example, 1 day 2 h 0 min 30 s =
                    // 86400 + 7200 + 30 = 93630.
                    totalSecondsNeededForStopCondition = MeasurementLoggerSettings.StopLtMDays * 24 * 60 * 60
                                                         + MeasurementLoggerSettings.StopLtMHours * 60 * 60
                                                         + MeasurementLoggerSettings.StopLtMMinutes * 60
                                                         + MeasurementLoggerSettings.StopLtMSeconds;
                    StopTime = StartTime.Add(TimeSpan.FromSeconds(totalSecondsNeededForStopCondition));
                    StopTimeString = DateTimeParser.ToString(StopTime);
                }
                else
                    //Start watch to update infragistics stop time
                    watchStoptime.Start();

                eventAggregator.GetEvent<DeviceSettingsBlocked>().Publish(DevicesUsed);
            },DispatcherPriority.Normal);

            bool isLogging = true;
            watchDriftTime.Start(); // start timer that ensures that measurements are taken every interval seconds

            // Clears leftovers from a previous session so the first averaging window holds only
            // new readings.
            tableInformationCollected.Clear();
            double intervalMS = MeasurementLoggerSettings.IntervalSeconds * 1000;
            var cultInfo = new CultureInfo("en");
            var cultInforDecimal = CultureInfo.InvariantCulture;

            if (MeasurementLoggerSettings.DecimalSeparator != null)
                if (MeasurementLoggerSettings.DecimalSeparator.Key.Equals(","))
                    cultInforDecimal = new CultureInfo("de");

            List<LookUpTableItem> tableInforamtionBeforeTimer = null;
            while (isLogging)
            {
                List<LookUpTableItem> tableInformation = informationManager.GetLookUpTable();

                // The first sample always counts as changed, so change-only logging still writes
                // an initial line.
                bool dataChanged = (SamplesSaved == 0); //assume first measuremnt is a new value

                //Is there new data?
                if (MeasurementLoggerSettings.SaveAllDataIntervall && tableInformation != null)
                {
                    if (!dataChanged && tableInforamtionBeforeTimer != null)
                    {
                        for (int i = 0; i < tableInforamtionBeforeTimer.Count(); i++)
                        {
                            if (i >= tableInformation.Count || tableInforamtionBeforeTimer.ElementAt(i).ValueNumber != tableInformation.ElementAt(i).ValueNumber)
                            {
                                dataChanged = true;
                                break;
                            }
                        }
                    }
                    tableInforamtionBeforeTimer = tableInformation;
                }


                if (tableInformation != null)
                {
                    // Every poll is collected, so averaging covers all readings taken since the
                    // last written line, not only the last one.
                    tableInformationCollected.Add(tableInformation);
                }
                var passedTime = watchDriftTime.Elapsed.TotalMilliseconds;
                DateTime dateTimeOfMeasurement = DateTime.Now;

                //when true: New Measurement is written to file
                if ((!MeasurementLoggerSettings.SaveAllDataIntervall && passedTime >= intervalMS) || dataChanged)
                {
                    // The interval is measured from the moment a line is due, not from a fixed
                    // schedule, so a late write pushes later samples back.
                    watchDriftTime.Restart(); //measurement will be either taken now or, if there are still some items in LU Table, in next iteration of while (isLogging)
                    List<LookUpTableItem> tableInformationToLog = null;
                    if (MeasurementLoggerSettings.UseWindowAveraging)
                    {
                        tableInformationToLog = getAverageOfLookUptableLists(tableInformationCollected);
                    }
                    else
                    {
                        tableInformationToLog = getLastValueLookUptableLists(tableInformationCollected);
                    }

                    //this condition is there until the monitoring is changed to ensure all timebases are synced
                    if ((tableInformationToLog == null || tableInformationToLog.Count == 0) && !errorTimer.IsRunning)
                    {
                        logger.SaveOnLogfile(monitoringInfo.FolderPath + ": No information found. Wait 20 seconds to stop logging.");
                        logger.DisplayOnStatusBar("NoInformationFoundLogging", Prism.Logging.Category.Info, monitoringInfo.FolderPath);
                        errorTimer.Restart();
                    }
                    else if (tableInformationToLog != null && tableInformationToLog.Count > 0)
                    {
                        errorTimer.Stop();
                    }

                    //controls the behavior of the logger when no sample was saved after 20 seconds waiting
                    if (errorTimer.IsRunning && errorTimer.Elapsed.TotalSeconds >= maxSecondsWaitBeforeStop &&
                        tableInformationToLog.Count == 0)
                    {
                        monitoringInfo.IsBlocked = false;
                        break;
                    }

                    // The first line of the session, and the first line after each rollover,
                    // carries StartTime instead of the current time.
                    LastDateTime = fileCounter == 0 ? StartTime : dateTimeOfMeasurement;
                    int bytesCurrent = 0;
                    try
                    {
                        bytesCurrent = writeLineToFileAndSendMeasurementToCommunicationChannel(currentStreamLogger, cultInforDecimal, cultInfo, LastDateTime, tableInformationToLog);
                    }
                    catch (IOException exc)
                    {
                        // error happend on IO operation, the Information is useless now: Stop Logging
                        monitoringInfo.IsBlocked = false;
                        logger.SaveOnLogfile("Error on writing log data to file: " + exc);
                        break;
                    }

                    // fileCounter counts lines in the current raw file and drives rollover.
                    // SamplesSaved counts lines in the whole session and drives the stop
                    // condition.
                    fileCounter++;
                    bytesCounter += bytesCurrent;
                    SamplesSaved += 1;

                    // The stop check runs after the count is increased, so a Samples limit of N
                    // writes exactly N lines.
                    if (IsStopConditionFulfilled(LastDateTime))
                    {
                        monitoringInfo.IsBlocked = false;
                        fileFinishedSuccessfully = true;
                        break;
                    }

                    //Set filenbame_rawxxx.csv if we are on uncompressed version and folderSizeLimit was exceeded
                    //folderSizeLimit is set to 7 days of measurement time = 604800 samples
                    if (fileCounter == amountOfMeasurementsPerFile && MeasurementLoggerSettings.ChosenFormat == 1)
                    {
                        currentStreamLogger =
                            startNewFile(path, MeasurementLoggerSettings.FileName,
                                         currentStreamLogger);
                        fileCounter = 0;
                    }

                    // Starts a new averaging window after each written line.
                    tableInformationCollected.Clear();
                }

                //Device is no longer in use by logger: Break outer while!
                if (!monitoringInfo.IsBlocked)
                {
                    fileFinishedSuccessfully = MeasurementLoggerSettings.StopCondition == LtmStopCondition.Manual;
                    break;
                }

                //Get some rest
                Thread.Sleep(timeToWaitToAsk);
            } // while

            try
            {
                if (currentStreamLogger != null)
                {
                    currentStreamLogger.Close();
                    currentStreamLogger.Dispose();
                }
            }
            catch
            {
                //ignored
            }

            // The displayed stop time becomes the timestamp of the last written line, or the
            // session start if nothing was written.
            Common.FireActionOnUI(() => { StopTimeString = DateTimeParser.ToString(LastDateTime); }, DispatcherPriority.Normal);

            if (fileFinishedSuccessfully)
            {
                logger.SaveOnLogfile("Stop condition for logging was fulfilled.");
                logger.DisplayOnStatusBar("LoggingIsReady", Prism.Logging.Category.Info);
            }
            else
            {
                // This case happens when we have to stop due to missing information
                logger.SaveOnLogfile("Logging was interrupted.");
                logger.DisplayOnStatusBar("LoggingWasInterrupted", Prism.Logging.Category.Info);
            }

        }//writeDataToFile

        /// <summary>
        /// Calculates the average value for every parameter in every list in the argument list
        /// </summary>
        /// <param name="tableInformationList">List of Lister of LookUpItems</param>
        /// <returns>List of averaged Items</returns>
        public List<LookUpTableItem> getAverageOfLookUptableLists(List<List<LookUpTableItem>> tableInformationList)
        {
            // Items are matched by DeviceName and ParameterName. Results keep the order in which
            // each pair first appears, and the returned items are new objects, so the collected
            // lists are not changed.
            List<LookUpTableItem> averagedValuesToReturn = new List<LookUpTableItem>();
            foreach (List<LookUpTableItem> timeStampPerTableList in tableInformationList)
            {
                foreach (LookUpTableItem itemInTimeStampPerTable in timeStampPerTableList)
                {
                    bool found = false;
                    foreach (LookUpTableItem itemInAveragedValuesToReturn in averagedValuesToReturn)
                    {
                        if (itemInAveragedValuesToReturn.DeviceName.Equals(itemInTimeStampPerTable.DeviceName) && itemInAveragedValuesToReturn.ParameterName.Equals(itemInTimeStampPerTable.ParameterName))
                        {
                            // NaN and infinite raw readings are left out of both the sum and the
                            // count. For example, readings 2, NaN and 4 average to 3.
                            if(!double.IsNaN(itemInTimeStampPerTable.RawValue) && !double.IsInfinity(itemInTimeStampPerTable.RawValue))
                            {
                                itemInAveragedValuesToReturn.RawValue += itemInTimeStampPerTable.RawValue;
                                itemInAveragedValuesToReturn.ConvertedValue += itemInTimeStampPerTable.ConvertedValue;
                                itemInAveragedValuesToReturn.CountValidItems += 1;
                            }
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        LookUpTableItem newEntryToAverage = new LookUpTableItem() { DeviceClass = itemInTimeStampPerTable.DeviceClass, DeviceName = itemInTimeStampPerTable.DeviceName, ParameterName = itemInTimeStampPerTable.ParameterName, Unit = itemInTimeStampPerTable.Unit, ConvertedUnit = itemInTimeStampPerTable.ConvertedUnit, RawValue = itemInTimeStampPerTable.RawValue, ConvertedValue = itemInTimeStampPerTable.ConvertedValue };
                        if(!double.IsNaN(itemInTimeStampPerTable.RawValue) && !double.IsInfinity(itemInTimeStampPerTable.RawValue))
                        {
                            newEntryToAverage.CountValidItems = 1;
                        }
                        else
                        {
                            newEntryToAverage.CountValidItems = 0;
                        }
                        averagedValuesToReturn.Add(newEntryToAverage);
                    }
                }
            }
            foreach (LookUpTableItem averagedValueToDivideByNumberOfLists in averagedValuesToReturn)
            {
                // A pair with no valid reading in the window is reported as NaN, which avoids
                // dividing by zero.
                if(averagedValueToDivideByNumberOfLists.CountValidItems == 0)
                {
                    averagedValueToDivideByNumberOfLists.RawValue = double.NaN;
                    averagedValueToDivideByNumberOfLists.ConvertedValue = double.NaN;
                }
                else
                {
                    averagedValueToDivideByNumberOfLists.RawValue = averagedValueToDivideByNumberOfLists.RawValue / averagedValueToDivideByNumberOfLists.CountValidItems;
                    averagedValueToDivideByNumberOfLists.ConvertedValue = averagedValueToDivideByNumberOfLists.ConvertedValue / averagedValueToDivideByNumberOfLists.CountValidItems;
                }
            }
            return averagedValuesToReturn;
        }

        /// <summary>
        /// Returns the value of the last list in the argument list
        /// </summary>
        /// <param name="tableInformationList">List of Lister of LookUpItems</param>
        /// <returns>List of Items of the last list in tableInformationList</returns>
        public List<LookUpTableItem> getLastValueLookUptableLists(List<List<LookUpTableItem>> tableInformationList)
        {
            List<LookUpTableItem> lastTableItemsToReturn = new List<LookUpTableItem>();
            foreach (List<LookUpTableItem> timeStampPerTableList in tableInformationList)
            {
                foreach (LookUpTableItem itemInTimeStampPerTable in timeStampPerTableList)
                {
                    bool found = false;
                    foreach (LookUpTableItem itemInLastTableItemsToReturn in lastTableItemsToReturn)
                    {
                        if (itemInLastTableItemsToReturn.DeviceName.Equals(itemInTimeStampPerTable.DeviceName) && itemInLastTableItemsToReturn.ParameterName.Equals(itemInTimeStampPerTable.ParameterName))
                        {
                            itemInLastTableItemsToReturn.RawValue = itemInTimeStampPerTable.RawValue;
                            itemInLastTableItemsToReturn.ConvertedValue = itemInTimeStampPerTable.ConvertedValue;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        LookUpTableItem newEntryToAverage = new LookUpTableItem() { DeviceClass = itemInTimeStampPerTable.DeviceClass, DeviceName = itemInTimeStampPerTable.DeviceName, ParameterName = itemInTimeStampPerTable.ParameterName, Unit = itemInTimeStampPerTable.Unit, ConvertedUnit = itemInTimeStampPerTable.ConvertedUnit, RawValue = itemInTimeStampPerTable.RawValue, ConvertedValue = itemInTimeStampPerTable.ConvertedValue };
                        lastTableItemsToReturn.Add(newEntryToAverage);
                    }
                }
            }
            return lastTableItemsToReturn;
        }

        /// <summary>
        /// Opens a new file for logging and initiates the header
        /// </summary>
        /// <param name="folderPath">The folder path were the new file will be created</param>
        /// <param name="fileName">The filename of the new file</param>
        /// <param name="oldStreamLogger">A reference to the old stream writing to the previos file</param>
        /// <returns>The StreamWriter file</returns>
        public StreamWriter startNewFile(string folderPath, string fileName, StreamWriter oldStreamLogger)
        {
            // The number is only increased when a previous file is closed, so the first file of a
            // session is _Raw001 and the first rollover gives _Raw002.
            if (oldStreamLogger != null)
            {
                oldStreamLogger.Close();
                oldStreamLogger.Dispose();
                currentLogFileNumber++;
            }

            //set path name
            string path = "";
            if (MeasurementLoggerSettings.ChosenFormat == 1)
            {
                // The "000" format pads to three digits. Past 999 files the number simply grows
                // longer.
                path = folderPath + "\\" + fileName + "_Raw" + currentLogFileNumber.ToString("000") + ".csv";
            }
            else
            {
                path = folderPath + "\\" + fileName + ".csv";
            }

            Common.FireActionOnUI(() => { FilesToSave.Add(path); }, DispatcherPriority.Normal);
            // FileShare.ReadWrite lets other programs open the file while it is written. With
            // AutoFlush, each line is on disk as soon as WriteLine returns.
            StreamWriter streamLogger = new StreamWriter(File.Open(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
            streamLogger.AutoFlush = true;
            // The header for each new raw file uses the current time as its start.
            WriteFileHeader(streamLogger, true, false, DateTime.Now, DateTime.Now, MeasurementLoggerSettings.IntervalSeconds);
            return streamLogger;
        }

        /// <summary>
        /// Writes a new line in the logfile. Then publishes new measurment to channel we are communicating to.
        /// </summary>
        /// <param name="streamToCurrentFile">Reference to the stream writing to the logfile</param>
        /// <param name="cultInfo">Culture info for the decimal point</param>
        /// <param name="dateCulture">Culture info for the date in file</param>
        /// <param name="timeStamp">The date time information</param>
        /// <param name="tableInformation">The LookUp object containing the information/measurement to write</param>
        /// <returns></returns>
        public int writeLineToFileAndSendMeasurementToCommunicationChannel(StreamWriter streamToCurrentFile, CultureInfo cultInfo, CultureInfo dateCulture, DateTime timeStamp, List<LookUpTableItem> tableInformation)
        {
            string event_time;
            string fmat = "G5";
            // Uses 9 significant digits instead of 5 when the header matches these markers.
            // HeaderData needs at least two entries here.
            if (monitoringInfo.HeaderData[0].Contains("WAVE-") || monitoringInfo.HeaderData[1].Contains("GUI Demo"))
            {
                fmat = "G9";
            }


            try
            {
                event_time = timeStamp.ToString(dateCulture);
                // With the "en" culture the date ends at the first space. The delimiter then puts
                // date and time in separate columns, with milliseconds kept.
                event_time = event_time.Substring(0, event_time.IndexOf(" "));//get rid of the time. It will be formatted by excel after COMMA shows up
                event_time += delimiter + timeStamp.ToString(" HH:mm:ss.fff");
            }
            catch (Exception)
            {
                event_time = timeStamp.ToString();
            }
            string stringOutputLine = event_time + delimiter;

            List<double> valuesToSend = new List<double>();
            List<string> unitsToSend = new List<string>();
            //cycle through every parameter chosen for monitoring
            for (int i = 0; i < monitoringInfo.MonitoringElements.Count; ++i)
            {
                DeviceParameterPair monitoringElement = monitoringInfo.MonitoringElements[i];
                bool found = false;
                //cycle through the LUT elements
                for (int j = 0; j < tableInformation.Count; ++j)
                {
                    LookUpTableItem item = tableInformation[j];
                
                    if (monitoringElement.Device.Equals(item.DeviceName) && monitoringElement.Parameter.Equals(item.ParameterName))
                    {
                        // While Lost is non-zero, a reading that is found is still written as
                        // missing and Lost counts down. For example, at a 1 s interval one miss
                        // marks the next 3 found samples as missing too.
                        if (monitoringElement.Lost == 0)
                        {
                            stringOutputLine += item.RawValue.ToString(fmat, cultInfo) + delimiter;
                            valuesToSend.Add(item.RawValue);
                            unitsToSend.Add(item.Unit);
                        }
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    stringOutputLine += " No device found" + delimiter;
                    valuesToSend.Add(Double.NaN);
                    unitsToSend.Add("");
                    // Sets how many following samples are treated as missing after a miss: 3 at
                    // exactly 1 s, 2 below 3 s, otherwise 1.
                    if (MeasurementLoggerSettings.IntervalSeconds == 1d)   //set of this depends on the sampling rate. By default this will assume no measurement in 3 seconds. If sample rate is 1Hz, we will assume a missing measurement after 3 samples
                    {
                        monitoringElement.Lost = 3;
                    }
                    else if (MeasurementLoggerSettings.IntervalSeconds < 3d)   //if sample rate is between 3 and 1 Hz, we will assume a missing measurement after 2 samples
                    {
                        monitoringElement.Lost = 2;
                    }
                    else
                    {
                        monitoringElement.Lost = 1; //no sample if sample rate is not between 1 and 3 Hz
                    }
                }
                else if (found && monitoringElement.Lost != 0) //no measurement value found but there are still nans to log in
                {
                    stringOutputLine += " No device found" + delimiter;
                    valuesToSend.Add(Double.NaN);
                    unitsToSend.Add("");
                    monitoringElement.Lost -= 1;
                }
            }
            Tuple<Tuple<DateTime, List<double>>, List<string>> newMeasuremntToSend = new Tuple<Tuple<DateTime, List<double>>, List<string>>(new Tuple<DateTime, List<double>>(timeStamp, valuesToSend), unitsToSend);
            // Subscribers get the values and units in MonitoringElements order, with NaN and ""
            // where a value is missing, so every sample has the same number of columns.
            eventAggregator.GetEvent<NewLoggedMeasurement>().Publish(newMeasuremntToSend); //monitoring and chart are listen to this Topic and are updated
            // The first column is the sample number before it is increased, so a session's lines
            // start at 0. Remove drops the final character appended in the loop.
            string completeString = SamplesSaved + delimiter + " " + stringOutputLine.Remove(stringOutputLine.Length - 1);
            streamToCurrentFile.WriteLine(completeString); // the data is actually written here to the currently "open" file
            // The size limit counts characters and leaves out the line break. This matches bytes
            // only for single-byte text.
            return completeString.ToCharArray().Length;
        }

        /// <summary>
        /// Checks if the current logging information fulfill the stop condition
        /// </summary>
        /// <param name="lastSeenTimestamp">The timestamp used in the current measurement</param>
        /// <returns>False if one or more conditions are not fulfilled</returns>
        public bool IsStopConditionFulfilled(DateTime lastSeenTimestamp)
        {
            TimeSpan tmpElapsedTime = lastSeenTimestamp - StartTime;
            // Rebuilds the TimeSpan to drop ticks below one millisecond for the display.
            ElapsedTime = new TimeSpan(tmpElapsedTime.Days, tmpElapsedTime.Hours, tmpElapsedTime.Minutes, tmpElapsedTime.Seconds, tmpElapsedTime.Milliseconds);
            double actualProgresTmp = 0;
            if (MeasurementLoggerSettings.StopCondition == LtmStopCondition.LtMCapacity)
            {
                // Megabytes here are 10^6 characters. For example, 2,500,000 counted characters
                // against a 10 MB limit shows 25 % progress.
                double megaBytesCounter = (double)bytesCounter / 1000000;
                actualProgresTmp = megaBytesCounter / MeasurementLoggerSettings.StopLtMCapacity * 100;
                MeasurementLoggerSettings.ActualProgress = actualProgresTmp <= 100 ? Math.Round(actualProgresTmp, 2) : 100;
                if (megaBytesCounter >= MeasurementLoggerSettings.StopLtMCapacity)
                {
                    return true;
                }
            }
            else if (MeasurementLoggerSettings.StopCondition == LtmStopCondition.Time)
            {
                actualProgresTmp = tmpElapsedTime.TotalSeconds / totalSecondsNeededForStopCondition * 100;
                MeasurementLoggerSettings.ActualProgress = actualProgresTmp <= 100 ? Math.Round(actualProgresTmp, 2) : 100;
                if (tmpElapsedTime.TotalSeconds >= totalSecondsNeededForStopCondition)
                {
                    return true;
                }
            }
            else if (MeasurementLoggerSettings.StopCondition == LtmStopCondition.Samples)
            {
                actualProgresTmp = (double)SamplesSaved / MeasurementLoggerSettings.SavingTimes * 100;
                MeasurementLoggerSettings.ActualProgress = actualProgresTmp <= 100 ? Math.Round(actualProgresTmp, 2) : 100;
                if (SamplesSaved >= MeasurementLoggerSettings.SavingTimes)
                {
                    return true;
                }
            }

            // For stop conditions other than Time, the end time is estimated as elapsed * 100 /
            // progress. For example, 60 s at 25 % gives 240 s after the start.
            if (MeasurementLoggerSettings.StopCondition != LtmStopCondition.Time)
            {
                double percentInSeconds = 0;

                if (MeasurementLoggerSettings.StopCondition == LtmStopCondition.Samples)
                {
                    // Adds 1 s to the elapsed time, so the estimate is not zero right after the
                    // start.
                    percentInSeconds = (tmpElapsedTime.TotalSeconds + 1) * 100 / actualProgresTmp;
                }
                else if (MeasurementLoggerSettings.ActualProgress > 35)
                {
                    percentInSeconds = tmpElapsedTime.TotalSeconds * 100 / actualProgresTmp;
                }
                else if (SamplesSaved == 3)
                {
                    double megaBytesCounter = (double)bytesCounter / 1000000;
                    averageBytesCounter = megaBytesCounter / SamplesSaved;
                    tmpBytesCounter = averageBytesCounter;
                    percentInSeconds = SamplesSaved * MeasurementLoggerSettings.IntervalSeconds * 100 / actualProgresTmp;
                }
                else if (SamplesSaved > 3)
                {
                    tmpBytesCounter += averageBytesCounter;
                    percentInSeconds = SamplesSaved * MeasurementLoggerSettings.IntervalSeconds * 100 / actualProgresTmp;
                }
                else
                {
                    percentInSeconds = double.NaN;
                }

                // The first estimate is shown at sample 3. After that it is refreshed at most once
                // a minute, and NaN or infinite values keep the previous stop time.
                if (SamplesSaved == 3)
                {
                    if (!(double.IsInfinity(percentInSeconds) || double.IsNaN(percentInSeconds)))
                    {
                        StopTime = StartTime.Add(TimeSpan.FromSeconds(percentInSeconds));
                        Common.FireAsyncActionOnUI(() =>
                        {
                            StopTimeString = DateTimeParser.ToString(StopTime);
                        }, DispatcherPriority.Normal);
                    }
                }
                else if (watchStoptime.Elapsed.TotalMinutes >= 1)
                {
                    if (!(double.IsInfinity(percentInSeconds) || double.IsNaN(percentInSeconds)))
                    {
                        StopTime = StartTime.Add(TimeSpan.FromSeconds(percentInSeconds));
                        Common.FireAsyncActionOnUI(() =>
                        {
                            StopTimeString = DateTimeParser.ToString(StopTime);
                        }, DispatcherPriority.Normal);
                    }
                    watchStoptime.Restart();
                }
            }

            return false;
        }

        public void requestAndSaveCompressedData()
        {
            // The payload is null. The reply arrives as a LiveChartData event handled by
            // saveCompressedData.
            eventAggregator.GetEvent<LiveChartDataRequest>().Publish(null);

        }

        /// <summary>
        /// Saves file for Optical Power Monitor
        /// </summary>
        /// <param name="compressedData">Tuple containing list of all compressed data and its information</param>
        public void saveCompressedData(object compressedData) 
        {
            // The compressed file is written only for format 1, into the raw subfolder next to the
            // _RawNNN files. FileMode.Create overwrites any earlier copy.
            if (MeasurementLoggerSettings.ChosenFormat == 1)
            {
                string pathCompressedFile = MeasurementLoggerSettings.Folder + "\\" + MeasurementLoggerSettings.FileName + "\\" + MeasurementLoggerSettings.FileName + ".tcsv";
                StreamWriter streamLoggerCompressedFile = new StreamWriter(File.Open(pathCompressedFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
                streamLoggerCompressedFile.AutoFlush = true;
                // The payload must be a tuple of (start, end, sample interval, list of (time,
                // values)). Any other type gives null from the as-cast.
                Tuple<DateTime, DateTime, double, List<Tuple<DateTime, List<double>>>> compressedTuple = compressedData as Tuple<DateTime, DateTime, double, List<Tuple<DateTime, List<double>>>>;

                List<Tuple<DateTime, List<double>>> compressedMeasurementList = compressedTuple.Item4;

                DateTime StartingTime = compressedTuple.Item1;
                DateTime EndTime = compressedTuple.Item2;
                double SampleInterval = compressedTuple.Item3;

                WriteFileHeader(streamLoggerCompressedFile, false, true, StartingTime, EndTime, SampleInterval);

                var cultInfo = CultureInfo.InvariantCulture;
                if (MeasurementLoggerSettings.DecimalSeparator != null && MeasurementLoggerSettings.DecimalSeparator.Key.Equals(","))
                    cultInfo = new CultureInfo("de");

                var cultureInfoDateTime = new CultureInfo("en");
                foreach (Tuple<DateTime, List<double>> entryToLog in compressedMeasurementList) //write every entry of the list to the file
                {
                    writeListEntryToFile(streamLoggerCompressedFile, cultInfo, cultureInfoDateTime, entryToLog.Item1, entryToLog.Item2);
                }

                streamLoggerCompressedFile.Close();
            }
        }

        /// <summary>
        /// Writes a line in compressed file
        /// </summary>
        /// <param name="streamWriterForFile">File to be written in</param>
        /// <param name="cultInfo">Culture information for decimal points</param>
        /// <param name="dateCulture">Culture information for the time of logging</param>
        /// <param name="timeToWrite">Time of logging</param>
        /// <param name="dataToWrite">Measured data that shall be logged</param>
        public void writeListEntryToFile (StreamWriter streamWriterForFile, CultureInfo cultInfo, CultureInfo dateCulture, DateTime timeToWrite, List<double> dataToWrite)
        {
            string delimiter = "";
            if (MeasurementLoggerSettings.ChosenDelimiter.Key.ToLower().Equals("tab"))
            {
                delimiter = "\t";
            }
            else
            {
                delimiter = MeasurementLoggerSettings.ChosenDelimiter.Key;

                if (MeasurementLoggerSettings.DecimalSeparator.Key.Equals(","))
                    delimiter = ";"; // If Comma is used for Decimal point, semicolon is the logical choice of delimiter
                else
                    delimiter = ","; // Default is a comma
            }

            string event_time = "";
            try
            {
                event_time = timeToWrite.ToString(dateCulture);
                // Same date/time split as the raw lines, but with whole seconds only.
                event_time = event_time.Substring(0, event_time.IndexOf(" "));//get rid of the time. It will be formatted by excel after COMMA shows up
                event_time += delimiter + timeToWrite.ToString(" HH:mm:ss");
            }
            catch
            {
                event_time = timeToWrite.ToString();
            }
            string stringToLog = event_time + delimiter;

            foreach (double item in dataToWrite)
            {
                // "G5" keeps 5 significant digits and switches to exponent form for large or small
                // values. For example, 123456.7 becomes "1.2346E+05".
                stringToLog += item.ToString("G5", cultInfo) + delimiter;    //result will be in exponential notation for bigger or smaller numbers
            }

            // Drops the trailing delimiter. With an empty value list only the delimiter after the
            // time is removed.
            string completeLogString = stringToLog.Remove(stringToLog.Length - 1);  
            streamWriterForFile.WriteLine(completeLogString);
        }
        #endregion Methods        
    }
}
