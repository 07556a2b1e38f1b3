/*
 * Serializable settings for the measurement view, holding a list of per-device entries that each
 * pair a source ID string with a list of selected measurement names.
 */
using System;
using System.Collections.Generic;

namespace Thorlabs.PMGUI.SPCNTMeasurement.ViewModels
{
    [Serializable]
    public class SPCNTMeasurementViewSettings : BaseDevice.BaseSettings
    {
        public List<SPCNTMeasurementDeviceSettings> FoundDevices = new List<SPCNTMeasurementDeviceSettings>();

        public SPCNTMeasurementViewSettings()
            : base()
        { }
    }

    [Serializable]
    public class SPCNTMeasurementDeviceSettings
    {
        public string SourceID = string.Empty;
        public List<string> SelectedMeasurements = new List<string>();
    }
}
