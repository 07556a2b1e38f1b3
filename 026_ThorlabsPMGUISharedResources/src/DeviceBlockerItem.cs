namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// A data class for blocked device
    /// </summary>
    public class DeviceBlockerItem
    {
        /// <summary>
        /// Device Name
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Counter of blocking task
        /// </summary>
        public int BlockerCounter { get; set; }

    }
}
