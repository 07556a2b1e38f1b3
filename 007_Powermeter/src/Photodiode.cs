/*
 * Turns photodiode current readings from a TLPMX channel into current, power, dBm and irradiance
 * values, and keeps the range lists that go with them. UpdateMeasurementValues drives each poll:
 * it may re-read responsivity, refreshes the configured range, clamps out-of-range readings,
 * averages over a sliding window and then derives power, dBm and irradiance from the mean current.
 * Range work goes through updateMeasurementRanges, which calls calculateLocalRangeAndFactor to set
 * upper bounds and the cached conversion factors. While MeasurementValueRangesForCompute is empty,
 * a device-specific helper builds it; later calls only look up the entry for the present range.
 */
namespace Powermeter
{
    using Prism.Events;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.TLPMX_32.Interop;
    using WPFLocalizeExtension.Engine;
    /// <summary>
    /// Most methods call device, PowerMeter and ChannelIndex from the base class directly, so they
    /// need a non-null device except where a null check or null-conditional call is written.
    /// </summary>
    public class Photodiode : SensorWithPowerMeasurement
    {
        /// <summary>
        /// Holds the leading digit of the last averaging percentage shown. HandleAveragingFeedback
        /// reports again only when that digit changes, and resets it to 0 when the window is empty.
        /// </summary>
        private int startAverageFeedback;

        public Photodiode(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // All three value containers start at 0 with bounds 0 to 100. The real upper bounds
            // are set later by calculateLocalRangeAndFactor.
            this.CurrentMeasurementValue = new LimitedDoubleData
            {
                LowerBound = 0.0,
                Value = 0.0,
                UpperBound = 100.0
            };
            this.averagingCurrentHelperList = new List<double>();
            this.IrradianceMeasurementValue = new LimitedDoubleData
            {
                LowerBound = 0.0,
                Value = 0.0,
                UpperBound = 100.0
            };
            this.CurrentRanges = new List<Tuple<double, double>>();
            this.IrradianceRanges = new List<Tuple<double, double>>();
            // Power is the starting type. The four names added below are the exact strings matched
            // by the measurementType branches in this class.
            this.measurementType = "Power";
            base.MeasurementTypes.Add("Power");
            base.MeasurementTypes.Add("PowerdBm");
            base.MeasurementTypes.Add("Current");
            base.MeasurementTypes.Add("Irradiance");
        }

        /// <summary>
        /// Reports averaging progress on the status bar. It is called just before a sample is
        /// added, so Count is the number of samples already in the window. Nothing is reported
        /// while Averaging is 1 or less, or once the window is full.
        /// </summary>
        public void HandleAveragingFeedback()
        {
            if (base.Averaging.Value <= 1.0)
            {
                return;
            }
            if (this.averagingCurrentHelperList.Count == 0)
            {
                this.startAverageFeedback = 0;
                base.logger.DisplayOnStatusBar("AveragingInitialized", Prism.Logging.Category.Info, new string[] { base.PowerMeter.CustomName });
            }
            else if (this.averagingCurrentHelperList.Count < base.Averaging.Value)
            {
                // Count is an int and Averaging.Value a double, so this is a real division. With
                // Averaging 100, counts 1 to 9 each report. Count 10 gives 10 %, whose digit 1
                // differs from the last digit 9, so it is reported. Counts 11 to 19 keep digit 1
                // and are skipped, and Count 20 reports again. With Averaging 200, Count 1 gives
                // 0.5 %, whose digit 0 equals the reset value, so nothing is shown.
                double percentage = (this.averagingCurrentHelperList.Count / base.Averaging.Value) * 100.0;
                // Only the first character of the text is parsed, which is the leading digit:
                // "37.5" gives 3 and "8" gives 8.
                int firstDigit = Convert.ToInt32(percentage.ToString().Substring(0, 1));
                if (firstDigit != this.startAverageFeedback)
                {
                    // From 90 % on, the text shows 100 %. With Averaging 10, the last report comes
                    // at Count 9 and reads 100.0 %.
                    if (percentage >= 90.0)
                    {
                        percentage = 100.0;
                    }
                    string argument = percentage.ToString("F1") + " %";
                    base.logger.DisplayOnStatusBar("AveragingUpdate", Prism.Logging.Category.Info, new string[] { base.PowerMeter.CustomName, argument });
                    this.startAverageFeedback = firstDigit;
                }
            }
        }

        /// <summary>
        /// The first call only starts the stopwatch. After that, the device responsivity is read at
        /// most every 3000 ms, the value of updateResposivityTime.
        /// </summary>
        public void handlePossibleResponsivityChange()
        {
            if (!this.watchResposivity.IsRunning)
            {
                this.watchResposivity.Start();
            }
            else if (this.watchResposivity.ElapsedMilliseconds >= 0xbb8L)
            {
                if (base.PowerMeter.IsSerialDevice)
                {
                    Thread.Sleep(15);
                }
                base.device.getPhotodiodeResponsivity(0, out double res, base.ChannelIndex);
                res = base.CoerceFloat(res);
                // updateWavelengthOrResponsivity runs only when the value read differs from the
                // cached one, and it stores the new responsivity. When it reports a change, the
                // zero value is refreshed and the range list is cleared, so
                // updateMeasurementRanges rebuilds it with the new power and irradiance factors.
                if ((this.currentlySetResponsivity != res) && this.updateWavelengthOrResponsivity(true))
                {
                    Thread.Sleep(500);
                    base.updateZeroingValue(true);
                    base.MeasurementValueRangesForCompute.Clear();
                    this.updateMeasurementRanges(true);
                }
                // The restart happens whether or not anything changed, so the next read is always
                // another 3000 ms away.
                this.watchResposivity.Restart();
            }
        }

