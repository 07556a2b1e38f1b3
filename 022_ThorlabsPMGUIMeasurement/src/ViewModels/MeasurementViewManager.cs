using Prism.Events;
using System;
using System.Windows.Threading;
using Powermeter;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Measurement.ViewModels
{
    /// <summary>
    /// Shared view model of the measurement, full-screen and visual-fault-laser views: the reading
    /// of the selected power meter's sensor and the state of the two overlay views.
    /// </summary>
    public class MeasurementViewManager : BaseMainViewManager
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
            eventAggregator.GetEvent<DeviceChange>()?.Subscribe(DeviceChangeMethod);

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

            if (Source != null)
            {
                timer.Start();
            }

            DeviceChanged?.Invoke(this, EventArgs.Empty);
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
            }
        }
    }
}
