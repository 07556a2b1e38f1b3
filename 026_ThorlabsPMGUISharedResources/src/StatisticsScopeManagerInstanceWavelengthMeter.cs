using System;
using Prism.Events;
using Thorlabs.PMGUI.BaseDevice;
using WavelengthMeter;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// Used to manage the statistics of ALL the WAVELENGTHMETER SENSOR
    /// </summary>
    public class StatisticsScopeManagerInstanceWavelengthMeter : StatisticsScopeManager
    {
        #region ctor

        /// <summary>
        /// This manager never treats its sensor as four-quadrant; DeviceChange also resets
        /// IsPyroSensor.
        /// </summary>
        public StatisticsScopeManagerInstanceWavelengthMeter(IEventAggregator eventAggregator, IMessenger logger)
            : base(eventAggregator, logger)
        {
            this.IsFourQSensor = false;
        }

        #endregion ctor 

        #region Methods

        /// <summary>
        /// Only a WavelengthMeter is accepted. Anything else, or null, sets Source to null, and
        /// base.DeviceChange runs either way.
        /// </summary>
        protected override void DeviceChange(object newSource)
        {
            if(newSource != null && newSource is WavelengthMeter.WavelengthMeter)
            {
                //set the source of statistics to be the new source            
                Source = newSource as WavelengthMeter.WavelengthMeter;

                // The casts here and below assume WavelengthMeter is IBaseDevice and RecordData;
                // handlers added here are removed in DeviceChangeMethod before the next
                // DeviceChange.
                Sourceidentifier = (Source as IBaseDevice).UniqueIdentifier;

                //when we change source the old range is resetted
                OldRange = string.Empty;

                (Source as RecordData).UpdateRecord += UpdateRecord;
                (Source as RecordData).FinishRecord += FinishRecord;
                (Source as WavelengthMeter.WavelengthMeter).PropertyChanged += WavelengthMeter_PropertyChanged;
                //this property will help for x1ksPerSec and x100kPerSec sensors
                Supports100kSperS = false;

                this.IsPyroSensor = false;
            }
            else
            {
                Source = null;
            }

            base.DeviceChange(Source);
        }

        /// <summary>
        /// Only a MeasType change clears the history, so readings of different types never share
        /// statistics.
        /// </summary>
        private void WavelengthMeter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var source = Source as WavelengthMeter.WavelengthMeter;

            if (source != null)
            {
                if(e.PropertyName == "MeasType")//when the measurment type is changed we need to clear all
                {
                    ClearResourcesDirect();
                }
            }
        }

        /// <summary>
        /// Only the device buffer is cleared here; this device has no maximum value to reset.
        /// </summary>
        protected override void ClearResourcesDirect()
        {
            var source = Source as WavelengthMeter.WavelengthMeter;

            if (source != null)
            {                
                lock (source.LockHelperList)
                {
                    source.LastMeassurementsHelperList.Clear();
                }

            }

            base.ClearResourcesDirect();
        }

        /// <summary>
        /// Order: detach from the old source, queue or run DeviceChange, then let the base clear.
        /// Without a WPF Application, DeviceChange runs synchronously.
        /// </summary>
        protected override void DeviceChangeMethod(object newSource)
        {
            if (Source != null && Source is RecordData)
            {
                (Source as RecordData).UpdateRecord -= UpdateRecord;
                (Source as RecordData).FinishRecord -= FinishRecord;
                (Source as RecordData).PropertyChanged -= WavelengthMeter_PropertyChanged;
                
            }
            //this variable defines if the scope will be rendered or not
            IsActive = true;
            
            //this will enqueue all actions, in order to executed only after clear resources is done
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                actionQueueSSM.Enqueue(() => DeviceChange(newSource));
            }
            else
            {
                DeviceChange(newSource);
            }
            //clear devices in base
            base.DeviceChangeMethod(newSource);
        }

        /// <summary>
        /// A pending ResetSource is consumed on this tick and nothing is collected until the next
        /// one.
        /// </summary>
        protected override void DispatcherTimerTick()
        {
            var wlMeter = Source as WavelengthMeter.WavelengthMeter;

            if (wlMeter == null)
            {
                return;
            }

            //update the plot every timer tick only if we are in live mode
            if (!ResetSource && SelectedChartMode == (int)StatisticsScopeChartMode.Scope)
            {
                //collect values
                CollectDataFromDevice(wlMeter);

                // Points are already in history; while stopped the display is not refreshed.
                if (Application.Current != null && !Run)//check if stopped
                {
                    return;
                }

                UpdateScopeStatisticsData(wlMeter );
            }
            else if (ResetSource)
            {
                ClearResourcesDirect();
                ResetSource = false;

            }
        }

        /// <summary>
        /// factor stays 1: wavelength values are never rescaled by a unit prefix, and the histogram
        /// uses the device's MeasurementPrecision instead.
        /// </summary>
        private void UpdateScopeStatisticsData(WavelengthMeter.WavelengthMeter wlMeter)
        {
            double factor = 1;
           

            //dont update the screen if we didnt play
            if (!Playing)
            {
                return;
            }

            //get points to plot
            if (!this.CollectForScope)
            {
                ComputeMinMaxMean(helpListOnZoomInMode);
                ComputeHistogramWithDefinedPrecision(helpListOnZoomInMode, wlMeter.MeasurementPrecision);
            }
            else
            {
                ComputeMinMaxMean(LastMeasurements, true);
                ComputeHistogramWithDefinedPrecision(LastMeasurements, wlMeter.MeasurementPrecision);
            }

            Common.FireActionOnUI(() =>
            {
                // Compute in which precision the scope data will be shown
                int scopeValueResolution = 3;
                ComputeMaximumMinimumScopeAndRoundFactor(wlMeter, factor, out scopeValueResolution);

                // Both lists empty means nothing to show, and the indexing below would throw.
                if (helpListOnZoomInMode.Count > 0 || LastMeasurements.Count > 0)
                {
                    double actualValue = (helpListOnZoomInMode.Count > 0) ? helpListOnZoomInMode[helpListOnZoomInMode.Count - 1].Item2 : LastMeasurements[LastMeasurements.Count - 1].Item2;
                    double actualFactor = GetFactorFromUnitPrefix(actualValue, wlMeter.MeasurementUnit, actualValue);
                    int roundFactor = 3;
                    ComputeMaximumMinimumScopeAndRoundFactor(wlMeter, actualFactor, out roundFactor);

                    // Rounding the scope values.
                    LastMeasurement = actualValue;
                    MinimumOnDisplay = MinimumOnDisplay;
                    // double.MinValue means no maximum yet and is shown as negative infinity,
                    // which makes the common data show NaN and "---".
                    this.MaximumOnDisplay = MaximumOnDisplay == double.MinValue ? Double.NegativeInfinity : MaximumOnDisplay;
                    // Calculate the common statistics data
                    UpdateScopeStatisticsCommonData(wlMeter, factor, scopeValueResolution);
                    // Calculated elapsed time in terms of seconds
                    EllapsedTime = (helpListOnZoomInMode.Count > 0) ? helpListOnZoomInMode[helpListOnZoomInMode.Count - 1].Item1 - helpListOnZoomInMode[0].Item1 : LastMeasurements[LastMeasurements.Count - 1].Item1 - LastMeasurements[0].Item1;
                    TimeSpan ellapsedTime = EllapsedTime;
                    // Display the received time in hh:mm:ss format

                    if(ellapsedTime.TotalSeconds >= MaxSeconds || CollectOnSamples)
                    {
                        ellapsedTime = EllapsedTime;
                        EllapsedTimeDisplay = ellapsedTime.ToString(@"hh\:mm\:ss");
                    }
                    else
                    {
                        // Below MaxSeconds in time mode the display rounds up: 2.3 s shows
                        // 00:00:03, and exactly 2.000 s does too.
                        int fractionLeft = 1000 - EllapsedTime.Milliseconds;
                        ellapsedTime = EllapsedTime;
                        ellapsedTime = ellapsedTime.Add(new TimeSpan(0, 0, 0, 0, fractionLeft));//add miliseconds
                        EllapsedTimeDisplay = ellapsedTime.ToString(@"hh\:mm\:ss");
                    }

                    XAxisTitle = LocalizationProvider.GetLocalizedValue("Time") + " (s)";

                    if (IsPyroSensor)
                    {
                        Samples = NonNanValueCounter;
                    }
                    else
                    {
                        Samples = helpListOnZoomInMode.Count > 0 ? helpListOnZoomInMode.Count : LastMeasurements.Count;
                    }
                    
                    // Large counts are shown in thousands, e.g. 12345 samples shows as 12 ks.
                    if (Samples > MaxSamplesDisplay)
                    {
                        SamplesDisplay = (Samples / 1000).ToString("F0");
                        SamplesUnit = "ks";
                    }
                    else
                    {
                        SamplesDisplay = Samples.ToString();
                        SamplesUnit = "";
                    }

                    // In zoom mode StartTimeDisplay keeps the start of the live history.
                    if (helpListOnZoomInMode.Count == 0 && LastMeasurements.Count > 0)
                    {
                        StartTimeDisplay = LastMeasurements[0].Item1;
                    }

                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// On Zoom or Scope, compute the min and max scope value and the rounding factor in which the value will be shown. 
        /// </summary>
        /// <param name="wlMeter"></param>
        /// <param name="factor"></param>
        /// <param name="roundFactorMeasurement"></param>
        private void ComputeMaximumMinimumScopeAndRoundFactor(WavelengthMeter.WavelengthMeter wlMeter, double factor,  out int roundFactorMeasurement)
        {
            // Precision here is fixed at 1; mean and deviation use MeasurementPrecision instead.
            roundFactorMeasurement = 1;

            if (CollectForScope)
            {
                if (!Double.IsInfinity(Maximum) && Maximum > double.MinValue && Maximum > 0)
                {
                    // Headroom is a tenth of Maximum: 800 gives 880. Without a positive finite
                    // maximum the top is 0.
                    MaximumScope = Maximum + Math.Abs(Maximum) / 10;
                }
                else
                {
                    MaximumScope = 0; ;
                }

                if (!Double.IsNaN(Minimum) && !Double.IsInfinity(Minimum))
                {
                        if (Minimum < double.MaxValue)
                        {
                            // Unlike the photon counter, the minimum is not pinned to zero, so the
                            // axis hugs the data.
                            MinimumScope = Minimum;
                        }
                        else
                        {
                            MinimumScope = 0;
                        }
                }
                else
                {
                    MinimumScope = 0;
                }
            }                        
        }
        
        private int calculateRoundFactor(double maxMeasurementValue, string measUnit)
        {
            double factor = MathRanges.GetFactorFromPrefix(MathRanges.ComputeMeasurementUnitPrefix(maxMeasurementValue, measUnit));
            double tempResult = Math.Round(maxMeasurementValue * factor, 0);

            if (Math.Abs(maxMeasurementValue) < 999.99)//this is regarding the prefix type
            {
                return 0;
            }
            else if (Math.Abs(tempResult) < 9.999)
            {
                return 3;
            }
            else if (Math.Abs(tempResult) < 99.99)
            {
                return 2;
            }
            else
            {
                return 1;
            }

        }

        /// <summary>
        /// isnan is true for an infinite minimum or maximum or a NaN minimum; then mean, deviation
        /// and ratio show NaN or "---".
        /// </summary>
        private void UpdateScopeStatisticsCommonData(WavelengthMeter.WavelengthMeter wlMeter, double factor, int roundFactorMeasurement)
        {
            bool isnan = Double.IsInfinity(MinimumOnDisplay) || Double.IsInfinity(MaximumOnDisplay) || Double.IsNaN(MinimumOnDisplay);

            // MeanValue must take the mean before the next line overwrites it with the rounded
            // value.
            MeanValue = isnan ? double.NaN : Mean;

            //round the mean value with the give precision
            Mean = isnan ? Double.NaN : Math.Round(Mean * factor, (int)wlMeter.MeasurementPrecision);

            //compute the measurement value resolution based on the measurement precision
            MeasurementValueResolution = "{0:F" + wlMeter.MeasurementPrecision + "}";

            //temporary fix for dBm standard deviations because “Spectral Response” measurement does not reset when switching to a new exposure time 
            StandardDeviation = isnan || wlMeter.MeasurementUnit.Equals("dBm") ? "---" : LocalstandardDeviation.ToString(@"F" + wlMeter.MeasurementPrecision.ToString(), ActualCulture);
            StdDevValue = isnan || wlMeter.MeasurementUnit.Equals("dBm") ? Double.NaN : LocalstandardDeviation;

            string measurementValueLocalized = LocalizationProvider.GetLocalizedValue(wlMeter.MeasType.ToString());
             // A zero or negative minimum shows "---" instead of dividing: 1200 over 1000 gives
             // "1.200 : 1".
             Ratio = isnan || Minimum <= 0 ? "---" : (Maximum / Minimum).ToString(@"F3", ActualCulture) + " : 1";

            // No unit prefix is added, matching the unscaled values.
            Unit = wlMeter.MeasurementUnit;

            YAxisTitle = measurementValueLocalized + " (" + Unit + ")";
        }

        /// <summary>
        /// The device buffer is always drained first, so points that arrive while stopped are
        /// dropped on the next call.
        /// </summary>
        private void CollectDataFromDevice(WavelengthMeter.WavelengthMeter wlMeter)
        {
            int howManyToRemove = 0;

            //clear temp list, will hold data from source
            tmpListHelper.Clear();

            // Parse the helper list to copy the values and change the device helper list
            CollectDataFromDeviceSource(wlMeter);

            //check if we need to collect anything
            if (!this.CollectForScope || !Playing)//zoom mode
            {
                // Zoom mode, or not playing, seeds the zoom list once from a copy of the live
                // history.
                if (helpListOnZoomInMode.Count == 0)
                {
                    helpListOnZoomInMode.AddRange(LastMeasurements);
                }

                if (Application.Current != null && !Run)//check if stopped
                {
                    return;
                }

                //check how many points need to be removed if any
                howManyToRemove = helpListOnZoomInMode.GetDataToRemove(tmpListHelper, CollectOnSamples, SamplesToCollect, MilisecondsToCollect);

                //add the new points if any
                if (tmpListHelper.Count > 0 || howManyToRemove > 0)
                {
                    if (Application.Current != null && !Run)//check if stopped
                    {
                        return;
                    }

                    helpListOnZoomInMode.AddRange(tmpListHelper);

                    //clear old points if need be
                    if (howManyToRemove > 0)
                    {
                        helpListOnZoomInMode.RemoveRange(0, howManyToRemove);
                    }

                }
            }
            else
            {
                // Back in live mode, the zoom history replaces the live history and the zoom list
                // is emptied.
                if (helpListOnZoomInMode.Count > 0)//if we are switching from zoom to scope clear the history for live
                {                    
                    LastMeasurements.Clear();
                    LastMeasurements.AddRange(helpListOnZoomInMode);
                    helpListOnZoomInMode.Clear();
                }

                if (Application.Current != null && !Run)//check if stopped
                {
                    return;
                }

                //check how many points need to be removed if any
                howManyToRemove = LastMeasurements.GetDataToRemove(tmpListHelper, CollectOnSamples, SamplesToCollect, MilisecondsToCollect);

                //add the new points if any
                if (tmpListHelper.Count > 0 || howManyToRemove > 0)
                {
                    if (Application.Current != null && !Run)//check if stopped
                    {
                        return;
                    }

                    LastMeasurements.AddRange(tmpListHelper);

                    //clear old points if need be
                    if (howManyToRemove > 0)
                    {
                        LastMeasurements.RemoveRange(0, howManyToRemove);
                    }

                }
            }
        }

        /// <summary>
        /// Copy and clear under one hold of the lock, so no point added under that lock in between
        /// is lost.
        /// </summary>
        private void CollectDataFromDeviceSource(WavelengthMeter.WavelengthMeter wlMeter)
        {
            lock (wlMeter.LockHelperList)
            {
                tmpListHelper.AddRange(wlMeter.LastMeassurementsHelperList);
                wlMeter.LastMeassurementsHelperList.Clear();
            }
        }

        /// <summary>
        /// An empty or null Item1 is ignored. The value uses invariant culture with 2 decimals, and
        /// any exception in the UI action is swallowed.
        /// </summary>
        protected override void UpdateRecord(object sender, Tuple<string,double> e)
        {
            if (string.IsNullOrEmpty(e.Item1))
            {
                return;
            }
            Common.FireAsyncActionOnUI(() =>
            {
                try
                {
                    this.RecordingProgress = e.Item2;
                    if (Source != null && Source is WavelengthMeter.WavelengthMeter)
                    {
                        WavelengthMeter.WavelengthMeter wlMeter = Source as WavelengthMeter.WavelengthMeter;
                        string measValueLocalized = LocalizationProvider.GetLocalizedValue(wlMeter.MeasType.ToString());
                        double valueInRange = wlMeter.MeasurementValue;
                        string prefix = MathRanges.ComputeMeasurementUnitPrefix(valueInRange, wlMeter.MeasurementUnit);
                        double factor = MathRanges.GetFactorFromPrefix(prefix);
                        valueInRange = valueInRange * factor;
                        
                        this.RecordingActualValue = measValueLocalized + ": " + valueInRange.ToString(@"F2", System.Globalization.CultureInfo.InvariantCulture)
                            + " " + prefix + wlMeter.MeasurementUnit;
                        this.IsEnabled = !wlMeter.IsRecording;
                    }
                }
                catch
                {
                }


            }, DispatcherPriority.Normal);

            

        }       
        #endregion
    }
}
