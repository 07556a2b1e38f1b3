using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;
using SinglePhotonCounter;

namespace Thorlabs.PMGUI.SPCNTMeasurement.ViewModels
{
    /// <summary>
    /// Shared view model of the photon counter's measurement and full-screen views: the reading of
    /// the selected SPCNT with its minimum and maximum, and the measurement cards chosen for it.
    /// </summary>
    public class SPCNTMeasurementManager : BaseMainViewManager
    {
        private readonly IMessenger logger;
        private readonly IEventAggregator eventAggregator;
        private readonly DispatcherTimer timer;
        private SPCNTMeasurementViewSettings settings;

        #region Properties
        /// <summary>
        /// The cards shown, in the saved order.
        /// </summary>
        public ObservableCollection<Info> MeasurementsToShow { get; set; }

        /// <summary>
        /// The measurements the selected counter offers, from its [Measurement] attributes.
        /// </summary>
        public ObservableCollection<Info> MeasurementsToSelect { get; set; }

        private string measurementValue = "--";
        public string MeasurementValue
        {
            get => measurementValue;
            set
            {
                if (measurementValue == value)
                {
                    return;
                }

                measurementValue = value;
                RaisePropertyChanged();
            }
        }

        private string measurementUnit = "";
        public string MeasurementUnit
        {
            get => measurementUnit;
            set
            {
                if (measurementUnit == value)
                {
                    return;
                }

                measurementUnit = value;
                RaisePropertyChanged();
            }
        }

        private string measurementType = "";
        public string MeasurementType
        {
            get => measurementType;
            set
            {
                if (measurementType == value)
                {
                    return;
                }

                measurementType = value;
                RaisePropertyChanged();
            }
        }

        private string minValue = "--";
        public string MinValue
        {
            get => minValue;
            set
            {
                if (minValue == value)
                {
                    return;
                }

                minValue = value;
                RaisePropertyChanged();
            }
        }

        private string maxValue = "--";
        public string MaxValue
        {
            get => maxValue;
            set
            {
                if (maxValue == value)
                {
                    return;
                }

                maxValue = value;
                RaisePropertyChanged();
            }
        }

