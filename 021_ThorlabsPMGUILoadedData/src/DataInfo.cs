using Prism.Mvvm;
using System;
using System.Collections.Generic;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.LoadedData
{
    /// <summary>
    /// Marked serializable, so its members must stay serializable as well.
    /// </summary>
    [Serializable]
    public class DataInfo : BindableBase
    {
        /// <summary>
        /// List of monitoring element displayed, stored as device/unit pairs.
        /// </summary>
        public List<DeviceParameterPair> MonitoringElements { get; set; }
        /// <summary>
        /// Never set here; LoadSettingsInfo creates this object without a path.
        /// </summary>
        public string FilePath { get; set; }

        public DataInfo()
        {
            MonitoringElements = new List<DeviceParameterPair>();
        }
    }
}
