/*
 * Declares a PMDevice subclass with no behaviour of its own beyond the name list in its
 * DeviceAttribute. The constructor only forwards the messenger.
 */
namespace Powermeter
{
    using Prism.Events;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.TLPMX_32.Interop;

    [DeviceAttribute(Name="0x8070&PM100D;0x8078&PM100D;0x8072&PM100USB")]
    public class PM100DAndUSB : PMDevice
    {
        public PM100DAndUSB(IMessenger logger) : base(logger)
        {
        }
    }
}
