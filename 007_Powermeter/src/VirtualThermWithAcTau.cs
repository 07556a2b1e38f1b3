/*
 * Simulates a thermopile power sensor with acceleration on top of ThermopileWithAccelerationTau.
 * updateMeasurementRanges and UpdateConfiguredRangeValue turn the device voltage range into
 * bounds, a selectable range list and range labels. UpdateMeasurementValues clamps each reading,
 * subtracts the zero offset where needed, averages it over Averaging samples and derives power,
 * dBm and irradiance from that average. currentlySetResponsivity must be current, since every
 * power value divides by it. Setting changes run later on the meter's actionQueue, and UI-bound
 * collections are refreshed only for the selected meter.
 */
using System;
using System.Linq;
using System.Windows.Threading;

using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    /// <summary>
    /// this class represents a specific Powermeter
    /// </summary>
    public class VirtualThermWithAcTau : ThermopileWithAccelerationTau
    {
        /// <summary>
        /// maximum step = (upper - lower) / <see cref="voltageRangeStepDiv"/>
        /// </summary>
        private const int voltageRangeStepDiv = 4;

        /// <summary>
        /// Factor and range inputs for the voltage and irradiance labels that
        /// MathRanges.ComputeRange produces in updateMeasurementRanges and
        /// UpdateConfiguredRangeValue; voltageRangeLocal is also compared with the device range to
        /// detect range switches.
        /// </summary>
        private double factorVoltageRange;
        private double factorIrradianceRange;
        private double voltageRangeLocal;
        private double irradianceRangeLocal;

        public VirtualThermWithAcTau(PMDevice powerMeter, IMessenger logger) : base(powerMeter, null, 1, logger)
        {
        }

        /// <summary>
        /// Returns true when the device's auto-range flag or set voltage range differs from the
        /// cached state. With sendSettingsToGUI false it stops after that check. Otherwise it sets
        /// the voltage lower bound, builds or searches the range list, syncs AutoRange and
        /// recomputes the range labels.
        /// </summary>
        public override bool updateMeasurementRanges(bool sendSettingsToGUI = true)
        {
            bool voltageAutoRange = false;
            bool rangesChanged = false;

            device?.getVoltageAutorange(out voltageAutoRange, ChannelIndex);
            double voltageRange = 0;
            device?.getVoltageRange(0, out voltageRange, ChannelIndex);

            if ((this.AutoRange != voltageAutoRange) || 
                (this.VoltageMeasurementValue.UpperBound != voltageRange))
            {
                rangesChanged = true;
            }
            if (!sendSettingsToGUI)
            {
                return rangesChanged;
            }

            //calculate range and factor from voltage range, which we get from device
            Tuple<double, double> localRangeFactor = calculateLocalRangeAndFactor(voltageRange);
            double localRange = localRangeFactor.Item1;
            double factor = localRangeFactor.Item2;

            double offsetVoltage = 0;
            device?.getVoltageRange(1, out offsetVoltage, ChannelIndex);

            //for PM16-121 the measurement value has a tenth of the resolution
            if ( this.PowerMeter is PM16X)
            {
                // Example: an offset of 0.5 gives a lower bound of −0.005 on PM16X and −0.05 on
                // other meters.
                VoltageMeasurementValue.LowerBound = offsetVoltage * -0.01;
            }
            else
            {
                VoltageMeasurementValue.LowerBound = offsetVoltage * -0.1;
            }

            // The range list is built only while it is empty, by a device-specific path; later
            // calls only search it.
            if (MeasurementValueRangesForCompute.Count == 0)
            {
                if ((this.PowerMeter is PM400) ||
                    (this.PowerMeter is PMAnalog))
                {
                    // PM400 and PMAnalog use the fixed 9-step voltage table.
                    setUpRangesForPM400_PM101_PM102(voltageAutoRange, localRange, factor);
                }
                else if(this.PowerMeter.GetType() == typeof(PM16X))
                {
                    // The exact type test sends only PM16X itself here; subclasses of it take the
                    // computed path below.
                    double inputCurrent = 0; //required for calculation of range values - TLPM returns no value for it
                    // Attribute 2 of the voltage range is passed to SetupRangesForPM16X as the
                    // input current.
                    device?.getVoltageRange(2, out inputCurrent, ChannelIndex);
                    SetupRangesForPM16X(voltageAutoRange, localRange, factor, offsetVoltage, inputCurrent);
                }
                else
                {
                    // Other meters get a computed list from the lowest range, the factor and steps
                    // of (upper − lower)/4.
                    realMeasurementValueRange = MathRanges.ComputeRange(offsetVoltage, factor, voltageRangeStepDiv, localRange, MeasurementValueRangesForCompute, this.MeasurementUnit);

                    if (this.PowerMeter.Selected)
                    {
                        // For the selected meter, AutoRange and the list are set on the UI thread.
                        // Otherwise only the backing field autoRange is updated, without going
                        // through the property.
                        Common.FireActionOnUI(() =>
                        {
                            AutoRange = voltageAutoRange;
                            MeasurementValueRanges.Clear();
                            foreach (KeyDouble value in MeasurementValueRangesForCompute)
                            {
                                MeasurementValueRanges.Add(value);
                            }
                            MeasurementValueRange = realMeasurementValueRange;
                        }, DispatcherPriority.Normal);
                    }
                    else
                    {
                        autoRange = voltageAutoRange;
                    }
                }
            }
            else
            {
                // The list already exists, so the current entry is searched with the same 9-digit
                // rounding used when entries were stored.
                realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(localRange, 9));
                if (this.PowerMeter.Selected)
                {
                    Common.FireAsyncActionOnUI(() =>
                    {
                        MeasurementValueRange = realMeasurementValueRange;
                        AutoRange = voltageAutoRange;
                    }, DispatcherPriority.Normal);
                }
                else
                {
                    autoRange = voltageAutoRange;
                }
            }

            // Range labels come from tuple lookups for PMAnalog and calibrated PM400 on the TLPM
            // driver; all other cases compute them from the cached factors and ranges.
            if ((this.PowerMeter is PMAnalog) ||
                ((PowerMeter is PM400) && (CalibrationData != null)))
            {
                if (device?.IsUsingTLPMDriver() == true)
                {
                    VoltageRange = MathRanges.FindRespectiveListElement(VoltageRanges, VoltageMeasurementValue.UpperBound).Item1;
                    PowerRange = MathRanges.FindRespectiveListElement(PowerRanges, PowerMeasurementValue.UpperBound).Item1;
                    IrradianceRange = MathRanges.FindRespectiveListElement(IrradianceRanges, IrradianceMeasurementValue.UpperBound).Item1;
                }
                else
                {
                    VoltageRange = MathRanges.ComputeRange(offsetVoltage, factorVoltageRange, voltageRangeStepDiv, voltageRangeLocal);
                    PowerRange = MathRanges.ComputeRange(offsetVoltage, factorPowerRange, voltageRangeStepDiv, powerRangeLocal);
                    IrradianceRange = MathRanges.ComputeRange(offsetVoltage, factorIrradianceRange, voltageRangeStepDiv, irradianceRangeLocal);
                }
            }
            else
            {
                VoltageRange = MathRanges.ComputeRange(offsetVoltage, factorVoltageRange, voltageRangeStepDiv, voltageRangeLocal);
                PowerRange = MathRanges.ComputeRange(offsetVoltage, factorPowerRange, voltageRangeStepDiv, powerRangeLocal);
                IrradianceRange = MathRanges.ComputeRange(offsetVoltage, factorIrradianceRange, voltageRangeStepDiv, irradianceRangeLocal);
            }

            return rangesChanged;
        }

        /// <summary>
        /// Per polling cycle it re-reads the range in auto-range mode, takes the last seen reading,
        /// maps out-of-range values to ±∞ and applies the NaN hold. It then feeds a moving average
        /// from which all derived values and the main display value are computed.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            base.UpdateMeasurementValues();
            // In auto-range the device may switch ranges itself, so the configured range is
            // re-read at most every 250 ms. An empty list forces the read, which then builds the
            // list.
            if ((this.autoRange && 
                 (this.watchAutoRange.Elapsed.TotalMilliseconds >= 250)) || 
                 this.MeasurementValueRangesForCompute.Count == 0)
            {
                UpdateConfiguredRangeValue();
                this.watchAutoRange.Restart();
            }

            //could have been shut off while updating values
            if(!(PowerMeter.IsConnected()))
            {
                return;
            }

            double voltage = getLastSeenMeasurementValue();
            // Over-range becomes +∞. Under-range becomes −∞ only while the first list entry is
            // selected (for the fixed PM400 table, the smallest range); in other ranges a value
            // below the lower bound is kept as is.
            if (voltage > VoltageMeasurementValue.UpperBound)
            {
                voltage = double.PositiveInfinity;
            }
            if (this.MeasurementValueRangesForCompute.Count > 0 &&
                this.realMeasurementValueRange.Key.Equals(MeasurementValueRangesForCompute[0].Key) &&
                voltage < VoltageMeasurementValue.LowerBound)
            {
                voltage = double.NegativeInfinity;
            }

            // A number is accepted at once, while NaN is accepted only 1000 ms after the last
            // accepted value. Example: NaN 400 ms after a valid reading is ignored, and NaN at
            // 1100 ms is shown.
            bool update = false;
            if (!Double.IsNaN(voltage))
            {
                LastMeasurementValidValue = voltage;
                update = true;
                watchValidValue.Restart();
            }
            else
            {
                if (watchValidValue.ElapsedMilliseconds >= 1000)
                {
                    LastMeasurementValidValue = voltage;
                    update = true;
                    watchValidValue.Restart();
                }
            }

            if (update)
            {
                if (!(this.PowerMeter.IsConnected()))
                {
                    return;
                }

                double calculationValue = this.LastMeasurementValidValue; //average already used

                //zero offset must be subtracted for power sensors
                if (!((this.PowerMeter is PM400) || (this.PowerMeter is PMAnalog)))
                {
                    // The offset is subtracted for every meter except PM400 and PMAnalog.
                    calculationValue = calculationValue - zeroOffsetValue;
                }

                HandleAveragingFeedback();
                // Moving average over a window of Averaging.Value samples, dropping the oldest
                // ones. Example with Averaging 3: the samples 1, 2, 3 give 2, and a next sample of
                // 6 gives (2 + 3 + 6)/3 ≈ 3.67.
                averagingVoltageHelperList.Add(calculationValue);
                while (averagingVoltageHelperList.Count > Averaging.Value)
                {
                    averagingVoltageHelperList.RemoveAt(0);
                }

                // A value appears only once the window is full, so the first Averaging − 1 samples
                // after a start produce no output.
                if (averagingVoltageHelperList.Count == Averaging.Value)
                {
                    double averageMeasurementValueHelper = averagingVoltageHelperList.Sum() / Averaging.Value;
                    this.VoltageMeasurementValue.Value = averageMeasurementValueHelper;
                    this.determineAdditionalMeasurementValuesGivenLastBaseValue(averageMeasurementValueHelper);

                    // Must follow the line above, because the main value is picked from the values
                    // just derived from the average.
                    this.determineNewMeasurementValueType();

                    AddDataToHelperList(MeasurementValue);
                }

                if (this.PowerMeter.Selected)
                {
                    this.UpdateOverallMaxMin();
                }
            }
        }

        /// <summary>
        /// Shows the main value chosen by measurementType, with the voltage fill of the current
        /// range as a percentage shared by all types. Example: 0.05 V in a 0.2 V range gives 25. An
        /// unknown type leaves the main value unchanged.
        /// </summary>
        public override void determineNewMeasurementValueType()
        {
            double percentage = Math.Round(VoltageMeasurementValue.Value / VoltageMeasurementValue.UpperBound * 100, 2);
            if (this.measurementType.Equals("Voltage"))
            {
                setMainMeasurementValue(VoltageMeasurementValue, "V", percentage);
            }
            else if (this.measurementType.Equals("Power"))
            {
                setMainMeasurementValue(PowerMeasurementValue, "W", percentage);
            }
            else if (this.measurementType.Equals("PowerdBm"))
            {
                setMainMeasurementValue(PowerdBmMeasurementValue, "dBm", percentage);
            }
            else if (this.measurementType.Equals("Irradiance"))
            {
                setMainMeasurementValue(IrradianceMeasurementValue, "W/cm²", percentage);
            }
        }

        /// <summary>
        /// determines the "other" measurement values (=not the main measurement value), based on the base measurement value
        /// </summary>
        public override void determineAdditionalMeasurementValuesGivenLastBaseValue(double baseMeasurementValue)
        {
            // Example: 0.1 V at a responsivity of 0.5 V/W gives 0.2 W, and 10 dB attenuation
            // multiplies that by 10 to 2 W. The exact PM16X type skips the attenuation factor.
            double lastCalculatedDoubleAverageHelper = baseMeasurementValue;
            double power = lastCalculatedDoubleAverageHelper / this.currentlySetResponsivity;
            if (!(this.PowerMeter.GetType().Equals(typeof(PM16X))))
            {
                //attenuator is not supported for PM16-121
                power = power * Math.Pow(10, (Attenuation.Value / 10));  //is "1" if attenuator is turned off
            }
            PowerMeasurementValue.Value = power;
            if (power > 0)
            {
                // dBm = 10·log10(power in mW); 2 W = 2000 mW gives about 33.01 dBm. Zero or
                // negative power has no logarithm and shows as −∞.
                double powerdBm = 10 * Math.Log10(power * 1000);
                PowerdBmMeasurementValue.Value = powerdBm;
            }
            else
            {
                PowerdBmMeasurementValue.Value = Double.NegativeInfinity;
            }
            // Power divided by BeamArea, times 100; e.g. 2 W over a BeamArea of 50 gives 4 W/cm².
            double irradiance = power / this.BeamArea * 100;
            IrradianceMeasurementValue.Value = irradiance;
        }

        /// <summary>
        /// Appends the entries, so it must be called with an empty list, as updateMeasurementRanges
        /// ensures. The table is ascending, so entry 0 is the smallest range. AutoRange is synced
        /// the same way as in updateMeasurementRanges.
        /// </summary>
        public override void setUpRangesForPM400_PM101_PM102(bool autoRangeActive, double localRange, double factor)
        {
            ushort numOfMeasVoltageRanges = 9;
            double[] arrMeasVoltageRanges = new double[numOfMeasVoltageRanges];
            //are always the same. fixed voltage ranges in the PM400,PM190 - copied in C# occurences
            arrMeasVoltageRanges[0] = 0.0020123;
            arrMeasVoltageRanges[1] = 0.0040123;
            arrMeasVoltageRanges[2] = 0.010123;
            arrMeasVoltageRanges[3] = 0.020123;
            arrMeasVoltageRanges[4] = 0.040123;
            arrMeasVoltageRanges[5] = 0.10123;
            arrMeasVoltageRanges[6] = 0.20123;
            arrMeasVoltageRanges[7] = 0.40123;
            arrMeasVoltageRanges[8] = 1.0123;
            // Each voltage range is divided by the factor and, for dBm, converted with
            // 10·log10(1000·x). Example: factor 0.5 turns 0.0020123 V into 0.0040246 W, about 6.05
            // dBm.
            for (int i = 0; i < numOfMeasVoltageRanges; i++)
            {
                double curVoltageValue = arrMeasVoltageRanges[i];
                double curMeasurementValue = curVoltageValue / factor;
                if (MeasurementUnit.Equals("dBm"))
                {
                    curMeasurementValue = 10 * Math.Log10(1000 * curMeasurementValue);
                }
                string curMeasurementValueAsString = MathRanges.ComputeDoubleRangeToString(curMeasurementValue, MeasurementUnit);
                MeasurementValueRangesForCompute.Add(new KeyDouble() { Key = curMeasurementValueAsString, Value = Math.Round(curMeasurementValue, 9) });
            }

            //search for respective list element
            realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(localRange, 9));

            if (this.PowerMeter.Selected)
            {
                Common.FireAsyncActionOnUI(() =>
                {
                    AutoRange = autoRangeActive;

                    this.MeasurementValueRanges.Clear();
                    foreach (KeyDouble value in MeasurementValueRangesForCompute)
                    {
                        this.MeasurementValueRanges.Add(value);
                    }
                    this.MeasurementValueRange = realMeasurementValueRange;
                }, DispatcherPriority.Normal);
            }
            else
            {
                autoRange = autoRangeActive;
            }
        }

        /// <summary>
        /// Re-reads the thermopile responsivity and caches it in currentlySetResponsivity, the
        /// divisor of every power value. The base update always runs with GUI settings. When the
        /// caller passed false and the base already reported a change, the read is skipped. Returns
        /// true if either part changed.
        /// </summary>
        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool rangesChanged = base.updateWavelengthOrResponsivity(true);
            if (!sendSettingsToGUI && rangesChanged)
            {
                return rangesChanged;
            }

            double response = 0;
            device?.getThermopileResponsivity(0, out response, ChannelIndex);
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
        /// Queued on the actionQueue: logs the change, sets auto range on the device, waits 500 ms
        /// and only then runs updateSettings to re-read the configuration.
        /// </summary>
        public override void SetAutoRange(bool auto)
        {
            PowerMeter.actionQueue.Enqueue(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set voltage auto range to " + auto.ToString());
                device?.setVoltageAutoRange(auto, ChannelIndex);
                System.Threading.Thread.Sleep(500);
                this.updateSettings();
            });
        }

        /// <summary>
        /// Rebuilds everything when the list is empty. Otherwise it acts only when the device's set
        /// voltage range differs from voltageRangeLocal. In that case it sets the lower bound to
        /// −offset/100 for every meter (0.5 gives −0.005), recomputes the labels and selects the
        /// matching list entry.
        /// </summary>
        public override void UpdateConfiguredRangeValue()
        {
            if (MeasurementValueRangesForCompute.Count == 0)
            {
                updateMeasurementRanges();
                return;
            }

            double newRange = 0;
            device?.getVoltageRange(0, out newRange, ChannelIndex);
            if (newRange != voltageRangeLocal)
            {
                //calculate range and factor from voltage range, which we get from device
                Tuple<double, double> localRangeFactor = calculateLocalRangeAndFactor(newRange);
                double localRange = localRangeFactor.Item1;

                double offsetVoltage = 0;
                device?.getVoltageRange(1, out offsetVoltage, ChannelIndex);

                VoltageMeasurementValue.LowerBound = (offsetVoltage / 100) * (-1);

                if ((this.PowerMeter is PMAnalog) ||
                    ((PowerMeter is PM400) && (CalibrationData != null)))
                {
                    if (device?.IsUsingTLPMDriver() == true)
                    {
                        VoltageRange = MathRanges.FindRespectiveListElement(VoltageRanges, VoltageMeasurementValue.UpperBound).Item1;
                        PowerRange = MathRanges.FindRespectiveListElement(PowerRanges, PowerMeasurementValue.UpperBound).Item1;
                        IrradianceRange = MathRanges.FindRespectiveListElement(IrradianceRanges, IrradianceMeasurementValue.UpperBound).Item1;
                    }
                    else
                    {
                        VoltageRange = MathRanges.ComputeRange(offsetVoltage, factorVoltageRange, voltageRangeStepDiv, voltageRangeLocal);
                        PowerRange = MathRanges.ComputeRange(offsetVoltage, factorPowerRange, voltageRangeStepDiv, powerRangeLocal);
                        IrradianceRange = MathRanges.ComputeRange(offsetVoltage, factorIrradianceRange, voltageRangeStepDiv, irradianceRangeLocal);
                    }
                }
                else
                {
                    VoltageRange = MathRanges.ComputeRange(offsetVoltage, factorVoltageRange, voltageRangeStepDiv, voltageRangeLocal);
                    PowerRange = MathRanges.ComputeRange(offsetVoltage, factorPowerRange, voltageRangeStepDiv, powerRangeLocal);
                    IrradianceRange = MathRanges.ComputeRange(offsetVoltage, factorIrradianceRange, voltageRangeStepDiv, irradianceRangeLocal);
                }
                realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(localRange, 9));

                if (this.PowerMeter.Selected)
                {
                    Common.FireAsyncActionOnUI(() =>
                    {
                        this.MeasurementValueRange = realMeasurementValueRange;
                    }, DispatcherPriority.Normal);
                }
            }
        }

        /// <summary>
        /// Always reports no change, so the simulated acceleration mode changes only through
        /// SetThermopileAcceleration.
        /// </summary>
        public override bool updateThermopileAcceleration(bool sendSettingsToGUI = true)
        {
            return false;
        }

        /// <summary>
        /// Queued: logs the change, stores the mode locally without any device call, then runs
        /// updateSettings.
        /// </summary>
        public override void SetThermopileAcceleration(bool newAccelerationMode)
        {
            PowerMeter.actionQueue.Enqueue(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set acceleration mode to " + newAccelerationMode.ToString());
                this.AccelerationMode = newAccelerationMode;
                this.updateSettings();
            });
        }

        protected override void ProofSensorConnection()
        {
            //virtual does not need to check a connection
        }
    }
}
