/*
 * Plain data holder for an I2C environment sensor's temperature and humidity readings, tagged with
 * Measurement attributes and set from outside. It has no device access and, having no base class,
 * raises no change notifications. The constructor records separate channel indices for temperature
 * and humidity.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    /// <summary>
    /// This class describes only the measurements, because these sensor normally can't set a setting.
    /// </summary>
    public class I2CEnviromentSensor
    {
        #region properties
        [Measurement(Name = "I2CTempCelsius", Binding = "I2CTemperatureCelsius", Unit = "°C", Range = "TemperatureRange", PropertyType = typeof(double), ClassType = typeof(I2CEnviromentSensor))]
        public double I2CTemperatureCelsius { get; set; }
        /// <summary>
        /// Both temperature attributes name TemperatureRange, so one value serves the Celsius and
        /// the Fahrenheit reading.
        /// </summary>
        public double TemperatureRange { get; set; } = 900.0;

        [Measurement(Name = "I2CTempFahrenheit", Binding = "I2CTemperatureFahrenheit", Unit = "°F", Range = "TemperatureRange", PropertyType = typeof(double), ClassType = typeof(I2CEnviromentSensor))]
        public double I2CTemperatureFahrenheit { get; set; }

        [Measurement(Name = "I2CHumidity", Binding = "I2CHumidity", Unit = "%", Range = "HumidityRange", PropertyType = typeof(double), ClassType = typeof(I2CEnviromentSensor))]
        public double I2CHumidity { get; set; }
        public double HumidityRange { get; set; } = 99.0;

        public ushort ChannelIndexTemp { get; set; } = 1;

        public ushort ChannelIndexHum { get; set; } = 1;
        #endregion properties

        #region construction destruction
        /// <summary>
        /// The arguments replace the default index of 1 for both channels.
        /// </summary>
        public I2CEnviromentSensor(ushort indexTemp, ushort indexHum)
        {
            this.ChannelIndexTemp = indexTemp;
            this.ChannelIndexHum = indexHum;
        }
        #endregion construction destruction
    }
}
