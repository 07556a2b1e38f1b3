using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using Thorlabs.TLPMX_32.Interop;
using Thorlabs.PMGUI.BaseDevice;
using Prism.Logging;
using System.Windows.Threading;
using System.Windows;
using System.Management;

namespace Powermeter
{
    /// <summary>
    /// Sensor subtype whose primary reading is a voltage. Energy, fluence and average power are
    /// derived from that voltage, and each has a live property for the measurement view and a Log
    /// copy for logging.
    /// </summary>
    public class Pyro : Sensor
    {
        // used for RestartMeasurement()
        protected const int millisecondstoWait = 500;

        #region values_from_sensor
        /// <summary>
        /// Binding repeats the property's own name, and Range names the property of this class that
        /// holds the matching range. This live copy is written on every computed average.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Energy", Binding = "EnergyMeasurementValue", Unit = "J",
            Range = "EnergyRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Pyro),
            UseForMonitoring = false)]
        public LimitedDoubleData EnergyMeasurementValue { get; set; }

        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Fluence", Binding = "FluenceMeasurementValue", Unit = "J/cm²",
            Range = "FluenceRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Pyro),
            UseForMonitoring = false)]
        public LimitedDoubleData FluenceMeasurementValue { get; set; }

        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Voltage", Binding = "VoltageMeasurementValue", Unit = "V",
            Range = "VoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Pyro),
            UseForMonitoring = false)]
        public LimitedDoubleData VoltageMeasurementValue { get; set; }

        /// <summary>
        /// Unlike energy, fluence and voltage, average power has no Range entry, although
        /// updateMeasurementRanges still gives it the energy upper bound.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "AveragePower", Binding = "AveragePowerMeasurementValue", Unit = "W",
            PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Pyro),
            UseForMonitoring = false)]
        public LimitedDoubleData AveragePowerMeasurementValue { get; set; }

        /// <summary>
        /// Saturation is declared against Sensor rather than Pyro. UpdateMeasurementValues copies
        /// it into LogSaturation.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Saturation", Binding = "Saturation", Unit = "%",
            Range = "SaturationRange", PropertyType = typeof(double), ClassType = typeof(Sensor),
            UseForMonitoring = false)]
        public override double Saturation { get; set; }

        /// <summary>
        /// Log copy of the energy value. It is written only inside the logging block of
        /// UpdateMeasurementValues, so it can lag the live value until a non-NaN reading arrives or
        /// the logging interval passes.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Energy", Binding = "LogEnergyMeasurementValue", Unit = "J",
            Range = "EnergyRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Pyro),
            UseForMeasurementView = false)]
        public LimitedDoubleData LogEnergyMeasurementValue { get; set; }

        /// <summary>
        /// Log copy of fluence, refreshed in the same block and under the same condition as
        /// LogEnergyMeasurementValue.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Fluence", Binding = "LogFluenceMeasurementValue", Unit = "J/cm²",
            Range = "FluenceRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Pyro),
            UseForMeasurementView = false)]
        public LimitedDoubleData LogFluenceMeasurementValue { get; set; }

        /// <summary>
        /// Log copy of voltage; its UpperBound is set together with the live voltage bound in
        /// updateMeasurementRanges.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Voltage", Binding = "LogVoltageMeasurementValue", Unit = "V",
            Range = "VoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Pyro),
            UseForMeasurementView = false)]
        public LimitedDoubleData LogVoltageMeasurementValue { get; set; }

        /// <summary>
        /// Log copy of average power, which shares the energy upper bound.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "AveragePower", Binding = "LogAveragePowerMeasurementValue", Unit = "W",
            PropertyType = typeof(LimitedDoubleData), ClassType = typeof(Pyro),
            UseForMeasurementView = false)]
        public LimitedDoubleData LogAveragePowerMeasurementValue { get; set; }

        /// <summary>
        /// Plain double copied from Saturation at each logging update.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Saturation", Binding = "LogSaturation", Unit = "%",
            Range = "SaturationRange", PropertyType = typeof(double), ClassType = typeof(Pyro),
            UseForMeasurementView = false)]
        public double LogSaturation { get; set; }
        #endregion

        #region Set_Values_by_Equipment


        /// <summary>
        /// The settings UI calls the method named by MethodToCall, SetTriggerLevel, which clamps
        /// the level and writes it to the device.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Settings(Binding = "TriggerLevel", ControlType = "NumericInput",
            MethodToCall = "SetTriggerLevel", Name = "TriggerLevel", Node = "Device", Mask = "nnn",
            Index = 1)]
        public override LimitedDouble TriggerLevel
        {
            get { return this.triggerLevel; }
            set
            {
                // Assigning the same instance does nothing. Any other value has its Value,
                // LowerBound and UpperBound copied into the existing triggerLevel object, so the
                // getter keeps returning one object for the life of the sensor.
                if (ReferenceEquals(this.triggerLevel, value))
                {
                    return;
                }
                else
                { // update properties if needed
                    this.triggerLevel.Value = value.Value;
                    this.triggerLevel.LowerBound = value.LowerBound;
                    this.triggerLevel.UpperBound = value.UpperBound;
                }
            }
        }

        // range of the energy
        public double EnergyRange { get; set; }

        /// <summary>
        /// Each tuple holds the rounded display value first and the raw range second. The list is
        /// filled only in the driver branch of the first updateMeasurementRanges call, and the
        /// final lookup reads Item1.
        /// </summary>
        public List<Tuple<double, double>> EnergyRanges { get; set; }

        // range of the voltage
        public double VoltageRange { get; set; }

        /// <summary>
        /// Voltage counterpart of EnergyRanges, holding the device's discrete voltage ranges as
        /// rounded and raw pairs.
        /// </summary>
        public List<Tuple<double, double>> VoltageRanges { get; set; }

        // range of the fluence
        public double FluenceRange { get; set; }

        /// <summary>
        /// Fluence counterpart of EnergyRanges: each voltage range divided by factorFluenceRange.
        /// </summary>
        public List<Tuple<double, double>> FluenceRanges { get; set; }

        /// <summary>
        /// Set from device.measFreq in UpdateMeasurementValues, at most once per
        /// millisecondstoWaitForFrequency and only in a poll where data arrived.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Frequency", Binding = "MeasFrequency", Unit = "Hz",
            Range = "FrequencyRange", PropertyType = typeof(double), ClassType = typeof(Sensor),
            UseForMonitoring = false)]
        public double MeasFrequency { get; set; }

        // Frequency range of the device.
        public double FrequencyRange { get; set; } = 999;
        #endregion

        /// <summary>
        /// When true, updateMeasurementRanges reads the device's energy autorange flag. The UI
        /// delegates then pass that flag to PyroPM103.AutoRange.
        /// </summary>
        public bool SupportsAutoRange { get; set; }

        // holds the time since a sample was received from a sensor
        protected Stopwatch timeSinceLastSample = new Stopwatch();

        // holds the time since values for measurement were updated
        protected Stopwatch watchLoggingUpdate = new Stopwatch();
        // wait time between two frequency requests
        protected int millisecondstoWaitForFrequency = 1000;
        // holds the time since the last frequency request
        protected Stopwatch watchFrequencyUpdate = new Stopwatch();

        #region Average_Power
        // holds the last 4 energy values
        public List<Tuple<DateTime, double>> EnergyValuesForAveragePower = new List<Tuple<DateTime, double>>();

        #endregion
        /// <summary>
        /// Backing object for TriggerLevel, created once with bounds 0 to 100 and value 1. The
        /// TriggerLevel setter only changes its fields.
        /// </summary>
        private LimitedDouble triggerLevel = new LimitedDouble() { LowerBound = 0, Value = 1, UpperBound = 100 };

        #region Measurement_Ranges
        /// <summary>
        /// Averaging buffer holding at most Averaging.Value of the latest raw readings. The oldest
        /// entry is removed first.
        /// </summary>
        List<double> averagingMeasurementValueHelperList = null;

        /// <summary>
        /// Leading digit of the last averaging progress message. It is reset to 0 when the buffer
        /// is empty, and a new status-bar message appears only when the digit changes.
        /// </summary>
        int startAverageFeedback = 0;

        /// <summary>
        /// Step divisor passed to every MathRanges.ComputeRange call in updateMeasurementRanges.
        /// </summary>
        const int voltageRangeStepDiv = 4;

        // factor used to compute range 
        double factorEnergyRange = 0;
        /// <summary>
        /// Set from measurementFactor before the measurement-type switch changes it, so the voltage
        /// divisor is 1.
        /// </summary>
        double factorVoltageRange = 0;
        /// <summary>
        /// Holds afd times the beam area in cm². Dividing a voltage by it gives fluence in J/cm².
        /// </summary>
        double factorFluenceRange = 0;

        // range locals
        double energyRangeLocal = 0;
        /// <summary>
        /// Cached voltage upper bound, read by the final ComputeRange call for VoltageRange.
        /// </summary>
        double voltageRangeLocal = 0;
        /// <summary>
        /// Cached fluence upper bound, read by the final ComputeRange call for FluenceRange.
        /// </summary>
        double fluenceRangeLocal = 0;

        #endregion
        /// <summary>
        /// Becomes true after the first accepted NaN on a PM200 and is never cleared in this class.
        /// SetMeasurementValueRange is therefore applied only once for that device type.
        /// </summary>
        protected bool pm200FirstNaNValue = false;

        #region Construction_and_Destruction
        /// <summary>
        /// All value holders start at 0 with bounds 0 to 100 until updateMeasurementRanges replaces
        /// the upper bounds. The sensor starts in Energy mode with unit J.
        /// </summary>
        public Pyro(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
            : base(powerMeter, device, chIndex, logger)
        {
            VoltageMeasurementValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };
            EnergyMeasurementValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };
            FluenceMeasurementValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };
            AveragePowerMeasurementValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };

            LogVoltageMeasurementValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };
            LogEnergyMeasurementValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };
            LogFluenceMeasurementValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };
            LogAveragePowerMeasurementValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };

            // Averaging buffer starts empty, so the first HandleAveragingFeedback call reports
            // AveragingInitialized when averaging is above 1.
            this.averagingMeasurementValueHelperList = new List<double>();

            this.EnergyRanges = new List<Tuple<double, double>>();
            this.VoltageRanges = new List<Tuple<double, double>>();
            this.FluenceRanges = new List<Tuple<double, double>>();

            // GetActualValue and determineNewMeasurementValues compare against these exact
            // strings. Any other value falls back to voltage behaviour.
            this.measurementType = "Energy";
            this.measurementUnit = "J";
            this.MeasurementTypes.Add("Energy");
            this.MeasurementTypes.Add("Voltage");
            this.MeasurementTypes.Add("Fluence");

            // Both stopwatches run from construction, so the first logging and frequency checks
            // measure time since the sensor was created.
            this.watchLoggingUpdate.Start();
            this.watchFrequencyUpdate.Start();


            // we need this definitions for analog type BNC
            if (powerMeter is PMAnalog)
            {
                // For PMAnalog devices the inherited responsivity lists are replaced with values
                // in V/J.
                this.AnalogResponsivities.Clear();
                this.AnalogResponsivityUnits.Clear();

                // Each entry pairs the text shown to the user with its value in V/J; for example
                // "1.0 mV/J" is 1E-3.
                this.AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/J", 1E-3));
                this.AnalogResponsivities.Add(new BindKeyDouble("1.0 V/J", 1E0));
                this.AnalogResponsivities.Add(new BindKeyDouble("1.0 KV/J", 1E3));

                // we are doing first the devision - so order is V/J
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("µV/J", 1E-6));
                // Each factor gives the unit in V/J: mV/J is 1E-3 and KV/J is 1E3. The list runs
                // from µV/J up to GV/J.
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/J", 1E-3));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("V/J", 1E0));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("KV/J", 1E3));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("MV/J", 1E6));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("GV/J", 1E9));
            }

            // Starting here makes the 5-second missing-pulse warning count from construction.
            timeSinceLastSample.Start(); // Start counting time

            // Serial devices query the frequency every 5000 ms instead of every 1000 ms, so they
            // make fewer extra requests on the line.
            if (this.PowerMeter.IsSerialDevice)
            {
                this.millisecondstoWaitForFrequency = 5000;
            }
            else
            {
                this.millisecondstoWaitForFrequency = 1000;
            }
        }

        #endregion

        #region Measurement_Ranges

        // Called whenever a new setting with an impact on the measurement ranges arrives. 
        // During the first call we just calculate the measurement ranges. 
        // During every call we do two things
        // 1: calculating the new measurement ranges and 
        // 2: updateing the realMeasurementValueRange
        // if sendSettingsToGUI set to true we do > 1
        // the idea behind 2 is, that we need the new now computed range to define the currentSelectedRange in ApplicationValues and send it to the GUI.
        // For the processing of the new settings we need the range as a double 
        public override bool updateMeasurementRanges(bool sendSettingsToGUI = true)
        {
            // Value returned to the caller. It becomes true when the device's maximum voltage
            // range no longer matches the cached voltage upper bound, or when the autorange check
            // below is met.
            bool mustForceSendSettings = false;

            double newUpperBoundValue2 = 0;
            bool voltageAutoRange = false;
            // Reads the maximum voltage range for this channel before any bound is overwritten, so
            // the comparison below still sees the old bound.
            device.getVoltageRange((short)TLPMX_RANGE_TYPES.TLPMX_RANGE_MAXIMUM, out newUpperBoundValue2, this.ChannelIndex);

            #region Needed_for_all_computations
            if (this.SupportsAutoRange)
            {
                bool on;
                // The autorange state read here is captured in voltageAutoRange, which each UI
                // delegate below assigns to PyroPM103.AutoRange.
                device.getEnergyAutorange(out on, this.ChannelIndex);
                voltageAutoRange = on;
                if (!(this is PyroPM103) || (this as PyroPM103).AutoRange != voltageAutoRange || this.VoltageMeasurementValue.UpperBound != newUpperBoundValue2
                    || !(this is PyroPM5020) || (this as PyroPM5020).AutoRange != voltageAutoRange || this.VoltageMeasurementValue.UpperBound != newUpperBoundValue2)
                {
                    mustForceSendSettings = true;
                }
            }
            else
            {
                // Without autorange support, only a change of the maximum voltage range forces
                // settings to be sent.
                if (this.VoltageMeasurementValue.UpperBound != newUpperBoundValue2)
                {
                    mustForceSendSettings = true;
                }
            }

            // With sendSettingsToGUI false the method only detects changes: no bound, range list,
            // cached factor or UI value is touched.
            if (!sendSettingsToGUI)
            {
                return mustForceSendSettings;
            }

            double newLowerBoundValue2 = 0;
            // The minimum voltage range is used only as the lower-bound input of the
            // MathRanges.ComputeRange calls.
            device.getVoltageRange((short)TLPMX_RANGE_TYPES.TLPMX_RANGE_MINIMUM, out newLowerBoundValue2, this.ChannelIndex);

            double measurementFactor = 1;
            // The voltage bound is the raw device maximum, and the live and log copies receive the
            // same bound.
            this.VoltageMeasurementValue.UpperBound = newUpperBoundValue2;
            this.LogVoltageMeasurementValue.UpperBound = newUpperBoundValue2;

            // we need the attenuation factor for the calculation of the energy range
            // example: responsivity 1 A/W, voltage + 1 V, attenuation 20 dB (0.1)	 
            // energyRange = 1 / 1 / 0.1 = 10 J or voltage
            double rangeMeasuredValue = 1;
            double afd = 1;
            // afd is responsivity divided by 10^(attenuation/10). Example: responsivity 2 V/J and
            // attenuation 10 dB give 2 / 10 = 0.2, so a 1 V maximum becomes an energy bound of 1 /
            // 0.2 = 5 J.
            afd = this.currentlySetResponsivity / Math.Pow(10, this.Attenuation.Value / 10);
            rangeMeasuredValue = newUpperBoundValue2 / afd;
            this.EnergyMeasurementValue.UpperBound = rangeMeasuredValue;
            this.LogEnergyMeasurementValue.UpperBound = rangeMeasuredValue;
            // Average power is given the energy bound numerically, so its bound in W matches the
            // energy bound in J.
            this.AveragePowerMeasurementValue.UpperBound = rangeMeasuredValue;
            this.LogAveragePowerMeasurementValue.UpperBound = rangeMeasuredValue;

            // we need these values for the fluence also
            double absorptionFactor = 1;
            double fluenceRangeDouble = 1;

            // calculation values for the fluence
            // example: related area 1.000 cm², absorption factor 1.
            double beamAreaInCM2 = BeamArea / 100;
            // Dividing BeamArea by 100 treats it as mm². Example: BeamArea 50 gives 0.5 cm², so
            // absorptionFactor is 0.2 × 0.5 = 0.1 and a 5 J energy bound becomes a 10 J/cm²
            // fluence bound, the same as 1 V / 0.1.
            absorptionFactor = afd * beamAreaInCM2;
            fluenceRangeDouble = rangeMeasuredValue / beamAreaInCM2;
            this.FluenceMeasurementValue.UpperBound = fluenceRangeDouble;
            this.LogFluenceMeasurementValue.UpperBound = fluenceRangeDouble;
            #endregion

            #region For ranges
            // we need this value to calculate the ranges in the Timestep below 
            double rangeOfTheMeasurement = newUpperBoundValue2;

            // These six fields keep the bounds and divisors for the driver range lists and for the
            // ComputeRange calls at the end of the method. factorVoltageRange receives 1 because
            // measurementFactor has not been changed yet.
            this.energyRangeLocal = rangeMeasuredValue;
            this.factorEnergyRange = afd;
            this.voltageRangeLocal = rangeOfTheMeasurement;
            this.factorVoltageRange = measurementFactor;
            this.fluenceRangeLocal = fluenceRangeDouble;
            this.factorFluenceRange = absorptionFactor;

            // Picks the range and divisor of the active measurement type. For Voltage, or an empty
            // type, the raw voltage range and divisor 1 remain.
            if (!(string.IsNullOrEmpty(this.measurementType)))
            {
                if (this.measurementType.Equals("Energy"))
                { // Energy
                    rangeOfTheMeasurement = rangeMeasuredValue;
                    measurementFactor = afd;
                }
                else if (this.measurementType.Equals("Fluence"))
                { // Fluence
                    rangeOfTheMeasurement = fluenceRangeDouble;
                    measurementFactor = absorptionFactor;
                }
            }

            // We dont have any measurement value ranges define until now. This means it's the start and we need to computerangeLocals
            // once we have a value in the list, we will not need this calculation anymore
            if (MeasurementValueRangesForCompute.Count == 0)
            {
                #region Check_if_Driver_is_used
                // Only for PM103, PM5020 and PM400 with calibration data
                if (this.PowerMeter is PM103 || this.PowerMeter is PM5020 || this.PowerMeter is PM400 && this.CalibrationData != null)
                {
                    // When the driver is in use, the range lists come from the device's discrete
                    // voltage ranges instead of being generated by ComputeRange.
                    if (device.IsUsingTLPMDriver())
                    {
                        this.EnergyRanges.Clear();
                        this.VoltageRanges.Clear();
                        this.FluenceRanges.Clear();
                        // The driver fills up to the 20 slots of this array and reports how many
                        // it used in rangesCount.
                        double[] ranges = new double[20];
                        // get the voltage ranges
                        ushort rangesCount;
                        device.getVoltageRanges(ranges, out rangesCount, this.ChannelIndex);
                        // The loop walks from the last filled slot to the first, so every list is
                        // built in reverse of the driver's order.
                        for (int rangeIndex = rangesCount - 1; rangeIndex >= 0; rangeIndex--)
                        {
                            double voltageRangeValue = ranges[rangeIndex];
                            // Each tuple keeps the rounded value for display first and the exact
                            // driver value second.
                            double voltageRangeRounded = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeDoubleRange(voltageRangeValue);
                            this.VoltageRanges.Add(new Tuple<double, double>(voltageRangeRounded, voltageRangeValue));

                            // Energy range is the voltage range divided by afd, and fluence range
                            // is the voltage range divided by afd times the area in cm².
                            double energyRangeValue = voltageRangeValue / this.factorEnergyRange;
                            double energyRangeRounded = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeDoubleRange(energyRangeValue);
                            this.EnergyRanges.Add(new Tuple<double, double>(energyRangeRounded, energyRangeValue));

                            double fluenceRangeValue = voltageRangeValue / this.factorFluenceRange;
                            double fluenceRangeRounded = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeDoubleRange(fluenceRangeValue);
                            this.FluenceRanges.Add(new Tuple<double, double>(fluenceRangeRounded, fluenceRangeValue));

                            // This entry is for the active measurement type. Its value is rounded
                            // to 9 decimals so that the lookup on the next line matches
                            // rangeOfTheMeasurement, which is rounded the same way.
                            double measurementRangeValue = ranges[rangeIndex] / measurementFactor;
                            string measurementRangeText = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeDoubleRangeToString(measurementRangeValue, this.MeasurementUnit);
                            this.MeasurementValueRangesForCompute.Add(new KeyDouble { Key = measurementRangeText, Value = Math.Round(measurementRangeValue, 9) });
                        }
                        // Selects the compute-list element that corresponds to the current range
                        // of the active measurement type.
                        this.realMeasurementValueRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.MeasurementValueRangesForCompute, Math.Round(rangeOfTheMeasurement, 9));

                        // GUI update is done just once for the only one complete selected PM Device - done 
                        // In this case the intern processing is also activated - done
                        if (PowerMeter.Selected)
                        {
                            // The UI update is posted asynchronously, so MeasurementValueRanges
                            // and MeasurementValueRange can lag realMeasurementValueRange for a
                            // moment. The delegate captures voltageAutoRange from this call.
                            Thorlabs.PMGUI.BaseDevice.Common.FireAsyncActionOnUI(delegate
                            {
                                // PM103 has a plausibilty check, before applying AutoRange.
                                if (this is PyroPM103)
                                {
                                    (this as PyroPM103).AutoRange = voltageAutoRange;
                                }
                                // MeasurementValueRanges is the UI-bound copy, rebuilt from
                                // MeasurementValueRangesForCompute on the UI thread before the
                                // selection is set, so the selected element is already in the
                                // list.
                                this.MeasurementValueRanges.Clear();
                                foreach (KeyDouble keyDouble in this.MeasurementValueRangesForCompute)
                                {
                                    this.MeasurementValueRanges.Add(keyDouble);
                                }
                                this.MeasurementValueRange = this.realMeasurementValueRange;
                            }, DispatcherPriority.Normal);
                        }
                    }
                    else
                    {
                        #region Use_our_calculations_PM103_PM5020
                        // The compute list is passed into ComputeRange, the UI delegate below
                        // copies that list, and the returned element becomes the current
                        // selection.
                        this.realMeasurementValueRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(newLowerBoundValue2, measurementFactor, voltageRangeStepDiv,
                           rangeOfTheMeasurement, this.MeasurementValueRangesForCompute, this.MeasurementUnit, 0);

                        if (this.PowerMeter.Selected)
                        {
                            Thorlabs.PMGUI.BaseDevice.Common.FireAsyncActionOnUI(delegate
                            {
                                // PM103 has a plausibilty check, before applying AutoRange.
                                if (this is PyroPM103)
                                {
                                    (this as PyroPM103).AutoRange = voltageAutoRange;
                                }
                                this.MeasurementValueRanges.Clear();
                                foreach (KeyDouble keyDouble in this.MeasurementValueRangesForCompute)
                                {
                                    this.MeasurementValueRanges.Add(keyDouble);
                                }
                                this.MeasurementValueRange = this.realMeasurementValueRange;
                            }, DispatcherPriority.Normal);
                        }
                        #endregion
                    }
                }
                #endregion

                #region OTHER_Device_BNC_PM16_PM400
                else
                {
                    // Device types outside the driver check always generate their ranges with
                    // ComputeRange, in the same way as the non-driver branch above.
                    this.realMeasurementValueRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(newLowerBoundValue2, measurementFactor, voltageRangeStepDiv,
                        rangeOfTheMeasurement, this.MeasurementValueRangesForCompute, this.MeasurementUnit, 0);

                    // GUI update is done just once - done
                    // In this case the intern processing is also activated - done
                    if (this.PowerMeter.Selected)
                    {
                        Thorlabs.PMGUI.BaseDevice.Common.FireAsyncActionOnUI(delegate
                        {
                            // PM103 has a plausibilty check, before applying AutoRange.
                            if (this is PyroPM103)
                            {
                                (this as PyroPM103).AutoRange = voltageAutoRange;
                            }
                            this.MeasurementValueRanges.Clear();
                            foreach (KeyDouble keyDouble in this.MeasurementValueRangesForCompute)
                            {
                                this.MeasurementValueRanges.Add(keyDouble);
                            }
                            this.MeasurementValueRange = this.realMeasurementValueRange;
                        }, DispatcherPriority.Normal);
                    }
                }


                #endregion
            }

            #region Setting_RealMeasurementValueRanges_for_MeasurementValueRangesForCompute

            // == 0 is handled above
            // Try finding the right element in MeasurementValueRanges per rangeOfTheMeasuredValue
            else
            {
                // After the first call the compute list is kept as built, and only the selected
                // element is looked up again from the new range.
                this.realMeasurementValueRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.MeasurementValueRangesForCompute, rangeOfTheMeasurement);

                if (this.PowerMeter.Selected)
                {
                    // Only the selection and the autorange flag are pushed to the UI here, because
                    // the list contents have not changed.
                    Thorlabs.PMGUI.BaseDevice.Common.FireAsyncActionOnUI(delegate
                    {
                        // PM103 has a plausibilty check, before applying AutoRange.
                        if (this is PyroPM103)
                        {
                            (this as PyroPM103).AutoRange = voltageAutoRange;
                        }
                        this.MeasurementValueRange = this.realMeasurementValueRange;
                    }, DispatcherPriority.Normal);
                }
            }
            #endregion

            #endregion

            #region EXTRA_EnergyRanges_VoltageRanges_FluenceRanges_for_PM103_PM5020
            #region Use_Driver_For_Ranges
            // && binds tighter than ||, so the calibration-data requirement applies only to PM400,
            // both here and in the first-call check above.
            if (this.PowerMeter is PM103 || this.PowerMeter is PM5020 || this.PowerMeter is PM400 && this.CalibrationData != null)
            {
                if (device.IsUsingTLPMDriver())
                {
                    // The lists are built only while the compute list is empty, so later calls
                    // look up new upper bounds in first-call lists. Item1 is the rounded display
                    // value.
                    this.VoltageRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.VoltageRanges, this.VoltageMeasurementValue.UpperBound).Item1;
                    this.EnergyRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.EnergyRanges, this.EnergyMeasurementValue.UpperBound).Item1;
                    this.FluenceRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.FluenceRanges, this.FluenceMeasurementValue.UpperBound).Item1;
                }
                else
                {
                    #region use_our_calculations
                    // This overload returns a single range from the lower bound, the cached
                    // divisor, the step divisor and the cached upper bound.
                    this.VoltageRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(newLowerBoundValue2, factorVoltageRange, voltageRangeStepDiv, voltageRangeLocal);

                    this.EnergyRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(newLowerBoundValue2, factorEnergyRange, voltageRangeStepDiv, energyRangeLocal);

                    this.FluenceRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(newLowerBoundValue2, factorFluenceRange, voltageRangeStepDiv, fluenceRangeLocal);
                    #endregion
                }
            }
            else
            {
                #region use_our_calculations
                // Same computation as the non-driver branch above, used for every device type
                // outside the driver check.
                this.VoltageRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(newLowerBoundValue2, factorVoltageRange, voltageRangeStepDiv, voltageRangeLocal);

                this.EnergyRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(newLowerBoundValue2, factorEnergyRange, voltageRangeStepDiv, energyRangeLocal);

                this.FluenceRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(newLowerBoundValue2, factorFluenceRange, voltageRangeStepDiv, fluenceRangeLocal);
                #endregion
            }
            #endregion
            #endregion

            // Reports whether the voltage range or autorange state changed, whichever branch
            // produced the ranges.
            return mustForceSendSettings;
        }

        #endregion

        #region Measurement_Values_Logic

        /// <summary>
        /// One poll step. It runs the base update, builds ranges if none exist, checks for a
        /// sensor, reads status, then fetches and parses a sample. It then applies overflow and NaN
        /// rules, averages and converts the value, updates the log copies, and finally either
        /// measures the frequency or re-arms the device.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            // Single-channel devices get commands without an index, such as "FETC?". Multi-channel
            // devices append the channel number, such as "FETC2?".
            string strChanIndex = "";
            if (this.PowerMeter.Channels > 1)
            {
                strChanIndex = ChannelIndex.ToString();
            }

            // needed here for AveragingInitialized and periodic massage
            // if averagingMeasurementValueHelperList.Count = 0
            base.UpdateMeasurementValues();

            // we can do this here for every powermeter in this version
            if (this.MeasurementValueRangesForCompute.Count == 0)
            {
                // Lazily builds the ranges on the first poll, or whenever the compute list is
                // empty.
                this.updateMeasurementRanges();
            }

            #region Question_and_answer_to_sensor
            // Throws when no sensor is connected, so the exception leaves this method before any
            // data query is sent.
            ProofSensorConnection();

            // proof if RXTX line is busy
            if (this.PowerMeter.IsSerialDevice)
            {
                // A 15 ms pause on serial devices before the status query is sent.
                Thread.Sleep(15);
            }

            // Stays NaN when no data arrives, which leaves the acceptance decision to the NaN
            // timing rule below.
            double newMeasurementValue = double.NaN;
            bool dataHasArrived = false;
            bool triggered = false;

            if (this.PowerMeter is PM5020)
            {
                // PM5020 asks for the fetch status and treats a reply that parses to 1 as data
                // ready. int.Parse throws on any reply that is not an integer.
                device.writeRaw("FETC" + this.ChannelIndex.ToString() + ":STAT?");
                StringBuilder sbstatus = new StringBuilder(252);
                uint cnt2 = 0;
                device.readRaw(sbstatus, (uint)252, out cnt2);
                if (int.Parse(sbstatus.ToString()) == 1) dataHasArrived = true;
            }
            else
            {
                short status = 0;
                // Other devices read the status condition register. With device null the status
                // stays 0, which means no data.
                device?.readRegister((short)TLPMX_MEMORY_TYPES.TLPMX_MEMORY_STATUS_CONDITION_CHANNELx, out status);
                // Bit 9 (value 512) of the status register marks a sample as ready.
                if ((status & 0B0000001000000000 /* 512 */) != 0) dataHasArrived = true;
            }

            if (dataHasArrived)
            {
                // Requests the sample; the reply is read into a buffer of at most 252 characters.
                device.writeRaw("FETC" + strChanIndex + "?");

                StringBuilder sb = new StringBuilder(252);
                uint cnt = 0;
                device.readRaw(sb, (uint)252, out cnt);

                bool isError = false;

                // Make a dummy call to see if there are any errors on the sensor related to frequency range
                try
                {
                    // errorQuery is called only as a probe. If it throws, the fetched text is
                    // ignored, the value stays NaN and the missing-pulse timer is not restarted.
                    int errorNr = 0;
                    System.Text.StringBuilder errBuffer = new System.Text.StringBuilder(2000);
                    device.errorQuery(out errorNr, errBuffer);
                }
                catch
                {
                    isError = true;
                }
                string rawMeasuredValue = sb.ToString();
                triggered = true;
                if (!isError)
                {
                    // Parsing rules: "-inf" or "-inf." gives negative infinity, and "inf" or
                    // "inf." gives positive infinity. Any text containing "na" in any case gives
                    // NaN, and other text is parsed with the invariant culture. Example: "1.25E-3"
                    // gives 0.00125 V.
                    if (rawMeasuredValue.Trim().Equals("-inf.") || rawMeasuredValue.Trim().Equals("-inf"))
                    {
                        newMeasurementValue = double.NegativeInfinity;
                    }
                    else
                    {
                        if (rawMeasuredValue.Trim().Equals("inf.") || rawMeasuredValue.Trim().Equals("inf"))
                        {
                            newMeasurementValue = double.PositiveInfinity;
                        }
                        else
                        {
                            try
                            {
                                if (rawMeasuredValue != null && rawMeasuredValue.ToLower().Contains("na"))
                                {
                                    newMeasurementValue = double.NaN;
                                }
                                else
                                {
                                    double parsedValue = Convert.ToDouble(rawMeasuredValue, System.Globalization.CultureInfo.InvariantCulture);
                                    // A parsed value of exactly zero is treated as no reading and
                                    // becomes NaN.
                                    if (Math.Abs(parsedValue) < double.Epsilon)
                                    {
                                        newMeasurementValue = double.NaN;
                                    }
                                    else
                                    {
                                        newMeasurementValue = parsedValue;
                                    }
                                }
                            }
                            catch (SystemException)
                            {
                                newMeasurementValue = double.NaN;
                            }
                        }
                    }

                    // Every error-free fetch clears the status bar and restarts the missing-pulse
                    // timer, even when the parsed result is NaN.
                    this.logger.DisplayOnStatusBar("", Category.Info, "");
                    // Start counting time
                    timeSinceLastSample.Restart();
                }
            }
            else
            {
                // measurement invalid: no pulse data received for a while
                if (timeSinceLastSample.Elapsed.TotalSeconds >= 5)
                {
                    // Warns after 5 seconds without data, then restarts the timer, so the warning
                    // repeats at most every 5 seconds.
                    this.logger.DisplayOnStatusBar("PulseDataInvalid", Category.Warn, this.PowerMeter.CustomName);
                    timeSinceLastSample.Restart();
                }
            }

            // values above the possible maximum are treated as overflow
            if (newMeasurementValue > this.VoltageMeasurementValue.UpperBound &&
                (newMeasurementValue > MathRanges.MaxPossibleMeasuredValue))
            {
                // Both limits must be exceeded for a value to become positive infinity. NaN fails
                // both comparisons and stays NaN.
                newMeasurementValue = double.PositiveInfinity;
            }

            bool mustUpdateTheValue = false;

            // we have a priority mechanism
            // three values are relevant:
            // (1) value is a number (including "inf" and "-inf"
            // (2) PM200 sends NaN
            // (3) this.watchValidValue.ElapsedMilliseconds >= this.millisecondstoWait
            // the last setted LastMeasurementValidValue will be overwritten by an update
            // If it's a NaN -> it is only taken after millisecondstoWait
            if (!double.IsNaN(newMeasurementValue))
            {
                // Any non-NaN value, including positive or negative infinity, replaces the last
                // valid value immediately.
                LastMeasurementValidValue = newMeasurementValue;
                mustUpdateTheValue = true;
            }
            else if (this.watchValidValue.ElapsedMilliseconds >= millisecondstoWait)
            {
                // A NaN replaces the last value only after 500 ms without an accepted reading.
                LastMeasurementValidValue = newMeasurementValue;
                mustUpdateTheValue = true;
            }
            #endregion

            #region Compute_and_update_Measurement_Values

            if (mustUpdateTheValue)
            {
                // Restarted on every accepted value, so the 500 ms NaN window is measured from the
                // last acceptance.
                this.watchValidValue.Restart();

                // PM200 with analog in sends NaN.
                // On the first NaN the current measurement value range is applied once.
                if (this.PowerMeter is PM200 && double.IsNaN(this.LastMeasurementValidValue) && !this.pm200FirstNaNValue)
                {
                    // Applies the current range once, on the first NaN accepted from a PM200.
                    this.SetMeasurementValueRange(this.realMeasurementValueRange);
                    this.pm200FirstNaNValue = true;
                }

                // Feeds the accepted value into the averaging buffer. An accepted NaN makes the
                // average NaN while it remains in the buffer.
                determineNewMeasurementValues(this.LastMeasurementValidValue);

                // Saturation will only be updated in this code block
                // LogEnergyMeasurementValue, LogVoltageMeasurementValue, LogFluenceMeasurementValue and LogAveragePowerMeasurementValue will only be updated on corresponding new measurement values
                if (this.watchLoggingUpdate.Elapsed.TotalSeconds >= secondsToUpdateForLogging || !double.IsNaN(newMeasurementValue))
                {
                    // LimitedDoubleData is reference data!
                    this.LogVoltageMeasurementValue.Value = this.VoltageMeasurementValue.Value;
                    // The log copies are refreshed on every non-NaN reading, and for NaN readings
                    // only once secondsToUpdateForLogging has passed since the last refresh.
                    this.LogEnergyMeasurementValue.Value = this.EnergyMeasurementValue.Value;
                    this.LogFluenceMeasurementValue.Value = this.FluenceMeasurementValue.Value;

                    this.LogAveragePowerMeasurementValue.Value = this.AveragePowerMeasurementValue.Value;

                    this.LogSaturation = this.Saturation;
                    this.watchLoggingUpdate.Restart();
                }

                if (this.PowerMeter.Selected)
                {
                    // Overall maximum and minimum are tracked only for the selected power meter.
                    this.UpdateOverallMaxMin();
                }
                #endregion

                #region Update_Frequency
                // The frequency query needs both the elapsed interval and a sample that arrived in
                // this poll. The single & evaluates both sides, and neither side has side effects.
                if ((this.watchFrequencyUpdate.Elapsed.TotalMilliseconds >= millisecondstoWaitForFrequency) & (dataHasArrived))
                {
                    double dnew = 0;
                    device.measFreq(out dnew, this.ChannelIndex);
                    this.MeasFrequency = dnew;

                    // proof if RXTX line is busy
                    if (this.PowerMeter.IsSerialDevice)
                    {
                        Thread.Sleep(15);
                    }
                    // After a frequency query the measurement is restarted through
                    // RestartMeasurement("Voltage") instead of the ABOR and INIT pair.
                    this.RestartMeasurement("Voltage");
                    this.watchFrequencyUpdate.Restart();
                }
                else
                {
                    if (dataHasArrived)
                    {
                        // Aborting and then initiating again re-arms the channel for the next
                        // pulse after each fetched sample.
                        device.writeRaw("ABOR" + strChanIndex);
                        device.writeRaw("INIT" + strChanIndex);
                    }
                }
                #endregion
            }
            else
            {
                if (dataHasArrived)
                {
                    // A sample that arrived but was not accepted, such as a NaN inside the 500 ms
                    // window, still re-arms the channel.
                    device.writeRaw("ABOR" + strChanIndex);
                    device.writeRaw("INIT" + strChanIndex);
                }
            }
        }

        /// <summary>
        /// Returns the live value for the active measurement type. "Voltage" and any unrecognised
        /// type both return the voltage.
        /// </summary>
        protected override double GetActualValue()
        {
            var actualMeasurementValue = VoltageMeasurementValue.Value;

            if (measurementType.Equals("Energy"))
            {
                actualMeasurementValue = EnergyMeasurementValue.Value;
            }
            else if (measurementType.Equals("Fluence"))
            {
                actualMeasurementValue = FluenceMeasurementValue.Value;
            }

            return actualMeasurementValue;
        }

        #endregion


        #region Data_the_Device_itself_Provides_Some_processing

        // <summary>
        // Computes voltage, energy, fluence and average power from the averaged measurement values
        // </summary>
        // <param name="lastSeenMeasurementValue">Is the lastSeenMeasurementValue read from the sensor.</param>
        public void determineNewMeasurementValues(double lastSeenMeasurementValue)
        {
            // give the averaging it's feedback - if averaging is set to 1, this data is dumped and no feedback is given
            HandleAveragingFeedback();

            #region Averaging

            // average - a list holds the values we have to add
            averagingMeasurementValueHelperList.Add(lastSeenMeasurementValue);

            // if avg-1 entries are alerady in the list - throw away entry 0
            while (averagingMeasurementValueHelperList.Count > this.Averaging.Value)
            {
                // A while loop is used so that lowering Averaging removes several of the oldest
                // entries in one call.
                averagingMeasurementValueHelperList.RemoveAt(0);
            }

            // Important for calculations: here the Voltage will be printed
            // Calculations done after arriving to the Count
            if (averagingMeasurementValueHelperList.Count == this.Averaging.Value)
            {
                // Runs only once the buffer holds exactly Averaging.Value entries, so the derived
                // values keep their previous contents until then. Example: with Averaging 3 and
                // readings 0.9, 1.0 and 1.1 the average is 1.0 V.
                double actualMeasurementValue = averagingMeasurementValueHelperList.Sum() / this.Averaging.Value;

                #region ENERGY_FLUENCE
                // voltage response = (energy value * power responsivity) / (10^attenuation)
                // e.g = (10mJ) * 1V/J = 10mV
                double energyMeasurementValue = actualMeasurementValue / this.currentlySetResponsivity * Math.Pow(10, this.Attenuation.Value / 10.0);
                // Energy is the voltage divided by the responsivity and multiplied by
                // 10^(attenuation/10). Example: 10 mV at 1 V/J and 10 dB gives 100 mJ. Fluence
                // then treats BeamArea as mm²: 10 mJ over 50 mm² gives 0.02 J/cm².
                double fluenceMeasurementValue = (energyMeasurementValue / this.BeamArea) * 100;

                // Average Power can be calculated from the last 4 pulse energies and the time in between
                this.EnergyValuesForAveragePower.Add(new Tuple<DateTime, double>(DateTime.Now, energyMeasurementValue));
                // The list reaches four entries and then drops the oldest, so three remain after
                // each computation. Average power is therefore first set on the fourth averaged
                // value.
                if (this.EnergyValuesForAveragePower.Count == 4)
                {
                    // The time span runs from the oldest to the newest of the four timestamps, and
                    // the three newer energies are summed. Example: pulses at 0, 0.1, 0.2 and 0.3
                    // s of 10 mJ each give 30 mJ / 0.3 s = 0.1 W.
                    var time = (this.EnergyValuesForAveragePower[3].Item1 - this.EnergyValuesForAveragePower[0].Item1).TotalSeconds;
                    this.EnergyValuesForAveragePower.RemoveAt(0);
                    this.AveragePowerMeasurementValue.Value = this.EnergyValuesForAveragePower.Sum(value => value.Item2) / time;
                }
                #endregion

                // Saturation percentage of the averaged voltage against the voltage upper bound,
                // rounded to 2 decimals. Example: 0.25 V of 1 V gives 25.
                double measuredPercantage = Math.Round(actualMeasurementValue / this.VoltageMeasurementValue.UpperBound * 100, 2);

                // VoltageMessurementValue, EnergyMeasurementValue and FluenceMeasurementValue
                this.VoltageMeasurementValue.Value = actualMeasurementValue;
                // The live energy and fluence values are written together with the voltage, before
                // the main value is chosen below.
                this.EnergyMeasurementValue.Value = energyMeasurementValue;
                this.FluenceMeasurementValue.Value = fluenceMeasurementValue;

                #region Compute_actual_MeasurementValue_for_Measurement_View
                // Chooses the main value and its unit text from the measurement type. The same
                // percentage is passed for every type.
                if (!(string.IsNullOrEmpty(measurementType)))
                {
                    if (this.measurementType.Equals("Energy"))
                    { // Energy
                        this.setMainMeasurementValue(this.EnergyMeasurementValue, "J", measuredPercantage);
                    }
                    else if (this.measurementType.Equals("Voltage"))
                    { // Voltage
                        this.setMainMeasurementValue(this.VoltageMeasurementValue, "V", measuredPercantage);
                    }
                    else if (this.measurementType.Equals("Fluence"))
                    { // Fluence
                        this.setMainMeasurementValue(this.FluenceMeasurementValue, "J/cm²", measuredPercantage);
                    }
                }
                #endregion

                // Runs after setMainMeasurementValue, so the helper list receives the main value
                // for the current measurement type.
                AddDataToHelperList(this.MeasurementValue);
                #endregion
            };
        }

        // Now we give the user the information: Averasing start and actual progerss, but only if averaging is set higher than 1
        public void HandleAveragingFeedback()
        {
            // Called before the new reading is added to the buffer, so Count here does not yet
            // include the current reading. With Averaging at 1 nothing is reported.
            if (this.Averaging.Value > 1)
            {
                if (this.averagingMeasurementValueHelperList.Count == 0)
                {
                    // An empty buffer means a new averaging run, so the progress digit is reset
                    // and the start message is shown.
                    startAverageFeedback = 0;
                    logger.DisplayOnStatusBar("AveragingInitialized", Category.Info, PowerMeter.CustomName);
                    return;
                }
                else if (averagingMeasurementValueHelperList.Count < Averaging.Value)
                {
                    // measurementvalues are running in
                    var percentMeasurementValues = averagingMeasurementValueHelperList.Count / Averaging.Value * 100;
                    // Takes the first character of the percentage text as a digit; for example, a
                    // percentage text starting with "3" gives 3. Progress is reported only when
                    // this digit differs from the last one reported.
                    var percentMeasurementValuesInt = Convert.ToInt32(percentMeasurementValues.ToString().Substring(0, 1));
                    // and feedback should start from one to nine times
                    if (percentMeasurementValuesInt != startAverageFeedback)
                    {
                        if (percentMeasurementValues >= 90)
                        {
                            // Any percentage of 90 or more is shown as 100 in the progress
                            // message.
                            percentMeasurementValues = 100;
                        }
                        // Formats the percentage with one decimal and a trailing " %" for the
                        // status bar.
                        string strPercentMeasurementValues = percentMeasurementValues.ToString("F1") + " %";
                        logger.DisplayOnStatusBar("AveragingUpdate", Category.Info, PowerMeter.CustomName, strPercentMeasurementValues);
                        startAverageFeedback = percentMeasurementValuesInt;
                    }
                }
            }
        }

        #endregion


        #region Propertys

        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            // The base method is always called with true, whatever the caller passed.
            bool updatesettings = base.updateWavelengthOrResponsivity(true);
            // Returns early only when the caller does not want GUI settings and the base already
            // reported a change, in which case the device responsivity is not read.
            if (!sendSettingsToGUI & updatesettings) { return updatesettings; }

            // After changing settings -> proof if RXTX line is busy
            if (this.PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }

            double getResponsivity = 0;
            // Reads the current responsivity for this channel. With device null the value stays 0.
            device?.getPyrosensorResponsivity((short)TLPMX_RESPONSIVITY_TYPES.TLPMX_RESPONSIVITY_TYPE_CURRENT, out getResponsivity, ChannelIndex);
            getResponsivity = CoerceFloat(getResponsivity);

            // GUI does not need an update
            if (currentlySetResponsivity == getResponsivity) { return updatesettings; }

            // A changed responsivity is stored and reported. It is the divisor used by the energy
            // conversion and the range bounds, but the ranges are not recalculated here.
            updatesettings = true;
            currentlySetResponsivity = getResponsivity;

            return updatesettings;
        }


        public override bool updateTriggerLevel(bool sendSettingsToGUI = true)
        {
            double dblvalue = 0;
            double loLim = 0;
            double upLim = 0;

            // Reads the current threshold level and its minimum and maximum for this channel.
            device.getPeakThreshold((short)TLPMX_THRESHOLD_ATTRIBUTES.TLPMX_THRESHOLD_LEVEL, out dblvalue, this.ChannelIndex);
            device.getPeakThreshold((short)TLPMX_THRESHOLD_ATTRIBUTES.TLPMX_THRESHOLD_MINIMUM, out loLim, this.ChannelIndex);
            device.getPeakThreshold((short)TLPMX_THRESHOLD_ATTRIBUTES.TLPMX_THRESHOLD_MAXIMUM, out upLim, this.ChannelIndex);

            // we need this because: thorlabs sends 100.00000153087845 as a maximum! ;(
            if (upLim > 99)
            {
                // Caps the upper limit at 99 when the device reports more.
                upLim = 99;
            }

            // Returns true only when the level value differs. A change of bounds alone returns
            // false and leaves the stored bounds as they are.
            if (this.TriggerLevel == null || this.TriggerLevel.Value != dblvalue)
            {
                // The new object goes through the TriggerLevel setter, which copies value and
                // bounds into the existing backing object.
                this.TriggerLevel = new LimitedDouble() { Value = dblvalue, LowerBound = loLim, UpperBound = upLim, IsUsed = true };
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clamps the request to the current bounds first. Example: with bounds 0 to 99 a request
        /// of 150 becomes 99.
        /// </summary>
        public virtual void SetTriggerLevel(double level)
        {
            if (level < this.TriggerLevel.LowerBound)
            {
                level = this.TriggerLevel.LowerBound;
            }
            if (level > this.TriggerLevel.UpperBound)
            {
                level = this.TriggerLevel.UpperBound;
            }
            // The clamped value is stored at once, while the device write runs later when the
            // action queue executes the enqueued delegate.
            this.TriggerLevel.Value = level;

            // this is important, because we are logging now during program start 
            PowerMeter.actionQueue.Enqueue(() =>
            {
                // The delegate logs the change, writes the threshold for the channel of
                // PowerMeter.Sensor, and then calls updateSettings(true) to read the settings
                // back.
                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Set TriggerLevel to " + this.TriggerLevel.Value.ToString());
                device.setPeakThreshold(this.TriggerLevel.Value, this.PowerMeter.Sensor.ChannelIndex);

                updateSettings(true);
            });
        }

        #endregion


        #region Private_Helpers

        // Throws if no sensor is connected to the channel
        protected virtual void ProofSensorConnection()
        {
            // Buffers of 256 characters receive the sensor name, serial number and message, though
            // only sensorAvailable is checked.
            System.Text.StringBuilder name = new System.Text.StringBuilder(256);
            System.Text.StringBuilder serNr = new System.Text.StringBuilder(256);
            System.Text.StringBuilder message = new System.Text.StringBuilder(256);
            short sensorAvailable = 0;
            short sensorType = 0;
            short sensorFlags = 0;
            device.getSensorInfo(name, serNr, message, out sensorAvailable, out sensorType, out sensorFlags, this.ChannelIndex);
            // A zero availability flag throws, which stops the current UpdateMeasurementValues
            // call before any data query.
            if (sensorAvailable == 0) { throw new Exception("No sensor connected."); }
        }

        #endregion
    }
}