        /// <summary>
        /// Takes the device current range upper bound, sets the upper bounds of every derived
        /// value, and caches the factors that turn current into each unit. It returns the range and
        /// factor for the selected measurementType. Current, an empty type or any other name
        /// returns the current range with factor 1.
        /// </summary>
        public Tuple<double, double> calculateLocalRangeAndFactor(double currentRangeValue)
        {
            double currentRangeLocal = currentRangeValue;
            double factorCurrentRange = 1.0;
            this.CurrentMeasurementValue.UpperBound = currentRangeLocal;
            double powerRangeRoundedLocal = 1.0;
            double factorPowerRange = 1.0;
            // PM16X uses the responsivity alone. Other meters divide it by the attenuation turned
            // from dB into a linear ratio: responsivity 0.5 and attenuation 10 give 0.5 / 10 =
            // 0.05.
            if (base.PowerMeter.GetType() == typeof(PM16X))
            {
                factorPowerRange = this.currentlySetResponsivity;
            }
            else
            {
                factorPowerRange = this.currentlySetResponsivity / Math.Pow(10.0, base.Attenuation.Value / 10.0);
            }
            // The power range is the current range divided by the factor: 1e-3 with factor 0.5
            // gives 2e-3.
            powerRangeRoundedLocal = currentRangeLocal / factorPowerRange;
            base.PowerMeasurementValue.UpperBound = powerRangeRoundedLocal;
            // A 2e-3 power range gives a dBm upper bound of 10·log10(2) ≈ 3.01. The lower bound is
            // fixed 30 dB below that, at about -26.99.
            base.PowerdBmMeasurementValue.UpperBound = 10.0 * Math.Log10(1000.0 * base.PowerMeasurementValue.UpperBound);
            base.PowerdBmMeasurementValue.LowerBound = base.PowerdBmMeasurementValue.UpperBound - 30.0;
            double localRange = currentRangeLocal;
            double localFactor = factorCurrentRange;
            double factorIrradiance = 1.0;
            double irradianceRangeValue = 1.0;
            // BeamArea is divided by 100 before use. With BeamArea 50 the factor is 0.5, so a 2e-3
            // power range gives an irradiance range of 4e-3. Dividing the current range by
            // factorIrradiance gives the same figure.
            double beamAreaFactor = base.BeamArea / 100.0;
            factorIrradiance = factorPowerRange * beamAreaFactor;
            irradianceRangeValue = powerRangeRoundedLocal / beamAreaFactor;
            this.IrradianceMeasurementValue.UpperBound = irradianceRangeValue;
            // These cached fields are read by setUpRangesForPM400_PM101_PM103 and by the
            // ComputeRange calls in updateMeasurementRanges and updateConfiguredRangeValue, so
            // this method must run before them.
            base.powerRangeLocal = powerRangeRoundedLocal;
            base.factorPowerRange = factorPowerRange;
            this.currentRangeLocal = localRange;
            this.factorCurrentRange = localFactor;
            this.irradianceRangeLocal = irradianceRangeValue;
            this.factorIrradianceRange = factorIrradiance;
            if (!string.IsNullOrEmpty(this.measurementType))
            {
                if (this.measurementType.Equals("Power"))
                {
                    localRange = powerRangeRoundedLocal;
                    localFactor = factorPowerRange;
                }
                else if (this.measurementType.Equals("PowerdBm"))
                {
                    // dBm returns the power factor, but the returned range is already in dBm: a
                    // 1e-3 power range gives 0.
                    localRange = 10.0 * Math.Log10(1000.0 * powerRangeRoundedLocal);
                    localFactor = factorPowerRange;
                }
                else if (this.measurementType.Equals("Irradiance"))
                {
                    localRange = irradianceRangeValue;
                    localFactor = factorIrradiance;
                }
            }
            return new Tuple<double, double>(localRange, localFactor);
        }

        /// <summary>
        /// Derives power, dBm and irradiance from a mean current, using the same factors as
        /// calculateLocalRangeAndFactor. Current 1e-4 at responsivity 0.5 gives 2e-4. With
        /// attenuation 10 on a meter other than PM16X, this becomes 2e-3, about 3.01 dBm.
        /// </summary>
        public virtual void determineAdditionalMeasurementValuesGivenLastCurrentValue(double baseMeasurementValue)
        {
            double power = baseMeasurementValue / this.currentlySetResponsivity;
            if (!base.PowerMeter.GetType().Equals(typeof(PM16X)))
            {
                power *= Math.Pow(10.0, base.Attenuation.Value / 10.0);
            }
            base.PowerMeasurementValue.Value = power;
            // Log10 is undefined for zero or negative power, so a current of zero or below yields
            // negative infinity in dBm.
            if (power > 0.0)
            {
                double powerdBm = 10.0 * Math.Log10(power * 1000.0);
                base.PowerdBmMeasurementValue.Value = powerdBm;
            }
            else
            {
                base.PowerdBmMeasurementValue.Value = double.NegativeInfinity;
            }
            // Uses the same scaling as the irradiance range: power divided by BeamArea / 100.
            this.IrradianceMeasurementValue.Value = (power / base.BeamArea) * 100.0;
        }

