/*
 * Drives one thermopile sensor channel of a power meter. It reads raw voltage samples from the
 * device, averages them, and derives power, dBm and irradiance from the responsivity, attenuation
 * and beam area. UpdateMeasurementValues is the per-cycle entry point: it refreshes the range
 * selection through UpdateConfiguredRangeValue, checks that a sensor is present, fetches a value
 * by raw text commands, and feeds the averaged voltage into
 * determineAdditionalMeasurementValuesGivenLastBaseValue and determineNewMeasurementValueType.
 * updateMeasurementRanges and calculateLocalRangeAndFactor turn the device's voltage range into
 * bounds for every quantity. They build MeasurementValueRangesForCompute once, from a fixed table,
 * from driver-listed ranges, or from ranges probed on the device, depending on the meter type. The
 * range and factor fields written by calculateLocalRangeAndFactor are read later by the range
 * setup code, so it must run first.
 */
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    /// <summary>
    /// Voltage is the base quantity: power, dBm and irradiance are always derived from the averaged
    /// voltage, and the voltage range sets the bounds of all four.
    /// </summary>
    public class Thermopile : SensorWithPowerMeasurement
    {
        /// <summary>
        /// First digit of the averaging progress percentage last posted to the status bar;
        /// HandleAveragingFeedback posts again only when the digit changes, and resets it to 0 when
        /// the window is empty.
        /// </summary>
        private int startAverageFeedback;
        /// <summary>
        /// Step divisor passed to MathRanges.ComputeRange when range labels are built;
        /// UpdateConfiguredRangeValue passes the same value as the literal 4.
        /// </summary>
        private const int voltageRangeStepDiv = 4;

        // these variables is used only to compensate for the lack of the readback function for voltage, power & irradiance range
        private double factorVoltageRange;
        /// <summary>
        /// Divisor that turns a voltage into irradiance: responsivity times BeamArea/100, as set by
        /// calculateLocalRangeAndFactor, which always sets factorVoltageRange to 1.
        /// </summary>
        private double factorIrradianceRange;

        /// <summary>
        /// Last device voltage range passed through calculateLocalRangeAndFactor;
        /// UpdateConfiguredRangeValue compares the current device range against it to decide
        /// whether bounds must be recomputed.
        /// </summary>
        private double voltageRangeLocal;
        /// <summary>
        /// Upper irradiance bound for the current voltage range, kept for computing the irradiance
        /// range label.
        /// </summary>
        private double irradianceRangeLocal;

        /// <summary>
        /// Time since the last successful fetch or the last no-data warning; started in the
        /// constructor, so the first warning can appear 5 s after creation.
        /// </summary>
        protected Stopwatch watchPulse = new Stopwatch();
        protected const int updateResposivityTime = 3000;

        /// <summary>
        /// Sliding window of the newest offset-corrected voltage samples, at most Averaging.Value
        /// long; the average is taken only once the window is full.
        /// </summary>
        protected List<double> averagingVoltageHelperList;

        public bool VoltageAutoRange { get; set; }

        /// <summary>
        /// The attribute ties this value to the VoltageRange property; its UpperBound is replaced
        /// by the device range in calculateLocalRangeAndFactor.
        /// </summary>
        [Measurement(Name = "Voltage", Binding = "VoltageMeasurementValue", Unit = "V", Range = "VoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Thermopile))]
        public LimitedDoubleData VoltageMeasurementValue { get; set; }

        /// <summary>
        /// UpperBound is the power bound divided by BeamArea/100, and Value is computed with the
        /// same scaling, so both stay in one unit.
        /// </summary>
        [Measurement(Name = "Irradiance", Binding = "IrradianceMeasurementValue", Unit = "W/cm²", Range = "IrradianceRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Thermopile))]
        public LimitedDoubleData IrradianceMeasurementValue { get; set; }

        /// <summary>
        /// Range label for voltage, picked from VoltageRanges on driver-listed meters or computed
        /// with MathRanges.ComputeRange otherwise.
        /// </summary>
        public double VoltageRange { get; set; }

        /// <summary>
        /// Pairs of (computed range value, raw device voltage range), filled only on the driver
        /// path of setUpRangesForPM400_PM101_PM102, in the reverse of the driver's order.
        /// </summary>
        public List<Tuple<double, double>> VoltageRanges { get; set; }

        public double IrradianceRange { get; set; }

        /// <summary>
        /// Same layout as VoltageRanges, with each device range divided by factorIrradianceRange.
        /// </summary>
        public List<Tuple<double, double>> IrradianceRanges { get; set; }

        public Thermopile(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // Bounds of 0 to 100 are placeholders until updateMeasurementRanges reads the device
            // range.
            VoltageMeasurementValue = new LimitedDoubleData() { LowerBound = 0d, Value = 0d, UpperBound = 100d };
            IrradianceMeasurementValue = new LimitedDoubleData() { LowerBound = 0d, Value = 0d, UpperBound = 100d };

            averagingVoltageHelperList = new List<double>();

            VoltageRanges = new List<Tuple<double, double>>();
            IrradianceRanges = new List<Tuple<double, double>>();

            // Power is the default type; the four names added below are the strings compared in
            // GetActualValue, determineNewMeasurementValueType and calculateLocalRangeAndFactor.
            measurementType = "Power";

            MeasurementTypes.Add("Power");
            MeasurementTypes.Add("PowerdBm");
            MeasurementTypes.Add("Voltage");
            MeasurementTypes.Add("Irradiance");

            watchPulse.Start();
        }

        /// <summary>
        /// Reads the device's auto-range flag and active voltage range and reports whether either
        /// differs from the stored state. When sendSettingsToGUI is true it also pushes the range
        /// into all bounds, builds the range list if it is empty, and selects the matching entry.
        /// With sendSettingsToGUI false it only detects a change and modifies nothing.
        /// </summary>
        public override bool updateMeasurementRanges(bool sendSettingsToGUI = true)
        {
            bool rangeChanged = false;

            bool voltageAutoRange = false;
            // Without a device, both reads leave their defaults of false and 0.
            device?.getVoltageAutorange(out voltageAutoRange, ChannelIndex);

            double voltageRange = 0;
            device?.getVoltageRange(0, out voltageRange, ChannelIndex);

            // Compared before calculateLocalRangeAndFactor runs, because that call overwrites
            // VoltageMeasurementValue.UpperBound with the new range and the difference would no
            // longer be visible.
            if (AutoRange != voltageAutoRange || VoltageMeasurementValue.UpperBound != voltageRange)
            {
                rangeChanged = true;
            }

            if (!sendSettingsToGUI)
            {
                return rangeChanged;
            }

            // Item1 is the active range in the unit of the current measurement type, and Item2 is
            // the divisor from volts to that unit; both feed the range list setup.
            Tuple<double, double> r = calculateLocalRangeAndFactor(voltageRange);
            double rangeForList = r.Item1;
            double factor = r.Item2;

            double range = 0d;
            // The value read with index 1 sets the negative lower bound here and is passed as the
            // minimum range to the PM16X probing.
            device?.getVoltageRange(1, out range, ChannelIndex); // volt

            if (PowerMeter is PM16X)
            {
                // Example: a value of 0.001 V gives a lower bound of -0.00001 V on PM16X and
                // -0.0001 V on other meters.
                VoltageMeasurementValue.LowerBound = range * -0.01;
            }
            else
            {
                VoltageMeasurementValue.LowerBound = range * -0.1;
            }

            // The list is built only while empty; later calls just select the entry for the active
            // range, so the old entries stay until the list is emptied.
            if (MeasurementValueRangesForCompute.Count == 0)
            {
                if (PowerMeter is PM400 || PowerMeter is PMAnalog)
                {
                    setUpRangesForPM400_PM101_PM102(voltageAutoRange, rangeForList, factor);
                }
                else if (PowerMeter.GetType() == typeof(PM16X))
                {
                    double max = 0d;
                    // Index 2 gives the upper limit for the probing in SetupRangesForPM16X.
                    device.getVoltageRange(2, out max, ChannelIndex); // volt

                    SetupRangesForPM16X(voltageAutoRange, rangeForList, factor, range, max);
                }else
                {
                    // Other meters get the list from MathRanges.ComputeRange, which fills
                    // MeasurementValueRangesForCompute and returns the entry for the active range.
                    realMeasurementValueRange = MathRanges.ComputeRange(range, factor, voltageRangeStepDiv, rangeForList, MeasurementValueRangesForCompute, MeasurementUnit, 0d);

                    if (PowerMeter.Selected)
                    {
                        // The GUI-bound collection is replaced on the UI dispatcher; a meter that
                        // is not selected only gets the autoRange field, and its GUI collection is
                        // left alone.
                        Common.FireActionOnUI(() =>
                        {
                            AutoRange = voltageAutoRange;
                            MeasurementValueRanges.Clear();
                            foreach (KeyDouble keydouble in MeasurementValueRangesForCompute)
                            {
                                MeasurementValueRanges.Add(keydouble);
                            }

                            MeasurementValueRange = realMeasurementValueRange;
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                        
                    }
                    else
                    {
                        autoRange = voltageAutoRange;
                    }
                }

            }
            else
            {
                // Rounded to 9 decimals like the stored list values, so the lookup compares like
                // with like.
                realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(rangeForList, 9));

                if (PowerMeter.Selected)
                {
                    Common.FireAsyncActionOnUI(() =>
                    {
                        MeasurementValueRange = realMeasurementValueRange;
                        AutoRange = voltageAutoRange;
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                else
                {
                    autoRange = voltageAutoRange;
                }
            }

            // Meters whose ranges came from the driver look up labels in the stored tuple lists;
            // the rest compute them from the factors saved by calculateLocalRangeAndFactor.
            if (((PowerMeter is PMAnalog) || (PowerMeter is PM400 && CalibrationData != null)) && device?.IsUsingTLPMDriver() == true)
            {
                VoltageRange = MathRanges.FindRespectiveListElement(VoltageRanges, VoltageMeasurementValue.UpperBound).Item1;
                PowerRange = MathRanges.FindRespectiveListElement(PowerRanges, PowerMeasurementValue.UpperBound).Item1;
                IrradianceRange = MathRanges.FindRespectiveListElement(IrradianceRanges, IrradianceMeasurementValue.UpperBound).Item1;
            }
            else
            {
                VoltageRange = MathRanges.ComputeRange(range, factorVoltageRange, voltageRangeStepDiv, voltageRangeLocal);
                PowerRange = MathRanges.ComputeRange(range, factorPowerRange, voltageRangeStepDiv, powerRangeLocal);
                IrradianceRange = MathRanges.ComputeRange(range, factorIrradianceRange, voltageRangeStepDiv, irradianceRangeLocal);
            }

            //update sensors
            if (PowerMeter.ConnectedSensors == 1)
            {
                // A restart is issued only when this is the sole connected sensor.
                RestartMeasurement("Voltage");
            }

            return rangeChanged;
        }

        /// <summary>
        /// Per-cycle read: refreshes ranges, checks the sensor, fetches one value if the device
        /// signals data, marks overflow, averages, derives the other quantities and restarts the
        /// pulsed measurement. A missing sensor throws from ProofSensorConnection before any value
        /// is read.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            // Range refresh runs at most every 250 ms while auto-range is on, and on every cycle
            // while no range list exists yet.
            if ((autoRange && watchAutoRange.Elapsed.TotalMilliseconds >= 250d) || MeasurementValueRangesForCompute.Count == 0)
            {
                UpdateConfiguredRangeValue();
                watchAutoRange.Restart();
            }

            ProofSensorConnection();

            // Serial links get a 15 ms pause before the next command.
            if (PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }

            double newValue = Double.NaN;
            bool dataAvailable = false;
            bool pulsedSensor = false;

            if (PowerMeter is PM5020)
            {
                // PM5020 reports availability per channel; the reply must parse as an integer, and
                // only 1 counts as data.
                device.writeRaw("FETC" + ChannelIndex.ToString() + ":STAT?");
                StringBuilder stringBuilder = new StringBuilder(252);
                uint numBytesCommand = 0;
                device.readRaw(stringBuilder, 252, out numBytesCommand);
                dataAvailable = int.Parse(stringBuilder.ToString()) == 1;
            }
            else
            {
                short status = 0;
                device?.readRegister(4, out status);
                // On other meters, data counts as available when the register read with index 4
                // has the bit with mask 512 set; without a device, status stays 0 and nothing is
                // fetched.
                dataAvailable = ((512 & status) != 0);
            }

            if (dataAvailable)
            {
                string ch = "";
                // The channel suffix is added only for multi-channel meters, so single-channel
                // meters get the bare command.
                if (PowerMeter.Channels > 1)
                {
                    ch = ChannelIndex.ToString();
                }

                device.writeRaw("FETC" + ch + "?");
                StringBuilder stringBuilder = new StringBuilder(512);
                uint numBytesCommand = 0;
                device.readRaw(stringBuilder, 512, out numBytesCommand);

                //try and get error message
                bool error = false;
                // If the error query throws, the fetched text is dropped, the value stays NaN and
                // watchPulse is not restarted.
                try
                {
                    int errorMessageNumber = 0;
                    StringBuilder errorDescriptionBuilder = new StringBuilder(2000);
                    device.errorQuery(out errorMessageNumber, errorDescriptionBuilder);
                }
                catch
                {
                    error = true;
                }

                string result = stringBuilder.ToString();
                // Set whenever a fetch happened, even if the error query failed, so the abort and
                // initiate below still run.
                pulsedSensor = true;

                if (!error)
                {
                    // Infinity texts, with or without a trailing dot, map to signed infinity; any
                    // other text containing "na" in any letter case maps to NaN.
                    if (result.Trim().Equals("-inf.") || result.Trim().Equals("-inf"))
                    {
                        newValue = Double.NegativeInfinity;
                    }
                    else if (result.Trim().Equals("inf.") || result.Trim().Equals("inf"))
                    {
                        newValue = Double.PositiveInfinity;
                    }
                    else
                    {
                        try
                        {
                            if (result != null && result.ToLower().Contains("na"))
                            {
                                newValue = double.NaN;
                            }
                            else
                            {
                                double d = System.Convert.ToDouble(result, System.Globalization.CultureInfo.InvariantCulture);
                                // An exact zero is treated as no reading and becomes NaN, so a
                                // zero reply counts like a missing value in the display logic
                                // below.
                                if (Math.Abs(d) < Double.Epsilon)
                                {
                                    newValue = double.NaN;
                                }
                                else
                                {
                                    newValue = d;
                                }
                            }
                        }
                        catch (SystemException)
                        {
                            // Unparsable text yields NaN instead of an exception.
                            newValue = Double.NaN;
                        }
                    }

                    logger.DisplayOnStatusBar("", Category.Info, new string[] { "" }); //use the display on status bar for pulsed data invalid to clear the message
                    watchPulse.Restart();
                }
            }
            else if (watchPulse.Elapsed.TotalSeconds >= 5d)
            {
                // With no data for 5 s, a warning naming the meter is shown; restarting the watch
                // repeats it every 5 s while no data arrives.
                logger.DisplayOnStatusBar("PulseDataInvalid", Category.Warn, new string[] { PowerMeter.CustomName });
                watchPulse.Restart();
            }

            // Above both the current range and MathRanges.MaxPossibleMeasuredValue, the value is
            // marked as overflow; NaN fails both comparisons and passes through unchanged.
            if (newValue > VoltageMeasurementValue.UpperBound && newValue > MathRanges.MaxPossibleMeasuredValue)
            {
                newValue = Double.PositiveInfinity;
            }

            // Underflow to negative infinity is reported only while the first list entry is
            // selected, and only below both the voltage lower bound and
            // MathRanges.MinPossibleMeasuredValue.
            if (MeasurementValueRangesForCompute.Count > 0 && realMeasurementValueRange.Key.Equals(MeasurementValueRangesForCompute[0].Key) &&
                newValue < VoltageMeasurementValue.LowerBound && newValue < MathRanges.MinPossibleMeasuredValue)
            {
                newValue = Double.NegativeInfinity;
            }

            bool display = false;
            // Valid values are shown at once; NaN is shown only after 1000 ms without a valid
            // value, so short gaps keep the last shown value.
            if (!Double.IsNaN(newValue))
            {
                LastMeasurementValidValue = newValue;
                display = true;

                watchValidValue.Restart();
            }
            else if (watchValidValue.ElapsedMilliseconds >= 1000)
            {
                LastMeasurementValidValue = newValue;
                display = true;

                watchValidValue.Restart();
            }

            if (display)
            {
                // Returning here also skips the measurement restart and the head temperature check
                // below.
                if (!PowerMeter.IsConnected())
                {
                    return;
                }

                double valueToDisplay = LastMeasurementValidValue;

                // Power meters 400 and PMAnalog 2.X+ have an internal compensation, so there can be negative values without an offset correction
                // Offset correction is done in conjunction with the dark current
                if (!(PowerMeter is PM400) && !(PowerMeter is PMAnalog))
                {
                    valueToDisplay -= zeroOffsetValue;
                }

                // Called before the new sample is added, so the progress reflects the samples
                // already collected; an empty window posts the initialization message.
                HandleAveragingFeedback();

                averagingVoltageHelperList.Add(valueToDisplay);
                // Trims the window to the newest Averaging.Value samples. Example with Averaging 3
                // and samples 1, 2, 3: the average is 2; after sample 4 the window holds 2, 3, 4
                // and the average is 3.
                while (averagingVoltageHelperList.Count > Averaging.Value)
                {
                    averagingVoltageHelperList.RemoveAt(0);
                }

                // Until the window is full no quantity is updated, so a larger averaging count
                // delays the first value by that many samples.
                if (averagingVoltageHelperList.Count == Averaging.Value)
                {
                    double valueToUseForTarget = averagingVoltageHelperList.Sum() / Averaging.Value;
                    VoltageMeasurementValue.Value = valueToUseForTarget;

                    // Power, dBm and irradiance are derived before the main value is chosen,
                    // because determineNewMeasurementValueType reads them.
                    determineAdditionalMeasurementValuesGivenLastBaseValue(valueToUseForTarget);

                    //calculate AnalogVoltageValue for the analog out
                    if(PowerMeter is PMAnalog && device.IsUsingTLPMDriver() && AnalogVoltageValue != null && AnalogResponsivity != null)
                    {
                        // The analog output is power times AnalogResponsivity, clamped into the
                        // bounds of AnalogVoltageValue.
                        double newAnalogVoltageValue = AnalogResponsivity.Value * PowerMeasurementValue.Value;

                        if (newAnalogVoltageValue > AnalogVoltageValue.UpperBound)
                        {
                            newAnalogVoltageValue = AnalogVoltageValue.UpperBound;
                        }
                        if (newAnalogVoltageValue < AnalogVoltageValue.LowerBound)
                        {
                            newAnalogVoltageValue = AnalogVoltageValue.LowerBound;
                        }

                        AnalogVoltageValue.Value = newAnalogVoltageValue;
                    }
                    determineNewMeasurementValueType();

                    // The chosen main value is appended after every completed average.
                    AddDataToHelperList(MeasurementValue);
                }

                if (PowerMeter.Selected)
                {
                    UpdateOverallMaxMin();
                }
            }

            // Pulsed readout: after each fetch the channel is aborted and initiated again, but
            // only when a single sensor is connected.
            if (pulsedSensor && PowerMeter.ConnectedSensors == 1)
            {
                //restart measurement (abort and initiate again)

                string ch = "";
                if (PowerMeter.Channels > 1)
                {
                    ch = ChannelIndex.ToString();
                }

                device.writeRaw("ABOR" + ch);
                device.writeRaw("INIT" + ch);
            }

            // UpdateHeadTemperature runs on every cycle; a true result triggers a voltage restart
            // only when one sensor is connected.
            if (UpdateHeadTemperature() && PowerMeter.ConnectedSensors == 1) //only restart if one sensor is connected
            {
                RestartMeasurement("Voltage");
            }
        }

        /// <summary>
        /// Returns the value of the active measurement type; "Voltage" and any unknown type fall
        /// back to the voltage value.
        /// </summary>
        protected override double GetActualValue()
        {
            double myValue = VoltageMeasurementValue.Value;
            if (measurementType.Equals("Power"))
            {
                myValue = PowerMeasurementValue.Value;
            }
            else if (measurementType.Equals("PowerdBm"))
            {
                myValue = PowerdBmMeasurementValue.Value;
            }
            else if (measurementType.Equals("Irradiance"))
            {
                myValue = IrradianceMeasurementValue.Value;
            }

            return myValue;
        }

        /// <summary>
        /// Posts averaging progress to the status bar when the first digit of the percentage
        /// changes; nothing is posted with an averaging count of 1 or less, or once the window is
        /// full.
        /// </summary>
        public void HandleAveragingFeedback()
        {
            if (Averaging.Value <= 1)
            {
                return;
            }

            if (averagingVoltageHelperList.Count == 0)
            {
                startAverageFeedback = 0;
                logger.DisplayOnStatusBar("AveragingInitialized", Category.Info, new string[] { PowerMeter.CustomName });
                return;
            }

            if (averagingVoltageHelperList.Count < Averaging.Value)
            {
                // Example with Averaging 200: 19 samples give 9.5 % (digit 9) and 20 samples give
                // 10 % (digit 1), so a message is posted at 20; 100 samples give 50 % (digit 5).
                double averPercent = ((double)averagingVoltageHelperList.Count / Averaging.Value) * 100;

                // The count is at least 1 here, so the percentage is positive and its leading
                // character is a digit.
                int first = Convert.ToInt32(averPercent.ToString().Substring(0, 1));

                //Feedback according to the passed time at the first number, e.g. 1st datapoint of the first 10; 10th datapoint of the first hundred
                if (first != startAverageFeedback)
                {
                    // From 90 % on, the progress is shown as 100 %.
                    if (averPercent >= 90)
                    {
                        averPercent = 100;
                    }
                    string averPercString = averPercent.ToString("F1") + " %";

                    logger.DisplayOnStatusBar("AveragingUpdate", Category.Info, new string[] { PowerMeter.CustomName, averPercString });
                    startAverageFeedback = first;
                }
            }
        }

        /// <summary>
        /// Hands the value matching measurementType, with its unit, to setMainMeasurementValue; the
        /// percentage is always taken of the voltage range, whatever the type. Example: 0.05 V on a
        /// 0.1 V range gives 50.
        /// </summary>
        public virtual void determineNewMeasurementValueType()
        {
            double voltageRangePercentage = Math.Round((VoltageMeasurementValue.Value / VoltageMeasurementValue.UpperBound) * 100, 2);

            if (measurementType.Equals("Voltage"))
            {
                setMainMeasurementValue(VoltageMeasurementValue, "V", voltageRangePercentage);
            }
            else if (measurementType.Equals("Power"))
            {
                setMainMeasurementValue(PowerMeasurementValue, "W", voltageRangePercentage);
            }
            else if (measurementType.Equals("PowerdBm"))
            {
                setMainMeasurementValue(PowerdBmMeasurementValue, "dBm", voltageRangePercentage);
            }
            else if (measurementType.Equals("Irradiance"))
            {
                setMainMeasurementValue(IrradianceMeasurementValue, "W/cm²", voltageRangePercentage);
            }
        }

        /// <summary>
        /// Power is voltage divided by currentlySetResponsivity, scaled up by the attenuation in dB
        /// except on PM16X. Example: 0.05 V, 0.01 V/W and 3 dB give 5 W times 10^0.3, about 9.98 W,
        /// which is about 40 dBm.
        /// </summary>
        public virtual void determineAdditionalMeasurementValuesGivenLastBaseValue(double baseMeasurementValue) //baseMeasurementValue can be Voltage or PhotoCurrent
        {
            double powerMeasurementValue = baseMeasurementValue / currentlySetResponsivity;
            if (!(PowerMeter.GetType().Equals(typeof(PM16X))))
            {
                powerMeasurementValue *= Math.Pow(10, (Attenuation.Value / 10));
            }
            PowerMeasurementValue.Value = powerMeasurementValue;

            // Zero or negative power has no logarithm, so dBm becomes negative infinity.
            if (powerMeasurementValue > 0)
            {
                double powerMeasurementdBmValue = 10 * Math.Log10(powerMeasurementValue * 1000);
                PowerdBmMeasurementValue.Value = powerMeasurementdBmValue;
            }
            else
            {
                PowerdBmMeasurementValue.Value = Double.NegativeInfinity;
            }

            // Dividing by BeamArea/100 matches the irradiance bound built in
            // calculateLocalRangeAndFactor.
            double irradianceMeasurementValue = (powerMeasurementValue / BeamArea) * 100;
            IrradianceMeasurementValue.Value = irradianceMeasurementValue;
        }

        /// <summary>
        /// Sets the upper bounds of all four quantities from a voltage range, saves the
        /// per-quantity range and divisor fields, and returns the range and divisor for the active
        /// type. Example: 0.1 V, responsivity 0.01 V/W and 0 dB give 10 W, a dBm span from 10 to
        /// 40, and (10, 0.01) for Power.
        /// </summary>
        public Tuple<double, double> calculateLocalRangeAndFactor(double voltageRange)
        {
            double rangeForList = 1.0d; //either Voltage, Power (W) or Irradiance (W/cm²)
            VoltageMeasurementValue.UpperBound = voltageRange;

            double upperMaxW = 1.0d;
            double localResp = 1.0d;
            if (PowerMeter.GetType() == typeof(PM16X))
            {
                localResp = currentlySetResponsivity;
            }
            else
            {
                // Attenuation in dB lowers the effective responsivity: 10 dB divides it by 10, so
                // the same voltage range covers ten times the power. PM16X uses the responsivity
                // unchanged.
                localResp = currentlySetResponsivity / Math.Pow(10, (Attenuation.Value / 10));
            }
            upperMaxW = voltageRange / (localResp);
            PowerMeasurementValue.UpperBound = upperMaxW;
            PowerdBmMeasurementValue.UpperBound = 10 * Math.Log10(1000 * PowerMeasurementValue.UpperBound);
            // The dBm scale spans 30 dB below its upper bound.
            PowerdBmMeasurementValue.LowerBound = PowerdBmMeasurementValue.UpperBound - 30;

            //Reset values to set voltage for the appropriate measure value
            rangeForList = voltageRange;

            double factor = 1.0d;
            // maxRange is BeamArea/100: the irradiance bound is the power bound divided by
            // maxRange, and the irradiance divisor is the responsivity times maxRange, so the
            // voltage range divided by that divisor equals the irradiance bound.
            double upperMaxWcm = 1.0d, upperMaxIrradiance = 1.0d, maxRange = BeamArea/100;
            upperMaxWcm = localResp * maxRange;
            upperMaxIrradiance = upperMaxW / maxRange;
            IrradianceMeasurementValue.UpperBound = upperMaxIrradiance;

            //to save the values for the ranges buttons
            powerRangeLocal = upperMaxW;
            factorPowerRange = localResp;

            voltageRangeLocal = rangeForList;
            // The voltage divisor is always 1, so voltage ranges keep their device values.
            factorVoltageRange = factor;

            irradianceRangeLocal = upperMaxIrradiance;
            factorIrradianceRange = upperMaxWcm;

            // For "Voltage" or an empty type, the voltage range and a divisor of 1 are returned.
            if (!string.IsNullOrEmpty(measurementType))
            {
                if (measurementType.Equals("Power"))
                {
                    rangeForList = upperMaxW;
                    factor = localResp;
                }
                else if (measurementType.Equals("PowerdBm"))
                {
                    // For dBm the range is converted, but the divisor stays the power divisor,
                    // because the range setup divides volts by it first and converts to dBm
                    // afterwards.
                    rangeForList = 10 * Math.Log10(1000 * upperMaxW);
                    factor = localResp;
                }
                else if (measurementType.Equals("Irradiance"))
                {
                    rangeForList = upperMaxIrradiance;
                    factor = upperMaxWcm;

                }
            }

            return new Tuple<double, double>(rangeForList, factor);
        }

        /// <summary>
        /// Appends one entry per voltage range and never clears MeasurementValueRangesForCompute,
        /// so it expects an empty list, as updateMeasurementRanges ensures. It relies on
        /// factorPowerRange and factorIrradianceRange from an earlier calculateLocalRangeAndFactor
        /// call. Each entry holds the range divided by factor, in dBm when that is the unit,
        /// rounded to 9 decimals.
        /// </summary>
        public virtual void setUpRangesForPM400_PM101_PM102(bool autoRangeActive, double localRange, double factor)
        {
            //Setup for PM101 or PM102, which does not provide the set of voltages or an analog meter like PM400
            ushort numPossVoltageRanges = 9;
            // Nine fixed ranges, smallest first, used when the driver path below does not apply.
            double[] localVoltageRanges = { 0.0020123, 0.0040123, 0.010123, 0.020123, 0.040123, 0.10123, 0.20123, 0.40123, 1.0123 };

            if ((PowerMeter is PMAnalog || (PowerMeter is PM400 && CalibrationData != null)) && device?.IsUsingTLPMDriver() == true)
            {
                PowerRanges.Clear();
                VoltageRanges.Clear();
                IrradianceRanges.Clear();
                localVoltageRanges = new double[30];
                // Up to 30 ranges are read; numPossVoltageRanges is replaced by the count the
                // device reports.
                device.getVoltageRanges(localVoltageRanges, out numPossVoltageRanges, ChannelIndex);

                for (int i = numPossVoltageRanges-1; i >= 0; i--) //reverse order => smallest range first
                {
                    double localVoltageRange = localVoltageRanges[i];
                    double localVoltageRangeForList = MathRanges.ComputeDoubleRange(localVoltageRange);

                    VoltageRanges.Add(new Tuple<double, double>(localVoltageRangeForList, localVoltageRange));


                    // Power Ranges
                    double localPowerRange = localVoltageRange/factorPowerRange;
                    double localPowerRangeForList = MathRanges.ComputeDoubleRange(localPowerRange);

                    PowerRanges.Add(new Tuple<double, double>(localPowerRangeForList, localPowerRange));

                    // Irradiance ranges

                    double localIrradianceRange = localVoltageRange / factorIrradianceRange;
                    double localIrradianceRangeForList = MathRanges.ComputeDoubleRange(localIrradianceRange);

                    IrradianceRanges.Add(new Tuple<double, double>(localIrradianceRangeForList, localIrradianceRange));


                    // Example: 0.010123 V with a power divisor of 0.01 gives 1.0123 W, or about
                    // 30.05 dBm when the unit is dBm.
                    double localRangeForList = localVoltageRanges[i] / factor;
                    if (MeasurementUnit.Equals("dBm"))
                    {
                        localRangeForList = 10 * Math.Log10(1000 * localRangeForList);
                    }

                    string localRangeKey = MathRanges.ComputeDoubleRangeToString(localRangeForList, MeasurementUnit);

                    MeasurementValueRangesForCompute.Add(new KeyDouble() { Key = localRangeKey, Value = Math.Round(localRangeForList, 9) });
                }

                // The active range is matched by its value rounded the same way as the stored
                // entries.
                realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(localRange, 9));

                if (PowerMeter.Selected)
                {
                    Common.FireAsyncActionOnUI(() =>
                    {
                        AutoRange = autoRangeActive;
                        MeasurementValueRanges.Clear();
                        foreach (KeyDouble keydouble in MeasurementValueRangesForCompute)
                        {
                            MeasurementValueRanges.Add(keydouble);
                        }

                        MeasurementValueRange = realMeasurementValueRange;
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                else
                {
                    autoRange = autoRangeActive;
                }

                // The fixed table below is skipped on this path.
                return;
            }



            for (int i = 0; i < numPossVoltageRanges; i++)
            {
                double localRangeForList = localVoltageRanges[i] / factor;
                if (MeasurementUnit.Equals("dBm"))
                {
                    localRangeForList = 10 * Math.Log10(1000 * localRangeForList);
                }

                string localRangeKey = MathRanges.ComputeDoubleRangeToString(localRangeForList, MeasurementUnit);

                MeasurementValueRangesForCompute.Add(new KeyDouble() { Key = localRangeKey, Value = Math.Round(localRangeForList, 9) });
            }

            realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(localRange, 9));

            if (PowerMeter.Selected)
            {
                Common.FireAsyncActionOnUI(() =>
                {
                    AutoRange = autoRangeActive;
                    MeasurementValueRanges.Clear();
                    foreach (KeyDouble keydouble in MeasurementValueRangesForCompute)
                    {
                        MeasurementValueRanges.Add(keydouble);
                    }

                    MeasurementValueRange = realMeasurementValueRange;
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                autoRange = autoRangeActive;
            }
        }

        /// <summary>
        /// Finds the ranges by setting candidate voltages and reading back what the device took.
        /// Afterwards autorange is switched back on if it was on before, otherwise the manual range
        /// read before probing is set again.
        /// </summary>
        public void SetupRangesForPM16X(bool autoRangeActive, double localRange, double factor, double minRange, double maxRange)
        {
            List<double> voltageRanges = new List<double>();

            // The current auto-range flag and manual range are saved first, because the probing
            // changes the device's range.
            device.getVoltageAutorange(out bool vRangeAuto, ChannelIndex);
            device.getVoltageRange(0, out double manualVoltageRange, ChannelIndex);
            voltageRanges.Add(minRange);
            int numberOfRangeValues = 10;
            // Candidates grow by a factor of 4 from minRange for ten steps; with minRange 0.001
            // they are 0.004, 0.016, 0.064, 0.256, 1.024 and so on.
            int rangeFactor = 4;

            double recalced = double.NaN;

            double scanVoltageRange = minRange;
            for (int i = 0; i < numberOfRangeValues; i++)
            {
                scanVoltageRange = scanVoltageRange * rangeFactor;
                try
                {
                    // A rejected setting is ignored; the readback below still records whatever
                    // range the device now holds.
                    device.setVoltageRange(scanVoltageRange, ChannelIndex);
                }
                catch
                {
                }

                device.getVoltageRange(0, out double voltageRange, ChannelIndex);

                // Only readbacks strictly between the limits are kept, and a value within 0.00001
                // of the last kept one is skipped, so repeated snapping to one range adds it once.
                if(voltageRange > minRange && voltageRange < maxRange)
                {
                    if (double.IsNaN(recalced) || Math.Abs(voltageRange - recalced) > 0.00001)
                    {
                        voltageRanges.Add(voltageRange);

                        recalced = voltageRange;
                    }
                }

                if (recalced >= maxRange)
                {
                    break;
                }
            }

            // The limits themselves start and end the list, so it holds at least two entries.
            voltageRanges.Add(maxRange);

            //reset autorange mode, or the manual range
            if (vRangeAuto)
            {
                device.setVoltageAutoRange(vRangeAuto, ChannelIndex);
            }
            else
            {
                device.setVoltageRange(manualVoltageRange, ChannelIndex);
            }

            //done trying the right values, now set them to the list

            for (int i = 0; i < voltageRanges.Count; i++)
            {
                //safety check
                if (voltageRanges[i] <= maxRange)
                {
                    // Converted as in setUpRangesForPM400_PM101_PM102: divided by factor, turned
                    // into dBm when that is the unit, and rounded to 9 decimals.
                    double localRangeForList = voltageRanges[i] / factor;
                    if (MeasurementUnit.Equals("dBm"))
                    {
                        localRangeForList = 10 * Math.Log10(1000 * localRangeForList);
                    }

                    string localRangeKey = MathRanges.ComputeDoubleRangeToString(localRangeForList, MeasurementUnit);

                    MeasurementValueRangesForCompute.Add(new KeyDouble() { Key = localRangeKey, Value = Math.Round(localRangeForList, 9) });
                }
            }
            
            realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(localRange, 9));

            if (PowerMeter.Selected)
            {
                Common.FireActionOnUI(() =>
                {
                    AutoRange = autoRangeActive;
                    MeasurementValueRanges.Clear();
                    foreach (KeyDouble keydouble in MeasurementValueRangesForCompute)
                    {
                        MeasurementValueRanges.Add(keydouble);
                    }

                    MeasurementValueRange = realMeasurementValueRange;
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                autoRange = autoRangeActive;
            }
        }

        /// <summary>
        /// The base call always runs with true. If the caller only wants change detection and the
        /// base already found one, the responsivity is not read; otherwise the thermopile
        /// responsivity is read and coerced, and a differing value replaces
        /// currentlySetResponsivity and counts as a change.
        /// </summary>
        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool rangeChanged = base.updateWavelengthOrResponsivity(true);

            if (!sendSettingsToGUI && rangeChanged)
            {
                return rangeChanged;
            }

            if (PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }

            double value = 0;
            // Without a device, the value stays 0.
            device?.getThermopileResponsivity(0, out value, ChannelIndex);
            value = CoerceFloat(value);

            if (currentlySetResponsivity == value)
            {
                return rangeChanged;
            }

            rangeChanged = true;
            currentlySetResponsivity = value;

            return rangeChanged;
        }

        /// <summary>
        /// Queued on the meter's action queue instead of being run directly; after switching, it
        /// waits 500 ms and then reads all settings back through updateSettings(true).
        /// </summary>
        public override void SetAutoRange(bool auto)
        {
            PowerMeter.actionQueue.Enqueue(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set voltage auto range to " + auto.ToString());

                device?.setVoltageAutoRange(auto, ChannelIndex);

                Thread.Sleep(500);
                updateSettings(true);
            });
        }


        /// <summary>
        /// With no range list it runs the full updateMeasurementRanges. Otherwise it reads the
        /// active range and, only when that differs from voltageRangeLocal, recomputes the bounds
        /// and labels and reselects a list entry without rebuilding the list. Example: auto-range
        /// moving from 0.1 V to 1 V triggers one recomputation; later cycles at 1 V do nothing.
        /// </summary>
        public virtual void UpdateConfiguredRangeValue()
        {
            if (PowerMeter is PM5020 && PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(30);
            }

            if (MeasurementValueRangesForCompute.Count == 0)
            {
                updateMeasurementRanges(true);
            }
            else {
                double range = 0;
                device?.getVoltageRange(0, out range, ChannelIndex); // volt

                if (range != voltageRangeLocal) {
                    Tuple<double, double> rf = calculateLocalRangeAndFactor(range);
                    double rangeForList = rf.Item1;

                    double volt = 0d;
                    device.getVoltageRange(1, out volt, ChannelIndex);

                    // Here the lower bound is one hundredth of the index-1 value, negated, for
                    // every meter type.
                    VoltageMeasurementValue.LowerBound = volt / 100d * -1d;

                    if (((PowerMeter is PMAnalog) || (PowerMeter is PM400 && CalibrationData != null)) && device.IsUsingTLPMDriver()) //Analog Power Meter and PM400 powermeter with connected head do not calculate these values here
                    {
                        VoltageRange = MathRanges.FindRespectiveListElement(VoltageRanges, VoltageMeasurementValue.UpperBound).Item1;
                        PowerRange = MathRanges.FindRespectiveListElement(PowerRanges, PowerMeasurementValue.UpperBound).Item1;
                        IrradianceRange = MathRanges.FindRespectiveListElement(IrradianceRanges, IrradianceMeasurementValue.UpperBound).Item1;
                    }
                    else
                    {
                        // Same computation as in updateMeasurementRanges, with the step divisor
                        // written as the literal 4.
                        VoltageRange = MathRanges.ComputeRange(volt, factorVoltageRange, 4, voltageRangeLocal);
                        PowerRange = MathRanges.ComputeRange(volt, factorPowerRange, 4, powerRangeLocal);
                        IrradianceRange = MathRanges.ComputeRange(volt, factorIrradianceRange, 4, irradianceRangeLocal);
                    }

                    realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(rangeForList, 9));

                    if (PowerMeter.Selected)
                    {
                        Common.FireActionOnUI(() =>
                        {
                            MeasurementValueRange = realMeasurementValueRange;
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the channel's sensor information and throws when the reported type is 0, which
        /// ends the caller's measurement cycle before any value is read.
        /// </summary>
        protected virtual void ProofSensorConnection()
        {
            if (PowerMeter is PM5020 && PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }

            StringBuilder name = new StringBuilder(256);
            StringBuilder pSerialNumber = new StringBuilder(256);
            StringBuilder pCalibrationMsg = new StringBuilder(256);
            short pType = 0;
            short pSubType = 0;
            short pFlags = 0;

            device.getSensorInfo(name, pSerialNumber, pCalibrationMsg, out pType, out pSubType, out pFlags, ChannelIndex);

            if (pType == 0)
            {
                throw new Exception("No sensor connected.");
            }
        }
    }
}
