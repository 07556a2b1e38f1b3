/*
 * Implements a four-quadrant channel built without its own TLPMX object, since the base receives
 * null and channel 1, so its device calls are guarded by null checks. UpdateMeasurementValues
 * takes the last seen voltage, turns out-of-range readings into infinities and reads the beam
 * positions. It feeds both into a sliding average of Averaging.Value samples, from which the
 * voltage, the positions and the derived values are published. The two analog-output-slope members
 * act only when a device using the TLPM driver is present.
 */
using System;
using System.Linq;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
	public class Virtual4Q : FourQuadrant
	{
		public Virtual4Q(PMDevice powerMeter, IMessenger logger) : base(powerMeter, null, 1, logger)
        { }

        public override void UpdateMeasurementValues()
        {
            // The configured range is refreshed at most every 250 ms while auto-ranging, and at
            // once when no ranges are known yet.
            if ((autoRange && watchAutoRange.Elapsed.TotalMilliseconds >= 250) || MeasurementValueRangesForCompute.Count == 0)
            {
                UpdateConfiguredRangeValue();
                watchAutoRange.Restart();
            }

            if (!PowerMeter.IsConnected()) return;

            double oldValidValue = getLastSeenMeasurementValue();

            double posX = 0;
            double posY = 0;
            // With no device, the positions stay 0; the readings are divided by 1000 before use.
            device?.meas4QPositions(out posX, out posY, (ushort)ChannelIndex);
            posX /= 1000;
            posY /= 1000;

            // An invalid last voltage also invalidates the positions read with it.
            if (double.IsNaN(oldValidValue) || double.IsInfinity(oldValidValue))
            { posX = double.NaN; posY = double.NaN; }

            RestartMeasurement("Voltage");

            // A reading above the upper voltage bound becomes +Infinity. A reading below the lower
            // bound becomes -Infinity only when the real range is the first entry of
            // MeasurementValueRangesForCompute.
            if (oldValidValue > VoltageMeasurementValue.UpperBound)
            {
                oldValidValue = double.PositiveInfinity;
            }
            if (MeasurementValueRangesForCompute.Count > 0 && realMeasurementValueRange.Key.Equals(MeasurementValueRangesForCompute[0].Key)
                && oldValidValue < VoltageMeasurementValue.LowerBound)
            {
                oldValidValue = double.NegativeInfinity;
            }

            bool resetHelperList = false;

            // Non-NaN values, infinities included, are taken at once. A NaN is taken only after
            // 1000 ms without an accepted value; until then nothing is published and the previous
            // LastMeasurementValidValue stays.
            if (!double.IsNaN(oldValidValue))
            {
                LastMeasurementValidValue = oldValidValue;
                resetHelperList = true;
                watchValidValue.Restart();
            }
            else if (watchValidValue.ElapsedMilliseconds >= 1000)
            {
                LastMeasurementValidValue = oldValidValue;
                resetHelperList = true;
                watchValidValue.Restart();
            }

            if (resetHelperList)
            {
                if (!PowerMeter.IsConnected())
                {
                    return;
                }

                double rawMeasurementValue = LastMeasurementValidValue;
                // The zero offset is subtracted except on PM400 and PMAnalog.
                if (!(PowerMeter is PM400 || PowerMeter is PMAnalog))
                    rawMeasurementValue -= zeroOffsetValue;

                HandleAveragingFeedback();

                averagingVoltageHelperList.Add(rawMeasurementValue);
                averagingPositionHelperList.Add(new Tuple<float, float>((float)posX, (float)posY));

                // The two lists are trimmed together so their entries stay paired. With
                // Averaging.Value set to 4, nothing is published until the fourth accepted sample,
                // and after that each sample yields the mean of the latest four.
                while (averagingVoltageHelperList.Count > Averaging.Value)
                {
                    averagingVoltageHelperList.RemoveAt(0);
                    averagingPositionHelperList.RemoveAt(0);
                }

                if (averagingVoltageHelperList.Count == Averaging.Value)
                {
                    double newMeasurementValue = averagingVoltageHelperList.Sum() / Averaging.Value;

                    VoltageMeasurementValue.Value = newMeasurementValue;

                    determineAdditionalMeasurementValuesGivenLastBaseValue(newMeasurementValue);

                    double newPosX = averagingPositionHelperList.Sum(item => item.Item1) / Averaging.Value;
                    double newPosY = averagingPositionHelperList.Sum(item => item.Item2) / Averaging.Value;

                    PosXMeasurementValue.Value = newPosX;
                    PosYMeasurementValue.Value = newPosY;

                    //if the Analog Odule is connected change the analog voltage
                    if(PowerMeter is PMAnalog)
                    {
                        if(device?.IsUsingTLPMDriver() == true && (AnalogVoltageValue != null) && (AnalogResponsivity != null))
                        {
                            // The analog voltage is AnalogResponsivity times the power value,
                            // clamped to the AnalogVoltageValue bounds; for example, 2 × 3 = 6
                            // with an upper bound of 5 gives 5.
                            double analogResp = AnalogResponsivity.Value * PowerMeasurementValue.Value;

                            if (analogResp > AnalogVoltageValue.UpperBound)
                                analogResp = AnalogVoltageValue.UpperBound;
                            if (analogResp < AnalogVoltageValue.LowerBound)
                                analogResp = AnalogVoltageValue.LowerBound;

                            AnalogVoltageValue.Value = analogResp;
                        }
                    }

                    determineNewMeasurementValueType();

                    AddDataToHelperList(MeasurementValue, newPosX, newPosY);
                }
                // Max/min totals are updated on each accepted sample of the selected meter, even
                // before the averaging window is full.
                if (PowerMeter.Selected)
                    UpdateOverallMaxMin();
            }
        }

        /// <summary>
        /// Reads the current slope and its range, then on the UI thread sets
        /// PositonAnalogOutputSlope and appends it to PositonAnalogOutputSlopes if no entry has the
        /// same Value; the result is false in every case.
        /// </summary>
        public override bool updatePosAnalogOutputSlope()
        {
            double analogresp;
            if (device?.IsUsingTLPMDriver() == true)
            {
                device.getPositionAnalogOutputSlope(0, out analogresp, (ushort)ChannelIndex);

                double posAnalogOutputSlopeMin;
                double posAnalogOutputSlopeMax;
                device.getPositionAnalogOutputSlopeRange(out posAnalogOutputSlopeMin, out posAnalogOutputSlopeMax, (ushort)ChannelIndex);
                PositonAnalogOutputSlopeMin = posAnalogOutputSlopeMin;
                PositonAnalogOutputSlopeMax = posAnalogOutputSlopeMax;

                Common.FireActionOnUI(new Action(() =>
                {
                    PositonAnalogOutputSlope = GetPosAnalogSlopeStringFromValue(analogresp);
                    bool found = false;
                    foreach (BindKeyDouble item in PositonAnalogOutputSlopes)
                    {
                        if (item.Value == analogresp)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        PositonAnalogOutputSlopes.Add(new BindKeyDouble(PositonAnalogOutputSlope.Key,PositonAnalogOutputSlope.Value));
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
            return false;
        }

        public override void SetPositonAnalogOutputSlope(double slope, string slopeAsString)
        {
            if (device?.IsUsingTLPMDriver() == true)
            {
                // The bound slope is set right away, while the queued action only logs the change
                // and calls updateSettings.
                PositonAnalogOutputSlope = new BindKeyDouble(slopeAsString, slope);
                PowerMeter.actionQueue.Enqueue(new Action(() =>
                {
                    logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set Positon Analog Output Slope to " + slopeAsString + " : " + slope.ToString());
                    updateSettings();
                }));
            }
        }
    }
}