        /// <summary>
        /// Passes the value and unit matching measurementType to setMainMeasurementValue. An empty
        /// or unknown type makes no call.
        /// </summary>
        public virtual void determineNewMeasurementValueType()
        {
            if (string.IsNullOrEmpty(this.measurementType))
            {
                return;
            }
            // The fill percentage always compares current against the current upper bound,
            // whatever type is selected: 5e-4 on a 1e-3 range gives 50. A current equal to
            // float.MaxValue or float.MinValue makes the percentage NaN instead.
            double percentage = Math.Round((this.CurrentMeasurementValue.Value / this.CurrentMeasurementValue.UpperBound) * 100.0, 2);
            if ((this.CurrentMeasurementValue.Value == float.MaxValue) || (this.CurrentMeasurementValue.Value == float.MinValue))
            {
                percentage = double.NaN;
            }
            if (this.measurementType.Equals("Current"))
            {
                base.setMainMeasurementValue(this.CurrentMeasurementValue, "A", percentage);
            }
            else if (this.measurementType.Equals("Power"))
            {
                base.setMainMeasurementValue(base.PowerMeasurementValue, "W", percentage);
            }
            else if (this.measurementType.Equals("PowerdBm"))
            {
                base.setMainMeasurementValue(base.PowerdBmMeasurementValue, "dBm", percentage);
            }
            else if ((this.measurementType != null) && this.measurementType.Equals("Irradiance"))
            {
                base.setMainMeasurementValue(this.IrradianceMeasurementValue, "W/cm²", percentage);
            }
        }

        /// <summary>
        /// Returns the value of the selected type. Current and any unrecognised name fall back to
        /// the current value.
        /// </summary>
        protected override double GetActualValue()
        {
            double value = this.CurrentMeasurementValue.Value;
            if (this.measurementType.Equals("Power"))
            {
                value = base.PowerMeasurementValue.Value;
            }
            else if (this.measurementType.Equals("PowerdBm"))
            {
                value = base.PowerdBmMeasurementValue.Value;
            }
            else
            {
                if (this.measurementType.Equals("Irradiance"))
                {
                    value = this.IrradianceMeasurementValue.Value;
                }
            }
            return value;
        }

