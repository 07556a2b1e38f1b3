/*
 * Plain data record pairing a device class with a unit and its description.
 */
namespace Thorlabs.PMGUI.SharedResources
{
    public class SupportedDataUnits
    {

        public string DeviceClass { get; set; }
        public string Unit { get; set; }
        public string Description { get; set; }

    }

}
