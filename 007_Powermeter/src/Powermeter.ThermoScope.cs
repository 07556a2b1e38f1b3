/*
 * Drives one sensor channel of a power meter in two modes. In continuous (CW) mode it polls single
 * readings over raw instrument commands and averages them. In scope mode it arms a triggered
 * sequence acquisition, polls a status register until the trace is ready, then converts the
 * captured voltages into power, dBm or irradiance and publishes them with an integrated area.
 * UpdateMeasurementValues is the per-cycle entry point and picks the path from PulsedMode. The
 * settings setters record the request, set breakHwdMode to abandon an acquisition in progress, and
 * queue device writes on the power meter's actionQueue, while bound properties are changed through
 * the UI dispatcher. The intern* fields hold acquisition settings in device units derived from the
 * millisecond values the user sees, and GetArrayData and UpdateMeasurementScopeMode read them.
 */
namespace Powermeter
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using global::Prism.Logging;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.TLPMX_32.Interop;

    /// <summary>
    /// The Class for Scope devices like PM16-121, PM103 Photoreceiver PD300UV,.
    /// </summary>
    /// <seealso cref="Powermeter.ThermoAnalog" />
    /// <seealso cref="Powermeter.IScopeDevice" />
    public class ThermoScope : ThermoAnalog, IScopeDevice
    {
        #region Constants

        /// <summary>
        /// ErrorValue PM103 Photoreceiver, returned if user has changed value.
        /// </summary>
        private const int PUSLE_MODE_STOPPED = 102;

        /// <summary>
        /// The trigger mode pin number
        /// </summary>
        private const short triggerModePinNumber = 1;

        /// <summary>
        /// The external trigger mode
        /// </summary>
        private const ushort externalTriggerMode = 2;

        /// <summary>
        /// The internal monitor trigger mode
        /// </summary>
        private const ushort internalMonitorTriggerMode = 3;

        #endregion

        #region Private Fields

        /// <summary>
        /// The array time stamps
        /// </summary>
        private float[] arrayTimeStamps;

        /// <summary>
        /// The array values
        /// </summary>
        private float[] arrayValues;

        /// <summary>
        /// The local array time stamps
        /// </summary>
        private float[] localArrayTimeStamps;

        /// <summary>
        /// The local array values
        /// </summary>
        private float[] localArrayValues;

        /// <summary>
        /// The array power
        /// </summary>
        private float[] arrayPower;

        /// <summary>
        /// The auto set started
        /// </summary>
        private bool autoSetStarted;

        /// <summary>
        /// The autoset maximum interations
        /// </summary>
        private const int autosetMaxInterations = 2;

        /// <summary>
        /// The automatic set counter
        /// </summary>
        private int autoSetCounter;

        /// <summary>
        /// The break HWD mode
        /// </summary>
        protected bool breakHwdMode;

        /// <summary>
        /// The time start
        /// </summary>
        private float timeStart;

        /// <summary>
        /// The time end
        /// </summary>
        private float timeEnd;

        /// <summary>
        /// The is automatic trigger
        /// </summary>
        private bool isAutoTrigger;

        /// <summary>
        /// The W milliseconds
        /// </summary>
        protected const int millisecondstoWait = 500;

        /// <summary>
        /// The W t millisecond sf requency
        /// </summary>
        protected const int millisecondstoWaitForFrequency = 1000;

        /// <summary>
        /// The W t millisecond sf orup date message
        /// </summary>
        protected const int millisecondstoWaitForUpdateMessage = 2500;

        /// <summary>
        /// The is measure range updated
        /// </summary>
        private bool isMeasRangeUpdated;

        /// <summary>
        /// The pulsed mode
        /// </summary>
        private PM103PhotoState pulsedMode;

        /// <summary>
        /// The automatic setup
        /// </summary>
        private bool autoSetup;

        /// <summary>
        /// The trigger level updated
        /// </summary>
        private bool triggerLevelUpdated;

        /// <summary>
        /// The trigger source
        /// </summary>
        private TriggerSourceType triggerSource;

        /// <summary>
        /// The trigger
        /// </summary>
        private TriggerType trigger;

        /// <summary>
        /// The trigger source visible
        /// </summary>
        private bool triggerSourceVisible;

        /// <summary>
        /// The signal shape
        /// </summary>
        private SignalShapeType signalShape;

        /// <summary>
        /// The signal shape visible
        /// </summary>
        private bool signalShapeVisible;

        /// <summary>
        /// The is triggered
        /// </summary>
        private bool isTriggered;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the container range
        /// </summary>
        [Settings(Binding = "MeasurementValueRange", MethodToCall = "SetMeasurementValueRange", ControlType = "ComboBox", Name = "Range", Node = "Device", Source = "MeasurementValueRanges", DisplayPath = "Key", IsUpdated = "IsMeasRangeUpdated", Index = 4)]
        public override KeyDouble MeasurementValueRange
        {
            get
            {
                return this.measurementValueRange;
            }
            set
            {
                // A null value is ignored and leaves the current range in place. An equal value
                // raises no change notification; SetMeasurementValueRange does the device side.
                if (this.measurementValueRange == value || (value == null))
                {
                    return;
                }

                this.measurementValueRange = value;
                this.RaisePropertyChanged(nameof(this.MeasurementValueRange));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is measure range updated
        /// </summary>
        public bool IsMeasRangeUpdated
        {
            get
            {
                return this.isMeasRangeUpdated;
            }

            set
            {
                if (this.isMeasRangeUpdated == value)
                {
                    return;
                }

                // Set together with TriggerLevelUpdated by an auto-set pass and cleared again by
                // UpdateMeasurementValues on the following cycle.
                this.isMeasRangeUpdated = value;
                this.RaisePropertyChanged(nameof(this.IsMeasRangeUpdated));
            }
        }

        /// <summary>
        /// Gets or sets the CW/Scope mode state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        [Settings(Binding = "PulsedMode", ControlType = "TwoButtonState", Name = "Mode", Node = "Display", MethodToCall = "SetPulseMode", Index = 9, ToggleBtnLeft = "CW", ToggleBtnRight = "ScopeCap", BindingEnable = "PulseModeChangeDone", EnableDisabling = true)]
        public override PM103PhotoState PulsedMode
        {
            get
            {
                return this.pulsedMode;
            }

            set
            {
                if (this.pulsedMode == value)
                {
                    return;
                }

                this.pulsedMode = value;
                // Entering Scope hides the auto-range toggle (its visibility binds to
                // EnableAutoRange), turns AccelerationMode off and shows the Autoset button
                // through AutoSetup; returning to CW reverses all three.
                this.EnableAutoRange = this.pulsedMode != PM103PhotoState.Scope;
                this.AccelerationMode = this.pulsedMode != PM103PhotoState.Scope;
                this.AutoSetup = this.pulsedMode == PM103PhotoState.Scope;
                this.RaisePropertyChanged(nameof(this.PulsedMode));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [pulse mode change done].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [pulse mode change done]; otherwise, <c>false</c>.
        /// </value>
        public bool PulseModeChangeDone
        {
            get
            {
                return this.pulseModeChangeDone;
            }

            set
            {
                if (this.pulseModeChangeDone == value)
                {
                    return;
                }

                // This is the BindingEnable of the mode toggle: SetPulseMode clears it before
                // queuing a switch and SetCWState or SetScopeState set it back as their last step,
                // so the toggle stays disabled while a switch is pending.
                this.pulseModeChangeDone = value;
                this.RaisePropertyChanged(nameof(this.PulseModeChangeDone));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is automatic setup.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is automatic setup; otherwise, <c>false</c>.
        /// </value>
        [Settings(Binding = "AutoSetup", ControlType = "Button", MethodToCall = "StartPeakSearch", Name = "Autoset", Node = "Device", BindingVisibility = "AutoSetup", Index = 0)]
        public bool AutoSetup
        {
            get
            {
                return this.autoSetup;
            }

            set
            {
                if (this.autoSetup == value)
                {
                    return;
                }

                // Also serves as the visibility binding of the Autoset button, so it is true
                // exactly while PulsedMode is Scope.
                this.autoSetup = value;
                this.RaisePropertyChanged(nameof(this.AutoSetup));
            }
        }

        /// <summary>
        /// Gets or sets the container trigger level
        /// </summary>
        [Settings(Binding = nameof(TriggerLevel), ControlType = "NumericInput", MethodToCall = "SetTriggerLevel", Name = "TriggerLevel", Node = "Device", Mask = "nnn", IsUpdated = nameof(TriggerLevelUpdated), Index = 6)]
        public override LimitedDouble TriggerLevel
        {
            get
            {
                return this.triggerLevel;
            }

            set
            {
                if (this.triggerLevel == value)
                {
                    return;
                }

                // Copies Value and both bounds into the existing triggerLevel object instead of
                // replacing it, so holders of the old reference see the new numbers; IsUsed is not
                // copied and keeps its current value.
                this.triggerLevel.Value = value.Value;
                this.triggerLevel.LowerBound = value.LowerBound;
                this.triggerLevel.UpperBound = value.UpperBound;
                this.RaisePropertyChanged(nameof(this.TriggerLevel));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [trigger level updated].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [trigger level updated]; otherwise, <c>false</c>.
        /// </value>
        public bool TriggerLevelUpdated
        {
            get
            {
                return this.triggerLevelUpdated;
            }

            set
            {
                if (this.triggerLevelUpdated == value)
                {
                    return;
                }

                // Marks the trigger level as changed by the device after an auto-set pass; it
                // stays true for one measurement cycle, until UpdateMeasurementValues posts the
                // reset.
                this.triggerLevelUpdated = value;
                this.RaisePropertyChanged(nameof(this.TriggerLevelUpdated));
            }
        }

        /// <summary>
        /// Gets or sets the trigger sources.
        /// </summary>
        /// <value>
        /// The trigger sources.
        /// </value>
        public List<TriggerSourceType> TriggerSources { get; set; } = new List<TriggerSourceType>
        {
            TriggerSourceType.Internal,
            TriggerSourceType.External
        };

        /// <summary>
        /// Gets or sets the trigger source.
        /// </summary>
        /// <value>
        /// The trigger source.
        /// </value>
        [Settings(Binding = nameof(TriggerSource), ControlType = "ComboBox", Name = "TriggerSource", Node = "Device", MethodToCall = "SetTriggerSource", Source = "TriggerSources", Index = 5, BindingVisibility = "TriggerSourceVisible")]
        public TriggerSourceType TriggerSource
        {
            get
            {
                return this.triggerSource;
            }

            set
            {
                if (this.triggerSource == value)
                {
                    return;
                }

                // Only the stored selection changes here; SetTriggerSource writes the matching pin
                // mode to the device, and updateTriggerSource copies the device's pin mode back
                // into this property.
                this.triggerSource = value;
                this.RaisePropertyChanged(nameof(this.TriggerSource));
            }
        }

        /// <summary>
        /// Gets or sets the triggers.
        /// </summary>
        /// <value>
        /// The triggers.
        /// </value>
        public List<TriggerType> Triggers { get; set; } = new List<TriggerType>
        {
            TriggerType.Normal,
            TriggerType.Auto
        };

        /// <summary>
        /// Gets or sets the trigger mode
        /// </summary>
        [Settings(Binding = nameof(Trigger), ControlType = "ComboBox", Name = "TriggerMode", Node = "Device", MethodToCall = "SetAutoTrigger", Source = "Triggers", Index = 4, BindingVisibility = "TriggerSourceVisible")]
        public TriggerType Trigger
        {
            get
            {
                return this.trigger;
            }

            set
            {
                if (this.trigger == value)
                {
                    return;
                }

                // Stores the selection only; the isAutoTrigger flag that GetArrayData reads
                // follows through the queued action in SetAutoTrigger or the forced Auto in
                // StartPeakSearch.
                this.trigger = value;
                this.RaisePropertyChanged(nameof(this.Trigger));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [trigger source visible].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [trigger source visible]; otherwise, <c>false</c>.
        /// </value>
        public bool TriggerSourceVisible
        {
            get
            {
                return this.triggerSourceVisible;
            }

            set
            {
                if (this.triggerSourceVisible == value)
                {
                    return;
                }

                // Set true by SetScopeState and false by SetCWState; both the trigger source and
                // the trigger mode combo boxes bind their visibility to it.
                this.triggerSourceVisible = value;
                this.RaisePropertyChanged(nameof(this.TriggerSourceVisible));
            }
        }

        /// <summary>
        /// Gets or sets the averaging ms.
        /// </summary>
        /// <value>
        /// The averaging ms.
        /// </value>
        [Settings(Binding = nameof(AveragingMS), ControlType = "NumericInput", Name = "AveragingMS", Node = "Device", MethodToCall = "SetAveragingMS", Mask = "MIN", Index = 7, WarningText = "AveragingInfo", Saved = true)]
        public LimitedDouble AveragingMS
        {
            get
            {
                return this.averagingMS;
            }

            set
            {
                if (this.averagingMS == value)
                {
                    return;
                }

                // Copies Value and bounds into the existing averagingMS object, as the
                // TriggerLevel setter does, leaving IsUsed unchanged.
                this.averagingMS.Value = value.Value;
                this.averagingMS.LowerBound = value.LowerBound;
                this.averagingMS.UpperBound = value.UpperBound;
                this.RaisePropertyChanged(nameof(this.AveragingMS));
            }
        }

        /// <summary>
        /// Gets or sets the time base.
        /// </summary>
        /// <value>
        /// The time base.
        /// </value>
        [Settings(Binding = nameof(TimeBase), ControlType = "NumericInput", Name = "TimeBase", Node = "Device", MethodToCall = "SetTimeBase", Mask = "{double:10.0}", Index = 8, Saved = true)]
        public LimitedDouble TimeBase
        {
            get
            {
                return this.timeBase;
            }

            set
            {
                if (this.timeBase == value)
                {
                    return;
                }

                // Copies into the existing timeBase object; the device unit internTimeBase is
                // derived separately in SetTimeBase.
                this.timeBase.Value = value.Value;
                this.timeBase.LowerBound = value.LowerBound;
                this.timeBase.UpperBound = value.UpperBound;
                this.RaisePropertyChanged(nameof(this.TimeBase));
            }
        }

        /// <summary>
        /// Gets or sets the horizontal position.
        /// </summary>
        /// <value>
        /// The horizontal position.
        /// </value>
        [Settings(Binding = nameof(HorizontalPosition), ControlType = "NumericInput", Name = "HorizontalPosition", Node = "Device", MethodToCall = "SetHorizontalPos", Mask = "MIN", Index = 9, Saved = true)]
        public LimitedDouble HorizontalPosition
        {
            get
            {
                return this.horizontalPosition;
            }

            set
            {
                if (this.horizontalPosition == value)
                {
                    return;
                }

                // Copies into the existing horizontalPosition object; SetHorizontalPos derives the
                // device unit internTrgHorzPos.
                this.horizontalPosition.Value = value.Value;
                this.horizontalPosition.LowerBound = value.LowerBound;
                this.horizontalPosition.UpperBound = value.UpperBound;
                this.RaisePropertyChanged(nameof(this.HorizontalPosition));
            }
        }

        /// <summary>
        /// Gets or sets the signal shapes.
        /// </summary>
        /// <value>
        /// The signal shapes.
        /// </value>
        public List<SignalShapeType> SignalShapes { get; set; } = new List<SignalShapeType>
        {
            SignalShapeType.Sine,
            SignalShapeType.Rectangle,
            SignalShapeType.Triangle
        };

        /// <summary>
        /// Gets or sets the container signal shape
        /// </summary>
        [Settings(Binding = nameof(SignalShape), ControlType = "ComboBox", Name = "SignalShape", Node = "Device", MethodToCall = "SetSignalShape", Source = "SignalShapes", Index = 4, BindingVisibility = "SignalShapeVisible")]
        public SignalShapeType SignalShape
        {
            get
            {
                return this.signalShape;
            }

            set
            {
                if (this.signalShape == value)
                {
                    return;
                }

                // The device only distinguishes two filter settings, so a stored Triangle is
                // written like Sine and read back as Sine by updateSignalShape.
                this.signalShape = value;
                this.RaisePropertyChanged(nameof(this.SignalShape));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [signal shape visible].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [signal shape visible]; otherwise, <c>false</c>.
        /// </value>
        public bool SignalShapeVisible
        {
            get
            {
                return this.signalShapeVisible;
            }

            set
            {
                if (this.signalShapeVisible == value)
                {
                    return;
                }

                // Both mode switches in this class set this false, so the signal shape box stays
                // hidden in CW and in Scope.
                this.signalShapeVisible = value;
                this.RaisePropertyChanged(nameof(this.SignalShapeVisible));
            }
        }

        /// <summary>
        /// Gets or sets the frequency range.
        /// </summary>
        /// <value>
        /// The frequency range.
        /// </value>
        public double FrequencyRange { get; set; } = 999.0;

        /// <summary>
        /// Gets or sets a value indicating whether [enable automatic range].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable automatic range]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableAutoRange
        {
            get
            {
                return this.enableAutoRange;
            }

            set
            {
                if (this.enableAutoRange == value)
                {
                    return;
                }

                // Driven by the PulsedMode setter: false in Scope, true otherwise.
                this.enableAutoRange = value;
                this.RaisePropertyChanged(nameof(this.EnableAutoRange));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ranging.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is ranging; otherwise, <c>false</c>.
        /// </value>
        [Settings(Binding = "AutoRange", MethodToCall = "SetAutoRange", ControlType = "ToggleButtonOnOff", Name = "AutoRange", Node = "Device", BindingVisibility = "EnableAutoRange", Index = 3)]
        public override bool AutoRange
        {
            get
            {
                return this.autoRange;
            }

            set
            {
                if (this.autoRange == value)
                {
                    return;
                }

                // Changes only the stored flag; SetCWState and SetScopeState push auto range to
                // the device, and SetScopeState saves this value to oldAutoRangeValue before
                // forcing it off.
                this.autoRange = value;
                this.RaisePropertyChanged(nameof(this.AutoRange));
            }
        }

        /// <summary>
        /// Gets or sets the meas frequency.
        /// </summary>
        /// <value>
        /// The meas frequency.
        /// </value>
        [Measurement(Name = "Frequency", Binding = "MeasFrequency", Unit = "Hz", Range = "FrequencyRange", PropertyType = typeof(double), ClassType = typeof(Sensor), UseForMonitoring = false)]
        public double MeasFrequency { get; set; }

        /// <summary>
        /// Set to true by SetAveragingMS, SetTimeBase, SetHorizontalPos and StartPeakSearch
        /// together with raising ScopeSettingsChanged; nothing in this class sets it back to false.
        /// </summary>
        public bool SettingsChanged { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is triggered.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is triggered; otherwise, <c>false</c>.
        /// </value>
        public bool IsTriggered
        {
            get
            {
                return this.isTriggered;
            }

            set
            {
                if (this.isTriggered == value)
                {
                    return;
                }

                // Written from GetArrayData through the UI dispatcher; UpdateMeasurementScopeMode
                // reads the backing field and publishes a NaN frequency while it is false.
                this.isTriggered = value;
                this.RaisePropertyChanged(nameof(this.IsTriggered));
            }
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// The frequency updatewatcher
        /// </summary>
        private Stopwatch frequencyUpdatewatcher = new Stopwatch();

        /// <summary>
        /// The watch new data hardware mode
        /// </summary>
        private Stopwatch watchNewDataHardwareMode = new Stopwatch();

        /// <summary>
        /// The watch for update message
        /// </summary>
        private Stopwatch watchForUpdateMessage = new Stopwatch();

        /// <summary>
        /// The old automatic range value
        /// </summary>
        private bool oldAutoRangeValue = true;

        /// <summary>
        /// The intern HWD mode
        /// </summary>
        protected bool internHwdMode = true;

        /// <summary>
        /// The intern averaging
        /// </summary>
        protected double internAveraging = 1;

        /// <summary>
        /// The intern time base
        /// </summary>
        protected double internTimeBase = 100;

        /// <summary>
        /// The intern TRG horz position
        /// </summary>
        protected double internTrgHorzPos = 1;

        /// <summary>
        /// The pulse mode change done
        /// </summary>
        private bool pulseModeChangeDone = true;

        /// <summary>
        /// The container trigger level
        /// </summary>
        private LimitedDouble triggerLevel = new LimitedDouble()
        {
            LowerBound = 0,
            Value = 1,
            UpperBound = 100,
            IsUsed = false
        };

        /// <summary>
        /// The averaging ms
        /// </summary>
        private LimitedDouble averagingMS = new LimitedDouble()
        {
            LowerBound = 0.01,
            Value = 0.01,
            UpperBound = 1,
            IsUsed = false
        };

        /// <summary>
        /// The time base
        /// </summary>
        private LimitedDouble timeBase = new LimitedDouble()
        {
            LowerBound = 1,
            Value = 1,
            UpperBound = 1000,
            IsUsed = false
        };

        /// <summary>
        /// The horizontal position
        /// </summary>
        private LimitedDouble horizontalPosition = new LimitedDouble()
        {
            LowerBound = 1,
            Value = 1,
            UpperBound = 1000,
            IsUsed = false
        };

        /// <summary>
        /// The enable automatic range
        /// </summary>
        private bool enableAutoRange = true;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ThermoScope"/> class.
        /// </summary>
        /// <param name="powerMeter">The power meter.</param>
        /// <param name="device">The device</param>
        /// <param name="chIndex">IndexOfChannel</param>
        public ThermoScope(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
            : base(powerMeter, device, chIndex, logger)
        {
            // Each buffer holds 10000 samples. maxCount is internTimeBase × 100 and SetTimeBase
            // caps internTimeBase at 100, so a full trace of 100 × 100 = 10000 samples fits.
            this.arrayTimeStamps = new float[10000];
            this.arrayValues = new float[10000];
            this.localArrayTimeStamps = new float[10000];
            this.localArrayValues = new float[10000];
            this.arrayPower = new float[10000];
            // All three stopwatches start at construction, so the first 125 ms publish interval,
            // the 4 s missed-data warning and the 500 ms auto-trigger timeout count from object
            // creation.
            this.frequencyUpdatewatcher.Start();
            this.watchNewDataHardwareMode.Start();
            this.watchForUpdateMessage.Start();
            this.TriggerSource = TriggerSourceType.Internal;
            // Field initializers have already run, so averagingMS is 0.01 and internTimeBase is
            // 100. TimeBase becomes 1 to 100 with value 0.01 × 100 × 100 = 100, and
            // HorizontalPosition becomes 0.01 to 99.99 with value 0.01 × 1 = 0.01.
            this.TimeBase.LowerBound = this.averagingMS.Value * 100;
            this.TimeBase.UpperBound = this.averagingMS.Value * 100 * 100;
            this.TimeBase.Value = this.averagingMS.Value * 100 * this.internTimeBase;
            this.HorizontalPosition.LowerBound = this.averagingMS.Value;
            this.HorizontalPosition.UpperBound = this.averagingMS.Value * 9999;
            this.HorizontalPosition.Value = this.averagingMS.Value * this.internTrgHorzPos;

            // Starts in hardware-trigger acquisition, so the first scope cycle uses
            // confVoltageMeasurementSequenceHWTrigger.
            this.internHwdMode = true;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the measurements.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            // With the meter disconnected, the cycle does nothing, including leaving any pending
            // trigger-level marker set.
            if (!this.PowerMeter.IsConnected())
            {
                return;
            }

            if (this.PulsedMode == PM103PhotoState.CW)
            {
                this.UpdateMeasurementsCWMode();
                // A true result from UpdateHeadTemperature restarts the voltage measurement, but
                // only when this is the only connected sensor. In Scope mode RestartMeasurement
                // sends no commands and only re-arms the hardware-trigger flags.
                if (this.UpdateHeadTemperature())
                {
                    if (this.PowerMeter.ConnectedSensors == 1)
                    {
                        this.RestartMeasurement("Voltage");
                    }
                }
            }
            else if (this.PulsedMode == PM103PhotoState.Scope)
            {
                this.UpdateMeasurementScopeMode();
                if (this.UpdateHeadTemperature())
                {
                    if (this.PowerMeter.ConnectedSensors == 1)
                    {
                        this.RestartMeasurement("Voltage");
                    }
                }
            }

            // The markers set by an auto-set pass are cleared one cycle later, asynchronously on
            // the UI thread, so each auto-set result is flagged for a single cycle.
            if (this.TriggerLevelUpdated)
            {
                Common.FireAsyncActionOnUI(() =>
                {
                    this.TriggerLevelUpdated = false;
                    this.IsMeasRangeUpdated = false;
                }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Gets the array data.
        /// </summary>
        /// <param name="avrg">The avrg.</param>
        /// <param name="countMeasArray">The count measure array.</param>
        /// <param name="maxCount">The maximum count.</param>
        /// <returns></returns>
        protected int GetArrayData(uint avrg, uint countMeasArray, uint maxCount)
        {
            string ch = string.Empty;
            if (this.PowerMeter.Channels > 1)
            {
                ch = this.ChannelIndex.ToString();
            }

            try
            {
                Thread.Sleep(30);
                int errorKey;
                short mcrr;

                // When internHwdMode is false (after ForcePulseSnapshotOnRun or OnStop) a plain
                // sequence is configured and IsTriggered is cleared. Otherwise a
                // hardware-triggered sequence is configured with the trigger position in device
                // units.
                if (!this.internHwdMode)
                {
                    this.device.confVoltageMeasurementSequence(avrg, this.ChannelIndex);
                    Common.FireActionOnUI(() =>
                    {
                        this.IsTriggered = false;
                    }, DispatcherPriority.Normal);
                }
                else
                {
                    // The cast truncates: an internTrgHorzPos of 50.7 is sent as 50.
                    uint trgHorzPosTime = (uint)this.internTrgHorzPos;
                    this.device.confVoltageMeasurementSequenceHWTrigger(this.ChannelIndex, avrg, trgHorzPosTime, this.ChannelIndex);
                }

                // A disconnect after configuration returns PUSLE_MODE_STOPPED, which makes
                // UpdateMeasurementScopeMode skip processing and publishing.
                Thread.Sleep(15);
                if (!this.PowerMeter.IsConnected())
                {
                    return PUSLE_MODE_STOPPED;
                }

                // Clears the first maxCount entries so that a timed-out or partial read leaves
                // zeros. A zero at timestamp index 4 is what UpdateMeasurementScopeMode treats as
                // missed data.
                for (int i = 0; i < maxCount; i++)
                {
                    this.localArrayTimeStamps[i] = 0;
                    this.localArrayValues[i] = 0;
                }

                // errorKey from this write is overwritten by the first register read, since the
                // loop below always runs at least once.
                errorKey = this.device.writeRaw("INIT");

                mcrr = 0;
                // waitTime counts polls. triggerForced records that the trigger bit was seen.
                // forcedTriggerAuto records that a forced trigger was sent. watchUpdateStarted
                // allows a forced trigger until a real trigger is seen. isMessageShowing and
                // isIsTriggeredSet keep each status update to one occurrence per acquisition.
                int waitTime = 0;
                bool triggerForced = false;
                bool timerTriggerIsSet = false;
                bool forcedTriggerAuto = false;
                bool watchUpdateStarted = true;
                bool isMessageShowing = false;
                bool isIsTriggeredSet = false;

                // The loop ends when bit 512 of register 4 is set or after 1010 polls. With the 10
                // ms sleep per not-ready poll that is at least about 10.1 s, or about 25 s on
                // serial devices with their extra 15 ms.
                while ((waitTime < 1010) && ((mcrr & 512) == 0))
                {
                    if (this.PowerMeter.IsSerialDevice)
                    {
                        Thread.Sleep(15);
                    }

                    // A nonzero driver result ends the acquisition at once and is returned to the
                    // caller as the error code.
                    errorKey = this.device.readRegister(4, out mcrr);
                    if (errorKey != 0)
                    {
                        this.logger.SaveOnLogfile("Error on register condition: " + errorKey);
                        Common.FireActionOnUI(() =>
                        {
                            this.IsTriggered = false;
                        }, DispatcherPriority.Normal);
                        return errorKey;
                    }

                    if ((mcrr & 512) == 0)
                    {
                        Thread.Sleep(10);
                    }

                    // After 25 polls without a trigger being seen, IsTriggered is cleared once; if
                    // the trigger bit was seen first, this step is skipped because that branch
                    // also sets isIsTriggeredSet.
                    if (waitTime >= 25 && !isIsTriggeredSet)
                    {
                        Common.FireActionOnUI(() =>
                        {
                            this.IsTriggered = false;
                        }, DispatcherPriority.Normal);
                        isIsTriggeredSet = true;
                    }

                    // The first poll with bit 32 clear marks the channel as triggered and clears
                    // watchUpdateStarted, so the auto-trigger branch below will no longer force a
                    // trigger for this acquisition.
                    if (((mcrr & 32) == 0x0) && !triggerForced)
                    {
                        Common.FireActionOnUI(() =>
                        {
                            this.IsTriggered = true;
                        }, DispatcherPriority.Normal);

                        isIsTriggeredSet = true;
                        watchUpdateStarted = false;
                        triggerForced = true;
                    }

                    // Bit 256 clear throws; the catch below logs it and rethrows it as an
                    // ExternalException, so the sensor-missing message reaches only the log file.
                    if ((mcrr & 256) == 0x0)
                    {
                        Common.FireActionOnUI(() =>
                        {
                            this.IsTriggered = false;
                        }, DispatcherPriority.Normal);
                        throw new Exception("No sensor connected.");
                    }

                    waitTime++;

                    // Checked on every poll, so SetTimeBase, SetTriggerLevel,
                    // StopScopeModeImmediatly and the other setters that raise breakHwdMode end a
                    // pending wait within one poll.
                    if (this.breakHwdMode || !this.PowerMeter.IsConnected())
                    {
                        Common.FireActionOnUI(() =>
                        {
                            this.IsTriggered = false;
                        }, DispatcherPriority.Normal);
                        return PUSLE_MODE_STOPPED;
                    }

                    if (this.isAutoTrigger)
                    {
                        // In Auto trigger mode, once 500 ms have passed since the previous
                        // acquisition ended and no trigger was seen, a single forced trigger is
                        // sent and waitTime is reset, which gives the forced capture a fresh
                        // budget of 1010 polls.
                        if (this.watchForUpdateMessage.Elapsed.TotalMilliseconds >= millisecondstoWait && watchUpdateStarted && !forcedTriggerAuto)
                        {
                            this.device.writeRaw("TRIGer:ARRay:FORce");
                            waitTime = 0;
                            forcedTriggerAuto = true;
                            watchUpdateStarted = false;
                        }
                    }
                    else
                    {
                        // In Normal trigger mode nothing is forced; after 2.5 s the status bar
                        // shows the waiting message once, and it is cleared after the loop.
                        if (this.watchForUpdateMessage.Elapsed.TotalMilliseconds >= millisecondstoWaitForUpdateMessage && !isMessageShowing)
                        {
                            this.logger.DisplayOnStatusBar("DataIsComingIn", Category.Info);
                            isMessageShowing = true;
                        }
                    }
                }

                // Restarted here, so the 500 ms and 2.5 s thresholds of the next acquisition count
                // from the end of this one.
                this.watchForUpdateMessage.Restart();
                if (isMessageShowing)
                {
                    this.logger.DisplayOnStatusBar(string.Empty, Category.Info);
                }

                // On timeout errorKey is 0, because any nonzero register read already returned.
                // The caller therefore processes the zeroed buffers, sees timestamp 4 at 0 and
                // keeps the previous good trace instead.
                if ((mcrr & 512) == 0)
                {
                    Common.FireActionOnUI(() =>
                    {
                        this.IsTriggered = false;
                    }, DispatcherPriority.Normal);
                    return errorKey;
                }

                // A break request or disconnect that arrives just as the data becomes ready still
                // discards this acquisition.
                if (this.breakHwdMode || !this.PowerMeter.IsConnected())
                {
                    Common.FireActionOnUI(() =>
                    {
                        this.IsTriggered = false;
                    }, DispatcherPriority.Normal);
                    return PUSLE_MODE_STOPPED;
                }

                // In hardware mode with Auto trigger, the channel counts as triggered only when
                // the capture was not forced; in Normal mode IsTriggered keeps whatever the loop
                // set.
                if (this.internHwdMode)
                {
                    Common.FireActionOnUI(() =>
                    {
                        if (this.isAutoTrigger)
                        {
                            this.IsTriggered = !forcedTriggerAuto;
                        }
                    }, DispatcherPriority.Normal);

                    // Channel 1's samples come through the first value buffer argument and any
                    // other channel's through the second; the unused slot is passed as null.
                    if (this.ChannelIndex == 1)
                    {
                        this.device.getMeasurementSequence(countMeasArray, this.localArrayTimeStamps, this.localArrayValues, null);
                    }
                    else
                    {
                        this.device.getMeasurementSequence(countMeasArray, this.localArrayTimeStamps, null, this.localArrayValues);
                    }
                }
                else
                {
                    if (this.ChannelIndex == 1)
                    {
                        this.device.getMeasurementSequence(countMeasArray, this.localArrayTimeStamps, this.localArrayValues, null);
                    }
                    else
                    {
                        this.device.getMeasurementSequence(countMeasArray, this.localArrayTimeStamps, null, this.localArrayValues);
                    }

                    Common.FireActionOnUI(() =>
                    {
                        this.IsTriggered = false;
                    }, DispatcherPriority.Normal);
                }
            }
            catch (Exception ex)
            {
                // The call parameters are logged before the original exception, so a failed
                // sequence can be matched to its averaging, trigger position and sample count.
                this.logger.SaveOnLogfile("avrg: " + avrg);
                this.logger.SaveOnLogfile("internTrgHorzPos: " + this.internTrgHorzPos);
                this.logger.SaveOnLogfile("countMeasArray: " + countMeasArray);

                this.logger.SaveOnLogfile(ex.ToString());

                // Every failure inside the try, including the sensor-missing exception, reaches
                // the caller as this ExternalException.
                throw new System.Runtime.InteropServices.ExternalException("Error getting array data from PM103.");
            }

            // 0 also results from a timeout, so callers cannot tell a timeout from success by this
            // value alone.
            return 0;
        }

        /// <summary>
        /// Updates the measurement a scope mode.
        /// </summary>
        protected virtual void UpdateMeasurementScopeMode(bool immediatly = false)
        {
            // Converts device units to call arguments. For example, internTimeBase 50 and
            // internAveraging 5 request 50 sequence entries with averaging 5 and clear and process
            // maxCount = 5000 samples.
            uint countMeasArray = (uint)this.internTimeBase;
            uint averageCount = (uint)this.internAveraging;
            uint maxCount = (uint)this.internTimeBase * 100;
            int errorKey = this.GetArrayData(averageCount, countMeasArray, maxCount);
            // The acquisition is always aborted and breakHwdMode reset, even after a stop, so one
            // break request cancels exactly one acquisition.
            this.device.writeRaw("ABOR");
            this.breakHwdMode = false;

            // A stopped acquisition publishes nothing and keeps the last good trace.
            if (errorKey == PUSLE_MODE_STOPPED)
            {
                return;
            }

            float maxV = float.MinValue;
            float minV = float.MaxValue;
            bool missedData = false;

            // A timestamp of at most 0.01 at index 4 marks the capture as missed; zeroed buffers
            // from a timeout always fall in this case.
            if (this.localArrayTimeStamps[4] <= 0.01)
            {
                missedData = true;
            }

            // Good data is saved as the last-good trace; missed data is replaced by the last-good
            // trace, so the display keeps showing the previous capture.
            if (!missedData)
            {
                this.logger.DisplayOnStatusBar(string.Empty, Category.Info, string.Empty);
                Array.Copy(this.localArrayTimeStamps, this.arrayTimeStamps, maxCount);
                Array.Copy(this.localArrayValues, this.arrayValues, maxCount);
            }
            else
            {
                Array.Copy(this.arrayTimeStamps, this.localArrayTimeStamps, maxCount);
                Array.Copy(this.arrayValues, this.localArrayValues, maxCount);
            }

            if (!this.PowerMeter.IsConnected())
            {
                return;
            }

            float area = 0f;
            // The timestamp at index 1 is used as the step width for every area segment.
            float pulseDuration = this.localArrayTimeStamps[1];

            for (int i = 0; i < maxCount; i++)
            {
                float time = this.localArrayTimeStamps[i];
                float v = this.localArrayValues[i];

                // arrayPower gets the raw voltage divided by the responsivity, without attenuation
                // or unit conversion.
                this.arrayPower[i] = v / (float)this.currentlySetResponsivity;
                // Converts the sample in place. Index i+1 is converted only in the next iteration,
                // so the area step below still reads a raw voltage there; converting ahead would
                // corrupt the area.
                this.localArrayValues[i] = this.DetermineMeasurementValuesGivenLastVoltageValue(v);

                // One NaN sample sets both extremes to NaN, and because the guard also tests maxV,
                // they stay NaN for the rest of the trace.
                if (!float.IsNaN(v) && !float.IsNaN(maxV))
                {
                    if (v > maxV)
                    {
                        maxV = v;
                    }

                    if (v < minV)
                    {
                        minV = v;
                    }
                }
                else
                {
                    maxV = float.NaN;
                    minV = float.NaN;
                }

                ////If value in user defined time-range, area is calculated between the current and next timestamps.
                if (i + 1 < maxCount)
                {
                    // Once the area has become infinite, no further segments are added.
                    if (!float.IsInfinity(area))
                    {
                        float timeNext = this.localArrayTimeStamps[i + 1];
                        // Only segments that lie fully inside timeStart to timeEnd, set through
                        // SetStartAndEndTimes, contribute to the area.
                        if (time >= this.timeStart && timeNext <= this.timeEnd)
                        {
                            float powerV = v / (float)this.currentlySetResponsivity;
                            // Both ends of the segment are raw voltages divided by responsivity,
                            // and the area of each segment is computed by PhotoPM103.ComputeArea.
                            float nextPowerV = this.localArrayValues[i + 1] / (float)this.currentlySetResponsivity;
                            area += PhotoPM103.ComputeArea(powerV, nextPowerV, pulseDuration);
                        }
                    }
                }

                // A disconnect stops the loop, leaving the rest of the buffer unconverted.
                if (!this.PowerMeter.IsConnected())
                {
                    break;
                }
            }

            if (this.autoSetStarted)
            {
                // Auto-set asks for a range 10% above the peak; for example, a peak of 2.0 V
                // requests 2.2, and the device then reports the range it actually chose.
                double triggerMinimalValue = Math.Abs(maxV) * 1.1;
                this.device.setVoltageRange(triggerMinimalValue, this.ChannelIndex);

                double range;
                this.device.getVoltageRange(0, out range, this.ChannelIndex);
                // The threshold is the peak as a percentage of the actual range minus 10: a peak
                // of 2.0 in a range of 3.0 gives 2 × 100 / 3 − 10 ≈ 56.7.
                double threshold = (maxV * 100.0f / range) - 10;

                ////Value below min. Trigger Level is honored by device but 3% should be set to trigger pulses in low amplitudes.
                if (!(threshold > 3))
                {
                    // Small peaks give low or negative thresholds; for example, a peak of 0.05 in
                    // a range of 3 gives −8.3, which is raised to 3. A NaN peak also lands here,
                    // since the negated comparison is true for NaN.
                    threshold = 3;
                }

                this.device.setPeakThreshold(threshold, this.ChannelIndex);
                Common.FireActionOnUI(() =>
                {
                    this.TriggerLevelUpdated = true;
                    this.IsMeasRangeUpdated = true;
                }, DispatcherPriority.Normal);

                // Sends the new range and trigger level to the settings view.
                this.updateSettings(true);
                // Auto-set runs for two consecutive acquisitions (autosetMaxInterations = 2), so
                // the second pass refines the range chosen by the first.
                this.autoSetCounter++;

                if (this.autoSetCounter >= autosetMaxInterations)
                {
                    this.autoSetStarted = false;
                }
            }

            // Every 4 s at most, a missed capture in the current cycle raises a warning on the
            // status bar.
            if (this.watchNewDataHardwareMode.Elapsed.TotalSeconds >= 4)
            {
                if (missedData)
                {
                    this.logger.DisplayOnStatusBar("PulseDataInvalid", Category.Warn, this.PowerMeter.CustomName);
                }

                this.watchNewDataHardwareMode.Restart();
            }

            if (!this.PowerMeter.IsConnected())
            {
                return;
            }

            // Results are published at most every 1000 / 8 = 125 ms while this meter is selected;
            // the immediatly flag from ForcePulseSnapshotOnStop publishes at once.
            if (((this.PowerMeter.Selected && (this.frequencyUpdatewatcher.ElapsedMilliseconds >= millisecondstoWaitForFrequency / 8)) || immediatly))
            {
                double frq = 0;
                // Publishing returns to hardware-trigger mode, which ends a one-shot software
                // snapshot started by ForcePulseSnapshotOnRun or OnStop.
                this.internHwdMode = true;
                this.determineNewMeasurementValueType();
                // The frequency is published as 0 while triggered and NaN otherwise; no frequency
                // is computed here.
                if (!this.isTriggered)
                {
                    frq = double.NaN;
                }

                Common.FireActionOnUI(() =>
                {
                    this.MeasFrequency = frq;
                    // The tuple carries references to this object's arrays, not copies, so the
                    // next acquisition writes into the same buffers.
                    this.OnUpdateArrayMeasurement(new Tuple<uint, float, float[], float[], float[]>(maxCount, area, this.localArrayTimeStamps, this.localArrayValues, this.arrayPower));
                }, DispatcherPriority.Normal);
                this.frequencyUpdatewatcher.Restart();
            }
        }

        /// <summary>
        /// Determines the measurement values given last voltage value.
        /// </summary>
        /// <param name="baseMeasurementValue">The base measurement value.</param>
        private float DetermineMeasurementValuesGivenLastVoltageValue(float baseMeasurementValue)
        {
            // Worked example: a voltage of 0.5 with responsivity 0.25 gives 2; an attenuation of
            // 10 dB multiplies by 10^(10 / 10) = 10, giving 20.
            float calibratedPower = ((baseMeasurementValue / (float)this.currentlySetResponsivity) * (float)Math.Pow(10, this.Attenuation.Value / 10));

            if (this.measurementType.Equals("Power"))
            {
                return calibratedPower;
            }
            else if (this.measurementType.Equals("PowerdBm"))
            {
                if (calibratedPower > 0)
                {
                    // Converts watts to dBm through milliwatts: 20 × 1000 = 20000, and 10 ×
                    // log10(20000) ≈ 43.0. A value of zero or less has no logarithm and returns
                    // negative infinity.
                    return 10.0f * (float)Math.Log10(calibratedPower * 1000);
                }
                else
                {
                    return float.NegativeInfinity;
                }
            }
            else if (this.measurementType.Equals("Irradiance"))
            {
                // Power divided by BeamArea, scaled by 100.
                return (calibratedPower / (float)this.BeamArea) * 100;
            }
            else
            {
                // Any other measurement type publishes the raw voltage unchanged.
                return baseMeasurementValue;
            }
        }

        /// <summary>
        /// Updates the measurement values in the CW mode.
        /// </summary>
        private void UpdateMeasurementsCWMode()
        {
            // && binds tighter than ||, so an empty range list refreshes the range on every call
            // even with auto range off; otherwise the refresh happens at most every 250 ms while
            // auto range is on.
            if (this.autoRange && this.watchAutoRange.Elapsed.TotalMilliseconds >= millisecondstoWait / 2 || this.MeasurementValueRangesForCompute.Count == 0)
            {
                this.UpdateConfiguredRangeValue();
                this.watchAutoRange.Restart();
            }

            // Serial and network devices get an extra 15 ms before each status query.
            if (this.PowerMeter.IsSerialDevice || this.PowerMeter.IsNetworkDevice)
            {
                Thread.Sleep(15);
            }

            double measurementValue = double.NaN;

            bool sendABorINIT = false;
            // The status query always includes the channel index, while the data query below adds
            // it only on multi-channel meters.
            this.device.writeRaw("FETC" + this.ChannelIndex + ":STAT?");
            StringBuilder vibo = new StringBuilder(252);
            uint n = 0;
            this.device.readRaw(vibo, 252, out n);

            ////0 is wait state (trigger wait), 1 is data return state.
            if (int.Parse(vibo.ToString()) == 1)
            {
                // A status reply of 1 means data is ready. Any other reply leaves the value NaN
                // and goes to the 5 s warning branch.
                string postFixCMD = string.Empty;
                if (this.PowerMeter.Channels > 1)
                {
                    postFixCMD = this.ChannelIndex.ToString();
                }

                this.device.writeRaw("FETC" + postFixCMD + "?");
                StringBuilder builder = new StringBuilder(512);
                this.device.readRaw(builder, 512, out n);
                bool isZeroOrOverRange = false;

                try
                {
                    int error = 0;
                    StringBuilder msg = new StringBuilder(2000);
                    // Any exception from the error query marks the reading as zero or over-range
                    // and skips parsing, so the value stays NaN.
                    this.device.errorQuery(out error, msg);
                }
                catch
                {
                    isZeroOrOverRange = true;
                }

                string result = builder.ToString();
                // The measurement is re-armed after any fetched reply, whether it parsed or not.
                sendABorINIT = true;

                if (!isZeroOrOverRange)
                {
                    // The device's infinity tokens, with or without a trailing dot, map to signed
                    // infinities.
                    if (result.Trim().Equals("-inf.") || result.Trim().Equals("-inf"))
                    {
                        measurementValue = double.NegativeInfinity;
                    }
                    else if (result.Trim().Equals("inf.") || result.Trim().Equals("inf"))
                    {
                        measurementValue = double.PositiveInfinity;
                    }
                    else
                    {
                        try
                        {
                            // Any reply containing "na" in any letter case counts as not-a-number.
                            if (result != null && result.ToLower().Contains("na"))
                            {
                                measurementValue = double.NaN;
                            }
                            else
                            {
                                double temp = Convert.ToDouble(result, CultureInfo.InvariantCulture);
                                // An exact zero is treated as no reading and becomes NaN.
                                if (Math.Abs(temp) < double.Epsilon)
                                {
                                    measurementValue = double.NaN;
                                }
                                else
                                {
                                    measurementValue = temp;
                                }
                            }
                        }
                        catch (SystemException)
                        {
                            // An unparsable reply also becomes NaN.
                            measurementValue = double.NaN;
                        }
                    }

                    // A parsed reading clears the status bar and restarts the 5 s pulse warning
                    // timer.
                    this.logger.DisplayOnStatusBar(string.Empty, Category.Info, string.Empty);
                    this.watchPulse.Restart();
                }
            }
            else
            {
                // The warning is repeated at most every 5 s while no data is ready.
                if (this.watchPulse.Elapsed.TotalSeconds >= 5)
                {
                    this.logger.DisplayOnStatusBar("PulseDataInvalid", Category.Warn, this.PowerMeter.CustomName);
                    this.watchPulse.Restart();
                }
            }

            // A value above both the channel's upper bound and the global maximum becomes +∞. NaN
            // fails both comparisons and passes through unchanged.
            if (measurementValue > this.VoltageMeasurementValue.UpperBound && measurementValue > MathRanges.MaxPossibleMeasuredValue)
            {
                measurementValue = double.PositiveInfinity;
            }

            // −∞ is reported only while the current range equals the first entry of the range list
            // and the value is below both lower bounds.
            if (this.MeasurementValueRangesForCompute.Count > 0 && (this.realMeasurementValueRange.Key.Equals(this.MeasurementValueRangesForCompute[0].Key)))
            {
                if (measurementValue < this.VoltageMeasurementValue.LowerBound && measurementValue < MathRanges.MinPossibleMeasuredValue)
                {
                    measurementValue = double.NegativeInfinity;
                }
            }

            bool useResult = false;

            // A valid value is used at once. NaN is published at most once per 1000 ms, so short
            // gaps keep the last value while a lasting gap still shows NaN.
            if (!double.IsNaN(measurementValue) || (this.watchValidValue.ElapsedMilliseconds >= millisecondstoWaitForFrequency))
            {
                this.LastMeasurementValidValue = measurementValue;
                useResult = true;
                this.watchValidValue.Restart();
            }

            if (useResult)
            {
                if (!this.PowerMeter.IsConnected())
                {
                    return;
                }

                double effValue;
                effValue = this.LastMeasurementValidValue;

                // Averaging feedback is handled before the new value joins the window.
                this.HandleAveragingFeedback();

                // The window keeps the newest Averaging.Value readings. With Averaging 4, the
                // first three cycles publish nothing and each cycle after that publishes the mean
                // of the last four.
                this.averagingVoltageHelperList.Add(effValue);
                while (this.averagingVoltageHelperList.Count > this.Averaging.Value)
                {
                    this.averagingVoltageHelperList.RemoveAt(0);
                }

                if (this.averagingVoltageHelperList.Count == this.Averaging.Value)
                {
                    // Stored as the channel voltage, then converted into the derived values and
                    // the selected measurement type.
                    double averagingVoltageCalculated = this.averagingVoltageHelperList.Sum() / this.Averaging.Value;

                    this.VoltageMeasurementValue.Value = averagingVoltageCalculated;

                    this.determineAdditionalMeasurementValuesGivenLastBaseValue(averagingVoltageCalculated);
                    this.determineNewMeasurementValueType();
                    if (this.PowerMeter is PMAnalog && this.device.IsUsingTLPMDriver())
                    {
                        if (this.PowerMeter is PMAnalog && this.AnalogVoltageValue != null && this.AnalogResponsivity != null)
                        {
                            // The analog output is responsivity × power clamped to its bounds; for
                            // example, 2 × 3 = 6 against an upper bound of 5 is set to 5.
                            double analogValue = this.AnalogResponsivity.Value * this.PowerMeasurementValue.Value;
                            if (analogValue > this.AnalogVoltageValue.UpperBound)
                            {
                                analogValue = this.AnalogVoltageValue.UpperBound;
                            }

                            if (analogValue < this.AnalogVoltageValue.LowerBound)
                            {
                                analogValue = this.AnalogVoltageValue.LowerBound;
                            }

                            this.AnalogVoltageValue.Value = analogValue;
                        }
                    }

                    // Adds the converted value to the helper lists only when a full averaging
                    // window exists.
                    this.AddDataToHelperList(this.MeasurementValue);
                }

                // Overall max and min are updated only for the selected meter, after any useful
                // reading.
                if (this.PowerMeter.Selected)
                {
                    this.UpdateOverallMaxMin();
                }
            }

            if (sendABorINIT)
            {
                // With a single sensor the channel is aborted and re-initiated after each fetch so
                // the next status query can report fresh data; with two sensors this step is
                // skipped.
                if (this.PowerMeter.ConnectedSensors == 1)
                {
                    string postFixCMD = "";
                    if (this.PowerMeter.Channels > 1)
                    {
                        postFixCMD = this.ChannelIndex.ToString();
                    }

                    this.device.writeRaw("ABOR" + postFixCMD);
                    this.device.writeRaw("INIT" + postFixCMD);
                }
            }
        }

        /// <summary>
        /// Sets the measurement value range.
        /// </summary>
        /// <param name="keyRange">The key range.</param>
        public override void SetMeasurementValueRange(KeyDouble keyRange)
        {
            // In Scope mode the pending acquisition is abandoned so the next capture uses the new
            // range.
            if (this.PulsedMode == PM103PhotoState.Scope)
            {
                this.breakHwdMode = true;
            }

            base.SetMeasurementValueRange(keyRange);
        }

        /// <summary>
        /// Sets the state of the pulse mode.
        /// </summary>
        /// <param name="state">The state.</param>
        public void SetPulseMode(PM103PhotoState state)
        {
            // The break flag is set even when the mode is already the requested one, which also
            // ends the current acquisition.
            this.breakHwdMode = true;
            if (this.pulsedMode == state)
            {
                return;
            }

            // Disables the mode toggle until the queued switch finishes.
            this.PulseModeChangeDone = false;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                if (state == PM103PhotoState.CW)
                {
                    // With two sensors, switching one channel to CW also switches another
                    // ThermoScope channel out of Scope. The reciprocal call from that channel ends
                    // at the early return once this channel's mode already matches.
                    this.SetCWState(state);
                    if (this.PowerMeter.ConnectedSensors == 2)
                    {
                        if (this != this.PowerMeter.SensorCH1 && (this.PowerMeter.SensorCH1 is ThermoScope) && (this.PowerMeter.SensorCH1 as ThermoScope).PulsedMode == PM103PhotoState.Scope)
                        {
                            (this.PowerMeter.SensorCH1 as ThermoScope).SetPulseMode(PM103PhotoState.CW);
                        }
                        else if (this != this.PowerMeter.SensorCH2 && (this.PowerMeter.SensorCH2 is ThermoScope) && (this.PowerMeter.SensorCH2 as ThermoScope).PulsedMode == PM103PhotoState.Scope)
                        {
                            (this.PowerMeter.SensorCH2 as ThermoScope).SetPulseMode(PM103PhotoState.CW);
                        }
                    }
                }
                else if (state == PM103PhotoState.Scope)
                {
                    // Aborts this channel and waits 125 ms before reconfiguring for scope
                    // acquisition.
                    this.device.writeRaw("ABOR" + this.ChannelIndex);
                    Thread.Sleep(125);

                    this.SetScopeState(state);
                    // With two sensors, entering Scope pulls another ThermoScope channel into
                    // Scope whatever its current mode; that channel's SetPulseMode returns early
                    // if it is already in Scope.
                    if (this.PowerMeter.ConnectedSensors == 2)
                    {
                        if (this != this.PowerMeter.SensorCH1 && (this.PowerMeter.SensorCH1 is ThermoScope))
                        {
                            (this.PowerMeter.SensorCH1 as ThermoScope).SetPulseMode(PM103PhotoState.Scope);
                        }
                        else if (this != this.PowerMeter.SensorCH2 && (this.PowerMeter.SensorCH2 is ThermoScope))
                        {
                            (this.PowerMeter.SensorCH2 as ThermoScope).SetPulseMode(PM103PhotoState.Scope);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Puts the channel into CW mode: restores the auto-range setting saved when Scope was
        /// entered, restarts the voltage measurement, refreshes the ranges, then switches the UI
        /// from the scope controls to the CW averaging control.
        /// </summary>
        private void SetCWState(PM103PhotoState state)
        {
            Common.FireActionOnUI(() =>
            {
                this.PulsedMode = state;
                this.AutoRange = this.oldAutoRangeValue;
            }, DispatcherPriority.Normal);

            // RestartMeasurement sends its abort, configure and initiate commands only if
            // pulsedMode no longer reads Scope when it runs.
            this.RestartMeasurement("Voltage");
            this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : set voltage auto range to " + this.AutoRange);
            // The auto-range state is pushed to the device; with auto range on, the code waits 500
            // ms before reading back the ranges.
            this.device?.setVoltageAutoRange(this.AutoRange, this.ChannelIndex);

            if (this.AutoRange)
            {
                Thread.Sleep(millisecondstoWait);
            }

            // Reloads the measurement ranges from the device.
            this.updateMeasurementRanges(true);
            // Clears the break flag set by SetPulseMode.
            this.breakHwdMode = false;

            Common.FireActionOnUI(() =>
            {
                this.TriggerSourceVisible = false;
                this.TriggerLevel.IsUsed = false;
                this.AveragingMS.IsUsed = false;
                this.TimeBase.IsUsed = false;
                this.HorizontalPosition.IsUsed = false;
                this.SignalShapeVisible = false;

                // In CW the sample-count averaging is used; the scope-only trigger and timing
                // inputs are marked unused.
                this.Averaging.IsUsed = true;

                this.OnPulseModeChanged(EventArgs.Empty);
                this.PulseModeChangeDone = true;
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Puts the channel into Scope mode: remembers the current auto-range setting for
        /// SetCWState, turns auto range off on the device, re-arms hardware-trigger acquisition,
        /// then shows the scope controls.
        /// </summary>
        private void SetScopeState(PM103PhotoState state)
        {
            Common.FireActionOnUI(() =>
            {
                this.PulsedMode = state;
                // Saves the current AutoRange before forcing it off, so the next CW switch
                // restores it.
                this.oldAutoRangeValue = this.AutoRange;
                this.AutoRange = false;

                // Restarting this watch delays the first missed-data warning by 4 s after entering
                // Scope.
                this.watchNewDataHardwareMode.Restart();
            }, DispatcherPriority.Normal);

            this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + ":" + this.SerialNumber + " : set voltage auto range to " + this.AutoRange);
            this.device?.setVoltageAutoRange(false, this.ChannelIndex);

            // In Scope mode this sends no commands; it sets internHwdMode and clears breakHwdMode.
            this.RestartMeasurement("Voltage");

            this.breakHwdMode = false;

            Common.FireActionOnUI(() =>
            {
                this.TriggerSourceVisible = true;

                this.TriggerLevel.IsUsed = true;
                this.AveragingMS.IsUsed = true;
                this.TimeBase.IsUsed = true;
                this.HorizontalPosition.IsUsed = true;
                this.SignalShapeVisible = false;

                // The sample-count averaging is disabled; in Scope, averaging comes from
                // AveragingMS through internAveraging.
                this.Averaging.IsUsed = false;

                this.OnPulseModeChanged(EventArgs.Empty);
                this.PulseModeChangeDone = true;

            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Forces the PM103 to cut the snapshot data on run.
        /// </summary>
        public void ForcePulseSnapshotOnRun()
        {
            // A request made while another break is pending is ignored.
            if (this.breakHwdMode)
            {
                return;
            }

            this.breakHwdMode = true;
            // The current acquisition is aborted and the next one runs as a plain sequence without
            // hardware trigger; publishing the result switches back to hardware mode.
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                this.internHwdMode = false;
            });
        }

        /// <summary>
        /// Forces the pulse snapshot on stop.
        /// </summary>
        public void ForcePulseSnapshotOnStop()
        {
            if (this.breakHwdMode)
            {
                return;
            }

            this.breakHwdMode = true;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                // Unlike OnRun, this runs one software acquisition right away, and immediatly
                // publishes it regardless of the 125 ms interval or whether the meter is selected.
                this.internHwdMode = false;

                this.UpdateMeasurementScopeMode(true);
            });
        }

        /// <summary>
        /// Interrupts the pulse mode.
        /// </summary>
        public void InterruptPulseMode()
        {
            // GetArrayData sees the flag on its next poll and returns PUSLE_MODE_STOPPED;
            // UpdateMeasurementScopeMode then clears it.
            this.breakHwdMode = true;
        }

        /// <summary>
        /// Updates the trigger source.
        /// </summary>
        public override bool updateTriggerSource(bool sendSettingsToGUI = true)
        {
            ushort pinMode;
            ushort localTrigSourceMode = 0;
            // Reads the mode of digital pin 1 and compares it with the mode the current
            // TriggerSource would need: 3 for Internal, 2 for External.
            this.device.getDigIoPinMode(triggerModePinNumber, out pinMode);

            if (this.TriggerSource == TriggerSourceType.Internal)
            {
                localTrigSourceMode = internalMonitorTriggerMode;
            }
            else
            {
                localTrigSourceMode = externalTriggerMode;
            }

            // If the device already matches the selection, nothing changes and false is returned.
            if (localTrigSourceMode == externalTriggerMode && pinMode == externalTriggerMode)
            {
                return false;
            }

            if (localTrigSourceMode == internalMonitorTriggerMode && pinMode == internalMonitorTriggerMode)
            {
                return false;
            }

            if (localTrigSourceMode != externalTriggerMode && pinMode != externalTriggerMode
                && localTrigSourceMode != internalMonitorTriggerMode && pinMode != internalMonitorTriggerMode)
            {
                this.device.setDigIoPinMode(triggerModePinNumber, internalMonitorTriggerMode);
                pinMode = internalMonitorTriggerMode;
            }

            // Otherwise the device wins: a pin in mode 2 sets External and mode 3 sets Internal.
            // For example, a selection of Internal with pin mode 2 becomes External. A pin in any
            // other mode leaves the selection as it is, but true is still returned.
            Common.FireActionOnUI(() =>
            {
                if (pinMode == externalTriggerMode)
                {
                    this.TriggerSource = TriggerSourceType.External;
                }
                else
                {
                    if (pinMode == internalMonitorTriggerMode)
                    {
                        this.TriggerSource = TriggerSourceType.Internal;
                    }
                }
            }, DispatcherPriority.Normal);

            return true;
        }

        /// <summary>
        /// Sets the trigger source.
        /// </summary>
        /// <param name="triggSource">The trigg source.</param>
        public void SetTriggerSource(TriggerSourceType triggSource)
        {
            if (this.pulsedMode == PM103PhotoState.Scope)
            {
                // A source change in Scope abandons the pending acquisition.
                this.breakHwdMode = true;
            }

            this.IsTriggered = false;
            this.TriggerSource = triggSource;
            // For PM5020 meters only the stored selection changes and no pin mode is written.
            if (this.PowerMeter is PM5020)
            {
                return;
            }

            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                if (this.triggerSource == TriggerSourceType.Internal)
                {
                    this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Set Trigger Mode Internal Monitoring.");
                    // The selection is mapped to pin 1: mode 3 for internal monitoring, mode 2 for
                    // external.
                    this.device.setDigIoPinMode(triggerModePinNumber, internalMonitorTriggerMode);
                }
                else
                {
                    this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Set Trigger Mode External.");
                    this.device.setDigIoPinMode(triggerModePinNumber, externalTriggerMode);
                }

                Common.FireActionOnUI(() =>
                {
                    this.IsTriggered = false;
                }, DispatcherPriority.Normal);

                // Sends the updated settings to the view after the device write.
                this.updateSettings(true);
            });
        }

        /// <summary>
        /// Updates the trigger level.
        /// </summary>
        public override bool updateTriggerLevel(bool sendSettingsToGUI = true)
        {
            double trgSourceValue = 0;
            double low = 0;
            double up = 0;

            // Selectors 0, 1 and 2 return the current threshold, its lower bound and its upper
            // bound.
            this.device.getPeakThreshold(0, out trgSourceValue, this.ChannelIndex);
            this.device.getPeakThreshold(1, out low, this.ChannelIndex);
            this.device.getPeakThreshold(2, out up, this.ChannelIndex);

            // The upper bound is capped at 99 before it is stored.
            if (up > 99)
            {
                up = 99;
            }

            // A new object is built only when the device value differs. The setter copies its
            // value and bounds into the existing instance, so new bounds are applied only when the
            // value itself changes.
            if (this.TriggerLevel == null || (this.TriggerLevel.Value != trgSourceValue))
            {
                this.TriggerLevel = new LimitedDouble()
                {
                    Value = trgSourceValue,
                    LowerBound = low,
                    UpperBound = up,
                    IsUsed = true
                };

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the trigger level.
        /// </summary>
        /// <param name="level">The level.</param>
        public void SetTriggerLevel(double level)
        {
            // The unclamped value is shown at once; the queued action below clamps it and writes
            // the final value.
            this.TriggerLevel.Value = level;
            if (this.PulsedMode == PM103PhotoState.Scope)
            {
                this.breakHwdMode = true;
            }

            this.IsTriggered = false;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                // The value is clamped to the stored bounds; with bounds 0 to 99, a request of 120
                // is written as 99.
                if (level < this.TriggerLevel.LowerBound)
                {
                    level = this.TriggerLevel.LowerBound;
                }

                if (level > this.TriggerLevel.UpperBound)
                {
                    level = this.TriggerLevel.UpperBound;
                }

                Common.FireActionOnUI(() =>
                {
                    this.TriggerLevel.Value = level;
                }, DispatcherPriority.Normal);

                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Set TriggerLevel to " + this.TriggerLevel.Value);
                // The device receives the clamped value read back from TriggerLevel after the UI
                // update.
                this.device.setPeakThreshold(this.TriggerLevel.Value, this.ChannelIndex);

                Common.FireActionOnUI(() =>
                {
                    this.IsTriggered = false;
                }, DispatcherPriority.Normal);

                this.updateSettings(true);
            });
        }

        /// <summary>
        /// Sets the averaging ms.
        /// </summary>
        /// <param name="average">The average.</param>
        public void SetAveragingMS(double average)
        {
            // Any new averaging aborts the pending scope acquisition, even in CW mode.
            this.breakHwdMode = true;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                // Clamped to AveragingMS bounds, 0.01 to 1 by default.
                if (average < this.AveragingMS.LowerBound)
                {
                    average = this.AveragingMS.LowerBound;
                }

                if (average > this.AveragingMS.UpperBound)
                {
                    average = this.AveragingMS.UpperBound;
                }

                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Set Averaging to " + average + " ms");

                // One device unit is 0.01 ms; for example, 0.05 ms becomes 5 units.
                this.internAveraging = average / 0.01;

                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Averaging is " + this.internAveraging + " units");

                Common.FireActionOnUI(() =>
                {
                    this.AveragingMS.Value = average;
                    // TimeBase spans 100 to 10000 averaging steps, and HorizontalPosition spans 1
                    // to 9999 steps. With 0.05 ms, TimeBase is 5 to 500 with value 5 ×
                    // internTimeBase, and HorizontalPosition is 0.05 to 499.95.
                    this.TimeBase.LowerBound = average * 100;
                    this.TimeBase.UpperBound = average * 100 * 100;
                    this.TimeBase.Value = average * 100 * this.internTimeBase;
                    this.HorizontalPosition.LowerBound = this.AveragingMS.Value;
                    this.HorizontalPosition.UpperBound = this.AveragingMS.Value * 9999;
                    this.HorizontalPosition.Value = this.AveragingMS.Value * this.internTrgHorzPos;
                    this.SettingsChanged = true;
                    // Raises ScopeSettingsChanged on the UI thread after the bound values change.
                    this.ScopeSettingsChanged?.Invoke(this, EventArgs.Empty);
                }, DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// Sets the time base.
        /// </summary>
        /// <param name="tBase">The t base.</param>
        public void SetTimeBase(double tBase)
        {
            // Any new time base aborts the pending scope acquisition.
            this.breakHwdMode = true;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                if (tBase < this.TimeBase.LowerBound)
                {
                    tBase = this.TimeBase.LowerBound;
                }

                if (tBase > this.TimeBase.UpperBound)
                {
                    tBase = this.TimeBase.UpperBound;
                }

                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Set Time base to " + tBase + " ms");
                // Time base in device units is tBase / (100 × AveragingMS); for example, 50 ms at
                // 0.01 ms gives 50 units, so a trace of 50 × 100 = 5000 samples.
                this.internTimeBase = tBase / (100 * this.AveragingMS.Value);

                // The 1 to 100 limit keeps maxCount = internTimeBase × 100 inside the 10000-sample
                // buffers.
                if (this.internTimeBase > 100)
                {
                    this.internTimeBase = 100;
                }

                if (this.internTimeBase < 1)
                {
                    this.internTimeBase = 1;
                }

                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Time base is " + this.internTimeBase + " units");

                Common.FireActionOnUI(() =>
                {
                    // The clamped millisecond value is shown even if the unit value was limited
                    // further.
                    this.TimeBase.Value = tBase;
                    this.SettingsChanged = true;
                    this.ScopeSettingsChanged?.Invoke(this, EventArgs.Empty);
                }, DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// Sets the horizontal position.
        /// </summary>
        /// <param name="hPos">The h position.</param>
        public void SetHorizontalPos(double hPos)
        {
            // Any new horizontal position aborts the pending scope acquisition.
            this.breakHwdMode = true;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                if (hPos < this.HorizontalPosition.LowerBound)
                {
                    hPos = this.HorizontalPosition.LowerBound;
                }

                if (hPos > this.HorizontalPosition.UpperBound)
                {
                    hPos = this.HorizontalPosition.UpperBound;
                }

                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Set Horizontal Position to " + hPos + " ms");
                // The position in device units is hPos / AveragingMS; for example, 0.5 ms at 0.01
                // ms gives 50.
                this.internTrgHorzPos = hPos / this.AveragingMS.Value;

                // Limited to 1 to 9999 units, the same span HorizontalPosition's bounds describe;
                // GetArrayData truncates it to a whole number.
                if (this.internTrgHorzPos > 9999)
                {
                    this.internTrgHorzPos = 9999;
                }

                if (this.internTrgHorzPos < 1)
                {
                    this.internTrgHorzPos = 1;
                }

                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : horizontal position is " + this.internTrgHorzPos + " units");
                Common.FireActionOnUI(() =>
                {
                    this.HorizontalPosition.Value = hPos;
                    this.SettingsChanged = true;
                    this.ScopeSettingsChanged?.Invoke(this, EventArgs.Empty);
                }, DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// Updates the shape of the signal.
        /// </summary>
        public bool updateSignalShape()
        {
            // Multi-channel meters address the channel explicitly in the filter query.
            if (this.PowerMeter.Channels > 1)
            {
                this.device?.writeRaw("SENS" + this.ChannelIndex + ":PEAK:FILT?");
            }
            else
            {
                this.device?.writeRaw("SENS:PEAK:FILT?");
            }

            StringBuilder vibo = new StringBuilder(256);
            uint n;

            this.device.readRaw(vibo, 256, out n);

            string returnValue = vibo.ToString();

            // An empty reply changes nothing and returns false.
            if (!string.IsNullOrEmpty(returnValue))
            {
                SignalShapeType localShape = SignalShapeType.Sine;

                // A reply containing "over" maps to Rectangle and anything else maps to Sine, so a
                // stored Triangle reads back as Sine.
                if (returnValue.ToLower().Contains("over"))
                {
                    localShape = SignalShapeType.Rectangle;
                }

                // Returns true only when the device reading differs from the stored shape.
                if (localShape != this.SignalShape)
                {
                    Common.FireActionOnUI(() =>
                    {
                        this.SignalShape = localShape;
                    }, DispatcherPriority.Normal);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the shape of the signal.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public void SetSignalShape(SignalShapeType shape)
        {
            // Stored at once; the device write follows through the queue.
            this.SignalShape = shape;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Set Trigger Shape " + this.SignalShape);
                // Sine and Triangle both send filter NONE, and Rectangle sends filter OVER.
                if (this.SignalShape == SignalShapeType.Sine || this.SignalShape == SignalShapeType.Triangle)
                {
                    if (this.PowerMeter.Channels > 1)
                    {
                        this.device?.writeRaw("SENS" + this.ChannelIndex + ":PEAK:FILT NONE");
                    }
                    else
                    {
                        this.device?.writeRaw("SENS:PEAK:FILT NONE");
                    }
                }
                else
                {
                    if (this.PowerMeter.Channels > 1)
                    {
                        this.device?.writeRaw("SENS" + this.ChannelIndex + ":PEAK:FILT OVER");
                    }
                    else
                    {
                        this.device?.writeRaw("SENS:PEAK:FILT OVER");
                    }
                }

                this.updateSettings(true);
            });
        }

        /// <summary>
        /// Updates the intern values.
        /// </summary>
        /// <param name="avrg">The avrg.</param>
        /// <param name="tBase">The t base.</param>
        /// <param name="hPos">The h position.</param>
        public void UpdateInternValues(double avrg, double tBase, double hPos)
        {
            // Stores the values directly in device units, without the clamps that SetTimeBase and
            // SetHorizontalPos apply; GetArrayData and UpdateMeasurementScopeMode read them on
            // their next acquisition.
            this.internAveraging = avrg;
            this.internTimeBase = tBase;
            this.internTrgHorzPos = hPos;
        }

        /// <summary>
        /// Changes the type of the measurement.
        /// </summary>
        /// <param name="measurementType">Type of the measurement.</param>
        public override void ChangeMeasurementType(string measurementType)
        {
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                // Repeating the current type does nothing.
                if (this.oldMeasurementType != measurementType)
                {
                    Common.FireActionOnUI(() =>
                    {
                        this.MeasurementUnit = Sensor.measurementTypesAndUnits[measurementType];
                        this.MeasurementType = measurementType;
                    }, DispatcherPriority.Normal);

                    // Clearing the range list makes the next CW cycle refresh the range, since
                    // UpdateMeasurementsCWMode checks for an empty list.
                    this.MeasurementValueRangesForCompute.Clear();
                    this.oldMeasurementType = measurementType;
                    // Resets the zero offset to negative infinity for the new type.
                    this.zeroOffsetValue = double.NegativeInfinity;

                    if (this.PulsedMode == PM103PhotoState.Scope)
                    {
                        this.breakHwdMode = true;
                    }

                    // Resets min/max tracking and invalidates the helper lists so values of the
                    // old unit are not mixed with the new one.
                    this.resetSensorMinMax = true;
                    this.areHelperListValid = false;
                    this.updateSettings(true);
                }
            });
        }

        /// <summary>
        /// Restarts the measurement.
        /// </summary>
        /// <param name="measurementType">Type of the measurement.</param>
        public override void RestartMeasurement(string measurementType)
        {
            string postFixCMD = "";
            if (this.PowerMeter.Channels > 1)
            {
                postFixCMD = this.ChannelIndex.ToString();
            }

            // In Scope mode no commands are sent and measurementType is not used. The call only
            // re-arms hardware-trigger acquisition and clears the break flag.
            if (this.pulsedMode == PM103PhotoState.Scope)
            {
                this.internHwdMode = true;
                this.breakHwdMode = false;
                return;
            }

            // In CW this aborts, configures the type, waits 15 ms and initiates; for example,
            // channel 2 of a two-channel meter receives ABOR2, CONF2:Voltage and INIT2.
            this.device.writeRaw("ABOR" + postFixCMD);
            this.device.writeRaw("CONF" + postFixCMD + ":" + measurementType);
            Thread.Sleep(15);
            this.device.writeRaw("INIT" + postFixCMD);
        }

        /// <summary>
        /// Starts the peak search.
        /// </summary>
        public void StartPeakSearch()
        {
            // A second request while auto-set is running is ignored.
            if (this.autoSetStarted)
            {
                return;
            }

            this.logger.DisplayOnStatusBar("StartPeakSearch", Category.Info, string.Empty);

            if (this.pulsedMode == PM103PhotoState.Scope)
            {
                // In Scope the pending acquisition is abandoned so auto-set starts on a fresh
                // capture.
                this.breakHwdMode = true;
            }

            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " start AUTO SET.");

                double potentialPower;
                // Reads the range value with selector 2 and sets the range to 99% of it, as a
                // starting point before the peak is measured.
                this.device.getVoltageRange(2, out potentialPower, this.ChannelIndex);
                this.device.setVoltageRange(potentialPower * 0.99, this.ChannelIndex);

                double averagingSet = 0.05;

                // Auto-set uses 0.05 ms averaging, which is 5 device units.
                this.internAveraging = averagingSet / 0.01;
                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Averaging is " + this.internAveraging + " units");

                Common.FireActionOnUI(() =>
                {
                    this.AveragingMS.Value = averagingSet;
                    // The bounds are rebuilt as in SetAveragingMS: TimeBase 5 to 500 and
                    // HorizontalPosition 0.05 to 499.95.
                    this.TimeBase.LowerBound = averagingSet * 100;
                    this.TimeBase.UpperBound = averagingSet * 100 * 100;
                    this.TimeBase.Value = averagingSet * 100 * this.internTimeBase;
                    this.HorizontalPosition.LowerBound = this.AveragingMS.Value;
                    this.HorizontalPosition.UpperBound = this.AveragingMS.Value * 9999;
                    this.HorizontalPosition.Value = this.AveragingMS.Value * this.internTrgHorzPos;

                    // Auto trigger is forced, so GetArrayData sends a forced trigger after 500 ms
                    // even when no pulse crosses the threshold.
                    this.Trigger = TriggerType.Auto;
                    this.isAutoTrigger = this.Trigger != TriggerType.Normal;

                    this.SettingsChanged = true;
                    this.ScopeSettingsChanged?.Invoke(this, EventArgs.Empty);
                }, DispatcherPriority.Normal);

                // Setting the counter and flag here starts the two auto-set passes in
                // UpdateMeasurementScopeMode.
                this.autoSetCounter = 0;
                this.autoSetStarted = true;
            });
        }

        /// <summary>
        /// Sets the start and end times.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public void SetStartAndEndTimes(float start, float end)
        {
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                // Applied through the action queue; the area calculation reads these bounds for
                // each segment.
                this.timeStart = start;
                this.timeEnd = end;
            });
        }

        /// <summary>
        /// Sets the automatic trigger.
        /// </summary>
        /// <param name="triggertype">The triggertype.</param>
        public void SetAutoTrigger(TriggerType triggertype)
        {
            // The current acquisition is aborted; isAutoTrigger follows through the queue and lags
            // Trigger until that action runs.
            this.breakHwdMode = true;
            this.Trigger = triggertype;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                this.isAutoTrigger = this.Trigger != TriggerType.Normal;
            });
        }

        /// <summary>
        /// Returns whether is automatic trigger.
        /// </summary>
        /// <returns></returns>
        public bool getIsAutoTrigger()
        {
            // Returns the flag GetArrayData uses, which can differ from Trigger until
            // SetAutoTrigger's queued action has run.
            return this.isAutoTrigger;
        }

        /// <summary>
        /// Stops the scope mode Immediatly.
        /// </summary>
        public void StopScopeModeImmediatly()
        {
            // Has the same effect as InterruptPulseMode: the next poll in GetArrayData returns
            // PUSLE_MODE_STOPPED.
            this.breakHwdMode = true;
        }
        #endregion

        /// <summary>
        /// Raised on the UI thread by SetAveragingMS, SetTimeBase, SetHorizontalPos and
        /// StartPeakSearch after the scope timing values change.
        /// </summary>
        public event EventHandler ScopeSettingsChanged;
    }
}