        /// <summary>
        /// Reports a change when the device auto-range flag or current range differs from the
        /// cached one. With sendSettingsToGUI false, it returns only that result and changes no
        /// state. Otherwise it recomputes bounds and factors, builds the range list if it is empty
        /// or else picks the entry for the present range, and then refreshes CurrentRange,
        /// PowerRange and IrradianceRange.
        /// </summary>
        public override bool updateMeasurementRanges(bool sendSettingsToGUI = true)
        {
            bool currentAutoRange;
            bool changed = false;
            base.device.getCurrentAutorange(out currentAutoRange, base.ChannelIndex);
            double currentUpperBound;
            base.device.getCurrentRange(0, out currentUpperBound, base.ChannelIndex);
            if ((base.AutoRange != currentAutoRange) || (this.CurrentMeasurementValue.UpperBound != currentUpperBound))
            {
                changed = true;
            }
            if (!sendSettingsToGUI)
            {
                return changed;
            }
            Tuple<double, double> tupleOfLocalRangeAndFactor = new Tuple<double, double>(0.0, 0.0);
            tupleOfLocalRangeAndFactor = this.calculateLocalRangeAndFactor(currentUpperBound);
            double localRange = tupleOfLocalRangeAndFactor.Item1;
            double factor = tupleOfLocalRangeAndFactor.Item2;
            double currentRangeLowerBound;
            // The current lower bound is set a little below zero from the index-1 range: 1e-6
            // gives -1e-8 on PM16X and -1e-7 on other meters.
            base.device.getCurrentRange(1, out currentRangeLowerBound, base.ChannelIndex);
            if (base.PowerMeter is PM16X)
            {
                this.CurrentMeasurementValue.LowerBound = currentRangeLowerBound * -0.01;
            }
            else
            {
                this.CurrentMeasurementValue.LowerBound = currentRangeLowerBound * -0.1;
            }
            // The list is built only while it is empty, and each builder appends to it. Any caller
            // that wants new entries must clear it first, as handlePossibleResponsivityChange
            // does.
            if (base.MeasurementValueRangesForCompute.Count == 0)
            {
                if (((base.PowerMeter is PM400) || (base.PowerMeter is PMAnalog)) || (base.PowerMeter is PM6x))
                {
                    this.setUpRangesForPM400_PM101_PM103(currentAutoRange, localRange, factor, currentRangeLowerBound);
                }
                else if (base.PowerMeter.GetType() == typeof(PM16X))
                {
                    this.SetupRangesForPM16X(localRange, factor, currentAutoRange);
                }
                else
                {
                    base.realMeasurementValueRange = MathRanges.ComputeRange(currentRangeLowerBound, factor, 6.0, localRange, base.MeasurementValueRangesForCompute, base.MeasurementUnit, 0.0);
                    // Only a selected meter refreshes MeasurementValueRanges, through an action
                    // queued with Common.FireAsyncActionOnUI. An unselected meter only gets its
                    // lowercase autoRange field set.
                    if (base.PowerMeter.Selected)
                    {
                        Common.FireAsyncActionOnUI(delegate
                        {
                            base.AutoRange = currentAutoRange;
                            base.MeasurementValueRanges.Clear();
                            foreach (KeyDouble range in base.MeasurementValueRangesForCompute)
                            {
                                base.MeasurementValueRanges.Add(range);
                            }
                            base.MeasurementValueRange = base.realMeasurementValueRange;
                        }, DispatcherPriority.Normal);
                    }
                    else
                    {
                        base.autoRange = currentAutoRange;
                    }
                }
            }
            else
            {
                // The entry is looked up by the range rounded to 9 decimals, the same rounding
                // applied when entries were stored.
                base.realMeasurementValueRange = MathRanges.FindRespectiveListElement(base.MeasurementValueRangesForCompute, Math.Round(localRange, 9));
                if (base.PowerMeter.Selected)
                {
                    Common.FireAsyncActionOnUI(delegate
                    {
                        base.AutoRange = currentAutoRange;
                        base.MeasurementValueRange = base.realMeasurementValueRange;
                    }, DispatcherPriority.Normal);
                }
                else
                {
                    base.autoRange = currentAutoRange;
                }
            }
            // For PMAnalog, or PM400 with calibration data, on the TLPM driver, the range display
            // values come from the lists filled by setUpRangesForPM400_PM101_PM103, and the method
            // returns. In all other cases they are computed from the cached factors.
            if ((base.PowerMeter is PMAnalog) || ((base.PowerMeter is PM400) && (base.CalibrationData != null)))
            {
                if (base.device.IsUsingTLPMDriver())
                {
                    this.CurrentRange = MathRanges.FindRespectiveListElement(this.CurrentRanges, this.CurrentMeasurementValue.UpperBound).Item1;
                    base.PowerRange = MathRanges.FindRespectiveListElement(base.PowerRanges, base.PowerMeasurementValue.UpperBound).Item1;
                    this.IrradianceRange = MathRanges.FindRespectiveListElement(this.IrradianceRanges, this.IrradianceMeasurementValue.UpperBound).Item1;
                    return changed;
                }
            }
            this.CurrentRange = MathRanges.ComputeRange(currentRangeLowerBound, this.factorCurrentRange, 6.0, this.currentRangeLocal);
            base.PowerRange = MathRanges.ComputeRange(currentRangeLowerBound, base.factorPowerRange, 6.0, base.powerRangeLocal);
            this.IrradianceRange = MathRanges.ComputeRange(currentRangeLowerBound, this.factorIrradianceRange, 6.0, this.irradianceRangeLocal);
            return changed;
        }

