/*
 * Simulates a photodiode sensor with a switchable input filter. It overrides the base members that
 * would talk to hardware, so readings are random numbers and wavelength, responsivity, zero
 * offset, bandwidth and ranges come from constants. Setter methods queue work on the owning
 * powermeter's actionQueue, and that work ends in updateSettings(true), which re-reads the
 * constants through the update* overrides. UI-bound properties change through the UI dispatcher
 * helpers when the powermeter is selected; otherwise the backing fields are written directly.
 * UpdateMeasurementValues passes each random reading through over/underrange checks and a
 * sliding-window average before publishing it.
 */
namespace Powermeter
{
    using System;
    using System.Linq;

    /// <summary>
    /// Class that inherits from PhotodiodeWithInputFilterState and represents a simulated power meter
    /// </summary>
    public class VirtualPhotoWithFilterState : PhotodiodeWithInputFilterState
    {
        /// <summary>
        /// Random seed to create a simulated measurement value
        /// </summary>
        private Random measRandom;

        /// <summary>
        /// Creates an instance of VirtualPhotoWithfilterState with given power meter, light channel and logger.
        /// </summary>
        /// <param name="powerMeter">The power meter to which belongs the sensor.</param>
        /// <param name="chIndex">The light channel on the power meter.</param>
        /// <param name="logger">The logger used for feedback.</param>
        public VirtualPhotoWithFilterState(PMDevice powerMeter, ushort chIndex, Thorlabs.PMGUI.BaseDevice.IMessenger logger) : base(powerMeter, null, chIndex, logger)
        {
            // Each sensor owns its generator, which UpdateMeasurementValues draws from.
            this.measRandom = new Random();
        }

