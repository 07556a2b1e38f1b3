/*
 * Drives one channel of a PM5020 meter, adding to the inherited analog behaviour an XOUT
 * voltage-range setting, an optional auto-range switch and its own pulse-polling loop.
 * SetXMaxOutput and SetAutoRange do no device I/O at call time; they enqueue work on the meter's
 * action queue, and each queued action ends with updateSettings so the bound properties are read
 * back from the device. UpdateMeasurementValues is the per-cycle poll: it reloads ranges when
 * needed, checks that a sensor is present, asks whether a new value is ready, parses it, and
 * re-arms the acquisition. Stopwatches (watchAutoRange here, others inherited) throttle range
 * reloads, NaN propagation, log snapshots and frequency reads.
 */
using System;
using System.Collections.ObjectModel;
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
    /// Provides the functions for a dedicated power meter device wit analog connection.
    /// </summary>
    public class PyroPM5020 : PyroAnalog
    {
        #region Fields

        /// <summary>
        /// Time for updating auto range values of the power meter sensor in the properties view.
        /// </summary>
        private const int updateAutoRangeTime = 250;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the analog voltage value of the connected device with analog voltage output.
        /// </summary>
        [Measurement(Name = "XOUT", Binding = "AnalogVoltageValue", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(PyroPM5020), UseForMonitoring = false)]
        public override LimitedDoubleData AnalogVoltageValue { get; set; }

        /// <summary>
        /// Gets or sets the analog responsivity of the connected device with analog voltage output.
        /// </summary>
        [Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetAnalogResponsivity", Name = "XOUT", Unit = "", Node = "Device", Source = "AnalogResponsivities",
                  TitleKey = "EditAnalogResponsivity", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
        public override BindKeyDouble AnalogResponsivity
        {
            get
            {
                return this.analogResponsivity;
            }

            set
            {
                this.analogResponsivity = value;
            }
        }

        private KeyDouble xMaxOutput;

        /// <summary>
        /// Gets or sets the xmax output settings of the PM5020.
        /// </summary>
        [Settings(Binding = "XMaxOutput", ControlType = "ComboBox", MethodToCall = "SetXMaxOutput", Name = "XMaxOutput", Unit = "", Node = "Device", Source = "XMaxOutputSource", DisplayPath = "Key", Index = 31)]
        public KeyDouble XMaxOutput
        {
            get
            {
                return this.xMaxOutput;
            }

            set
            {
                this.xMaxOutput = value;
            }
        }

        /// <summary>
        /// Gets or sets the source for xmax output settings.
        /// </summary>
        public ObservableCollection<KeyDouble> XMaxOutputSource { get; set; }

        /// <summary>
        /// Starts off; the setting is only offered when SupportsAutoRange is true.
        /// </summary>
        private bool autoRange = false;

        /// <summary>
        /// Gets or sets the auto range settings of the sensor.
        /// </summary>
        [Settings(Binding = "AutoRange", MethodToCall = "SetAutoRange", ControlType = "ToggleButtonOnOff", Name = "AutoRange", Node = "Device", BindingVisibility = "SupportsAutoRange", Index = 3)]
        public bool AutoRange
        {
            get
            {
                return this.autoRange;
            }

            set
            {
                // PropertyChanged is raised only on a real change, so assigning the current state
                // again notifies no listeners.
                if (this.autoRange == value)
                {
                    return;
                }

                this.autoRange = value;
                this.RaisePropertyChanged("AutoRange");
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Get the elapsed time since the last read of the autorange values from the device.
        /// </summary>
        private Stopwatch watchAutoRange = new Stopwatch();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PyroPM5020"/> class.
        /// </summary>
        /// <param name="powerMeter">The power meter device</param>
        /// <param name="device">The power meter sensor</param>
        /// <param name="chIndex">The channel index</param>
        /// <param name="logger">The logger instance of the power meter gui application</param>
        public PyroPM5020(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
            : base(powerMeter, device, chIndex, logger)
        {
            // Each label is paired with the integer code used in the SOUR…:VOLT:RANG command and
            // reply; updateXMaxOutput matches the parsed device reply against Value, so a label
            // and its code must stay together (e.g. "+2 V" with 2).
            this.XMaxOutputSource = new ObservableCollection<KeyDouble>();
            this.XMaxOutputSource.Add(new KeyDouble() { Key = "+10 V", Value = 0 });
            this.XMaxOutputSource.Add(new KeyDouble() { Key = "+4 V", Value = 1 });
            this.XMaxOutputSource.Add(new KeyDouble() { Key = "+2 V", Value = 2 });
            this.XMaxOutputSource.Add(new KeyDouble() { Key = "+1 V", Value = 3 });

            // Auto-range is offered only when the parent meter is a PM5020 that reports
            // SupportsPM5020NewFeaturesVersion_1_4_1; for any other parent the as-cast is never
            // evaluated because && short-circuits.
            this.SupportsAutoRange = this.PowerMeter is PM5020 && (this.PowerMeter as PM5020).SupportsPM5020NewFeaturesVersion_1_4_1;

            // Started at construction so Elapsed counts from creation until the first range reload
            // restarts it.
            this.watchAutoRange.Start();
        }

        /// <summary>
        /// Updates the settings of the current connected sensor.
        /// </summary>
        /// <param name="sendSettingsToGUI">True to update the settings of the GUI</param>
        /// <returns>True if settings changed</returns>
        public override bool updateSettings(bool sendSettingsToGUI = true)
        {
            // Both results are stored before they are combined, so the XOUT range is always
            // queried, even when the base call already reports a change.
            bool changedBase = base.updateSettings(sendSettingsToGUI);
            bool changedXOutput = this.updateXMaxOutput(sendSettingsToGUI);
            return changedBase || changedXOutput;
        }

        /// <summary>
        /// Sets the xmax output
        /// </summary>
        /// <param name="keyRange">The output settings</param>
        public void SetXMaxOutput(KeyDouble keyRange)
        {
            // The code is taken from the selected item at call time, outside the queued action.
            double range = keyRange.Value;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                // Channel 1 addresses source "SOUR2", channel 2 "SOUR6", and any other index
                // leaves the number empty; for example channel 2 with "+4 V" sends
                // "SOUR6:VOLT:RANG 1".
                string chNumPM5020 = string.Empty;
                if (this.ChannelIndex == 1)
                {
                    chNumPM5020 = "2";
                }
                else if (this.ChannelIndex == 2)
                {
                    chNumPM5020 = "6";
                }

                this.device.writeRaw("SOUR" + chNumPM5020 + ":VOLT:RANG " + range.ToString());
                // Reading settings back after the write makes XMaxOutput show the range the device
                // reports rather than the item that was requested.
                this.updateSettings(true);
            });
        }

        /// <summary>
        /// Updates the xmax output
        /// </summary>
        /// <param name="sendSettingsToGUI">True to update the settings of the GUI</param>
        /// <returns>True if settings changed</returns>
        public bool updateXMaxOutput(bool sendSettingsToGUI = true)
        {
            bool changedLower = false;
            string chNumPM5020 = string.Empty;
            if (this.ChannelIndex == 1)
            {
                chNumPM5020 = "2";
            }
            else if (this.ChannelIndex == 2)
            {
                chNumPM5020 = "6";
            }

            // Same channel-to-source mapping as SetXMaxOutput; the reply is read into a
            // 252-character buffer and must parse as an integer, otherwise int.Parse throws to the
            // caller.
            this.device.writeRaw("SOUR" + chNumPM5020 + ":VOLT:RANG?");
            StringBuilder returnBuffer = new StringBuilder(252);
            uint count;
            this.device.readRaw(returnBuffer, 252, out count);

            int deviceValue = int.Parse(returnBuffer.ToString());

            // No change when the current item already carries the device code; a null XMaxOutput
            // always counts as a change.
            if (this.XMaxOutput != null && this.XMaxOutput.Value == deviceValue)
            {
                return changedLower;
            }

            changedLower = true;
            // With sendSettingsToGUI false the change is reported but XMaxOutput is left
            // untouched, so the next call reports the same change again.
            if (!sendSettingsToGUI)
            {
                return changedLower;
            }

            // Picks the item whose Value equals the device code; for a code outside 0–3 nothing
            // matches, XMaxOutput keeps its old item and true is still returned.
            foreach (KeyDouble n in this.XMaxOutputSource)
            {
                if (n.Value == deviceValue)
                {
                    this.XMaxOutput = n;
                    break;
                }
            }

            return changedLower;
        }

        /// <summary>
        /// Sets the device in auto range state.
        /// </summary>
        /// <param name="auto">True to turn it true, false otherwise</param>
        public void SetAutoRange(bool auto)
        {
            // Queued so the switch runs in order with the other device commands on the meter's
            // action queue; the log line records the meter identifier and the requested state.
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : set voltage auto range to " + auto.ToString());
                // With no device the null-conditional skips the call, but the pause and the
                // settings refresh still run.
                this.device?.setEnergyAutoRange(auto, this.ChannelIndex);
                // The pause of millisecondstoWait separates the write from the read-back done by
                // updateSettings.
                Thread.Sleep(millisecondstoWait);
                this.updateSettings(true);
            });
        }

        /// <summary>
        /// Proof a connection to power meter sensor.
        /// </summary>
        protected override void ProofSensorConnection()
        {
            // Serial meters get a 15 ms pause before the register read, as before the other
            // queries in this class.
            if (this.PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }

            short value = 0;
            // Register 4 is read and bit 8 (mask 256) tested; a clear bit throws, which ends the
            // calling UpdateMeasurementValues before any fetch.
            short addr = 0x0004;
            this.device.readRegister(addr, out value);
            if ((256 & value) == 0)
            {
                throw new Exception("No sensor connected.");
            }
        }

        /// <summary>
        /// Fetches the measurement values.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            // Single-channel meters send FETC?, ABOR and INIT without a number; multi-channel
            // meters append the index, e.g. "FETC2?". The status query below always appends the
            // index.
            String channel = string.Empty;
            if (this.PowerMeter.Channels > 1)
            {
                channel = this.ChannelIndex.ToString();
            }

            base.UpdateMeasurementValues();

            // check if it is Pyro and has a PM5020 parent and if Autorange is enabled, than reload the ranges for computation if neccessary
            if ((this.SupportsAutoRange && this.AutoRange && this.watchAutoRange.Elapsed.TotalMilliseconds >= PyroPM5020.updateAutoRangeTime) || this.MeasurementValueRangesForCompute.Count == 0)
            {
                this.updateMeasurementRanges(true);
                this.updateTriggerLevel(true);
                this.watchAutoRange.Restart();
            }

            // Throws when no sensor is detected, so nothing below runs in that cycle.
            this.ProofSensorConnection();

            if (this.PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }

            double fetchedMeasurementValue = double.NaN;
            bool controlRestart = false;
            // Only a status reply of 1 leads to reading a value; any other reply leaves the value
            // NaN and controlRestart false.
            this.device.writeRaw("FETC" + this.ChannelIndex.ToString() + ":STAT?");
            StringBuilder returnBuffer = new StringBuilder(252);
            uint count = 0;
            this.device.readRaw(returnBuffer, 252, out count);

            int statWert = int.Parse(returnBuffer.ToString());
            if (statWert == 1)
            {
                this.device.writeRaw("FETC" + channel + "?");
                StringBuilder messwertString = new StringBuilder(252);
                this.device.readRaw(messwertString, 252, out count);

                bool errorOccured = false;
                string dataString;

                // The content of the error query is discarded; only whether it throws matters. A
                // throw keeps the value NaN, but controlRestart is still set so the acquisition is
                // re-armed.
                try
                {
                    int errorCode = 0;
                    StringBuilder returnBuffer2 = new System.Text.StringBuilder(2000);
                    this.device.errorQuery(out errorCode, returnBuffer2);
                }
                catch
                {
                    errorOccured = true;
                }

                dataString = messwertString.ToString();

                controlRestart = true;
                if (!errorOccured)
                {
                    // Parsing, traced: "-inf" or "-inf." gives −∞, "inf" or "inf." gives +∞, any
                    // text containing "na" in any case gives NaN, a parsed 0 gives NaN, unparsable
                    // text gives NaN via the catch, and "1.25E-3" gives 0.00125 under the
                    // invariant culture.
                    if (dataString.Trim().Equals("-inf.") || dataString.Trim().Equals("-inf"))
                    {
                        fetchedMeasurementValue = double.NegativeInfinity;
                    }
                    else if (dataString.Trim().Equals("inf.") || dataString.Trim().Equals("inf"))
                    {
                        fetchedMeasurementValue = double.PositiveInfinity;
                    }
                    else
                    {
                        try
                        {
                            if (dataString != null && dataString.ToLower().Contains("na"))
                            {
                                fetchedMeasurementValue = double.NaN;
                            }
                            else
                            {
                                double dataValue = Convert.ToDouble(dataString, CultureInfo.InvariantCulture);
                                if (Math.Abs(dataValue) < double.Epsilon)
                                {
                                    fetchedMeasurementValue = double.NaN;
                                }
                                else
                                {
                                    fetchedMeasurementValue = dataValue;
                                }
                            }
                        }
                        catch (SystemException)
                        {
                            fetchedMeasurementValue = double.NaN;
                        }
                    }

                    // After a read without error the status bar is cleared and timeSinceLastSample
                    // restarts.
                    this.logger.DisplayOnStatusBar(string.Empty, Prism.Logging.Category.Info, new string[] { string.Empty });
                    this.timeSinceLastSample.Restart();
                }
            }
            else
            {
                // After 5 s without a ready value the "PulseDataInvalid" warning is shown with the
                // meter's custom name; restarting the timer limits the warning to once every 5 s.
                if (this.timeSinceLastSample.Elapsed.TotalSeconds >= 5)
                {
                    this.logger.DisplayOnStatusBar("PulseDataInvalid", Prism.Logging.Category.Warn, new string[] { this.PowerMeter.CustomName });
                    this.timeSinceLastSample.Restart();
                }
            }

            // A value above both the range's upper bound and MathRanges.MaxPossibleMeasuredValue
            // becomes +∞; NaN compares false and passes through unchanged.
            if (fetchedMeasurementValue > this.VoltageMeasurementValue.UpperBound && fetchedMeasurementValue > MathRanges.MaxPossibleMeasuredValue)
            {
                fetchedMeasurementValue = double.PositiveInfinity;
            }

            // NaN is held back: a valid value is stored and restarts watchValidValue, while NaN
            // replaces LastMeasurementValidValue only after 500 ms with no valid value. Example:
            // valid at 0 ms, NaN at 200 ms is ignored, NaN at 600 ms is stored.
            bool validWaitForSaved = false;
            if (!double.IsNaN(fetchedMeasurementValue))
            {
                this.LastMeasurementValidValue = fetchedMeasurementValue;
                validWaitForSaved = true;
            }
            else
            {
                if (this.watchValidValue.ElapsedMilliseconds >= 500)
                {
                    this.LastMeasurementValidValue = fetchedMeasurementValue;
                    validWaitForSaved = true;
                }
            }

            if (validWaitForSaved)
            {
                this.watchValidValue.Restart();

                // Derived values are recomputed from LastMeasurementValidValue only in cycles
                // where a value was accepted above.
                this.determineNewMeasurementValues(this.LastMeasurementValidValue);

                // The log snapshot is copied on every non-NaN value, and for NaN only once
                // secondsToUpdateForLogging seconds have passed since the last copy.
                if (this.watchLoggingUpdate.Elapsed.TotalSeconds >= secondsToUpdateForLogging || !double.IsNaN(fetchedMeasurementValue))
                {
                    this.LogVoltageMeasurementValue.Value = this.VoltageMeasurementValue.Value;
                    this.LogEnergyMeasurementValue.Value = this.EnergyMeasurementValue.Value;
                    this.LogFluenceMeasurementValue.Value = this.FluenceMeasurementValue.Value;
                    this.LogAveragePowerMeasurementValue.Value = this.AveragePowerMeasurementValue.Value;
                    this.LogSaturation = this.Saturation;
                    this.watchLoggingUpdate.Restart();
                }

                if (this.PowerMeter.Selected)
                {
                    this.UpdateOverallMaxMin();
                }

                // After a freshly fetched value, frequency is read and the measurement restarted
                // once millisecondstoWaitForFrequency has passed; otherwise ABOR then INIT re-arms
                // the channel. Without a fetched value nothing is re-armed.
                if (this.watchFrequencyUpdate.Elapsed.TotalMilliseconds >= millisecondstoWaitForFrequency && controlRestart)
                {
                    double sensorFrequency = 0;
                    this.device.measFreq(out sensorFrequency, this.ChannelIndex);
                    this.MeasFrequency = sensorFrequency;

                    if (this.PowerMeter.IsSerialDevice)
                    {
                        Thread.Sleep(15);
                    }

                    this.RestartMeasurement("Voltage");
                    this.watchFrequencyUpdate.Restart();
                }
                else
                {
                    if (controlRestart)
                    {
                        this.device.writeRaw("ABOR" + channel);
                        this.device.writeRaw("INIT" + channel);
                    }
                }
            }
            else
            {
                // Same ABOR/INIT re-arm when a fetched value was held back.
                if (controlRestart)
                {
                    this.device.writeRaw("ABOR" + channel);
                    this.device.writeRaw("INIT" + channel);
                }
            }
        }
    }
}
