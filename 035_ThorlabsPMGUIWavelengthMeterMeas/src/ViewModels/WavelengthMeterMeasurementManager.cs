using Prism.Events;
using System;
using System.Windows.Media;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.WavelengthMeterMeasurement.ViewModels
{
    /// <summary>
    /// Shared view model of the wavelength meter's measurement and full-screen views: the reading
    /// of the selected meter with its power, coherence length, reference signal and warnings.
    /// </summary>
    public class WavelengthMeterMeasurementManager : BaseMainViewManager
    {
        private readonly IMessenger logger;
        private readonly IEventAggregator eventAggregator;
        private readonly DispatcherTimer timer;

        #region Properties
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
            eventAggregator.GetEvent<DeviceChange>()?.Subscribe(DeviceChangeMethod);
            eventAggregator.GetEvent<DeviceCustomNameColorChanged>()?.Subscribe(DeviceCustomNameColorChangeMethod);

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(DispatcherTimerTick);
            timer.Interval = TimeSpan.FromMilliseconds(250);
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

            if (Source is WavelengthMeter.WavelengthMeter wlMeter)
            {
                DeviceColor = new SolidColorBrush(wlMeter.DeviceColor);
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
            }
        }
    }
}
