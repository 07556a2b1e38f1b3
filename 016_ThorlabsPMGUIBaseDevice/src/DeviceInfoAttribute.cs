using System;

namespace Thorlabs.PMGUI.BaseDevice
{
    /// <summary>
    /// An attribute used to store several device information.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DeviceInfoAttribute : Attribute
    {
        public string Region { get; set; }
        /// <summary>
        /// Region, keys, class and sensor flag describing a device class for discovery.
        /// </summary>
        public string[] BaseKeys { get; set; }
        public string DeviceClass { get; set; }
        public bool HasSensor { get; set; }

        /// <summary>
        /// This property is used in the context of the Sensor Port. With the
        /// Sensor Port the user is able to swap devices with ease.
        /// </summary>
        public Type[] ValidTypes { get; set; }
        /// <summary>
        /// Unit strings the device class declares it can report.
        /// </summary>
        public string[] SupportedUnits { get; set; }
    }
}
