/*
 * Keeps one tuning view item per power meter device and tracks which one is selected, refreshing
 * its reading on a 125 ms dispatcher timer. A device change detaches handlers from the old item's
 * device, finds or creates the item for the new source, attaches recording and pulse-mode
 * handlers, and restarts the timer only if the view is selected. Each tick updates the selected
 * item. For pyro sensors, or scope sensors in peak mode, invalid readings are refreshed only after
 * three seconds without a valid one. A change in the length of the measurement text raises
 * ResolutionChanged, and language changes reset the item's culture.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;
using Powermeter;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Media;
using System.Globalization;
using WPFLocalizeExtension.Engine;
using System.ComponentModel;
using System.Linq;

namespace Thorlabs.PMGUI.Tuning.ViewModels
{
    /// <summary>
    /// Manager for the tuning view
    /// </summary>
    public class TuningViewManager : BaseMainViewManager
    {
        /// <summary>
        /// Read by DeviceChangeMethod to decide whether the timer starts again after a switch; it
        /// is not read anywhere else in this class.
        /// </summary>
        public bool IsViewSelected { get; set; }

        #region [Fields]
        /// <summary>
        /// Items are created on first selection of a device and reused on later selections. Nothing
        /// here ever removes an item.
        /// </summary>
        private readonly List<TuningViewItem> items = new List<TuningViewItem>();
        private readonly IMessenger logger;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Time since the last valid pyro or peak reading, or since StartTimer. It gates how often
        /// invalid readings are refreshed.
        /// </summary>
        private readonly Stopwatch watchpyroupdate = new Stopwatch();
        private readonly DispatcherTimer timer;
        private int secondstoUpdatepyro = 3;
        /// <summary>
        /// Set on every device selection so that the first tick updates the item without looking at
        /// the sensor value.
        /// </summary>
        private bool firstStartPyro = true;
        /// <summary>
        /// Length of the last non-empty measurement text. DeviceChangeMethod resets it to 0, so the
        /// first non-empty text after a switch always raises ResolutionChanged.
        /// </summary>
        private int oldMeasurementStringLength;
        /// <summary>
        /// Measures how long the view has been disabled. Each tick restarts it while the view is
        /// enabled, so it counts from the last enabled tick.
        /// </summary>
        private Stopwatch watchEnabledView = new Stopwatch();
        private bool enableView = true;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public TuningViewManager(IEventAggregator eventAggregator, IMessenger logger) : base(eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            // Both subscriptions are skipped if the aggregator returns no event.
            DeviceChange changeEvent = eventAggregator.GetEvent<DeviceChange>();
            if (changeEvent != null)
            {
                changeEvent.Subscribe(DeviceChangeMethod);
            }

            DeviceCustomNameColorChanged customNameColorChangedEvent = eventAggregator.GetEvent<DeviceCustomNameColorChanged>();
            if (customNameColorChangedEvent != null)
            {
                customNameColorChangedEvent.Subscribe(DeviceCustomNameColorChangeMethod);
            }
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;

            this.timer = new DispatcherTimer();
            timer.Tick += DispatcherTimerTick;
            // 125 ms gives about eight ticks per second. The timer is only created here;
            // StartTimer starts it.
            timer.Interval = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 125);
            this.watchpyroupdate.Start();
        }

        public void StartTimer()
        {
            // Restarting the stopwatch makes the three-second wait for invalid pyro readings count
            // from the moment the timer starts.
            this.timer.Start();
            this.watchpyroupdate.Restart();
        }

        public void StopTimer()
        {
            this.timer.Stop();
            this.watchpyroupdate.Stop();
        }

        private TuningViewItem selectedItem;

        public TuningViewItem SelectedItem
        {
            get => selectedItem;
            set
            {
                // Equal values return early, so bindings get no redundant notifications.
                if (selectedItem == value) return;
                selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public bool EnableView
        {
            get => enableView;
            set
            {
                if (enableView == value) return;
                enableView = value;
                RaisePropertyChanged(nameof(EnableView));
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread. It first re-enables the view if needed, then refreshes
        /// the selected item by sensor kind and raises ResolutionChanged or DeviceUpdate as
        /// described below.
        /// </summary>
        public void DispatcherTimerTick(object sender, EventArgs e)
        {
            if (!enableView)
            {
                // Once EnableView is set false, the next tick past 750 ms turns it back on. At 125
                // ms intervals, that is roughly the seventh tick after the last enabled one.
                if (watchEnabledView.Elapsed.TotalMilliseconds > 750)
                {
                    EnableView = true;

                    watchEnabledView.Stop();
                }
            }
            else
            {
                watchEnabledView.Restart();
            }

            // Without a selected item (for example after a non-device source was chosen), the tick
            // does nothing more.
            if (SelectedItem == null) return;

            if (SelectedItem.Source is PMDevice source && source.Sensor != null)
            {
                // Pyro sensors and scope sensors in peak mode may report NaN or infinity between
                // pulses, so they take the throttled path.
                if (source.Sensor is Pyro || (source != null && source.Sensor is IScopeDevice && source.Sensor.PulsedMode == PM103PhotoState.PEAK))
                {
                    if (firstStartPyro)
                    {
                        SelectedItem.Update();
                        if (!string.IsNullOrEmpty(SelectedItem.Measurement))
                        {
                            if (SelectedItem.Measurement.Length != this.oldMeasurementStringLength)
                            {
                                if (!string.IsNullOrEmpty(SelectedItem.Measurement))
                                    this.oldMeasurementStringLength = SelectedItem.Measurement.Length;

                                ResolutionChanged?.Invoke(null, EventArgs.Empty);
                            }
                        }
                        firstStartPyro = false;
                    }
                    else
                    {
                        // The sensor value is read before Update, so the check uses the value from
                        // the previous refresh.
                        double value = (SelectedItem.Source as PMDevice).Sensor.MeasurementValue;
                        if (double.IsNaN(value) || double.IsInfinity(value))
                        {
                            // The stopwatch is not restarted in this branch. Once three seconds
                            // pass with no valid value, every later invalid tick updates until a
                            // valid reading restarts it.
                            if (watchpyroupdate.Elapsed.TotalSeconds >= secondstoUpdatepyro || firstStartPyro)
                            {
                                SelectedItem.Update();
                                if (!string.IsNullOrEmpty(SelectedItem.Measurement))
                                {
                                    if (SelectedItem.Measurement.Length != this.oldMeasurementStringLength)
                                    {
                                        if (!string.IsNullOrEmpty(SelectedItem.Measurement))
                                        {
                                            this.oldMeasurementStringLength = SelectedItem.Measurement.Length;
                                        }

                                        ResolutionChanged?.Invoke(null, EventArgs.Empty);
                                    }
                                }
                            }
                        }
                        else
                        {
                            SelectedItem.Update();

                            if (!string.IsNullOrEmpty(SelectedItem.Measurement))
                            {
                                if (SelectedItem.Measurement.Length != this.oldMeasurementStringLength)
                                {
                                    if (!string.IsNullOrEmpty(SelectedItem.Measurement))
                                    {
                                        this.oldMeasurementStringLength = SelectedItem.Measurement.Length;
                                    }

                                    ResolutionChanged?.Invoke(null, EventArgs.Empty);
                                }
                            }

                            // A valid reading restarts the three-second window.
                            this.watchpyroupdate.Restart();
                        }
                    }
                }
                else
                {
                    // All other sensors update on every tick. Only this branch raises
                    // DeviceUpdate.
                    SelectedItem.Update();
                    if (!string.IsNullOrEmpty(SelectedItem.Measurement))
                    {
                        if (SelectedItem.Measurement.Length != this.oldMeasurementStringLength)
                        {
                            if (!string.IsNullOrEmpty(SelectedItem.Measurement))
                            {
                                this.oldMeasurementStringLength = SelectedItem.Measurement.Length;
                            }

                            ResolutionChanged?.Invoke(null, EventArgs.Empty);
                        }
                    }
                    DeviceUpdate?.Invoke(this, new EventArgs());
                }
                // The wavelength or responsivity shown is recomputed after every tick that has a
                // device with a sensor, whichever branch ran.
                SelectedItem?.ComputeWavelengthOrResponsivityForView(source);
            }

        }

        /// <summary>
        /// Expects SelectedItem to be set. Both callers in this class call it only after an item
        /// has been selected.
        /// </summary>
        public void ResetMinMaxValues()
        {
            if (SelectedItem.Source != null && SelectedItem.Source != null && SelectedItem.Source is Powermeter.PMDevice)
            {
                Powermeter.PMDevice source = SelectedItem.Source as Powermeter.PMDevice;

                if (source?.Sensor != null)
                {
                    // The flag is only ever raised here. Clearing it is left to the sensor side.
                    if (!source.Sensor.ResetSensorMinMax)
                    {
                        source.Sensor.ResetSensorMinMax = true;
                    }

                    SelectedItem.ResetDeltaMode = true;

                    // Four-quadrant sensors in display mode also clear their drawn trace.
                    if (source.Sensor is Powermeter.FourQuadrant && (source.Sensor as Powermeter.FourQuadrant).DisplayMode)
                    {
                        SelectedItem.ResetTrace = true;
                    }
                }
            }
        }

        /// <summary>
        /// Has no effect when no item is selected.
        /// </summary>
        public void ZoomView(bool zoom)
        {
            if (SelectedItem != null)
            {
                SelectedItem.ZoomIn = zoom;
            }
        }

        /// <summary>
        /// Event delegates when we have to change to tuning view
        /// </summary>
        public event EventHandler DeviceChanged;

        /// <summary>
        /// Raised only on ticks for sensors outside the pyro or peak path.
        /// </summary>
        public event EventHandler DeviceUpdate;

        /// <summary>
        /// Raised when the measurement text changes length, so a view can adjust its layout to the
        /// new resolution.
        /// </summary>
        public event EventHandler ResolutionChanged;

        #region [Event Delegates]
        /// <summary>
        /// Called through the DeviceChange event. The old device's handlers are removed before new
        /// ones are attached, so a device selected repeatedly does not collect duplicate
        /// subscriptions.
        /// </summary>
        public void DeviceChangeMethod(object newSource)
        {
            try
            {
                this.oldMeasurementStringLength = 0;
                // Restarting here means a disabled view re-enables about 750 ms after the switch.
                watchEnabledView.Restart();

                if (SelectedItem != null && SelectedItem.Source != null && SelectedItem.Source is PMDevice)
                {
                    (SelectedItem.Source as PMDevice).UpdateRecord -= this.UpdateRecord;
                    (SelectedItem.Source as PMDevice).FinishRecord -= this.FinishRecord;

                    if ((SelectedItem.Source as PMDevice).Sensor != null)
                    {
                        (SelectedItem.Source as PMDevice).Sensor.PulseModeChanged -= this.PulseModeChange;
                    }
                }

                // Any source that is not a PMDevice is treated as null. No item is then selected,
                // the timer stays stopped, and DeviceChanged is still raised.
                if (newSource != null && !(newSource is PMDevice))
                {
                    newSource = null;
                }

                // The timer stays stopped during the switch and is started again when the view
                // is selected. An inactive device still gets the full setup, so the view is ready
                // when PulseModeChange makes it active later.
                StopTimer();

                SelectedItem = null;
                for (int i = 0; i < items.Count; i++)
                {
                    // An existing item is reused. Unlike a new item, its min/max values are not
                    // reset.
                    if (items.ElementAt(i).Source == newSource)
                    {
                        this.firstStartPyro = true;
                        SelectedItem = items.ElementAt(i);
                        if (IsSourceTLvisaPM103orPM5020(SelectedItem.Source) && (SelectedItem.Source as PMDevice).Sensor != null)
                        {
                            (SelectedItem.Source as PMDevice).Sensor.PulseModeChanged += this.PulseModeChange;
                            // For these instruments the view is active only when the device is not
                            // in dual mode and the sensor is not in CW mode.
                            IsActive = !(SelectedItem.Source as PMDevice).IsDualMode && !((SelectedItem.Source as PMDevice).Sensor.PulsedMode == PM103PhotoState.CW);
                        }
                        else
                        {
                            IsActive = true;
                        }

                        (SelectedItem.Source as PMDevice).UpdateRecord += this.UpdateRecord;
                        (SelectedItem.Source as PMDevice).FinishRecord += this.FinishRecord;
                        // German is used when the UI culture is de-DE; every other culture falls
                        // back to en-US. User overrides are disabled.
                        SelectedItem.ActualCulture = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ?
                            new CultureInfo("de-DE", false) : new CultureInfo("en-US", false);

                        // Controls stay disabled while the device is recording.
                        IsEnabled = !((SelectedItem.Source as PMDevice).IsRecording);

                        if (IsViewSelected)
                        {
                            this.StartTimer();
                        }

                        break;
                    }
                }
                // Reached only when no cached item matches. The new item is cached, selected and
                // wired like a reused one, then has its min/max values reset.
                if (SelectedItem == null && newSource != null && newSource is PMDevice)
                {
                    this.firstStartPyro = true;
                    TuningViewItem tempItem = new TuningViewItem(newSource as PMDevice);
                    items.Add(tempItem);
                    SelectedItem = tempItem;

                    if (IsSourceTLvisaPM103orPM5020(SelectedItem.Source))
                    {
                        (SelectedItem.Source as PMDevice).Sensor.PulseModeChanged += this.PulseModeChange;
                        // Here, unlike the reused-item path, dual mode is not checked and only the
                        // CW mode decides IsActive.
                        IsActive = !((SelectedItem.Source as PMDevice).Sensor.PulsedMode == PM103PhotoState.CW);
                    }
                    else
                    {
                        IsActive = true;
                    }

                    (SelectedItem.Source as PMDevice).UpdateRecord += this.UpdateRecord;
                    (SelectedItem.Source as PMDevice).FinishRecord += this.FinishRecord;
                    SelectedItem.ActualCulture = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ?
                    new CultureInfo("de-DE", false) : new CultureInfo("en-US", false);
                    ResetMinMaxValues();

                    IsEnabled = !((SelectedItem.Source as PMDevice).IsRecording);

                    if (IsViewSelected)
                    {
                        this.StartTimer();
                    }
                }

                // Raised after every switch, whether or not an item was selected.
                DeviceChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failure part-way can leave handlers,
                // IsActive or the timer half updated.
                logger.SaveOnLogfile("Error on tuning view manager device change method : " + ex.ToString());
            }

        }

        /// <summary>
        /// Only the third tuple value, the color, is used. Transparent means no change and is
        /// ignored.
        /// </summary>
        public void DeviceCustomNameColorChangeMethod(Tuple<string, string, Color, bool> valuesToUpdate)
        {
            if (SelectedItem != null && SelectedItem.Source is PMDevice)
            {
                if (!valuesToUpdate.Item3.Equals(System.Windows.Media.Colors.Transparent))
                {
                    (SelectedItem.Source as PMDevice).DeviceColor = valuesToUpdate.Item3;
                    SelectedItem.DeviceColor = new SolidColorBrush(valuesToUpdate.Item3);
                }
            }
        }

        #endregion [Event Delegates]

        #region [Helpers]

        /// <summary>
        /// Progress updates with an empty first value are dropped. The second value is the
        /// recording progress.
        /// </summary>
        protected override void UpdateRecord(object sender, Tuple<string, double> e)
        {
            if (string.IsNullOrEmpty(e.Item1))
            {
                return;
            }

            // Runs on the UI thread because the properties set here are bound to the view. Any
            // exception inside is swallowed silently.
            Common.FireAsyncActionOnUI(() =>
            {
                try
                {
                    RecordingProgress = e.Item2;
                    
                    if (SelectedItem != null && SelectedItem.Source != null && SelectedItem.Source is PMDevice)
                    {
                        String type = (SelectedItem.Source as PMDevice).Sensor.MeasurementType;

                        // Any measurement type containing dBm is shown under the localized label
                        // for Power.
                        if (type.Contains("dBm"))
                            type = "Power";

                        var translatedType = LocalizationProvider.GetLocalizedValue($"{type}");                   

                        var actualValue = (SelectedItem.Source as PMDevice).Sensor.LastMeasurementValidValue;
                        var actualunit = (SelectedItem.Source as PMDevice).Sensor.MeasurementUnit;

                        // The last valid value is scaled by the factor for its chosen unit prefix,
                        // so the number and prefix are shown together.
                        var actualPrefix = MathRanges.ComputeMeasurementUnitPrefix(actualValue, actualunit);
                        var factor = MathRanges.GetFactorFromPrefix(actualPrefix);
                        actualValue = actualValue * factor;

                        // Two decimals with the invariant culture, so the decimal separator is a
                        // dot even under German UI culture.
                        RecordingActualValue = $"{translatedType}: {actualValue.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} {actualPrefix}{actualunit}";
                        // Rechecked on each progress update so the controls come back once
                        // recording ends.
                        IsEnabled = !((SelectedItem.Source as PMDevice).IsRecording);
                    }
                }
                catch
                {
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Attached only for sources that pass IsSourceTLvisaPM103orPM5020. It re-evaluates
        /// IsActive when the sensor switches between CW and other modes.
        /// </summary>
        private void PulseModeChange(object sender, EventArgs e)
        {
            if (SelectedItem != null && SelectedItem.Source != null && SelectedItem.Source != null && SelectedItem.Source is PMDevice)
            {
                if ((SelectedItem.Source as PMDevice).Sensor != null)
                {
                    IsActive = !((SelectedItem.Source as PMDevice).Sensor.PulsedMode == PM103PhotoState.CW);
                    // True when the pulsed mode equals the enum's default value.
                    SelectedItem.CWModeIsActive = (SelectedItem.Source as PMDevice).Sensor.PulsedMode == default(PM103PhotoState);

                    // Min/max and delta values from the previous mode are cleared.
                    ResetMinMaxValues();
                }
            }
        }

        /// <summary>
        /// Raised for any property change on the localization dictionary, not only the culture.
        /// </summary>
        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedItem != null)
            {
                SelectedItem.ActualCulture = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ?
                new CultureInfo("de-DE", false) : new CultureInfo("en-US", false);
            }
        }
        #endregion [Helpers]

    }
}
