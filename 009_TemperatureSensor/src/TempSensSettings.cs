/*
 * Holds the temperature sensor's resolution and unit as strings, and starts with a transparent
 * device color.
 */
using System.Windows.Media;
using Thorlabs.PMGUI.BaseDevice;

namespace TemperatureSensor
{
    public class TempSensSettings : DeviceSettings
    {
        public string Resolution { get; set; }

        public string TemperatureUnit { get; set; }

        public TempSensSettings()
        { 
            DeviceColor = Colors.Transparent;
        }
    }
}
