/*
 * Simulates a pyroelectric energy sensor on top of the Pyro base. updateWavelengthOrResponsivity
 * caches the device's pyro responsivity. updateMeasurementRanges turns the device voltage range
 * into energy, average-power and fluence upper bounds, a selectable range list and range labels.
 * UpdateMeasurementValues turns each reading into display, log and max/min values. The range list
 * MeasurementValueRangesForCompute is built while it is empty and otherwise only searched.
 * UI-bound collections are refreshed through Common.FireAsyncActionOnUI only for the selected
 * meter, and setting changes such as the trigger level run later on the meter's actionQueue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Threading;

using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    /// <summary>
    /// this class represents a specific Powermeter
    /// </summary>
    public class VirtualPyro : Pyro
    {
        private List<double> averagingMeasurementValueHelperList;
        /// <summary>
        /// Measures the time without a pulse result; UpdateMeasurementValues shows a
        /// PulseDataInvalid status-bar warning and restarts it once 5 s have elapsed.
        /// </summary>
        private Stopwatch watchPulse = new Stopwatch();

        /// <summary>
        /// maximum step = (upper - lower) / <see cref="voltageRangeStepDiv"/>
        /// </summary>
        private const int voltageRangeStepDiv = 4;

        /// <summary>
        /// Factors that convert a voltage into energy, voltage and fluence units.
        /// updateMeasurementRanges caches them so the range labels can be recomputed with
        /// MathRanges.ComputeRange; the voltage factor is always 1.
        /// </summary>
        private double factorEnergyRange;
        private double factorVoltageRange;
        private double factorFluenceRange;

        /// <summary>
        /// Upper bounds of the current range in energy, voltage and fluence units, paired index by
        /// index with the factors above and used for the same label computation.
        /// </summary>
        private double energyRangeLocal;
        private double voltageRangeLocal;
        private double fluenceRangeLocal;

        public VirtualPyro(PMDevice powerMeter, IMessenger logger) : base(powerMeter, null, 1, logger)
        {
            averagingMeasurementValueHelperList = new List<double>();
        }

        /// <summary>
        /// Returns true when the device's set voltage range differs from
        /// VoltageMeasurementValue.UpperBound. With sendSettingsToGUI false it stops after that
        /// check and changes nothing. Otherwise it recomputes all upper bounds, builds or searches
        /// the range list and refreshes the range labels. currentlySetResponsivity must already be
        /// current, since every energy and fluence bound is derived from it, so
        /// updateWavelengthOrResponsivity has to run first.
        /// </summary>
        public override bool updateMeasurementRanges(bool sendSettingsToGUI = true)
        {
            double voltageRange = 0;
            bool rangesChanged = false;

            // Attribute 0 (TLPMX_RANGE_MAXIMUM) reads the upper limit of the set voltage range;
            // without a device the value stays 0.
            device?.getVoltageRange(0, out voltageRange, ChannelIndex);
            if (VoltageMeasurementValue.UpperBound != voltageRange)
            {
                rangesChanged = true;
            }

            if (!sendSettingsToGUI)
            {
                return rangesChanged;
            }

            double offsetVoltage = 0;
            // Attribute 1 (TLPMX_RANGE_MINIMUM) reads the lowest range, which is passed to
            // MathRanges.ComputeRange as its first argument whenever the list or labels are
            // computed.
            device?.getVoltageRange(1, out offsetVoltage, ChannelIndex);

            double factorVoltage = 1;

            //the highest number for the measurement value in the chosen voltage range
            //this variable will be the upper bound
            VoltageMeasurementValue.UpperBound = voltageRange;
            LogVoltageMeasurementValue.UpperBound =  voltageRange;

            double measurementValueRange = 1;

            double introducedFactorEnergy = 1;

            // Volts per joule after attenuation: responsivity divided by 10^(dB/10). Example:
            // responsivity 2 V/J and 10 dB give 2/10 = 0.2, so a 1 V range becomes an energy bound
            // of 1/0.2 = 5 J; average power gets the same bound.
            introducedFactorEnergy = currentlySetResponsivity / Math.Pow(10, (Attenuation.Value / 10));
            measurementValueRange = voltageRange / introducedFactorEnergy;
            EnergyMeasurementValue.UpperBound = measurementValueRange;
            LogEnergyMeasurementValue.UpperBound = measurementValueRange;
            AveragePowerMeasurementValue.UpperBound = measurementValueRange;
            LogAveragePowerMeasurementValue.UpperBound = measurementValueRange;

            double introducedFactorFluence = 1;
            double measurementValueRangeFluence = 1;

            // BeamArea/100 serves as the area in cm², e.g. 50 gives 0.5. The fluence bound is the
            // energy bound divided by the area, so 5 J / 0.5 = 10. The fluence factor is the
            // energy factor times the area, 0.2 × 0.5 = 0.1, which maps 1 V to the same 10.
            double beamAreaCm2 = BeamArea / 100.0;
            introducedFactorFluence = introducedFactorEnergy * beamAreaCm2;
            measurementValueRangeFluence = measurementValueRange / beamAreaCm2;
            FluenceMeasurementValue.UpperBound = measurementValueRangeFluence;
            LogFluenceMeasurementValue.UpperBound = measurementValueRangeFluence;

            double localRange = voltageRange;
            double factor = factorVoltage;

            // Snapshots the per-unit ranges and factors before localRange and factor are switched
            // to the active measurement type below; the label computation at the end of the method
            // reads these snapshots.
            energyRangeLocal = measurementValueRange;
            factorEnergyRange = introducedFactorEnergy;

            voltageRangeLocal = localRange;
            factorVoltageRange = factor;

            fluenceRangeLocal = measurementValueRangeFluence;
            factorFluenceRange = introducedFactorFluence;

            //assign local range value depending on which measurement type
            if (!(string.IsNullOrEmpty(this.measurementType)))
            {
                if (this.measurementType.Equals("Energy"))
                {
                    localRange = measurementValueRange;
                    factor = introducedFactorEnergy;
                }
                else if (this.measurementType.Equals("Fluence"))
                {
                    localRange = measurementValueRangeFluence;
                    factor = introducedFactorFluence;
                }
            }

            #region realRange and factor calculation
            // The selectable range list is built only while it is empty; once filled, later calls
            // just look up the entry matching the current range.
            if (MeasurementValueRangesForCompute.Count == 0)
            {   //need to get the calibration stuff
                if ((PowerMeter is PM103) ||
                    ((PowerMeter is PM400) && (CalibrationData != null)))
                {   //stuff fixed
                    // With the TLPM driver the device supplies its discrete voltage ranges. Each
                    // one becomes voltage, energy and fluence tuples of (rounded label value,
                    // exact value) plus a list entry in the active unit.
                    if (device?.IsUsingTLPMDriver() == true)
                    {
                        EnergyRanges.Clear();
                        VoltageRanges.Clear();
                        FluenceRanges.Clear();
                        // The buffer holds 20 ranges, so the device must report no more than that.
                        // The loop walks from the last reported range back to the first, so all
                        // lists are filled in reverse of the device's order.
                        double[] voltageRanges = new double[20];
                        UInt16 numberOfVoltageRanges;
                        device.getVoltageRanges(voltageRanges, out numberOfVoltageRanges, ChannelIndex);
                        for (int i = numberOfVoltageRanges - 1; i >= 0; i--)
                        {
                            //do it for power display
                            double curVoltageMax = voltageRanges[i];
                            double curVoltageValueRounded = MathRanges.ComputeDoubleRange(curVoltageMax);
                            VoltageRanges.Add(new Tuple<double, double>(curVoltageValueRounded, curVoltageMax));
                            double curPowerValue = curVoltageMax / introducedFactorEnergy;
                            double valueRounded = MathRanges.ComputeDoubleRange(curPowerValue);
                            EnergyRanges.Add(new Tuple<double, double>(valueRounded, curPowerValue));

                            //do it for fluence display
                            double curFluenceValue = curVoltageMax / introducedFactorFluence;
                            double fluenceValueRounded = MathRanges.ComputeDoubleRange(curFluenceValue);
                            FluenceRanges.Add(new Tuple<double, double>(fluenceValueRounded, curFluenceValue));

                            double curMeasurementValue = voltageRanges[i] / factor;
                            string curMeasurementValueAsString = MathRanges.ComputeDoubleRangeToString(curMeasurementValue, this.MeasurementUnit);
                            // Entries are rounded to 9 digits so the lookup below, which rounds
                            // localRange the same way, can match despite floating-point noise.
                            MeasurementValueRangesForCompute.Add(new KeyDouble() { Key = curMeasurementValueAsString, Value = Math.Round(curMeasurementValue, 9) });
                        }
                        realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(localRange, 9));

                        // UI-bound collections are changed only on the UI thread and only for the
                        // selected meter; the computed list and realMeasurementValueRange are kept
                        // in either case for later lookups.
                        if (this.PowerMeter.Selected)
                        {
                            Common.FireAsyncActionOnUI(() =>
                            {
                                MeasurementValueRanges.Clear();
                                foreach (KeyDouble value in MeasurementValueRangesForCompute)
                                {
                                    MeasurementValueRanges.Add(value);
                                }
                                MeasurementValueRange = realMeasurementValueRange;
                            }, DispatcherPriority.Normal);
                        }
                    }
                    else
                    {   //need to calculate ranges
                        // Without the driver's range table, ComputeRange fills the list from the
                        // lowest range, the factor and the step divisor (steps of (upper −
                        // lower)/4) and returns the entry for localRange.
                        realMeasurementValueRange = MathRanges.ComputeRange(offsetVoltage, factor, voltageRangeStepDiv, localRange, MeasurementValueRangesForCompute, this.MeasurementUnit);

                        if (this.PowerMeter.Selected)
                        {
                            Common.FireAsyncActionOnUI(() =>
                            {
                                MeasurementValueRanges.Clear();
                                foreach (KeyDouble value in MeasurementValueRangesForCompute)
                                {
                                    MeasurementValueRanges.Add(value);
                                }
                                MeasurementValueRange = realMeasurementValueRange;
                            }, DispatcherPriority.Normal);
                        }
                    }
                }
                else
                {   //calcualte ranges
                    realMeasurementValueRange = MathRanges.ComputeRange(offsetVoltage, factor, voltageRangeStepDiv, localRange, MeasurementValueRangesForCompute, this.MeasurementUnit);

                    if (this.PowerMeter.Selected)
                    {
                        Common.FireAsyncActionOnUI(() =>
                        {
                            MeasurementValueRanges.Clear();
                            foreach (KeyDouble value in MeasurementValueRangesForCompute)
                            {
                                MeasurementValueRanges.Add(value);
                            }
                            MeasurementValueRange = realMeasurementValueRange;
                        }, DispatcherPriority.Normal);
                    }
                }
            }
            else
            {   //range list is already present - just get the respective element
                // The list already exists, so only the current entry is searched and only
                // MeasurementValueRange is pushed to the UI.
                realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, localRange);

                if (this.PowerMeter.Selected)
                {
                    Common.FireAsyncActionOnUI(() =>
                    {
                        MeasurementValueRange = realMeasurementValueRange;
                    }, DispatcherPriority.Normal);
                }
            }
            #endregion

            // Range labels come from lookups in the tuples built on the TLPM path; all other cases
            // compute them from the cached per-unit ranges and factors.
            if ((PowerMeter is PM103) ||
                ((PowerMeter is PM400) && (CalibrationData != null)))
            {
                if (device?.IsUsingTLPMDriver() == true)
                {
                    VoltageRange = MathRanges.FindRespectiveListElement(VoltageRanges, VoltageMeasurementValue.UpperBound).Item1;
                    EnergyRange = MathRanges.FindRespectiveListElement(EnergyRanges, EnergyMeasurementValue.UpperBound).Item1;
                    FluenceRange = MathRanges.FindRespectiveListElement(FluenceRanges, FluenceMeasurementValue.UpperBound).Item1;
                }
                else
                {
                    VoltageRange = MathRanges.ComputeRange(offsetVoltage, factorVoltageRange, voltageRangeStepDiv, voltageRangeLocal);
                    EnergyRange = MathRanges.ComputeRange(offsetVoltage, factorEnergyRange, voltageRangeStepDiv, energyRangeLocal);
                    FluenceRange = MathRanges.ComputeRange(offsetVoltage, factorFluenceRange, voltageRangeStepDiv, fluenceRangeLocal);
                }
            }
            else
            {
                VoltageRange = MathRanges.ComputeRange(offsetVoltage, factorVoltageRange, voltageRangeStepDiv, voltageRangeLocal);
                EnergyRange = MathRanges.ComputeRange(offsetVoltage, factorEnergyRange, voltageRangeStepDiv, energyRangeLocal);
                FluenceRange = MathRanges.ComputeRange(offsetVoltage, factorFluenceRange, voltageRangeStepDiv, fluenceRangeLocal);
            }
            return rangesChanged;
        }

        /// <summary>
        /// Runs once per polling cycle after the base update. It builds the ranges lazily, clamps
        /// over-range readings and decides whether the reading replaces LastMeasurementValidValue.
        /// From that value it derives the displayed, logged and max/min values.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            base.UpdateMeasurementValues();

            // Builds the range list on the first cycle, or whenever the list has been emptied.
            if (MeasurementValueRangesForCompute.Count == 0)
            {
                updateMeasurementRanges();
            }

            ProofSensorConnection();
            double voltage = double.NaN;
            short status = 0;
            bool restarted = false;

            //pulse data not ready?
            if ((status & 0x200) != 0)
            {
                //abort, fetch, initiate
                device.writeRaw("FETC?");
                StringBuilder stb = new StringBuilder(252);
                uint lengthOfResult;
                device.readRaw(stb, 252, out lengthOfResult);
                //try to clean buffer
                bool hasError = false;
                try
                {
                    Int32 errorCode = 0;
                    StringBuilder errorMessage = new StringBuilder(2000);
                    device.errorQuery(out errorCode, errorMessage);
                }
                catch
                {
                    hasError = true;
                }
                string result = stb.ToString();
                device.writeRaw("ABOR");
                restarted = true;
                if (!hasError)
                {
                    if (result.Trim().Equals("-inf.") || result.Trim().Equals("-inf"))
                    {
                        voltage = double.NegativeInfinity;
                    }
                    else if (result.Trim().Equals("inf.") || result.Trim().Equals("inf"))
                    {
                        voltage = double.PositiveInfinity;
                    }
                    else
                    {
                        try
                        {
                            if (result != null && result.ToLower().Contains("na"))
                            {
                                voltage = double.NaN;
                            }
                            else
                            {
                                double doubleResult = Convert.ToDouble(result, CultureInfo.InvariantCulture);
                                if (Math.Abs(doubleResult) < double.Epsilon)
                                {
                                    voltage = double.NaN;
                                }
                                else
                                {
                                    voltage = doubleResult;
                                }
                            }
                        }
                        catch (SystemException)
                        {
                            voltage = double.NaN; //probably device is not connected properly
                        }
                    } ////if-else

                    this.logger.DisplayOnStatusBar("", Prism.Logging.Category.Info, "");
                    this.watchPulse.Restart();
                } ////if
            }
            else
            {
                //no answer for approximately five seconds - image in logger if a background worker is running
                if (this.watchPulse.Elapsed.TotalSeconds >= 5d)
                {
                    // After 5 s without a pulse result, the warning naming the meter is shown and
                    // the timer restarts, so the warning repeats at most every 5 s.
                    this.logger.DisplayOnStatusBar("PulseDataInvalid", Prism.Logging.Category.Warn, PowerMeter.CustomName);
                    this.watchPulse.Restart();
                }
            }
            //Limit max value to supported value
            if (voltage > VoltageMeasurementValue.UpperBound)
            {
                // Readings above the current range's upper bound become +∞, so the display shows
                // over-range instead of a clipped value. NaN passes through unchanged because any
                // comparison with NaN is false.
                voltage = double.PositiveInfinity;
            }

            // A number replaces the last valid value at once, but NaN replaces it only after 500
            // ms without an update, so short gaps keep the previous value on screen. Example: NaN
            // 300 ms after the last update is ignored, while NaN at 600 ms is shown.
            bool update = false;
            if (!Double.IsNaN(voltage))
            {
                LastMeasurementValidValue = voltage;
                update = true;
            }
            else
            {
                if(watchValidValue.ElapsedMilliseconds >= 500)
                {
                    LastMeasurementValidValue = voltage;
                    update = true;
                }
            }

            if( update )
            {
                // Restarted on every accepted value, valid or NaN, so the 500 ms hold always
                // counts from the last accepted value.
                watchValidValue.Restart(); //new measurement reading produced
                // On a PM200 the first accepted NaN re-applies the current range once;
                // pm200FirstNaNValue prevents repeats.
                if ((PowerMeter is PM200) &&
                    (double.IsNaN(LastMeasurementValidValue)) &&
                    pm200FirstNaNValue == false)
                {
                    SetMeasurementValueRange(realMeasurementValueRange);
                    pm200FirstNaNValue = true;
                }
                determineNewMeasurementValues(LastMeasurementValidValue);
                //logging display updated regardless of whether measurement valid
                if (watchLoggingUpdate.Elapsed.TotalSeconds >= secondsToUpdateForLogging || !(Double.IsNaN(voltage)))
                {
                    // Log values follow valid readings at once; while readings are NaN they are
                    // refreshed only every secondsToUpdateForLogging seconds.
                    LogVoltageMeasurementValue.Value = VoltageMeasurementValue.Value;
                    LogEnergyMeasurementValue.Value = EnergyMeasurementValue.Value;
                    LogFluenceMeasurementValue.Value = FluenceMeasurementValue.Value;
                    LogAveragePowerMeasurementValue.Value = AveragePowerMeasurementValue.Value;
                    LogSaturation = Saturation;
                    watchLoggingUpdate.Restart();
                }

                if (PowerMeter.Selected)
                {
                    // Overall max/min tracking runs only for the selected meter.
                    UpdateOverallMaxMin();
                }

                if ((watchFrequencyUpdate.Elapsed.TotalMilliseconds >= millisecondstoWaitForFrequency) && restarted)
                {
                    //trigger reading and frequency measurement not exactly the same
                    //what might lead to "AB1" error
                    double freq = 0.0;
                    device.measFreq(out freq, ChannelIndex);
                    MeasFrequency = freq;
                    RestartMeasurement("Voltage");
                    watchFrequencyUpdate.Restart();
                    return;
                }
                else if (restarted && device != null) //restart necessary in order not to lock out fetch?
                {
                    device.writeRaw("ABOR");
                    device.writeRaw("INIT");
                }
            }
            else
            { //restart necessary in order not to lock out fetch?
                if (restarted && device != null)
                {
                    device.writeRaw("ABOR");
                    device.writeRaw("INIT");
                }
            }
        }

        /// <summary>
        /// Re-reads the pyro responsivity and caches it in currentlySetResponsivity, which
        /// updateMeasurementRanges uses for every energy and fluence bound. The base update always
        /// runs with GUI settings. When the caller passed false and the base already reported a
        /// change, the responsivity read is skipped. Returns true if either part changed.
        /// </summary>
        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool rangesChanged =  base.updateWavelengthOrResponsivity(true);
            if (!sendSettingsToGUI && rangesChanged)
            {
                return rangesChanged;
            }

            double response = 0;
            device?.getPyrosensorResponsivity(0, out response, ChannelIndex);
            response = CoerceFloat(response);

            if (currentlySetResponsivity == response)
            {
                return rangesChanged;
            }
            else
            {
                rangesChanged = true;
                currentlySetResponsivity = response;
                return rangesChanged;
            }
        }

        /// <summary>
        /// Reads the peak threshold's set value, minimum and maximum (attributes 0, 1 and 2).
        /// TriggerLevel is rebuilt only when it is null or its value differs, so changed bounds
        /// with an unchanged value are not picked up. Returns true when TriggerLevel was replaced.
        /// </summary>
        public override bool updateTriggerLevel(bool sendSettingsToGUI = true)
        {
            double setting = 0.0; double lower = 0.0; double upper = 0.0;
            device?.getPeakThreshold(0, out setting, ChannelIndex);
            device?.getPeakThreshold(1, out lower, ChannelIndex);
            device?.getPeakThreshold(2, out upper, ChannelIndex);
            //set upper to the maximum of supported value
            if (upper > 99.0)
            {
                // Example: a device maximum of 150 becomes 99.
                upper = 99.0;
            }
            if ((this.TriggerLevel == null) || this.TriggerLevel.Value != setting)
            {
                this.TriggerLevel = new LimitedDouble() { Value = setting, LowerBound = lower, UpperBound = upper, IsUsed = true };
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clamps the level into TriggerLevel's bounds, stores it at once, and queues logging plus
        /// updateSettings on the meter's actionQueue. TriggerLevel must already exist, so
        /// updateTriggerLevel has to run first. Example: with bounds 1–99, a request of 120 stores
        /// 99.
        /// </summary>
        public override void SetTriggerLevel(double level)
        {
            if (level < TriggerLevel.LowerBound)
            {
                level = TriggerLevel.LowerBound;
            }
            if (level > TriggerLevel.UpperBound)
            {
                level = TriggerLevel.UpperBound;
            }
            this.TriggerLevel.Value = level;
            PowerMeter.actionQueue.Enqueue(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set TriggerLevel to " + TriggerLevel.Value.ToString());
                this.updateSettings();
            });
        }

        protected override void ProofSensorConnection()
        {
            //virtual does not need to check a connection
        }
    }
}
