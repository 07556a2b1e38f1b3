/*
 * Serializable record linking a device, its mode and class to one measured parameter, its unit and
 * a Lost counter.
 */
using System;
using System.Management;
using System.Windows;

namespace Thorlabs.PMGUI.SharedResources {
    [Serializable]
    public class DeviceParameterPair {
        public string Device { get; set; } = string.Empty;
        public string DeviceMode { get; set; } = "";
        public string DeviceClass { get; set; }
        public string Parameter { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public int Lost { get; set; } = 0;
    }
}
