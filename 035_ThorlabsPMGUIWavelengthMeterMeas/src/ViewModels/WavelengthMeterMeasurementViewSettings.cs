/*
 * Holds the measurement view's serializable settings: one entry per found device, each pairing a
 * SourceID string with the names of the measurements selected for it. Both lists start empty
 * rather than null.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;
using System.Collections.Generic;

namespace Thorlabs.PMGUI.WavelengthMeterMeasurement.ViewModels
{
    [Serializable]
    public class WavelengthMeterMeasurementViewSettings: BaseSettings
    {
        public List<WavelengthMeterMeasurementDeviceSettings> FoundDevices = new List<WavelengthMeterMeasurementDeviceSettings>();

        public WavelengthMeterMeasurementViewSettings() : base() { }
    }

    [Serializable]
    public class WavelengthMeterMeasurementDeviceSettings
    {
        public string SourceID = String.Empty;
        public List<string> SelectedMeasurements = new List<string>();
    }
}