        /// <summary>
        /// Sets the input filter of a photodiode sensor given the state.
        /// </summary>
        /// <param name="state">The state that represents the type of the filter.</param>
        public override void SetInputFilterState(Bandwidth state)
        {
            // The requested state is not used; the queued refresh re-reads settings, and
            // updateBandWidth always resolves to the low bandwidth.
            this.PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                this.updateSettings(true);
            }));
        }

        /// <summary>
        /// Fetches the measurement value from the sensor.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            // The auto-range stopwatch restarts every 250 ms in auto mode, or whenever the range
            // list is empty. No range switching happens here.
            if ((this.autoRange && this.watchAutoRange.Elapsed.TotalMilliseconds >= 250.0) || this.MeasurementValueRangesForCompute.Count == 0)
            {
                this.watchAutoRange.Restart();
            }

            // fetch measurement value
            if (!this.PowerMeter.IsConnected())
            {
                // Returns before any value is generated when the powermeter reports it is
                // disconnected, so the last published value stays in place.
                return;
            }

            // Next(10, 100) returns 10 to 99, so readings fall between 1.0e-5 and 9.9e-5.
            double measInstant = this.measRandom.Next(10, 100) * 0.000001;
            // A reading above the current upper bound becomes +Infinity. For example, with an
            // upper bound of 5e-5, a draw of 7e-5 is stored as +Infinity.
            if (measInstant > this.CurrentMeasurementValue.UpperBound)
            {
                measInstant = double.PositiveInfinity;
            }

            // Underrange is flagged as −Infinity only when the active range is the first entry of
            // the range list and the reading is below the lower bound.
            if (this.MeasurementValueRangesForCompute.Count > 0 && this.realMeasurementValueRange.Key.Equals(this.MeasurementValueRangesForCompute[0].Key) && measInstant < this.CurrentMeasurementValue.LowerBound)
            {
                measInstant = double.NegativeInfinity;
            }

            bool dataReady = false;
            // Infinities count as valid readings. A NaN would be published only after 1000 ms
            // without a valid value, which refreshes the last value at most once per second.
            if (!double.IsNaN(measInstant))
            {
                this.LastMeasurementValidValue = measInstant;
                dataReady = true;
                this.watchValidValue.Restart();
            }
            else if (this.watchValidValue.ElapsedMilliseconds >= 1000)
            {
                this.LastMeasurementValidValue = measInstant;
                dataReady = true;
                this.watchValidValue.Restart();
            }

            if (dataReady)
            {
                if (!this.PowerMeter.IsConnected())
                {
                    return;
                }

                // The zero offset is subtracted only for powermeters that are neither PM400 nor
                // PMAnalog.
                double measValue = this.LastMeasurementValidValue;
                if (!((object)this.PowerMeter is PM400) && !((object)this.PowerMeter is PMAnalog))
                {
                    measValue -= this.zeroOffsetValue;
                }

                this.HandleAveragingFeedback();

                // This is a sliding window: the newest reading is appended and the oldest ones are
                // removed until the count fits. For example, with Averaging 3, [a, b, c] plus d
                // becomes [b, c, d], averaged as (b + c + d) / 3.
                this.averagingCurrentHelperList.Add(measValue);
                while (this.averagingCurrentHelperList.Count > this.Averaging.Value)
                {
                    this.averagingCurrentHelperList.RemoveAt(0);
                }

                // Nothing is published until the window is full, so the first Averaging − 1
                // readings produce no new value. With Averaging 0 the window is emptied and 0 / 0
                // gives NaN.
                if (this.averagingCurrentHelperList.Count == this.Averaging.Value)
                {
                    double newMeasurement = this.averagingCurrentHelperList.Sum() / this.Averaging.Value;
                    // The order matters: the average is stored first, the derived values and the
                    // value type are worked out from it, and only then is MeasurementValue added
                    // to the helper list.
                    this.CurrentMeasurementValue.Value = newMeasurement;
                    this.determineAdditionalMeasurementValuesGivenLastCurrentValue(newMeasurement);
                    this.determineNewMeasurementValueType();
                    this.AddDataToHelperList(this.MeasurementValue);
                }

                if (this.PowerMeter.Selected)
                {
                    // Overall maximum and minimum are tracked only while the owning powermeter is
                    // selected.
                    this.UpdateOverallMaxMin();
                }
            }
        }

        /// <summary>
        /// Updates the input filter state (bandwidth) of the sensor.
        /// </summary>
        /// <param name="sendSettingsToGUI">Indicates whether to send the settings (values) to the GUI or not.</param>
        /// <returns>True if the bandwidth changed, false otherwise.</returns>
        public override bool updateBandWidth(bool sendSettingsToGUI = true)
        {
            // The filter state is fixed at 1, which maps to the low bandwidth. The first call made
            // while another state is set returns true; later calls return false.
            int filterState = 1;
            bool edited = false;
            Bandwidth bandwidth = filterState != 0 ? Bandwidth.low : Bandwidth.high;
            if (this.InputFilterState == bandwidth)
            {
                return edited;
            }

            edited = true;
            // When the settings are not sent, the change is reported but InputFilterState is left
            // as it was.
            if (!sendSettingsToGUI)
            {
                return edited;
            }

            this.InputFilterState = bandwidth;
            return edited;
        }

        /// <summary>
        /// Updates the wavelength given the wavelength and call updateSettings function based on result.
        /// </summary>
        /// <param name="wl">The wavelength that was set.</param>
        public override void SetWavelength(double wl)
        {
            this.PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                this.updateSettings(true);
            }));
        }

        /// <summary>
        /// Responsible for updating the wavelength and responsivity.
        /// </summary>
        /// <param name="sendSettingsToGUI">Indicates whether to send the settings (values) to the GUI or not.</param>
        /// <returns>True if wavelength value changed, false otherwise.</returns>
        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool edited = false;
            // The wavelength is fixed at 630 within bounds of 400 to 1100, so the reset branch
            // below is not reached with these values.
            double wavelengthLowerBound = 400.0;
            double wavelengthUpperBound = 1100.0;

            // get wavelength
            double wavelength = 630.0;
            if (wavelength < wavelengthLowerBound || wavelength > wavelengthUpperBound)
            {
                // reset wl
                this.device.setWavelength(wavelengthLowerBound, this.ChannelIndex);
                wavelength = wavelengthLowerBound;
            }

            // When value and bounds already match, this returns false without checking
            // responsivity.
            if (this.Wavelength.Value == wavelength && this.Wavelength.LowerBound == wavelengthLowerBound && this.Wavelength.UpperBound == wavelengthUpperBound)
            {
                // Wavelength has not changed -> exit method
                return edited;
            }
            else
            {
                edited = true;

                // For a selected powermeter the bound Wavelength property is replaced on the UI
                // dispatcher; otherwise only the backing field changes.
                if (sendSettingsToGUI)
                {
                    // Send new value to UI
                    if (this.PowerMeter.Selected)
                    {
                        Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(new Action(() =>
                        {
                            this.Wavelength = new Thorlabs.PMGUI.BaseDevice.LimitedDouble() { Value = wavelength, LowerBound = wavelengthLowerBound, UpperBound = wavelengthUpperBound };
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    else
                    {
                        this.wavelength = new Thorlabs.PMGUI.BaseDevice.LimitedDouble() { Value = wavelength, LowerBound = wavelengthLowerBound, UpperBound = wavelengthUpperBound };
                    }
                }

                // Here edited is always true, so this reduces to the sendSettingsToGUI test and
                // returns before responsivity is updated.
                if (!sendSettingsToGUI & edited)
                {
                    return edited;
                }
            }

            // Responsivity is fixed at 1.0. After the first update it matches, so a later call
            // returns only the wavelength result.
            double tempResponsivity = 1.0;
            if (this.currentlySetResponsivity == tempResponsivity)
            {
                // Responsivity did not change
                return edited;
            }

            edited = true;
            this.currentlySetResponsivity = tempResponsivity;
            return edited;
        }

        /// <summary>
        /// Sets the active range with the value given, calls updateSettings after.
        /// </summary>
        /// <param name="keyRange">The value of the new range.</param>
        public override void SetMeasurementValueRange(Thorlabs.PMGUI.BaseDevice.KeyDouble keyRange)
        {
            // The range value is captured before queuing, so the queued action uses the value as
            // it was at call time.
            double range = keyRange.Value;

            this.PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                // Current and voltage modes skip the sensor-specific range step. Every mode then
                // looks up the active range using the value rounded to 9 decimals; for example,
                // 4.2000000001e-4 is looked up as 0.00042.
                if (!this.measurementType.Equals("Current") && !this.measurementType.Equals("Voltage"))
                {
                    // The type check is made on the powermeter's current Sensor, not on this
                    // instance.
                    if ((object)this.PowerMeter.Sensor is Photodiode)
                    {
                        this.setRangeForPhotodiode(range);
                    }
                    else if ((object)this.PowerMeter.Sensor is Thermopile)
                    {
                        this.setRangeForThermopile(range);
                    }
                    else if ((object)this.PowerMeter.Sensor is Pyro)
                    {
                        this.setRangeForPyrosensor(range);
                    }
                }

                this.realMeasurementValueRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.MeasurementValueRangesForCompute, Math.Round(range, 9));
                this.updateSettings(true);
            }));
        }

        /// <summary>
        /// Sets the range for a photodiode.
        /// </summary>
        /// <param name="range">The range which needs to be sent to the senosr.</param>
        public override void setRangeForPhotodiode(double range)
        {
            double tempRange;
            // Scales the range by responsivity and keeps 99 % of it. Non-PM16X meters also divide
            // by 10^(Attenuation / 10). For example, range 1e-3, responsivity 0.5 and attenuation
            // 10 give 1e-3 × 0.5 / 10 × 0.99 = 4.95e-5.
            if (((object)this.PowerMeter).GetType() == typeof(PM16X))
            {
                // 99 for safety margin
                tempRange = ((range * this.currentlySetResponsivity) * 99) / 100;
            }
            else
            {
                // 99 for safety margin
                tempRange = ((range * this.currentlySetResponsivity) / Math.Pow(10, this.Attenuation.Value / 10)) * 99 / 100;
            }

            // A dBm range is first converted to watts with 10^(range / 10) / 1000, so 0 dBm
            // becomes 1e-3 before the same responsivity, attenuation and 99 % scaling.
            if (this.measurementType.Equals("PowerdBm"))
            {
                if (((object)this.PowerMeter).GetType() == typeof(PM16X))
                {
                    tempRange = (((Math.Pow(10, range / 10) / 1000) * this.currentlySetResponsivity) * 99) / 100;
                }
                else
                {
                    tempRange = (((Math.Pow(10, range / 10) / 1000) * this.currentlySetResponsivity) / Math.Pow(10, this.Attenuation.Value / 10)) * 99 / 100;
                }
            }
            else if (this.measurementType.Equals("Irradiance"))
            {
                // In irradiance mode the power-based value is multiplied by BeamArea / 100.
                tempRange = (tempRange * this.BeamArea) / 100;
            }
        }

        /// <summary>
        /// Starts the zero adjust procedure for the sensor.
        /// </summary>
        public override void StartZeroAdjust()
        {
            // The flag is cleared at once on the caller's thread. It is set back to true on the UI
            // dispatcher at the end of the queued action, whatever the outcome.
            this.ZeroAdjustNotRunning = false;
            this.PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                string serialNumberUnique = string.IsNullOrEmpty(this.PowerMeter.CustomName) ? this.SerialNumber : this.PowerMeter.CustomName;
                this.logger.SaveOnLogfile(serialNumberUnique + " starting zero adjustment.");

                // An over- or underrange reading (infinite) skips the adjustment and only shows
                // "ZeroAdjustFail2" on the status bar.
                if (!double.IsInfinity(this.MeasurementValue))
                {
                    try
                    {
                        double oldZeroOffset;
                        this.device.getDarkOffset(out oldZeroOffset, 1);
                        // After the adjustment starts there is a 2.2 s wait, then up to three
                        // state polls 1 s apart, so at most about 5.2 s pass before the new offset
                        // is read.
                        this.device.startDarkAdjust(1);

                        System.Threading.Thread.Sleep(2200);
                        short darkAdjust = 1;
                        double newZeroOffset;
                        for (int i = 0; i < 3; i++)
                        {
                            this.device.getDarkAdjustState(out darkAdjust, 1);
                            if (darkAdjust == 0)
                            {
                                break;
                            }

                            System.Threading.Thread.Sleep(1000);
                        }

                        this.device.getDarkOffset(out newZeroOffset, 1);
                        // An offset that is still unchanged and nonzero counts as a failed
                        // adjustment and is thrown into the catch below; an unchanged offset of
                        // zero is accepted.
                        if (newZeroOffset == oldZeroOffset)
                        {
                            if (newZeroOffset != 0)
                            {
                                throw new System.Runtime.InteropServices.ExternalException();
                            }
                        }

                        this.updateSettings(true);
                    }
                    catch (System.Exception)
                    {
                        // Every exception in the adjustment, including those from the device
                        // calls, ends with a log entry and the "ZeroAdjustFail1" warning box.
                        this.logger.SaveOnLogfile("Exception start zero adjust");
                        this.logger.DisplayOnMessageBox("ZeroAdjustFail1", false, Prism.Logging.Category.Warn);
                    }
                }
                else
                {
                    this.logger.DisplayOnStatusBar("ZeroAdjustFail2", Prism.Logging.Category.Info, serialNumberUnique);
                }

                Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(new Action(() =>
                {
                    this.ZeroAdjustNotRunning = true;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }));
        }

        /// <summary>
        /// Resets the zero adjust.
        /// </summary>
        public override void ResetZeroAdjust()
        {
            this.PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                string serialNumberUnique = string.IsNullOrEmpty(this.PowerMeter.CustomName) ? this.SerialNumber : this.PowerMeter.CustomName;
                this.logger.SaveOnLogfile(serialNumberUnique + " reset zero adjustment.");

                try
                {
                    // A reset only waits 100 ms and re-reads settings; updateZeroingValue then
                    // brings the offset back to the fixed zero.
                    System.Threading.Thread.Sleep(100);
                    this.updateSettings(true);
                }
                catch (System.Exception)
                {
                    this.logger.SaveOnLogfile("Exception reset zero adjust");
                    this.logger.DisplayOnMessageBox("ZeroAdjustFail1", false, Prism.Logging.Category.Warn);
                }
            }));
        }

        /// <summary>
        /// Updates the zeroingValue and measurementValueRangesForCompute based on last read value.
        /// </summary>
        /// <param name="sendSettingsToGUI">Indicates if we need to send the data to UI.</param>
        /// <returns>Indicates if there were changes or not.</returns>
        public override bool updateZeroingValue(bool sendSettingsToGUI = true)
        {
            bool edited = false;
            // The offset is fixed at 0.0. The first call with a nonzero stored offset sets it to 0
            // and continues; later calls return false straight away.
            double currentZeroAdjust = 0.0;
            
            if (this.zeroOffsetValue == currentZeroAdjust)
            {
                return edited;
            }
            else
            {
                edited = true;
                this.zeroOffsetValue = currentZeroAdjust;
            }

            if (!sendSettingsToGUI)
            {
                return edited;
            }

            // Stays NaN when the measurement type is empty or not handled below, for example
            // "Energy".
            double valForCompute = double.NaN;
            double tempShowingFactorPower = 1.0;

            if (!string.IsNullOrEmpty(this.measurementType))
            {
                if (this.measurementType.Equals("Power"))
                {
                    if (!((object)this.PowerMeter).GetType().Equals(typeof(PM16X)))
                    {
                        // Power mode divides the offset by responsivity and, except on PM16X,
                        // multiplies by 10^(Attenuation / 10).
                        valForCompute = (currentZeroAdjust / this.currentlySetResponsivity) * Math.Pow(10, this.Attenuation.Value / 10);
                    }
                    else
                    {
                        valForCompute = currentZeroAdjust / this.currentlySetResponsivity;
                    }
                }
                else if (this.measurementType.Equals("PowerdBm"))
                {
                    if (!((object)this.PowerMeter).GetType().Equals(typeof(PM16X)))
                    {
                        valForCompute = (currentZeroAdjust / this.currentlySetResponsivity) * Math.Pow(10, this.Attenuation.Value / 10);
                    }
                    else
                    {
                        valForCompute = currentZeroAdjust / this.currentlySetResponsivity;
                    }

                    // Converts watts to dBm with 10 · log10(1000 · P). With the fixed offset of 0
                    // this gives −Infinity.
                    valForCompute = 10 * Math.Log10(1000 * valForCompute);
                }
                else if (this.measurementType.Equals("Voltage"))
                {
                    valForCompute = currentZeroAdjust;
                }
                else if (this.measurementType.Equals("Current"))
                {
                    valForCompute = currentZeroAdjust;
                }
                else if (this.measurementType.Equals("Irradiance"))
                {
                    // Irradiance mode divides the offset by responsivity × BeamArea / 100, further
                    // divided by the attenuation factor on non-PM16X meters.
                    double tempBeamArea = this.BeamArea / 100;
                    if (((object)this.PowerMeter).GetType() == typeof(PM16X))
                    {
                        tempShowingFactorPower = this.currentlySetResponsivity * tempBeamArea;
                    }
                    else
                    {
                        tempShowingFactorPower = (this.currentlySetResponsivity * tempBeamArea) / Math.Pow(10, this.Attenuation.Value / 10);
                    }

                    valForCompute = currentZeroAdjust / tempShowingFactorPower;
                }
            }

            // Get correct (measurement) unit and, if needed, a prefix (e.g. µA)
            string measurementUnitPrefix = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeMeasurementUnitPrefix(valForCompute, this.MeasurementUnit);
            double factorMeasurementUnitPrefix = Thorlabs.PMGUI.BaseDevice.MathRanges.GetFactorFromPrefix(measurementUnitPrefix);

            // The text is the value times the prefix factor, rounded to 3 decimals in the
            // localization culture, followed by a space, the prefix and the unit.
            string valueToSetAsString = Math.Round(valForCompute * factorMeasurementUnitPrefix, 3).ToString(WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture) + " " + measurementUnitPrefix + this.MeasurementUnit;

            Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(new Action(() =>
            {
                // Emptying the range list makes the next UpdateMeasurementValues restart the
                // auto-range stopwatch, and makes updateConfiguredRangeValue rebuild the ranges.
                this.MeasurementValueRangesForCompute.Clear();
                this.ZeroAdjust = valueToSetAsString;
            }), System.Windows.Threading.DispatcherPriority.Background);

            return edited;
        }

        /// <summary>
        /// Sets the current range to auto or manual depending on the parameter that's sent and call updateSettings after.
        /// </summary>
        /// <param name="auto">Auto Range to be set.</param>
        public override void SetAutoRange(bool auto)
        {
            this.PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                // Logs the request, forwards it to the device when one exists, waits 500 ms, then
                // re-reads settings. updateMeasurementRanges then sets auto range back to its
                // fixed true.
                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : set current auto range to " + auto.ToString());
                this.device?.setCurrentAutoRange(auto, this.ChannelIndex);
                System.Threading.Thread.Sleep(500);
                this.updateSettings(true);
            }));
        }

        /// <summary>
        /// Gets the value set for MeasurementRange.
        /// </summary>
        public override void updateConfiguredRangeValue()
        {
            // With an empty range list, the ranges are rebuilt and the device is not asked for its
            // current range.
            if (this.MeasurementValueRangesForCompute.Count == 0)
            {
                this.updateMeasurementRanges(true);
                return;
            }

            this.device.getCurrentRange(0, out double currentRange, 1);
            // Ranges are recomputed only when the device range differs from currentRangeLocal.
            if (currentRange != this.currentRangeLocal)
            {
                var temp = this.calculateLocalRangeAndFactor(currentRange);
                double rangeForCompute = temp.Item1;

                double secondSize;
                this.device.getCurrentRange(1, out secondSize, 1);
                // The lower bound is minus 1 % of the device's second range value; for example,
                // 0.001 gives −1e-5.
                this.CurrentMeasurementValue.LowerBound = ((secondSize / 100) * -1);
                // PMAnalog, or PM400 with calibration data, picks the current, power and
                // irradiance ranges from the existing lists when the driver check passes. In all
                // other cases each range is computed from the size and its factor.
                if ((this.PowerMeter is PMAnalog) || ((this.PowerMeter is PM400) && (this.CalibrationData != null)))
                {
                    if (this.device.IsUsingTLPMDriver())
                    {
                        this.CurrentRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.CurrentRanges, this.CurrentMeasurementValue.UpperBound).Item1;
                        this.PowerRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.PowerRanges, this.PowerMeasurementValue.UpperBound).Item1;
                        this.IrradianceRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.IrradianceRanges, this.IrradianceMeasurementValue.UpperBound).Item1;
                    }
                    else
                    {
                        this.CurrentRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(secondSize, this.factorCurrentRange, 6.0, this.currentRangeLocal);
                        this.PowerRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(secondSize, this.factorPowerRange, 6.0, this.powerRangeLocal);
                        this.IrradianceRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(secondSize, this.factorIrradianceRange, 6.0, this.irradianceRangeLocal);
                    }
                }
                else
                {
                    this.CurrentRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(secondSize, this.factorCurrentRange, 6.0, this.currentRangeLocal);
                    this.PowerRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(secondSize, this.factorPowerRange, 6.0, this.powerRangeLocal);
                    this.IrradianceRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(secondSize, this.factorIrradianceRange, 6.0, this.irradianceRangeLocal);
                }

                // The active range is matched at 9-decimal rounding and, for a selected
                // powermeter, pushed to the UI asynchronously.
                this.realMeasurementValueRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.MeasurementValueRangesForCompute, Math.Round(rangeForCompute, 9));
                if (this.PowerMeter.Selected)
                {
                    Thorlabs.PMGUI.BaseDevice.Common.FireAsyncActionOnUI(new Action(() =>
                    {
                        this.MeasurementValueRange = this.realMeasurementValueRange;
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
        }

        /// <summary>
        /// Responsible for updating the all related measurement ranges - current, power, irradiance.
        /// </summary>
        /// <param name="sendSettingsToGUI">Indicates wheather to send the settings (values) to the GUI or not.</param>
        /// <returns>True if MeasurementRanges value was changed, false otherwise.</returns>
        public override bool updateMeasurementRanges(bool sendSettingsToGUI = true)
        {
            bool edited = false;
            // Auto range and range are fixed at true and 0.00042. A change is reported when either
            // differs from the sensor's current state.
            bool currentAutoRange = true;
            double currentRange = 0.00042;

            if ((this.AutoRange != currentAutoRange) || (this.CurrentMeasurementValue.UpperBound != currentRange))
            {
                edited = true;
            }

            // When the settings are not sent, only the change is reported and no range is built.
            if (!sendSettingsToGUI)
            {
                return edited;
            }

            // Calculate measurementRangeQuery and calculationFactorNew
            var ranges = this.calculateLocalRangeAndFactor(currentRange);
            double rangeForCompute = ranges.Item1;
            double calculationFactorNew = ranges.Item2;

            // The lower bound is −1 % of the fixed size on PM16X and −10 % otherwise: 0.000013 ×
            // −0.01 = −1.3e-7, or 0.000013 × −0.1 = −1.3e-6.
            double firstSize = 0.000013;
            if (((object)this.PowerMeter is PM16X))
            {
                this.CurrentMeasurementValue.LowerBound = firstSize * -0.01;
            }
            else
            {
                this.CurrentMeasurementValue.LowerBound = firstSize * -0.1;
            }

            if (this.MeasurementValueRangesForCompute.Count == 0)
            {
                // PM400, PMAnalog and PM16X build their list with SetupRangesForPM16X, and the
                // PM400 case includes VirtualPM400. Any other meter gets a list computed by
                // ComputeRange, which also returns the active range.
                if ((this.PowerMeter is PM400) || (this.PowerMeter is PMAnalog) || (this.PowerMeter is PM16X))
                {
                    this.SetupRangesForPM16X(rangeForCompute, calculationFactorNew, currentAutoRange);
                }
                else
                {
                    this.realMeasurementValueRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(firstSize, calculationFactorNew, 6.0, rangeForCompute, this.MeasurementValueRangesForCompute, this.MeasurementUnit);

                    if (this.PowerMeter.Selected)
                    {
                        Thorlabs.PMGUI.BaseDevice.Common.FireAsyncActionOnUI(new Action(() =>
                        {
                            this.AutoRange = currentAutoRange;
                            this.MeasurementValueRanges.Clear();
                            foreach (var range in this.MeasurementValueRangesForCompute)
                            {
                                this.MeasurementValueRanges.Add(range);
                            }

                            this.MeasurementValueRange = this.realMeasurementValueRange;
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    else
                    {
                        // An unselected powermeter updates only the backing auto-range field;
                        // MeasurementValueRanges is not copied.
                        this.autoRange = currentAutoRange;
                    }
                }
            }
            else
            {
                // With an existing list, only the active range is looked up again at 9-decimal
                // rounding.
                this.realMeasurementValueRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.MeasurementValueRangesForCompute, Math.Round(rangeForCompute, 9));
                if (this.PowerMeter.Selected)
                {
                    Thorlabs.PMGUI.BaseDevice.Common.FireAsyncActionOnUI(new Action(() =>
                    {
                        this.AutoRange = currentAutoRange;
                        this.MeasurementValueRange = this.realMeasurementValueRange;
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
                else
                {
                    this.autoRange = currentAutoRange;
                }
            }

            if ((this.PowerMeter is PMAnalog) || ((this.PowerMeter is PM400) && (this.CalibrationData != null)))
            {
                // A null device makes this comparison false, so each range is computed from the
                // fixed size and its factor.
                if (this.device?.IsUsingTLPMDriver() == true)
                {
                    this.CurrentRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.CurrentRanges, this.CurrentMeasurementValue.UpperBound).Item1;
                    this.PowerRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.PowerRanges, this.PowerMeasurementValue.UpperBound).Item1;
                    this.IrradianceRange = Thorlabs.PMGUI.BaseDevice.MathRanges.FindRespectiveListElement(this.IrradianceRanges, this.IrradianceMeasurementValue.UpperBound).Item1;
                }
                else
                {
                    this.CurrentRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(firstSize, this.factorCurrentRange, 6.0, this.currentRangeLocal);
                    this.PowerRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(firstSize, this.factorPowerRange, 6.0, this.powerRangeLocal);
                    this.IrradianceRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(firstSize, this.factorIrradianceRange, 6.0, this.irradianceRangeLocal);
                }
            }
            else
            {
                this.CurrentRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(firstSize, this.factorCurrentRange, 6.0, this.currentRangeLocal);
                this.PowerRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(firstSize, this.factorPowerRange, 6.0, this.powerRangeLocal);
                this.IrradianceRange = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeRange(firstSize, this.factorIrradianceRange, 6.0, this.irradianceRangeLocal);
            }

            return edited;
        }
    }
}
