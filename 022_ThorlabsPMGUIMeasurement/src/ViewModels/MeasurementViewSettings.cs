/*
 * Serializable settings that keep, for each found device, its source identifier and the names of
 * its selected measurements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Measurement.ViewModels
{
    [Serializable]
    public class MeasurementViewSettings : BaseSettings
    {
        /// <summary>
        /// Starts as an empty list, so new settings hold no devices.
        /// </summary>
        public List<MeasurementDeviceSettings> FoundDevices = new List<MeasurementDeviceSettings>();
    }

    [Serializable]
    public class MeasurementDeviceSettings
    {
        /// <summary>
        /// Defaults to empty rather than null.
        /// </summary>
        public string SourceID = string.Empty;
        public List<string> SelectedMeasurements = new List<string>();
    }
}
