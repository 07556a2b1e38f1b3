/*
 * Holds the bindable logging settings of the monitoring view and starts and stops a long-term
 * measurement log. The constructor fills the delimiter and decimal-separator choices, creates
 * default settings and subscribes to monitoring, settings, CSV-format and close events. Incoming
 * settings flow through UpdateManagerSettings and ApplyNewSettings into both the settings object
 * and the bindable properties. RequestToStartLoggingMethod checks the state and calls StartLTM.
 * StartLTM copies the properties back into the settings, builds the log headers through
 * MeasurementLoggerHelper, creates a MeasurementLogger and runs it on a worker thread. When that
 * thread ends, StopLTM unblocks the info and publishes the stop event.
 */
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    public class MeasurementLoggerManager : BindableBase
    {
        private readonly InformationManager informationManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IMessenger logger;

        /// <summary>
        /// This is the single settings object published on SaveSettings; ApplyNewSettings,
        /// UpdateChangeCSVFormatInfo and StartLTM edit it in place rather than replacing it.
        /// </summary>
        private MeasurementLoggerSettings settings;

        /// <summary>
        /// A new logger is created on each start; the worker thread and the localization handler
        /// read this field directly.
        /// </summary>
        private MeasurementLogger log;
        private MonitoringInfo actualMonitoringInfo;
        /// <summary>
        /// These defaults hold until settings arrive. ApplyNewSettings restores 1, 100 and 10 when
        /// every numeric value arrives as zero, but it sets SavingTimes to 10, not the initial 1.
        /// </summary>
        private double intervalSeconds = 1;

        private LtmStopCondition stopCondition;

        private double stopLtmCapacity = 100;

        private bool useWindowAveraging;
        private bool saveAllDataIntervall;
        private bool supportsSaveAllData;

        private int stopLtmDays;
        private int stopLtmHours;
        private int stopLtmMinutes;
        private int stopLtmSeconds = 10;
        private int savingTimes = 1;

        /// <summary>
        /// StartLTM sets this together with ActualMonitoringInfo.IsBlocked, and StopLTM clears
        /// both; CloseEvent clears only the info object's flag.
        /// </summary>
        private bool isBlocked;

        public MeasurementLoggerSettings Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                RaisePropertyChanged(nameof(Settings));
            }
        }

        public MeasurementLogger Log
        {
            get { return log; }
            set
            {
                if (log == value)
                    return;
                log = value;
                RaisePropertyChanged(nameof(Log));
            }
        }

        public MonitoringInfo ActualMonitoringInfo
        {
            get
            {
                return actualMonitoringInfo;
            }
            set
            {
                if (actualMonitoringInfo == value)
                    return;
                actualMonitoringInfo = value;
                RaisePropertyChanged(nameof(ActualMonitoringInfo));
            }
        }

        public double IntervalSeconds
        {
            get { return intervalSeconds; }
            set
            {
                if (intervalSeconds == value)
                    return;
                intervalSeconds = value;
                RaisePropertyChanged(nameof(IntervalSeconds));
            }
        }

        public LtmStopCondition StopCondition
        {
            get
            {
                return stopCondition;
            }
            set
            {
                if (stopCondition == value)
                    return;
                stopCondition = value;
                RaisePropertyChanged(nameof(StopCondition));
            }
        }

        public bool UseWindowAveraging
        {
            get
            {
                return useWindowAveraging;
            }
            set
            {
                if (useWindowAveraging == value)
                    return;
                useWindowAveraging = value;
                RaisePropertyChanged(nameof(UseWindowAveraging));
            }
        }

        /// <summary>
        /// The getter reads false whenever SupportsSaveAllData is false, and writes are dropped
        /// while it is false, so support has to be enabled before a stored true value can be
        /// applied. The setter compares against the stored field, not the getter.
        /// </summary>
        public bool SaveAllDataIntervall
        {
            get
            {
                return saveAllDataIntervall && SupportsSaveAllData;
            }
            set
            {
                if (saveAllDataIntervall == value || !SupportsSaveAllData)
                    return;
                saveAllDataIntervall = value;
                RaisePropertyChanged(nameof(SaveAllDataIntervall));
            }
        }

        /// <summary>
        /// UpdateManagerSettings sets this to true for wavelength-meter settings; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool SupportsSaveAllData
        {
            get { return supportsSaveAllData; }
            set
            {
                if (supportsSaveAllData == value)
                    return;
                supportsSaveAllData = value;
                RaisePropertyChanged(nameof(SupportsSaveAllData));
            }
        }

        public double StopLtMCapacity
        {
            get
            {
                return stopLtmCapacity;
            }
            set
            {
                if (stopLtmCapacity == value)
                    return;
                stopLtmCapacity = value;
                RaisePropertyChanged(nameof(StopLtMCapacity));
            }
        }

        public int StopLtMDays
        {
            get
            {
                return stopLtmDays;
            }
            set
            {
                if (stopLtmDays == value)
                    return;
                stopLtmDays = value;
                RaisePropertyChanged(nameof(StopLtMDays));
            }
        }

        public int StopLtMHours
        {
            get
            {
                return stopLtmHours;
            }
            set
            {
                if (stopLtmHours == value)
                    return;
                stopLtmHours = value;
                RaisePropertyChanged(nameof(StopLtMHours));
            }
        }

        public int StopLtMMinutes
        {
            get
            {
                return stopLtmMinutes;
            }
            set
            {
                if (stopLtmMinutes == value)
                    return;
                stopLtmMinutes = value;
                RaisePropertyChanged(nameof(StopLtMMinutes));
            }
        }

        public int StopLtMSeconds
        {
            get
            {
                return stopLtmSeconds;
            }
            set
            {
                if (stopLtmSeconds == value)
                    return;
                stopLtmSeconds = value;
                RaisePropertyChanged(nameof(StopLtMSeconds));
            }
        }

        public int SavingTimes
        {
            get
            {
                return savingTimes;
            }
            set
            {
                if (savingTimes == value)
                    return;
                savingTimes = value;
                RaisePropertyChanged(nameof(SavingTimes));
            }
        }

        public bool IsBlocked
        {
            get { return isBlocked; }
            set
            {
                if (isBlocked == value)
                    return;
                isBlocked = value;
                RaisePropertyChanged(nameof(IsBlocked));
            }
        }

        /// <summary>
        /// The constructor adds the choices. Index 0 is CSV and serves as the fallback delimiter.
        /// Keys are compared exactly here, while the helper compares "tab" case-insensitively.
        /// </summary>
        public ObservableCollection<StringKeyValue> PossibleDelimiters { get; } =
            new ObservableCollection<StringKeyValue>();

        /// <summary>
        /// Index 0 is comma and index 1 is point; the fallbacks in this class pick entries by these
        /// indices.
        /// </summary>
        public ObservableCollection<StringKeyValue> DecimalSeparators { get; } =
            new ObservableCollection<StringKeyValue>();

        #region Constructors

        /// <summary>
        /// The dependencies are checked first. Both choice collections are filled before the
        /// settings are built, because the settings refer to their entries.
        /// </summary>
        public MeasurementLoggerManager(InformationManager informationManager, IEventAggregator eventAggregator, IMessenger logger)
        {
            if (informationManager == null)
                throw new ArgumentNullException("InformationManager parameter has no valid object.");
            if (eventAggregator == null)
                throw new ArgumentNullException("EventAggregator parameter has no valid object.");
            if (logger == null)
                throw new ArgumentNullException("Logger parameter has no valid object.");
            this.informationManager = informationManager;
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            PossibleDelimiters.Add(new StringKeyValue
            {
                Key = "CSV",
                USValue = "CSV",
                CustomValue = LocalizationProvider.GetLocalizedValue("CSV")
            });
            PossibleDelimiters.Add(new StringKeyValue
            {
                Key = "Tab",
                USValue = "Tab",
                CustomValue = LocalizationProvider.GetLocalizedValue("Tab")
            });

            DecimalSeparators.Add(new StringKeyValue
            {
                Key = ",",
                USValue = "Comma",
                CustomValue = LocalizationProvider.GetLocalizedValue("Comma")
            });
            DecimalSeparators.Add(new StringKeyValue
            {
                Key = ".",
                USValue = "Point",
                CustomValue = LocalizationProvider.GetLocalizedValue("Point")
            });
            

            // The default decimal separator follows the installed UI culture: comma when its
            // separator is ",", point otherwise. FullClassNameWithDll is the type's full name and
            // its assembly's simple name joined by a comma.
            settings = new MeasurementLoggerSettings
            {
                FileName = "Sample",
                Folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Thorlabs\Optical Parameter Monitor",
                FullClassNameWithDll = typeof(MeasurementLoggerSettings).ToString() + "," + typeof(MeasurementLoggerSettings).Assembly.GetName().Name,
                UniqueIdentifier = "None",
                ChosenDelimiter = PossibleDelimiters[0],
                DecimalSeparator = CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",") ? DecimalSeparators[0] : DecimalSeparators[1]
            };

            ActualMonitoringInfo = new MonitoringInfo();

            MonitoringChange monitoringChange = eventAggregator.GetEvent<MonitoringChange>();
            if (monitoringChange != null)
            {
                monitoringChange.Subscribe(MonitoringChangeMethod);
            }
            UpdateSettings updateSettings = eventAggregator.GetEvent<UpdateSettings>();
            if (updateSettings != null)
            {
                updateSettings.Subscribe(UpdateManagerSettings);
            }

            ChangeCSVFormatInfo csvInfo = eventAggregator.GetEvent<ChangeCSVFormatInfo>();
            if (csvInfo != null)
            {
                csvInfo.Subscribe(UpdateChangeCSVFormatInfo);
            }
            

            CloseApplication closeEvent = eventAggregator.GetEvent<CloseApplication>();
            if (closeEvent != null)
            {
                closeEvent.Subscribe(CloseEvent);
            }

            // This is published after the subscriptions above, so a reply raised on UpdateSettings
            // during this Publish already reaches UpdateManagerSettings. The payload is this
            // instance's own settings object.
            eventAggregator.GetEvent<UpdateSettingRequest>().Publish(settings);
            // A language change refreshes the separator labels and the log's time strings.
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.PropertyChanged += LocalizeDictionaryChanged;
        }
        #endregion Constructors

        /// <summary>
        /// Adopts a published MonitoringInfo; any other payload, including null, is ignored.
        /// StartLTM publishes this same event, so this instance also receives its own info back,
        /// and the setter then returns early.
        /// </summary>
        public void MonitoringChangeMethod(object monitoringChange)
        {
            if (monitoringChange != null && monitoringChange is MonitoringInfo)
            {
                ActualMonitoringInfo = monitoringChange as MonitoringInfo;
            }
        }

        /// <summary>
        /// Entry point for a start request. With no elements or an empty look-up table, a notice is
        /// shown and StopLTM publishes a stop. Otherwise StartLTM runs; if it fails, StopLTM is
        /// also called, and the notice appears only if the element list is empty.
        /// </summary>
        public void RequestToStartLoggingMethod(bool request)
        {
            if (ActualMonitoringInfo == null || ActualMonitoringInfo.MonitoringElements == null
                || ActualMonitoringInfo.MonitoringElements.Count == 0 || !IsInformationAvailable())
            {
                MessageBox.Show(Application.Current.MainWindow, LocalizationProvider.GetLocalizedValue("BeforeStartLogging")
                    , LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                StopLTM();
                return;
            }

            if (!StartLTM())
            {
                if (ActualMonitoringInfo.MonitoringElements.Count == 0)
                {
                    MessageBox.Show(Application.Current.MainWindow, LocalizationProvider.GetLocalizedValue("BeforeStartLogging")
                    , LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                StopLTM();
            }
        }


        /// <summary>
        /// Returns true only when InformationManager gives a non-empty look-up table; an exception
        /// also yields false. Only the empty-table case unblocks ActualMonitoringInfo, so that case
        /// needs ActualMonitoringInfo to be non-null.
        /// </summary>
        public bool IsInformationAvailable()
        {
            try
            {
                List<LookUpTableItem> lookUpTableItems =
                informationManager.GetLookUpTable();
                if (lookUpTableItems == null || lookUpTableItems.Count == 0)
                {
                    ActualMonitoringInfo.IsBlocked = false;
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Starts LTM.
        /// </summary>
        /// <returns>true for success, false for no information or an aborted start. In case of false, MonitoringInfo will be unblocked.</returns>
        public bool StartLTM()
        {
            // When ActualMonitoringInfo is null, nothing starts and true is returned. Otherwise
            // the info is blocked at once, and each early return below unblocks it again.
            if (ActualMonitoringInfo != null)
            {
                ActualMonitoringInfo.IsBlocked = true;
                List<LookUpTableItem> lookUpTableItems =
                informationManager.GetLookUpTable();
                if (lookUpTableItems == null || lookUpTableItems.Count == 0)
                {
                    ActualMonitoringInfo.IsBlocked = false;
                    return false;//no information in infomanager, instant stop of LTM
                }

                // The bindable properties are the source at start: they are written into settings,
                // and the settings are persisted before any file check, so a start cancelled later
                // has still saved them.
                SetLoggingParametersInInfoObject(settings, IntervalSeconds, UseWindowAveraging, SaveAllDataIntervall, StopCondition, StopLtMCapacity, StopLtMDays, StopLtMHours, StopLtMMinutes, StopLtMSeconds, SavingTimes);
                eventAggregator.GetEvent<SaveSettings>().Publish(settings);

                // The folder is created before the format checks, even if the start is cancelled
                // afterwards.
                if (!Directory.Exists(settings.Folder))
                {
                    Directory.CreateDirectory(settings.Folder);
                }

                // The single-file format only validates the file path. Other formats use the
                // subfolder Folder\FileName; if it already holds files whose names contain
                // FileName, the user is asked, and answering No cancels the start.
                if (Settings.ChosenFormat == (int)MonitoringFormat.SingleFile)
                {
                    if (ActualMonitoringInfo.MonitoringElements.Count == 0 ||
                        !FileValidator.IsFilePathValid(settings.Folder, settings.FileName, logger))
                    {
                        ActualMonitoringInfo.IsBlocked = false;
                        return false;
                    }
                }
                else
                {
                    string csvpath = settings.Folder + "\\" + settings.FileName;
                    if (Directory.Exists(csvpath))
                    {
                        DirectoryInfo d = new DirectoryInfo(csvpath);
                        FileInfo[] Files = d.GetFiles().Where(s => s.Name.Contains(settings.FileName)).ToArray();
                        if (Files != null && Files.Length > 0)
                        {
                            MessageBoxResult res = MessageBox.Show(Application.Current.MainWindow, LocalizationProvider.GetLocalizedValue("FolderContainsFiles"), LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                            if (res == MessageBoxResult.No)
                            {
                                ActualMonitoringInfo.IsBlocked = false;
                                return false;
                            }
                        }
                    }
                }
               
                // This removes elements of unknown devices and fills the header lines and
                // HeaderData. It has to run before the logger is built, because the logger
                // receives this same info object.
                List<string> deviceList = MeasurementLoggerHelper.UpdateActualMonitoringInfo(lookUpTableItems, ActualMonitoringInfo, informationManager, Settings);

                ActualMonitoringInfo.IsBlocked = true;
                IsBlocked = true;

                // Log is assigned before the thread starts because UpdateWorkerThread reads the
                // field.
                Log = new MeasurementLogger(informationManager, ActualMonitoringInfo, settings, eventAggregator, logger);
                log.DevicesUsed.AddRange(deviceList);

                // Subscribers, this instance included, receive the updated info. The start event
                // carries the info, the delimiter key, the decimal key, a flag that is true for
                // the single-file format, and the interval.
                eventAggregator.GetEvent<MonitoringChange>().Publish(ActualMonitoringInfo);
                bool isbinary = Settings.ChosenFormat == (int)MonitoringFormat.SingleFile;
                eventAggregator.GetEvent<StartDataLoggingEvent>().Publish(new Tuple<object, string, string, bool, double>(ActualMonitoringInfo, settings.ChosenDelimiter?.Key, settings.DecimalSeparator?.Key, isbinary, settings.IntervalSeconds));
                // Each start creates a new thread; a Thread is a foreground thread unless
                // IsBackground is set.
                Thread updateWorker = new Thread(new ThreadStart(UpdateWorkerThread));
                updateWorker.Start();
            }
            return true;
        }

        /// <summary>
        /// Runs the logger on the worker thread. An exception from StartLogging is only written to
        /// the log file; OnStopLogging follows in every case, and StopLTM is then handed to
        /// Common.FireActionOnUI with normal dispatcher priority.
        /// </summary>
        private void UpdateWorkerThread()
        {
            try
            {
                log.StartLogging();
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on StartLogging : " + ex.ToString());
            }
            log.OnStopLogging();
            Common.FireActionOnUI(() =>
            {
                StopLTM();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Does nothing when ActualMonitoringInfo is null. Otherwise it clears both block flags and
        /// publishes StopDataLoggingEvent with the info; it does not call into the logger itself.
        /// </summary>
        public void StopLTM()
        {
            if (ActualMonitoringInfo != null)
            {
                ActualMonitoringInfo.IsBlocked = false;
                IsBlocked = false;
                eventAggregator.GetEvent<StopDataLoggingEvent>().Publish(ActualMonitoringInfo);
            }
        }

        /// <summary>
        /// Accepts three payload shapes. An exact MeasurementLoggerSettings is applied, but a
        /// subclass fails the GetType test. A List&lt;object&gt; has its first exact-type entry
        /// applied. Wavelength-meter settings only enable SaveAllData support.
        /// </summary>
        public void UpdateManagerSettings(object settings)
        {
            if (settings.GetType() == typeof(MeasurementLoggerSettings))
            {
                MeasurementLoggerSettings monitoringLoggerSettings = settings as MeasurementLoggerSettings;
                ApplyNewSettings(monitoringLoggerSettings);
                return;
            }

            if (settings is List<object>)
            {
                var settingsList = settings as List<object>;
                foreach (var setting in settingsList)
                {
                    if (setting.GetType() == typeof(MeasurementLoggerSettings))
                    {
                        MeasurementLoggerSettings monitoringLoggerSettings = setting as MeasurementLoggerSettings;

                        // Support for saving all data is enabled when the settings come from a
                        // wavelength meter, before applying, so the saved flag is kept. It is never
                        // reset to false here.
                        if(monitoringLoggerSettings.FullClassNameWithDll.Contains("WavelengthMeter"))
                        {
                            SupportsSaveAllData = true;
                        }
                        ApplyNewSettings(monitoringLoggerSettings);
                        break;
                    }
                }
            }
            if (settings is WavelengthMeter.WavelengthMeterSettings)
            {
                SupportsSaveAllData = true;
            }
        }
        /// <summary>
        /// Copies the incoming values into Settings, filling a missing delimiter or decimal
        /// separator with a default, then mirrors them into the bindable properties.
        /// UseWindowAveraging and SaveAllDataIntervall are not copied into Settings here; they
        /// reach it later through StartLTM.
        /// </summary>
        public void ApplyNewSettings(MeasurementLoggerSettings MeasurementLoggerSettings)
        {
            Settings.FileName = MeasurementLoggerSettings.FileName;
            Settings.Folder = MeasurementLoggerSettings.Folder;
            Settings.IntervalSeconds = MeasurementLoggerSettings.IntervalSeconds;
            Settings.StopCondition = MeasurementLoggerSettings.StopCondition;
            Settings.StopLtMCapacity = MeasurementLoggerSettings.StopLtMCapacity;
            Settings.StopLtMDays = MeasurementLoggerSettings.StopLtMDays;

            Settings.StopLtMHours = MeasurementLoggerSettings.StopLtMHours;
            Settings.StopLtMMinutes = MeasurementLoggerSettings.StopLtMMinutes;
            Settings.StopLtMSeconds = MeasurementLoggerSettings.StopLtMSeconds;
            Settings.SavingTimes = MeasurementLoggerSettings.SavingTimes;
            Settings.ChosenDelimiter = MeasurementLoggerSettings.ChosenDelimiter;
            // A null choice or an empty key falls back to CSV.
            if (Settings.ChosenDelimiter == null || string.IsNullOrEmpty(Settings.ChosenDelimiter.Key))
            {
                Settings.ChosenDelimiter = PossibleDelimiters[0];
            }
            Settings.DecimalSeparator = MeasurementLoggerSettings.DecimalSeparator;
            // For a missing separator, CSV uses the installed UI culture as the constructor does,
            // and Tab always uses comma.
            if (Settings.DecimalSeparator == null || string.IsNullOrEmpty(Settings.DecimalSeparator.Key))
            {
                if (Settings.ChosenDelimiter.Key.Equals("CSV"))
                {
                    Settings.DecimalSeparator = CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",") ? DecimalSeparators[0] : DecimalSeparators[1];
                }
                else
                {
                    Settings.DecimalSeparator = DecimalSeparators[0];
                }
            }
            Settings.ChosenFormat = MeasurementLoggerSettings.ChosenFormat;
            IntervalSeconds = MeasurementLoggerSettings.IntervalSeconds;
            UseWindowAveraging = MeasurementLoggerSettings.UseWindowAveraging;
            StopCondition = MeasurementLoggerSettings.StopCondition;
            // This write is dropped while SupportsSaveAllData is false.
            SaveAllDataIntervall = MeasurementLoggerSettings.SaveAllDataIntervall;
            StopLtMCapacity = MeasurementLoggerSettings.StopLtMCapacity;
            StopLtMDays = MeasurementLoggerSettings.StopLtMDays;
            StopLtMHours = MeasurementLoggerSettings.StopLtMHours;
            StopLtMMinutes = MeasurementLoggerSettings.StopLtMMinutes;
            StopLtMSeconds = MeasurementLoggerSettings.StopLtMSeconds;
            SavingTimes = MeasurementLoggerSettings.SavingTimes;
            // When every numeric value arrives as zero, defaults replace them: 1 s interval,
            // AlwaysRunning, capacity 100, 0 days, 0 hours, 0 minutes and 10 seconds, and
            // SavingTimes 10. The fields compared here hold the values the properties just
            // received.
            if (IntervalSeconds == 0 && StopLtMCapacity == 0 && StopLtMDays == 0 &&
                StopLtMHours == 0 && stopLtmMinutes == 0 && stopLtmSeconds == 0 && savingTimes == 0)
            {
                Settings.IntervalSeconds = 1;
                Settings.StopCondition = LtmStopCondition.AlwaysRunning;
                Settings.SaveAllDataIntervall = false;
                Settings.StopLtMCapacity = 100;
                Settings.StopLtMDays = 0;
                Settings.StopLtMHours = 0;
                Settings.StopLtMMinutes = 0;
                Settings.StopLtMSeconds = 10;
                Settings.SavingTimes = 10;

                IntervalSeconds = Settings.IntervalSeconds;
                UseWindowAveraging = Settings.UseWindowAveraging;
                StopCondition = Settings.StopCondition;
                SaveAllDataIntervall = Settings.SaveAllDataIntervall;
                StopLtMCapacity = Settings.StopLtMCapacity;
                StopLtMDays = Settings.StopLtMDays;
                StopLtMHours = Settings.StopLtMHours;
                StopLtMMinutes = Settings.StopLtMMinutes;
                StopLtMSeconds = Settings.StopLtMSeconds;
                SavingTimes = Settings.SavingTimes;
            }
        }

        /// <summary>
        /// Publishes the current delimiter and decimal keys, then persists the settings. This
        /// instance is also subscribed to ChangeCSVFormatInfo, so UpdateChangeCSVFormatInfo runs
        /// here as well and publishes SaveSettings a second time.
        /// </summary>
        public void SendNewCSVFormat()
        {
            eventAggregator.GetEvent<ChangeCSVFormatInfo>().Publish(new Tuple<string, string>(Settings.ChosenDelimiter.Key, Settings.DecimalSeparator.Key));
            eventAggregator.GetEvent<SaveSettings>().Publish(settings);
        }

        /// <summary>
        /// Only clears the info's block flag; no stop event is published and IsBlocked keeps its
        /// value.
        /// </summary>
        public void CloseEvent()
        {
            if (ActualMonitoringInfo != null)
            {
                ActualMonitoringInfo.IsBlocked = false;
            }
        }

        /// <summary>
        /// Writes the given run parameters into settingsInfo. Folder, file name, delimiter,
        /// separator and format are left as they are.
        /// </summary>
        private void SetLoggingParametersInInfoObject(MeasurementLoggerSettings settingsInfo, double intervalSeconds, bool windowAveraging, bool saveAllDataIntervall, LtmStopCondition stopCondition, double capacity, int days, int hours, int minutes, int seconds, int savingTimes)
        {
            settingsInfo.IntervalSeconds = intervalSeconds;
            settingsInfo.UseWindowAveraging = windowAveraging;
            settingsInfo.SaveAllDataIntervall = saveAllDataIntervall;
            settingsInfo.StopCondition = stopCondition;
            settingsInfo.StopLtMCapacity = capacity;
            settingsInfo.StopLtMDays = days;
            settingsInfo.StopLtMHours = hours;
            settingsInfo.StopLtMMinutes = minutes;
            settingsInfo.StopLtMSeconds = seconds;
            settingsInfo.SavingTimes = savingTimes;
        }

        /// <summary>
        /// Each key is matched exactly against the choices. A key that is empty or matches nothing
        /// leaves the current choice unchanged; only a null choice falls back, the delimiter to CSV
        /// and the separator as in ApplyNewSettings. The settings are persisted afterwards.
        /// </summary>
        private void UpdateChangeCSVFormatInfo(Tuple<string, string> csvInfo)
        {
            if (settings != null)
            {
                foreach (var item in PossibleDelimiters)
                {
                    if (!string.IsNullOrEmpty(csvInfo.Item1) && csvInfo.Item1.Equals(item.Key))
                    {
                        settings.ChosenDelimiter = item;
                        break;
                    }
                }

                if (settings.ChosenDelimiter == null)
                {
                    settings.ChosenDelimiter = PossibleDelimiters[0];
                }

                foreach (var item in DecimalSeparators)
                {
                    if (!string.IsNullOrEmpty(csvInfo.Item2) && csvInfo.Item2.Equals(item.Key))
                    {
                        settings.DecimalSeparator = item;
                        break;
                    }
                }

                if (settings.DecimalSeparator == null)
                {
                    if (settings.ChosenDelimiter.Key.Equals("CSV"))
                    {
                        settings.DecimalSeparator = CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",") ? DecimalSeparators[0] : DecimalSeparators[1];
                    }
                    else
                    {
                        settings.DecimalSeparator = DecimalSeparators[0];
                    }
                }
                eventAggregator.GetEvent<SaveSettings>().Publish(settings);
            }
        }

        /// <summary>
        /// Refreshes the localized names of the decimal separators only; the delimiter labels keep
        /// their text. When a log exists, its start and stop times are reformatted through
        /// DateTimeParser.
        /// </summary>
        private void LocalizeDictionaryChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            foreach (var item in DecimalSeparators)
            {
                item.CustomValue = LocalizationProvider.GetLocalizedValue(item.USValue);
            }
            if (log != null)
            {
                log.StartTimeString = DateTimeParser.ToString(log.StartTime);
                log.StopTimeString = DateTimeParser.ToString(log.StopTime);
            }
        }
    }
}
