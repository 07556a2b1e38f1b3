using System;
using System.ComponentModel;
using Prism.Events;
using Thorlabs.PMGUI.BaseDevice;
using SinglePhotonCounter;
using System.Windows;
using System.Windows.Threading;

namespace Thorlabs.PMGUI.SharedResources
{ 
    /// <summary>
    /// Used to manage the statistics of ALL the SPCNT SENSOR
    /// </summary>
    public class StatisticsScopeManagerInstanceSPCNT : StatisticsScopeManager
    {
        #region ctor

        /// <summary>
        /// This manager never treats its sensor as four-quadrant; DeviceChange likewise resets
        /// IsPyroSensor for every SPCNT source.
        /// </summary>
        public StatisticsScopeManagerInstanceSPCNT(IEventAggregator eventAggregator, IMessenger logger)
            : base(eventAggregator, logger)
        {
            this.IsFourQSensor = false;
        }

        #endregion ctor 

        #region Methods

        /// <summary>
        /// Only an SPCNT is accepted. Any other object, or null, sets Source to null, and
        /// base.DeviceChange runs in both branches, so the previous device never stays attached.
        /// </summary>
        protected override void DeviceChange(object newSource)
        {
            if(newSource != null && newSource is SPCNT)
            {
                //set the source of statistics to be the new source            
                Source = newSource as SPCNT;

                // The casts here and below assume SPCNT is both IBaseDevice and RecordData; if it
                // were not, 'as' yields null and the member access throws. Handlers added here are
                // removed in DeviceChangeMethod before the next DeviceChange, so a device is
                // subscribed only once.
                Sourceidentifier = (Source as IBaseDevice).UniqueIdentifier;

                //when we change source the old range is resetted
                OldRange = string.Empty;

                (Source as RecordData).UpdateRecord += UpdateRecord;
                (Source as RecordData).FinishRecord += FinishRecord;
                (Source as SPCNT).PropertyChanged += Spcnt_PropertyChanged;
                //this property will help for x1ksPerSec and x100kPerSec sensors
                Supports100kSperS = false;

                // With IsPyroSensor false, Samples counts list entries rather than
                // NonNanValueCounter.
                this.IsPyroSensor = false;
            }
            else
            {
                Source = null;
            }

            base.DeviceChange(Source);
        }

        /// <summary>
        /// Only a MeasValue change clears the history; points taken under the old measurement value
        /// would otherwise mix into min, max and mean of the new one.
        /// </summary>
        private void Spcnt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var source = Source as SPCNT;

            if (source != null)
            {
                if(e.PropertyName == "MeasValue")//when the measurment type is changed we need to clear all
                {
                    ClearResourcesDirect();
                }
            }
        }

        /// <summary>
        /// The device buffer is emptied under LockHelperList, the same lock the collector uses, and
        /// MeasurementValueMax is zeroed so precision and scope height come from new data only.
        /// </summary>
        protected override void ClearResourcesDirect()
        {
            var source = Source as SPCNT;

            if (source != null)
            {                
                lock (source.LockHelperList)
                {
                    source.LastMeassurementsHelperList.Clear();
                }
                                
                source.MeasurementValueMax = 0;

            }

            base.ClearResourcesDirect();
        }

