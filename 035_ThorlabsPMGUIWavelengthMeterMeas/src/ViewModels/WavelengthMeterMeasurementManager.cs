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

namespace Thorlabs.PMGUI.WavelengthMeterMeasurement.ViewModels
{
    /// <summary>
    /// Shared view model of the wavelength meter's measurement and full-screen views: the reading
    /// of the selected meter with its power, coherence length, reference signal and warnings, and
    /// the measurement cards chosen for it.
    /// </summary>
    public class WavelengthMeterMeasurementManager : BaseMainViewManager
    {
        private readonly IMessenger logger;
        private readonly IEventAggregator eventAggregator;
        private readonly DispatcherTimer timer;
        private WavelengthMeterMeasurementViewSettings settings;

        #region Properties
        /// <summary>
        /// The cards shown, in the saved order.
        /// </summary>
        public ObservableCollection<Info> MeasurementsToShow { get; set; }

        /// <summary>
        /// The measurements the selected meter offers, from its [Measurement] attributes.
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

        private string power = "--";
        public string Power
        {
            get => power;
            set
            {
                if (power == value)
                {
                    return;
                }

                power = value;
                RaisePropertyChanged();
            }
        }

        private string coherenceLength = "--";
        public string CoherenceLength
        {
            get => coherenceLength;
            set
            {
                if (coherenceLength == value)
                {
                    return;
                }

                coherenceLength = value;
                RaisePropertyChanged();
            }
        }

        private string referenceSignal = "--";
        public string ReferenceSignal
        {
            get => referenceSignal;
            set
            {
                if (referenceSignal == value)
                {
                    return;
                }

                referenceSignal = value;
                RaisePropertyChanged();
            }
        }

        private string warningMessage = "";
        public string WarningMessage
        {
            get => warningMessage;
            set
            {
                if (warningMessage == value)
                {
                    return;
                }

                warningMessage = value;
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
        /// selected wavelength meter while one is selected.
        /// </summary>
        public WavelengthMeterMeasurementManager(IEventAggregator eventAggregator, IMessenger logger) : base(eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            MeasurementsToShow = new ObservableCollection<Info>();
            MeasurementsToSelect = new ObservableCollection<Info>();
            settings = new WavelengthMeterMeasurementViewSettings();
            settings.FullClassNameWithDll = typeof(WavelengthMeterMeasurementViewSettings).ToString() + "," + typeof(WavelengthMeterMeasurementViewSettings).Assembly.GetName().Name;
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
            // Any source that is not a wavelength meter is treated as no selection.
            if (!(newSource is WavelengthMeter.WavelengthMeter))
            {
                newSource = null;
            }

            timer.Stop();

            Source = newSource;
            MeasurementValue = "--";
            MeasurementUnit = "";
            Power = "--";
            CoherenceLength = "--";
            ReferenceSignal = "--";
            WarningMessage = "";
            MeasurementsToShow.Clear();
            MeasurementsToSelect.Clear();

            if (Source is WavelengthMeter.WavelengthMeter wlMeter)
            {
                DeviceColor = new SolidColorBrush(wlMeter.DeviceColor);
                MeasurementViewCreator.CreateMeasurementAttributes(MeasurementsToSelect, wlMeter, wlMeter);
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
            if (Source is WavelengthMeter.WavelengthMeter wlMeter && !valuesToUpdate.Item3.Equals(Colors.Transparent))
            {
                wlMeter.DeviceColor = valuesToUpdate.Item3;
                DeviceColor = new SolidColorBrush(valuesToUpdate.Item3);
            }
        }

        /// <summary>
        /// Takes the saved selections, whole or as one entry of the loaded list, and shows the
        /// selected meter's.
        /// </summary>
        public void UpdateManagerSettings(object newSettings)
        {
            WavelengthMeterMeasurementViewSettings loaded = newSettings as WavelengthMeterMeasurementViewSettings ?? (newSettings as List<object>)?.OfType<WavelengthMeterMeasurementViewSettings>().FirstOrDefault();
            if (loaded != null)
            {
                settings.FoundDevices = loaded.FoundDevices;
                RestoreSelectedMeasurements();
            }
        }

        /// <summary>
        /// Ticks the meter's saved measurements and shows their cards in the saved order.
        /// </summary>
        private void RestoreSelectedMeasurements()
        {
            MeasurementCards.Restore(MeasurementsToSelect, MeasurementsToShow, settings.FoundDevices.Find(d => d.SourceID == (Source as WavelengthMeter.WavelengthMeter)?.SerialNumber)?.SelectedMeasurements);
        }

        /// <summary>
        /// The check box has already set IsSelected: the card is added or removed, and the
        /// meter's selection is saved by serial number, the SourceID of its measurements.
        /// </summary>
        public void SelectMeasurement(Info measurement)
        {
            if (measurement == null || !(Source is WavelengthMeter.WavelengthMeter wlMeter))
                return;

            MeasurementCards.Toggle(measurement, MeasurementsToShow);

            WavelengthMeterMeasurementDeviceSettings deviceSettings = settings.FoundDevices.Find(d => d.SourceID == wlMeter.SerialNumber);
            if (deviceSettings == null)
            {
                deviceSettings = new WavelengthMeterMeasurementDeviceSettings { SourceID = wlMeter.SerialNumber };
                settings.FoundDevices.Add(deviceSettings);
            }

            deviceSettings.SelectedMeasurements = MeasurementsToShow.Select(m => m.KeyName).ToList();
            eventAggregator.GetEvent<SaveSettings>().Publish(settings);
        }

        /// <summary>
        /// Shows the meter's reading with as many decimals as its precision (digits) setting:
        /// 1550.123456 nm at precision 3 reads "1550.123" "nm". A reading of -1 is the device's
        /// "no valid reading" and shows "--".
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            if (Source is WavelengthMeter.WavelengthMeter wlMeter)
            {
                MeasurementValue = wlMeter.MeasurementValue == -1 ? "--" : wlMeter.MeasurementValue.ToString("F" + wlMeter.MeasurementPrecision.ToString());
                MeasurementUnit = wlMeter.MeasurementUnit;
                MeasurementType = LocalizationProvider.GetLocalizedValue(wlMeter.MeasType.ToString());

                Power = wlMeter.Power.ToString("F3") + " mW";
                CoherenceLength = wlMeter.CoherenceLength.ToString("F3") + " mm";
                ReferenceSignal = wlMeter.ReferenceSignal.ToString("F1") + " %";
                WarningMessage = wlMeter.HasWarningMessage ? wlMeter.WarningMessage : "";

                // Each card reads the property its Binding names on its ObjectType; the meter's
                // units (nm, mW, mm, %) take no prefix. The wavelength card's value is in the
                // selected measurement type, so it takes the meter's MeasurementUnit.
                foreach (Info measurement in MeasurementsToShow)
                {
                    object reading = measurement.ObjectType.GetProperty(measurement.Binding)?.GetValue(wlMeter, null);
                    double value = reading is LimitedDoubleData limited ? limited.Value : Convert.ToDouble(reading, CultureInfo.InvariantCulture);
                    measurement.Value = value.ToString("F3");
                    measurement.Unit = measurement.Binding == nameof(WavelengthMeter.WavelengthMeter.WavelengthMonitor) ? wlMeter.MeasurementUnit : measurement.BaseUnit;
                }
            }
        }
    }
}
