/*
 * Serializable chart settings: the toolbar state plus one window entry per device, which
 * TSPGraphManager looks up by SourceID.
 */
using System;
using System.Collections.Generic;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.TSPgraph.ViewModels
{
    [Serializable]
    public class TSPGraphSettings : BaseSettings
    {
        public bool IsChartToolBarOpen = true;
        public List<TSPGraphDeviceSettings> FoundDevices = new List<TSPGraphDeviceSettings>();
    }
}