        /// <summary>
        /// Order: detach from the old source, queue or run DeviceChange, then let the base clear.
        /// Without a WPF Application, DeviceChange runs synchronously instead of being queued.
        /// </summary>
        protected override void DeviceChangeMethod(object newSource)
        {
            if (Source != null && Source is RecordData)
            {
                (Source as RecordData).UpdateRecord -= UpdateRecord;
                (Source as RecordData).FinishRecord -= FinishRecord;
                (Source as RecordData).PropertyChanged -= Spcnt_PropertyChanged;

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
        /// A pending ResetSource is consumed on this tick: history is cleared, the flag is dropped
        /// and nothing is collected until the next tick.
        /// </summary>
        protected override void DispatcherTimerTick()
        {
            var spcnt = Source as SPCNT;

            if (spcnt == null)
            {
                return;
            }

            //update the plot every timer tick only if we are in live mode
            if (!ResetSource && SelectedChartMode == (int)StatisticsScopeChartMode.Scope)
            {
                //collect values
                CollectDataFromDevice(spcnt);

                // The points are already moved into history, but while stopped the display is not
                // refreshed. With no Application the stop check is skipped.
                if (Application.Current != null && !Run)//check if stopped
                {
                    return;
                }

                UpdateScopeStatisticsData(spcnt);
            }
            else if (ResetSource)
            {
                ClearResourcesDirect();
                ResetSource = false;

            }
        }

        /// <summary>
        /// Statistics are computed before the UI action; only display properties are set inside it.
        /// Zoom mode reads helpListOnZoomInMode, live mode reads LastMeasurements.
        /// </summary>
        private void UpdateScopeStatisticsData(SPCNT spcnt)//use this function for SPCNT and PCTRL because the scaling is 1
        {
            double factor = 1;//gets assign after round factor calculated inside ComputeMaximumMinimumScopeAndRoundFactor

            //dont update the screen if we didnt play
            if (!Playing)
            {
                return;
            }

            //get points to plot and compute statistics data
            if (!this.CollectForScope)
            {
                ComputeMinMaxMean(helpListOnZoomInMode);
                factor = GetFactorFromUnitPrefix(Maximum, spcnt.MeasurementUnit, spcnt.MeasurementValueMax);
                ComputeHistogram(helpListOnZoomInMode, factor);
            }
            else
            {
                ComputeMinMaxMean(LastMeasurements, true);
                factor = GetFactorFromUnitPrefix(Maximum, spcnt.MeasurementUnit, spcnt.MeasurementValueMax);
                ComputeHistogram(LastMeasurements, factor);
            }

            Common.FireActionOnUI(() =>
            { 
                // Compute in which precision the scope data will be shown
                int scopeValueResolution = 3;
                // This call also sets MaximumScope and MinimumScope; its out value is the
                // precision for min, max, mean and deviation.
                ComputeMaximumMinimumScopeAndRoundFactor(spcnt, factor, out scopeValueResolution);

                // Both lists empty means nothing to show, and the first/last indexing below would
                // throw.
                if (helpListOnZoomInMode.Count > 0 || LastMeasurements.Count > 0)
                {
                   
                        
                        
                        double actualValue = (helpListOnZoomInMode.Count > 0) ? helpListOnZoomInMode[helpListOnZoomInMode.Count - 1].Item2 : LastMeasurements[LastMeasurements.Count - 1].Item2;
                        // The latest value gets its own prefix factor, so LastMeasurement can use
                        // a different prefix than min, max and mean.
                        double actualFactor = GetFactorFromUnitPrefix(actualValue, spcnt.MeasurementUnit, actualValue);
                        int roundFactor = 3;
                        // The factor argument does not change the precision, so roundFactor equals
                        // scopeValueResolution.
                        ComputeMaximumMinimumScopeAndRoundFactor(spcnt, actualFactor, out roundFactor);

                        // Rounding the scope values.
                        LastMeasurement = Math.Round(actualValue * actualFactor, roundFactor);
                        MinimumOnDisplay = Math.Round(MinimumOnDisplay * factor, scopeValueResolution);
                        // double.MinValue means no maximum yet; it is shown as negative infinity,
                        // which also makes the common data show NaN and "---".
                        this.MaximumOnDisplay = MaximumOnDisplay == double.MinValue ? Double.NegativeInfinity : Math.Round(MaximumOnDisplay * factor, scopeValueResolution);
                        // Calculate the common statistics data
                        UpdateScopeStatisticsCommonData(spcnt, factor, scopeValueResolution);
                        // Calculated elapsed time in terms of seconds
                        EllapsedTime = (helpListOnZoomInMode.Count > 0) ? helpListOnZoomInMode[helpListOnZoomInMode.Count - 1].Item1 - helpListOnZoomInMode[0].Item1 : LastMeasurements[LastMeasurements.Count - 1].Item1 - LastMeasurements[0].Item1;
                        TimeSpan ellapsedTime = EllapsedTime;
                        // Display the received time in hh:mm:ss format

                        if(ellapsedTime.TotalSeconds >= MaxSeconds || CollectOnSamples)
                        {
                            ellapsedTime = EllapsedTime;
                            // "hh" is the hours component only, so elapsed times of a day or more
                            // lose the days.
                            EllapsedTimeDisplay = ellapsedTime.ToString(@"hh\:mm\:ss");
                        }
                        else
                        {
                            // Below MaxSeconds in time mode the display rounds up to the next
                            // whole second: 2.3 s gives fractionLeft 700 ms and shows 00:00:03;
                            // exactly 2.000 s adds a full second and also shows 00:00:03.
                            int fractionLeft = 1000 - EllapsedTime.Milliseconds;
                            ellapsedTime = EllapsedTime;
                            ellapsedTime = ellapsedTime.Add(new TimeSpan(0, 0, 0, 0, fractionLeft));//add miliseconds
                            EllapsedTimeDisplay = ellapsedTime.ToString(@"hh\:mm\:ss");
                        }

                        XAxisTitle = LocalizationProvider.GetLocalizedValue("Time") + " (s)";

                        if(IsPyroSensor)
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
        /// <param name="spcnt"></param>
        /// <param name="factor"></param>
        /// <param name="roundFactorMeasurement"></param>
        private void ComputeMaximumMinimumScopeAndRoundFactor(SPCNT spcnt, double factor,  out int roundFactorMeasurement)
        {
            // Precision depends only on MeasurementValueMax and unit. In zoom mode the scope
            // bounds are left as they were.
            roundFactorMeasurement = calculateRoundFactor(spcnt.MeasurementValueMax , spcnt.MeasurementUnit) ;

            if (CollectForScope)
            {
                if (!Double.IsInfinity(Maximum) && Maximum > double.MinValue && Maximum > 0)
                {
                    // Headroom is a tenth of the larger of Maximum and MeasurementValueMax:
                    // Maximum 800, MeasurementValueMax 1000 gives 900; Maximum 1200 gives 1320.
                    MaximumScope = Maximum + (Maximum > spcnt.MeasurementValueMax ? Math.Abs(Maximum) / 10 : Math.Abs(spcnt.MeasurementValueMax) / 10);

                }
                else
                {

                    // After ClearResourcesDirect, MeasurementValueMax is 0, so the top is 0 too.
                    MaximumScope = spcnt.MeasurementValueMax / 10;
                }
                

                if (!Double.IsNaN(Minimum) && !Double.IsInfinity(Minimum))
                {
                        if (Minimum < double.MaxValue)
                        {
                            // A positive minimum is pinned to 0 so the axis starts at zero; only a
                            // negative minimum goes below it.
                            MinimumScope = Minimum > 0 ? 0 : Minimum;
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

        /// <summary>
        /// Magnitudes below 999.99 always get 0 decimals. Otherwise the prefixed value, rounded to
        /// an integer, decides: up to 9 gives 3 decimals, up to 99 gives 2, larger gives 1.
        /// </summary>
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
        private void UpdateScopeStatisticsCommonData(SPCNT spcnt, double factor, int roundFactorMeasurement)
        {
            bool isnan = Double.IsInfinity(MinimumOnDisplay) || Double.IsInfinity(MaximumOnDisplay) || Double.IsNaN(MinimumOnDisplay);

            // MeanValue must take the unscaled mean before the next line overwrites Mean with the
            // scaled, rounded value.
            MeanValue = isnan ? double.NaN : Mean;

            // Round the mean value with the give precision
            Mean = isnan ? Double.NaN : Math.Round(Mean * factor, roundFactorMeasurement);

            // Compute the measurement value resolution based on the round factor
            MeasurementValueResolution = StatisticsExtensionMethods.ComputeMeasurementValueResolution(roundFactorMeasurement);

            // temporary fix for dBm standard deviations because “Spectral Response” measurement does not reset when switching to a new exposure time 
            StandardDeviation = isnan || spcnt.MeasurementUnit.Equals("dBm") ? "---" : Math.Round(LocalstandardDeviation * factor, roundFactorMeasurement).ToString(@"F" + roundFactorMeasurement.ToString(), ActualCulture);
            // StdDevValue keeps the unscaled deviation, like MeanValue.
            StdDevValue = isnan || spcnt.MeasurementUnit.Equals("dBm") ? Double.NaN : LocalstandardDeviation;

            string measurementValueLocalized = String.Empty;

            // Any other MeasValue leaves Ratio unchanged and the axis name empty.
            switch (spcnt.MeasValue)
            {
                case SPCNTMeasurementValue.Frequency:
                    measurementValueLocalized = LocalizationProvider.GetLocalizedValue("Frequency");
                    // Frequency shows the spread, unscaled: minimum 990 and maximum 1010 give
                    // "20.000".
                    Ratio = isnan ? "---" : (Maximum - Minimum).ToString(@"F3", ActualCulture);
                    break;
                case SPCNTMeasurementValue.Counts:
                    measurementValueLocalized = LocalizationProvider.GetLocalizedValue(spcnt.MeasValue.ToString());
                    // Value shows a ratio: 1200 over 1000 gives "1.200 : 1"; a zero or negative
                    // minimum shows "---" instead of dividing.
                    Ratio = isnan || Minimum <= 0 ? "---" : (Maximum / Minimum).ToString(@"F3", ActualCulture) + " : 1";
                    break;
            }
            Unit = UnitPrefix + spcnt.MeasurementUnit;

            YAxisTitle = measurementValueLocalized + " (" + Unit + ")";
        }

        /// <summary>
        /// The device buffer is always drained first, so points that arrive while stopped are
        /// dropped: the early returns skip them and tmpListHelper is cleared on the next call.
        /// </summary>
        private void CollectDataFromDevice(SPCNT spcnt)
        {
            int howManyToRemove = 0;

            //clear temp list, will hold data from source
            tmpListHelper.Clear();

            // Parse the helper list to copy the values and change the device helper list
            CollectDataFromDeviceSource(spcnt);

            //check if we need to collect anything
            if (!this.CollectForScope || !Playing)//zoom mode
            {
                // Zoom mode, or not playing, seeds the zoom list once from a copy of the live
                // history; LastMeasurements stays intact.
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

                    // New points are appended first, then the oldest are trimmed from the front.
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
                // is emptied, so the next zoom reseeds it.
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
        /// Copy and clear under one hold of the lock, so no point added under that lock between the
        /// two steps is lost.
        /// </summary>
        private void CollectDataFromDeviceSource(SPCNT spcnt)
        {
            lock (spcnt.LockHelperList)
            {
                tmpListHelper.AddRange(spcnt.LastMeassurementsHelperList);
                spcnt.LastMeassurementsHelperList.Clear();
            }
        }

        /// <summary>
        /// An empty or null Item1 is ignored; Item2 is the progress. The value uses invariant
        /// culture with 2 decimals, unlike the statistics, and any exception in the UI action is
        /// swallowed. Controls stay disabled while recording.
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
                    if (Source != null && Source is SPCNT)
                    {
                        SPCNT spcont = Source as SPCNT;

                        string measValueLocalized = LocalizationProvider.GetLocalizedValue(spcont.MeasValue.ToString());
                        double valueInRange = spcont.MeasurementValue;
                        string prefix = MathRanges.ComputeMeasurementUnitPrefix(valueInRange, spcont.MeasurementUnit);
                        double factor = MathRanges.GetFactorFromPrefix(prefix);
                        valueInRange = valueInRange * factor;

                        this.RecordingActualValue = measValueLocalized + ": " + valueInRange.ToString(@"F2", System.Globalization.CultureInfo.InvariantCulture)
                            + " " + prefix + spcont.MeasurementUnit;
                        this.IsEnabled = !spcont.IsRecording;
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
