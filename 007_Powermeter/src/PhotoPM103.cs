/*
 * Drives one photodiode channel of a power meter in three modes. CW takes readings and averages
 * them in software. PEAK fetches one value per pulse and also reads frequency, pulse width and
 * duty cycle from time to time. Scope captures sample arrays, converts and integrates them, and
 * hands them to the UI. UpdateMeasurementValues is the entry point for each cycle and branches on
 * PulsedMode. Most UI setters first update the bound property, then queue the device commands on
 * PowerMeter.actionQueue and post results back through Common.FireActionOnUI. Many setters share
 * the breakHwdMode flag with the Scope capture loop: setting it makes GetArrayData stop waiting,
 * and each Scope update clears it after the capture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Prism.Logging;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter {
    /// <summary>
    /// A photodiode sensor that adds the PEAK and Scope paths below to PhotoAnalog's behaviour. It
    /// raises ScopeSettingsChanged when the scope timing changes.
    /// </summary>
    public class PhotoPM103 : PhotoAnalog, IScopeDevice
    {
        /// <summary>
        /// Sentinel that GetArrayData returns when a capture was interrupted or the meter
        /// disconnected. UpdateMeasurementScopeMode returns at once when it sees it. It must not
        /// coincide with 0, which means success.
        /// </summary>
        private const int PUSLE_MODE_STOPPED = 102;
        /// <summary>
        /// Digital I/O pin 1 is the pin that updateTriggerSource and SetTriggerSource read and
        /// write, there as the literal 1.
        /// </summary>
        private const short triggerModePinNumber = 1;
        /// <summary>
        /// Pin mode for an external trigger input, the literal 2 compared and written in the
        /// trigger-source methods.
        /// </summary>
        private const ushort externalTriggerMode = 2;
        /// <summary>
        /// Pin mode for internal monitoring, the literal 3 that SetTriggerSource writes for
        /// TriggerSourceType.Internal.
        /// </summary>
        private const ushort internalMonitorTriggerMode = 3;

        /// <summary>
        /// Throttles the slower reads. PEAK mode reads pulse width, duty cycle and frequency once
        /// 1000 ms have passed. Scope mode reads frequency and publishes arrays once 125 ms have
        /// passed, or at once when asked.
        /// </summary>
        private System.Diagnostics.Stopwatch frequencyUpdatewatcher = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Time since the last good PEAK value or the last Scope warning check. After 5 s in PEAK
        /// or 4 s in Scope without new data, the PulseDataInvalid warning is shown and the watch
        /// restarts.
        /// </summary>
        private System.Diagnostics.Stopwatch watchNewDataHardwareMode = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Restarted when each GetArrayData wait ends, so it measures the time since the previous
        /// capture finished. At 500 ms an auto-trigger capture is forced; at 2500 ms in normal
        /// trigger mode a DataIsComingIn hint appears.
        /// </summary>
        private System.Diagnostics.Stopwatch watchForUpdateMessage = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Holds the last scope capture that had new data. When a capture comes back empty, this is
        /// copied back into the working buffers so the display is recomputed from it.
        /// </summary>
        private float[] arrayTimeStamps;
        private float[] arrayValues;
        /// <summary>
        /// Working buffers that the device fills. UpdateMeasurementScopeMode overwrites the values
        /// in place with the current measurement type before publishing them.
        /// </summary>
        private float[] localArrayTimeStamps;
        private float[] localArrayValues;
        /// <summary>
        /// Power per sample: the raw sample divided by the set responsivity, filled in the same
        /// loop as the conversion.
        /// </summary>
        private float[] arrayPower;
        /// <summary>
        /// Set by mode, range, trigger, timing and measurement-type changes so the GetArrayData
        /// wait loop returns PUSLE_MODE_STOPPED. It is cleared after each scope update, by the
        /// state routines, and by RestartMeasurement in Scope mode.
        /// </summary>
        protected bool breakHwdMode;
        /// <summary>
        /// Integration window from SetStartAndEndTimes. A sample pair adds to the area only if its
        /// first timestamp is at or after timeStart and its second is at or before timeEnd.
        /// </summary>
        private float timeStart, timeEnd;
        /// <summary>
        /// Records that the PulseDataInvalid warning is showing, so the next valid PEAK value
        /// clears the status bar once.
        /// </summary>
        private bool dataWasInvalid = false;
        /// <summary>
        /// Set by SetAutoTrigger's queued action. In auto mode GetArrayData forces a trigger after
        /// 500 ms instead of waiting for a real one.
        /// </summary>
        private bool isAutoTrigger = false;
        protected const int millisecondstoWait = 500;
        protected const int millisecondstoWaitForFrequency = 1000;
        protected const int millisecondstoWaitForUpdateMessage = 2500;
        /// <summary>
        /// AutoRange saved on entering Scope, or PEAK where autorange is unavailable there, and
        /// restored by SetCWState.
        /// </summary>
        private bool oldAutoRangeValue = true;
        private bool isMeasRangeUpdated = false;
        private PM103PhotoState pulsedMode = PM103PhotoState.CW;
        /// <summary>
        /// Visibility of the Autoset button; the PulsedMode setter makes it true only in PEAK and
        /// Scope.
        /// </summary>
        private bool autoSetup = false;
        private bool triggerLevelUpdated = false;
        private TriggerSourceType triggerSource;
        private TriggerType trigger;
        private bool triggerSourceVisible = false;
        private SignalShapeType signalShape;
        private bool signalShapeVisible = false;
        private bool isTriggered = false;
        /// <summary>
        /// When true, GetArrayData arms a hardware-triggered sequence; when false, a
        /// software-configured one. The snapshot methods clear it, and the scope update sets it
        /// back after publishing.
        /// </summary>
        protected bool internHwdMode = true;
        /// <summary>
        /// Scope averaging in device units of 0.01 ms. For example, AveragingMS 0.05 ms gives 5.
        /// </summary>
        protected double internAveraging = 1;
        /// <summary>
        /// Scope time base in units of 100 samples; SetTimeBase clamps it to 1..100. The scope
        /// update passes it as the sequence count and processes 100 samples per unit, so 100 fills
        /// the 10000-entry buffers exactly.
        /// </summary>
        protected double internTimeBase = 100;
        /// <summary>
        /// Trigger horizontal position in averaging intervals, clamped to 1..9999 by
        /// SetHorizontalPos. It is truncated to a whole number when passed to the hardware trigger
        /// setup.
        /// </summary>
        protected double internTrgHorzPos = 1;
        /// <summary>
        /// Enables the mode buttons. SetPulseMode clears it, and each state routine sets it back on
        /// the UI once the device has been reconfigured.
        /// </summary>
        private bool pulseModeChangeDone = true;
        /// <summary>
        /// Visibility binding of the mode buttons; nothing in this class changes it from true.
        /// </summary>
        private bool pulseModeAvalaible = true;

        /// <summary>
        /// Choices offered in the trigger-source combo box; SetTriggerSource maps Internal to pin
        /// mode 3 and anything else to 2.
        /// </summary>
        public List<TriggerSourceType> TriggerSources { get; set; } = new List<TriggerSourceType>() { TriggerSourceType.Internal, TriggerSourceType.External };
        /// <summary>
        /// Choices offered in the trigger-mode combo box; SetAutoTrigger treats the enum value 0 as
        /// normal and any other value as auto.
        /// </summary>
        public List<TriggerType> Triggers { get; set; } = new List<TriggerType>() { TriggerType.Normal, TriggerType.Auto };

        /// <summary>
        /// IsUsed is false, which hides the control until Scope or PEAK mode is entered.
        /// updateTriggerLevel replaces the value and bounds with the device's threshold.
        /// </summary>
        private LimitedDouble triggerLevel = new LimitedDouble() { LowerBound = 0, Value = 1, UpperBound = 100, IsUsed = false };

        [Settings(Binding = "MeasurementValueRange", MethodToCall = "SetMeasurementValueRange", ControlType = "ComboBox", Name = "Range", Node = Nodes.Device, Source = "MeasurementValueRanges", DisplayPath = "Key", IsUpdated = "IsMeasRangeUpdated", Index = 4)]
        public override KeyDouble MeasurementValueRange
        {
            get { return measurementValueRange; }
            set
            {
                // A null selection is ignored, so the combo box can't clear the selected range.
                if (this.measurementValueRange == value) return;
                if (value == null) return;
                this.measurementValueRange = value;
                RaisePropertyChanged("MeasurementValueRange");
            }
        }

        /// <summary>
        /// StartPeakSearch raises it together with TriggerLevelUpdated. UpdateMeasurementValues
        /// clears it about 1.5 s later, in the same cycle that sees the flag.
        /// </summary>
        public bool IsMeasRangeUpdated
        {
            get { return isMeasRangeUpdated; }
            set
            {
                if (isMeasRangeUpdated == value) return;

                isMeasRangeUpdated = value; RaisePropertyChanged("IsMeasRangeUpdated");
            }
        }

        [Settings(Binding = "PulsedMode", ControlType = "ThreeButtonState", Name = "Mode", Node = Nodes.Display, MethodToCall = "SetPulseMode", Index = 9,
            ToggleBtnLeft = "CW", ToggleBtnMiddle = "ScopeCap", ToggleBtnRight = "PEAK", BindingEnable = "PulseModeChangeDone", BindingVisibility = "PulseModeAvalaible", EnableDisabling = true)]
        public override PM103PhotoState PulsedMode
        {
            get { return pulsedMode; }
            set {
                // Setting a mode also decides which range, filter and Autoset controls may be
                // used. The hardware switch itself is done by SetPulseMode and the state routines,
                // which assign this property through Common.FireActionOnUI.
                if (pulsedMode == value) return;

                pulsedMode = (PM103PhotoState)value;
                // Meters with the newer-feature flags allow autorange in PEAK as well as CW; other
                // meters allow it only in CW.
                if(  (PowerMeter is PM103 && (PowerMeter as PM103).SupportsPM103NewFeaturesVersion_1_3_1) || 
                     (PowerMeter is PM5020 && (PowerMeter as PM5020).SupportsPM5020NewFeaturesVersion_1_4_1) )
                {
                    EnableAutoRange = !(pulsedMode == PM103PhotoState.Scope); //Never enable autorange in scope mode
                    
                }
                else
                { 
                    EnableAutoRange = !(pulsedMode == PM103PhotoState.PEAK || pulsedMode == PM103PhotoState.Scope); //Never enable autorange in peak or scope mode
                }
                InputFilterStateEnabled = !(pulsedMode == PM103PhotoState.PEAK || pulsedMode == PM103PhotoState.Scope); //Never enable input filter state in peak or scope mode
                // Autoset is offered only in the modes that have a trigger to set up.
                AutoSetup = (pulsedMode == PM103PhotoState.PEAK || pulsedMode == PM103PhotoState.Scope);
                RaisePropertyChanged("PulsedMode");
            }
        }

        public bool PulseModeChangeDone
        {
            get { return pulseModeChangeDone; }
            set
            {
                if (pulseModeChangeDone == value) return;

                pulseModeChangeDone = value;
                RaisePropertyChanged("PulseModeChangeDone");
            }
        }

        public bool PulseModeAvalaible
        {
            get { return pulseModeAvalaible; }
            set
            {
                if (pulseModeAvalaible == value) return;

                pulseModeAvalaible = value;
                RaisePropertyChanged("PulseModeAvalaible");
            }
        }

        /// <summary>
        /// Serves both as the Autoset button's visibility binding and as its value; clicking the
        /// button calls StartPeakSearch.
        /// </summary>
        [Settings(Binding = "AutoSetup", ControlType = "Button", MethodToCall = "StartPeakSearch", Name = "Autoset", Node = Nodes.Device, BindingVisibility = "AutoSetup", Index = 0)]
        public bool AutoSetup
        {
            get
            {
                return autoSetup;
            }

            set
            {
                if (autoSetup == value)
                    return;

                autoSetup = value;
                RaisePropertyChanged("AutoSetup");
            }
        }
        /// <summary>
        /// The setter copies the value and bounds into the existing object instead of replacing it.
        /// The instance bound to the settings control therefore stays the same, and its IsUsed flag
        /// is kept as the mode routines set it.
        /// </summary>
        [Settings(Binding = "TriggerLevel", ControlType = "NumericInput", MethodToCall = "SetTriggerLevel", Name = "TriggerLevel", Node = Nodes.Device, Mask = "nnn", IsUpdated = "TriggerLevelUpdated", Index = 6)]
        public override LimitedDouble TriggerLevel
        {
            get
            {
                return triggerLevel;
            }

            set
            {
                if (this.triggerLevel == value)
                    return;

                this.triggerLevel.Value = value.Value;
                this.triggerLevel.LowerBound = value.LowerBound;
                this.triggerLevel.UpperBound = value.UpperBound;
                RaisePropertyChanged("TriggerLevel");
            }
        }

        public bool TriggerLevelUpdated
        {
            get
            {
                return triggerLevelUpdated;
            }

            set
            {
                if (triggerLevelUpdated == value)
                    return;

                triggerLevelUpdated = value;
                RaisePropertyChanged("TriggerLevelUpdated");
            }
        }

        /// <summary>
        /// Assigning this only updates the UI; SetTriggerSource writes the pin mode to the device.
        /// </summary>
        [Settings(Binding = "TriggerSource", ControlType = "ComboBox", Name = "TriggerSource", Node = Nodes.Device, MethodToCall = "SetTriggerSource", Source = "TriggerSources", Index = 5, BindingVisibility = "TriggerSourceVisible")]
        public TriggerSourceType TriggerSource
        {
            get
            {
                return triggerSource;
            }

            set
            {
                if (triggerSource == value)
                    return;

                triggerSource = value;
                RaisePropertyChanged("TriggerSource");
            }
        }

        /// <summary>
        /// SetAutoTrigger converts this value to isAutoTrigger.
        /// </summary>
        [Settings(Binding = "Trigger", ControlType = "ComboBox", Name = "TriggerMode", Node = Nodes.Device, MethodToCall = "SetAutoTrigger", Source = "Triggers", Index = 4, BindingVisibility = "TriggerSourceVisible")]
        public TriggerType Trigger
        {
            get
            {
                return trigger;
            }

            set
            {
                if (trigger == value)
                    return;

                trigger = value;
                RaisePropertyChanged("Trigger");
            }
        }

        /// <summary>
        /// Shared visibility binding of the trigger-source and trigger-mode controls; it is true
        /// only after SetScopeState.
        /// </summary>
        public bool TriggerSourceVisible
        {
            get
            {
                return triggerSourceVisible;
            }

            set
            {
                if (triggerSourceVisible == value)
                    return;

                triggerSourceVisible = value;
                RaisePropertyChanged("TriggerSourceVisible");
            }
        }

        /// <summary>
        /// Scope averaging interval in ms, 0.01 to 1 by default. The time-base and
        /// horizontal-position bounds are derived from its value.
        /// </summary>
        private LimitedDouble averagingMS = new LimitedDouble() { LowerBound = 0.01, Value = 0.01, UpperBound = 1, IsUsed = false };
        [Settings(Binding = "AveragingMS", ControlType = "NumericInput", Name = "AveragingMS", Node = Nodes.Device, MethodToCall = "SetAveragingMS", Mask = "MIN", Index = 7, WarningText="AveragingInfo", Saved = true)]
        public LimitedDouble AveragingMS {
            get
            {
                return averagingMS;
            }
            set
            {
                if (this.averagingMS == value)
                {
                    return;
                }
                this.averagingMS.Value = value.Value;
                this.averagingMS.LowerBound = value.LowerBound;
                this.averagingMS.UpperBound = value.UpperBound;
                RaisePropertyChanged("AveragingMS");
            }
        }

        /// <summary>
        /// Displayed scope time span in ms. The constructor and SetAveragingMS set its bounds to
        /// 100× and 10000× the averaging interval.
        /// </summary>
        private LimitedDouble timeBase = new LimitedDouble() { LowerBound = 1, Value = 1, UpperBound = 1000, IsUsed = false };

        [Settings(Binding = "TimeBase", ControlType = "NumericInput", Name = "TimeBase", Node = Nodes.Device, MethodToCall = "SetTimeBase", Mask = "{double:10.0}", Index = 8, Saved = true)]
        public LimitedDouble TimeBase
        {
            get
            {
                return timeBase;
            }
            set
            {
                if (this.timeBase == value)
                {
                    return;
                }
                this.timeBase.Value = value.Value;
                this.timeBase.LowerBound = value.LowerBound;
                this.timeBase.UpperBound = value.UpperBound;
                RaisePropertyChanged("TimeBase");
            }
        }


        /// <summary>
        /// Trigger position in ms, bounded between 1 and 9999 averaging intervals once the
        /// constructor or SetAveragingMS has run.
        /// </summary>
        private LimitedDouble horizontalPosition = new LimitedDouble() { LowerBound = 1, Value = 1, UpperBound = 1000, IsUsed = false };
        [Settings(Binding = "HorizontalPosition", ControlType = "NumericInput", Name = "HorizontalPosition", Node = Nodes.Device, MethodToCall = "SetHorizontalPos", Mask = "MIN", Index = 9, Saved = true)]
        public LimitedDouble HorizontalPosition
        {
            get
            {
                return horizontalPosition;
            }

            set
            {
                if (this.horizontalPosition == value)
                {
                    return;
                }
                this.horizontalPosition.Value = value.Value;
                this.horizontalPosition.LowerBound = value.LowerBound;
                this.horizontalPosition.UpperBound = value.UpperBound;
                RaisePropertyChanged("HorizontalPosition");
            }
        }

        /// <summary>
        /// Triangle can be chosen but is written to the device the same way as Sine, and
        /// updateSignalShape only ever reports Sine or Rectangle.
        /// </summary>
        public List<SignalShapeType> SignalShapes { get; set; } = new List<SignalShapeType>() { SignalShapeType.Sine, SignalShapeType.Rectangle, SignalShapeType.Triangle };

        [Settings(Binding = "SignalShape", ControlType = "ComboBox", Name = "SignalShape", Node = Nodes.Device, MethodToCall = "SetSignalShape", Source = "SignalShapes", Index = 4, BindingVisibility = "SignalShapeVisible")]
        public SignalShapeType SignalShape
        {
            get
            {
                return signalShape;
            }

            set
            {
                if (signalShape == value)
                    return;

                signalShape = value;
                RaisePropertyChanged("SignalShape");
            }
        }
        /// <summary>
        /// Visibility of the signal-shape control; SetPeakState shows it and the CW and Scope
        /// routines hide it.
        /// </summary>
        public bool SignalShapeVisible
        {
            get
            {
                return signalShapeVisible;
            }

            set
            {
                if (signalShapeVisible == value)
                    return;

                signalShapeVisible = value;
                RaisePropertyChanged("SignalShapeVisible");
            }
        }

        /// <summary>
        /// Display ranges for the pulse measurement columns, in the Hz, ms and % units declared on
        /// the Measurement attributes below.
        /// </summary>
        public double FrequencyRange { get; set; } = 999;
        public double PulseWidthRange { get; set; } = 10;
        public double DutyCycleRange { get; set; } = 100;

        /// <summary>
        /// Visibility of the AutoRange toggle, driven by the PulsedMode setter. SetPeakState forces
        /// autorange off only when this is false.
        /// </summary>
        private bool enableAutoRange = true;
        public bool EnableAutoRange
        {
            get
            {
                return enableAutoRange;
            }

            set
            {
                if (enableAutoRange == value)
                    return;

                enableAutoRange = value;
                RaisePropertyChanged("EnableAutoRange");
            }
        }
        /// <summary>
        /// Changing this only updates the UI; SetCWState passes it to the device, and the Scope and
        /// PEAK routines may switch it off.
        /// </summary>
        [Settings(Binding = "AutoRange", MethodToCall = "SetAutoRange", ControlType = "ToggleButtonOnOff", Name = "AutoRange", Node = Nodes.Device, BindingVisibility = "EnableAutoRange", Index = 3)]
        public override bool AutoRange
        {
            get
            {
                return autoRange;
            }
            set
            {
                if (autoRange == value) return;

                autoRange = value;
                RaisePropertyChanged("AutoRange");
            }
        }

        /// <summary>
        /// Written by the PEAK and Scope updates. NaN marks missing data or a scope capture that
        /// was not triggered.
        /// </summary>
        [Measurement(Name = "Frequency", Binding = "MeasFrequency", Unit = "Hz", Range = "FrequencyRange", PropertyType = typeof(double), ClassType = typeof(Sensor), UseForMonitoring = false)]
        public double MeasFrequency { get; set; }
        [Measurement(Name = "PosPulseWidth", Binding = "PosPulseWidth", Unit = "ms", Range = "PulseWidthRange", PropertyType = typeof(double), ClassType = typeof(Sensor), UseForMonitoring = false)]
        public double PosPulseWidth { get; set; }
        [Measurement(Name = "PosDutyCycle", Binding = "PosDutyCycle", Unit = "%", Range = "DutyCycleRange", PropertyType = typeof(double), ClassType = typeof(Sensor), UseForMonitoring = false)]
        public double PosDutyCycle { get; set; }
        /// <summary>
        /// Set to true by each scope timing setter once its new value has been applied.
        /// </summary>
        public bool SettingsChanged { get; set; }
        /// <summary>
        /// Drives the trigger indicator. GetArrayData sets it true when the trigger bit clears
        /// during a wait, and false when a wait times out, is interrupted or uses software mode.
        /// </summary>
        public bool IsTriggered
        {
            get { return isTriggered; }
            set
            {
                if (isTriggered == value)
                    return;

                isTriggered = value;
                RaisePropertyChanged("IsTriggered");
            }
        }
        /// <summary>
        /// Sizes every sample buffer at 10000 entries, the most a capture uses (internTimeBase 100
        /// × 100 samples). The scope bounds follow from the 0.01 ms default averaging: TimeBase 1
        /// to 100 ms with value 0.01 × 100 × 100 = 100 ms, and HorizontalPosition 0.01 to 99.99 ms
        /// with value 0.01 ms.
        /// </summary>
        public PhotoPM103(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            arrayTimeStamps = new float[10000];
            arrayValues = new float[10000];
            localArrayTimeStamps = new float[10000];
            localArrayValues = new float[10000];
            arrayPower = new float[10000];
            frequencyUpdatewatcher.Start();
            watchNewDataHardwareMode.Start();
            watchForUpdateMessage.Start();
            TriggerSource = TriggerSourceType.Internal;
            TimeBase.LowerBound = averagingMS.Value * 100;
            TimeBase.UpperBound = averagingMS.Value * 100 * 100;
            TimeBase.Value = averagingMS.Value * 100 * internTimeBase;
            HorizontalPosition.LowerBound = averagingMS.Value;
            HorizontalPosition.UpperBound = averagingMS.Value * 9999;
            HorizontalPosition.Value = averagingMS.Value * internTrgHorzPos;
            this.internHwdMode = true;
        }

        /// <summary>
        /// Called once per measurement cycle. The CW and PEAK branches also restart the current
        /// measurement when the head-temperature update returns true and only one sensor is
        /// connected.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            // Because && binds tighter than ||, this reads as (Name contains "S13") ||
            // HasFilterSlider; either case may change the responsivity.
            if (!string.IsNullOrEmpty(this.Name) && this.Name.Contains("S13") || HasFilterSlider)
            {
                handlePossibleResponsivityChange();
            }
           
            if (this.PulsedMode == PM103PhotoState.CW)
            {
                UpdateMeasurementsCWMode();
                //PM103 CW
                if (UpdateHeadTemperature())
                {
                    if (PowerMeter.ConnectedSensors == 1)
                    {
                        RestartMeasurement("Current");
                    }
                }
            }
            else if (this.PulsedMode == PM103PhotoState.Scope)
            {
                UpdateMeasurementScopeMode();
            }
            else if (this.PulsedMode == PM103PhotoState.PEAK)
            {
                UpdateMeasurementsPulsedMode();
                //PM103 Pulsed
                if (UpdateHeadTemperature())
                {
                    if (PowerMeter.ConnectedSensors == 1)
                    {
                        RestartMeasurement("Current");
                    }
                }
            }
            // After StartPeakSearch flags new settings, this cycle waits 500 + 1000 = 1500 ms so
            // the highlight stays visible, then clears both flags on the UI.
            if (TriggerLevelUpdated)
            {
                System.Threading.Thread.Sleep(millisecondstoWait + 1000);
                Common.FireActionOnUI(new Action(() =>
                {
                    TriggerLevelUpdated = false;
                    IsMeasRangeUpdated = false;
                }), DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Runs one scope capture. It aborts, configures a software or hardware-triggered sequence,
        /// zeroes the working buffers up to maxCount, starts acquisition, and polls register 4
        /// until bit 512 is set, then fetches countMeasArray into the working buffers. It returns 0
        /// on success and also on a timeout (the buffers then stay zero), PUSLE_MODE_STOPPED when
        /// interrupted or disconnected, or a nonzero register-read code. Any exception, including
        /// its own no-sensor error, is logged with the capture parameters and rethrown as
        /// ExternalException.
        /// </summary>
        protected int GetArrayData(uint avrg, uint countMeasArray, uint maxCount)
        {
            string channel = "";
            if (PowerMeter.Channels > 1)
                channel = ChannelIndex.ToString();
            try
            {
                // Stop any running acquisition so the sequence configured next applies to a fresh
                // run.
                device.writeRaw("ABOR");
                System.Threading.Thread.Sleep(30);
                if (!internHwdMode)
                {
                    device.confCurrentMeasurementSequence(avrg, ChannelIndex);
                    Common.FireActionOnUI(new Action(() =>
                    {
                        this.IsTriggered = false;
                    }), DispatcherPriority.Normal);
                }
                else
                {
                    // Truncated to whole averaging intervals; for example, 50.7 becomes 50.
                    uint dummy = (uint)internTrgHorzPos;
                    device.confCurrentMeasurementSequenceHWTrigger(ChannelIndex, avrg, dummy, ChannelIndex);
                }
                System.Threading.Thread.Sleep(15);
                if (!PowerMeter.IsConnected())
                {
                    return PUSLE_MODE_STOPPED;
                }

                // Zeroing means a capture that yields no data leaves timestamp 4 at 0, which
                // UpdateMeasurementScopeMode reads as no new data.
                for (int i = 0; i < maxCount; i++)
                {
                    localArrayTimeStamps[i] = 0;
                    localArrayValues[i] = 0;
                }

                int result = device.writeRaw("INIT");
                short status = 0;
                int timeoutWhileWaiting = 0;
                bool firedMessageOnUI = false;
                // Up to about 1010 polls of at least 10 ms each. The counter is reset once when an
                // auto trigger is forced, which gives a second full wait.
                const int oneSecondTimeout = 1010;
                bool oneSecondValue = true;
                bool forcedTriggerAuto = false;
                bool configFinished = false;
                bool triggerFired = false;
                // Loop until the register reports data (bit 512), the poll limit is reached, or
                // one of the returns below fires.
                while (timeoutWhileWaiting < oneSecondTimeout && (status & 512) == 0)
                {
                    if (PowerMeter.IsSerialDevice)
                    {
                        System.Threading.Thread.Sleep(15);
                    }
                    // A nonzero read result ends the capture with that code after clearing the
                    // trigger indicator.
                    result = device.readRegister(4, out status);
                    if (result != 0)
                    {
                        this.logger.SaveOnLogfile("Error on register condition: " + result);
                        Common.FireActionOnUI(new Action(() =>
                        {
                            this.IsTriggered = false;
                        }), DispatcherPriority.Normal);
                        return result;
                    }

                    if ((status & 512) == 0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }

                    // The first time 25 polls pass, the indicator is cleared once. Otherwise, the
                    // first poll with bit 32 clear marks the capture triggered and blocks any
                    // later forced auto trigger.
                    if (timeoutWhileWaiting >= 25 && !configFinished)
                    {
                        Common.FireActionOnUI(new Action(() =>
                        {
                            this.IsTriggered = false;
                        }), DispatcherPriority.Normal);
                        configFinished = true;
                    }
                    else if ((status & 32) == 0 && !triggerFired)
                    {
                        Common.FireActionOnUI(new Action(() =>
                        {
                            this.IsTriggered = true;
                        }), DispatcherPriority.Normal);
                        configFinished = true;
                        oneSecondValue = false;
                        triggerFired = true;
                    }


                    // Bit 256 clear means no sensor. The throw is caught by the handler below and
                    // rethrown as ExternalException.
                    if ((status & 256) == 0)
                    {
                        Common.FireActionOnUI(new Action(() =>
                        {
                            this.IsTriggered = false;
                        }), DispatcherPriority.Normal);
                        throw (new Exception("No sensor connected."));
                    }

                    timeoutWhileWaiting++;
                    // An interruption by a setter or a lost connection ends the wait with
                    // PUSLE_MODE_STOPPED after a 60 ms pause.
                    if (breakHwdMode || !PowerMeter.IsConnected())
                    {
                        System.Threading.Thread.Sleep(60);
                        Common.FireActionOnUI(new Action(() =>
                        {
                            this.IsTriggered = false;
                        }), DispatcherPriority.Normal);
                        return PUSLE_MODE_STOPPED;
                    }

                    // In auto mode, if 500 ms have passed since the previous capture and no real
                    // trigger was seen, force one trigger and restart the poll count so the forced
                    // acquisition gets a full wait.
                    if (isAutoTrigger)
                    {
                        if ((watchForUpdateMessage.Elapsed.TotalMilliseconds >= millisecondstoWait) && oneSecondValue && !forcedTriggerAuto)
                        {
                            device.writeRaw("TRIG:ARR:FORC");
                            timeoutWhileWaiting = 0;
                            forcedTriggerAuto = true;
                            oneSecondValue = false;
                        }
                    }
                    else if (((watchForUpdateMessage.Elapsed.TotalMilliseconds >= millisecondstoWaitForUpdateMessage)) && !firedMessageOnUI)
                    {
                        this.logger.DisplayOnStatusBar("DataIsComingIn", Category.Info);
                        firedMessageOnUI = true;
                    }

                }

                // Restart so the next capture's 500 ms and 2500 ms limits count from the end of
                // this wait.
                watchForUpdateMessage.Restart();
                if (firedMessageOnUI)
                {
                    this.logger.DisplayOnStatusBar(string.Empty, Category.Info);
                }
                // The wait ended without data. An interruption returns the sentinel; a plain
                // timeout returns result, which is 0 here because nonzero results returned
                // earlier, leaving the buffers zeroed.
                if ((status & 512) == 0 || breakHwdMode || !PowerMeter.IsConnected())
                {
                    Common.FireActionOnUI(new Action(() =>
                    {
                        this.IsTriggered = false;
                    }), DispatcherPriority.Normal);

                    if (breakHwdMode || !PowerMeter.IsConnected())
                    {
                        return PUSLE_MODE_STOPPED;
                    }

                    return result;
                }

                // In auto mode the indicator shows triggered only when the data came from a real
                // trigger, not from the forced one.
                if (internHwdMode)
                {
                    Common.FireActionOnUI(new Action(() =>
                    {
                        if (isAutoTrigger)
                        {
                            this.IsTriggered = !forcedTriggerAuto;
                        }
                    }), DispatcherPriority.Normal);
                    // On PM5020 meters, channels other than 1 receive their values in the fourth
                    // argument; all other meters use the third.
                    if (PowerMeter is PM5020)
                    {
                        if (this.ChannelIndex == 1)
                        {
                            device.getMeasurementSequence(countMeasArray, localArrayTimeStamps, localArrayValues, null);
                        }
                        else {
                            device.getMeasurementSequence(countMeasArray, localArrayTimeStamps, null, localArrayValues);
                        }
                    }
                    else {
                        device.getMeasurementSequence(countMeasArray, localArrayTimeStamps, localArrayValues, null);
                    }
                    
                }
                else
                {
                    // Timeout need to be 20 as library sets write timeout to 20 ms.
                    if (PowerMeter is PM5020)
                    {
                        if (this.ChannelIndex == 1)
                        {
                            device.getMeasurementSequence(countMeasArray, localArrayTimeStamps, localArrayValues, null);
                        }
                        else
                        {
                            device.getMeasurementSequence(countMeasArray, localArrayTimeStamps, null, localArrayValues);
                        }
                    }
                    else {
                        device.getMeasurementSequence(countMeasArray, localArrayTimeStamps, localArrayValues, null);
                    }
                    
                    // A software-configured sequence is not a trigger event, so the indicator is
                    // cleared after each such fetch.
                    Common.FireActionOnUI(new Action(() =>
                    {
                        this.IsTriggered = false;
                    }), DispatcherPriority.Normal);
                }
            }
            catch (Exception e)
            {
                this.logger.SaveOnLogfile("Channel: " + ChannelIndex);
                this.logger.SaveOnLogfile("avrg: " + avrg);
                this.logger.SaveOnLogfile("internTrgHorzPos: " + internTrgHorzPos);
                this.logger.SaveOnLogfile("countMeasArray: " + countMeasArray);
                this.logger.SaveOnLogfile(e.ToString());

                throw(new System.Runtime.InteropServices.ExternalException(" Error getting array data from " + PowerMeter.Name + " : " + SerialNumber));
            }

            return 0;
        }

        /// <summary>
        /// Trapezoid area of one sample pair. For example, y1 = 2, y2 = 4, deltaT = 0.5 gives (2 +
        /// 4) / 2 × 0.5 = 1.5. Any NaN or infinite sample returns +Infinity, after which the scope
        /// loop stops adding pairs.
        /// </summary>
        public static float ComputeArea(float y1, float y2, float deltaT)
        {
            if (float.IsInfinity(y1) || float.IsInfinity(y2) || float.IsNaN(y1) || float.IsNaN(y2))
            {
                return float.PositiveInfinity;
            }
            return (y1 + y2) / 2 * deltaT;
        }

        /// <summary>
        /// PEAK update. It refreshes ranges, waits up to 100 × 15 ms for the meter to report a new
        /// pulse value, then fetches and parses it. The value goes through the same steps as in CW,
        /// but without averaging. About once a second it also reads pulse width, duty cycle and
        /// frequency; on other reads it re-arms the measurement when only one sensor is connected.
        /// </summary>
        protected virtual void UpdateMeasurementsPulsedMode()
        {

            string channel = "";
            if (PowerMeter.Channels > 1)
                channel = ChannelIndex.ToString();

            if (PowerMeter.IsSerialDevice)
            {
                System.Threading.Thread.Sleep(15); // For RS232 device we need some extra delay, due to the limited bauderate.

            }

            // Under autorange, ranges and trigger level are re-read at most every 250 ms. An empty
            // compute-range list, as left by ChangeMeasurementType, forces a range refresh either
            // way.
            if (enableAutoRange && (autoRange && watchAutoRange.Elapsed.TotalMilliseconds >= 250 || MeasurementValueRangesForCompute.Count == 0))
            {
                updateConfiguredRangeValue();
                updateTriggerLevel();
                watchAutoRange.Restart();
            }else if (MeasurementValueRangesForCompute.Count == 0)
            {
                updateConfiguredRangeValue();
            }

            double baseMeasurementValue = double.NaN;
            bool isDataValid = false;
            const int TIMEOUT = 100;
            // PM103 and PM100Dx report a ready value through bit 512 of register 4, and PM5020
            // through a status query answering 1. Other meter types never set isDataValid, so the
            // loop runs its full length.
            for (int s = 0; s < TIMEOUT; s++)
            {
                if (PowerMeter is PM103 || PowerMeter is PM100Dx)
                {
                    short status = 0;
                    int devStatus = device.readRegister(4, out status);

                    isDataValid = (status & 512) != 0;
                }
                else if (PowerMeter is PM5020)
                {
                    device.writeRaw("FETC" + channel + ":STAT?");
                    StringBuilder builder = new StringBuilder(252);
                    uint messageSize = 0;
                    device.readRaw(builder, 252, out messageSize);
                    // The status reply is parsed as an integer; only 1 counts as ready.
                    int statusNow = Int32.Parse(builder.ToString());
                    isDataValid = (statusNow == 1);
                }

                if (isDataValid)
                    break;

                System.Threading.Thread.Sleep(15);
            }

            bool readData = false;
            if (isDataValid)
            {
                // Fetch the pulse value as text, with the channel number in the command on
                // multi-channel meters.
                device.writeRaw("FETC" + channel + "?");
                StringBuilder builder = new StringBuilder(252);
                uint messageSize = 0;
                device.readRaw(builder, 252, out messageSize);

                // Any queued device error marks the fetched text as unusable, and the value stays
                // NaN. readData is still set, so the re-arm or pulse reads below still run.
                bool hadException = false;
                try {
                    int number = 0;
                    StringBuilder error = new StringBuilder(2000);
                    device.errorQuery(out number, error);
                    if (number != 0) {
                        hadException = true;
                    }
                }
                catch(Exception e)
                {
                    logger.SaveOnLogfile("Error on fetch pulse value: " + e.ToString());
                    hadException = true;
                }
                var str = builder.ToString();
                readData = true;
                if (!hadException)
                {
                    // "inf" and "-inf", with or without a trailing dot, map to the infinities. Any
                    // text containing "na" in any case gives NaN, as does unparsable text, and an
                    // exact zero is also treated as NaN. Numbers are parsed with the invariant
                    // culture, so a dot is the decimal separator.
                    if (str.Trim().Equals("-inf.") || str.Trim().Equals("-inf"))
                    {
                        baseMeasurementValue = double.NegativeInfinity;
                    }
                    else if (str.Trim().Equals("inf.") || str.Trim().Equals("inf"))
                    {
                        baseMeasurementValue = double.PositiveInfinity;
                    }
                    else
                    {
                        try
                        {
                            if (str != null && str.ToLower().Contains("na"))
                            {
                                baseMeasurementValue = double.NaN;
                            }
                            else
                            {
                                double interimValue = Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture);
                                baseMeasurementValue = (Math.Abs(interimValue) == 0.0f) ? double.NaN : interimValue;
                            }
                        }
                        catch (SystemException)
                        {
                            baseMeasurementValue = double.NaN;
                        }
                    }
                    if (dataWasInvalid)
                    {
                        this.logger.DisplayOnStatusBar(string.Empty, Category.Info, string.Empty);
                        dataWasInvalid = false;
                    }
                    watchNewDataHardwareMode.Restart();
                }
            }
            else if (watchNewDataHardwareMode.Elapsed.TotalSeconds >= 5)
            {
                this.logger.DisplayOnStatusBar("PulseDataInvalid", Category.Warn, PowerMeter.CustomName);
                MeasFrequency = double.NaN;
                dataWasInvalid = true;
                watchNewDataHardwareMode.Restart();
            }

            // Values above the current range's upper bound are shown as over-range (+Infinity).
            if (baseMeasurementValue > CurrentMeasurementValue.UpperBound)
            {
                baseMeasurementValue = double.PositiveInfinity;
            }

            bool isInRange = false;
            // A NaN is published only after no valid value has come for 500 ms, so short gaps keep
            // the previous display.
            if ((!double.IsNaN(baseMeasurementValue) || watchValidValue.ElapsedMilliseconds >= 500))
            {
                LastMeasurementValidValue = baseMeasurementValue;
                isInRange = true;
            }

            if (isInRange)
            {
                //Here we are where we want to be.
                if (!PowerMeter.IsConnected())
                {
                    return;
                }
                watchValidValue.Restart();
                CurrentMeasurementValue.Value = baseMeasurementValue;
                determineAdditionalMeasurementValuesGivenLastCurrentValue(CurrentMeasurementValue.Value);
                // The analog output voltage follows responsivity × power, clamped to the voltage
                // range. For example, 2 × 3 = 6 with an upper bound of 5 becomes 5.
                if (PowerMeter is PMAnalog && device.IsUsingTLPMDriver())
                {
                    if (AnalogVoltageValue != null && AnalogResponsivity != null)
                    {

                        double newValue = (AnalogResponsivity.Value * PowerMeasurementValue.Value);
                        if (newValue > AnalogVoltageValue.UpperBound)
                        {
                            newValue = AnalogVoltageValue.UpperBound;
                        }
                        if (newValue < AnalogVoltageValue.LowerBound)
                        {
                            newValue = AnalogVoltageValue.LowerBound;
                        }
                        AnalogVoltageValue.Value = newValue;
                    }

                }
                determineNewMeasurementValueType();
                AddDataToHelperList(MeasurementValue);
                if (PowerMeter.Selected && PowerMeter.CollectData)
                {
                    UpdateOverallMaxMin();
                }

                // Pulse width is multiplied by 1000 for display in ms. These reads happen only on
                // cycles that fetched data.
                if ((frequencyUpdatewatcher.Elapsed.TotalMilliseconds >= millisecondstoWaitForFrequency) && readData)
                {
                    double tmpPulseWidth = 0.0;
                    device.measPosPulseWidth(out tmpPulseWidth, ChannelIndex);
                    PosPulseWidth = tmpPulseWidth * 1000.0;

                    double tmpDutyCycle = 0.0;
                    device.measPosDutyCycle(out tmpDutyCycle, ChannelIndex);
                    PosDutyCycle = tmpDutyCycle;

                    double tmpFreq = 0.0;
                    device.measFreq(out tmpFreq, ChannelIndex);
                    MeasFrequency = tmpFreq;

                    if (PowerMeter.ConnectedSensors == 1)
                    {
                        RestartMeasurement("Current");
                    }
                    frequencyUpdatewatcher.Restart();

                }
                else if (readData)
                {
                    // Re-arm for the next pulse value; with two sensors connected this is skipped.
                    if (PowerMeter.ConnectedSensors == 1)
                    {
                        device.writeRaw("ABOR" + channel);
                        device.writeRaw("INIT" + channel);
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
            else
            {
                if (PowerMeter.ConnectedSensors == 1)
                {
                    device.writeRaw("ABOR" + channel);
                    device.writeRaw("INIT" + channel);
                    System.Threading.Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Runs one capture through GetArrayData, then keeps the new arrays or restores the last
        /// good ones. Each sample is converted to power and to the current measurement type, and
        /// power is integrated over the chosen time window. If the sensor is selected and 125 ms
        /// have passed, or immediatly is true, it reads the frequency and publishes the arrays
        /// through OnUpdateArrayMeasurement on the UI.
        /// </summary>
        protected virtual void UpdateMeasurementScopeMode(bool immediatly = false)
        {
            float area = 0;
            // For example, internTimeBase 50 gives countMeasArray 50 and maxCount 5000; the casts
            // drop fractional units.
            uint avrg = (uint)internAveraging;
            uint countMeasArray = (uint)internTimeBase;
            uint maxCount = (uint)internTimeBase * 100;
            int result = GetArrayData(avrg, countMeasArray, maxCount);

            // Abort after every capture and clear breakHwdMode, so an interruption cancels only
            // the capture in progress.
            device.writeRaw("ABOR");
            breakHwdMode = false;
            if (result == PUSLE_MODE_STOPPED)
            {
                return;
            }

            float minValue = float.MinValue;
            float maxValue = float.MaxValue;

            bool hasNewData = true;
            //At first test if we got new data. 
            if (localArrayTimeStamps[4] <= 0.01)
            {
                //no new data.
                hasNewData = false;
            }
            if (hasNewData)
            {
                this.logger.DisplayOnStatusBar(string.Empty, Category.Info, string.Empty);
                //We have new data therefore we can store the data for later use. 
                Array.Copy(localArrayTimeStamps, arrayTimeStamps, (int)maxCount);
                Array.Copy(localArrayValues, arrayValues, (int)maxCount);
            }
            else {
                //We copy the old values back into the local array to compute those values again.
                Array.Copy(arrayTimeStamps, localArrayTimeStamps, (int)maxCount);
                Array.Copy(arrayValues, localArrayValues, (int)maxCount);

            }
            if (!PowerMeter.IsConnected())
            {
                return;
            }

            // The time step for every pair is the second sample's timestamp, read once before the
            // loop.
            float timeStamp = localArrayTimeStamps[1];
            for (int i = 0; i < maxCount; i++)
            {
                float nextTimeStamp = localArrayTimeStamps[i];
                float value = localArrayValues[i];
                // Power is stored before the in-place conversion overwrites localArrayValues[i].
                arrayPower[i] = value/(float)currentlySetResponsivity;
                localArrayValues[i] = DetermineMeasurementValuesGivenLastCurrentValue(value);

                if (!float.IsNaN(value) && !float.IsNaN(minValue))
                {
                    if (value > minValue)
                        minValue = value;

                    if (value < maxValue)
                        maxValue = value;
                }
                else
                {
                    minValue = float.NaN;
                    maxValue = float.NaN;
                }

                // localArrayValues[i + 1] is not converted yet, so y2 is raw value / responsivity
                // like y1. Once area is infinite, no more pairs are added.
                if (i + 1 < maxCount && !float.IsInfinity(area))
                {
                    float t_next = localArrayTimeStamps[i + 1];
                    if (nextTimeStamp >= timeStart && t_next <= timeEnd)
                    {
                        float y1 = value / (float)currentlySetResponsivity;
                        float y2 = localArrayValues[i + 1] / (float)currentlySetResponsivity;
                        area += ComputeArea(y1, y2, timeStamp);
                    }
                }

                if (!PowerMeter.IsConnected())
                {
                    break;
                }
            }

            // Every 4 s, a capture with no new data raises the invalid-data warning and blanks the
            // frequency.
            if (watchNewDataHardwareMode.Elapsed.TotalSeconds >= 4)
            {
                if (!hasNewData)
                {
                    MeasFrequency = double.NaN;
                    this.logger.DisplayOnStatusBar("PulseDataInvalid", Category.Warn, PowerMeter.CustomName);
                }
                watchNewDataHardwareMode.Restart();
            }

            if (!PowerMeter.IsConnected())
            {
                return;
            }
            if ((PowerMeter.Selected && frequencyUpdatewatcher.ElapsedMilliseconds >= 125) || immediatly)
            {
                double frequency = 0;
                device.measFreq(out frequency, ChannelIndex);


                // Go back to hardware-triggered captures after a snapshot taken in software mode.
                internHwdMode = true;
                determineNewMeasurementValueType();

                // A frequency measured without a trigger is not shown.
                if (!isTriggered)
                {
                    frequency = double.NaN;
                }

                Common.FireActionOnUI(new Action(() =>
                {
                    MeasFrequency = frequency;
                    // The tuple holds references to the working buffers, which the next capture
                    // overwrites.
                    OnUpdateArrayMeasurement(new Tuple<uint, float, float[], float[], float[]>( maxCount, area, localArrayTimeStamps, localArrayValues, arrayPower));
                }), DispatcherPriority.Normal);

                frequencyUpdatewatcher.Restart();
            }
        }

        /// <summary>
        /// Converts one raw sample: divides it by the set responsivity and applies Attenuation in
        /// dB as 10^(dB/10). Example: 1e-3 with responsivity 0.5 and 10 dB gives 0.002 × 10 = 0.02;
        /// as PowerdBm that is 10·log10(20) ≈ 13.0. Irradiance divides by BeamArea and multiplies
        /// by 100. Non-positive power gives -Infinity in dBm, and any other measurement type
        /// returns the raw sample.
        /// </summary>
        private float DetermineMeasurementValuesGivenLastCurrentValue(float baseMeasurementValue)
        {
            float interimValue = (float)((float)baseMeasurementValue / (float)currentlySetResponsivity) * (float)Math.Pow(10.0f, (double)Attenuation.Value / 10.0);

            if (measurementType.Equals("Power"))
            {
                return interimValue;
            }
            else if (measurementType.Equals("PowerdBm"))
            {
                if (interimValue > 0.0)
                {
                    return (float)(10.0f * Math.Log10(interimValue * 1000.0f));
                }
                else {
                    return float.NegativeInfinity;
                }
            }
            else if (measurementType.Equals("Irradiance"))
            {
                return (float)((interimValue / (float)this.BeamArea) * 100.0f);
            }
            return baseMeasurementValue;
        }

        /// <summary>
        /// CW update. It reads the latest value, maps over-range to +Infinity, tolerates NaN for up
        /// to 1000 ms, and keeps a sliding window of Averaging.Value readings. The display updates
        /// only once the window is full. With Averaging 3 and readings a, b, c, d, the window
        /// becomes b, c, d and shows (b + c + d) / 3; until three readings exist, nothing new is
        /// shown.
        /// </summary>
        private void UpdateMeasurementsCWMode()
        {
            if (PowerMeter.IsSerialDevice)
            {
                System.Threading.Thread.Sleep(30); // For RS232 device we need some extra delay, due to the limited bauderate.

            }

            // Under autorange, ranges are refreshed at most every 250 ms, and whenever the
            // compute-range list is empty.
            if ((autoRange && watchAutoRange.Elapsed.TotalMilliseconds >= 250) || MeasurementValueRangesForCompute.Count == 0)
            {
                updateConfiguredRangeValue();
                watchAutoRange.Restart();
            }

            double baseMeasurementValue = getLastSeenMeasurementValue();

            if (baseMeasurementValue > CurrentMeasurementValue.UpperBound)
            {
                baseMeasurementValue = double.PositiveInfinity;
            }

            bool isInRange = false;
            if ((!double.IsNaN(baseMeasurementValue) || watchValidValue.ElapsedMilliseconds >= 1000))
            {
                LastMeasurementValidValue = baseMeasurementValue;
                isInRange = true;
                watchValidValue.Restart();
            }


            if (isInRange)
            {
                //We use this shadow variable because LastMeasurementValidValue can change in between due to updating logic in another thread...
                double localMeasurementValue = LastMeasurementValidValue;
                //Here we are where we want to be.
                HandleAveragingFeedback();
                averagingCurrentHelperList.Add(localMeasurementValue);
                // Drop the oldest readings; lowering Averaging shrinks the window on the next
                // call.
                while (averagingCurrentHelperList.Count > Averaging.Value)
                {
                    averagingCurrentHelperList.RemoveAt(0);
                }
                if (averagingCurrentHelperList.Count == Averaging.Value)
                {
                    //Compute average
                    double averageValue = averagingCurrentHelperList.Sum() / Averaging.Value;
                    CurrentMeasurementValue.Value = averageValue;
                    determineAdditionalMeasurementValuesGivenLastCurrentValue(averageValue);
                    determineNewMeasurementValueType();

                    if (AnalogVoltageValue != null && AnalogResponsivity != null && device.IsUsingTLPMDriver())
                    {
                        double newValue = (AnalogResponsivity.Value * PowerMeasurementValue.Value);
                        if (newValue > AnalogVoltageValue.UpperBound)
                        {
                            newValue = AnalogVoltageValue.UpperBound;
                        }
                        if (newValue < AnalogVoltageValue.LowerBound)
                        {
                            newValue = AnalogVoltageValue.LowerBound;
                        }
                        AnalogVoltageValue.Value = newValue;
                    }

                    AddDataToHelperList(MeasurementValue);
                }
                if (PowerMeter.Selected)
                {
                    UpdateOverallMaxMin();
                }
            }
        }

        /// <summary>
        /// In Scope mode a range change interrupts the running capture, so the next capture uses
        /// the new range.
        /// </summary>
        public override void SetMeasurementValueRange(KeyDouble keyRange)
        {

            IsTriggered = false;
            if (pulsedMode == PM103PhotoState.Scope)
            {
                breakHwdMode = true;
            }
            base.SetMeasurementValueRange(keyRange);
        }

        /// <summary>
        /// Interrupts any scope capture, disables the mode buttons, and queues the device switch
        /// after a 125 ms pause. With two sensors the channels are kept in step: entering Scope
        /// also switches the other PhotoPM103 channel to Scope, while entering CW or PEAK moves the
        /// other channel from Scope to CW. Each call returns before queuing anything if the channel
        /// already has the requested mode.
        /// </summary>
        public void SetPulseMode(PM103PhotoState state)
        {
            // Set even when the mode is unchanged, so a repeated click still ends the current
            // capture.
            breakHwdMode = true;
            //No state change, so there is no need to call the hardware.
            if (pulsedMode == state)
                return;
            PulseModeChangeDone = false;
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                System.Threading.Thread.Sleep(125);

                if (state == PM103PhotoState.CW)
                {
                    SetCWState(state);
                    if (PowerMeter.ConnectedSensors == 2)
                    {
                        // Only the first other channel that matches is switched.
                        if (this != PowerMeter.SensorCH1 && PowerMeter.SensorCH1 is PhotoPM103 && (PowerMeter.SensorCH1 as PhotoPM103).PulsedMode == PM103PhotoState.Scope)
                        {
                            (PowerMeter.SensorCH1 as PhotoPM103).SetPulseMode(PM103PhotoState.CW);
                        }
                        else if (this != PowerMeter.SensorCH2 && PowerMeter.SensorCH2 is PhotoPM103 && (PowerMeter.SensorCH2 as PhotoPM103).PulsedMode == PM103PhotoState.Scope)
                        {
                            (PowerMeter.SensorCH2 as PhotoPM103).SetPulseMode(PM103PhotoState.CW);
                        }
                    }

                }
                else if (state == PM103PhotoState.Scope)
                {
                    SetScopeState(state);
                    if (PowerMeter.ConnectedSensors == 2)
                    {
                        if (this != PowerMeter.SensorCH1 && PowerMeter.SensorCH1 is PhotoPM103)
                        {
                            (PowerMeter.SensorCH1 as PhotoPM103).SetPulseMode(PM103PhotoState.Scope);
                        }
                        else if (this != PowerMeter.SensorCH2 && PowerMeter.SensorCH2 is PhotoPM103)
                        {
                            (PowerMeter.SensorCH2 as PhotoPM103).SetPulseMode(PM103PhotoState.Scope);
                        }
                    }
                }
                else if (state == PM103PhotoState.PEAK)
                {
                    SetPeakState(state);
                    if (PowerMeter.ConnectedSensors == 2)
                    {
                        // if sensor one is not this sensor and this sensor supports scope mode then we reset it to CW, we only have one scope mode device at any given time.
                        if (this != PowerMeter.SensorCH1 && PowerMeter.SensorCH1 is PhotoPM103 && (PowerMeter.SensorCH1 as PhotoPM103).PulsedMode == PM103PhotoState.Scope)
                        {
                            (PowerMeter.SensorCH1 as PhotoPM103).SetPulseMode(PM103PhotoState.CW);
                        }
                        else if (this != PowerMeter.SensorCH2 && PowerMeter.SensorCH2 is PhotoPM103 && (PowerMeter.SensorCH2 as PhotoPM103).PulsedMode == PM103PhotoState.Scope)
                        {
                            (PowerMeter.SensorCH2 as PhotoPM103).SetPulseMode(PM103PhotoState.CW);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Restores the AutoRange value saved on entering Scope or PEAK, selects frequency mode 0,
        /// restarts the current measurement and reapplies autorange. It then refreshes bandwidth
        /// and ranges and shows the CW controls; PulseModeChangeDone re-enables the mode buttons
        /// last.
        /// </summary>
        private void SetCWState(PM103PhotoState state)
        {
            Common.FireActionOnUI(new Action(() =>
            {
                PulsedMode = state;
                AutoRange = oldAutoRangeValue;
            }), DispatcherPriority.Normal);
            System.Threading.Thread.Sleep(125);

            try
            {
                device?.setFreqMode(0, ChannelIndex);
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " CW state set frequency mode CW.");
            }
            catch
            {
                // If setting the mode threw, wait 100 ms, read the mode back, and set it again
                // only if it is not already 0.
                System.Threading.Thread.Sleep(100);
                ushort tmpMode = 0;
                device?.getFreqMode(out tmpMode, ChannelIndex);
                if (tmpMode != 0)
                {
                    device?.setFreqMode(0, ChannelIndex);
                }
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " CW state set frequency mode CW.");
            }

            RestartMeasurement("Current");
            this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set current auto range to " + AutoRange);
            // Waits around the autorange command, 500 ms longer when autorange is on, before
            // bandwidth and ranges are read back.
            System.Threading.Thread.Sleep(250);
            device?.setCurrentAutoRange(AutoRange, ChannelIndex);
            if (AutoRange)
            {
                System.Threading.Thread.Sleep(500);
            }

            updateBandWidth();
            updateMeasurementRanges();
            breakHwdMode = false;
            Common.FireActionOnUI(new Action(() =>
            {
                TriggerSourceVisible = false;
                TriggerLevel.IsUsed = false;
                AveragingMS.IsUsed = false;
                TimeBase.IsUsed = false;
                HorizontalPosition.IsUsed = false;
                SignalShapeVisible = false;
                Averaging.IsUsed = true;
                OnPulseModeChanged(EventArgs.Empty);
                PulseModeChangeDone = true;

            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Saves AutoRange for the return to CW, then forces high bandwidth and manual range in the
        /// UI and on the device and selects frequency mode 0. The trigger and timing controls are
        /// shown and software averaging is hidden.
        /// </summary>
        private void SetScopeState(PM103PhotoState state)
        {
            Common.FireActionOnUI(new Action(() =>
            {
                PulsedMode = state;
                oldAutoRangeValue = AutoRange;
                InputFilterState = Bandwidth.high;
                AutoRange = false;
                watchNewDataHardwareMode.Restart();

            }), DispatcherPriority.Normal);
            device?.setFreqMode(0, ChannelIndex);
            this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + ":" + SerialNumber + " : Scope state set frequency mode CW.");
            device.setInputFilterState(false, ChannelIndex);
            this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + ":" + SerialNumber + " : set current auto range to " + AutoRange);
            device?.setCurrentAutoRange(false, ChannelIndex);
            RestartMeasurement("Current");
            breakHwdMode = false;
            Common.FireActionOnUI(new Action(() =>
            {
                TriggerSourceVisible = true;
                TriggerLevel.IsUsed = true;
                AveragingMS.IsUsed = true;
                TimeBase.IsUsed = true;
                HorizontalPosition.IsUsed = true;
                SignalShapeVisible = false;
                Averaging.IsUsed = false;
                OnPulseModeChanged(EventArgs.Empty);
                PulseModeChangeDone = true;

            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Switches the device to frequency mode 1 with the input filter off. AutoRange is saved
        /// and turned off only where the PulsedMode setter made it unavailable, so meters with the
        /// newer-feature flags keep autorange in PEAK. Afterwards it reads the signal shape back
        /// and shows the trigger-level and shape controls.
        /// </summary>
        private void SetPeakState(PM103PhotoState state)
        {
            Common.FireActionOnUI(new Action(() =>
            {
                PulsedMode = state;
                if (!enableAutoRange)
                {
                    oldAutoRangeValue = AutoRange;
                    AutoRange = false;
                }
            }), DispatcherPriority.Normal);
            device.setInputFilterState(false, ChannelIndex);
            if (!enableAutoRange)
            {
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set current auto range to " + AutoRange);
                device?.setCurrentAutoRange(false, ChannelIndex);
            }
            device?.setFreqMode(1, ChannelIndex);
            this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " set frequency mode PEAK.");
            RestartMeasurement("Current");
            breakHwdMode = false;

            updateSignalShape();
            Common.FireActionOnUI(new Action(() =>
            {
                InputFilterState = Bandwidth.high;
                TriggerSourceVisible = false;
                TriggerLevel.IsUsed = true;
                AveragingMS.IsUsed = false;
                TimeBase.IsUsed = false;
                HorizontalPosition.IsUsed = false;
                SignalShapeVisible = true;
                Averaging.IsUsed = false;
                OnPulseModeChanged(EventArgs.Empty);
                PulseModeChangeDone = true;
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Does nothing while an interruption is already pending. Otherwise it stops the current
        /// capture and queues a switch to a software-configured capture; the scope update that
        /// takes it returns to hardware mode after publishing.
        /// </summary>
        public void ForcePulseSnapshotOnRun()
        {
            //if in scopemode then update only on StartStop Button is clicked.
            if (breakHwdMode)
            {
                return;
            }
            breakHwdMode = true;
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                internHwdMode = false;
            }));
        }

        /// <summary>
        /// Like ForcePulseSnapshotOnRun, but it also queues one scope update with immediatly set.
        /// The frequency and arrays are then published even if the sensor isn't selected or the 125
        /// ms throttle hasn't elapsed.
        /// </summary>
        public void ForcePulseSnapshotOnStop()
        {
            //if in scopemode then update only on StartStop Button is clicked.
            if (breakHwdMode)
            {
                return;
            }
            breakHwdMode = true;
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                internHwdMode = false;
                UpdateMeasurementScopeMode(true);
            }));
        }

        public void InterruptPulseMode()
        {
            breakHwdMode = true;
        }

        /// <summary>
        /// Makes TriggerSource follow the device's pin 1 mode. It returns false in CW mode or when
        /// the pin already matches the selected source. Otherwise the UI takes the pin's mode,
        /// External for 2 and Internal for 3, and the method returns true.
        /// </summary>
        public override bool updateTriggerSource(bool sendSettingsToGUI = true)
        {
            ushort pinMode;
            if (PulsedMode == PM103PhotoState.CW)
                return false;

            ushort checkPinStatus = 0;
            device.getDigIoPinMode(1, out pinMode);
            if (TriggerSource == TriggerSourceType.Internal)
            {
                checkPinStatus = 3;
            }
            else
            {
                checkPinStatus = 2;
            }

            if (checkPinStatus == 2 && pinMode == 2) //External
            {
                return false;
            }
            else if (checkPinStatus == 3 && pinMode == 3) //Internal monitoring
            {
                return false;
            }
            else if (checkPinStatus != 2 && pinMode != 2 && checkPinStatus != 3 && pinMode != 3)
            {
                device.setDigIoPinMode(1, 3);
                pinMode = 3;

            }
            Common.FireActionOnUI(new Action(() =>
            {
                // Pin modes other than 2 and 3 leave the UI unchanged, though the method still
                // returns true.
                if (pinMode == 2)
                {
                    TriggerSource = TriggerSourceType.External;
                }
                else if (pinMode == 3)
                {
                    TriggerSource = TriggerSourceType.Internal;
                }
            }), DispatcherPriority.Normal);
            return true;
        }

        /// <summary>
        /// PM5020 meters only get the UI change. For other meters the queued action writes the pin
        /// mode from the field as it is when the action runs, then refreshes the settings.
        /// </summary>
        public void SetTriggerSource(TriggerSourceType triggSource)
        {
            if (pulsedMode == PM103PhotoState.Scope)
            {
                breakHwdMode = true;
            }
            IsTriggered = false;
            TriggerSource = triggSource;

            if (PowerMeter is PM5020) return;


            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                if (triggerSource == TriggerSourceType.Internal)
                {
                    this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set Trigger Mode Internal Monitoring.");
                    device.setDigIoPinMode(1, 3);
                }
                else
                {
                    this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set Trigger Mode External.");
                    device.setDigIoPinMode(1, 2);
                }
                Common.FireActionOnUI(new Action(() =>
                {
                    IsTriggered = false;
                }), DispatcherPriority.Normal);
                updateSettings();
            }));
        }

        /// <summary>
        /// Reads the device's threshold value, minimum and maximum (selectors 0, 1 and 2) and caps
        /// the maximum at 99. TriggerLevel is replaced on the UI only when the value differs, and
        /// the method then returns true.
        /// </summary>
        public override bool updateTriggerLevel(bool sendSettingsToGUI = true)
        {
            if (PulsedMode == PM103PhotoState.CW)
                return false;

            double triggervalue, triggermin, triggermax;
            device.getPeakThreshold(0, out triggervalue, ChannelIndex);
            device.getPeakThreshold(1, out triggermin, ChannelIndex);
            device.getPeakThreshold(2, out triggermax, ChannelIndex);
            if(triggermax > 99) triggermax = 99;
            if (TriggerLevel == null || TriggerLevel.Value != triggervalue)
            {
                Common.FireActionOnUI(new Action(() =>
                {
                    TriggerLevel = new LimitedDouble() { Value = triggervalue, LowerBound = triggermin, UpperBound = triggermax, IsUsed = true };
                }), DispatcherPriority.Normal);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the requested level at once. The queued action then clamps it to the current
        /// bounds (for example, 120 with bounds 0..99 becomes 99), writes it to the device and
        /// refreshes settings.
        /// </summary>
        public void SetTriggerLevel(double level)
        {
            TriggerLevel.Value = level;
            if (pulsedMode == PM103PhotoState.Scope)
            {
                breakHwdMode = true;
            }
            IsTriggered = false;
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                if (level < TriggerLevel.LowerBound)
                {
                    level = TriggerLevel.LowerBound;
                }
                if (level > TriggerLevel.UpperBound)
                {
                    level = TriggerLevel.UpperBound;
                }
                Common.FireActionOnUI(new Action(() =>
                {
                    TriggerLevel.Value = level;
                }), DispatcherPriority.Normal);

                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set TriggerLevel to " + TriggerLevel.Value);
                device.setPeakThreshold(TriggerLevel.Value, ChannelIndex);
                Common.FireActionOnUI(new Action(() =>
                {
                    IsTriggered = false;
                }), DispatcherPriority.Normal);
                updateSettings();
            }));
        }

        /// <summary>
        /// Clamps to the AveragingMS bounds and stores the result in device units of 0.01 ms, so
        /// 0.05 ms gives 5. The time-base and horizontal-position values are rescaled from their
        /// unit counts. With internTimeBase 100 and 0.05 ms, TimeBase becomes 5 to 500 ms and shows
        /// 500 ms.
        /// </summary>
        public void SetAveragingMS(double average)
        {
            breakHwdMode = true;
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                if (average < AveragingMS.LowerBound)
                {
                    average = AveragingMS.LowerBound;
                }
                if (average > AveragingMS.UpperBound)
                {
                    average = AveragingMS.UpperBound;
                }
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set Averaging to " + average + " ms");
                internAveraging = average / 0.01;
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Averaging is " + internAveraging + " units");
                Common.FireActionOnUI(new Action(() =>
                {
                    AveragingMS.Value = average;
                    TimeBase.LowerBound = average * 100;
                    TimeBase.UpperBound = average * 100 * 100;
                    TimeBase.Value = average * 100 * internTimeBase;
                    HorizontalPosition.LowerBound = AveragingMS.Value;
                    HorizontalPosition.UpperBound = AveragingMS.Value * 9999;
                    HorizontalPosition.Value = AveragingMS.Value * internTrgHorzPos;


                    SettingsChanged = true;
                    ScopeSettingsChanged?.Invoke(this, EventArgs.Empty);
                }), DispatcherPriority.Normal);
            }));
        }

        /// <summary>
        /// Clamps to the TimeBase bounds, then converts to units of 100 averaging intervals: 50 ms
        /// at 0.01 ms averaging gives 50 / (100 × 0.01) = 50. The result is clamped to 1..100, so a
        /// capture never exceeds the 10000-entry buffers. The display keeps the clamped ms value,
        /// not one rounded to whole units.
        /// </summary>
        public void SetTimeBase(double tBase)
        {
            breakHwdMode = true;
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                if (tBase < TimeBase.LowerBound)
                {
                    tBase = TimeBase.LowerBound;
                }
                if (tBase > TimeBase.UpperBound)
                {
                    tBase = TimeBase.UpperBound;
                }
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set Time base to " + tBase + " ms");
                internTimeBase = tBase / (100 * AveragingMS.Value);
                if (internTimeBase > 100)
                {
                    internTimeBase = 100;
                }
                if (internTimeBase < 1)
                {
                    internTimeBase = 1;
                }

                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Time base is " + internTimeBase + " units");
                Common.FireActionOnUI(new Action(() =>
                {
                    TimeBase.Value = tBase;

                    SettingsChanged = true;
                    ScopeSettingsChanged?.Invoke(this, EventArgs.Empty);
                }), DispatcherPriority.Normal);
            }));
        }

        /// <summary>
        /// Clamps to the HorizontalPosition bounds and converts to averaging intervals. For
        /// example, 0.5 ms at 0.01 ms averaging gives 50, clamped to 1..9999.
        /// </summary>
        public void SetHorizontalPos(double hPos)
        {
            breakHwdMode = true;
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                if (hPos < HorizontalPosition.LowerBound)
                {
                    hPos = HorizontalPosition.LowerBound;
                }
                if (hPos > HorizontalPosition.UpperBound)
                {
                    hPos = HorizontalPosition.UpperBound;
                }
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set Horizontal Position to " + hPos + " ms");
                internTrgHorzPos = hPos / AveragingMS.Value;
                if (internTrgHorzPos > 9999)
                {
                    internTrgHorzPos = 9999;
                }
                if (internTrgHorzPos < 1)
                {
                    internTrgHorzPos = 1;
                }
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : horizontal position is " + internTrgHorzPos + " units");
                Common.FireActionOnUI(new Action(() =>
                {
                    HorizontalPosition.Value = hPos;
                    SettingsChanged = true;
                    ScopeSettingsChanged?.Invoke(this, EventArgs.Empty);
                }), DispatcherPriority.Normal);
            }));
        }

        /// <summary>
        /// Queries the peak filter, using the channel-numbered command only on multi-channel
        /// meters. A reply containing "over" means Rectangle and anything else means Sine. An empty
        /// reply or an unchanged shape returns false.
        /// </summary>
        public bool updateSignalShape()
        {
            if (PulsedMode == PM103PhotoState.CW)
                return false;

            if (PowerMeter.Channels > 1)
            {
                device?.writeRaw("SENS" + ChannelIndex + ":PEAK:FILT?");
            }
            else {
                device?.writeRaw("SENS:PEAK:FILT?");
            }
            StringBuilder builder = new StringBuilder(256);
            uint messageSize = 0;
            device.readRaw(builder, 256, out messageSize);

            var str = builder.ToString();
            if (!String.IsNullOrEmpty(str))
            {
                var localShape = SignalShapeType.Sine;
                if (str.ToLower().Contains("over"))
                {
                    localShape = SignalShapeType.Rectangle;
                }
                if (localShape != SignalShape)
                {
                    Common.FireActionOnUI(new Action(() =>
                    {
                        SignalShape = localShape;
                    }), DispatcherPriority.Normal);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sine and Triangle map to filter NONE and Rectangle to OVER. The queued write uses
        /// SignalShape as it is when the action runs.
        /// </summary>
        public void SetSignalShape(SignalShapeType shape)
        {
            SignalShape = shape;
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set Trigger Shape " + SignalShape.ToString());

                if (SignalShape == SignalShapeType.Sine || SignalShape == SignalShapeType.Triangle)
                {
                    if (PowerMeter.Channels > 1)
                    {
                        device?.writeRaw("SENS" + ChannelIndex + ":PEAK:FILT NONE");
                    }
                    else {
                        device?.writeRaw("SENS:PEAK:FILT NONE");
                    }

                }
                else
                {
                    if (PowerMeter.Channels > 1)
                    {
                        device?.writeRaw("SENS" + ChannelIndex + ":PEAK:FILT OVER");
                    }
                    else {
                        device?.writeRaw("SENS:PEAK:FILT OVER");
                    }

                }
                updateSettings();
            }));
        }

        /// <summary>
        /// Sets the device-unit scope values directly, without the clamping and bound updates that
        /// the individual setters apply.
        /// </summary>
        public void UpdateInternValues(double avrg, double tBase, double hPos)
        {
            internAveraging = avrg;
            internTimeBase = tBase;
            internTrgHorzPos = hPos;
        }


        /// <summary>
        /// Queued, and does nothing if the type equals the last one applied. Clearing
        /// MeasurementValueRangesForCompute makes the next CW or PEAK update reload the ranges. The
        /// -Infinity zero offset and the reset flags discard values computed for the old type.
        /// </summary>
        public override void ChangeMeasurementType(string measurementType)
        {
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                if (oldMeasurementType != measurementType)
                {
                    Common.FireActionOnUI(new Action(() =>
                    {
                        MeasurementUnit = Sensor.measurementTypesAndUnits[measurementType];
                        MeasurementType = measurementType;
                    }), DispatcherPriority.Normal);
                    MeasurementValueRangesForCompute.Clear();
                    oldMeasurementType = measurementType;
                    zeroOffsetValue = double.NegativeInfinity;
                    if (PulsedMode == PM103PhotoState.Scope)
                    {
                        breakHwdMode = true;
                    }
                    resetSensorMinMax = true;
                    areHelperListValid = false;
                    updateSettings();
                }
            }));
        }


        /// <summary>
        /// Multi-channel meters get the channel number in the command, for example ABOR2 and
        /// CONF2:Current. PEAK mode also restarts acquisition with INIT after 15 ms; other modes
        /// only abort and configure. In Scope mode it also re-enables hardware-triggered captures
        /// and clears a pending interruption.
        /// </summary>
        public override void RestartMeasurement(string measurementType)
        {
            string channel = "";
            if (PowerMeter.Channels > 1)
                channel = ChannelIndex.ToString();

            if (pulsedMode == PM103PhotoState.Scope)
            {
                internHwdMode = true;
                breakHwdMode = false;
            }

            if (pulsedMode == PM103PhotoState.PEAK)
            {
                device.writeRaw("ABOR" + channel);
                device.writeRaw("CONF" + channel + ":" + measurementType);
                System.Threading.Thread.Sleep(15);
                device.writeRaw("INIT" + channel);
            }
            else
            {
                device.writeRaw("ABOR" + channel);
                device.writeRaw("CONF" + channel + ":" + measurementType);
            }
        }

        /// <summary>
        /// Queued auto setup. Outside PEAK it switches to frequency mode 1 for the search. It
        /// starts the peak detector, waits 1 s, polls every 100 ms until the detector stops, waits
        /// 1.5 s, and reads the error queue twice, ignoring failures. It then flags trigger level
        /// and range as updated for UpdateMeasurementValues to clear, restores frequency mode 0
        /// outside PEAK, restarts the measurement, and reads back ranges, trigger source and
        /// trigger level.
        /// </summary>
        public void StartPeakSearch()
        {
            this.logger.DisplayOnStatusBar("StartPeakSearch", Category.Info, string.Empty);
            if (pulsedMode == PM103PhotoState.Scope)
            {
                breakHwdMode = true;
            }
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                string tmpInstance = "";
                if (PowerMeter.Channels > 1)
                    tmpInstance = ChannelIndex.ToString();
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " Start Peak Search for CH" + ChannelIndex);
                if (pulsedMode != PM103PhotoState.PEAK)
                {
                    device.setFreqMode(1, ChannelIndex);
                }
                System.Threading.Thread.Sleep(100);
                device.startPeakDetector(ChannelIndex);
                System.Threading.Thread.Sleep(millisecondstoWaitForFrequency);

                bool isRunning = true;
                // There is no poll limit: the loop runs until the device reports that the detector
                // has stopped.
                while (isRunning)
                {
                    device.isPeakDetectorRunning(out isRunning, ChannelIndex);
                    System.Threading.Thread.Sleep(100);
                    this.logger.DisplayOnStatusBar("StartPeakSearchRunning", Category.Info, string.Empty);
                }
                System.Threading.Thread.Sleep(1500);

                StringBuilder builder = new StringBuilder(252);
                uint messageSize = 0;
                try
                {
                    // The reply text is read and then not used.
                    device.writeRaw("SYST:ERR?");
                    device.readRaw(builder, 252, out messageSize);

                }
                catch
                {
                }
                System.Threading.Thread.Sleep(millisecondstoWait);
                try
                {
                    device.writeRaw("SYST:ERR?");
                    device.readRaw(builder, 252, out messageSize);
                }
                catch
                {
                }

                Common.FireActionOnUI(new Action(() =>
                {
                    TriggerLevelUpdated = true;
                    IsMeasRangeUpdated = true;
                }), DispatcherPriority.Normal);
                if (pulsedMode != PM103PhotoState.PEAK)
                {
                    device.setFreqMode(0, ChannelIndex);
                }
                RestartMeasurement("Current");

                updateMeasurementRanges();

                updateTriggerSource();
                updateTriggerLevel();
                dataWasInvalid = false;
                this.logger.DisplayOnStatusBar("StartPeakSearchReady", Category.Info, string.Empty);
                this.logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " End of Peak Search for CH" + ChannelIndex);
            }));
        }

        /// <summary>
        /// Sets the integration window for the scope area sum; the values take effect when the
        /// queued action runs.
        /// </summary>
        public void SetStartAndEndTimes(float start, float end)
        {
            PowerMeter.actionQueue.Enqueue(new Action(() =>
           {
               timeStart = start;
               timeEnd = end;
           }));
        }

        /// <summary>
        /// Interrupts the capture and updates the UI value. The queued action then sets
        /// isAutoTrigger, with enum value 0 meaning normal and any other value meaning auto.
        /// </summary>
        public void SetAutoTrigger(TriggerType triggertype)
        {
            breakHwdMode = true;
            Trigger = triggertype;
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                isAutoTrigger = ((uint)Trigger != 0); //0 = NORMAL | 1 = AUTO
            }));
        }

        public bool getIsAutoTrigger()
        {
            return isAutoTrigger;
        }

        public void StopScopeModeImmediatly()
        {
            breakHwdMode = true;
        }

        /// <summary>
        /// Throws when no sensor is present: on PM5020 meters through getSensorInfo, on others when
        /// bit 256 of register 4 is clear. Otherwise it returns normally.
        /// </summary>
        protected void ProofSensorConnection()
        {
            if (PowerMeter.IsSerialDevice)
            {
                System.Threading.Thread.Sleep(15);
            }
            if (PowerMeter is PM5020)
            {
                StringBuilder manufacturerName = new StringBuilder(256);
                StringBuilder sensorName = new StringBuilder(256);
                StringBuilder sensorSerialNumber = new StringBuilder(256);
                short sensorType = 0;
                short sensorSubtype = 0;
                short flags = 0;
                //This will throw an exception if no sensor is connected
                device.getSensorInfo(manufacturerName, sensorName, sensorSerialNumber, out sensorType, out sensorSubtype, out flags, ChannelIndex);
                return;
            }

            short state = 0;
            short register = 4;
            device.readRegister(register, out state);
            if ((state & 256) == 0)
            {
                throw (new Exception("No sensor connected."));
            }
        }

        /// <summary>
        /// Raised on the UI after a new averaging, time base or horizontal position has been
        /// applied.
        /// </summary>
        public event EventHandler ScopeSettingsChanged;

    }
}
