/*
 * Serializable settings that add a custom display name and a WPF color to the base fields.
 */
using System;
using System.Windows.Media;

namespace Thorlabs.PMGUI.BaseDevice
{
    [Serializable()]
    public class DeviceSettings : BaseSettings
    {
        public string CustomName { get; set; }
        public Color DeviceColor { get; set; }
    }
}
