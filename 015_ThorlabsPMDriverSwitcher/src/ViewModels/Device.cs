namespace Thorlabs.PMDriverSwitcher.ViewModels
{
    /// <summary>
    /// One power meter of a scan: Index refers into the native list of that scan; Selected is set
    /// by the check box of the device list.
    /// </summary>
    public class Device
    {
        public string Product { get; set; }
        public string Serialnumber { get; set; }
        public DriverType Driver { get; set; }
        public int Index { get; set; }
        public bool Selected { get; set; }
    }
}
