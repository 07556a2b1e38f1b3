/*
 * Holds the wavelength meter's saved choices on top of the common DeviceSettings: the measured
 * quantity, vacuum wavelength by default, the measurement mode and the reference source.
 */
namespace WavelengthMeter
{
    using System.Windows.Media;

    using Thorlabs.PMGUI.BaseDevice;

    public class WavelengthMeterSettings : DeviceSettings
    {
        public WavelengthMeterSettings()
        {
            // Transparent by default, the same as WavelengthMeter.DeviceColor.
            this.DeviceColor = Colors.Transparent;
        }

        public WavelengthMeterMeasurementType MeasType { get; set; } = WavelengthMeterMeasurementType.WavelengthVacuum;

        public WavelengthMeterMeasurementMode MeasMode { get; set; }

        public WavelengthMeterReferenceSource ReferenceSource { get; set; }
    }
}