        public override void UpdateMeasurementValues()
        {
            // Responsivity is polled only for PM16X meters, names containing S13, or sensors with
            // a filter slider. Other sensors keep the cached responsivity until another call
            // updates it.
            if (((base.PowerMeter is PM16X) || (!string.IsNullOrEmpty(base.Name) && base.Name.Contains("S13"))) || ((!string.IsNullOrEmpty(base.PowerMeter.SensorName) && base.PowerMeter.SensorName.Contains("S13")) || base.PowerMeter.Sensor.HasFilterSlider))
            {
                this.handlePossibleResponsivityChange();
            }
            // While auto-ranging, the device range is re-read at most every 250 ms. An empty range
            // list forces a rebuild on every call until it is filled.
            if (((base.autoRange && (base.watchAutoRange.Elapsed.TotalMilliseconds >= 250.0)) || (base.MeasurementValueRangesForCompute.Count == 0)))
            {
                this.updateConfiguredRangeValue();
                base.watchAutoRange.Restart();
            }
            double measurementValue = this.getLastSeenMeasurementValue();
            // A reading above both the range upper bound and MathRanges.MaxPossibleMeasuredValue
            // becomes positive infinity.
            if ((measurementValue > this.CurrentMeasurementValue.UpperBound) && (measurementValue > MathRanges.MaxPossibleMeasuredValue))
            {
                measurementValue = double.PositiveInfinity;
            }
            // Negative infinity is used only when the selected entry has the same key as the first
            // list entry, and only when the reading is below both the current lower bound and
            // MathRanges.MinPossibleMeasuredValue.
            if (((base.MeasurementValueRangesForCompute.Count > 0) && base.realMeasurementValueRange.Key.Equals(base.MeasurementValueRangesForCompute[0].Key)) && ((measurementValue < this.CurrentMeasurementValue.LowerBound) && (measurementValue < MathRanges.MinPossibleMeasuredValue)))
            {
                measurementValue = double.NegativeInfinity;
            }
            bool addToData = false;
            // A NaN reading is dropped unless 1000 ms have passed since the last accepted value,
            // so during a run of NaN readings one is accepted about once a second. An accepted NaN
            // stays in the averaging window and keeps the mean NaN until it is pushed out.
            if (!double.IsNaN(measurementValue) || (base.watchValidValue.ElapsedMilliseconds >= 0x3e8L))
            {
                base.LastMeasurementValidValue = measurementValue;
                addToData = true;
                base.watchValidValue.Restart();
            }
            if (addToData)
            {
                double basedMeasurementValueGivenLastValue = base.LastMeasurementValidValue;
                // The zero offset is subtracted here for every meter except PM400, PMAnalog and
                // PM6x. For those three, this method leaves the value as read.
                if ((!(base.PowerMeter is PM400) && !(base.PowerMeter is PMAnalog)) && !(base.PowerMeter is PM6x))
                {
                    basedMeasurementValueGivenLastValue -= base.zeroOffsetValue;
                }
                this.HandleAveragingFeedback();
                this.averagingCurrentHelperList.Add(basedMeasurementValueGivenLastValue);
                // The window drops its oldest samples until it holds no more than Averaging, and a
                // mean is computed only when it holds exactly Averaging samples. With Averaging 4,
                // the first three samples produce no new value; from the fourth on, each sample
                // gives the mean of the latest four.
                while (this.averagingCurrentHelperList.Count > base.Averaging.Value)
                {
                    this.averagingCurrentHelperList.RemoveAt(0);
                }
                if (this.averagingCurrentHelperList.Count == base.Averaging.Value)
                {
                    double currentMeasurementValue = this.averagingCurrentHelperList.Sum() / base.Averaging.Value;
                    this.CurrentMeasurementValue.Value = currentMeasurementValue;
                    this.determineAdditionalMeasurementValuesGivenLastCurrentValue(currentMeasurementValue);
                    // The analog voltage is AnalogResponsivity times power, clamped to the voltage
                    // bounds: responsivity 2 and power 3 give 6, which an upper bound of 2 clips
                    // to 2. This runs only on the TLPM driver with both analog values present.
                    if ((base.device.IsUsingTLPMDriver() && (base.AnalogVoltageValue != null)) && (base.AnalogResponsivity != null))
                    {
                        double voltageFromPowerResponsivity = base.AnalogResponsivity.Value * base.PowerMeasurementValue.Value;
                        if (voltageFromPowerResponsivity > base.AnalogVoltageValue.UpperBound)
                        {
                            voltageFromPowerResponsivity = base.AnalogVoltageValue.UpperBound;
                        }
                        if (voltageFromPowerResponsivity < base.AnalogVoltageValue.LowerBound)
                        {
                            voltageFromPowerResponsivity = base.AnalogVoltageValue.LowerBound;
                        }
                        base.AnalogVoltageValue.Value = voltageFromPowerResponsivity;
                    }
                    // This must follow the derived values so the main value shows this mean.
                    // AddDataToHelperList then receives the updated MeasurementValue.
                    this.determineNewMeasurementValueType();
                    base.AddDataToHelperList(base.MeasurementValue);
                }
                // This runs for every accepted reading on a selected meter, even before the
                // averaging window is full.
                if (base.PowerMeter.Selected)
                {
                    base.UpdateOverallMaxMin();
                }
            }
            // When UpdateHeadTemperature returns true and exactly one sensor is connected, the
            // measurement restarts as Current.
            if (base.UpdateHeadTemperature() && (base.PowerMeter.ConnectedSensors == 1))
            {
                base.RestartMeasurement("Current");
            }
        }

