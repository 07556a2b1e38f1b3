/*
 * Extends the pyro channel with an Autoset button that runs the device's peak search and, on
 * supporting firmware, an energy auto-range toggle. StartPeakSearch and SetAutoRange queue their
 * device work on PowerMeter.actionQueue. UpdateMeasurementValues is the polling step. It refreshes
 * ranges and the trigger level on a timer or when no ranges are cached, checks the sensor, and
 * fetches a value only when the status register flags one. It then passes the value to
 * determineNewMeasurementValues. After a fetch it restarts the acquisition, either through
 * RestartMeasurement or by sending ABOR and INIT.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    public class PyroPM103 : Pyro
    {
        #region Private

        const int updateAutoRangeTime = 250; // 0.25s corresponds to 4Hz
        #endregion Private

        #region Fields
        bool autoSetup;
        private bool autoRange;

        [Settings(
            Binding = "AutoSetup",
            ControlType = "Button",
            MethodToCall = "StartPeakSearch",
            Name = "Autoset",
            Node = "Device",
            Index = 0
        )]
        public bool AutoSetup
        {
            get
            {
                return autoSetup;
            }
            set
            {
                // Equal values return early, so no change notification is raised.
                if (autoSetup == value) { return; }
                autoSetup = value;
                RaisePropertyChanged(nameof(AutoSetup));
            }
        }

        [Settings(
            Binding = "AutoRange",
            MethodToCall = "SetAutoRange",
            ControlType = "ToggleButtonOnOff",
            Name = "AutoRange",
            Node = "Device",
            BindingVisibility = "SupportsAutoRange",
            Index = 3
        )]
        public bool AutoRange
        {
            get
            {
                return autoRange;
            }
            set
            {
                if (autoRange == value) { return; }
                autoRange = value;
                RaisePropertyChanged(nameof(AutoRange));
            }
        }
        #endregion Fields
        /// <summary>
        /// Started in the constructor, so the first timed range refresh waits 250 ms unless no
        /// ranges are cached yet.
        /// </summary>
        System.Diagnostics.Stopwatch watchAutoRange = new System.Diagnostics.Stopwatch();
        public PyroPM103(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // Auto range is offered only on a PM103 whose SupportsPM103NewFeaturesVersion_1_3_1 is
            // true; any other meter gets false.
            SupportsAutoRange = powerMeter is PM103 && (powerMeter as PM103).SupportsPM103NewFeaturesVersion_1_3_1;
            watchAutoRange.Start();
        }

        #region Methods

        public void StartPeakSearch()
        {
            // Shown before queueing, so the status bar updates even while earlier queued actions
            // are still running.
            logger.DisplayOnStatusBar("StartPeakSearch", Prism.Logging.Category.Info, "");
            PowerMeter.actionQueue.Enqueue(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " Start Peak Search.");
                if (SupportsAutoRange)
                {
                    // Auto range is switched off on the device and mirrored in AutoRange before
                    // the peak detector starts.
                    device.writeRaw("SENS:ENER:RANG:AUTO 0");
                    AutoRange = false;
                }

                device.startPeakDetector(ChannelIndex);
                // Waits 100 ms after the start, then polls every 100 ms until the device reports
                // the detector has stopped.
                Thread.Sleep(100);
                bool isAutoSetRunning = true;
                while (isAutoSetRunning)
                {
                    device.isPeakDetectorRunning(out isAutoSetRunning, ChannelIndex);
                    Thread.Sleep(100);
                    logger.DisplayOnStatusBar("StartPeakSearchRunning", Prism.Logging.Category.Info, "");
                }

                // The typical threshold and voltage range found by the search are read back and
                // then applied.
                device.getPeakThreshold((short)TLPMX.TriggerSetting.Typical, out double level, ChannelIndex);
                device.getVoltageRange((short)TLPMX.VoltageRanges.Typical, out double autoRange, ChannelIndex);
                // Clamps the threshold into TriggerLevel's bounds; with a lower bound of 0.01, a
                // found level of 0.005 becomes 0.01.
                if (level < TriggerLevel.LowerBound)
                {
                    level = TriggerLevel.LowerBound;
                }
                if (level > TriggerLevel.UpperBound)
                {
                    level = TriggerLevel.UpperBound;
                }
                Common.FireActionOnUI(() =>
                {
                    TriggerLevel.Value = level;
                }, DispatcherPriority.Normal);
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set TriggerLevel to " + TriggerLevel.Value);
                device.setPeakThreshold(TriggerLevel.Value, ChannelIndex);
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set Voltage Range to " + autoRange);
                device.setVoltageRange(autoRange, ChannelIndex);
                // Settings are refreshed after both writes, then the voltage measurement is
                // restarted.
                updateSettings(true);
                RestartMeasurement("Voltage");
                logger.DisplayOnStatusBar("StartPeakSearchReady", Prism.Logging.Category.Info, "");
            });
        }

        public void SetAutoRange(bool auto)
        {
            PowerMeter.actionQueue.Enqueue(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set voltage auto range to " + auto);
                device?.setEnergyAutoRange(auto, ChannelIndex);
                // Pauses for millisecondstoWait before reading the settings back.
                System.Threading.Thread.Sleep(millisecondstoWait);
                updateSettings(true);
            });
        }

        protected override void ProofSensorConnection()
        {
            if (PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }
            short result = 0;
            short senseRegister = 4;
            device.readRegister(senseRegister, out result);
            // If bit 256 of register 4 is clear, the exception propagates out of
            // UpdateMeasurementValues, which calls this every cycle.
            if ((result & 256) == 0)
            {
                throw new Exception("No sensor connected.");
            }
        }

        public override void UpdateMeasurementValues()
        {
            base.UpdateMeasurementValues();
            // Reads as (auto range on and 250 ms elapsed) OR no cached ranges, so an empty range
            // cache forces a refresh even with auto range off.
            if (SupportsAutoRange && AutoRange && watchAutoRange.Elapsed.TotalMilliseconds >= updateAutoRangeTime || MeasurementValueRangesForCompute.Count == 0)
            {
                updateMeasurementRanges(true);
                updateTriggerLevel(true);
                watchAutoRange.Restart();
            }
            ProofSensorConnection();
            if (PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }

            // Stays NaN unless a fetched response is parsed into a number.
            double currentResponsivity = double.NaN;
            bool success = false;
            short localOperStatus = 0;
            device.readRegister(4, out localOperStatus);
            // A value is requested with FETC? only when bit 512 of register 4 is set; otherwise
            // the warning branch below handles it.
            if ((localOperStatus & 512) != 0)
            {
                device.writeRaw("FETC?");
                System.Text.StringBuilder commandResult = new System.Text.StringBuilder(252);
                uint checkBytes = 0;
                device.readRaw(commandResult, 252, out checkBytes);
                bool check = false;
                // If errorQuery throws, check is set and the response is ignored, so the value
                // stays NaN. success still stays true, so the acquisition is restarted.
                try
                {
                    int errCode = 0;
                    System.Text.StringBuilder message = new System.Text.StringBuilder(2000);
                    device.errorQuery(out errCode, message);
                }
                catch
                {
                    check = true;
                }
                string result = commandResult.ToString();
                success = true;
                if (!check)
                {
                    // Response parsing: "-inf" or "-inf." gives -∞, "inf" or "inf." gives +∞, and
                    // text containing "na" in any case gives NaN. A number whose magnitude is
                    // below double.Epsilon counts as zero and gives NaN, and unparsable text also
                    // gives NaN.
                    if (result.Trim().Equals("-inf.") || result.Trim().Equals("-inf"))
                    {
                        currentResponsivity = double.NegativeInfinity;
                    }
                    else if (result.Trim().Equals("inf.") || result.Trim().Equals("inf"))
                    {
                        currentResponsivity = double.PositiveInfinity;
                    }
                    else
                    {
                        try
                        {
                            if (result != null && result.ToLower().Contains("na"))
                            {
                                currentResponsivity = double.NaN;
                            }
                            else
                            {
                                double doubleResult = Convert.ToDouble(result, CultureInfo.InvariantCulture);
                                if (Math.Abs(doubleResult) < double.Epsilon)
                                {
                                    currentResponsivity = double.NaN;
                                }
                                else
                                {
                                    currentResponsivity = doubleResult;
                                }
                            }
                        }
                        catch (SystemException)
                        {
                            currentResponsivity = double.NaN;
                        }
                    }

                    logger.DisplayOnStatusBar("", Prism.Logging.Category.Info, "");
                    timeSinceLastSample.Restart();
                }
            }
            else
            {
                // With no pulse flagged, the warning is shown at most once every 5 seconds.
                if (timeSinceLastSample.Elapsed.TotalSeconds >= 5)
                {
                    logger.DisplayOnStatusBar("PulseDataInvalid", Prism.Logging.Category.Warn, PowerMeter.CustomName);
                    timeSinceLastSample.Restart();
                }
            }
            // A value above both the voltage upper bound and MaxPossibleMeasuredValue is shown as
            // +∞.
            if (currentResponsivity > VoltageMeasurementValue.UpperBound && currentResponsivity > MathRanges.MaxPossibleMeasuredValue)
            {
                currentResponsivity = double.PositiveInfinity;
            }
            bool doUpdate = false;
            // Valid readings are taken at once. NaN replaces the last value only once 500 ms have
            // passed since the last update, so brief gaps keep the previous display.
            if (!double.IsNaN(currentResponsivity))
            {
                LastMeasurementValidValue = currentResponsivity;
                doUpdate = true;
            }
            else
            {
                if (watchValidValue.ElapsedMilliseconds >= 500)
                {
                    LastMeasurementValidValue = currentResponsivity;
                    doUpdate = true;
                }
            }
            if (doUpdate)
            {
                watchValidValue.Restart();
                determineNewMeasurementValues(LastMeasurementValidValue);
                // The logging copies update on every valid reading, and otherwise at most once per
                // secondsToUpdateForLogging.
                if (watchLoggingUpdate.Elapsed.TotalSeconds >= secondsToUpdateForLogging || !double.IsNaN(currentResponsivity))
                {
                    LogVoltageMeasurementValue.Value = VoltageMeasurementValue.Value;
                    LogEnergyMeasurementValue.Value = EnergyMeasurementValue.Value;
                    LogFluenceMeasurementValue.Value = FluenceMeasurementValue.Value;
                    LogAveragePowerMeasurementValue.Value = AveragePowerMeasurementValue.Value;
                    LogSaturation = Saturation;
                    watchLoggingUpdate.Restart();
                }
                if (PowerMeter.Selected)
                {
                    UpdateOverallMaxMin();
                }
                // After a fetch, the frequency is read once its interval has elapsed, followed by
                // a full restart; otherwise ABOR and INIT just rearm the acquisition.
                if (watchFrequencyUpdate.Elapsed.TotalMilliseconds >= millisecondstoWaitForFrequency && success)
                {
                    double localMeasuredFrequency = 0;
                    device.measFreq(out localMeasuredFrequency, ChannelIndex);
                    MeasFrequency = localMeasuredFrequency;
                    if (PowerMeter.IsSerialDevice)
                    {
                        Thread.Sleep(15);
                    }
                    RestartMeasurement("Voltage");
                    watchFrequencyUpdate.Restart();
                }
                else
                {
                    if (success)
                    {
                        device.writeRaw("ABOR");
                        device.writeRaw("INIT");
                    }
                }
            }
            else
            {
                // When a NaN reading is held back within 500 ms, the acquisition is still rearmed
                // after a fetch.
                if (success)
                {
                    device.writeRaw("ABOR");
                    device.writeRaw("INIT");
                }
            }
        }
        #endregion Methods
    }
}
