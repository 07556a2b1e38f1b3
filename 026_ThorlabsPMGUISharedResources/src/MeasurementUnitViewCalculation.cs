/*
 * Turns a power meter's current sensor reading into display strings: a rounded, scaled value and a
 * unit whose prefix comes from MathRanges, plus a responsivity text for adapter sensors.
 * CalculateMeasurementUnit checks the device and sensor, then hands the raw reading to
 * FormatMeasurementValueUnit. That method picks the sensor's range and upper bound by measurement
 * type and derives a prefix and scaling factor from the upper bound. It then rounds the scaled
 * value to a number of decimals derived from the range. ComputeWavelengthOrResponsivity works on
 * its own, and all members are static and keep no state.
 */
using System;
using System.Globalization;
using WPFLocalizeExtension.Engine;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources.Converters;
using Powermeter;

namespace Thorlabs.PMGUI.SharedResources
{
    public static class MeasurementUnitViewCalculation
    {
        /// <summary>
        /// Fills both outputs only when powerMeter and its Sensor are present; otherwise both stay
        /// null. It returns true in either case, so callers must test the outputs for null rather
        /// than the return value.
        /// </summary>
        public static bool CalculateMeasurementUnit(PMDevice powerMeter, out string measurementValue, out string measurementUnit)
        {
            string sensorMeasurementType = string.Empty;

            measurementValue = null;
            measurementUnit = null;

            if (powerMeter != null && powerMeter.Sensor != null)
            {
                bool pulsingOn = true;
                if (powerMeter.Sensor is IScopeDevice)
                {
                    // A scope sensor counts as pulsing in every PulsedMode except CW; any
                    // other sensor always counts as pulsing.
                    pulsingOn = (powerMeter.Sensor.PulsedMode != PM103PhotoState.CW);
                }
                else
                {
                    pulsingOn = true;
                }
                // The localization key is the sensor's MeasurementType, prefixed with "Pulse" when
                // the sensor is a scope device in a non-CW mode; for example type "Energy" becomes
                // key "PulseEnergy".
                if (powerMeter.Sensor is IScopeDevice &&
                    pulsingOn)
                {
                    sensorMeasurementType = LocalizationProvider.GetLocalizedValue("Pulse" + powerMeter.Sensor.MeasurementType);
                }
                else
                {
                    sensorMeasurementType = LocalizationProvider.GetLocalizedValue(powerMeter.Sensor.MeasurementType);
                }
                double realmeasurementValue = powerMeter.Sensor.MeasurementValue;

                // The raw reading is passed unscaled; prefix choice and rounding both happen in
                // FormatMeasurementValueUnit.
                FormatMeasurementValueUnit(powerMeter, realmeasurementValue, out measurementValue, out measurementUnit);
            }
            return true;
        }