        /// <summary>
        /// Fills MeasurementValueRangesForCompute, and on the TLPM branch also the three tuple
        /// lists, for PM400, PM6x and PMAnalog meters. It appends without clearing, so it expects
        /// an empty list. It reads factorPowerRange and factorIrradianceRange, which
        /// calculateLocalRangeAndFactor must already have set.
        /// </summary>
        public void setUpRangesForPM400_PM101_PM103(bool autoRangeActive, double localRange, double factor, double currentRangeLowerBound)
        {
            if (((base.PowerMeter is PM6x) || (base.PowerMeter is PMAnalog)) || ((base.PowerMeter is PM400) && (base.CalibrationData != null)))
            {
                if (base.device.IsUsingTLPMDriver())
                {
                    base.PowerRanges.Clear();
                    this.CurrentRanges.Clear();
                    this.IrradianceRanges.Clear();
                    double[] rangesCurrent = new double[30];
                    ushort numberOfCurrentRanges;
                    // The device writes its current ranges into a buffer of 30 values and reports
                    // how many of them are valid.
                    base.device.getCurrentRanges(rangesCurrent, out numberOfCurrentRanges, base.ChannelIndex);
                    // Walks the device ranges from the last reported to the first, so each list is
                    // in reverse device order. Each tuple holds the ComputeDoubleRange value first
                    // and the raw range second. Power and irradiance ranges divide the raw current
                    // range by their cached factors.
                    for (int i = numberOfCurrentRanges - 1; i >= 0; i--)
                    {
                        double currentRange = rangesCurrent[i];
                        double currentRangeValue = MathRanges.ComputeDoubleRange(currentRange);
                        this.CurrentRanges.Add(new Tuple<double, double>(currentRangeValue, currentRange));
                        double powerRange = currentRange / base.factorPowerRange;
                        double powerRangeValue = MathRanges.ComputeDoubleRange(powerRange);
                        base.PowerRanges.Add(new Tuple<double, double>(powerRangeValue, powerRange));
                        double irradianceRange = currentRange / this.factorIrradianceRange;
                        double irradianceRangeValue = MathRanges.ComputeDoubleRange(irradianceRange);
                        this.IrradianceRanges.Add(new Tuple<double, double>(irradianceRangeValue, irradianceRange));
                        // Each selectable entry divides the raw range by the factor of the
                        // selected type, and converts to dBm when that unit is selected. A 1e-3
                        // range with factor 0.5 gives 2e-3, or about 3.01 dBm.
                        double dValue = rangesCurrent[i] / factor;
                        string dString = MathRanges.ComputeDoubleRangeToString(dValue, base.MeasurementUnit);
                        if (base.MeasurementUnit.Equals("dBm"))
                        {
                            dValue = 10.0 * Math.Log10(1000.0 * dValue);
                        }
                        dString = MathRanges.ComputeDoubleRangeToString(dValue, base.MeasurementUnit);
                        base.MeasurementValueRangesForCompute.Add(new KeyDouble
                        {
                            Key = dString,
                            Value = Math.Round(dValue, 9)
                        });
                    }
                    base.realMeasurementValueRange = MathRanges.FindRespectiveListElement(base.MeasurementValueRangesForCompute, Math.Round(localRange, 9));
                    if (base.PowerMeter.Selected)
                    {
                        Common.FireAsyncActionOnUI(delegate
                        {
                            base.AutoRange = autoRangeActive;
                            base.MeasurementValueRanges.Clear();
                            foreach (KeyDouble range in base.MeasurementValueRangesForCompute)
                            {
                                base.MeasurementValueRanges.Add(range);
                            }
                            base.MeasurementValueRange = base.realMeasurementValueRange;
                        }, DispatcherPriority.Normal);
                        return;
                    }
                    else
                    {
                        base.autoRange = autoRangeActive;
                        return;
                    }
                }
            }
            // A NaN or infinite zero offset is replaced by 0 before it reaches ComputeRange.
            double zeroOffsetToUse = (double.IsNaN(base.zeroOffsetValue) || double.IsInfinity(base.zeroOffsetValue)) ? 0.0 : base.zeroOffsetValue;
            base.realMeasurementValueRange = MathRanges.ComputeRange(currentRangeLowerBound, factor, 6.0, localRange, base.MeasurementValueRangesForCompute, base.MeasurementUnit, zeroOffsetToUse);
            if (base.PowerMeter.Selected)
            {
                Common.FireAsyncActionOnUI(delegate
                {
                    base.AutoRange = autoRangeActive;
                    base.MeasurementValueRanges.Clear();
                    foreach (KeyDouble range in base.MeasurementValueRangesForCompute)
                    {
                        base.MeasurementValueRanges.Add(range);
                    }
                    base.MeasurementValueRange = base.realMeasurementValueRange;
                }, DispatcherPriority.Normal);
            }
            else
            {
                base.autoRange = autoRangeActive;
            }
        }

