using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Powermeter;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Measurement.ViewModels
{
    /// <summary>
    /// Shared view model of the measurement, full-screen and visual-fault-laser views: the reading
    /// of the selected power meter's sensor, the measurement cards chosen for the meter and the state
    /// of the two overlay views.
    /// </summary>
    public class MeasurementViewManager : BaseMainViewManager
    {
        private readonly IMessenger logger;
        private readonly IEventAggregator eventAggregator;
        private readonly DispatcherTimer timer;
        private readonly MeasurementViewSettings settings;
        private Sensor offeredSensor;

        #region Properties
        /// <summary>
        /// The cards shown, in the saved order.
        /// </summary>
        public ObservableCollection<Info> MeasurementsToShow { get; set; }

        /// <summary>
        /// The measurements the selected sensor offers, from its [Measurement] attributes.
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

        private string positionX = "";
        public string PositionX
        {
            get => positionX;
            set
            {
                if (positionX == value)
                {
                    return;
                }

                positionX = value;
                RaisePropertyChanged();
            }
        }

        private string positionY = "";
        public string PositionY
        {
            get => positionY;
            set
            {
                if (positionY == value)
                {
                    return;
                }

                positionY = value;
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

        private bool vflViewEnabled;
        public bool VFLViewEnabled
        {
            get => vflViewEnabled;
            set
            {
                if (vflViewEnabled == value)
                {
                    return;
                }

                vflViewEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only a PM6x carries the visual fault laser.
        /// </summary>
        public bool IsVFLDevice => Source is PM6x;

        private uint vfLaserBlinkFrequencyHz;
        /// <summary>
        /// Blink rate of the visual fault laser in Hz, 0 for continuous wave; it is handed to the
        /// PM6x at once.
        /// </summary>
        public uint VFLaserBlinkFrequencyHz
        {
            get => vfLaserBlinkFrequencyHz;
            set
            {
                vfLaserBlinkFrequencyHz = value;
                (Source as PM6x)?.SetLaserBlinkFrequencyHz(value);
                RaisePropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Subscribes to device selection and prepares a timer that reads the selected power meter
        /// while one is selected.
        /// </summary>
        public MeasurementViewManager(IEventAggregator eventAggregator, IMessenger logger) : base(eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            MeasurementsToShow = new ObservableCollection<Info>();
            MeasurementsToSelect = new ObservableCollection<Info>();
            settings = new MeasurementViewSettings();
            settings.FullClassNameWithDll = typeof(MeasurementViewSettings).ToString() + "," + typeof(MeasurementViewSettings).Assembly.GetName().Name;
            settings.UniqueIdentifier = "None";
            eventAggregator.GetEvent<DeviceChange>()?.Subscribe(DeviceChangeMethod);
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
            // Any source that is not a power meter is treated as no selection.
            if (!(newSource is PMDevice))
            {
                newSource = null;
            }

            timer.Stop();

            Source = newSource;
            RaisePropertyChanged(nameof(IsVFLDevice));
            MeasurementValue = "--";
            MeasurementUnit = "";
            PositionX = "";
            PositionY = "";
            // The next tick offers the new meter's sensor measurements and restores its cards.
            offeredSensor = null;
            MeasurementsToShow.Clear();
            MeasurementsToSelect.Clear();

            if (Source != null)
            {
                timer.Start();
            }

            DeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the saved selections, whole or as one entry of the loaded list, and shows the
        /// selected meter's.
        /// </summary>
        public void UpdateManagerSettings(object newSettings)
        {
            MeasurementViewSettings loaded = newSettings as MeasurementViewSettings ?? (newSettings as List<object>)?.OfType<MeasurementViewSettings>().FirstOrDefault();
            if (loaded != null)
            {
                settings.FoundDevices = loaded.FoundDevices;
                RestoreSelectedMeasurements();
            }
        }

        /// <summary>
        /// Offers the [Measurement] properties of the sensor that are meant for this view; a
        /// limited value the sensor does not hold is left out.
        /// </summary>
        private void OfferSensorMeasurements(PMDevice powerMeter, Sensor sensor)
        {
            foreach (PropertyInfo property in sensor.GetType().GetProperties())
            {
                foreach (MeasurementAttribute attribute in property.GetCustomAttributes<MeasurementAttribute>())
                {
                    if (attribute.UseForMeasurementView && (attribute.PropertyType != typeof(LimitedDoubleData) || property.GetValue(sensor, null) != null))
                    {
                        MeasurementsToSelect.Add(new Info
                        {
                            SourceID = powerMeter.UniqueIdentifier,
                            KeyName = attribute.Name,
                            Name = LocalizationProvider.GetLocalizedValue(attribute.Name),
                            Binding = attribute.Binding,
                            BaseUnit = attribute.Unit
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Ticks the meter's saved measurements that its sensor offers and shows their cards in the
        /// saved order.
        /// </summary>
        private void RestoreSelectedMeasurements()
        {
            MeasurementCards.Restore(MeasurementsToSelect, MeasurementsToShow, settings.FoundDevices.Find(d => d.SourceID == (Source as PMDevice)?.UniqueIdentifier)?.SelectedMeasurements);
        }

        /// <summary>
        /// The check box has already set IsSelected: the card is added or removed, and the meter's
        /// selection is saved by its unique identifier; saved measurements its present sensor does not
        /// offer are kept for the sensor that does.
        /// </summary>
        public void SelectMeasurement(Info measurement)
        {
            if (measurement == null || !(Source is PMDevice powerMeter))
                return;

            MeasurementCards.Toggle(measurement, MeasurementsToShow);

            MeasurementDeviceSettings deviceSettings = settings.FoundDevices.Find(d => d.SourceID == powerMeter.UniqueIdentifier);
            if (deviceSettings == null)
            {
                deviceSettings = new MeasurementDeviceSettings { SourceID = powerMeter.UniqueIdentifier };
                settings.FoundDevices.Add(deviceSettings);
            }

            deviceSettings.SelectedMeasurements = deviceSettings.SelectedMeasurements.Where(k => !MeasurementsToSelect.Any(m => m.KeyName == k))
                .Concat(MeasurementsToShow.Select(m => m.KeyName)).ToList();
            eventAggregator.GetEvent<SaveSettings>().Publish(settings);
        }

        /// <summary>
        /// Switches the visual fault laser of a PM6x on or off.
        /// </summary>
        public void SetLaserState(bool isOn)
        {
            (Source as PM6x)?.SetLaserState(isOn);
        }

        /// <summary>
        /// Shows the sensor's main value in the prefixed unit of its range, as
        /// MeasurementUnitViewCalculation formats it. A four-quadrant sensor also gives its beam position.
        /// A new sensor, after a device or sensor change, brings its own measurements and the saved cards.
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            if (Source is PMDevice powerMeter && powerMeter.Sensor != null)
            {
                Sensor sensor = powerMeter.Sensor;
                MeasurementUnitViewCalculation.CalculateMeasurementUnit(powerMeter, out string value, out string unit);

                MeasurementValue = value;
                MeasurementUnit = unit;
                MeasurementType = LocalizationProvider.GetLocalizedValue(sensor.MeasurementType);

                if (sensor is FourQuadrant fourQ)
                {
                    PositionX = fourQ.PosXMeasurementValue.Value.ToString("F3");
                    PositionY = fourQ.PosYMeasurementValue.Value.ToString("F3");
                }

                if (sensor != offeredSensor)
                {
                    offeredSensor = sensor;
                    MeasurementsToSelect.Clear();
                    OfferSensorMeasurements(powerMeter, sensor);
                    RestoreSelectedMeasurements();
                }

                // Each card reads the property its Binding names on the sensor. Ratio is text; Max
                // and Min have no unit of their own and are in the unit of the main reading.
                foreach (Info measurement in MeasurementsToShow)
                {
                    object reading = sensor.GetType().GetProperty(measurement.Binding)?.GetValue(sensor, null);
                    if (reading is string text)
                    {
                        measurement.Value = text;
                        continue;
                    }

                    double cardValue = reading is LimitedDoubleData limited ? limited.Value : Convert.ToDouble(reading, CultureInfo.InvariantCulture);
                    if (string.IsNullOrEmpty(measurement.BaseUnit))
                    {
                        MeasurementUnitViewCalculation.FormatMeasurementValueUnit(powerMeter, cardValue, out value, out unit);
                    }
                    else
                    {
                        string prefix = MathRanges.ComputeMeasurementUnitPrefix(cardValue, measurement.BaseUnit);
                        value = (cardValue * MathRanges.GetFactorFromPrefix(prefix)).ToString("F3", CultureInfo.InvariantCulture);
                        unit = prefix + measurement.BaseUnit;
                    }

                    measurement.Value = value;
                    measurement.Unit = unit;
                }
            }
        }
    }
}
