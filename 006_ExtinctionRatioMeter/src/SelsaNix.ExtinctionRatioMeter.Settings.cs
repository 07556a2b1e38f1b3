/*
 * Device settings subtype whose constructor defaults the device color to transparent.
 */
namespace ExtinctionRatioMeter
{
    using System.Windows.Media;
    using Thorlabs.PMGUI.BaseDevice;

    public class ERMSettings : DeviceSettings
    {
        public ERMSettings()
        {
            DeviceColor = Colors.Transparent;
        }
    }
}