        private bool fullScreenEnabled;
        public bool FullScreenEnabled
        {
            get => fullScreenEnabled;
            set
            {
                if (fullScreenEnabled == value)
                {
                    return;
                }

                fullScreenEnabled = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Subscribes to device selection and colour events and prepares a timer that reads the
        /// selected photon counter while one is selected.
        /// </summary>
        public SPCNTMeasurementManager(IEventAggregator eventAggregator, IMessenger logger) : base(eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            MeasurementsToShow = new ObservableCollection<Info>();
            MeasurementsToSelect = new ObservableCollection<Info>();
            settings = new SPCNTMeasurementViewSettings();
            settings.FullClassNameWithDll = typeof(SPCNTMeasurementViewSettings).ToString() + "," + typeof(SPCNTMeasurementViewSettings).Assembly.GetName().Name;
            settings.UniqueIdentifier = "None";
            eventAggregator.GetEvent<DeviceChange>()?.Subscribe(DeviceChangeMethod);
            eventAggregator.GetEvent<DeviceCustomNameColorChanged>()?.Subscribe(DeviceCustomNameColorChangeMethod);
            eventAggregator.GetEvent<UpdateSettings>()?.Subscribe(UpdateManagerSettings);

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(DispatcherTimerTick);
            timer.Interval = TimeSpan.FromMilliseconds(250);

            // Any reply arrives through UpdateSettings, subscribed above.
            eventAggregator.GetEvent<UpdateSettingRequest>().Publish(settings);
        }

        /// <summary>
        /// Occurs when device on main window combobox changed
        /// </summary>
        public event EventHandler DeviceChanged;

        /// <summary>
        /// Method for changing device
        /// </summary>
        /// <param name="newSource">Selected source (device) on the main view</param>
        public void DeviceChangeMethod(object newSource)
        {
            // Any source that is not a photon counter is treated as no selection.
            if (!(newSource is SPCNT))
            {
                newSource = null;
            }

            timer.Stop();

            Source = newSource;
            MeasurementValue = "--";
            MeasurementUnit = "";
            MinValue = "--";
            MaxValue = "--";
            MeasurementsToShow.Clear();
            MeasurementsToSelect.Clear();

            if (Source is SPCNT spcnt)
            {
                DeviceColor = new SolidColorBrush(spcnt.DeviceColor);
                MeasurementViewCreator.CreateMeasurementAttributes(MeasurementsToSelect, spcnt, spcnt);
                RestoreSelectedMeasurements();
                timer.Start();
            }

            DeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Method for changing device or custom name
        /// </summary>
        /// <param name="valuesToUpdate">contains serialnumber, custom name and custom color for this device</param>
        public void DeviceCustomNameColorChangeMethod(Tuple<string, string, Color, bool> valuesToUpdate)
        {
            // A Transparent colour leaves the current colour unchanged.
            if (Source is SPCNT spcnt && !valuesToUpdate.Item3.Equals(Colors.Transparent))
            {
                spcnt.DeviceColor = valuesToUpdate.Item3;
                DeviceColor = new SolidColorBrush(valuesToUpdate.Item3);
            }
        }

        /// <summary>
        /// Takes the saved selections, whole or as one entry of the loaded list, and shows the
        /// selected counter's.
        /// </summary>
        public void UpdateManagerSettings(object newSettings)
        {
            SPCNTMeasurementViewSettings loaded = newSettings as SPCNTMeasurementViewSettings ?? (newSettings as List<object>)?.OfType<SPCNTMeasurementViewSettings>().FirstOrDefault();
            if (loaded != null)
            {
                settings.FoundDevices = loaded.FoundDevices;
                RestoreSelectedMeasurements();
            }
        }

        /// <summary>
        /// Ticks the counter's saved measurements and shows their cards in the saved order.
        /// </summary>
        private void RestoreSelectedMeasurements()
        {
            MeasurementCards.Restore(MeasurementsToSelect, MeasurementsToShow, settings.FoundDevices.Find(d => d.SourceID == (Source as SPCNT)?.SerialNumber)?.SelectedMeasurements);
        }

        /// <summary>
        /// The check box has already set IsSelected: the card is added or removed, and the
        /// counter's selection is saved by serial number, the SourceID of its measurements.
        /// </summary>
        public void SelectMeasurement(Info measurement)
        {
            if (measurement == null || !(Source is SPCNT spcnt))
                return;

            MeasurementCards.Toggle(measurement, MeasurementsToShow);

            SPCNTMeasurementDeviceSettings deviceSettings = settings.FoundDevices.Find(d => d.SourceID == spcnt.SerialNumber);
            if (deviceSettings == null)
            {
                deviceSettings = new SPCNTMeasurementDeviceSettings { SourceID = spcnt.SerialNumber };
                settings.FoundDevices.Add(deviceSettings);
            }

            deviceSettings.SelectedMeasurements = MeasurementsToShow.Select(m => m.KeyName).ToList();
            eventAggregator.GetEvent<SaveSettings>().Publish(settings);
        }

        /// <summary>
        /// Restarts the device's minimum and maximum tracking.
        /// </summary>
        public void ResetMinMax()
        {
            (Source as SPCNT)?.ResetMinMax();
        }

        /// <summary>
        /// Shows the counter's value, minimum and maximum in the unit of the selected measurement
        /// value, each with its own prefix: 12340 Hz reads "12.34" "kHz".
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            if (Source is SPCNT spcnt)
            {
                string unit = spcnt.MeasurementUnit ?? "";
                string prefix;

                MeasurementValue = spcnt.FormatMeasurementValue(spcnt.MeasurementValue, unit, out prefix);
                MeasurementUnit = prefix + unit;
                MeasurementType = LocalizationProvider.GetLocalizedValue(spcnt.MeasValue.ToString());

                MinValue = spcnt.FormatMeasurementValue(spcnt.MinFrequency, unit, out prefix) + " " + prefix + unit;
                MaxValue = spcnt.FormatMeasurementValue(spcnt.MaxFrequency, unit, out prefix) + " " + prefix + unit;

                // Each card reads the property its Binding names on its ObjectType.
                foreach (Info measurement in MeasurementsToShow)
                {
                    object reading = measurement.ObjectType.GetProperty(measurement.Binding)?.GetValue(spcnt, null);
                    double value = reading is LimitedDoubleData limited ? limited.Value : Convert.ToDouble(reading, CultureInfo.InvariantCulture);
                    // Min/max hold counts in Counts mode, so they take the device's unit, not their BaseUnit.
                    string cardUnit = measurement.Binding == nameof(SPCNT.MinFrequency) || measurement.Binding == nameof(SPCNT.MaxFrequency) ? unit : measurement.BaseUnit ?? "";
                    measurement.Value = spcnt.FormatMeasurementValue(value, cardUnit, out prefix);
                    measurement.Unit = prefix + cardUnit;
                }
            }
        }
    }
}
