/*
 * Turns a power meter channel into a four-quadrant position sensor. Each measurement cycle reads
 * the main voltage and the four quadrant voltages, averages them in two sliding windows kept in
 * step, and publishes quadrant voltages in mV and normalized X/Y positions. On analog meters under
 * the TLPM driver, it also drives analog outputs. The constructor builds the AdapterTypes choices
 * from the meter model and driver. Thermopile responsivity is read back from the device, and
 * responsivity presets are filled on the UI thread. Writes to the device are queued on
 * PowerMeter.actionQueue so they run in order with the other device calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    public class FourQuadrantAdapter : FourQuadrant
    {
        /// <summary>
        /// Holds one (q1, q2, q3, q4) tuple per accepted reading. Every add and trim also happens
        /// to averagingVoltageHelperList, so entry i in both lists comes from the same cycle and
        /// both lists always have the same count.
        /// </summary>
        protected List<Tuple<double, double, double, double>> averaging4QVoltagesHelperList;

        /// <summary>
        /// Filled only when the averaging window is full: (q1 + q3 - q2 - q4) divided by the sum of
        /// all four averaged quadrant voltages, so the value has no unit.
        /// </summary>
        [MeasurementAttribute(Name = "PositionX", Binding = "PosXMeasurementValue", Unit = "a.u.", Range = "PositionRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQuadrant))]
        public override LimitedDoubleData PosXMeasurementValue { get; set; }

        /// <summary>
        /// Filled together with PositionX: (q1 + q2 - q3 - q4) divided by the same quadrant sum.
        /// </summary>
        [MeasurementAttribute(Name = "PositionY", Binding = "PosYMeasurementValue", Unit = "a.u.", Range = "PositionRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQuadrant))]
        public override LimitedDoubleData PosYMeasurementValue { get; set; }

        private LimitedDouble thermopileResponsivity;
        [SettingsAttribute(Binding = "ThermopileResponsivityRange", ClassType = typeof(ThermoAdapter), ControlType = "Label", Index = 9, Name = "ResponsivityRange", Node = "PowerMeter", PropertyType = typeof(string))]
        public string ThermopileResponsivityRange { get; set; }

        /// <summary>
        /// Edited through SetResponsivity, which MethodToCall names. Its preset list is
        /// Wavelengths, which UpdateWavelengthSource fills with responsivity values rather than
        /// wavelengths.
        /// </summary>
        [SettingsAttribute(Binding = "ThermopileResponsivity", ControlType = "SpecialControl", MethodToCall = "SetResponsivity", Index = 1, Mask = "-nnnn.n", Source = "Wavelengths", Name = "Responsivity", Unit = "mV/W", Node = "Device", PropertyType = typeof(LimitedDouble), EnableDisabling = true)]
        public LimitedDouble ThermopileResponsivity
        {
            get { return thermopileResponsivity; }
            // Unlike AdapterType, this setter raises the change event on every assignment, even
            // when the new value equals the old one.
            set
            {
                thermopileResponsivity = value;
                RaisePropertyChanged("ThermopileResponsivity");
            }
        }
        public override string WavelengthRange { get; set; }
        public override LimitedDouble Wavelength { get; set; }

        /// <summary>
        /// Each quadrant value is the window average of the raw reading multiplied by 1000, which
        /// gives the mV unit shown here.
        /// </summary>
        [MeasurementAttribute(Name = "QOneVoltage", Binding = "QOneVoltageValue", Unit = "mV", Range = "QVoltagesRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQuadrantAdapter), UseForMonitoring = false)]
        public LimitedDoubleData QOneVoltageValue { get; set; }
        [MeasurementAttribute(Name = "QTwoVoltage", Binding = "QTwoVoltageValue", Unit = "mV", Range = "QVoltagesRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQuadrantAdapter), UseForMonitoring = false)]
        public LimitedDoubleData QTwoVoltageValue { get; set; }
        [MeasurementAttribute(Name = "QThreeVoltage", Binding = "QThreeVoltageValue", Unit = "mV", Range = "QVoltagesRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQuadrantAdapter), UseForMonitoring = false)]
        public LimitedDoubleData QThreeVoltageValue { get; set; }
        [MeasurementAttribute(Name = "QFourVoltage", Binding = "QFourVoltageValue", Unit = "mV", Range = "QVoltagesRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQuadrantAdapter), UseForMonitoring = false)]
        public LimitedDoubleData QFourVoltageValue { get; set; }

        /// <summary>
        /// The attributes name this property as their Range. The start value of 100 matches the
        /// ±100 bounds the constructor gives each quadrant value.
        /// </summary>
        public double QVoltagesRange { get; set; } = 100;

        private KeyDouble adapterType;
        [SettingsAttribute(Binding = "AdapterType", MethodToCall = "SetInputAdapterType", ControlType = "ComboBoxMessage", Name = "AdapterType", Node = "Device", Source = "AdapterTypes", DisplayPath = "Key", MessageBoxText = "AdapterTypeMessage", CalledMethodOnCancel = "SetAdapterType", OldValue = "OldAdapterType", Index = 0)]
        public KeyDouble AdapterType
        {
            get { return adapterType; }
            set
            {
                // A new value with the same numeric code as the current one is ignored, so no
                // change event fires. The first assignment, when the field is still null, always
                // goes through.
                if (adapterType != null) if (adapterType.Value == value.Value) return;
                adapterType = value;
                RaisePropertyChanged("AdapterType");
            }
        }
        /// <summary>
        /// Named as OldValue in the AdapterType settings attribute. It keeps the key of the adapter
        /// selected when the object was built.
        /// </summary>
        public string OldAdapterType { get; set; } = string.Empty;

        public FourQuadrantAdapter(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            averaging4QVoltagesHelperList = new List<Tuple<double, double, double, double>>();
            // Each quadrant starts at 0 mV with fixed bounds of -100 to +100.
            QOneVoltageValue = new LimitedDoubleData() { LowerBound = -100, Value = 0, UpperBound = 100 };
            QTwoVoltageValue = new LimitedDoubleData() { LowerBound = -100, Value = 0, UpperBound = 100 };
            QThreeVoltageValue = new LimitedDoubleData() { LowerBound = -100, Value = 0, UpperBound = 100 };
            QFourVoltageValue = new LimitedDoubleData() { LowerBound = -100, Value = 0, UpperBound = 100 };

            // On a PM102 no photodiode or pyro entry is added, and the "Thermal 4Q" entry only
            // exists under the TLPM driver, so only then is it selected as the default.
            if (powerMeter is PM102)
            {
                AdapterTypes.Add(new KeyDouble() { Key = "Thermopile", Value = 2 });
                if (device.IsUsingTLPMDriver())
                {
                    AdapterTypes.Add(new KeyDouble() { Key = "Thermal 4Q", Value = 4 });
                    // Index 1 is the "Thermal 4Q" entry only if AdapterTypes was empty before the
                    // "Thermopile" entry was added.
                    AdapterType = AdapterTypes[1];
                }
            }
            else
            {
                AdapterTypes.Add(new KeyDouble() { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble() { Key = "Thermopile", Value = 2 });
                // PM100A and PM101 meters get only the Photodiode and Thermopile entries.
                if (!(powerMeter is PM100A || powerMeter is PM101))
                {
                    AdapterTypes.Add(new KeyDouble() { Key = "Pyro", Value = 3 });
                    // PM100D3 is recognized by its Name string and not by its type.
                    if (powerMeter is PM400 || powerMeter is PM5020 || powerMeter.Name.Equals("PM100D3"))
                    {
                        if (device.IsUsingTLPMDriver())
                        {
                            AdapterTypes.Add(new KeyDouble() { Key = "Thermal 4Q", Value = 4 });
                            // With Photodiode, Thermopile and Pyro added first, index 3 is
                            // "Thermal 4Q", provided the list started empty.
                            AdapterType = AdapterTypes[3];
                            OldAdapterType = AdapterType.Key;
                        }
                    }
                }
            }
            // Both objects must exist before updateWavelengthOrResponsivity and
            // UpdateWavelengthSource read their bounds.
            ThermopileResponsivity = new LimitedDouble();
            Wavelength = new LimitedDouble();

            // Meters whose list has no "Thermal 4Q" entry (e.g. PM100A, PM101, PM103, or a PM102
            // without the TLPM driver) leave AdapterType null here, so OldAdapterType stays empty.
            OldAdapterType = AdapterType?.Key ?? string.Empty;
        }

        public override void UpdateMeasurementValues()
        {
            // The configured range is refreshed at most every 250 ms in auto range. It is also
            // refreshed whenever the compute range list is empty, which happens after
            // SetResponsivity clears it.
            if ((autoRange && watchAutoRange.Elapsed.TotalMilliseconds >= 250) || MeasurementValueRangesForCompute.Count == 0)
            {
                UpdateConfiguredRangeValue();
                watchAutoRange.Restart();
            }
            double lastValidValue = getLastSeenMeasurementValue();
            double qOne = 0, qTwo = 0, qThree = 0, qFour = 0;
            // With no device, the four quadrant readings stay 0.
            device?.meas4QVoltages(out qOne, out qTwo, out qThree, out qFour, ChannelIndex);
            RestartMeasurement("Voltage");

            // A reading above the voltage upper bound is shown as +infinity (overrange).
            if (lastValidValue > VoltageMeasurementValue.UpperBound)
                lastValidValue = double.PositiveInfinity;
            // This check applies only in manual range, when the active range is the first compute
            // range. A reading below -1% of the device range becomes -infinity. For example, a
            // range of 0.1 gives a threshold of -0.001.
            if (!AutoRange && MeasurementValueRangesForCompute.Count > 0 && realMeasurementValueRange.Key.Equals(MeasurementValueRangesForCompute[0].Key))
            {
                double rangeToUse;
                device.getVoltageRange(1, out rangeToUse, ChannelIndex);
                if (lastValidValue < rangeToUse / 100 * -1)
                    lastValidValue = double.NegativeInfinity;
            }

            bool valueUpdated = false;
            // A NaN reading is dropped until 1000 ms pass without a valid one, and then the NaN
            // itself is stored. Short gaps therefore change nothing, but a long gap pushes NaN
            // into the averages.
            if (!double.IsNaN(lastValidValue) || watchValidValue.ElapsedMilliseconds >= 1000)
            {
                LastMeasurementValidValue = lastValidValue;
                valueUpdated = true;
                watchValidValue.Restart();
            }

            if (valueUpdated)
            {
                double valueWithOffsetRemoved = LastMeasurementValidValue;
                // PM400 has auto offset on device 
                // PMAnalog also should have auto offset
                if (!(PowerMeter is PM400 || PowerMeter is PMAnalog))
                    valueWithOffsetRemoved = valueWithOffsetRemoved - zeroOffsetValue;

                HandleAveragingFeedback();
                averagingVoltageHelperList.Add(valueWithOffsetRemoved);
                averaging4QVoltagesHelperList.Add(new Tuple<double, double, double, double>(qOne, qTwo, qThree, qFour));

                // Both windows are trimmed from the oldest end together. With Averaging = 4, a
                // fifth reading pushes out the first one. If Averaging drops from 10 to 3, the
                // loop removes 7 entries in one pass.
                while (averagingVoltageHelperList.Count > Averaging.Value)
                {
                    averagingVoltageHelperList.RemoveAt(0);
                    averaging4QVoltagesHelperList.RemoveAt(0);
                }
                // Values are published only when the window holds exactly Averaging readings.
                // After a start, or after Averaging is raised, nothing updates until enough
                // readings have arrived.
                if (averagingVoltageHelperList.Count == Averaging.Value)
                {
                    double baseValue = averagingVoltageHelperList.Sum() / Averaging.Value;
                    VoltageMeasurementValue.Value = baseValue;
                    determineAdditionalMeasurementValuesGivenLastBaseValue(baseValue);

                    double q1 = averaging4QVoltagesHelperList.Sum(item => item.Item1) / Averaging.Value;
                    double q2 = averaging4QVoltagesHelperList.Sum(item => item.Item2) / Averaging.Value;
                    double q3 = averaging4QVoltagesHelperList.Sum(item => item.Item3) / Averaging.Value;
                    double q4 = averaging4QVoltagesHelperList.Sum(item => item.Item4) / Averaging.Value;

                    QOneVoltageValue.Value = q1 * 1000;
                    QTwoVoltageValue.Value = q2 * 1000;
                    QThreeVoltageValue.Value = q3 * 1000;
                    QFourVoltageValue.Value = q4 * 1000;

                    // If the four averages sum to zero, both positions become NaN or ±infinity.
                    // Example: q1 = 0.4, q2 = 0.2, q3 = 0.3, q4 = 0.1 gives a sum of 1.0, so X =
                    // (0.7 - 0.3) / 1.0 = 0.4 and Y = (0.6 - 0.4) / 1.0 = 0.2.
                    double totalV = q1 + q2 + q3 + q4;
                    PosXMeasurementValue.Value = (q1 + q3 - (q2 + q4)) / totalV;
                    PosYMeasurementValue.Value = (q1 + q2 - (q3 + q4)) / totalV;

                    if (PowerMeter is PMAnalog && device.IsUsingTLPMDriver())
                    {
                        PMAnalog powerMeter = (PMAnalog)this.PowerMeter;
                        if (AnalogVoltageValue != null && AnalogResponsivity != null)
                        {
                            // The analog voltage is analog responsivity times power, clamped to
                            // the bounds of AnalogVoltageValue. For example, 1.0 V/W at 0.5 W
                            // gives 0.5 V.
                            double value = AnalogResponsivity.Value * PowerMeasurementValue.Value;
                            if (value > AnalogVoltageValue.UpperBound)
                                value = AnalogVoltageValue.UpperBound;
                            if (value < AnalogVoltageValue.LowerBound)
                                value = AnalogVoltageValue.LowerBound;
                            AnalogVoltageValue.Value = value;

                            // Position outputs exist only on FourQAdapterPM102 instances. Each
                            // position is scaled by the slope and clamped to the bounds read from
                            // this instance. The result is then written through powerMeter.Sensor.
                            if (positonAnalogOutputSlope != null)
                            {
                                double valuePosX = PosXMeasurementValue.Value * positonAnalogOutputSlope.Value;
                                double valuePosY = PosYMeasurementValue.Value * positonAnalogOutputSlope.Value;
                                if (this is FourQAdapterPM102)
                                {
                                    if (valuePosX > ((FourQAdapterPM102)this).AnalogVoltageValue2.UpperBound)
                                        valuePosX = ((FourQAdapterPM102)this).AnalogVoltageValue2.UpperBound;
                                    if (valuePosX < ((FourQAdapterPM102)this).AnalogVoltageValue2.LowerBound)
                                        valuePosX = ((FourQAdapterPM102)this).AnalogVoltageValue2.LowerBound;
                                    (powerMeter.Sensor as FourQAdapterPM102).AnalogVoltageValue2.Value = valuePosX;

                                    if (valuePosY > ((FourQAdapterPM102)this).AnalogVoltageValue3.UpperBound)
                                        valuePosY = ((FourQAdapterPM102)this).AnalogVoltageValue3.UpperBound;
                                    if (valuePosY < ((FourQAdapterPM102)this).AnalogVoltageValue3.LowerBound)
                                        valuePosY = ((FourQAdapterPM102)this).AnalogVoltageValue3.LowerBound;
                                    (powerMeter.Sensor as FourQAdapterPM102).AnalogVoltageValue3.Value = valuePosY;
                                }
                            }
                        }
                    }
                    determineNewMeasurementValueType();
                    // Records the new main value together with the current X/Y positions. It runs
                    // only when the window was full.
                    AddDataToHelperList(MeasurementValue, PosXMeasurementValue.Value, PosYMeasurementValue.Value);
                }

                // The overall max and min should always be upated regardless of averaging
                if (PowerMeter.Selected)
                    UpdateOverallMaxMin();
            }
        }

        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool updated = false;
            // Serial meters get a 15 ms pause before the three device reads.
            if (PowerMeter.IsSerialDevice)
                Thread.Sleep(15);
            // Three reads fill the current responsivity and its allowed minimum and maximum, using
            // the selectors 0, 1 and 2.
            device.getThermopileResponsivity(0, out double aResponsivityValue, ChannelIndex);
            device.getThermopileResponsivity(1, out double aPhotoMinResponsivityAllowed, ChannelIndex);
            device.getThermopileResponsivity(2, out double aPhotoMaxResponsivityAllowed, ChannelIndex);
            // The minimum is raised to at least 0.001. A device minimum of 0 becomes 0.001.
            aPhotoMinResponsivityAllowed = aPhotoMinResponsivityAllowed < 0.001 ? 0.001 : aPhotoMinResponsivityAllowed;
            aResponsivityValue = CoerceFloat(aResponsivityValue);

            // When the value and both bounds match what is already held, it returns false and
            // changes nothing.
            if (ThermopileResponsivity.LowerBound == aPhotoMinResponsivityAllowed && ThermopileResponsivity.Value == aResponsivityValue && ThermopileResponsivity.UpperBound == aPhotoMaxResponsivityAllowed)
                return updated;

            updated = true;
            // With sendSettingsToGUI false, the result is true but the property is left unchanged.
            // A later call will then see the same difference and report true again.
            if (!sendSettingsToGUI)
                return updated;

            ThermopileResponsivity = new LimitedDouble() { Value = aResponsivityValue, LowerBound = aPhotoMinResponsivityAllowed, UpperBound = aPhotoMaxResponsivityAllowed };
            // Keeps currentlySetResponsivity in step with the value now shown.
            currentlySetResponsivity = ThermopileResponsivity.Value;

            return updated;
        }

        public override void UpdateWavelengthSource()
        {
            Common.FireActionOnUI(delegate
            {
                bool openModeResponcivityInList = false;
                // The presets are built only once; later calls leave a non-empty list as it is.
                if (Wavelengths.Count == 0)
                {
                    // Three evenly spaced presets start at the lower bound, and the upper bound is
                    // never included. With bounds 0.001 and 3.001, the step is 1.0 and the presets
                    // are 0.001, 1.001 and 2.001.
                    double increments = (ThermopileResponsivity.UpperBound - ThermopileResponsivity.LowerBound) / 3.0;

                    for (int i = 0; i < 3; i++)
                    {
                        LimitedDouble responcivity = new LimitedDouble { Value = ThermopileResponsivity.LowerBound + (increments * i), LowerBound = ThermopileResponsivity.LowerBound, UpperBound = ThermopileResponsivity.UpperBound };
                        Wavelengths.Add(responcivity);
                        if (responcivity.Value == ThermopileResponsivity.Value)
                            openModeResponcivityInList = true;
                    }

                    // The current responsivity is added as an extra preset unless one of the three
                    // equals it exactly, using floating-point equality.
                    if (!openModeResponcivityInList)
                    {
                        LimitedDouble newResponcivity = new LimitedDouble { Value = ThermopileResponsivity.Value, LowerBound = ThermopileResponsivity.LowerBound, UpperBound = ThermopileResponsivity.UpperBound };
                        Wavelengths.Add(newResponcivity);
                    }
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs later, on the meter's action queue. Clearing the compute ranges makes the next
        /// UpdateMeasurementValues call refresh the configured range.
        /// </summary>
        public void SetResponsivity(double rsp)
        {
            PowerMeter.actionQueue.Enqueue(
                new Action(() =>
                {
                    logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set four quadrant responsivity: " + rsp.ToString());
                    device.setThermopileResponsivity(rsp, ChannelIndex);
                    MeasurementValueRangesForCompute.Clear();
                    updateSettings(true);
                }));
        }

        public void SetInputAdapterType(KeyDouble inputRange)
        {
            // An entry whose value is zero or negative sends nothing to the device.
            if (inputRange.Value <= 0)
                return;

            PowerMeter.actionQueue.Enqueue(
                new Action(() =>
                {
                    logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set input adapter type : " + inputRange.Key.ToString());
                    // After the type is written, the queued action waits 1.5 s and then closes the
                    // meter. AdapterType on this object is not changed here.
                    device.setInputAdapterType((short)inputRange.Value, ChannelIndex);
                    Thread.Sleep(1500);
                    PowerMeter.Close();
                }));
        }

        /// <summary>
        /// Named as CalledMethodOnCancel. It reads the adapter type from the device and, on the UI
        /// thread, selects the matching AdapterTypes entry. If no entry matches, the selection
        /// stays as it was.
        /// </summary>
        public void SetAdapterType()
        {
            PowerMeter.actionQueue.Enqueue(
                new Action(() =>
                {
                    short inputType = 0;
                    device.getInputAdapterType(out inputType, ChannelIndex);
                    Common.FireAsyncActionOnUI(delegate
                    {
                        foreach (var o in AdapterTypes)
                        {
                            if (o.Value == inputType)
                            {
                                AdapterType = o;
                                break;
                            }
                        }
                    }, DispatcherPriority.Normal);
                }));
        }
    }
}
