/*
 * Declares a power meter type that adds nothing to PMDevice: it only carries the name list in its
 * DeviceAttribute and passes the messenger to the base constructor.
 */
namespace Powermeter
{
    using Microsoft.Win32;
    using Prism.Events;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.TLPMX_32.Interop;
    using WPFLocalizeExtension.Engine;

    [DeviceAttribute(Name="0x8071&PM100A;0x8079&PM100A")]
    public class PM100A : PMDevice
    {
        public PM100A(IMessenger logger) : base(logger)
        {
        }
    }
}
