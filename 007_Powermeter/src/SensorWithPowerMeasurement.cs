/*
 * Extends Sensor with power readings in W and dBm, head temperature readings and dark-offset
 * (zero) adjustment for one power meter channel. Device I/O goes through the inherited device
 * object using ChannelIndex. Slow zero-adjust work is queued on the power meter's action queue,
 * and its results are pushed back through the UI dispatcher helpers. updateZeroingValue reads the
 * dark offset, converts it into the unit of the current measurement type and publishes it as the
 * ZeroAdjust text; StartZeroAdjust and ResetZeroAdjust change that offset on the device and then
 * refresh settings. UpdateHeadTemperature can be called often, because a stopwatch limits how
 * often the device is read. A handler on the localization dictionary swaps the decimal separator
 * in the ZeroAdjust text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using WPFLocalizeExtension.Engine;

namespace Powermeter
{
    public class SensorWithPowerMeasurement : Sensor
    {
        #region fields
        /// <summary>
        /// Used in StartZeroAdjust as the pause after reading the new offset.
        /// </summary>
        protected const int updateAutoRangeTime = 250;

        protected double factorPowerRange = 0.0;
        protected double powerRangeLocal = 0.0;

        protected bool autoRange = false;
        private string zeroAdjust;
        #endregion fields

        #region properties
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "Power", Binding = "PowerMeasurementValue", Unit = "W", Range = "PowerRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(SensorWithPowerMeasurement))]
        public LimitedDoubleData PowerMeasurementValue { get; set; }
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "PowerdBm", Binding = "PowerdBmMeasurementValue", Unit = "dBm", Range = "PowerdBmRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(SensorWithPowerMeasurement))]
        public LimitedDoubleData PowerdBmMeasurementValue { get; set; }
        /// <summary>
        /// Named by the Power Measurement attribute as a string, which the compiler does not check.
        /// </summary>
        public double PowerRange { get; set; }
        public double PowerdBmRange { get; set; } = 99.0;

        public List<Tuple<double, double>> PowerRanges { get; set; }

        /// <summary>
        /// The attribute links this setting to SetAutoRange by name; the setter itself only stores
        /// and notifies.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Settings(Binding = "AutoRange", MethodToCall = "SetAutoRange", ControlType = "ToggleButtonOnOff", Name = "AutoRange", Node = "Device", Index = 3)]
        public virtual bool AutoRange
        {
            get
            {
                return autoRange;
            }

            set
            {
                if (autoRange == value)
                {
                    return;
                }

                autoRange = value;
                RaisePropertyChanged("AutoRange");
            }
        }

        /// <summary>
        /// Holds the formatted offset text. Its control is enabled through ZeroAdjustNotRunning,
        /// and StartZeroAdjust and ResetZeroAdjust are referenced by name.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Settings(Binding = "ZeroAdjust", BindingEnable = "ZeroAdjustNotRunning", ControlType = "ZeroAdjustControl", MethodToCall = "StartZeroAdjust", ResetMethodToCall = "ResetZeroAdjust", Index = 21, Name = "ZeroAdjust", Node = "Device", PropertyType = typeof(string))]
        public virtual string ZeroAdjust
        {
            get
            {
                return zeroAdjust;
            }

            set
            {
                if (zeroAdjust == value)
                {
                    return;
                }

                zeroAdjust = value;
                RaisePropertyChanged("ZeroAdjust");
            }
        }

        /// <summary>
        /// True while idle. StartZeroAdjust sets it false to disable the control until the queued
        /// work ends.
        /// </summary>
        private bool zeroAdjustNotRunning = true;
        public bool ZeroAdjustNotRunning
        {
            get
            {
                return zeroAdjustNotRunning;
            }

            set
            {
                if (zeroAdjustNotRunning == value)
                {
                    return;
                }

                zeroAdjustNotRunning = value;
                RaisePropertyChanged("ZeroAdjustNotRunning");
            }
        }
        public bool PowerReferenceState { get; set; }
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "HeadTempCelsius", Binding = "HeadTemperatureCelsius", Unit = "°C", Range = "HeadTemperatureRange", PropertyType = typeof(double), ClassType = typeof(Sensor))]
        public double HeadTemperatureCelsius { get; set; }
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "HeadTempFahrenheit", Binding = "HeadTemperatureFahrenheit", Unit = "°F", Range = "HeadTemperatureRange", PropertyType = typeof(double), ClassType = typeof(Sensor))]
        public double HeadTemperatureFahrenheit { get; set; }
        public double HeadTemperatureRange { get; set; } = 900.0;
        /// <summary>
        /// Measures the time since the last head temperature read.
        /// </summary>
        private Stopwatch watchHeadtemperature = new Stopwatch();
        protected Stopwatch watchAutoRange = new Stopwatch();

        /// <summary>
        /// Sentinel that no finite device reading equals, so the first updateZeroingValue call
        /// always counts as a change.
        /// </summary>
        public double zeroOffsetValue = double.NegativeInfinity;
        #endregion

        #region construction destruction
        public SensorWithPowerMeasurement(PMDevice powerMeter, Thorlabs.TLPMX_32.Interop.TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            this.PowerMeasurementValue = new LimitedDoubleData { Value = 0.0, LowerBound = 0.0, UpperBound = 100.0 };
            this.PowerdBmMeasurementValue = new LimitedDoubleData { Value = 0.0, LowerBound = -99.0, UpperBound = 100.0 };
            this.PowerRanges = new List<Tuple<double, double>>();

            // Started now, so the first head temperature read waits a full interval (1200 ms, or
            // 2000 ms for network devices).
            this.watchAutoRange.Start();
            this.watchHeadtemperature.Start();

            // Keeps the ZeroAdjust text's decimal separator in step with the localization
            // dictionary.
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.PropertyChanged += new PropertyChangedEventHandler(this.InstancePropertyChanged);
        }
        #endregion construction destruction

        #region methods
        /// <summary>
        /// Returns true only when the device offset differs from the stored one. With
        /// sendSettingsToGUI false it just stores the new offset without formatting or UI work.
        /// </summary>
        public override bool updateZeroingValue(bool sendSettingsToGUI = true)
        {
            bool returnVal = false;
            // get offset
            double val = 0;
            // If device is null, val stays 0, which on the first call still differs from the
            // sentinel and is stored.
            device?.getDarkOffset(out val, ChannelIndex);

            // Exact double comparison: an unchanged offset returns false without touching the UI.
            if (this.zeroOffsetValue == val)
            {
                return returnVal;
            }

            returnVal = true;
            this.zeroOffsetValue = val;

            // just update internal states
            if (!sendSettingsToGUI)
            {
                return returnVal;
            }

            // Stays NaN when measurementType is empty or none of the listed types.
            double calcval = double.NaN;
            double tempResponsivity = 1.0;
            if (!string.IsNullOrEmpty(this.measurementType))
            {
                if (this.measurementType.Equals("Power"))
                {
                    // PM16X divides only by responsivity. Other meters also scale by
                    // 10^(attenuation/10). Example: 1 nA offset, responsivity 0.5 A/W, 10 dB
                    // attenuation gives 2 nW × 10 = 20 nW.
                    if (this.PowerMeter.GetType().Equals(typeof(PM16X)))
                    {
                        calcval = val / this.currentlySetResponsivity;
                    }
                    else
                    {
                        calcval = (val / this.currentlySetResponsivity) * Math.Pow(10.0, this.Attenuation.Value / 10.0);
                    }
                }
                else if (this.measurementType.Equals("PowerdBm"))
                {
                    if (this.PowerMeter.GetType().Equals(typeof(PM16X)))
                    {
                        calcval = val / this.currentlySetResponsivity;
                    }
                    else
                    {
                        calcval = (val / this.currentlySetResponsivity) * Math.Pow(10.0, this.Attenuation.Value / 10.0);
                    }
                    // Converts watts to dBm relative to 1 mW. Examples: 1 mW gives 10·log10(1) = 0
                    // dBm; 20 nW gives 10·log10(2e-5) ≈ −47 dBm.
                    calcval = 10.0 * Math.Log10(1000.0 * calcval);  // in dBm in reference to 1 mW
                }
                else if (this.measurementType.Equals("Voltage"))
                {
                    // Voltage and current offsets are shown unscaled.
                    calcval = val;
                }
                else if (this.measurementType.Equals("Current"))
                {
                    calcval = val;
                }
                else if (this.measurementType.Equals("Irradiance"))
                {
                    // BeamArea is divided by 100 and folded into the responsivity. Outside PM16X,
                    // dividing by the attenuation factor equals multiplying the result by it.
                    // Example: responsivity 0.5, BeamArea 100, attenuation 0 gives a divisor of
                    // 0.5, so 1e-9 becomes 2e-9.
                    double beamarea = this.BeamArea / 100.0;
                    if ((this.PowerMeter).GetType() == typeof(PM16X))
                    {
                        tempResponsivity = this.currentlySetResponsivity * beamarea;
                    }
                    else
                    {
                        tempResponsivity = this.currentlySetResponsivity * beamarea / (Math.Pow(10.0, this.Attenuation.Value / 10.0));
                    }
                    calcval = val / tempResponsivity;
                }
            }

            // calculate prefix and convert value to string
            string prefix = Thorlabs.PMGUI.BaseDevice.MathRanges.ComputeMeasurementUnitPrefix(calcval, this.MeasurementUnit);
            // The value is scaled by the prefix factor, rounded to three decimals and formatted
            // with the localization culture, so its decimal separator matches the current culture.
            double factor = Thorlabs.PMGUI.BaseDevice.MathRanges.GetFactorFromPrefix(prefix);
            string valueToSetAsString = Math.Round(calcval * factor, 3).ToString(WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture) + " " + prefix + this.MeasurementUnit;

            // send to GUI
            Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
            {
                // Clears the computed ranges in the same UI action that sets the new text.
                this.MeasurementValueRangesForCompute.Clear();
                this.ZeroAdjust = valueToSetAsString;
            }, DispatcherPriority.Normal);
            return returnVal;
        }

        /// <summary>
        /// Returns true only when a read was sent; false when measurement is disabled, the interval
        /// has not passed, or the read failed.
        /// </summary>
        protected bool UpdateHeadTemperature()
        {
            if (!this.CanMeasTemperature)
            {
                return false;
            }

            StringBuilder resp;
            int measIntervall = 1200;
            // Network devices are read at most every 2000 ms instead of every 1200 ms.
            if ((this).PowerMeter.IsNetworkDevice)
            {
                measIntervall = 2000;
            }

            if (this.watchHeadtemperature.ElapsedMilliseconds > measIntervall)
            {
                try
                {
                    string number = "";
                    // Multi-channel meters get a channel suffix: channel 2 sends "ABOR2" and
                    // "MEAS2:TEMP?", while single-channel meters send "ABOR" and "MEAS:TEMP?".
                    if ((this).PowerMeter.Channels > 1)
                    {
                        number = this.ChannelIndex.ToString();
                    }

                    // abort all other calculations collecting
                    this.device.writeRaw("ABOR" + number);

                    // start actual cumulation
                    this.device.writeRaw("MEAS" + number + ":TEMP?");
                    // Reads at most 512 characters of the reply.
                    resp = new StringBuilder(512);
                    uint status;
                    this.device.readRaw(resp, 512, out status);

                    // Parsing runs later on the UI thread at background priority with the
                    // invariant culture. A reply that does not parse leaves both temperatures
                    // unchanged, yet this method still returns true.
                    Thorlabs.PMGUI.BaseDevice.Common.FireAsyncActionOnUI(() =>
                    {
                        double valVis;
                        if (double.TryParse(resp.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out valVis))
                        {
                            this.HeadTemperatureCelsius = Math.Round(valVis, 3);
                            // Celsius to Fahrenheit: 25.0 °C gives 9·25/5 + 32 = 77.0 °F.
                            this.HeadTemperatureFahrenheit = Math.Round(9.0 * valVis / 5.0 + 32, 3);
                        }
                    }, DispatcherPriority.Background);
                    // Restarted so the next read waits a full interval from now.
                    this.watchHeadtemperature.Restart();

                    return true;
                }
                catch (Exception e)
                {
                    // disable the temperature meas in error case
                    this.watchHeadtemperature.Stop();
                    // After any exception the stopwatch is stopped and no further reads happen
                    // until CanMeasTemperature is set true again.
                    this.CanMeasTemperature = false;
                    // Queries the device's error entry and reads the reply back before the
                    // exception is logged.
                    this.device.writeRaw("SYST:ERR?");
                    StringBuilder errormsg = new StringBuilder(1024);
                    uint status;
                    this.device.readRaw(errormsg, 1024, out status);
                    this.logger.SaveOnLogfile("Error on reading head temperature: " + e.ToString());
                }
            }

            return false;
        }

        public virtual void StartZeroAdjust()
        {
            // Disabled at once on the calling thread, before the queued work starts.
            this.ZeroAdjustNotRunning = false;

            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                // Log messages use the custom device name, or the serial number when none is set.
                string deviceName = string.IsNullOrEmpty((this).PowerMeter.CustomName) ? this.SerialNumber : (this).PowerMeter.CustomName;
                this.logger.SaveOnLogfile(deviceName + " starting zero adjustment.");

                // Adjustment is skipped while the measurement is infinite, and a status bar
                // message is shown instead.
                if (!double.IsInfinity(this.MeasurementValue))
                {
                    try
                    {
                        double val;
                        // Offset before adjustment, compared later to tell whether anything
                        // changed.
                        this.device.getDarkOffset(out val, this.ChannelIndex);
                        // start dark current adjust
                        this.device.startDarkAdjust(this.ChannelIndex);

                        Thread.Sleep(2200);     // function is defined -> meas is allways 2 sec, add 200msec 
                                                // check if it is 0 or 1
                        short returnVal = 1;
                        bool done = false;
                        double valUpdate;
                        // Polls the adjust state up to five times, one second apart, treating 0 as
                        // finished. Worst case: 2200 + 5×1000 + 250 ≈ 7.45 s before the final
                        // check.
                        for (int k = 0; k < 5; k++)
                        {
                            this.device.getDarkAdjustState(out returnVal, this.ChannelIndex);
                            if (returnVal == 0)
                            {
                                done = true;
                                break;
                            }
                            else
                            {
                                Thread.Sleep(1000); // wait and try again
                            }
                        }

                        // Reads the new offset, then pauses before the last state check.
                        this.device.getDarkOffset(out valUpdate, this.ChannelIndex);
                        Thread.Sleep(updateAutoRangeTime);

                        // check one more time 
                        this.device.getDarkAdjustState(out returnVal, this.ChannelIndex);
                        if (returnVal == 0)
                        {
                            done = true;
                        }

                        // Failure only when the state never reached 0 and the offset is unchanged;
                        // a finished state or a changed offset counts as success.
                        if (!done && valUpdate == val)
                        {
                            this.device.cancelDarkAdjust(this.ChannelIndex);
                            // Cancels on the device and throws so the shared catch logs it and
                            // shows the warning.
                            throw new ExternalException();
                        }

                        // Refreshes settings only after success.
                        this.updateSettings();

                    }
                    catch (Exception)
                    {
                        this.logger.SaveOnLogfile("Exception start zero adjust");
                        this.logger.DisplayOnMessageBox("ZeroAdjustFail1", false, Prism.Logging.Category.Warn);
                    }
                }
                else
                {
                    this.logger.DisplayOnStatusBar("ZeroAdjustFail2", Prism.Logging.Category.Info, new string[] { deviceName });
                }

                // Re-enables the control on the UI thread after success, failure or skip.
                Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() =>
                {
                    this.ZeroAdjustNotRunning = true;
                }, DispatcherPriority.Background);
            });
        }
        /// <summary>
        /// Queues a command that sets the channel's zero correction magnitude to 0. Single-channel
        /// meters always address SENS1.
        /// </summary>
        public virtual void ResetZeroAdjust()
        {
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                string deviceName = string.IsNullOrEmpty((this).PowerMeter.CustomName) ? this.SerialNumber : (this).PowerMeter.CustomName;
                this.logger.SaveOnLogfile(deviceName + " reset zero adjustment.");

                // reset
                try
                {
                    if ((this).PowerMeter.Channels > 1)
                    {
                        this.device.writeRaw("SENS" + this.ChannelIndex.ToString() + ":CORR:COLL:ZERO:MAGN 0");
                    }
                    else
                    {
                        this.device.writeRaw("SENS1:CORR:COLL:ZERO:MAGN 0");
                    }
                    // Short pause before settings are read back.
                    Thread.Sleep(100);
                    this.updateSettings();
                }
                catch (Exception)
                {
                    this.logger.SaveOnLogfile("Exception reset zero adjust");
                    this.logger.DisplayOnMessageBox("ZeroAdjustFail1", false, Prism.Logging.Category.Warn);
                }
            });
        }
        /// <summary>
        /// The base implementation does nothing; derived classes may override it.
        /// </summary>
        public virtual void SetAutoRange(bool auto)
        {
        }
        #endregion

        #region eventHandler
        /// <summary>
        /// change the content of the textbox
        /// </summary>
        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on every PropertyChanged of the localization dictionary, not only on culture
            // changes.
            try
            {
                // change comma/point
                string expr = this.ZeroAdjust;
                // Cultures whose name contains "en" get a point, all others a comma, and every
                // occurrence is replaced. Example: "1,234 nW" becomes "1.234 nW" under en-US, and
                // the reverse happens under de-DE.
                if (!WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.Name.Contains("en"))
                {
                    if (expr.Contains("."))
                    {
                        expr = expr.Replace(".", ",");
                    }
                }
                else if (WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.Name.Contains("en"))
                {
                    if (expr.Contains(","))
                    {
                        expr = expr.Replace(",", ".");
                    }
                }
                // The setter raises PropertyChanged only if the text actually changed; a null
                // ZeroAdjust throws above and keeps the old value.
                this.ZeroAdjust = expr;
            }
            catch
            {
                // old value is retained.
            }
        }
        #endregion eventhandler


    }
}
