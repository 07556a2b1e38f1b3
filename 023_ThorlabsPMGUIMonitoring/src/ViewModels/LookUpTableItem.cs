namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    /// <summary>
    /// Plain data row for one displayed value: the raw value and unit next to a converted value and
    /// its unit, with the device class, name and mode it came from. The class holds no checks, so
    /// no field relates to any other until a caller sets them.
    /// </summary>
    public class LookUpTableItem
    {
        /// <summary>
        /// Get or set the device class of the power sensor.
        /// </summary>
        public string DeviceClass { get; set; }

        /// <summary>
        /// Get or set the device name of the power sensor.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Mode of the device.
        /// </summary>
        public string DeviceMode { get; set; }

        /// <summary>
        /// Get or set the parameter string to display.
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Get or set the raw value that is displayed by the system.
        /// </summary>
        public double RawValue { get; set; }

        /// <summary>
        /// Get or set the unit of the raw measurement value.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Get or set the converted value.
        /// </summary>
        public double ConvertedValue { get; set; }

        /// <summary>
        /// Get or set the unit of the converted value.
        /// </summary>
        public string ConvertedUnit { get; set; }

        /// <summary>
        /// Get or set the number of valids items of the list.
        /// </summary>
        public int CountValidItems { get; set; }

        /// <summary>
        /// Get or set the standalone number of the value.
        /// </summary>
        public int ValueNumber { get; set; }
    }
}