        /// <summary>
        /// Builds the PM16X range list by probing the device. It changes the device range several
        /// times, then restores the auto or manual setting. Like the other builders, it appends
        /// without clearing.
        /// </summary>
        public void SetupRangesForPM16X(double localRange, double factor, bool currentAutoRange)
        {
            List<double> rangesCurrent = new List<double>();
            bool autoOn = false;
            double autoLowerBound = double.NaN;
            double autoUpperBound = double.NaN;
            double manualRange = double.NaN;
            // When device is null, these null-conditional calls leave autoOn false and the three
            // ranges NaN. The code then takes the fixed three-value fallback list and restores
            // nothing on the device.
            base.device?.getCurrentAutorange(out autoOn, base.ChannelIndex);
            base.device?.getCurrentRange(0, out manualRange, base.ChannelIndex);
            base.device?.getCurrentRange(1, out autoLowerBound, base.ChannelIndex);
            base.device?.getCurrentRange(2, out autoUpperBound, base.ChannelIndex);
            if (!double.IsNaN(autoLowerBound) && !double.IsNaN(autoUpperBound))
            {
                rangesCurrent.Add(autoLowerBound);
                double maximumSteps = 10.0;
                double stepSize = 10.0;
                double lastRangeToAdd = double.NaN;
                double currentRangeToSet = autoLowerBound;
                // Each probe multiplies the last tried value by 10, sets it on the device and
                // reads back what the device actually took. Errors from the set call are ignored,
                // so the read-back decides. Read-backs strictly between the bounds that differ by
                // more than 1e-5 from the last kept one are added. If the device takes each value
                // as given, bounds 1e-4 and 1e-1 yield [1e-4, 1e-3, 1e-2, 1e-1].
                for (int i = 0; i < maximumSteps; i++)
                {
                    currentRangeToSet *= stepSize;
                    try
                    {
                        base.device.setCurrentRange(currentRangeToSet, base.ChannelIndex);
                    }
                    catch
                    {
                    }
                    double currentRangeSetValue;
                    base.device.getCurrentRange(0, out currentRangeSetValue, base.ChannelIndex);
                    // The 1e-5 gap is absolute, so small read-backs closer than that, such as 1e-6
                    // followed by 1e-5, count as one.
                    if (((currentRangeSetValue > autoLowerBound) && (currentRangeSetValue < autoUpperBound)) && ((double.IsNaN(lastRangeToAdd) || (Math.Abs(currentRangeSetValue - lastRangeToAdd) > 1E-05))))
                    {
                        rangesCurrent.Add(currentRangeSetValue);
                        lastRangeToAdd = currentRangeSetValue;
                    }
                    if (lastRangeToAdd >= autoUpperBound)
                    {
                        break;
                    }
                }
                rangesCurrent.Add(autoUpperBound);
            }
            else
            {
                rangesCurrent.Add(0.0000005);
                rangesCurrent.Add(0.00005);
                rangesCurrent.Add(0.005);
            }
            // Setting a range turns autoranging off, so it is switched back on if it was on before
            // probing; otherwise the manual range read before probing is set again.
            if (autoOn)
            {
                base.device.setCurrentAutoRange(autoOn, base.ChannelIndex);
            }
            else
            {
                base.device?.setCurrentRange(manualRange, base.ChannelIndex);
            }
            for (int j = 0; j < rangesCurrent.Count; j++)
            {
                // Each entry converts a current range into the selected unit with the given
                // factor, then into dBm when that unit is selected. Entries are stored rounded to
                // 9 decimals under their formatted key.
                double dValue = rangesCurrent[j] / factor;
                if (base.MeasurementUnit.Equals("dBm"))
                {
                    dValue = 10.0 * Math.Log10(1000.0 * dValue);
                }
                string dString = MathRanges.ComputeDoubleRangeToString(dValue, base.MeasurementUnit);
                base.MeasurementValueRangesForCompute.Add(new KeyDouble
                {
                    Key = dString,
                    Value = Math.Round(dValue, 9)
                });
            }
            base.realMeasurementValueRange = MathRanges.FindRespectiveListElement(base.MeasurementValueRangesForCompute, Math.Round(localRange, 9));
            if (base.PowerMeter.Selected)
            {
                Common.FireAsyncActionOnUI(delegate
                {
                    base.AutoRange = currentAutoRange;
                    base.MeasurementValueRanges.Clear();
                    foreach (KeyDouble range in base.MeasurementValueRangesForCompute)
                    {
                        base.MeasurementValueRanges.Add(range);
                    }
                    base.MeasurementValueRange = base.realMeasurementValueRange;
                }, DispatcherPriority.Normal);
            }
            else
            {
                base.autoRange = currentAutoRange;
            }
        }

        /// <summary>
        /// The change is queued on the power meter action queue, not applied here, so it takes
        /// effect when that queue runs. After setting the device flag, the queued action waits 500
        /// ms and then re-reads settings through updateSettings(true).
        /// </summary>
        public override void SetAutoRange(bool auto)
        {
            base.PowerMeter.actionQueue.Enqueue(delegate
            {
                base.logger.SaveOnLogfile(base.PowerMeter.UniqueIdentifier + " : set current auto range to " + auto.ToString());
                if (base.device != null)
                {
                    base.device.setCurrentAutoRange(auto, base.ChannelIndex);
                }
                Thread.Sleep(500);
                base.updateSettings(true);
            });
        }

