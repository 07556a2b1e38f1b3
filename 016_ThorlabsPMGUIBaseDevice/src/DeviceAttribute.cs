using System;

namespace Thorlabs.PMGUI.BaseDevice
{
    /// <summary>
    /// Find all settings and measurements with reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DeviceAttribute : Attribute
    {
        /// <summary>
        /// Name and virtual-device flags read by reflection from device classes.
        /// </summary>
        public string Name { get; set; }
        public bool IsVirtual { get; set; }
        public string VirtualInformation { get; set; }
    }
}
