/*
 * A view model for a power meter's pass/fail view. It keeps lower and upper limits and recording
 * settings, and stores them per source identifier in one shared PassFailSettings object that is
 * exchanged through event-aggregator events. When a DeviceChange event arrives, it detaches from
 * the old PMDevice and saves that device's values. It then attaches to the new device, loads its
 * values, rebuilds the unit lists and pushes the limits into the device's PassFailCalculator, in
 * that order. A 125 ms DispatcherTimer polls the device and refreshes the reading, the live
 * pass/fail state, an indicator position and the recording statistics. While no recording runs, it
 * also rebuilds units and limits whenever the sensor's unit changes.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;
using WPFLocalizeExtension.Engine;
namespace Thorlabs.PMGUI.PassFail.ViewModels
{
    /// <summary>
    /// View-model state is written from two directions: UI bindings set the limit and recording
    /// properties, while DeviceChangeMethod, ApplyNewSettings and the timer tick overwrite them
    /// from the device or from stored settings.
    /// </summary>
    public class PassFailManager : BaseMainViewManager
    {
        #region Properties

        #region Acquisition Settings

        /// <summary>
        /// Key into AcquisitionModes (0 or 1). Unlike most setters here, it raises a notification
        /// even when the value is unchanged.
        /// </summary>
        private int selectedAcquisitionMode = 0;
        public int SelectedAcquisitionMode
        {
            get { return selectedAcquisitionMode; }
            set
            {
                selectedAcquisitionMode = value;
                RaisePropertyChanged("SelectedAcquisitionMode");
            }
        }

        /// <summary>
        /// Copied into settings.Folder only when SavePassFailAndAquisitionSettings runs.
        /// ApplyNewSettings and LoadPassFailAndAquisitionSettings overwrite it from stored
        /// settings.
        /// </summary>
        private string folder = null;
        public string Folder
        {
            get { return folder; }
            set
            {
                if (folder == value)
                    return;
                folder = value;
                RaisePropertyChanged("Folder");
            }
        }

        private string fileName = null;
        public string FileName
        {
            get { return fileName; }
            set
            {
                if (fileName == value)
                    return;
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Keys 0 and 1 are the values SelectedAcquisitionMode takes. The labels are looked up
        /// through the localization provider once, when the instance is created.
        /// </summary>
        public List<KeyString> AcquisitionModes { get; set; } = new List<KeyString>
        {
            new KeyString
            {
                Key = 0,
                Value = SharedResources.LocalizationProvider.GetLocalizedValue("TimeWithUnit")
            },
            new KeyString
            {
                Key = 1,
                Value = SharedResources.LocalizationProvider.GetLocalizedValue("Samples")
            }
        };

        /// <summary>
        /// Values at or below zero are stored as 1, so setting 0 or -5 leaves 1. A notification is
        /// raised on every set, even when the value did not change.
        /// </summary>
        private int maxRecordSeconds = 10;
        public int MaxRecordSeconds
        { 
            get { return maxRecordSeconds; } 
            set 
            { 
                maxRecordSeconds = value;
                if (maxRecordSeconds <= 0) { maxRecordSeconds = 1; }
                RaisePropertyChanged("MaxRecordSeconds"); 
            } 
        }

        /// <summary>
        /// Stored as given; setting an equal value raises no notification.
        /// </summary>
        private int maxRecordSamples = 100;
        public int MaxRecordSamples
        {
            get { return maxRecordSamples; }
            set
            {
                if (maxRecordSamples == value)
                    return;
                maxRecordSamples = value;
                RaisePropertyChanged("MaxRecordSamples");
            }
        }
        #endregion

        #region Limit Settings
        /// <summary>
        /// Read directly by the timer tick for the live pass/fail decision. It is copied to the
        /// device's PassFailCalculator only in DisplayPassFailSettings.
        /// </summary>
        private bool useLowerBoundLimit = false;
        public bool UseLowerBoundLimit
        {
            get { return useLowerBoundLimit; }
            set
            {
                if (useLowerBoundLimit == value)
                    return;
                useLowerBoundLimit = value;
                RaisePropertyChanged("UseLowerBoundLimit");
            }
        }

        /// <summary>
        /// Expressed in the prefix chosen by SelectedLimitMinUnit. DisplayPassFailSettings hands
        /// it, together with that unit key, to ResetMeasurement. Live checks then compare against
        /// the calculator's LimitMinBaseUnit rather than against this field.
        /// </summary>
        private double lowerBoundValue = 0.0;
        public double LowerBoundValue
        {
            get { return lowerBoundValue; }
            set
            {
                if (lowerBoundValue == value)
                    return;
                lowerBoundValue = value;
                RaisePropertyChanged("LowerBoundValue");
            }
        }

        /// <summary>
        /// Key of a MathRanges.PrefixCollection member; DisplayPassFailSettings casts it to that
        /// enum to look up a prefix abbreviation. LoadLimitUnits replaces -1 with 3, and sets it to
        /// 0 when the sensor reports dBm.
        /// </summary>
        private int selectedLimitMinUnit = 3;
        public int SelectedLimitMinUnit
        {
            get { return selectedLimitMinUnit; }
            set
            {
                if (selectedLimitMinUnit == value)
                    return;
                selectedLimitMinUnit = value;
                RaisePropertyChanged("SelectedLimitMinUnit");
            }
        }


        /// <summary>
        /// Upper-limit counterpart of UseLowerBoundLimit; the tick reads it directly and
        /// DisplayPassFailSettings copies it to the calculator.
        /// </summary>
        private bool useUpperBoundLimit = false;
        public bool UseUpperBoundLimit
        {
            get { return useUpperBoundLimit; }
            set
            {
                if (useUpperBoundLimit == value)
                    return;
                useUpperBoundLimit = value;
                RaisePropertyChanged("UseUpperBoundLimit");
            }
        }

        /// <summary>
        /// Expressed in the prefix chosen by SelectedLimitMaxUnit, and passed with that key to
        /// ResetMeasurement.
        /// </summary>
        private double upperBoundValue = 1000.0;
        public double UpperBoundValue
        {
            get { return upperBoundValue; }
            set
            {
                if (upperBoundValue == value)
                    return;
                upperBoundValue = value;
                RaisePropertyChanged("UpperBoundValue");
            }
        }

        /// <summary>
        /// Same key rules as SelectedLimitMinUnit: -1 becomes 3, dBm forces 0, and the value is
        /// cast to PrefixCollection for the abbreviation lookup.
        /// </summary>
        private int selectedLimitMaxUnit = 3;
        public int SelectedLimitMaxUnit
        {
            get { return selectedLimitMaxUnit; }
            set
            {
                if (selectedLimitMaxUnit == value)
                    return;
                selectedLimitMaxUnit = value;
                RaisePropertyChanged("SelectedLimitMaxUnit");
            }
        }

        /// <summary>
        /// LoadLimitUnits rebuilds this collection in place with Clear and Add, so bound views
        /// receive collection-change notifications on the same instance. The setter is only used
        /// when the whole collection is replaced.
        /// </summary>
        private ObservableCollection<KeyString> limitMinUnits = new ObservableCollection<KeyString>();
        public ObservableCollection<KeyString> LimitMinUnits
        {
            get
            {
                return limitMinUnits;
            }
            set
            {
                if (limitMinUnits == value)
                    return;
                limitMinUnits = value;
                RaisePropertyChanged("LimitMinUnits");
            }
        }

        /// <summary>
        /// Filled with the same entries as LimitMinUnits, as separate objects, so both selectors
        /// list identical choices.
        /// </summary>
        private ObservableCollection<KeyString> limitMaxUnits = new ObservableCollection<KeyString>();
        public ObservableCollection<KeyString> LimitMaxUnits
        {
            get
            {
                return limitMaxUnits;
            }
            set
            {
                if (limitMaxUnits == value)
                    return;
                limitMaxUnits = value;
                RaisePropertyChanged("LimitMaxUnits");
            }
        }

        #endregion

        #region Measurements
        /// <summary>
        /// Text produced by the shared formatter from the calculator's MinMeasValue, written in
        /// UpdateMeasurementBindings during and at the end of a recording.
        /// </summary>
        private string measurementMinValue = "0.0";
        public string MeasurementMinValue
        {
            get { return measurementMinValue; }
            set
            {
                measurementMinValue = value;
                this.RaisePropertyChanged("MeasurementMinValue");
            }
        }

        /// <summary>
        /// Shows "µW" until the first recording update replaces it with the unit the formatter
        /// chose for the minimum value.
        /// </summary>
        private string measurementMinUnit = "µW";
        public string MeasurementMinUnit
        {
            get { return measurementMinUnit; }
            set
            {
                measurementMinUnit = value;
                this.RaisePropertyChanged("MeasurementMinUnit");
            }
        }

        /// <summary>
        /// Set by DisplayPassFailSettings to "----" when the lower limit is off, or to the G5 text
        /// of LowerBoundValue. The setter also notifies MeasurementLimitMinCombined because that
        /// getter reads this value.
        /// </summary>
        private string measurementLimitMin = "0";
        public string MeasurementLimitMin
        {
            get { return measurementLimitMin; }
            set
            {
                measurementLimitMin = value;
                this.RaisePropertyChanged("MeasurementLimitMin");
                this.RaisePropertyChanged("MeasurementLimitMinCombined");
            }
        }

        /// <summary>
        /// The unit text goes with MeasurementLimitMin, and also notifies the combined property
        /// that concatenates both.
        /// </summary>
        private string measurementLimitMinUnit = "µW";
        public string MeasurementLimitMinUnit
        {
            get { return measurementLimitMinUnit; }
            set
            {
                measurementLimitMinUnit = value;
                this.RaisePropertyChanged("MeasurementLimitMinUnit");
                this.RaisePropertyChanged("MeasurementLimitMinCombined");
            }
        }

        /// <summary>
        /// Computed on every read. With the lower limit on, "12.5" and "µW" give "12.5 µW"; with it
        /// off the result is "---", whatever MeasurementLimitMin holds.
        /// </summary>
        public string MeasurementLimitMinCombined 
        { 
            get
            {
                if (UseLowerBoundLimit)
                    return MeasurementLimitMin + " " + MeasurementLimitMinUnit;
                else
                    return "---";
            }
        }

        /// <summary>
        /// Text of the calculator's MaxMeasValue, formatted the same way as MeasurementMinValue.
        /// </summary>
        private string measurementMaxValue = "0.0";
        public string MeasurementMaxValue
        {
            get { return measurementMaxValue; }
            set
            {
                measurementMaxValue = value;
                this.RaisePropertyChanged("MeasurementMaxValue");
            }
        }

        /// <summary>
        /// Unit chosen by the formatter for the maximum value. It can differ from
        /// MeasurementMinUnit when the two values fall in different ranges.
        /// </summary>
        private string measurementMaxUnit = "µW";
        public string MeasurementMaxUnit
        {
            get { return measurementMaxUnit; }
            set
            {
                measurementMaxUnit = value;
                this.RaisePropertyChanged("MeasurementMaxUnit");
            }
        }

        /// <summary>
        /// Written from two places. With live view on, the tick writes PassFailResults.Passed or
        /// Failed. During recording, UpdateMeasurementBindings writes the calculator's result. Both
        /// casts produce an int for binding.
        /// </summary>
        private int passFailResult = 1;
        public int PassFailResult
        {
            get { return passFailResult; }
            set { 
                passFailResult = value;
                this.RaisePropertyChanged("PassFailResult");
            }
        }

        /// <summary>
        /// Only UpdateMeasurementBindings updates this, so it changes only while recording or when
        /// a recording finishes.
        /// </summary>
        private int passFailResultMin = 1;
        public int PassFailResultMin
        {
            get { return passFailResultMin; }
            set
            {
                passFailResultMin = value;
                this.RaisePropertyChanged("PassFailResultMin");
            }
        }

        /// <summary>
        /// Updated alongside PassFailResultMin from the calculator's PassFailResultMax.
        /// </summary>
        private int passFailResultMax = 1;
        public int PassFailResultMax
        {
            get { return passFailResultMax; }
            set
            {
                passFailResultMax = value;
                this.RaisePropertyChanged("PassFailResultMax");
            }
        }

        /// <summary>
        /// Mirror of MeasurementLimitMin for the upper limit: "----" when off, otherwise the G5
        /// text of UpperBoundValue.
        /// </summary>
        private string measurementLimitMax = "0";
        public string MeasurementLimitMax
        {
            get { return measurementLimitMax; }
            set
            {
                measurementLimitMax = value;
                this.RaisePropertyChanged("MeasurementLimitMax");
                this.RaisePropertyChanged("MeasurementLimitMaxCombined");
            }
        }

        /// <summary>
        /// Also notifies MeasurementLimitMaxCombined, whose getter depends on this text.
        /// </summary>
        private string measurementLimitMaxUnit = "µW";
        public string MeasurementLimitMaxUnit
        {
            get { return measurementLimitMaxUnit; }
            set
            {
                measurementLimitMaxUnit = value;
                this.RaisePropertyChanged("MeasurementLimitMaxUnit");
                this.RaisePropertyChanged("MeasurementLimitMaxCombined");
            }
        }

        /// <summary>
        /// Returns "---" when the upper limit is off; otherwise it joins the limit text and unit
        /// with one space.
        /// </summary>
        public string MeasurementLimitMaxCombined
        {
            get
            {
                if (UseUpperBoundLimit)
                    return MeasurementLimitMax + " " + MeasurementLimitMaxUnit;
                else
                    return "---";
            }
        }
        #endregion

        #region Current Measurement
        /// <summary>
        /// Replaced on a tick only when CalculateMeasurementUnit returns true. Otherwise the
        /// previous reading text stays on screen.
        /// </summary>
        private string measurement = String.Empty;
        public string Measurement
        {
            get { return measurement; }
            set
            {
                measurement = value;
                this.RaisePropertyChanged("Measurement");
            }
        }

        /// <summary>
        /// The equality guard keeps the 125 ms tick from raising a notification when the localized
        /// name has not changed.
        /// </summary>
        private string measurementName = String.Empty;
        public string MeasurementName
        {
            get { return measurementName; }
            set
            {
                if (measurementName == value)
                    return;
                measurementName = value;
                this.RaisePropertyChanged("MeasurementName");
            }
        }

        private string unit = "W";
        public string Unit
        {
            get { return unit; }
            set
            {
                if (unit == value)
                    return;
                unit = value;
                this.RaisePropertyChanged("Unit");
            }
        }

        /// <summary>
        /// Either a whole-number wavelength with its unit, or the responsivity text from the shared
        /// helper, as chosen by ComputeWavelengthOrResponsivityForView.
        /// </summary>
        private string wavelengthOrRespValue = String.Empty;
        public string WavelengthOrRespValue
        {
            get { return wavelengthOrRespValue; }
            set
            {
                if (wavelengthOrRespValue == value)
                    return;
                wavelengthOrRespValue = value;
                this.RaisePropertyChanged("WavelengthOrRespValue");
            }
        }

        /// <summary>
        /// The literal default is replaced in DeviceChangeMethod by a localized "Responsivity" or
        /// "Wavelength" label followed by a colon.
        /// </summary>
        private string wavelengthOrRespTitle = "Wavelength:";
        public string WavelengthOrRespTitle
        {
            get { return wavelengthOrRespTitle; }
            set
            {
                if (wavelengthOrRespTitle == value)
                    return;
                wavelengthOrRespTitle = value;
                this.RaisePropertyChanged("WavelengthOrRespTitle");
            }
        }

        #endregion

        /// <summary>
        /// The calculator's MeasurementCount as text, refreshed only through
        /// UpdateMeasurementBindings.
        /// </summary>
        private string sampleCount = "0";
        public string SampleCount
        {
            get { return sampleCount; }
            set 
            {
                sampleCount = value;
                this.RaisePropertyChanged("SampleCount"); 
            }
        }

        /// <summary>
        /// Seconds with two decimals, for example 3.456 s gives "3.46". It keeps its last value
        /// while the device's RecordElapsedTime is zero.
        /// </summary>
        private string measurementTime = "0";
        public string MeasurementTime
        {
            get
            {
                return measurementTime;
            }
            set
            {
                measurementTime = value;
                this.RaisePropertyChanged("MeasurementTime");
            }
        }

        /// <summary>
        /// When true, the tick decides pass or fail from each raw reading. When false,
        /// PassFailResult changes only through recording updates.
        /// </summary>
        private bool isPassFailLiveView = true;
        public bool IsPassFailLiveView
        {
            get
            {
                return isPassFailLiveView;
            }
            set
            {
                isPassFailLiveView = value;
                this.RaisePropertyChanged("IsPassFailLiveView");
            }
        }

        /// <summary>
        /// Recomputed only on ticks where the device is not recording. There it becomes true
        /// exactly when live view is off; during a recording it keeps its last value.
        /// </summary>
        private bool isNotLiveAndRecording = false;
        public bool IsNotLiveAndRecording
        {
            get { return isNotLiveAndRecording; }
            set
            {
                isNotLiveAndRecording = value;
                this.RaisePropertyChanged("IsNotLiveAndRecording");
            }
        }

        /// <summary>
        /// Position of the reading between the two limits as a percentage, clamped to the range -2
        /// to 105. It stays at 20 until the first live tick, and is 0 when either limit is off.
        /// </summary>
        private double limitIndicatorValue = 20.0;
        public double LimitIndicatorValue
        {
            get { return limitIndicatorValue; }
            set
            {
                limitIndicatorValue = value;
                this.RaisePropertyChanged("LimitIndicatorValue");
            }
        }

        #endregion Properties
        /// <summary>
        /// Used here only to write exception text from settings updates and device changes to the
        /// log file.
        /// </summary>
        private IMessenger logger;

        private IEventAggregator eventAggregator;
        /// <summary>
        /// Read only in DeviceChangeMethod to decide whether the timer starts after a switch.
        /// Setting it does not start or stop the timer.
        /// </summary>
        public bool IsViewSelected { get; set; }

        /// <summary>
        /// One object for all devices. FoundDevices holds one PassFailDeviceSettings per SourceID.
        /// The instance is never replaced; ApplyNewSettings refills its list, and the whole object
        /// is published when settings are requested or saved.
        /// </summary>
        private PassFailSettings settings;

        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread, so the tick can set bound
        /// properties directly.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Settings entries are matched to this by SourceID. This class only initializes it to an
        /// empty string, so another part of the program must set it before loads and saves find the
        /// right entry.
        /// </summary>
        public string Sourceidentifier { get; set; } = "";
        /// <summary>
        /// Subscribes to device, colour and settings events before publishing UpdateSettingRequest,
        /// so any UpdateSettings published in reply is already routed to UpdatePassFailSettings.
        /// The timer is created here but not started.
        /// </summary>
        public PassFailManager(IEventAggregator eventAggregator, IMessenger logger) : base(eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            settings = new PassFailSettings();
            // Yields the type's full name, a comma and the simple assembly name, identifying the
            // settings class by type and assembly.
            settings.FullClassNameWithDll = typeof(PassFailSettings).ToString() + "," + typeof(PassFailSettings).Assembly.GetName().Name;
            settings.UniqueIdentifier = "None";
            var deviceChange = eventAggregator.GetEvent<DeviceChange>();
            // Each event is null-checked before subscribing, so a missing event just leaves that
            // handler unattached.
            if (deviceChange != null)
            {
                deviceChange.Subscribe(this.DeviceChangeMethod);
            }
            var customNameChanged = eventAggregator.GetEvent<DeviceCustomNameColorChanged>();
            if (customNameChanged != null)
            {
                customNameChanged.Subscribe(DeviceCustomNameColorChangeMethod);
            }
            var updateSettings = eventAggregator.GetEvent<UpdateSettings>();
            if (updateSettings != null)
            {
                updateSettings.Subscribe(UpdatePassFailSettings);
            }

            this.timer = new DispatcherTimer();
            this.timer.Tick += new EventHandler(DispatcherTimerTick);
            // 125 ms gives eight ticks per second.
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, 125);

            // Publishes the settings object, whose FoundDevices is still empty at this point.
            eventAggregator.GetEvent<UpdateSettingRequest>().Publish(settings);
            LocalizeDictionary.Instance.PropertyChanged += new PropertyChangedEventHandler(InstancePropertyChanged);
        }

        /// <summary>
        /// Copies the first stored entry whose SourceID equals Sourceidentifier into the
        /// properties. It does nothing unless the source is a PMDevice, and with no matching entry
        /// the current values stay. MaxRecordSeconds goes through its setter, so a stored 0 loads
        /// as 1.
        /// </summary>
        public void LoadPassFailAndAquisitionSettings()
        {
            if (this.Source is Powermeter.PMDevice)
            {
                if (settings != null)
                {
                    this.Folder = settings.Folder;
                    // The break means only the first matching entry counts; later duplicates with
                    // the same SourceID are ignored.
                    foreach (PassFailDeviceSettings setting in settings.FoundDevices)
                    {
                        if (setting.SourceID.Equals(this.Sourceidentifier))
                        {
                            this.UseLowerBoundLimit = setting.UseLowerBoundLimit;
                            this.LowerBoundValue = setting.LowerBoundValue;
                            this.SelectedLimitMinUnit = setting.SelectedLimitMinUnit;
                            this.UseUpperBoundLimit = setting.UseUpperBoundLimit;
                            this.UpperBoundValue = setting.UpperBoundValue;
                            this.SelectedLimitMaxUnit = setting.SelectedLimitMaxUnit;
                            this.MaxRecordSamples = setting.MaxRecordSamples;
                            this.MaxRecordSeconds = setting.MaxRecordSeconds;
                            this.SelectedAcquisitionMode = setting.SelectedAcquisitionMode;
                            this.FileName = setting.FileName;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts either a PassFailSettings or a List&lt;object&gt; and applies the first
        /// PassFailSettings found. The check uses GetType equality, so derived types are not
        /// matched. Any exception is logged rather than thrown; a null argument fails at GetType
        /// and only produces a log entry.
        /// </summary>
        public void UpdatePassFailSettings(object settings)
        {
            try
            {
                if (settings.GetType() == typeof(PassFailSettings))
                {
                    PassFailSettings powerMeterSettings = settings as PassFailSettings;
                    ApplyNewSettings(powerMeterSettings);
                }
                else if (settings is List<object>)
                {
                    foreach (object set in settings as List<object>)
                    {
                        if (set.GetType() == typeof(PassFailSettings))
                        {
                            PassFailSettings powerMeterSettings = set as PassFailSettings;
                            ApplyNewSettings(powerMeterSettings);
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                this.logger.SaveOnLogfile("Error on pass fail update settings : " + exc.Message);
            }
        }

        /// <summary>
        /// Refills the shared settings list with the incoming entries instead of replacing the
        /// object, then loads the matching entry into the properties. Unlike
        /// LoadPassFailAndAquisitionSettings it only requires a non-null Source, not a PMDevice,
        /// and it always updates Folder.
        /// </summary>
        public void ApplyNewSettings(PassFailSettings passfailSettings)
        {
            this.settings.FoundDevices.Clear();
            this.settings.Folder = passfailSettings.Folder;
            this.Folder = passfailSettings.Folder;
            // AddRange copies the entry references, so the shared list and the incoming object now
            // hold the same PassFailDeviceSettings instances.
            this.settings.FoundDevices.AddRange(passfailSettings.FoundDevices);

            if (this.Source != null)
            {
                foreach (PassFailDeviceSettings setting in this.settings.FoundDevices)
                {
                    if (setting.SourceID.Equals(this.Sourceidentifier))
                    {
                        this.UseLowerBoundLimit = setting.UseLowerBoundLimit;
                        this.LowerBoundValue = setting.LowerBoundValue;
                        this.SelectedLimitMinUnit = setting.SelectedLimitMinUnit;
                        this.UseUpperBoundLimit = setting.UseUpperBoundLimit;
                        this.UpperBoundValue = setting.UpperBoundValue;
                        this.SelectedLimitMaxUnit = setting.SelectedLimitMaxUnit;
                        this.MaxRecordSamples = setting.MaxRecordSamples;
                        this.MaxRecordSeconds = setting.MaxRecordSeconds;
                        this.SelectedAcquisitionMode = setting.SelectedAcquisitionMode;
                        this.FileName = setting.FileName;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds or creates the entry for Sourceidentifier, copies every property into it and
        /// publishes the whole shared object through SaveSettings. It runs before a device switch
        /// and after each unit rebuild in the tick. It only requires the source to be an
        /// IBaseDevice.
        /// </summary>
        public void SavePassFailAndAquisitionSettings()
        {
            if (this.Source is IBaseDevice)
            {
                if (this.settings != null)
                {
                    PassFailDeviceSettings settingToChange = null;
                    foreach (PassFailDeviceSettings setting in this.settings.FoundDevices)
                    {
                        if (setting.SourceID.Equals(this.Sourceidentifier))
                        {
                            settingToChange = setting;
                            break;
                        }
                    }
                    // A missing entry is created and added, so a later save for the same
                    // identifier updates this entry instead of adding another.
                    if (settingToChange == null)
                    {
                        settingToChange = new PassFailDeviceSettings();
                        settingToChange.SourceID = this.Sourceidentifier;
                        this.settings.FoundDevices.Add(settingToChange);
                    }
                    this.settings.Folder = this.Folder;
                    settingToChange.UseLowerBoundLimit = this.UseLowerBoundLimit;
                    settingToChange.LowerBoundValue = this.LowerBoundValue;
                    settingToChange.SelectedLimitMinUnit = this.SelectedLimitMinUnit;
                    settingToChange.UseUpperBoundLimit = this.UseUpperBoundLimit;
                    settingToChange.UpperBoundValue = this.UpperBoundValue;
                    settingToChange.SelectedLimitMaxUnit = this.SelectedLimitMaxUnit;
                    settingToChange.MaxRecordSamples = this.MaxRecordSamples;
                    settingToChange.MaxRecordSeconds = this.MaxRecordSeconds;
                    settingToChange.SelectedAcquisitionMode = this.SelectedAcquisitionMode;
                    settingToChange.FileName = this.FileName;

                    // The published object holds entries for every device, not only the current
                    // one.
                    this.eventAggregator.GetEvent<SaveSettings>().Publish(settings);
                }
            }
        }
        /// <summary>
        /// Pushes the enable flags and limits into the current PMDevice's PassFailCalculator and
        /// builds the limit and unit texts. It returns early without a sensor, leaving the earlier
        /// texts in place.
        /// </summary>
        public void DisplayPassFailSettings()
        {
            if (this.Source != null) 
            {
                if (this.Source is Powermeter.PMDevice)
                {
                    Powermeter.PMDevice pm = this.Source as Powermeter.PMDevice;
                    if (pm.Sensor == null)
                        return;
                    pm.PassFailCalculator.UseLowerBoundLimit = this.UseLowerBoundLimit;
                    pm.PassFailCalculator.UseUpperBoundLimit = this.UseUpperBoundLimit;

                    double rangevalue;
                    if (UseLowerBoundLimit)
                    {
                        rangevalue = LowerBoundValue;
                        // G5 with the invariant culture keeps five significant digits and always
                        // uses a dot: 1234.5678 becomes "1234.6" and 1000 becomes "1000".
                        MeasurementLimitMin = rangevalue.ToString("G5", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        MeasurementLimitMin = "----";
                    }

                    if (UseUpperBoundLimit)
                    {
                        rangevalue = UpperBoundValue;
                        MeasurementLimitMax = rangevalue.ToString("G5", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        MeasurementLimitMax = "----";
                    }

                    // In dBm the selected prefix keys are ignored: key 3 is passed for both
                    // limits, and the unit text is the bare sensor unit.
                    if (pm.Sensor.MeasurementUnit == "dBm")
                    {
                        pm.PassFailCalculator.ResetMeasurement(3, 3, LowerBoundValue, UpperBoundValue);
                        MeasurementLimitMinUnit = pm.Sensor?.MeasurementUnit;
                        MeasurementLimitMaxUnit = pm.Sensor?.MeasurementUnit;
                    }
                    else
                    {
                        // Otherwise the selected keys go to the calculator, and each unit text is
                        // the prefix abbreviation plus the sensor unit. If a key has no
                        // abbreviation, that unit text keeps its previous value.
                        pm.PassFailCalculator.ResetMeasurement(this.SelectedLimitMinUnit, this.SelectedLimitMaxUnit, LowerBoundValue, UpperBoundValue);

                        string abbreviation = "";
                        if (MathRanges.PrefixesAbbreviations.TryGetValue((MathRanges.PrefixCollection)this.SelectedLimitMinUnit, out abbreviation))
                        {
                            MeasurementLimitMinUnit = abbreviation + pm.Sensor?.MeasurementUnit;
                        }
                        if (MathRanges.PrefixesAbbreviations.TryGetValue((MathRanges.PrefixCollection)this.SelectedLimitMaxUnit, out abbreviation))
                        {
                            MeasurementLimitMaxUnit = abbreviation + pm.Sensor?.MeasurementUnit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the periodic tick. Nothing in this class stops it except StopTimer, which
        /// DeviceChangeMethod calls on every switch.
        /// </summary>
        public void StartTimer()
        {
            this.timer.Start();
        }
        public void StopTimer()
        {
            this.timer.Stop();
        }

        /// <summary>
        /// Copies the recording statistics (minimum, maximum, three results, sample count and
        /// elapsed time) from the calculator into the bindings. The shared formatter receives the
        /// power meter, so the text follows that device's display settings. It runs on each tick
        /// while recording and once from FinishRecord.
        /// </summary>
        private void UpdateMeasurementBindings(Powermeter.PMDevice powerMeter)
        {
            string mesString = string.Empty;
            string unitString = string.Empty;

            double minvalue = powerMeter.PassFailCalculator.MinMeasValue;
            SharedResources.MeasurementUnitViewCalculation.FormatMeasurementValueUnit(powerMeter, minvalue, out mesString, out unitString);
            this.MeasurementMinValue = mesString;
            this.MeasurementMinUnit = unitString;

            double maxvalue = powerMeter.PassFailCalculator.MaxMeasValue;
            SharedResources.MeasurementUnitViewCalculation.FormatMeasurementValueUnit(powerMeter, maxvalue, out mesString, out unitString);
            this.MeasurementMaxValue = mesString;
            this.MeasurementMaxUnit = unitString;

            this.PassFailResult = (int)powerMeter.PassFailCalculator.PassFailResult;
            this.PassFailResultMin = (int)powerMeter.PassFailCalculator.PassFailResultMin;
            this.PassFailResultMax = (int)powerMeter.PassFailCalculator.PassFailResultMax;

            SampleCount = powerMeter.PassFailCalculator.MeasurementCount.ToString();
            // A zero elapsed time leaves MeasurementTime at its previous text instead of writing
            // "0.00".
            if (powerMeter.RecordElapsedTime != TimeSpan.Zero)
            {
                MeasurementTime = powerMeter.RecordElapsedTime.TotalSeconds.ToString("0.00");
            }
        }

        /// <summary>
        /// True when the sensor is not scope-capable or is in CW mode. AfterPulseModeChange
        /// publishes this value.
        /// </summary>
        private bool cwModeIsActive = true;
        /// <summary>
        /// The sensor unit for which limit units were last rebuilt. A tick that sees a different
        /// unit rebuilds them.
        /// </summary>
        private string oldUnit = "";
        /// <summary>
        /// Each tick returns at once unless the source is a PMDevice. With a sensor, it refreshes
        /// the name, reading and wavelength or responsivity, and with live view on also the
        /// pass/fail state and indicator. It then either refreshes recording statistics or, when
        /// idle, checks for a unit change.
        /// </summary>
        public void DispatcherTimerTick(object sender, EventArgs e)
        {
            Powermeter.PMDevice powerMeter = this.Source as Powermeter.PMDevice;
            if (powerMeter == null)
                return;

            if (powerMeter != null && powerMeter.Sensor != null)
            {
                // A PM103 photo sensor in PEAK state uses the localization key "Pulse" followed by
                // its measurement type; every other sensor uses the measurement type alone.
                if (powerMeter != null && powerMeter.Sensor is Powermeter.PhotoPM103 && (((powerMeter.Sensor as Powermeter.PhotoPM103).PulsedMode == Powermeter.PM103PhotoState.PEAK)))
                {
                    MeasurementName = SharedResources.LocalizationProvider.GetLocalizedValue("Pulse" + powerMeter.Sensor.MeasurementType);
                }
                else
                {
                    MeasurementName = SharedResources.LocalizationProvider.GetLocalizedValue(powerMeter.Sensor.MeasurementType);
                }
                
                string mesString = string.Empty;
                string unitString = string.Empty;
                if (SharedResources.MeasurementUnitViewCalculation.CalculateMeasurementUnit(powerMeter, out mesString, out unitString))
                {
                    Measurement = mesString;
                    Unit = unitString;
                }

                ComputeWavelengthOrResponsivityForView(powerMeter.Sensor);

                // Compares the raw reading against the calculator's base-unit limits with strict
                // comparisons, so a reading equal to a limit passes. With limits 1.0 and 2.0, a
                // reading of 2.0 passes and 2.01 fails. A disabled side is never checked.
                if(IsPassFailLiveView)
                {
                    if((UseLowerBoundLimit && powerMeter.Sensor.MeasurementValue < powerMeter.PassFailCalculator.LimitMinBaseUnit) ||
                        (UseUpperBoundLimit && powerMeter.Sensor.MeasurementValue > powerMeter.PassFailCalculator.LimitMaxBaseUnit))
                    {
                        this.PassFailResult = (int)PassFailResults.Failed;
                    }
                    else
                    {
                        this.PassFailResult = (int)PassFailResults.Passed;
                    }
                    // Maps the reading linearly between the limits: with 1.0 and 3.0, a reading of
                    // 2.5 gives 100 × 1.5 / 2 = 75. A reading of 0.5 gives -25, clamped to -2, and
                    // 4.0 gives 150, clamped to 105.
                    if(UseLowerBoundLimit && UseUpperBoundLimit)
                    {
                        LimitIndicatorValue = Math.Max(-2, Math.Min(105, 100 * (powerMeter.Sensor.MeasurementValue - powerMeter.PassFailCalculator.LimitMinBaseUnit) / (powerMeter.PassFailCalculator.LimitMaxBaseUnit - powerMeter.PassFailCalculator.LimitMinBaseUnit)));
                    }
                    else
                    {
                        LimitIndicatorValue = 0;
                    }
                }
            }

            // While recording, only statistics refresh; unit changes are picked up on the first
            // idle tick after the recording ends.
            if (powerMeter != null && powerMeter.IsRecording)
            {
                UpdateMeasurementBindings(powerMeter);
            }
            else if (powerMeter != null && !powerMeter.IsRecording)
            {
                IsNotLiveAndRecording = !powerMeter.IsRecording && !IsPassFailLiveView;
                
                // The sensor unit differs from the one last handled. Units, calculator limits and
                // saved settings are rebuilt in that order, and oldUnit is updated last. With no
                // sensor, nothing is rebuilt.
                if (powerMeter.Sensor != null && oldUnit != powerMeter.Sensor.MeasurementUnit)
                {
                    // When leaving dBm, the backing fields are reset to key 3 without
                    // notification. LoadLimitUnits reads them and reassigns them through the
                    // setters, which raises the notifications.
                    if(!String.IsNullOrEmpty(oldUnit) && oldUnit == "dBm")
                    {
                        this.selectedLimitMinUnit = 3;
                        this.selectedLimitMaxUnit = 3;
                    }
                    this.LoadLimitUnits(powerMeter);
                    this.DisplayPassFailSettings();
                    this.SavePassFailAndAquisitionSettings();
                    oldUnit = powerMeter.Sensor.MeasurementUnit;
                }
            }
        }

        /// <summary>
        /// Chooses the wavelength branch in ComputeWavelengthOrResponsivityForView;
        /// DeviceChangeMethod sets it for sensors that are not one of the listed adapters.
        /// </summary>
        private bool isWavelength = false;
        /// <summary>
        /// Unit suffix chosen in DeviceChangeMethod; within this class, only the wavelength branch
        /// reads it.
        /// </summary>
        private string wavelengthorRespUnit = "nm";

        /// <summary>
        /// For wavelength sensors with a known wavelength, shows the value rounded to a whole
        /// number plus the unit: 1550.6 gives "1551 nm". Otherwise, including a wavelength sensor
        /// with no wavelength, the shared helper supplies the complete text.
        /// </summary>
        private void ComputeWavelengthOrResponsivityForView(Powermeter.Sensor sensor)
        {
            if (isWavelength && sensor.Wavelength != null)
            {
                var val = (double)(sensor.Wavelength.Value);
                WavelengthOrRespValue = val.ToString("0") + " " + wavelengthorRespUnit;
            }
            else
            {
                SharedResources.MeasurementUnitViewCalculation.ComputeWavelengthOrResponsivity(sensor, out string respVal);
                WavelengthOrRespValue = respVal;
            }
        }

        /// <summary>
        /// Only the tuple's colour item is read; the other items are ignored, so the colour goes to
        /// whatever PMDevice is current. A Transparent colour changes nothing.
        /// </summary>
        public void DeviceCustomNameColorChangeMethod(Tuple<string, string, Color, bool> valuesToUpdate)
        {
            if (this.Source != null && this.Source is Powermeter.PMDevice)
            {
                if (!valuesToUpdate.Item3.Equals(Colors.Transparent))
                {
                    ((Powermeter.PMDevice)this.Source).DeviceColor = valuesToUpdate.Item3;
                    this.DeviceColor = new SolidColorBrush(valuesToUpdate.Item3);
                }
            }
        }

        /// <summary>
        /// Calls the base handler first, then takes one last statistics snapshot and sets progress
        /// to 100. The tick only refreshes these values while the device reports recording, so
        /// without this snapshot the final values might never be shown.
        /// </summary>
        protected override void FinishRecord(object sender, string fileName)
        {
            base.FinishRecord(sender, fileName);

            if (this.Source is Powermeter.PMDevice powerMeter)
            {
                UpdateMeasurementBindings(powerMeter);
                RecordingProgress = 100;
            }
        }

        /// <summary>
        /// Raised at the end of every DeviceChangeMethod that completes, including when the new
        /// source is null or was rejected. It is not raised if an exception was logged.
        /// </summary>
        public event EventHandler DeviceChanged;
        /// <summary>
        /// Detaches record and pulse handlers from the old PMDevice and saves its settings before
        /// Source changes. Sources that are not PMDevices are replaced by null. Sourceidentifier is
        /// not changed here, so the save for the old device and the load for the new one use the
        /// value it had when this method was called.
        /// </summary>
        public void DeviceChangeMethod(object newSource)
        {
            try
            {
                if (this.Source != null && this.Source is Powermeter.PMDevice)
                {
                    (this.Source as Powermeter.PMDevice).UpdateRecord -= this.UpdateRecord;
                    (this.Source as Powermeter.PMDevice).FinishRecord -= this.FinishRecord;
                    if ((this.Source as Powermeter.PMDevice).Sensor != null)
                    {
                        (this.Source as Powermeter.PMDevice).Sensor.PulseModeChanged -= PulseModeChange;
                        (this.Source as Powermeter.PMDevice).Sensor.AfterPulseModeChanged -= AfterPulseModeChange;
                    }
                    SavePassFailAndAquisitionSettings();
                }
                if (newSource != null && !(newSource is Powermeter.PMDevice))
                    newSource = null;

                // The timer is stopped on every switch and restarted below only when a PMDevice is
                // attached and the view is selected.
                StopTimer();

                this.Source = newSource;

                if (this.Source != null && this.Source is Powermeter.PMDevice)
                {
                    Powermeter.PMDevice pm = this.Source as Powermeter.PMDevice;
                    // Only sources accepted by this check get pulse-mode handlers and a
                    // mode-dependent IsActive; every other PMDevice is simply active.
                    if (IsSourceTLvisaPM103orPM5020(this.Source))
                    {
                        if (pm.Sensor != null)
                        {
                            pm.Sensor.PulseModeChanged += PulseModeChange;
                            pm.Sensor.AfterPulseModeChanged += AfterPulseModeChange;
                            // On these devices the view is inactive in dual mode or in
                            // pulse-envelope mode. The rest of the setup still runs, so when
                            // PulseModeChange makes the view active again later, record events
                            // are attached and the settings are loaded.
                            this.IsActive = !pm.IsDualMode && pm.Sensor.PulsedMode != Powermeter.PM103PhotoState.Scope;
                        }
                    }
                    else
                    {
                        this.IsActive = true;
                    }

                    // These handlers are removed at the start of the next switch, so each device
                    // holds one subscription from this manager at a time.
                    pm.UpdateRecord += this.UpdateRecord;
                    pm.FinishRecord += this.FinishRecord;

                    this.DeviceColor = new SolidColorBrush(pm.DeviceColor);

                    // A scope-capable sensor starts with its current CW state; other sensors count
                    // as CW.
                    if (pm.Sensor is Powermeter.IScopeDevice)
                    {
                        cwModeIsActive = (pm.Sensor.PulsedMode == Powermeter.PM103PhotoState.CW);
                    }
                    else
                    {
                        cwModeIsActive = true;
                    }
                    // The view is disabled if the new device is already recording when it is
                    // attached.
                    this.IsEnabled = !pm.IsRecording;
                    if (IsViewSelected)
                    {
                        StartTimer();
                    }

                    // Responsivity is the default title, replaced below for sensors that are not
                    // one of the eight listed adapter types.
                    WavelengthOrRespTitle = SharedResources.LocalizationProvider.GetLocalizedValue("Responsivity") + ":";
                    if (pm.Sensor != null)
                    {
                        Powermeter.Sensor sensor = pm.Sensor;
                        // Any sensor outside the eight adapter types shows wavelength in nm. Photo
                        // adapters show mA/W, pyro adapters mV/J, and thermo and four-quadrant
                        // adapters mV/W.
                        if (!(sensor is Powermeter.PhotoAdapter) && !(sensor is Powermeter.PhotoAdapterPM103) && !(sensor is Powermeter.PyroAdapter) && !(sensor is Powermeter.PyroAnalogAdapter)
                            && !(sensor is Powermeter.PyroAdapterPM103) && !(sensor is Powermeter.ThermoAdapter) && !(sensor is Powermeter.ThermoAdapterPM5020) && !(sensor is Powermeter.FourQuadrantAdapter))
                        {
                            WavelengthOrRespTitle = SharedResources.LocalizationProvider.GetLocalizedValue("Wavelength") + ":";
                            wavelengthorRespUnit = "nm";
                            isWavelength = true;
                        }
                        else if (sensor is Powermeter.PhotoAdapter || sensor is Powermeter.PhotoAdapterPM103)
                        {
                            wavelengthorRespUnit = "mA/W";
                        }
                        else if (sensor is Powermeter.PyroAdapter || sensor is Powermeter.PyroAnalogAdapter || sensor is Powermeter.PyroAdapterPM103)
                        {
                            wavelengthorRespUnit = "mV/J";
                        }
                        else if (sensor is Powermeter.ThermoAdapter || sensor is Powermeter.ThermoAdapterPM5020 || sensor is Powermeter.FourQuadrantAdapter)
                        {
                            wavelengthorRespUnit = "mV/W";
                        }
                    }

                    // Settings are loaded first so LoadLimitUnits reads the stored unit keys.
                    // DisplayPassFailSettings then sends the final keys and limits to the
                    // calculator.
                    this.LoadPassFailAndAquisitionSettings();
                    this.LoadLimitUnits(pm);
                    this.DisplayPassFailSettings();
                    // This records the unit that was just set up, so the first tick does not
                    // rebuild everything again. Without a sensor it is null, so the first tick
                    // after a sensor is attached rebuilds the units.
                    oldUnit = pm.Sensor?.MeasurementUnit;
                }
                else
                {
                    // With no PMDevice the view is inactive and the timer stays stopped.
                    this.IsActive = false;
                }

                this.DeviceChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Any failure during the switch is logged with the full exception text. Steps
                // after the failing one are skipped, including the DeviceChanged event.
                this.logger.SaveOnLogfile("Error on measurement view manager device change method : " + e.ToString());
            }
        }

        /// <summary>
        /// Only for scope-capable sensors: the view is active unless the sensor is in Scope state,
        /// and cwModeIsActive follows the CW state.
        /// </summary>
        private void PulseModeChange(object sender, EventArgs e)
        {
            if (this.Source != null && this.Source is Powermeter.PMDevice && (this.Source as Powermeter.PMDevice).Sensor is Powermeter.IScopeDevice)
            {
                this.IsActive = ((this.Source as Powermeter.PMDevice).Sensor.PulsedMode != Powermeter.PM103PhotoState.Scope);
                cwModeIsActive = ((this.Source as Powermeter.PMDevice).Sensor.PulsedMode == Powermeter.PM103PhotoState.CW);
            }
        }

        /// <summary>
        /// Publishes the cwModeIsActive value last stored, normally by PulseModeChange. The
        /// null-conditional skips publishing if the event is not available.
        /// </summary>
        private void AfterPulseModeChange(object sender, EventArgs e)
        {
            this.eventAggregator.GetEvent<PulseModeChangeDone>()?.Publish(this.cwModeIsActive);
        }

        /// <summary>
        /// Rebuilds both unit lists for the current sensor unit. The selections are read before
        /// clearing and written back afterwards, and a -1 selection becomes key 3. For dBm there is
        /// one entry, keyed 3 and labelled with the unit, and both selections become 0. It does
        /// nothing without a device or sensor.
        /// </summary>
        private void LoadLimitUnits(Powermeter.PMDevice powerMeter)
        {
            if(powerMeter == null || powerMeter.Sensor == null)
            {
                return;
            }

            int selected_unit_min = SelectedLimitMinUnit;
            int selected_unit_max = SelectedLimitMaxUnit;
            LimitMinUnits.Clear();
            LimitMaxUnits.Clear();

            if (powerMeter.Sensor.MeasurementUnit == "dBm")
            {
                LimitMinUnits.Add(new KeyString { Key = 3, Value = powerMeter.Sensor.MeasurementUnit });
                LimitMaxUnits.Add(new KeyString { Key = 3, Value = powerMeter.Sensor.MeasurementUnit });
                SelectedLimitMinUnit = 0;
                SelectedLimitMaxUnit = 0;
            }
            else
            {
                if (selected_unit_min == -1)
                {
                    selected_unit_min = 3;
                }

                if (selected_unit_max == -1)
                {
                    selected_unit_max = 3;
                }

                // Enum.GetValues returns the members in order of their underlying values. A member
                // with no abbreviation entry is left out of both lists, so each list has at most
                // one entry per prefix.
                foreach (MathRanges.PrefixCollection prefix in Enum.GetValues(typeof(MathRanges.PrefixCollection)))
                {
                    string abbreviation = "";
                    if (MathRanges.PrefixesAbbreviations.TryGetValue(prefix, out abbreviation))
                    {
                        LimitMinUnits.Add(new KeyString { Key = (int)prefix, Value = abbreviation + powerMeter.Sensor.MeasurementUnit });
                        LimitMaxUnits.Add(new KeyString { Key = (int)prefix, Value = abbreviation + powerMeter.Sensor.MeasurementUnit });
                    }
                }

                // Assigned through the setters, so bound selectors are notified of the restored
                // keys after the lists are refilled.
                SelectedLimitMinUnit = selected_unit_min;
                SelectedLimitMaxUnit = selected_unit_max;
            }
        }

        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
    }
}