        /// <summary>
        /// A lighter follow-up to updateMeasurementRanges. With an empty list it does the full
        /// build; otherwise it acts only when the device current range differs from
        /// currentRangeLocal. Because calculateLocalRangeAndFactor stores the new range in
        /// currentRangeLocal, later calls do nothing until the device range changes again.
        /// </summary>
        public virtual void updateConfiguredRangeValue()
        {
            if (base.MeasurementValueRangesForCompute.Count == 0)
            {
                this.updateMeasurementRanges(true);
            }
            else
            {
                double currentUpperBound;
                base.device.getCurrentRange(0, out currentUpperBound, base.ChannelIndex);
                if (currentUpperBound != this.currentRangeLocal)
                {
                    Tuple<double, double> tupleOfLocalRangeAndFactor = new Tuple<double, double>(0.0, 0.0);
                    tupleOfLocalRangeAndFactor = this.calculateLocalRangeAndFactor(currentUpperBound);
                    double localRange = tupleOfLocalRangeAndFactor.Item1;
                    double factor = tupleOfLocalRangeAndFactor.Item2;
                    double currentRangeLowerBound;
                    base.device.getCurrentRange(1, out currentRangeLowerBound, base.ChannelIndex);
                    // Sets the lower bound to minus one hundredth of the index-1 range: 1e-6 gives
                    // -1e-8.
                    this.CurrentMeasurementValue.LowerBound = (currentRangeLowerBound / 100.0) * -1.0;
                    if (((base.PowerMeter is PMAnalog) || ((base.PowerMeter is PM400) && (base.CalibrationData != null))))
                    {
                        if (base.device.IsUsingTLPMDriver())
                        {
                            this.CurrentRange = MathRanges.FindRespectiveListElement(this.CurrentRanges, this.CurrentMeasurementValue.UpperBound).Item1;
                            base.PowerRange = MathRanges.FindRespectiveListElement(base.PowerRanges, base.PowerMeasurementValue.UpperBound).Item1;
                            this.IrradianceRange = MathRanges.FindRespectiveListElement(this.IrradianceRanges, this.IrradianceMeasurementValue.UpperBound).Item1;
                        }
                        else
                        {
                            this.CurrentRange = MathRanges.ComputeRange(currentRangeLowerBound, this.factorCurrentRange, 6.0, this.currentRangeLocal);
                            base.PowerRange = MathRanges.ComputeRange(currentRangeLowerBound, base.factorPowerRange, 6.0, base.powerRangeLocal);
                            this.IrradianceRange = MathRanges.ComputeRange(currentRangeLowerBound, this.factorIrradianceRange, 6.0, this.irradianceRangeLocal);
                        }
                    }
                    else
                    {
                        this.CurrentRange = MathRanges.ComputeRange(currentRangeLowerBound, this.factorCurrentRange, 6.0, this.currentRangeLocal);
                        base.PowerRange = MathRanges.ComputeRange(currentRangeLowerBound, base.factorPowerRange, 6.0, base.powerRangeLocal);
                        this.IrradianceRange = MathRanges.ComputeRange(currentRangeLowerBound, this.factorIrradianceRange, 6.0, this.irradianceRangeLocal);
                    }
                    // Only the selected entry is updated here, at Background priority. The list
                    // and the auto-range flag stay as they are.
                    base.realMeasurementValueRange = MathRanges.FindRespectiveListElement(base.MeasurementValueRangesForCompute, Math.Round(localRange, 9));
                    if (base.PowerMeter.Selected)
                    {
                        Common.FireAsyncActionOnUI(delegate
                        {
                            base.MeasurementValueRange = base.realMeasurementValueRange;
                        }, DispatcherPriority.Background);
                    }
                }
            }
        }

        /// <summary>
        /// The base update always runs with true. The method returns early only when
        /// sendSettingsToGUI is false and the base reported a change. In every other case, the
        /// responsivity is read, coerced and cached, and a value that differs from the cache also
        /// counts as a change.
        /// </summary>
        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool changed = base.updateWavelengthOrResponsivity(true);
            if (!sendSettingsToGUI & changed)
            {
                return changed;
            }
            if (base.PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }
            base.device.getPhotodiodeResponsivity(0, out double res, base.ChannelIndex);
            res = base.CoerceFloat(res);
            if (this.currentlySetResponsivity != res)
            {
                changed = true;
                this.currentlySetResponsivity = res;
            }
            return changed;
        }

        /// <summary>
        /// Started on the first handlePossibleResponsivityChange call, and restarted after each
        /// responsivity read.
        /// </summary>
        public System.Diagnostics.Stopwatch watchResposivity = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// The same 3000 ms as the threshold literal in handlePossibleResponsivityChange.
        /// </summary>
        protected const int updateResposivityTime = 0xbb8;
        /// <summary>
        /// Sliding window of current samples, taken after any zero offset subtraction, and averaged
        /// in UpdateMeasurementValues.
        /// </summary>
        protected List<double> averagingCurrentHelperList;
        /// <summary>
        /// Matches the 6.0 step count passed to every ComputeRange call in this class.
        /// </summary>
        protected const int currentRangeStepDiv = 6;
        /// <summary>
        /// Always 1 after calculateLocalRangeAndFactor, since current needs no conversion.
        /// </summary>
        protected double factorCurrentRange;
        protected double factorIrradianceRange;
        /// <summary>
        /// The last current range upper bound given to calculateLocalRangeAndFactor.
        /// updateConfiguredRangeValue compares the device range with it to detect a change.
        /// </summary>
        protected double currentRangeLocal;
        protected double irradianceRangeLocal;

        [Measurement(Name="Current", Binding="CurrentMeasurementValue", Unit="A", Range="CurrentRange", PropertyType=typeof(LimitedDoubleData), ClassType=typeof(Photodiode))]
        public LimitedDoubleData CurrentMeasurementValue { get; set; }

        /// <summary>
        /// Display value of the current range, set from CurrentRanges or from ComputeRange by the
        /// range methods.
        /// </summary>
        public double CurrentRange { get; set; }

        /// <summary>
        /// Tuples of the ComputeDoubleRange value and the raw current range, filled only by the
        /// TLPM branch of setUpRangesForPM400_PM101_PM103. IrradianceRanges and PowerRanges use the
        /// same layout.
        /// </summary>
        public List<Tuple<double, double>> CurrentRanges { get; set; }

        [Measurement(Name="Irradiance", Binding="IrradianceMeasurementValue", Unit="W/cm²", Range="IrradianceRange", PropertyType=typeof(LimitedDoubleData), ClassType=typeof(Photodiode))]
        public virtual LimitedDoubleData IrradianceMeasurementValue { get; set; }

        public double IrradianceRange { get; set; }

        public List<Tuple<double, double>> IrradianceRanges { get; set; }
    }
}