        /// <summary>
        /// Expects powerMeter and its Sensor to be non-null, since it dereferences both without
        /// checks. The upper bound chosen below sets the unit prefix, and the range sets the number
        /// of decimals.
        /// </summary>
        public static void FormatMeasurementValueUnit(Powermeter.PMDevice powerMeter, double realmeasurementValue, out string measurementValue, out string measurementUnit)
        {
            double powerRange = 0;
            double valueUpperBound = 0;

            measurementValue = null;
            measurementUnit = null;

            // Each MeasurementType string, compared case-sensitively, selects a type-specific
            // range and upper bound when the sensor class offers them. Any other sensor or type
            // falls back to MeasurementValueMax and leaves powerRange at 0, which the range-key
            // step below may then replace.
            if (powerMeter.Sensor.MeasurementType.Equals("Power"))
            {
                if (powerMeter.Sensor is SensorWithPowerMeasurement)
                {
                    powerRange = (powerMeter.Sensor as SensorWithPowerMeasurement).PowerRange;
                    valueUpperBound = (powerMeter.Sensor as SensorWithPowerMeasurement).PowerMeasurementValue.UpperBound;
                }
                else
                {
                    valueUpperBound = powerMeter.Sensor.MeasurementValueMax;
                }
            }
            else if (powerMeter.Sensor.MeasurementType.Equals("PowerdBm"))
            {
                if (powerMeter.Sensor is SensorWithPowerMeasurement)
                {
                    powerRange = (powerMeter.Sensor as SensorWithPowerMeasurement).PowerdBmRange;
                    valueUpperBound = (powerMeter.Sensor as SensorWithPowerMeasurement).PowerdBmMeasurementValue.UpperBound;
                }
                else
                {
                    valueUpperBound = powerMeter.Sensor.MeasurementValueMax;
                }
            }
            else if (powerMeter.Sensor.MeasurementType.Equals("Current"))
            {
                if (powerMeter.Sensor is Photodiode)
                {
                    powerRange = (powerMeter.Sensor as Photodiode).CurrentRange;
                    valueUpperBound = (powerMeter.Sensor as Photodiode).CurrentMeasurementValue.UpperBound;
                }
                else
                {
                    valueUpperBound = powerMeter.Sensor.MeasurementValueMax;
                }
            }
            else if (powerMeter.Sensor.MeasurementType.Equals("Voltage"))
            {
                if (powerMeter.Sensor is Thermopile)
                {
                    powerRange = (powerMeter.Sensor as Thermopile).VoltageRange;
                    valueUpperBound = (powerMeter.Sensor as Thermopile).VoltageMeasurementValue.UpperBound;
                }
                else if (powerMeter.Sensor is Pyro)
                {
                    powerRange = (powerMeter.Sensor as Pyro).VoltageRange;
                    valueUpperBound = (powerMeter.Sensor as Pyro).VoltageMeasurementValue.UpperBound;
                }
                else
                {
                    valueUpperBound = powerMeter.Sensor.MeasurementValueMax;
                }
            }
            else if (powerMeter.Sensor.MeasurementType.Equals("Irradiance"))
            {
                if (powerMeter.Sensor is Thermopile)
                {
                    powerRange = (powerMeter.Sensor as Thermopile).IrradianceRange;
                    valueUpperBound = (powerMeter.Sensor as Thermopile).IrradianceMeasurementValue.UpperBound;
                }
                else if (powerMeter.Sensor is Photodiode)
                {
                    powerRange = (powerMeter.Sensor as Photodiode).IrradianceRange;
                    valueUpperBound = (powerMeter.Sensor as Photodiode).IrradianceMeasurementValue.UpperBound;
                }
                else
                {
                    valueUpperBound = powerMeter.Sensor.MeasurementValueMax;
                }
            }
            else if (powerMeter.Sensor.MeasurementType.Equals("Fluence"))
            {
                if (powerMeter.Sensor is Pyro)
                {
                    powerRange = (powerMeter.Sensor as Pyro).FluenceRange;
                    valueUpperBound = (powerMeter.Sensor as Pyro).FluenceMeasurementValue.UpperBound;
                }
                else
                {
                    valueUpperBound = powerMeter.Sensor.MeasurementValueMax;
                }
            }
            else if (powerMeter.Sensor.MeasurementType.Equals("Energy"))
            {
                if (powerMeter.Sensor is Pyro)
                {
                    powerRange = (powerMeter.Sensor as Pyro).EnergyRange;
                    valueUpperBound = (powerMeter.Sensor as Pyro).EnergyMeasurementValue.UpperBound;
                }
                else
                {
                    valueUpperBound = powerMeter.Sensor.MeasurementValueMax;
                }
            }
            else
            {
                valueUpperBound = powerMeter.Sensor.MeasurementValueMax;
            }

            // The prefix is derived from the largest value the range can show, not from the
            // reading itself, so readings within one range keep the same prefix; the factor
            // rescales the raw reading to match that prefix.
            string newPrefix = MathRanges.ComputeMeasurementUnitPrefix(valueUpperBound, powerMeter.Sensor.MeasurementUnit);
            double factor = MathRanges.GetFactorFromPrefix(newPrefix);
            measurementUnit = newPrefix + powerMeter.Sensor.MeasurementUnit;

            // Three decimals is the fallback when there is no range key or its first token does
            // not parse. The same fallback applies when anything in the block throws, because the
            // empty catch discards the exception.
            int resolution = 3;
            try
            {
                double commandKey = 0;
                if (powerMeter.Sensor.MeasurementValueRange != null &&
                    !string.IsNullOrEmpty(powerMeter.Sensor.MeasurementValueRange.Key))
                {
                    // Only the first space-separated token of the key is parsed; for a key such as
                    // "0.001 X" the token "0.001" becomes commandKey, which is used as the range
                    // only if none was found above.
                    string[] commandKeyWParam = powerMeter.Sensor.MeasurementValueRange.Key.Split(' ');
                    if (commandKeyWParam != null && double.TryParse(commandKeyWParam[0], out commandKey))
                    {
                        if (powerRange == 0)
                        {
                            powerRange = commandKey;
                        }
                        resolution = ResolutionConverter.GetResolution(powerMeter.Sensor.Resolution, powerRange, 3);
                    }
                }
            }
            catch
            {
            }
            // A fixed en-US culture with user overrides disabled gives a dot as decimal separator
            // whatever the system locale is.
            CultureInfo cultureInfo = new CultureInfo("en-US", false);

            // Rounding and the "F" format use the same digit count, so a scaled value of 1.23456
            // at resolution 3 becomes "1.235". The text then goes through
            // OutOfRangeConverter.InfinityToOutOfRange before being returned.
            measurementValue = OutOfRangeConverter.InfinityToOutOfRange(Math.Round(realmeasurementValue * factor, resolution).ToString("F" + resolution.ToString(), cultureInfo));
        }
        /// <summary>
        /// Without a recognised adapter, or with a null responsivity, the result is "0.0 " with an
        /// empty unit. Photodiode and thermopile values are multiplied by 1000 for display in mA/W
        /// or mV/W, so 0.5 becomes "500.0 mA/W". Pyro values are shown unscaled in V/J, with two
        /// decimals for the analog and PM103 pyro adapters and one for the other. Number formatting
        /// here uses the current culture, unlike FormatMeasurementValueUnit.
        /// </summary>
        public static void ComputeWavelengthOrResponsivity(Powermeter.Sensor sensor, out string WavelengthOrRespValue)
         {
            string value = "0.0";
            string unit = string.Empty;

            if (sensor is PhotoAdapter && (sensor as PhotoAdapter).PhotodiodeResponsivity != null)
            {
                value = ((sensor as PhotoAdapter).PhotodiodeResponsivity.Value * 1000.0).ToString("0.0");
                unit = "mA/W";
            }
            if (sensor is PhotoAdapterPM103 && (sensor as PhotoAdapterPM103).PhotodiodeResponsivity != null)
            {
                value = ((sensor as PhotoAdapterPM103).PhotodiodeResponsivity.Value * 1000.0).ToString("0.0");
                unit = "mA/W";
            }
            else if (sensor is PyroAdapter && (sensor as PyroAdapter).PyrosensorResponsivity != null)
            {
                value = ((sensor as PyroAdapter).PyrosensorResponsivity.Value).ToString("0.0");
                unit = "V/J";
            }
            else if (sensor is PyroAnalogAdapter && (sensor as PyroAnalogAdapter).PyrosensorResponsivity != null)
            {
                value = ((sensor as PyroAnalogAdapter).PyrosensorResponsivity.Value).ToString("0.00");
                unit = "V/J";
            }
            else if (sensor is PyroAdapterPM103 && (sensor as PyroAdapterPM103).PyrosensorResponsivity != null)
            {
                value = ((sensor as PyroAdapterPM103).PyrosensorResponsivity.Value).ToString("0.00");
                unit = "V/J";
            }
            else if (sensor is ThermoAdapter && (sensor as ThermoAdapter).ThermopileResponsivity != null)
            {
                value = ((sensor as ThermoAdapter).ThermopileResponsivity.Value * 1000.0).ToString("0.0");
                unit = "mV/W";
            }
            else if (sensor is ThermoAdapterPM5020 && (sensor as ThermoAdapterPM5020).ThermopileResponsivity != null)
            {
                value = ((sensor as ThermoAdapterPM5020).ThermopileResponsivity.Value * 1000.0).ToString("0.0");
                unit = "mV/W";
            }
            else if (sensor is Powermeter.FourQuadrantAdapter && (sensor as Powermeter.FourQuadrantAdapter).ThermopileResponsivity != null)
            {
                value = ((sensor as Powermeter.FourQuadrantAdapter).ThermopileResponsivity.Value * 1000.0).ToString("0.0");
                unit = "mV/W";
            }

            WavelengthOrRespValue = value + " " + unit;
        }
    }
}
